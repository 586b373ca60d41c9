using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows.Forms;

namespace MTail3
{
    /// <summary>
    /// ShowWindow のコマンド値
    /// </summary>
    public enum SW
    {
        HIDE = 0,
        MAXIMIZE = 3,
        MINIMIZE = 7,
    }

    /// <summary>
    /// アイコンの場所（ファイルとその中の番号）
    /// </summary>
    public class IconLocation
    {
        public IconLocation(string path, int index)
        {
            Path = path;
            Index = index;
        }

        public string Path { get; private set; }

        public int Index { get; private set; }
    }
}

namespace MTail3.Model
{
    /// <summary>
    /// ショートカット(.lnk)をシェルの IShellLink で読み込む
    /// </summary>
    public class ShellLink : IDisposable
    {
        private const int MAX_PATH = 260;
        private const int STGM_READ = 0;
        private const int HOTKEYF_SHIFT = 0x01;
        private const int HOTKEYF_CONTROL = 0x02;
        private const int HOTKEYF_ALT = 0x04;

        [ComImport, Guid("00021401-0000-0000-C000-000000000046")]
        private class CShellLink
        {
        }

        /// <summary>
        /// With InterfaceIsIUnknown the methods bind to vtable slots in declaration order, after
        /// the IUnknown ones. Do not reorder or drop any method below, even one that is never
        /// called.
        /// </summary>
        [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F9-0000-0000-C000-000000000046")]
        private interface IShellLinkW
        {
            void GetPath([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszFile, int cch, IntPtr pfd, SLGP_FLAGS fFlags);
            void GetIDList(out IntPtr ppidl);
            void SetIDList(IntPtr pidl);
            void GetDescription([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cch);
            void SetDescription([MarshalAs(UnmanagedType.LPWStr)] string pszName);
            void GetWorkingDirectory([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszDir, int cch);
            void SetWorkingDirectory([MarshalAs(UnmanagedType.LPWStr)] string pszDir);
            void GetArguments([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszArgs, int cch);
            void SetArguments([MarshalAs(UnmanagedType.LPWStr)] string pszArgs);
            void GetHotkey(out short pwHotkey);
            void SetHotkey(short wHotkey);
            void GetShowCmd(out int piShowCmd);
            void SetShowCmd(int iShowCmd);
            void GetIconLocation([Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszIconPath, int cch, out int piIcon);
            void SetIconLocation([MarshalAs(UnmanagedType.LPWStr)] string pszIconPath, int iIcon);
            void SetRelativePath([MarshalAs(UnmanagedType.LPWStr)] string pszPathRel, int dwReserved);
            void Resolve(IntPtr hwnd, SLR_FLAGS fFlags);
            void SetPath([MarshalAs(UnmanagedType.LPWStr)] string pszFile);
        }

        private IShellLinkW link;

        /// <summary>
        /// 指定したショートカットファイルを開く
        /// </summary>
        public ShellLink(string linkFile)
        {
            // new on the ComImport class creates the COM object registered under its GUID, and the
            // cast queries that object for IShellLinkW. Load goes through IPersistFile on the same
            // object. A failing HRESULT, such as one for a missing or unreadable file, surfaces as
            // an exception from this constructor.
            link = (IShellLinkW)new CShellLink();
            ((IPersistFile)link).Load(linkFile, STGM_READ);
        }

        public string Description
        {
            get { return read(link.GetDescription); }
        }

        public string TargetPath
        {
            get
            {
                var sb = new StringBuilder(MAX_PATH);
                link.GetPath(sb, sb.Capacity, IntPtr.Zero, SLGP_FLAGS.UNCPRIORITY);
                return sb.ToString();
            }
        }

        public string Arguments
        {
            get { return read(link.GetArguments); }
        }

        public string WorkingDirectory
        {
            get { return read(link.GetWorkingDirectory); }
        }

        public IconLocation IconLocation
        {
            get
            {
                var sb = new StringBuilder(MAX_PATH);
                int index;
                link.GetIconLocation(sb, sb.Capacity, out index);
                return new IconLocation(sb.ToString(), index);
            }
        }

        public string CurrentFile
        {
            get
            {
                string file;
                ((IPersistFile)link).GetCurFile(out file);
                return file;
            }
        }

        /// <summary>
        /// 下位バイトが仮想キー、上位バイトが修飾キー(HOTKEYF_*)
        /// </summary>
        public Keys HotKey
        {
            get
            {
                short hotkey;
                link.GetHotkey(out hotkey);
                // Example: a raw value of 0x0341 gives virtual key 0x41, which is Keys.A. The high
                // byte 0x03 then adds Shift and Control.
                var keys = (Keys)(hotkey & 0xFF);
                var modifiers = (hotkey >> 8) & 0xFF;
                if ((modifiers & HOTKEYF_SHIFT) != 0) keys |= Keys.Shift;
                if ((modifiers & HOTKEYF_CONTROL) != 0) keys |= Keys.Control;
                if ((modifiers & HOTKEYF_ALT) != 0) keys |= Keys.Alt;
                return keys;
            }
        }

        public SW ShowCommand
        {
            get
            {
                int showCmd;
                link.GetShowCmd(out showCmd);
                // The value is cast unchecked. A show command with no SW member comes back as an
                // unnamed SW value.
                return (SW)showCmd;
            }
        }

        /// <summary>
        /// After Dispose, link is null, so every property getter throws NullReferenceException. A
        /// second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (link != null)
            {
                Marshal.ReleaseComObject(link);
                link = null;
            }
        }

        private static string read(Action<StringBuilder, int> getter)
        {
            // cch tells the getter how many characters the buffer holds, 1040 here. The text
            // fields get four times the path limit.
            var sb = new StringBuilder(MAX_PATH * 4);
            getter(sb, sb.Capacity);
            return sb.ToString();
        }
    }
}
