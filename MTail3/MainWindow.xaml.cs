namespace MTail3
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
    using MTail3.Controls;
    using MTail3.Document;
    using Ionic.Zip;
    using MTail3.Commons;
    using MTail3.Properties;
    using MTail3.ViewModel;

    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : WindowBase
    {
        /// <summary>
        /// ビューモデルクラス 
        /// </summary>
        private MainWindowViewModel mainViewModel = null;

        /// <summary>
        /// バージョンチェックのタイマー
        /// </summary>
        private System.Threading.Timer versionCheckTimer = null;
        /// <summary>
        /// バージョンチェックのタイマロック用
        /// </summary>
        private object versionCheckTimerLock = new object();
        /// <summary>
        /// バージョンチェックのタイマの初回開始時間
        /// </summary>
        private int versionCheckTimeInit = 1000;       
        /// <summary>
        /// バージョンチェックのタイマの間隔
        /// </summary>
        private int versionCheckTimeInterval = 3600000;
        /// <summary>
        /// バージョンチェックで見つけた新バージョン
        /// </summary>
        private string newVersionNo = string.Empty;

        /// <summary>
        /// コンストラクタ.
        /// </summary>
        public MainWindow()
        {
            try
            {
                InitializeComponent();

                if (!System.IO.Directory.Exists(AvalonDockUtil.WorkspaceBase.DataFolder))
                {
                    System.IO.Directory.CreateDirectory(AvalonDockUtil.WorkspaceBase.DataFolder);
                }

                this.mainViewModel = new MainWindowViewModel();
                this.mainViewModel.CurrentProfile = IniFile.GetString("Values", "CurrentProfile", null);
                this.mainViewModel.LayoutName = this.mainViewModel.CurrentProfile;

                this.updateWindowTitle();

                this.mainViewModel.PropertyChanged += (s, e) =>
                {
                    try
                    {
                        if(e.PropertyName == "BeforeCurrentProfile")
                        {
                            this.mainViewModel.SaveLayout(_dockingManager);
                        }
                        if (e.PropertyName == "CurrentProfile")
                        {
                            IniFile.WriteString("Values", "CurrentProfile", this.mainViewModel.CurrentProfile);
                            this.mainViewModel.LayoutName = this.mainViewModel.CurrentProfile;
                            this.mainViewModel.Documents.Clear();
                            this.mainViewModel.LoadLayout(_dockingManager);

                            this.updateWindowTitle();
                        }

                        if (e.PropertyName == "DisplayStyle")
                        {
                            if (_dockingManager.DocumentsSource != null)
                            {
                                foreach (var item in _dockingManager.DocumentsSource)
                                {
                                }
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        Log.GetInstance().Error("例外発生", ex); throw;
                    }
                };

                this.DataContext = this.mainViewModel;

                this._dockingManager.DocumentClosing += (s, e) =>
                {
                    try
                    {
                        e.Document.CanClose = false;

                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                this.mainViewModel.Documents.Remove(e.Document.Content as AvalonDockUtil.DocumentContent);
                                
                                if (e.Document.Content is MemoDocument)
                                {
                                    this.mainViewModel.IsShowMemoView = false;

                                    ((MemoDocument)e.Document.Content).ViewModel.End();
                                }
                                else if (e.Document.Content is LogDocument)
                                {
                                    ((LogDocument)e.Document.Content).ViewModel.End();
                                }
                            }), System.Windows.Threading.DispatcherPriority.Background);
                    }
                    catch (Exception ex)
                    {
                        Log.GetInstance().Error("例外発生", ex); throw;
                    }
                };

                this.AllowDrop = true;
                this.PreviewDragOver += (s, e) =>
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
                    {
                        e.Effects = DragDropEffects.Copy;
                    }

                };
                this.Drop += (s, e) =>
                {
                    if (e.Data.GetDataPresent(DataFormats.FileDrop, true) == true)
                    {
                        var files = (e.Data.GetData(DataFormats.FileDrop, true) as string[]).Select(x => new Uri(x));
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    this.mainViewModel.AddItems(files);

                                }));
                    }
                };

                // マウスホイールによるツールバーサイズ変更処理
                this.toolbar.PreviewMouseWheel += (s, e) =>
                {
                    try
                    {
                        if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                        {
                            var val = this.mainViewModel.ToolbarSize;
                            var newVal = Math.Max(32, (val + e.Delta / 50));
                            newVal = Math.Min(100, newVal);
                            this.mainViewModel.ToolbarSize = newVal;

                            e.Handled = true;
                        }
                    }
                    catch(Exception me)
                    {

                    }
                };

                // 新バージョンチェック処理
                this.versionCheckTimer = new System.Threading.Timer(new System.Threading.TimerCallback(this.versionCheckTimerCallback), null, this.versionCheckTimeInit, this.versionCheckTimeInterval);

                this.Closed += (c, d) =>
                {
                    // バージョンチェックタイマー終了
                    try
                    {
                        lock (this.versionCheckTimerLock)
                        {
                            if (this.versionCheckTimer != null)
                            {
                                this.versionCheckTimer.Dispose();
                                this.versionCheckTimer = null;
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }
                };

                this.mainViewModel.init();

                // 前回のプロファイルのレイアウトを読み込み、終了時に保存する
                this.Loaded += (c, d) => this.mainViewModel.LoadLayout(_dockingManager);
                this.Closing += (c, d) => this.mainViewModel.SaveLayout(_dockingManager);
                this.Activated += (c, d) => this.mainViewModel.Activated();
                this.Deactivated += (c, d) => this.mainViewModel.Deactivated();

                //表示している場合には時計ウィンドウを復元
                if (IniFile.GetBool("Values", "ShowClockWindow", false))
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ClockWindow.ShowClock();
                    }),System.Windows.Threading.DispatcherPriority.ContextIdle);
                }
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex); throw;
            }

            InitWindow.Start();
        }

        /// <summary>
        /// 最小化ボタンクリックイベント.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        protected void MinimizeClick(object sender, RoutedEventArgs e)
        {
             this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 最大化ボタンクリックイベント.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        protected void RestoreClick(object sender, RoutedEventArgs e)
        {
            this.WindowState = this.WindowState == WindowState.Normal  ? WindowState.Maximized : WindowState.Normal;
        }

        /// <summary>
        /// 閉じるボタンクリックイベント.
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        protected void CloseClick(object sender, RoutedEventArgs e)
        {
             this.Close();
        }

        /// <summary>
        /// バージョンチェックタイマーのコールバックメソッド.
        /// </summary>
        /// <param name="state">状態オブジェクト</param>
        private void versionCheckTimerCallback(object state)
        {
            try
            {
                try
                {
                    // タイマーを停止
                    lock (this.versionCheckTimerLock)
                    {
                        if (this.versionCheckTimer != null) this.versionCheckTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                    }

                    using (WebClient client = new WebClient())
                    {
                        // リモートの文字列取得
                        string remotePage = client.DownloadString(@"http://updates.example/latest/");

                        // リモートのバージョン番号取得
                        var matchVersion = Regex.Match(remotePage, @"mtail3_version=\[(?<version>[0-9\.]*)\]", RegexOptions.IgnoreCase);
                        var matchDownloadSite = Regex.Match(remotePage, @"mtail3_download_site=\[(?<url>[^\]^""^<]*)\]", RegexOptions.IgnoreCase);
                        var matchLink = Regex.Match(remotePage, @"mtail3_download_link=\[(?<link>[^\]^""^<]*)\]", RegexOptions.IgnoreCase);
                        int remoteVersionNo = 0;
                        int localVersionNo = 0;

                        // ローカルバージョンとリモートバージョンを比較
                        if (matchVersion.Success == true &&
                            int.TryParse(matchVersion.Groups["version"].Value.Remove(0, "3.".Length), out remoteVersionNo) &&
                            int.TryParse(Assembly.GetExecutingAssembly().GetName().Version.ToString(2).Remove(0, "3.".Length), out localVersionNo) &&
                            localVersionNo < remoteVersionNo &&
                            matchLink.Success == true &&
                            IniFile.GetString("Version", "Checked", string.Empty) != matchVersion.Groups["version"].Value)
                        {
                            // 新バージョンが見つかった
                            this.newVersionNo = matchVersion.Groups["version"].Value;

                            // ダウンロードする
                            string basePath = Path.Combine(Path.GetTempPath(), "MTail3", "download");
                            Directory.CreateDirectory(basePath);

                            var ext = Path.GetExtension(matchLink.Groups["link"].Value).ToLower();

                            var downloadPath = Path.Combine(basePath, Path.GetFileNameWithoutExtension(matchLink.Value) + ext);

                            if (File.Exists(downloadPath) == true) File.Delete(downloadPath);
                            client.DownloadFile(matchLink.Groups["link"].Value, downloadPath);

                            // 解凍する

                            try
                            {
                                // 1. docxが解凍できるかテスト
                                if (Path.GetExtension(downloadPath).ToLower().Equals(".docx"))
                                {
                                    using (ZipFile zip = new ZipFile(downloadPath, Encoding.GetEncoding(932)))
                                    {
                                        var tempPath = Path.Combine(Path.GetDirectoryName(basePath), "download_temp");
                                        Directory.CreateDirectory(tempPath);

                                        zip.ExtractAll(tempPath, ExtractExistingFileAction.OverwriteSilently);

                                        var binPath = Directory.GetFiles(Path.Combine(tempPath, "word", "embeddings"), "MTail*.bin").FirstOrDefault();

                                        if (string.IsNullOrEmpty(binPath) == false)
                                        {
                                            using (var zip2 = new ZipFile(binPath, Encoding.GetEncoding(932)))
                                            {
                                                zip2.ExtractAll(basePath, ExtractExistingFileAction.OverwriteSilently);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // 2. 解凍する
                                    using (ZipFile zip = new ZipFile(downloadPath, Encoding.GetEncoding(932)))
                                    {
                                        zip.ExtractAll(basePath, ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }
                            }
                            finally
                            {
                                File.Delete(downloadPath);
                            }

                        }
                        else
                        {
                            // バージョンが同じか、リンクが見つからない
                            this.newVersionNo = string.Empty;
                        }

                        // タイトル領域に更新メッセージをセット
                        this.mainViewModel.NewVersionMessageVisibility = string.IsNullOrEmpty(this.newVersionNo) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
                        this.mainViewModel.NewVersionMessage = string.IsNullOrEmpty(this.newVersionNo) ? string.Empty : string.Format(MTail3.Properties.Resources.NEW_VERSION_MESSAGE, this.newVersionNo);
                        this.mainViewModel.NewVersionDownloadSite = matchDownloadSite.Success == false ? string.Empty : matchDownloadSite.Groups["url"].Value;

                        this.mainViewModel.NewVersion = this.newVersionNo;
                    }
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("バージョンチェックで例外発生", ex);
                }
            }
            finally
            {
                // タイマーを再開
                lock (this.versionCheckTimerLock)
                {
                    if (this.versionCheckTimer != null) this.versionCheckTimer.Change(this.versionCheckTimeInterval, this.versionCheckTimeInterval);
                }
            }
        }

       /// <summary>
        /// ウィンドウタイトルを更新する.
        /// </summary>
        private void updateWindowTitle()
        {
            try
            {
                this.Title = "MTail3 - version " + Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + " - " + this.mainViewModel.LayoutName;
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex); throw;
            }
        }

        private void Title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState != MouseButtonState.Pressed) return;

            DragMove();
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            HwndSource source = (HwndSource)HwndSource.FromVisual(this);
            source.AddHook(HwndSourceHook);
            base.OnSourceInitialized(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // 時計ウィンドウが表示されていたら消す
                IniFile.WriteBool("Values", "ShowClockWindow", ClockWindow.IsShow);

                ClockWindow.HideClock();

                HwndSource source = (HwndSource)HwndSource.FromVisual(this);
                source.RemoveHook(HwndSourceHook);

                base.OnClosed(e);
            }
            catch (Exception ex)
            {

            }
        }

        static bool mouseOnControl(FrameworkElement element, Point ptScreen)
        {
            Point ptClientTL = element.PointToScreen(new Point(0, 0));
            Point ptClientBR = element.PointToScreen(new Point(element.ActualWidth, element.ActualHeight));
            Rect rcClient = new Rect(ptClientTL, ptClientBR);
            return rcClient.Contains(ptScreen);
        }

        public IntPtr HwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_NCHITTEST = 0x84;

            if (msg == WM_NCHITTEST)
            {
                handled = true;

                Point ptScreen = new Point((short)((int)lParam & 0xffff), (short)(((int)lParam >> 16) & 0xffff));
                Point ptClient = this.PointFromScreen(ptScreen);

                if (mouseOnControl(closeButton, ptScreen) || mouseOnControl(minimizeButton, ptScreen) || mouseOnControl(restoreButton, ptScreen))
                {
                    handled = false;
                    return IntPtr.Zero;
                }
                else if (mouseOnControl(sysMenuImage, ptScreen) || mouseOnControl(newVersionPanel, ptScreen))
                {
                    // メニュー部分
                    handled = false;
                    return IntPtr.Zero;
                }
                double resizeHandleHeight = SystemParameters.ResizeFrameHorizontalBorderHeight;
                double resizeHandleWidth = SystemParameters.ResizeFrameVerticalBorderWidth;

                double titlebarHeight = this.gridTitle.ActualHeight;

                if (new Rect(0, 0, resizeHandleWidth, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(13/*HTTOPLEFT*/);
                else if (new Rect(Width - resizeHandleWidth, 0, resizeHandleWidth, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(14/*HTTOPRIGHT*/);
                else if (new Rect(0, Height - resizeHandleHeight, resizeHandleWidth, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(16/*HTBOTTOMLEFT*/);
                else if (new Rect(Width - resizeHandleWidth, Height - resizeHandleHeight, resizeHandleWidth, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(17/*HTBOTTOMRIGHT*/);
                else if (new Rect(0, 0, Width, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(12/*HTTOP*/);
                else if (new Rect(0, 0, resizeHandleWidth, Height).Contains(ptClient))
                    return new IntPtr(10/*HTLEFT*/);
                else if (new Rect(Width - resizeHandleWidth, 0, resizeHandleWidth, Height).Contains(ptClient))
                    return new IntPtr(11/*HTRIGHT*/);
                else if (new Rect(0, Height - resizeHandleHeight, Width, resizeHandleHeight).Contains(ptClient))
                    return new IntPtr(15/*HTBOTTOM*/);
                else if (new Rect(0, 0, Width, titlebarHeight).Contains(ptClient))
                    return new IntPtr(2/*HTCAPTION*/);
                else
                    handled = false;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// マウス右ボタンアップイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベントデータ</param>
        private void TimeArea_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ContextMenu menu = new ContextMenu();

            var clockMenu = new MenuItem();
            clockMenu.Header = MTail3.Properties.Resources.MENU_ITEM_SHOW_CLOCK_WINDOW;
            clockMenu.IsCheckable = true;
            clockMenu.IsChecked = ClockWindow.IsShow;
            clockMenu.Click += (c, d) =>
            {
                if (ClockWindow.IsShow) ClockWindow.HideClock();
                else ClockWindow.ShowClock();
            };

            menu.Items.Add(clockMenu);            

            var moveClockMenu = new MenuItem();
            moveClockMenu.Header = MTail3.Properties.Resources.MENU_ITEM_MOVE_CLOCK_WINDOW;
            moveClockMenu.IsEnabled = ClockWindow.IsShow;
            moveClockMenu.Click += (c, d) =>
            {
                if (ClockWindow.IsShow) ClockWindow.MoveClock();
            };
            menu.Items.Add(moveClockMenu);

            menu.IsOpen = true;
        }
    }
}
