/*
 * Gathers static helpers for window and data handling. They clamp a window rectangle onto the
 * working area of the monitor it mostly covers, encrypt and decrypt bytes or Base64 text with AES
 * and a zero-filled key, validate one or several slash-separated regular expressions, and show a
 * draggable image popup near the mouse cursor. The string crypto overloads wrap the byte
 * overloads. Each image popup overload decodes its source into a BitmapImage and passes it to the
 * BitmapImage overload, which calls the rectangle clamp once the popup has loaded.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using MTail3.Controls;

namespace MTail3.Commons
{
    public static class Util
    {
        /// <summary>
        /// Moves a rectangle into the working area of the screen it overlaps most, handling each
        /// axis on its own and resizing only when the rectangle is larger than that area. Example
        /// with working area (0,0,1920,1040) and rect (1800,100,400,300): the width fits, and the
        /// right edge 2200 passes 1920 by 280, so x becomes 1520 and the result is
        /// (1520,100,400,300).
        /// </summary>
        public static Rectangle NormalizePositionOnMultiMonitor(Rectangle rect)
        {
            var screen = System.Windows.Forms.Screen.FromRectangle(rect);
            var workingArea = screen.WorkingArea;
            int x = rect.Left;
            int y = rect.Top;
            int w = rect.Width;
            int h = rect.Height;

            bool outOfScreenW = rect.Width > workingArea.Width;
            bool outOfScreenH = rect.Height > workingArea.Height;

            // w,hがサイズを超える場合はスクリーンに合わせる
            if (outOfScreenW)
            {
                x = workingArea.Left;
                w = workingArea.Width;
            }
            else
            {
                // A left-edge overflow is checked first; the right edge is pulled back only when
                // the left edge is already inside.
                if (workingArea.Left > rect.Left)
                {
                    x = workingArea.Left;
                }
                else if (workingArea.Right < rect.Right)
                {
                    x -= (rect.Right - workingArea.Right);
                }
            }
            if (outOfScreenH)
            {
                y = workingArea.Top;
                h = workingArea.Height;
            }
            else
            {
                if (workingArea.Top > rect.Top)
                {
                    y = workingArea.Top;
                }
                else if (workingArea.Bottom < rect.Bottom)
                {
                    y -= (rect.Bottom - workingArea.Bottom);
                }
            }
            return new Rectangle(x, y, w, h);
        }

        /// <summary>
        /// AES暗号化(byte配列)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] Encrypt(byte[] src, string key, int size)
        {
            // The key is the UTF-8 key text cut or zero-filled to size/8 bytes, and the same bytes
            // also serve as the IV; the mode is ECB with PKCS7 padding.
            var rpCsp = new AesCryptoServiceProvider();
            var srcData = src;
            var keyData = keyPadding(Encoding.UTF8.GetBytes(key), size);

            //byte型で0パディングされているはずだが、AesCryptoServiceProviderの使用キー幅に従う
            rpCsp.KeySize = size;
            rpCsp.BlockSize = size;
            rpCsp.Mode = CipherMode.ECB;
            rpCsp.Padding = PaddingMode.PKCS7;
            rpCsp.Key = keyData;
            rpCsp.IV = keyData;

            using (ICryptoTransform ct = rpCsp.CreateEncryptor())
            {
                return ct.TransformFinalBlock(srcData, 0, srcData.Length);
            }
        }

        /// <summary>
        /// AES暗号化(string用)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string Encrypt(string src, string key, int size)
        {
            // UTF-8 encodes the text, encrypts it and returns the cipher bytes as Base64, the form
            // Decrypt(string, ...) expects.
            var rpCsp = Encrypt(Encoding.UTF8.GetBytes(src), key, size);
            return Convert.ToBase64String(rpCsp);
        }

        /// <summary>
        /// AES複合化(string用)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string Decrypt(string src, string key, int size)
        {
            // Reverses the string Encrypt: Base64-decodes, decrypts, then reads the bytes as
            // UTF-8; input that is not valid Base64 makes FromBase64String throw.
            var rpCsp = Decrypt(Convert.FromBase64String(src), key, size);
            return Encoding.UTF8.GetString(rpCsp);
        }

        /// <summary>
        /// AES複合化(byte配列)
        /// </summary>
        /// <param name="src"></param>
        /// <param name="key"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static byte[] Decrypt(byte[] src, string key, int size)
        {
            // Uses the same settings as Encrypt, so key and size must match those used to encrypt,
            // or TransformFinalBlock fails or yields other bytes.
            var rpCsp = new AesCryptoServiceProvider();
            var srcData = src;
            var keyData = keyPadding(Encoding.UTF8.GetBytes(key), size);

            //byte型で0パディングされているはずだが、AesCryptoServiceProviderの使用キー幅に従う
            rpCsp.KeySize = size;
            rpCsp.BlockSize = size;
            rpCsp.Mode = CipherMode.ECB;
            rpCsp.Padding = PaddingMode.PKCS7;
            rpCsp.Key = keyData;
            rpCsp.IV = keyData;

            using (ICryptoTransform ct = rpCsp.CreateDecryptor())
            {
                return ct.TransformFinalBlock(srcData, 0, srcData.Length);
            }
        }

        /// <summary>
        /// AESの鍵埋め(サイズ引数はbite)
        /// </summary>
        /// <param name="commonKey"></param>
        /// <param name="keyBites"></param>
        /// <returns></returns>
        private static byte[] keyPadding(byte[] commonKey, int keyBites)
        {
            // Builds a key of exactly keyBites/8 bytes. For 128, a 3-byte key becomes those 3
            // bytes followed by 13 zeros, and a key longer than 16 bytes is cut to its first 16.
            var block = new byte[keyBites / 8];
            for (int loop = 0; loop < keyBites / 8; loop++)
            {
                if (commonKey.Length > loop)
                {
                    block[loop] = commonKey[loop];
                }
                else
                {
                    block[loop] = 0;
                }
            }
            return block;
        }

        /// <summary>
        /// 引数に正規表現が指定されているかチェックする。
        /// </summary>
        /// <param name="pattern">判定する文字列。</param>
        /// <param name="multiPatternBySlash">複数正規表現形式( ~/ )で判定するか。</param>
        /// <returns>true:指定がない、または形式チェックエラーがない。
        /// false:形式チェックエラー</returns>
        public static bool RegexPatternCheck(string pattern, bool multiPatternBySlash = false)
        {
            // Null or empty means no pattern and passes. With multiPatternBySlash the text is
            // split on '/', so no single pattern can contain a slash, and empty pieces, such as
            // the one after a trailing slash, are skipped.
            if (string.IsNullOrEmpty(pattern))
                return true; // 指定なしはOKとする

            // 正規表現の形式チェック
            var patterns = (multiPatternBySlash ? pattern.Split('/') : new string[] { pattern });
            try
            {
                foreach (string p in patterns)
                {
                    // Matching against a dummy input just forces the pattern to be parsed; an
                    // invalid pattern throws, and the catch turns that into false. Example: "a/(b"
                    // fails on "(b".
                    if (!string.IsNullOrEmpty(p))
                        Regex.IsMatch("test", p);
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ポップアップで画像を表示する
        /// </summary>
        /// <param name="imagePath"></param>
        /// <param name="imageSize"></param>
        public static void ImagePopup(string imagePath, int imageSize)
        {
            var bmpImage = new BitmapImage();
            using (var fs = File.OpenRead(imagePath))
            {
                bmpImage.BeginInit();
                // OnLoad decodes the whole image during EndInit, which is why the using block can
                // close the file stream before the image is shown.
                bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                bmpImage.StreamSource = fs;
                bmpImage.EndInit();
            }
            ImagePopup(bmpImage, imageSize);
        }
        /// <summary>
        /// ポップアップで画像を表示する
        /// </summary>
        /// <param name="image"></param>
        /// <param name="imageSize"></param>
        public static void ImagePopup(byte[] image, int imageSize)
        {
            var bmpImage = new BitmapImage();

            using (var ms = new MemoryStream(image))
            {
                bmpImage.BeginInit();
                // Same reason as the file overload: OnLoad lets the MemoryStream be disposed right
                // after EndInit.
                bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                bmpImage.StreamSource = ms;
                bmpImage.EndInit();
            }
            ImagePopup(bmpImage, imageSize);
        }
        /// <summary>
        /// ポップアップで画像を表示する
        /// </summary>
        /// <param name="bmpImage"></param>
        /// <param name="imageSize"></param>
        public static void ImagePopup(BitmapImage bmpImage, int imageSize)
        {
            PopupWindow.Show(
            win=>{
                // 親Gridを生成し、子要素に画像を表示するドラッグ可能なThumbを追加する
                var grid = new Grid();
                win.Content = grid;
                var mover = new Thumb {
                    BorderBrush = System.Windows.Media.Brushes.Transparent,
                    BorderThickness = new Thickness(0, 0, 0, 0),
                    Background = System.Windows.Media.Brushes.Transparent
                };

                // コントロールテンプレートを指定
                // 丸四角と白四角で画像を覆い、ドラッグで移動可能
                var xaml = 
"<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
"    <Grid>" +
"        <Border CornerRadius=\"5\" Background=\"Black\" Opacity=\"0.4\"/>" +
"        <Border Margin=\"3\" Background=\"White\" Opacity=\"0.7\"/>" +
"        <Image Margin=\"3\" MaxWidth=\"" + imageSize.ToString() +
                        "\" MaxHeight=\"" + imageSize.ToString() +
                        "\" Source=\"{TemplateBinding DataContext}\" />" +
"    </Grid>" +
"</ControlTemplate>";
                // The template's Image binds Source to the Thumb's DataContext through
                // TemplateBinding, so assigning bmpImage as DataContext below is what puts the
                // picture on screen; imageSize caps both width and height.
                mover.Template = System.Windows.Markup.XamlReader.Parse(xaml) as ControlTemplate;

                // The Thumb is the window's only content, so dragging it shifts the whole window
                // by the drag offset.
                mover.DragDelta += (s, e) => {
                    win.Left += e.HorizontalChange;
                    win.Top += e.VerticalChange;
                };
                mover.DataContext = bmpImage;
                grid.Children.Add(mover);


                // 位置をカーソル付近に合わせる
                win.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
                win.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                // Example: with imageSize 200 and the cursor at (500, 300), the window starts at
                // Left 510, Top 200.
                win.Left = System.Windows.Forms.Cursor.Position.X + 10; // カーソル右
                win.Top = System.Windows.Forms.Cursor.Position.Y - imageSize/2;   // 画像の中央上部がカーソルと同じ高さ

                // ロード後位置調整
                win.Loaded += (c, d) => {
                    // ActualWidth and ActualHeight are known only after layout, so the clamp waits
                    // for Loaded; only the position is written back, and the size stays as
                    // SizeToContent set it.
                    var rect = new Rectangle((int)win.Left, (int)win.Top, (int)win.ActualWidth, (int)win.ActualHeight);
                    rect = NormalizePositionOnMultiMonitor(rect);
                    win.Left = rect.Left;
                    win.Top = rect.Top;
                };
            },
            false);
        }
    }
}
