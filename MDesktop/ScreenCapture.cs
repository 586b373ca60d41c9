using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace MDesktop
{
    /// <summary>
    /// ウィンドウの画像を取得する
    /// </summary>
    public class ScreenCapture
    {
        [DllImport("user32.dll")]
        private static extern bool PrintWindow(IntPtr hwnd, IntPtr hdcBlt, uint nFlags);

        /// <summary>
        /// Draws the window itself, so icons covered by other windows (the preview included) are
        /// still in the picture.
        /// </summary>
        public Image CaptureScreen(IntPtr handle)
        {
            MTail3.SDK.RECT rect;
            MTail3.SDK.GetWindowRect(handle, out rect);
            var image = new Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top);
            using (var g = Graphics.FromImage(image))
            {
                var hdc = g.GetHdc();
                try
                {
                    PrintWindow(handle, hdc, 0);
                }
                finally
                {
                    g.ReleaseHdc(hdc);
                }
            }
            return image;
        }
    }
}
