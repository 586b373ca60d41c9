/*
 * Acts as the view model of the main window: it builds the settings menu, holds the search-folder
 * and pattern fields with their validity brushes, and opens log files as LogDocument tabs or a
 * single MemoDocument tab in the inherited Documents collection. The profile list starts from the
 * *.layout files in DataFolder, and creating, deleting and importing profiles all end in a change
 * of CurrentProfile, whose BeforeCurrentProfile and CurrentProfile notifications bracket each
 * switch. ModifySerializedXml adds FilePath attributes to the saved layout XML and writes window
 * and per-file values to SettingFile, and RestoreDocumentsFromBytes reads both back in the same
 * shape. Two thread-pool timers run once started: one polls the launcher folder every second and
 * reloads the toolbar on the UI thread when it changes, and the other refreshes the Now clock text
 * every 100 ms. init fills the menu that OpenMenuCommand shows and appends items on each call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Livet;
using MTail3.Commons;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using MTail3.Document;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Media.Imaging;
using Xceed.Wpf.AvalonDock.Layout;
using System.Diagnostics;
using MTail3.Properties;
using System.Xml.Linq;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Media;
using System.Reflection;
using System.Threading;
using MTail3.Controls;
using AvalonDockUtil;


namespace MTail3.ViewModel
{
    /// <summary>
    /// Documents, ActiveDocument, LauncherPath, SettingFile, LayoutFile, DataFolder and the other
    /// members used but not declared here come from WorkspaceBase, whose serialization hooks are
    /// overridden further down.
    /// </summary>
    public class MainWindowViewModel : WorkspaceBase
    {
        /** メニュー */
        private ContextMenu menu = new ContextMenu();

        /** 空ランチャーとみなされるボタンのサイズ */
        public const double TOOLBAR_DEFAULT_SIZE = 43;
        /** ツールバーボタンアイテム */
        private ObservableCollection<ToolButtonViewModel> toolBarItems = null;
        /// <summary>
        /// Created on the first checkToolbar call and kept afterwards; a non-null value is what
        /// stops later calls from starting a second poller.
        /// </summary>
        private Timer checkToolbarTimer = null;
        /** プロファイル保存所 */
        private ObservableCollection<string> profiles = null;
        /** プロファイル現在値格納 */
        private string currentProfile = null;

        /** 表示スタイル情報 */
        public class DisplayStyleInfo
        {
            /// <summary>
            /// Visibility is for parts shown only in normal mode and VisibilityOpp for parts shown
            /// only in stealth mode; UpdateDisplayStyle always sets them to opposite values.
            /// </summary>
            public Visibility Visibility { get; set; }
            public Visibility VisibilityOpp { get; set; }
            /// <summary>
            /// TitleBackground also depends on whether the window is active, while Background and
            /// Margin depend only on stealth mode.
            /// </summary>
            public Brush TitleBackground { get; set; }
            public Brush Background { get; set; }
            public double Opacity { get; set; }
            public Thickness Margin { get; set; }
        }

        // 設定XML読み込み時にMemoViewActivate()が発生しないようにする用
        private bool disableMemoViewActivate = false;
        /// <summary>
        /// Null counts as false wherever this is read, and the memo path change tests it with ==
        /// true, which null also fails.
        /// </summary>
        private bool? isShowMemoView = false;

        /// <summary>
        /// Only stored and announced; null is read as false by the menu and when saving.
        /// </summary>
        private bool? isShowStatusBar = false;

        /// <summary>
        /// Keeps the chosen size even while the ToolbarSize getter reports 0; this field, not the
        /// getter, is what gets saved.
        /// </summary>
        private double toolbarSize = TOOLBAR_DEFAULT_SIZE;

        /// <summary>
        /// Created on the first read of Now and never replaced afterwards.
        /// </summary>
        private Timer timeUpdateTimer = null;

        #region public void init()

        /// <summary>
        /// 初期処理。MainWindow側からロード直後に呼ばれます。
        /// </summary>
        public void init()
        {
            // Sets DisplayStyle before the view can read it; passing false keeps the stealth flag
            // at its initial off state.
            UpdateDisplayStyle(false);

            /** ランチャーフォルダ */
            {
                // Each menu entry is built in its own block so that the item variable captured by
                // that entry's lambdas is a separate variable.
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_ADD_TO_LAUNCHER;
                item.Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/launcher.png")), Width = 16, Height = 16 };
                item.Click += (c, d) => OpenLauncherFolderCommand.Execute(null);
                menu.Items.Add(item);
            }
            /** プロファイルインポート */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_IMPORT_PROFILE;
                item.Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/MTail.ico")), Width = 16, Height = 16 };
                item.Click += (c, d) => ImportProfileCommand.Execute(null);
                menu.Items.Add(item);
            }
            /** MDesktopのランチャー設定 */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_MDESKTOP_SETTING;
                item.Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/MDesktop.png")), Width = 16, Height = 16 };
                item.Click += (c, d) => Process.Start(Path.Combine(Env.RootDir, "MDesktop.exe"));
                menu.Items.Add(item);
            }

            menu.Items.Add(new Separator());
            /** メモ */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_MEMO;
                item.IsCheckable = true;
                item.Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/memo.png")), Width = 16, Height = 16 };
                // The check mark is refreshed on every opening because IsShowMemoView also changes
                // outside this item, for example when settings are restored or the memo path is
                // changed.
                menu.Opened += (c, d) => item.IsChecked = IsShowMemoView ?? false;
                // IsCheckable flips IsChecked by itself, but the value that counts is
                // IsShowMemoView, flipped here; its setter adds or removes the memo tab.
                item.Click += (c, d) => IsShowMemoView = !(IsShowMemoView ?? false);
                menu.Items.Add(item);
            }
            /** ステータスバー */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_STATUSBAR;
                item.IsCheckable = true;
                item.Icon = new System.Windows.Controls.Image() { Source = new BitmapImage(new Uri("pack://application:,,,/Resources/time.png")), Width = 16, Height = 16 };
                // Same pattern as the memo item: the check mark is read from IsShowStatusBar on
                // opening and the click flips the property.
                menu.Opened += (c, d) => item.IsChecked = IsShowStatusBar ?? false;
                item.Click += (c, d) => IsShowStatusBar = !(IsShowStatusBar ?? false);
                menu.Items.Add(item);
                menu.Items.Add(new Separator());

                /** メモファイルのパス変更 */
                var item2 = new MenuItem();
                item2.Header = Resources.MENU_ITEM_CHANGE_MEMO;
                item2.Click += (c, d) =>
                {
                    // 現在のパスを控えておく
                    string currentMemoPath = IniFile.GetString("Common", "MemoFilePath", Path.Combine(Env.RootDir, "memo.txt"));

                    CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                    dialog.Title = Resources.MENU_ITEM_CHANGE_MEMO;
                    dialog.IsFolderPicker = false;
                    // The dialog opens in the folder of the current memo file, which defaults to
                    // memo.txt under Env.RootDir when the ini has no Common/MemoFilePath entry.
                    dialog.InitialDirectory = Path.GetDirectoryName(currentMemoPath);
                    dialog.AddToMostRecentlyUsedList = false;
                    dialog.AllowNonFileSystemItems = false;
                    dialog.DefaultDirectory = string.Empty;
                    dialog.EnsureFileExists = true;
                    dialog.EnsurePathExists = true;
                    dialog.EnsureReadOnly = false;
                    dialog.EnsureValidNames = true;
                    dialog.Multiselect = false;
                    dialog.ShowPlacesList = true;

                    // Cancelling leaves the ini and the memo tab untouched.
                    if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                    {
                        return;
                    }

                    // Picking the same file again does nothing; a different file is written to the
                    // ini under Common/MemoFilePath.
                    if (currentMemoPath != dialog.FileName)
                    {
                        currentMemoPath = dialog.FileName;

                        IniFile.WriteString("Common", "MemoFilePath", currentMemoPath);
                        // When the memo is showing, switching it off and on removes the current
                        // MemoDocument, ending its view model, and creates a fresh one after the
                        // new path has been written.
                        if (IsShowMemoView == true)
                        {
                            IsShowMemoView = false;
                            IsShowMemoView = true;
                        }
                    }
                };
                menu.Items.Add(item2);
            }

            menu.Items.Add(new Separator());

            /** 時計ウィンドウ表示 */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_SHOW_CLOCK_WINDOW;
                item.IsCheckable = true;
                // ClockWindow.IsShow is read on each opening so the check mark reflects the
                // clock's state at that moment.
                menu.Opened += (c, d) => item.IsChecked = ClockWindow.IsShow;
                item.Click += (c, d) => { if (ClockWindow.IsShow) ClockWindow.HideClock(); else ClockWindow.ShowClock(); };
                menu.Items.Add(item);
            }
            /** 時計ウィンドウ位置移動 */
            {
                var item = new MenuItem();
                item.Header = Resources.MENU_ITEM_MOVE_CLOCK_WINDOW;
                // Moving is only offered while the clock is visible, and the click handler checks
                // IsShow again before moving it.
                menu.Opened += (c, d) => item.IsEnabled = ClockWindow.IsShow;
                item.Click += (c, d) => { if (ClockWindow.IsShow) ClockWindow.MoveClock(); };
                menu.Items.Add(item);
            }
        }
        #endregion

        #region 画面表示要素

        private string targetDir;

        public string TargetDir
        {
            get { return targetDir; }
            set
            {
                try
                {
                    // Like the other setters in this class, an unchanged value returns before any
                    // notification, and any exception is logged and rethrown to the caller.
                    if (targetDir == value) return;
                    targetDir = value;
                    RaisePropertyChanged("TargetDir");

                    bool isValid = false;
                    try
                    {
                        // The folder is valid when it is empty or exists; valid gives a white
                        // background and invalid gives pink. Any exception from the path check
                        // leaves it invalid, so the field turns pink.
                        isValid = string.IsNullOrEmpty(targetDir) || Directory.Exists(targetDir);
                    }
                    catch (Exception)
                    {
                    }
                    TargetDirBrush = isValid ? Brushes.White : Brushes.LightPink;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }


        private Brush targetDirBrush;

        public Brush TargetDirBrush
        {
            get { return targetDirBrush; }
            set
            {
                try
                {
                    if (targetDirBrush == value) return;
                    targetDirBrush = value;
                    RaisePropertyChanged("TargetDirBrush");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private string targetExt;

        public string TargetExt
        {
            get { return targetExt; }
            set
            {
                try
                {
                    if (targetExt == value) return;
                    targetExt = value;
                    RaisePropertyChanged("TargetExt");

                    // White when Util.RegexPatternCheck accepts the text with its second argument
                    // true, pink otherwise; the text is stored either way, so an invalid pattern
                    // still reaches OpenDirCommand.
                    TargetExtBrush = Util.RegexPatternCheck(targetExt, true) ? Brushes.White : Brushes.LightPink;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private Brush targetExtBrush;

        public Brush TargetExtBrush
        {
            get { return targetExtBrush; }
            set
            {
                try
                {
                    if (targetExtBrush == value) return;
                    targetExtBrush = value;
                    RaisePropertyChanged("TargetExtBrush");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private string titleRemovePattern;

        public string TitleRemovePattern
        {
            get { return titleRemovePattern; }
            set
            {
                try
                {
                    if (titleRemovePattern == value) return;
                    titleRemovePattern = value;
                    RaisePropertyChanged("TitleRemovePattern");

                    TitleRemovePatternBrush = Util.RegexPatternCheck(titleRemovePattern, true) ? Brushes.White : Brushes.LightPink;

                    // The new pattern is pushed into every open LogDocument; tabs opened later get
                    // it from NewDocument, and RestoreDocumentsFromBytes sets it again after
                    // loading.
                    foreach (var doc in this.Documents)
                    {
                        if (doc is LogDocument)
                        {
                            (doc as LogDocument).ViewModel.TitleRemovePattern = value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private Brush titleRemovePatternBrush;

        public Brush TitleRemovePatternBrush
        {
            get { return titleRemovePatternBrush; }
            set
            {
                try
                {
                    if (titleRemovePatternBrush == value) return;
                    titleRemovePatternBrush = value;
                    RaisePropertyChanged("TitleRemovePatternBrush");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        #region ツールバー項目

        public ObservableCollection<ToolButtonViewModel> ToolBarItems
        {
            get 
            {
                try
                {
                    // The first read loads the buttons from LauncherPath and starts the
                    // once-per-second poller.
                    if (toolBarItems == null)
                    {
                        toolBarItems = ToolButtonViewModel.Load(LauncherPath);
                        checkToolbar();
                    }
                    return toolBarItems; 
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    // Every change, including the poller's own reload, passes through checkToolbar
                    // again, but that call only does anything the first time.
                    if (toolBarItems == value) return;

                    toolBarItems = value;

                    checkToolbar();
                    RaisePropertyChanged("ToolBarItems");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private void checkToolbar()
        {
            // Only the first call creates the timer; each tick compares a fresh load of
            // LauncherPath against whatever toolBarItems holds at that moment, so the poller keeps
            // working after a profile switch replaces the list.
            if (checkToolbarTimer == null)
            {
                // System.Threading.Timer runs this callback on a thread-pool thread, first after
                // 1000 ms and then every 1000 ms; exceptions are logged here because none may
                // escape the callback.
                checkToolbarTimer = new Timer(
                    (x) =>
                        {
                            try
                            {
                                // The list loaded here with true as second argument is used only
                                // for the comparison and is then dropped.
                                var newToolBar = ToolButtonViewModel.Load(LauncherPath, true);
                                bool changed = false;
                                // A change means a different count, or the same count with a
                                // different FilePath or LastWriteTime at any position; adding one
                                // shortcut to three gives 4 against 3, and editing one shortcut
                                // changes its LastWriteTime. Items are compared by position, so a
                                // reordering alone also counts.
                                if (toolBarItems.Count() != newToolBar.Count())
                                {
                                    changed = true;
                                }
                                else
                                {
                                    for (int i = 0; i < newToolBar.Count(); i++)
                                    {
                                        if (newToolBar[i].FilePath != toolBarItems[i].FilePath ||
                                            newToolBar[i].LastWriteTime != toolBarItems[i].LastWriteTime)
                                        {
                                            changed = true;
                                            break;
                                        }
                                    }

                                }
                                if (changed)
                                {
                                    // The reload runs on the UI thread through Dispatcher.Invoke
                                    // because ToolBarItems feeds the view; Invoke blocks the timer
                                    // thread until the reload finishes.
                                    App.Current.Dispatcher.Invoke(
                                        new Action(() =>
                                        {
                                            try
                                            {
                                                // A fresh Load is used rather than the comparison
                                                // list, and ToolbarSize is re-raised because its
                                                // getter returns 0 or the stored size depending on
                                                // the item count.
                                                ToolBarItems = ToolButtonViewModel.Load(LauncherPath);
                                                RaisePropertyChanged("ToolbarSize");
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.GetInstance().Error("例外発生", ex);
                                            }
                                        }
                                    ));

                                }
                                
                            }
                            catch (Exception ex)
                            {
                                Log.GetInstance().Error("例外発生", ex);
                            }
                        }
                        , null, 1000, 1000);
            }
        }

        #endregion

        #region プロファイル

        public ObservableCollection<string> Profiles
        {
            get
            {
                try
                {
                    // Scans DataFolder once for *.layout files and uses each name without its
                    // extension as a profile name, so Work.layout gives Work; nothing watches the
                    // folder, so later files appear only after the field is reset to null.
                    if (profiles == null)
                    {
                        profiles = new ObservableCollection<string>();

                        foreach (var file in Directory.GetFiles(DataFolder, "*.layout"))
                        {
                            profiles.Add(Path.GetFileNameWithoutExtension(file));
                        }

                        // With no layout file at all, a numbered default profile is added and made
                        // current, so the list is not empty when this getter returns.
                        // createDefaultProfile reads Profiles itself, which reaches the collection
                        // assigned above instead of starting a second scan.
                        if (profiles.Count == 0)
                        {
                            CurrentProfile = createDefaultProfile();
                        }
                    }
                    return profiles;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (profiles == value) return;
                    profiles = value;
                    RaisePropertyChanged("Profiles");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        public string CurrentProfile
        {
            get
            {
                try
                {
                    // A null current profile falls back to the first listed one, and reading
                    // Profiles here can itself create the default profile.
                    if (currentProfile == null)
                    {
                        currentProfile = Profiles.FirstOrDefault();
                        RaisePropertyChanged("CurrentProfile");
                    }
                    return currentProfile;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
            set
            {
                try
                {
                    // BeforeCurrentProfile is raised while currentProfile still holds the old
                    // name, so a listener can act on the outgoing profile before CurrentProfile is
                    // raised with the new one; swapping the two steps would hand it the new name.
                    if (currentProfile == value) return;

                    RaisePropertyChanged("BeforeCurrentProfile");
                    currentProfile = value;
                    RaisePropertyChanged("CurrentProfile");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        #endregion

        public bool? IsShowMemoView
        {
            get { return isShowMemoView; }
            set
            {
                try
                {
                    // There is no equality check, so assigning true again still looks for the memo
                    // tab and activates it again.
                    isShowMemoView = value;

                    // This setter keeps to one MemoDocument: an open one is reused, and a new one
                    // is created with the memo content id only when none is open.
                    MemoDocument memoDocument = Documents.Where(x => x is MemoDocument).FirstOrDefault() as MemoDocument;

                    if (isShowMemoView ?? false)
                    {
                        if (memoDocument == null)
                        {
                            memoDocument = NewDocument(MemoDocument.GUID_MEMO) as MemoDocument;
                            Documents.Add(memoDocument);
                        }
                        // Suppressed while RestoreDocumentsFromBytes applies the saved setting, so
                        // restoring adds the memo tab without moving the active tab to it.
                        if (!disableMemoViewActivate)
                        {
                            ActiveDocument = memoDocument;
                        }

                    }
                    else
                    {
                        if (memoDocument != null)
                        {
                            // The tab leaves Documents first, and only then is its view model
                            // ended.
                            Documents.Remove(memoDocument);
                            memoDocument.ViewModel.End();
                        }

                    }

                    RaisePropertyChanged("IsShowMemoView");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        public bool? IsShowStatusBar
        {
            get { return isShowStatusBar; }
            set
            {
                isShowStatusBar = value;
                RaisePropertyChanged("IsShowStatusBar");
            }
        }

        public double ToolbarSize
        {
            // Returns 0 while there are no toolbar items, which hides the bar, and keeps the
            // stored size for when buttons appear.
            get { return toolBarItems.Count == 0 ? 0 : toolbarSize; }
            set
            {
                toolbarSize = value;
                RaisePropertyChanged("ToolbarSize");
            }
        }

        /** 時刻 */
        public string Now
        {
            get
            {
                var now = string.Empty;
                try
                {
                    // The refresh timer starts on the first read and raises Now every 100 ms from
                    // a thread-pool thread, so every binding re-reads the current time about ten
                    // times a second.
                    if (timeUpdateTimer == null) timeUpdateTimer = new Timer((x) => RaisePropertyChanged("Now"), null, 100, 100);

                    // Resources.DATE_TIME_FORMAT is an ordinary DateTime format string that may
                    // also carry the token $wareki.
                    now = DateTime.Now.ToString(Resources.DATE_TIME_FORMAT);

                    // Each $wareki is replaced with the era name and era year of the Japanese
                    // calendar, formatted with gy plus the year character through a ja-JP culture
                    // whose calendar is switched to JapaneseCalendar.
                    if (Regex.IsMatch(now, @"\$wareki"))
                    {
                        var ci = new CultureInfo("ja-JP", false);
                        ci.DateTimeFormat.Calendar = new JapaneseCalendar();
                        now = Regex.Replace(now, @"\$wareki",
                            DateTime.Now.ToString("gy年", ci));

                    }

                }
                catch (Exception ex)
                {
                    // On any formatting error the error is logged and the empty string is
                    // returned, so the clock shows nothing instead of failing the read.
                    Log.GetInstance().Error("例外発生", ex);
                }

                return now;

            }
        }


        public override DocumentContent NewDocument(string contentId = null)
        {
            try
            {
                DocumentContent document = null;
                // Only MemoDocument.GUID_MEMO gives a memo; any other id, including the default
                // null, gives a LogDocument.
                if (contentId == MemoDocument.GUID_MEMO)
                {
                    document = new MemoDocument(Messenger, this);
                }
                else
                {
                    document = new LogDocument(Messenger, this);
                    (document as LogDocument).ViewModel.TitleRemovePattern = TitleRemovePattern;

                    // A _background.png in the launcher folder, written by saveDefaultBackground
                    // when a profile is created or imported, becomes the log view's background
                    // image.
                    var backgroundImagePath = Path.Combine(LauncherPath, "_background.png");
                    if (File.Exists(backgroundImagePath))
                    {
                        BitmapImage backgroundImage = new BitmapImage();
                        using (var fs = File.OpenRead(backgroundImagePath))
                        {
                            backgroundImage.BeginInit();
                            // OnLoad makes EndInit read the whole image, so the stream can be
                            // closed at the end of the using block without leaving the file locked
                            // or the image empty.
                            backgroundImage.CacheOption = BitmapCacheOption.OnLoad;
                            backgroundImage.StreamSource = fs;
                            backgroundImage.EndInit();
                        }
                        (document as LogDocument).ViewModel.BackgroundImageSource = backgroundImage;
                    }
                }

                return document;

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }


        private DisplayStyleInfo displayStyle;

        public DisplayStyleInfo DisplayStyle
        {
            get
            {
                return displayStyle;
            }
            set
            {
                try
                {
                    // There is no equality check because UpdateDisplayStyle always assigns a new
                    // instance, and each one has to be announced.
                    displayStyle = value;
                    RaisePropertyChanged("DisplayStyle");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion

        #region SwitchDisplayModeCommand

        private RelayCommand m_switchDisplayModeCommand;
        /// <summary>
        /// SwitchDisplayModeCommand を取得します。
        /// </summary>
        public ICommand SwitchDisplayModeCommand
        {
            get
            {
                try
                {
                    if (m_switchDisplayModeCommand == null)
                    {
                        m_switchDisplayModeCommand = new RelayCommand(
                            () =>
                            {
                                // true flips stealth mode, while Activated and Deactivated pass
                                // false to restyle without flipping.
                                UpdateDisplayStyle(true);
                            });
                    }
                    return m_switchDisplayModeCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion


        // アクティブフラグ
        private bool activated = false;

        // ステルスモードフラグ
        private bool bStealthMode = false;

        public void Activated()
        {
            activated = true;
            UpdateDisplayStyle(false);
        }

        public void Deactivated()
        {
            activated = false;
            UpdateDisplayStyle(false);
        }

        /// <summary>
        /// ウィンドウの見た目を切り替える
        /// </summary>
        private void UpdateDisplayStyle(bool bSwitch)
        {
            if (bSwitch) bStealthMode = !bStealthMode;
            // Stealth gives Collapsed and Visible, a transparent title and background and no
            // margin; normal gives Visible and Collapsed, the system control brush, a margin of 3,
            // and a title that is DimGray while the window is active and DarkGray when it is not.
            // Opacity is 0.95 in both modes.
            DisplayStyle = new DisplayStyleInfo
            {
                Visibility = bStealthMode ? Visibility.Collapsed : Visibility.Visible,
                VisibilityOpp = bStealthMode ? Visibility.Visible : Visibility.Collapsed,
                TitleBackground = bStealthMode ? Brushes.Transparent : activated ? Brushes.DimGray : Brushes.DarkGray,
                Background = bStealthMode ? Brushes.Transparent : SystemColors.ControlBrush,
                Opacity = 0.95,
                Margin = bStealthMode ? new Thickness(0) : new Thickness(3)
            };
        }

        #region OpenLauncherFolderCommand

        private RelayCommand m_openLauncherFolderCommand;
        public ICommand OpenLauncherFolderCommand
        {
            get
            {
                try
                {
                    if (m_openLauncherFolderCommand == null)
                    {
                        m_openLauncherFolderCommand = new RelayCommand(
                            () =>
                            {
                                // The launcher folder and a text file named by
                                // LINK_FOLDER_TEXTFILE_NAME are created when missing, so Explorer
                                // always has a folder to open; an existing text file is left as it
                                // is.
                                var folder = LauncherPath;
                                var linkFolderTextFile = Path.Combine(folder, Resources.LINK_FOLDER_TEXTFILE_NAME);

                                if (!Directory.Exists(folder))
                                {
                                    Directory.CreateDirectory(folder);
                                }

                                if (!File.Exists(linkFolderTextFile))
                                {
                                    File.WriteAllText(linkFolderTextFile, Resources.LINK_FOLDER_TEXTFILE_CONTENT);
                                }

                                var processStartInfo = new ProcessStartInfo();
                                // %windir% is expanded to reach explorer.exe, and the folder path
                                // is passed as its only argument.
                                processStartInfo.FileName = Environment.ExpandEnvironmentVariables("%windir%\\explorer.exe");
                                processStartInfo.Arguments = folder;
                                Process.Start(processStartInfo);

                            });
                    }
                    return m_openLauncherFolderCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        #endregion

        #region OpenDocumentCommand

        private RelayCommand m_openDocumentCommand;
        public ICommand OpenDocumentCommand
        {
            get
            {
                try
                {
                    if (m_openDocumentCommand == null)
                    {
                        m_openDocumentCommand = new RelayCommand(
                            () =>
                            {
                                // OpenDialog returns null when nothing is chosen; otherwise only
                                // the first entry is opened.
                                var files = OpenDialog("Open", false);
                                if (files == null) return;
                                // A file that is already open is only activated instead of getting
                                // a second tab.
                                var document = searchDocument(files[0]);

                                if (document == null)
                                {
                                    document = NewDocument() as LogDocument;

                                    document.ViewModel.FilePath = files[0];
                                    // setEncoding comes after FilePath is set because it reads
                                    // that path to inspect the file's first bytes.
                                    setEncoding(document.ViewModel);
                                    this.Documents.Add(document);
                                }
                                ActiveDocument = document;
                            });
                    }
                    return m_openDocumentCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        #endregion

        #region プロファイル追加

        private RelayCommand m_createProfileCommand;
        public ICommand CreateProfileCommand
        {
            get
            {
                try
                {
                    if (m_createProfileCommand == null)
                    {
                        m_createProfileCommand = new RelayCommand(
                            () =>
                            {
                                // InputBox returns an empty string when cancelled or left blank,
                                // and either ends the command with nothing changed.
                                var name = Interaction.InputBox(Resources.CREATE_PROFILE_DESCRIPTION, Resources.CREATE_PROFILE_TITLE);
                                if (string.IsNullOrEmpty(name)) return;

                                Profiles.Add(name);
                                CurrentProfile = name;
                                // The name is only added to the list here; LauncherPath is read
                                // after CurrentProfile has changed, so the default background goes
                                // to the value in effect for the new profile.
                                saveDefaultBackground(LauncherPath);
                            });
                    }
                    return m_createProfileCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        #region デフォルトの背景画像を保存
        private void saveDefaultBackground(string dir)
        {
            try
            {
                // The folder is created first so Save has somewhere to write; the image is the
                // same _background.png that NewDocument loads.
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }

                Resources.MTail3Transparent.Save(Path.Combine(dir, "_background.png"));

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }
        #endregion


        #endregion

        #region プロファイル削除コマンド

        private RelayCommand m_deleteProfileCommand;
        public ICommand DeleteProfileCommand
        {
            get
            {
                try
                {
                    if (m_deleteProfileCommand == null)
                    {
                        m_deleteProfileCommand = new RelayCommand(
                            () =>
                            {
                                // Declining the confirmation leaves the profile list and files as
                                // they were.
                                if (!ConfirmDialog(Resources.DELETE_PROFILE_DESCRIPTION, Resources.DELETE_PROFILE_TITLE))
                                    return;

                                // プロファイルが無くなるならデフォルトプロファイルを作る
                                if (Profiles.Count == 1) createDefaultProfile();

                                var removeTarget = CurrentProfile;

                                // These paths are read before CurrentProfile is switched below, so
                                // they are the values in effect for the profile being removed.
                                var layoutFile = this.LayoutFile;
                                var settingFile = this.SettingFile;
                                var launcherFolder = this.LauncherPath;



                                // The switch happens before the removal and moves to the first
                                // other name; with profiles A and B and A current, B becomes
                                // current and then A is removed from the list.
                                CurrentProfile = Profiles.Where((x) => x != removeTarget).FirstOrDefault();

                                Profiles.Remove(removeTarget);

                                // Failures while deleting the files are swallowed, since the
                                // profile has already left the list by then.
                                try
                                {

                                    if (File.Exists(layoutFile))
                                        File.Delete(layoutFile);

                                    if (File.Exists(settingFile))
                                        File.Delete(settingFile);

                                    if (Directory.Exists(launcherFolder))
                                        Directory.Delete(launcherFolder, true);

                                }
                                catch (Exception)
                                {
                                }
                            });
                    }
                    return m_deleteProfileCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion

        #region プロファイルインポートコマンド

        private RelayCommand m_importProfileCommand;
        public ICommand ImportProfileCommand
        {
            get
            {
                try
                {
                    if (m_importProfileCommand == null)
                    {
                        m_importProfileCommand = new RelayCommand(
                            () =>
                            {
                                ImportProfile();
                            });
                    }
                    return m_importProfileCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// 旧形式の設定ファイルからプロファイルをインポートする。
        /// </summary>
        private void ImportProfile()
        {
            try
            {

                // This dialog picks a folder, not a file, so FileName holds the chosen folder
                // path.
                CommonOpenFileDialog dialog = new CommonOpenFileDialog();
                dialog.Title = Resources.IMPORT_PROFILES;
                dialog.IsFolderPicker = true;
                dialog.InitialDirectory = Env.RootDir;
                dialog.AddToMostRecentlyUsedList = false;
                dialog.AllowNonFileSystemItems = false;
                dialog.DefaultDirectory = string.Empty;
                dialog.EnsureFileExists = true;
                dialog.EnsurePathExists = true;
                dialog.EnsureReadOnly = false;
                dialog.EnsureValidNames = true;
                dialog.Multiselect = false;
                dialog.ShowPlacesList = true;

                if (dialog.ShowDialog() != CommonFileDialogResult.Ok)
                {
                    return;
                }

                var folder = dialog.FileName;

                // Only top-level files named MTailSetting_*.xml are imported; with none, a message
                // is shown and nothing changes.
                var files = Directory.GetFiles(folder, "MTailSetting_*.xml", SearchOption.TopDirectoryOnly);

                if (!(files.Count() > 0))
                {
                    MessageBox.Show(Resources.IMPORT_ERROR_PROFILE_NOTFOUND);
                    return;
                }


                int importCounter = 0;

                foreach (var settingFile in files)
                {

                    // The profile name is the file name without its extension and the
                    // MTailSetting_ prefix, so MTailSetting_Work.xml gives Work.
                    var profileName = Path.GetFileNameWithoutExtension(settingFile).Substring("MTailSetting_".Length);

                    // Each file is imported inside its own try, so a file that fails to load or
                    // lacks one of the four nodes read below (SelectSingleNode then returns null
                    // and InnerText throws) is logged and skipped without stopping the others or
                    // being counted.
                    try
                    {
                        // まずインポートファイルの各項目を取り出す
                        var settingXml = new XmlDocument();
                        settingXml.Load(settingFile);

                        // LastOpenFiles is a comma-separated list of paths, and ActiveTabName is
                        // compared with each of them to pick the selected tab.
                        var lastOpenFiles = settingXml.SelectSingleNode("/settings/LastOpenFiles").InnerText;
                        var searchDir = settingXml.SelectSingleNode("/settings/SearchDir").InnerText;
                        var searchPattern = settingXml.SelectSingleNode("/settings/SearchPattern").InnerText;
                        var activeTabName = settingXml.SelectSingleNode("/settings/ActiveTabName").InnerText;

                        // 保存用のXmlファイルを作る
                        var layoutXml = new XmlDocument();
                        // Builds a minimal layout: LayoutRoot with the xsi and xsd namespace
                        // attributes, a horizontal RootPanel, and one LayoutDocumentPane holding
                        // one LayoutDocument per listed file.
                        var layoutRoot = layoutXml.AppendChild(layoutXml, "LayoutRoot");
                        layoutXml.AppendAttribute(layoutRoot, "xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                        layoutXml.AppendAttribute(layoutRoot, "xmlns:xsd", "http://www.w3.org/2001/XMLSchema");

                        var rootPanel = layoutXml.AppendChild(layoutRoot, "RootPanel");
                        layoutXml.AppendAttribute(rootPanel, "Orientation", "Horizontal");

                        var documentPane = layoutXml.AppendChild(rootPanel, "LayoutDocumentPane");

                        foreach (var file in lastOpenFiles.Split(','))
                        {
                            var layoutDocument = layoutXml.AppendChild(documentPane, "LayoutDocument");
                            // Each document gets the file name without its extension as title, a
                            // fresh GUID as ContentId, and the FilePath attribute that
                            // RestoreDocumentsFromBytes later puts back into the log view model.
                            layoutXml.AppendAttribute(layoutDocument, "Title", Path.GetFileNameWithoutExtension(file));
                            if (file == activeTabName)
                                layoutXml.AppendAttribute(layoutDocument, "IsSelected", "True");
                            layoutXml.AppendAttribute(layoutDocument, "ContentId", Guid.NewGuid().ToString());
                            layoutXml.AppendAttribute(layoutDocument, "FilePath", file);
                        }
                        // Written into DataFolder as the profile name plus .layout, the form the
                        // Profiles scan lists; XmlDocument.Save replaces any existing file of that
                        // name.
                        var layoutFilePath = Path.Combine(DataFolder, profileName + ".layout");
                        layoutXml.Save(layoutFilePath);


                        // SearchDir and SearchPattern become TargetDir and TargetExt in the
                        // profile's ini, the keys RestoreDocumentsFromBytes reads.
                        var iniFilePath = Path.Combine(DataFolder, profileName + ".ini");
                        IniFile.WriteString("Values", "TargetDir", searchDir, iniFilePath);
                        IniFile.WriteString("Values", "TargetExt", searchPattern, iniFilePath);

                        // 背景用画像を保存しておく
                        saveDefaultBackground(GetLauncherPath(profileName));


                        // Shortcuts come from a subfolder named after the profile inside the
                        // chosen folder; the background is saved first because
                        // saveDefaultBackground creates the launcher folder that File.Copy writes
                        // into, and same-named shortcuts there are overwritten.
                        if (Directory.Exists(Path.Combine(folder, profileName)))
                        {

                            foreach (var file in Directory.GetFiles(Path.Combine(folder, profileName), "*.lnk", SearchOption.TopDirectoryOnly))
                            {
                                File.Copy(file, Path.Combine(GetLauncherPath(profileName), Path.GetFileName(file)), true);
                            }
                        }

                        importCounter++;
                    }
                    catch (Exception ex)
                    {
                        Log.GetInstance().Error("例外発生 settingFile=" + settingFile, ex);
                        continue;
                    }
                }

                // プロファイルリストを再構築する
                Profiles = null;
                // Reading Profiles after the field was set to null rescans DataFolder, so the new
                // .layout files appear in the list.
                var list = Profiles;

                // Reports how many files were imported; skipped files show up only in the log.
                MessageBox.Show(string.Format(Resources.IMPORT_SUCCESS, importCounter));
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }
        #endregion


        private string createDefaultProfile()
        {
            try
            {
                // Tries NEW_PROFILE_NAME followed by 1, 2, 3 and so on, stopping at the first name
                // not already in Profiles; with the 1 and 2 variants taken, the third pass yields
                // the 3 variant.
                int no = 1;
                string name=string.Empty;
                while (true)
                {
                    name = Resources.NEW_PROFILE_NAME + no++;
                    if (Profiles.Where(x => x == name).FirstOrDefault() == null) break;
                }

                // The new name is added to the list and its launcher folder gets the default
                // background; no .layout file is written here.
                Profiles.Add(name);
                saveDefaultBackground(GetLauncherPath(name));

                return name;

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }

        #region OpenDirCommand

        private RelayCommand m_openDirCommand;
        public ICommand OpenDirCommand
        {
            get
            {
                try
                {
                    if (m_openDirCommand == null)
                    {
                        m_openDirCommand = new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    // A backslash is appended when missing, so C:\Logs becomes
                                    // C:\Logs\; an unset TargetDir throws at this point and ends
                                    // in the outer catch, which only logs.
                                    var dir = TargetDir;
                                    if (!dir.EndsWith(@"\")) { dir = dir + @"\"; }

                                    // A null TargetExt is replaced with an empty string through
                                    // the property, which also updates its brush.
                                    if (string.IsNullOrEmpty(TargetExt)) TargetExt = string.Empty;

                                    // TargetExt holds several regex patterns separated by '/', so
                                    // .*\.log/.*\.txt is tried as two patterns.
                                    foreach (var pattern1 in TargetExt.Split('/'))
                                    {
                                        var pattern2 = pattern1;

                                        if (!string.IsNullOrEmpty(pattern2))
                                        {
                                            // 時間情報を置き換える
                                            try
                                            {
                                                // Each {Date:format} token becomes the current time
                                                // in that format. Matches are replaced from last to
                                                // first so the Index of earlier matches stays valid;
                                                // in a{Date:HH}b the token at index 1 with length 9
                                                // becomes the two-digit hour, for example a09b. A
                                                // bad format is ignored and the pattern keeps what
                                                // was replaced before it.
                                                var mc = Regex.Matches(pattern2, @"\{Date:(?<format>.*?)\}");
                                                for (int i = mc.Count - 1; i >= 0; i--)
                                                {
                                                    pattern2 = pattern2.Remove(mc[i].Index, mc[i].Length).Insert(mc[i].Index, DateTime.Now.ToString(mc[i].Groups["format"].Value));
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }

                                        // The folder is listed again for every pattern, and each
                                        // file name is matched in full because ^ and $ are added
                                        // around the pattern, so an empty pattern matches no file.
                                        var files = Directory.GetFiles(dir, "*", SearchOption.TopDirectoryOnly);
                                        foreach (var file in files)
                                        {
                                            try
                                            {
                                                // Being anchored, .*\.log matches app.log but not
                                                // app.log.1; an invalid pattern throws here and only
                                                // that file's check is skipped.
                                                if (Regex.IsMatch(Path.GetFileName(file), @"^" + pattern2 + @"$"))
                                                {
                                                    if (File.Exists(file))
                                                    {
                                                        var document = searchDocument(file);

                                                        // Each match opens a tab or activates the existing
                                                        // one, so the last matching file ends up active.
                                                        if (document == null)
                                                        {
                                                            document = NewDocument() as LogDocument;

                                                            document.ViewModel.FilePath = file;
                                                            setEncoding(document.ViewModel);
                                                            this.Documents.Add(document);
                                                        }
                                                        ActiveDocument = document;
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Log.GetInstance().Error("例外発生", ex);
                                }

                            });
                    }
                    return m_openDirCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion


        private LogDocument searchDocument(string file)
        {
            try
            {
                foreach (var doc in this.Documents)
                {
                    // Paths are compared as exact strings, so the same file written with different
                    // case or separators counts as a different document, and memo documents are
                    // never returned.
                    if (doc is LogDocument && (doc as LogDocument).ViewModel.FilePath == file) return doc as LogDocument;
                }
                return null;

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }
        #region OpenEditorCommand

        private RelayCommand m_openEditorCommand;
        public ICommand OpenEditorCommand
        {
            get
            {
                try
                {
                    if (m_openEditorCommand == null)
                    {
                        m_openEditorCommand = new RelayCommand(
                            () =>
                            {
                                // Passes the active tab's file path to Process.Start when the file
                                // exists; other tab types and missing files are ignored.
                                if (ActiveDocument != null)
                                {
                                    if (ActiveDocument is LogDocument)
                                    {
                                        var path = (ActiveDocument as LogDocument).ViewModel.FilePath;
                                        if (File.Exists(path))
                                        {
                                            Process.Start(path);
                                        }
                                    }
                                    else if (ActiveDocument is MemoDocument)
                                    {
                                        var path = (ActiveDocument as MemoDocument).ViewModel.FilePath;
                                        if (File.Exists(path))
                                        {
                                            Process.Start(path);
                                        }
                                    }
                                }
                            });
                    }
                    return m_openEditorCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion

        #region

        private Livet.Commands.ListenerCommand<IEnumerable<Uri>> m_addItemsCommand;

        public ICommand AddItemsCommand
        {
            get
            {
                try
                {
                    if (m_addItemsCommand == null)
                    {
                        // ListenerCommand hands its IEnumerable<Uri> parameter straight to
                        // AddItems.
                        m_addItemsCommand = new Livet.Commands.ListenerCommand<IEnumerable<Uri>>(this.AddItems);
                    }
                    return m_addItemsCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        public void AddItems(IEnumerable<Uri> urilist)
        {
            try
            {
                foreach (var uri in urilist)
                {
                    // LocalPath turns a file URI into the plain path form that searchDocument
                    // compares; each URI opens or activates a tab, so the last one ends active.
                    var document = searchDocument(uri.LocalPath);

                    if (document == null)
                    {
                        document = NewDocument() as LogDocument;

                        document.ViewModel.FilePath = uri.LocalPath;
                        setEncoding(document.ViewModel);
                        this.Documents.Add(document);
                    }
                    ActiveDocument = document;
                }

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }

        #endregion

        #region


        /// <summary>
        /// ドキュメントの情報など
        /// </summary>
        /// <param name="doc"></param>
        protected override void ModifySerializedXml(XmlDocument doc)
        {
            try
            {
                // Walks every LayoutDocument in the serialized layout and uses its ContentId to
                // find the matching document, adding a FilePath attribute for log and memo
                // documents.
                var elements = doc.GetElementsByTagName("LayoutDocument");
                for (int i = 0; i < elements.Count; i++)
                {
                    var element = elements[i];
                    var guid = element.Attributes["ContentId"].Value;


                    // A document with an empty FilePath gets no attribute and restores without a
                    // path.
                    if (GetDocumentByContentId(guid) is LogDocument)
                    {
                        var target = GetDocumentByContentId(guid) as LogDocument;

                        // ログビューの場合は内容もセットする
                        if (target != null && !string.IsNullOrEmpty(target.ViewModel.FilePath))
                        {
                            var attr = doc.CreateAttribute("FilePath");
                            attr.Value = target.ViewModel.FilePath;
                            element.Attributes.Append(attr);
                        }
                    }
                    else if (GetDocumentByContentId(guid) is MemoDocument)
                    {
                        var target = GetDocumentByContentId(guid) as MemoDocument;

                        // メモビューの場合は内容もセットする
                        if (target != null && !string.IsNullOrEmpty(target.ViewModel.FilePath))
                        {
                            var attr = doc.CreateAttribute("FilePath");
                            attr.Value = target.ViewModel.FilePath;
                            element.Attributes.Append(attr);
                        }
                    }
                }

                IniFile.WriteString("Values", "TargetDir", TargetDir, SettingFile);
                IniFile.WriteString("Values", "TargetExt", TargetExt, SettingFile);

                IniFile.WriteBool("Values", "IsShowMemoView", IsShowMemoView ?? false, SettingFile);
                // toolbarSize is written from the field rather than the getter, so an empty
                // toolbar does not save 0.
                IniFile.WriteString("Values", "ToolbarSize", toolbarSize.ToString(), SettingFile);

                IniFile.WriteBool("Values", "IsShowStatusBar", IsShowStatusBar ?? false, SettingFile);

                IniFile.WriteString("Values", "TitleRemovePattern", TitleRemovePattern, SettingFile);

                foreach (var doc2 in Documents)
                {
                    if (doc2 is LogDocument)
                    {
                        var vm = (doc2 as LogDocument).ViewModel;
                        // Per-file settings go to a section named Values_ plus the file path, so
                        // they follow the file path and are found again by the same path on
                        // restore.
                        var sectionName = "Values_" + vm.FilePath;

                        IniFile.WriteString(sectionName, "Enc", vm.Enc.Name, SettingFile);
                        IniFile.WriteString(sectionName, "HighlightPattern", vm.HighlightPattern, SettingFile);
                        IniFile.WriteString(sectionName, "FilterPattern", vm.FilterPattern, SettingFile);
                        IniFile.WriteString(sectionName, "HiddenPattern", vm.HiddenPattern, SettingFile);
                        IniFile.WriteBool(sectionName, "TextWrapping", vm.TextWrapping ?? false, SettingFile);

                        IniFile.WriteString(sectionName, "FontSize", vm.FontSize.ToString(), SettingFile);

                        // Each view model is disposed right after its values are written, so these
                        // documents cannot be used after this method returns.
                        vm.Dispose();
                    }
                    if (doc2 is MemoDocument)
                    {
                        var vm = (doc2 as MemoDocument).ViewModel;
                        var sectionName = "Values_" + vm.FilePath;

                        // The memo's TextWrapping is saved as a bool, true only for Wrap.
                        IniFile.WriteBool(sectionName, "TextWrapping", vm.TextWrapping == System.Windows.TextWrapping.Wrap, SettingFile);
                        IniFile.WriteString(sectionName, "FontSize", vm.FontSize.ToString(), SettingFile);

                        vm.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }



        protected override void RestoreDocumentsFromBytes(byte[] bytes)
        {
            try
            {
                // The bytes are the serialized layout; only LayoutDocument elements are read, and
                // each one's ContentId is resolved with GetDocumentByContentId.
                using (var stream = new MemoryStream(bytes))
                { 
                    var doc = new XmlDocument();

                    doc.Load(stream);
                    var elements = doc.GetElementsByTagName("LayoutDocument");
                    for (int i = 0; i < elements.Count; i++)
                    {
                        var element = elements[i];


                        if (GetDocumentByContentId(element.Attributes["ContentId"].Value) is LogDocument)
                        {
                            var document = GetDocumentByContentId(element.Attributes["ContentId"].Value) as LogDocument;
                            var vm = document.ViewModel;

                            foreach (XmlAttribute attr1 in element.Attributes)
                            {
                                // The FilePath attribute written by ModifySerializedXml or
                                // ImportProfile is put back into the log view model.
                                if (attr1.Name == "FilePath")
                                {
                                    vm.FilePath=attr1.Value;
                                }
                            }
                        }
                        if (GetDocumentByContentId(element.Attributes["ContentId"].Value) is MemoDocument)
                        {
                            var document = GetDocumentByContentId(element.Attributes["ContentId"].Value) as MemoDocument;
                            var vm = document.ViewModel;

                            foreach (XmlAttribute attr1 in element.Attributes)
                            {
                                // ファイルパスはない！
                            }
                        }
                    }
                }

                // The ini is read after the paths are restored because the per-file sections below
                // are keyed by each document's FilePath.
                TargetDir = IniFile.GetString("Values", "TargetDir", string.Empty, SettingFile);
                TargetExt = IniFile.GetString("Values", "TargetExt", string.Empty, SettingFile);
                // disableMemoViewActivate is raised only around IsShowMemoView, so a restored memo
                // tab is added without becoming the active document.
                disableMemoViewActivate = true;
                IsShowMemoView = IniFile.GetBool("Values", "IsShowMemoView", false, SettingFile);
                ToolbarSize = IniFile.GetString("Values", "ToolbarSize", TOOLBAR_DEFAULT_SIZE.ToString(), SettingFile).ToDouble(TOOLBAR_DEFAULT_SIZE);
                if (toolbarSize <= 0) ToolbarSize = TOOLBAR_DEFAULT_SIZE;
                IsShowStatusBar = IniFile.GetBool("Values", "IsShowStatusBar", false, SettingFile);
                disableMemoViewActivate = false;
                TitleRemovePattern = IniFile.GetString("Values", "TitleRemovePattern", string.Empty, SettingFile);

                // The toolbar is reloaded from the restored profile's launcher folder, and
                // ToolbarSize is re-raised because its getter depends on the new item count.
                ToolBarItems = ToolButtonViewModel.Load(LauncherPath);
                RaisePropertyChanged("ToolbarSize");


                foreach (var doc2 in Documents)
                {
                    if (doc2 is LogDocument)
                    {
                        var vm = (doc2 as LogDocument).ViewModel;
                        var sectionName = "Values_" + vm.FilePath;
                        vm.TitleRemovePattern = TitleRemovePattern;

                        // The saved encoding name is looked up in the view model's EncItems; an
                        // unknown name leaves the current encoding, which is also the default
                        // passed to the ini read.
                        var enc = IniFile.GetString(sectionName, "Enc", vm.Enc.Name, SettingFile);

                        var encitem = vm.EncItems.Where(x => x.Name == enc).FirstOrDefault();
                        if (encitem != null) vm.Enc = encitem;

                        vm.HighlightPattern = IniFile.GetString(sectionName, "HighlightPattern", string.Empty, SettingFile);
                        vm.FilterPattern = IniFile.GetString(sectionName, "FilterPattern", string.Empty, SettingFile);
                        vm.HiddenPattern = IniFile.GetString(sectionName, "HiddenPattern", string.Empty, SettingFile);
                        vm.TextWrapping = IniFile.GetBool(sectionName, "TextWrapping", false, SettingFile);
                        vm.FontSize = IniFile.GetString(sectionName, "FontSize", vm.FontSize.ToString(), SettingFile).ToDouble(0);
                    }
                    if (doc2 is MemoDocument)
                    {
                        var vm = (doc2 as MemoDocument).ViewModel;
                        var sectionName = "Values_" + vm.FilePath;

                        vm.TextWrapping = IniFile.GetBool(sectionName, "TextWrapping", false, SettingFile) ? TextWrapping.Wrap : TextWrapping.NoWrap;
                        vm.FontSize = IniFile.GetString(sectionName, "FontSize", vm.FontSize.ToString(), SettingFile).ToDouble(0);
                    }
                }

            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }

        /// <summary>
        /// Adds no tool panes; the override is empty.
        /// </summary>
        protected override void InitializeTools()
        {
        }

        #endregion

        #region 最新バージョン通知アイコン

        public string NewVersionMessage
        {
            get { return newVersionMessage; }
            set
            {
                try
                {
                    if (newVersionMessage == value) return;
                    newVersionMessage = value;
                    RaisePropertyChanged("NewVersionMessage");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        public string NewVersionDownloadSite { get; set; }

        public string NewVersion { get; set; }

        /// <summary>
        /// The message starts empty and the banner Collapsed; both change only through their public
        /// setters, and nothing in this class sets the message.
        /// </summary>
        private string newVersionMessage = string.Empty;

        public Visibility NewVersionMessageVisibility
        {
            get { return newVersionMessageVisibility; }
            set
            {
                try
                {
                    if (newVersionMessageVisibility == value) return;
                    newVersionMessageVisibility = value;
                    RaisePropertyChanged("NewVersionMessageVisibility");
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }

        private Visibility newVersionMessageVisibility = Visibility.Collapsed;

        #region CloseNewVersionMessageCommand

        private RelayCommand m_closeNewVersionMessageCommand;

        public ICommand CloseNewVersionMessageCommand
        {
            get
            {
                try
                {
                    if (m_closeNewVersionMessageCommand == null)
                    {
                        m_closeNewVersionMessageCommand = new RelayCommand(
                            () =>
                            {
                                // Hides the banner and records NewVersion under Version/Checked in
                                // the default ini.
                                NewVersionMessageVisibility = Visibility.Collapsed;
                                IniFile.WriteString("Version", "Checked", NewVersion);
                            });
                    }
                    return m_closeNewVersionMessageCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion

        #region OpenDownloadSiteCommand

        private RelayCommand m_openDownloadSiteCommand;

        public ICommand OpenDownloadSiteCommand
        {
            get
            {
                try
                {
                    if (m_openDownloadSiteCommand == null)
                    {
                        m_openDownloadSiteCommand = new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    NewVersionMessageVisibility = Visibility.Collapsed;

                                    // Despite the property names, this command starts the local
                                    // updater: MTail3Update.exe next to the entry assembly is
                                    // copied to _MTail3Update.exe, replacing any earlier copy.
                                    var exe = Assembly.GetEntryAssembly().Location;
                                    var dir = Path.GetDirectoryName(exe);
                                    var updaterSource = Path.Combine(dir, "MTail3Update.exe");
                                    var updater = Path.Combine(dir, "_MTail3Update.exe");
                                    File.Copy(updaterSource, updater, true);

                                    // The main window is closed first, then the copy, not
                                    // MTail3Update.exe itself, is started with the runas verb,
                                    // which asks Windows for elevation.
                                    App.Current.MainWindow.Close();
                                    var processStartInfo = new ProcessStartInfo();
                                    processStartInfo.FileName = updater;
                                    processStartInfo.Verb = "runas";
                                    Process.Start(processStartInfo);

                                }
                                catch (Exception ex)
                                {
                                    Log.GetInstance().Error("例外発生", ex);
                                    throw;
                                }

                            });
                    }
                    return m_openDownloadSiteCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion






        #endregion

        #region Menu
        #region OpenMenuCommand

        private RelayCommand m_openMenuCommand;

        public ICommand OpenMenuCommand
        {
            get
            {
                try
                {
                    if (m_openMenuCommand == null)
                    {
                        m_openMenuCommand = new RelayCommand(
                            () =>
                            {
                                try
                                {
                                    // Opens the menu filled by init, whose Opened handlers refresh
                                    // the check marks at this moment.
                                    menu.IsOpen = true;
                                }
                                catch (Exception ex)
                                {
                                    Log.GetInstance().Error("例外発生", ex);
                                    throw;
                                }
                            });
                    }
                    return m_openMenuCommand;
                }
                catch (Exception ex)
                {
                    Log.GetInstance().Error("例外発生", ex);
                    throw;
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// エンコード判定を戻す
        /// </summary>
        /// <param name="logViewModel"></param>
        private void setEncoding(LogViewModel logViewModel)
        {
            var file = logViewModel.FilePath;

            // A missing file keeps its current encoding.
            if (!File.Exists(file)) return;

            // Reads up to three bytes with FileShare.ReadWrite, so a log still open for writing
            // elsewhere can be inspected; for shorter files the remaining bytes stay 0.
            var readBytes = 3;
            var bs = new byte[readBytes];

            using (var s = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                for (int i = 0; i < readBytes; i++)
                {
                    if (s.Length > i) bs[i] = (byte)s.ReadByte();
                }
            }

            System.Text.Encoding enc = null;
            // Byte order marks are checked in order: FF FE gives little-endian UTF-16
            // (Encoding.Unicode), FE FF big-endian UTF-16, and EF BB BF UTF-8, while any other
            // start leaves enc null. A one-byte file holding FF reads as FF 00 00 and matches
            // none.
            if (bs[0] == 0xff && bs[1] == 0xfe) enc = System.Text.Encoding.Unicode;
            else if (bs[0] == 0xfe && bs[1] == 0xff) enc = System.Text.Encoding.BigEndianUnicode;
            else if (bs[0] == 0xef && bs[1] == 0xbb && bs[2] == 0xbf) enc = System.Text.Encoding.UTF8;

            // Encoding has no == operator overload, so this compares references and only an
            // EncItem holding the same static instance matches; with enc null, only an item whose
            // Encoding is null would match, and otherwise the current Enc stays.
            var encItem = logViewModel.EncItems.Where(x => x.Encoding == enc).FirstOrDefault();
            if (encItem != null)
                logViewModel.Enc = encItem;
        }

        /// <summary>
        /// Does nothing beyond the base constructor; the menu is filled later by init.
        /// </summary>
        public MainWindowViewModel():base()
        {
        }
    }
}
