/*
 * Gives derived windows a persistent placement. On close, the Win32 window placement is written to
 * an INI entry keyed by the window's full type name, and on the next start it is read back and
 * applied before the window appears. Restoring calls SetWindowPlacement and then clamps the
 * resulting WPF bounds onto a monitor. Saving converts a normal-state rectangle from screen to
 * workspace coordinates through a short-lived helper window.
 */
using System;
using System.Windows;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Drawing;
using System.Windows.Controls;

namespace MTail3.Commons
{
    /// <summary>
    /// ウィンドウベースです。
    /// </summary>
    public class WindowBase : Window
    {
        public WindowBase() : base()
        {
            // ロード時にウィンドウサイズ、位置を復元できるように手動配置にする。
            WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
        }

        /// <summary>
        /// 前回選択後、再度起動時にウィンドウ位置、サイズ、状態を復元する。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSourceInitialized(EventArgs e)
        {
            // The window handle exists only from this point, which is why placement is restored
            // here rather than in the constructor.
            base.OnSourceInitialized(e);

            try
            {
                // 前回終了時の値が設定ファイルに格納されていれば取得する
                string location = IniFile.GetString("WindowSate", this.GetType().FullName, string.Empty);

                if (!string.IsNullOrEmpty(location))
                {
                    // 9個そろっていれば処理する
                    string[] loc = location.Split(',');
                    // The nine values must come in the order OnClosing writes them: normal Left,
                    // Top, Right, Bottom, minimized X, Y, maximized X, Y, then showCmd; any other
                    // count leaves the default placement.
                    if (loc.Length == 9)
                    {
                        // ウィンドウ最大化(RRESTORE/MAXIMIZE),最小化、位置サイズの復元
                        IntPtr handle = new WindowInteropHelper(this).Handle;

                        // WINDOWPLACEMENTの構成を組み立てて保管された値を格納する
                        var wp = new SDK.WINDOWPLACEMENT();
                        wp.flags = 0;
                        // SetWindowPlacement expects length to hold the structure's size.
                        wp.length = Marshal.SizeOf(typeof(SDK.WINDOWPLACEMENT));
                        wp.normalPosition.Left = loc[0].ToInt();
                        wp.normalPosition.Top = loc[1].ToInt();
                        wp.normalPosition.Right = loc[2].ToInt();
                        wp.normalPosition.Bottom = loc[3].ToInt();
                        wp.minPosition.X = loc[4].ToInt();
                        wp.minPosition.Y = loc[5].ToInt();
                        wp.maxPosition.X = loc[6].ToInt();
                        wp.maxPosition.Y = loc[7].ToInt();
                        wp.showCmd = loc[8].ToInt();

                        // 位置情報を元にウィンドウサイズを復元する
                        SDK.SetWindowPlacement(handle, ref wp);


                        // Reads the bounds WPF now reports and pulls them back inside a monitor's
                        // working area, so a saved position outside every current working area
                        // still opens on screen.
                        Rectangle rect = new Rectangle((int)this.Left, (int)this.Top, (int)this.Width, (int)this.Height);

                        rect = Util.NormalizePositionOnMultiMonitor(rect);
                        this.Top = rect.Top;
                        this.Left = rect.Left;
                        this.Width = rect.Width;
                        this.Height = rect.Height;
                    }
                }
            }
            catch
            {
                // Any exception while restoring is swallowed, so the window opens with whatever
                // placement it already had.
                ;
            }

        }

        /// <summary>
        /// 終了時に設定ファイルに現在のサイズ、位置、状態を保存する。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // ウインドウの座標を保存する
            SDK.WINDOWPLACEMENT wp = new SDK.WINDOWPLACEMENT();
            IntPtr handle = new WindowInteropHelper(this).Handle;
            SDK.GetWindowPlacement(handle, out wp);

            // 通常表示の場合は、スクリーン座標で位置を取得し直してワークスペース座標に補正する
            if (wp.showCmd == 1)
            {
                // showCmd 1 is the normal state, neither minimized nor maximized. Its rectangle is
                // re-read in screen coordinates with GetWindowRect, while for other states the
                // placement's normalPosition is stored as returned.
                SDK.GetWindowRect(handle, out wp.normalPosition);

                // The zero-size borderless helper at the origin closes itself as soon as it loads,
                // and ShowDialog blocks until then, so the Closing handler has adjusted wp before
                // the string below is built. The lambda captures wp as a variable, so those
                // changes are seen there.
                Window win = new Window {
                    WindowStyle = WindowStyle.None,
                    Width = 0,
                    Height = 0,
                    Top = 0,
                    Left = 0,
                    WindowStartupLocation = System.Windows.WindowStartupLocation.Manual
                };

                win.Loaded += (c,d) =>{
                    win.Close();
                };
                win.Closing += (c, d) => {
                    // ワークスペース座標とスクリーン座標の差分を求め、その分だけ位置を補正する
                    IntPtr handleClosePopup = new WindowInteropHelper(win).Handle;
                    SDK.WINDOWPLACEMENT wpClosePopup = new SDK.WINDOWPLACEMENT();
                    SDK.GetWindowPlacement(handleClosePopup, out wpClosePopup);
                    int popupTop = wpClosePopup.normalPosition.Top;
                    int popupLeft = wpClosePopup.normalPosition.Left;

                    SDK.GetWindowRect(handleClosePopup, out wpClosePopup.normalPosition);
                    // The helper's placement position is in workspace coordinates and its window
                    // rectangle in screen coordinates; their difference is applied to the saved
                    // rectangle. Example: a placement Top of -40 with a screen Top of 0 subtracts
                    // 40 from Top and Bottom.
                    if (popupTop != wpClosePopup.normalPosition.Top)
                    {
                        wp.normalPosition.Top += popupTop - wpClosePopup.normalPosition.Top;
                        wp.normalPosition.Bottom += popupTop - wpClosePopup.normalPosition.Top;
                    }
                    if (popupLeft != wpClosePopup.normalPosition.Left)
                    {
                        wp.normalPosition.Left += popupLeft - wpClosePopup.normalPosition.Left;
                        wp.normalPosition.Right += popupLeft - wpClosePopup.normalPosition.Left;
                    }
                };

                win.ShowDialog();
            }


            // The section name and field order must match what OnSourceInitialized reads back.
            string location = string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                wp.normalPosition.Left, wp.normalPosition.Top, wp.normalPosition.Right, wp.normalPosition.Bottom,
                wp.minPosition.X, wp.minPosition.Y, wp.maxPosition.X, wp.maxPosition.Y, wp.showCmd);
            IniFile.WriteString("WindowSate", this.GetType().FullName, location);

        }
    }
}
