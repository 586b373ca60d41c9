using System;
using System.Linq;
using System.IO;
using MTail3.Commons;
using System.Windows;

namespace MTail3.Controls
{
    public class UriInfo
    {
        public static string URI_PATTERN = @"(http://|https://)[^ \t\r\n""'|:\[\]]*|[a-z]:\\[^\t\r\n""'|;:\[\]]*";
        private static string[] IGNORE_EXTENSIONS = {".ade",".adp",".bat",".chm",".cmd",".com",".cpl",".exe",".hta",".ins",".isp",
                                                    ".jar",".jse",".lib",".lnk",".mde",".msc",".msp",".mst",".pif",".scr",
                                                    ".sct",".shb",".sys",".vb",".vbe",".vbs",".vxd",".wsc",".wsf",".wsh",".reg",".js"};
        private static string[] IMAGE_EXTENSIONS = { ".bmp", ".jpg", ".jpeg", ".tif", ".gif", ".png" };
        private static string[] WEB_SCHEME_LIST = {"http", "https"};

        public int Index { get; set; }
        public int Length { get; set; }
        public string Text { get; set; }
        public bool IsEnable
        {
            get
            {
                return isEnable;
            }
        }

        bool isEnable = false;
        bool isWeb = false;
        bool isImage = false;
        bool isFolder = false;
        string path = String.Empty;

        public UriInfo(string uriStr, int index)
        {
            this.Index = index;
            this.Length = uriStr.Length;
            Uri uri = new Uri(uriStr);
            if (!string.IsNullOrEmpty(uri.Scheme) && !string.IsNullOrEmpty(uri.LocalPath) 
                && !(uri.IsFile && IGNORE_EXTENSIONS.Contains(Path.GetExtension(uri.LocalPath).ToLower())))
            {
                if (WEB_SCHEME_LIST.Contains(uri.Scheme))
                {
                    //拡張子がほしい。
                    if (!string.IsNullOrEmpty(Path.GetExtension(uri.LocalPath)))
                    {
                        isEnable = true;
                        isWeb = true;
                        path = uri.AbsoluteUri;

                        if (IMAGE_EXTENSIONS.Contains(Path.GetExtension(uri.LocalPath).ToLower()))
                        {
                            isImage = true;
                        }
                    }
                }
                else
                {
                    if (File.Exists(uri.LocalPath))
                    {
                        isEnable = true;
                        path = uri.LocalPath;

                        if (IMAGE_EXTENSIONS.Contains(Path.GetExtension(uri.LocalPath).ToLower()))
                        {
                            isImage = true;
                        }
                    }
                    else if (Directory.Exists(uri.LocalPath))
                    {
                        isEnable = true;
                        path = uri.LocalPath;
                        isFolder = true;
                    }

                }
            }
        }

        public void Open()
        {
            if (isEnable)
            {
                if (isWeb)
                {
                    if (isImage)
                    {
                        byte[] data;
                        using (System.Net.WebClient wc = new System.Net.WebClient())
                            data = wc.DownloadData(path);

                        Commons.Util.ImagePopup(data, 250);

                    }
                    else
                    {
                        System.Diagnostics.Process.Start(path);
                    }
                }
                else
                {
                    if (isFolder)
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = "explorer", Arguments = "\"" + path.Replace("\"", string.Empty) + "\"" });
                    }
                    else if (isImage)
                    {
                        Commons.Util.ImagePopup(path, 250);
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(path);
                    }
                }
            }
        }

    }
}
