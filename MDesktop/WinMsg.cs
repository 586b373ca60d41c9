namespace MDesktop
{
    /// <summary>
    /// デスクトップへ送るマウスメッセージ
    /// </summary>
    public static class WinMsg
    {
        /// <summary>
        /// Win32 left-button message codes posted to the desktop list view; MK_LBUTTON is the
        /// wParam flag for a held left button.
        /// </summary>
        public const int WM_LBUTTONDOWN = 0x0201;
        public const int WM_LBUTTONUP = 0x0202;
        public const int WM_LBUTTONDBLCLK = 0x0203;
        public const int MK_LBUTTON = 0x0001;
    }
}
