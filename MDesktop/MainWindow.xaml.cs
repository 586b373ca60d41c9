using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using MTail3;

namespace MDesktop
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        private Timer timer = null;
        public MainWindow()
        {
            InitializeComponent();
            InitWindow.Start();
            // Refreshes the preview once a second; the callback runs on a pool thread, so the work
            // is marshalled to the UI dispatcher.
            timer = new Timer((e) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        UpdateDesktopImage();
                    }
                    catch (Exception ex)
                    {
                        MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                        Close();
                    }
                }));
            },
            null,
            1000,
            1000);
            Closing += MainWindow_Closing;
            PreviewKeyDown += (s, e) =>
            {
                if (e.Key == Key.Escape)
                    Close();
            };
            // Losing focus closes the preview, except after a double click, whose own close path
            // forwards the click on exit.
            Deactivated += (s, e) =>
            {
                if (!bMouseDoubleClicked)
                    Close();
            };
            Loaded += MainWindow_Loaded;
            img.MouseLeftButtonDown += (s, e) =>
            {
                // ClickCount of 2 or more is forwarded as a double click so the desktop opens the
                // item under the pointer.
                mouseEvent((e.ClickCount >= 2) ? WinMsg.WM_LBUTTONDBLCLK : WinMsg.WM_LBUTTONDOWN, WinMsg.MK_LBUTTON, e);
            };
            img.MouseLeftButtonUp += (s, e) =>
            {
                mouseEvent(WinMsg.WM_LBUTTONUP, WinMsg.MK_LBUTTON, e);
            };
            UpdateDesktopImage();
            img.ContextMenu = new ContextMenu();
            img.ContextMenu.Items.Add(new MenuItem() { Header= MDesktop.Properties.Resources.MENU_OPEN_IN_EXPLORER, Icon= loadImageFromResource("/Resources/openexplorer.png") });
            img.ContextMenu.Items.OfType<MenuItem>().Last().Click += (s, e) =>
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("explorer.exe", "shell:desktop"));
            };
            img.ContextMenu.Items.Add(new Separator());
            img.ContextMenu.Items.Add(new MenuItem() { Header = MDesktop.Properties.Resources.MENU_DISPLAY_RESOLUTION, Icon = loadImageFromResource("/Resources/desktop_resolution.png") });
            img.ContextMenu.Items.OfType<MenuItem>().Last().Click += (s, e) =>
            {
                System.Diagnostics.Process.Start("desk.cpl");
            };
            img.ContextMenu.Items.Add(new MenuItem() { Header = MDesktop.Properties.Resources.MENU_PERSONAL_SETTING, Icon = loadImageFromResource("/Resources/desktop_personalize.png") });
            img.ContextMenu.Items.OfType<MenuItem>().Last().Click += (s, e) =>
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("rundll32.exe", "shell32.dll,Control_RunDLL desk.cpl,,2"));
            };
        }

        System.Windows.Controls.Image loadImageFromResource(string path)
        {
            return new System.Windows.Controls.Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,," + path)),
                Width=16,
                Height=16
            };
        }

        bool bMouseDoubleClicked = false;

        bool closeStarted = false, closeOk = false;
        /// <summary>
        /// fermeture de la fenêtre
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing runs twice: the first pass cancels and starts the shrink animation, whose
            // end sets closeOk and calls Close again to let it through.
            if (closeOk) return;
            e.Cancel = true;
            // Further close requests during the animation are ignored so it is not restarted.
            if (closeStarted)
            {
                return;
            }
            closeStarted = true;
            try
            {
                // The timer is stopped first so a tick cannot resize or close the window
                // mid-animation.
                if (timer != null)
                    timer.Dispose();
                anim(false, new Action(() =>
                {
                    closeOk = true;
                    Close();
                }));
            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
            }
        }

        /// <summary>
        /// affichage de la fenêtre
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            anim(true);
        }

        /// <summary>
        /// animation d'ouverture ou de fermeture de la fenêtre
        /// </summary>
        /// <param name="start">ouverture</param>
        private void anim(bool start, Action animEnd = null)
        {
            try
            {
                Storyboard storyboard = new Storyboard();

                var offset = 5;

                // The window sits 5 units inside the bottom-right corner of the primary working
                // area.
                Left = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right - Width - offset;
                Top = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom - Height - offset;

                DoubleAnimation animationX = new DoubleAnimation
                {
                    From = start ? 0 : 1,
                    To = start ? 1 : 0,
                    Duration = TimeSpan.FromSeconds(.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                Storyboard.SetTarget(animationX, grid);
                Storyboard.SetTargetProperty(animationX, new PropertyPath("RenderTransform.Children[0].ScaleX"));
                storyboard.Children.Add(animationX);

                DoubleAnimation animationY = new DoubleAnimation
                {
                    From = start ? 0 : 1,
                    To = start ? 1 : 0,
                    Duration = TimeSpan.FromSeconds(.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                Storyboard.SetTarget(animationY, grid);
                Storyboard.SetTargetProperty(animationY, new PropertyPath("RenderTransform.Children[0].ScaleY"));
                storyboard.Children.Add(animationY);

                // Translating by the full size while scaling from 0 makes the preview grow out of
                // the bottom-right corner.
                DoubleAnimation animationTX = new DoubleAnimation
                {
                    From = start ? Width : 0,
                    To = start ? 0 : Width,
                    Duration = TimeSpan.FromSeconds(.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                Storyboard.SetTarget(animationTX, grid);
                Storyboard.SetTargetProperty(animationTX, new PropertyPath("RenderTransform.Children[1].X"));
                storyboard.Children.Add(animationTX);

                DoubleAnimation animationTY = new DoubleAnimation
                {
                    From = start ? Height : 0,
                    To = start ? 0 : Height,
                    Duration = TimeSpan.FromSeconds(.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                Storyboard.SetTarget(animationTY, grid);
                Storyboard.SetTargetProperty(animationTY, new PropertyPath("RenderTransform.Children[1].Y"));
                storyboard.Children.Add(animationTY);

                DoubleAnimation animationO = new DoubleAnimation
                {
                    From = start ? 0 : 0.93,
                    To = start ? 0.93 : 0,
                    Duration = TimeSpan.FromSeconds(.5),
                    EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut }
                };
                Storyboard.SetTarget(animationO, this);
                Storyboard.SetTargetProperty(animationO, new PropertyPath("Opacity"));
                storyboard.Children.Add(animationO);

                storyboard.Completed += (s, e) =>
                {
                    if (animEnd != null)
                    {
                        animEnd();
                    }

                };
                storyboard.Begin();

            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                // If the storyboard cannot be built the callback still runs, otherwise a pending
                // close would never complete.
                if (animEnd != null)
                {
                    animEnd();
                }
            }
        }

        private void mouseEvent(int message, int wParam, MouseEventArgs e)
        {
            mouseEvent(message, wParam, e.GetPosition(img));
        }

        private void mouseEvent(int message, int wParam, MouseButtonEventArgs e)
        {
            mouseEvent(message, wParam, e.GetPosition(img));
        }

        private void mouseEvent(int message, int wParam, System.Windows.Point pt)
        {
            int xPos = (int)pt.X;
            int yPos = (int)pt.Y;

            // Left and top start at 0, so they only become negative when a screen lies left of or
            // above the primary one.
            int left = 0, top = 0, right = 0;
            foreach (var screen in System.Windows.Forms.Screen.AllScreens)
            {
                left = Math.Min(left, screen.Bounds.Left);
                top = Math.Min(top,screen.Bounds.Top);
                right = Math.Max(right, screen.Bounds.Right);
            }
            if (App.modeAllScreen)
            {
                // In all-screen mode the preview spans the virtual desktop width; a 1152-wide
                // image of a 3840-wide desktop gives zoom 3.33, so x=300 maps to 1000.
                var zoom = (right - left) / img.Width;
                xPos = (int)(xPos * zoom);
                yPos = (int)(yPos * zoom);
            }
            else
            {
                var zoom = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / img.Width;
                // The preview shows only the primary screen, which sits at minus left/top inside
                // the captured desktop, so that offset is applied.
                xPos = (int)(xPos * zoom) - left;
                yPos = (int)(yPos * zoom) - top;
            }

            var hwndDesktop = getDeskTopListViewHandle();
            if (hwndDesktop == IntPtr.Zero)
                return;

            if (message == WinMsg.WM_LBUTTONDBLCLK)
            {
                bMouseDoubleClicked = true;
                // The double click is posted only when the application exits, so the desktop gets
                // the click after the topmost preview is gone.
                Application.Current.Exit += (s, e) =>
                {
                    SDK.PostMessage(hwndDesktop, (uint)message, wParam, SDK.MakeLParam(xPos, yPos));
                    System.Diagnostics.Debug.WriteLine("message=" + message);
                    SDK.PostMessage(hwndDesktop, WinMsg.WM_LBUTTONUP, wParam, SDK.MakeLParam(xPos, yPos));
                };
                Close();
            }
            else
            {
                SDK.PostMessage(hwndDesktop, (uint)message, wParam, SDK.MakeLParam(xPos, yPos));
                System.Diagnostics.Debug.WriteLine("message=" + message);
            }

            UpdateDesktopImage();
        }

        private IntPtr getDeskTopListViewHandle()
        {
            var hwndDesktop = IntPtr.Zero;
            // Icons usually live under Progman; when the wallpaper has been split off they sit
            // under a WorkerW window instead.
            if (hwndDesktop == IntPtr.Zero)
            {
                hwndDesktop = SDK.FindWindow("Progman", null);
                if (hwndDesktop != IntPtr.Zero)
                    hwndDesktop = SDK.FindWindowEx(hwndDesktop, IntPtr.Zero, "SHELLDLL_DefView", null);
                if (hwndDesktop != IntPtr.Zero)
                    hwndDesktop = SDK.FindWindowEx(hwndDesktop, IntPtr.Zero, "SysListView32", "FolderView");
            }
            if (hwndDesktop == IntPtr.Zero)
            {
                IntPtr hwnd = IntPtr.Zero;
                // This loop walks every top-level WorkerW until one holds the list view; after the
                // last one FindWindowEx returns zero, and zero is returned.
                while (hwndDesktop == IntPtr.Zero)
                {
                    hwndDesktop = hwnd = SDK.FindWindowEx(IntPtr.Zero, hwnd, "WorkerW", null);
                    if (hwnd == IntPtr.Zero) break;
                    hwndDesktop = SDK.FindWindowEx(hwndDesktop, IntPtr.Zero, "SHELLDLL_DefView", null);
                    if (hwndDesktop != IntPtr.Zero)
                        hwndDesktop = SDK.FindWindowEx(hwndDesktop, IntPtr.Zero, "SysListView32", "FolderView");
                }
            }
            return hwndDesktop;
        }

        public void UpdateDesktopImage()
        {
            try
            {
                var screenCapture = new ScreenCapture();
                var hwndDesktop = getDeskTopListViewHandle();
                if (hwndDesktop == IntPtr.Zero)
                    return;
                using (var image = screenCapture.CaptureScreen(hwndDesktop))
                {
                    int scaleW = 0, scaleH = 0;
                    var rcImg = new System.Drawing.Rectangle(0, 0, 0, 0);

                    if (App.modeAllScreen)
                    {
                        scaleW = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width * 0.6d);
                        // Width is 60% of the primary screen and height follows the capture's
                        // aspect; if that is too tall, height drops to 80% of the screen and width
                        // is recomputed.
                        scaleH = scaleW * image.Height / image.Width;
                        if (scaleH > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height)
                        {
                            scaleH = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height * 0.8d);
                            scaleW = scaleH * image.Width / image.Height;
                        }
                        rcImg.Width = image.Width;
                        rcImg.Height = image.Height;
                    }
                    else
                    {
                        int left = 0, top = 0;
                        foreach (var screen in System.Windows.Forms.Screen.AllScreens)
                        {
                            left = Math.Min(left, screen.Bounds.Left);
                            top = Math.Min(top, screen.Bounds.Top);
                        }
                        scaleW = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width * 0.6d);
                        // The primary screen is cut from the full desktop capture at the offset
                        // opposite to the most negative screen origin.
                        scaleH = (int)(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height * 0.6d);
                        rcImg.X -= left;
                        rcImg.Y -= top;
                        rcImg.Width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
                        rcImg.Height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
                    }

                    var scaleImg = new Bitmap(scaleW, scaleH);
                    using (Graphics gp = Graphics.FromImage(scaleImg))
                    {
                        gp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        gp.DrawImage(image, new System.Drawing.Rectangle(0, 0, scaleW, scaleH), rcImg, System.Drawing.GraphicsUnit.Pixel);
                    }
                    var bi = new BitmapImage();
                    var imageStream = new MemoryStream();
                    scaleImg.Save(imageStream, ImageFormat.Png);
                    scaleImg.Dispose();
                    // The stream is rewound before BitmapImage reads it, otherwise it would decode
                    // from the end and find nothing.
                    imageStream.Position = 0;
                    bi.BeginInit();
                    bi.StreamSource = imageStream;
                    bi.EndInit();
                    img.Source = bi;
                    img.Width = scaleW;
                    img.Height = scaleH;
                    // Window and image take the scaled size, which anim uses to place the window
                    // at the corner.
                    Width = scaleW;
                    Height = scaleH;
                }
            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                Close();
            }
        }
    }

}
