/*
 * A borderless, topmost window with a transparent background that fades in after loading and fades
 * out before closing. It is built only through the static Show and ShowDialog methods, whose
 * callback fills it in before display. Each fade runs on a System.Threading timer ticking every 10
 * ms, and every tick is marshalled to the application dispatcher to change Opacity in steps of
 * 0.05. The isClosing flag links the two fades: once a close starts, the fade-in stops, and later
 * close requests only wait for Opacity to reach zero. Losing focus starts that close.
 */
using System;
using System.Linq;
using System.Windows;
using System.Threading;

namespace MTail3.Controls
{
    /// <summary>
    /// ポップアップウィンドウ
    /// </summary>
    public class PopupWindow : Window
    {
        /// <summary>
        /// 表示
        /// </summary>
        public static PopupWindow Show(Action<PopupWindow> initialize, bool showWithoutActivate)
        {
            var popup = new PopupWindow(showWithoutActivate);
            // The callback runs before the window is shown, so content, size and MaxOpacity set
            // there are in place when Loaded starts the fade.
            initialize(popup);
            popup.Show();
            return popup;
        }

        /// <summary>
        /// ダイアログ表示
        /// </summary>
        public static void ShowDialog(Action<PopupWindow> initialize)
        {
            var popup = new PopupWindow();
            initialize(popup);
            popup.ShowDialog();
        }

        /// <summary>
        /// オパシティの最大値（フェードインによって最大値になる）
        /// </summary>
        public double MaxOpacity { get; set; }
        
        /// <summary>
        /// 終了開始フラグ
        /// </summary>
        private bool isClosing = false;

        /// <summary>
        /// 見せるがActiveにならないフラグ
        /// </summary>
        private bool showWithoutActivate = false;

        /// <summary>
        /// フェードイン用タイマー
        /// </summary>
        private Timer timerFadeIn = null;

        /// <summary>
        /// フェードアウト用タイマー
        /// </summary>
        private Timer timerFadeOut = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private PopupWindow(bool showWithoutActivate = false)
        {
            MaxOpacity = 1.0;

            this.showWithoutActivate = showWithoutActivate;

            // このウィンドウ自体のプロパティ設定
            this.WindowStyle = WindowStyle.None;
            this.AllowsTransparency = true;
            this.Background = System.Windows.Media.Brushes.Transparent;
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.ShowInTaskbar = false;
            // The 1 by 1 size and 0.1 opacity keep the window almost invisible unless the
            // initialize callback changes them, while the fade-in raises Opacity.
            this.Width = 1;
            this.Height = 1;
            this.Opacity = 0.1;
            this.Topmost = true;

            // 起動時にフェードインを行う
            this.Loaded += (s, e) =>
            {
                if (isClosing) return;
                timerFadeIn = new Timer(_ =>
                {
                    // フェードイン処理
                    Application.Current.Dispatcher.Invoke((Action)(() =>
                    {
                        try
                        {
                            if (this.Opacity >= this.MaxOpacity || isClosing)
                            {
                                timerFadeIn.Dispose();
                                timerFadeIn = null;
                            }
                            else if (this.Visibility == Visibility.Visible)
                            {
                                // Steps stop at MaxOpacity. From the starting 0.1 to the default
                                // 1.0 that is about 18 ticks, roughly 180 ms at the nominal
                                // interval. A hidden window keeps its opacity until it is visible
                                // again.
                                this.Opacity = Math.Min(MaxOpacity, this.Opacity + 0.05);
                            }
                        }
                        catch (Exception) { }
                    }));
                }, null, 10, 10);
            
            };

            // モードレスウィンドウは終了時にフェードアウトを行う
            this.Closing += (s, e) =>
            {
                // The first close request only starts the fade-out and is cancelled below. The
                // timer calls Close again once Opacity reaches zero, and that call goes through
                // because isClosing is set and Opacity is no longer positive.
                if (!isClosing)
                {
                    isClosing = true;
                    timerFadeOut = new Timer(_ =>
                    {
                        // フェードアウト処理
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            try
                            {
                                if (this.Opacity <= 0)
                                {
                                    timerFadeOut.Dispose();
                                    timerFadeOut = null;
                                }
                                else
                                {
                                    // From 1.0 the fade-out takes about 20 ticks.
                                    this.Opacity -= 0.05;
                                }

                                if (this.Opacity <= 0) this.Close();
                            }
                            catch (Exception) { }
                        }));
                    }, null, 10, 10);
                }

                // 完全に見えなくなるまでは終了しない
                if (this.Opacity > 0) e.Cancel = true;
            };

            // 終了時にタイマーを破棄する
            this.Closed += (s, e) =>
            {
                try
                {
                    timerFadeIn.Dispose();
                    timerFadeOut.Dispose();
                }
                catch (Exception) { }
            };

            // ウィンドウがフォーカスを失ったら自動的に終了
            this.Deactivated += (s, e) => this.Close();
        }
    }
}
