/*
 * Declares the native pieces the application calls into. Two flag enums with uint values hold
 * shell-link path and resolve options. A static class of user32 imports posts messages, finds
 * windows, reads and writes window longs, and gets or sets window placement and rectangles,
 * together with the structures those calls fill. The structures use sequential layout so their
 * field order matches the native memory layout.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace MTail3
{
    /// <summary>
    /// Marked not CLS-compliant because the underlying type is uint.
    /// </summary>
    [System.CLSCompliant(false)]
    [Flags]
    public enum SLGP_FLAGS
        : uint
    {
        SHORTPATH = 0x1u,
        UNCPRIORITY = 0x2u,
        RAWPATH = 0x4u, // RAW_PATH
    }

    [System.CLSCompliant(false)]
    [Flags]
    public enum SLR_FLAGS
        : uint
    {
        NO_UI = 0x1u, // flags for IShellLink::Resolve
        ANY_MATCH = 0x2u, // flags for IShellLink::Resolve
        UPDATE = 0x4u, // flags for IShellLink::Resolve
        NOUPDATE = 0x8u, // flags for IShellLink::Resolve
        NOSEARCH = 0x10u, // flags for IShellLink::Resolve
        NOTRACK = 0x20u, // flags for IShellLink::Resolve
        NOLINKINFO = 0x40u, // flags for IShellLink::Resolve
        INVOKE_MSI = 0x80u, // flags for IShellLink::Resolve
        /// <summary>
        /// Equals 0x101: the no-UI bit combined with 0x100.
        /// </summary>
        UI_WITH_MSG_PUMP = (NO_UI | 0x100u)
    }
}

namespace MTail3
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// user32 の呼び出し
    /// </summary>
    public static class SDK
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            public int X;
            public int Y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOWPLACEMENT
        {
            /// <summary>
            /// Field order must match the native WINDOWPLACEMENT; WindowBase sets length from
            /// Marshal.SizeOf of this struct before calling SetWindowPlacement.
            /// </summary>
            public int length;
            public int flags;
            public int showCmd;
            public POINT minPosition;
            public POINT maxPosition;
            public RECT normalPosition;
        }

        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// This overload takes plain int parameters, for example a value built by MakeLParam.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);

        [DllImport("user32.dll")]
        public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        /// <summary>
        /// x を下位16ビット、y を上位16ビットに詰めたマウスメッセージの lParam
        /// </summary>
        public static int MakeLParam(int x, int y)
        {
            // x is masked to 16 bits so that a negative x, whose upper bits are all ones, cannot
            // overwrite y. Example: x 10, y 20 gives 20<<16 = 1310720, OR 10 = 1310730.
            return (y << 16) | (x & 0xFFFF);
        }
    }
}
