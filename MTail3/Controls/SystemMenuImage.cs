/*
 * An image that opens the main window's system menu at the mouse position when clicked, and closes
 * the main window on a left double-click.
 */
using MTail3.Commons;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace MTail3.Controls
{
    public class SystemMenuImage : Image
    {
        /// <summary>
        /// システムメニュー表示メッセージ
        /// </summary>
        private const uint WM_POPUPSYSTEMMENU = 0x313;

        /// <summary>
        /// マウスクリック
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // ダブルクリックの場合は閉じるボタンを押したことにする
            if (e.ClickCount >= 2 && e.LeftButton == MouseButtonState.Pressed)
            {
                Application.Current.MainWindow.Close();
                return;
            }

            // システムメニューを表示させる
            var x = System.Windows.Forms.Control.MousePosition.X;
            var y = System.Windows.Forms.Control.MousePosition.Y + 3;  // 手動の補正
            // The screen position is packed with x in the low 16 bits and y above them. For x=100
            // and y=200, the +3 makes y 203, giving (203 << 16) | 100.
            var lparam = new IntPtr((x & 0xFFFF) | (y << 16)); // 座標
            var hWnd = new WindowInteropHelper(Application.Current.MainWindow).Handle; // メインウィンドウから

            // The message is posted rather than sent, so the menu opens after this handler
            // returns.
            SDK.PostMessage(hWnd, WM_POPUPSYSTEMMENU, IntPtr.Zero, lparam);
        }
        /// <summary>
        /// マウスクリック
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
        }

    }
}
