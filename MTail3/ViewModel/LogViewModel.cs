/*
 * Tails one log file for one tab. A BackgroundWorker polls the file, decodes newly appended
 * complete lines in the selected encoding, and passes them synchronously to the UI thread through
 * updateDocument. updateDocument keeps the latest 1000 raw lines in originalLines and does one of
 * two things with new lines. While paused it queues them; otherwise it filters them, strips hidden
 * text, shortens very long lines, reads @MTailColor prefixes and appends the result to LogView.
 * Changes to the filter, hidden and highlight patterns are debounced by one-shot timers, and the
 * filter and hidden changes rebuild the display from originalLines. LogView must be assigned
 * before Start is called, and End or disposal stops the worker cooperatively.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using Livet;
using Livet.Commands;
using Livet.Messaging;

using MTail3.Commons;
using MTail3.Controls;
using MTail3.Properties;

namespace MTail3.ViewModel
{

    public class LogViewModel : ViewModelBase
    {

        #region 内部ロガーメソッド
        /// <summary>
        /// Prefixes every message with the file name of the watched path so output from several
        /// tabs can be told apart; the text goes through string.Format, so any literal braces in
        /// format must be doubled.
        /// </summary>
        public void Debug(string format, params object[] args)
        {
            Commons.Log.GetInstance().Debug("LogViewModel[" + Path.GetFileName(filepath) + "]" + string.Format(format, args));
        }
        #endregion

        #region FilePath変更通知プロパティ
        private string filepath;
        /// <summary>
        /// The worker copies this value at the start of each outer pass and compares it on every
        /// inner poll, so assigning a new path makes it close the old stream and reopen the new one
        /// within about 100 ms plus the 500 ms outer pause.
        /// </summary>
        public string FilePath
        {
            get
            {
                return filepath;
            }
            set
            {
                try
                {
                    if (filepath == value)
                        return;
                    filepath = value;
                    RaisePropertyChanged("FilePath");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region BackgroundImageSource変更通知プロパティ
        private ImageSource backgroundImageSource;
        public ImageSource BackgroundImageSource
        {
            get
            {
                return backgroundImageSource;
            }
            set
            {
                try
                {
                    if (this.backgroundImageSource == value)
                        return;
                    this.backgroundImageSource = value;
                    RaisePropertyChanged("BackgroundImageSource");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region TitleRemovePattern変更通知プロパティ
        private string titleRemovePattern;
        public string TitleRemovePattern
        {
            get
            {
                return titleRemovePattern;
            }
            set
            {
                try
                {
                    if (titleRemovePattern == value)
                        return;
                    titleRemovePattern = value;
                    RaisePropertyChanged("TitleRemovePattern");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region HighlightPattern変更通知プロパティ
        /// <summary>
        /// Holds the pending one-shot timer so that the next edit can dispose it and start a fresh
        /// one.
        /// </summary>
        private Timer highlightPatternUpdateTimer = null;
        private string highlightPattern = string.Empty;
        /// <summary>
        /// Edits reach LogView only through the debounced timer below or through Start; the stored
        /// string itself changes immediately and is what the timer reads when it fires.
        /// </summary>
        public string HighlightPattern
        {
            get
            {
                return highlightPattern;
            }
            set
            {
                try
                {
                    if (highlightPattern == value)
                        return;
                    highlightPattern = value;
                    RaisePropertyChanged("HighlightPattern");

                    // 変更が止まったタイミングでハイライトパターン変更を通知
                    if (highlightPatternUpdateTimer != null)
                        highlightPatternUpdateTimer.Dispose();
                    // Debounce: every change replaces the timer, so the view receives the pattern
                    // only once it has been unchanged for 1000 ms. The timer
                    // fires once because its period is Timeout.Infinite.
                    highlightPatternUpdateTimer = new Timer(c =>
                    {
                        // The timer callback runs on a thread-pool thread, so LogView may only be
                        // touched through the WPF dispatcher; exceptions here are logged and
                        // rethrown on that pool thread.
                        try
                        {
                            // BeginInvokeで逃がすと動かないタイミングがある。
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // LogView is null until the view assigns it, and the lambda reads
                                // highlightPattern when it runs, so the newest value is always the
                                // one pushed.
                                if (LogView != null)
                                {
                                    LogView.HighlightPattern = highlightPattern;
                                }
                            }));
                        }
                        catch (Exception e)
                        {
                            MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                            throw;
                        }
                    }, null, 1000, Timeout.Infinite);
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region FilterPattern変更通知プロパティ
        private Timer filterUpdateTimer = null;
        private string filterPattern = string.Empty;
        /// <summary>
        /// Besides storing the text, a change recolors the input box at once and, after one second
        /// without further edits, rebuilds the whole display with the new filter.
        /// </summary>
        public string FilterPattern
        {
            get
            {
                return filterPattern;
            }
            set
            {
                try
                {
                    if (filterPattern == value)
                        return;
                    filterPattern = value;
                    RaisePropertyChanged("FilterPattern");
                    // The brush only signals validity; filtering itself goes through IsMatchSafe,
                    // so an invalid pattern does not throw but hides every line that lacks the
                    // @MTailColor prefix.
                    FilterPatternBrush = Util.RegexPatternCheck(filterPattern) ? Brushes.White : Brushes.LightPink;
                    if (filterUpdateTimer != null)
                        filterUpdateTimer.Dispose();
                    // Same debounce as HighlightPattern: each edit disposes the previous timer, so
                    // only the last edit within one second triggers a rebuild.
                    filterUpdateTimer = new Timer(c =>
                    {
                        try
                        {
                            // BeginInvokeで逃がすと動かないタイミングがある。
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // A copy is taken with ToArray because the reset path calls Clear,
                                // which empties originalLines before the copied lines are added
                                // back; the type filter also drops null entries. While paused, the
                                // rebuilt lines are queued rather than drawn.
                                if (LogView != null)
                                    updateDocument((from x in originalLines where x is string select x).ToArray(), true);
                            }));
                        }
                        catch (Exception e)
                        {
                            MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                            throw;
                        }
                    }, null, 1000, Timeout.Infinite);
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region FilterPatternBrush変更通知プロパティ
        private Brush filterPatternBrush = Brushes.White;
        public Brush FilterPatternBrush
        {
            get
            {
                return filterPatternBrush;
            }
            set
            {
                try
                {
                    if (this.filterPatternBrush == value)
                        return;
                    this.filterPatternBrush = value;
                    RaisePropertyChanged("FilterPatternBrush");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region HiddenPattern変更通知プロパティ
        private Timer hiddenUpdateTimer = null;
        private string hiddenPattern = string.Empty;
        public string HiddenPattern
        {
            get
            {
                return hiddenPattern;
            }
            set
            {
                try
                {
                    if (hiddenPattern == value)
                        return;
                    hiddenPattern = value;
                    RaisePropertyChanged("HiddenPattern");
                    // Validity feedback works as for FilterPattern; an invalid hidden pattern
                    // makes IsMatchSafe return false, so no text is removed at all.
                    HiddenPatternBrush = Util.RegexPatternCheck(hiddenPattern) ? Brushes.White : Brushes.LightPink;
                    if (hiddenUpdateTimer != null)
                        hiddenUpdateTimer.Dispose();
                    hiddenUpdateTimer = new Timer(c =>
                    {
                        try
                        {
                            // BeginInvokeで逃がすと動かないタイミングがある。
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                // Rebuilds from a snapshot of originalLines so that already
                                // received lines are shown again with the new hidden pattern
                                // applied.
                                if (LogView != null)
                                    updateDocument((from x in originalLines where x is string select x).ToArray(), true);
                            }));
                        }
                        catch (Exception e)
                        {
                            MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                            throw;
                        }
                    }, null, 1000, Timeout.Infinite);
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region HiddenPatternBrush変更通知プロパティ
        private Brush hiddenPatternBrush = Brushes.White;
        public Brush HiddenPatternBrush
        {
            get
            {
                return hiddenPatternBrush;
            }
            set
            {
                try
                {
                    if (this.hiddenPatternBrush == value)
                        return;
                    this.hiddenPatternBrush = value;
                    RaisePropertyChanged("HiddenPatternBrush");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region TextWrapping変更通知プロパティ
        /// <summary>
        /// Nullable so it can bind to a three-state toggle; Start raises a change for it again once
        /// the view has finished loading so that the control picks up the current value.
        /// </summary>
        private bool? textWrapping = false;
        public bool? TextWrapping
        {
            get
            {
                return textWrapping;
            }
            set
            {
                try
                {
                    if (textWrapping == value)
                        return;
                    textWrapping = value;
                    RaisePropertyChanged("TextWrapping");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region FontSize変更通知プロパティ
        private double fontSize = 11d;
        public double FontSize
        {
            get
            {
                return fontSize;
            }
            set
            {
                try
                {
                    if (fontSize == value)
                        return;
                    fontSize = value;
                    RaisePropertyChanged("FontSize");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region Stop変更通知プロパティ
        private bool stop = false;
        /// <summary>
        /// Exposes the plain bool field as bool? for toggle binding; a null value is stored as
        /// false. Because the comparison is made against the nullable value, assigning null while
        /// running still counts as a change and triggers the resume path.
        /// </summary>
        public bool? Stop
        {
            get
            {
                return stop;
            }
            set
            {
                try
                {
                    if (stop == value)
                        return;
                    stop = value.HasValue && value.Value;
                    RaisePropertyChanged("Stop");
                    RaisePropertyChanged("NotStop");

                    // 停止解除時は停止中に読んだ分を捨ててしまう
                    // 無制限にメモリを使うことを防ぐ
                    if (!stop)
                    {
                        // Resuming discards the queue instead of replaying it. originalLines has
                        // kept collecting lines while paused (capped at MAX_LINE), so the rebuild
                        // shows the latest 1000 lines, including those received during the pause.
                        pendingFull = false;
                        this.pendingLines.Clear();
                        this.updateDocument((from x in originalLines where x is string select x).ToArray(), true);
                    }
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region NotStop変更通知プロパティ
        /// <summary>
        /// Always the inverse of stop; it is raised together with Stop, and its setter ignores
        /// assignments so a two-way binding cannot change state through it.
        /// </summary>
        public bool NotStop
        {
            get
            {
                return !stop;
            }
            set
            {
                // ダミーメソッド
            }
        }
        #endregion

        #region EncItems変更通知プロパティ
        private ObservableCollection<EncodingItem> encItems = null;
        /// <summary>
        /// Built lazily on first read with four encodings; the first entry, UTF-16, becomes the
        /// default through Enc.
        /// </summary>
        public ObservableCollection<EncodingItem> EncItems
        {
            get
            {
                try
                {
                    if (encItems == null)
                    {
                        encItems = new ObservableCollection<EncodingItem>();
                        encItems.Add(new EncodingItem("UTF-16", Encoding.Unicode));
                        encItems.Add(new EncodingItem("UTF-16 BE", Encoding.BigEndianUnicode));
                        encItems.Add(new EncodingItem("Shift-JIS", Encoding.GetEncoding(932)));
                        encItems.Add(new EncodingItem("UTF-8", Encoding.UTF8));
                    }
                    return encItems;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
            set
            {
                try
                {
                    if (encItems == value)
                        return;
                    encItems = value;
                    RaisePropertyChanged("EncItems");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        #region Enc変更通知プロパティ
        private EncodingItem enc = null;
        /// <summary>
        /// Falls back to the first EncItems entry when nothing has been chosen. Setting a new value
        /// raises reloadFlg, which makes the worker leave its inner loop, clear the display on the
        /// UI thread and read the file again from offset 0 in the new encoding.
        /// </summary>
        public EncodingItem Enc
        {
            get
            {
                if (enc == null)
                {
                    enc = EncItems.First();
                }
                return enc;
            }
            set
            {
                try
                {
                    if (enc == value)
                        return;
                    enc = value;
                    RaisePropertyChanged("Enc");
                    reloadFlg = true;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        /// <summary>
        /// Pairs a display name with an Encoding; ToString returns the name so list controls show
        /// it directly.
        /// </summary>
        public class EncodingItem
        {
            public EncodingItem(string name, Encoding enc)
            {
                Name = name;
                Encoding = enc;
            }
            public Encoding Encoding { get; set; }

            public string Name { get; set; }
            public override string ToString()
            {
                return Name;
            }
        }
        #endregion



        #region MainModel 変更通知プロパティ
        /// <summary>
        /// Receives the file lists dropped onto the view through AddItems; when it is null, drops
        /// are ignored.
        /// </summary>
        private MainWindowViewModel mainModel = null;

        // コンストラクタから呼ぶことがあるのでコンストラクタに値設定等の処理を入れない

        public LogViewModel() :
            this(null, null)
        {
        }
        /// <summary>
        /// 画面用ViewModelプロパティ
        /// </summary>
        public MainWindowViewModel MainModel
        {
            get
            {
                return mainModel;
            }
            set
            {
                try
                {
                    this.mainModel = value;
                    RaisePropertyChanged("MainModel");
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        // 停止中のキュー
        bool pendingFull = false;
        /// <summary>
        /// Filled only while paused and only until pendingFull is set; NextCommand takes lines from
        /// its front, and resuming empties it and clears pendingFull.
        /// </summary>
        Queue<string> pendingLines = new Queue<string>();

        // 停止解除用停止前情報
        private bool stoppedBeforeHidden = false;

        // 再リロード要請
        private bool reloadFlg = false;

        /// <summary>
        /// Caps both originalLines and the number of lines drawn in one updateDocument batch. For
        /// example, 990 stored lines plus 30 new ones make 1020, so the oldest 20 are removed.
        /// </summary>
        private const int MAX_LINE = 1000; // 最大行数
        /// <summary>
        /// Lines longer than this are drawn cut off at this length, followed by a notice line that
        /// carries the full text as its tag.
        /// </summary>
        private const int MAX_CHAR_IN_LINE = 500; // 行あたりの最大文字数
        /// <summary>
        /// updateDocument checks the queue count before each enqueue using "greater than", so the
        /// queue can reach 10001 lines; the next line after that sets pendingFull and stops further
        /// queueing until resume.
        /// </summary>
        private const int MAX_PENDING_LINES = 10000; // 停止中に何行までキューイングするか ** 一定量を超えたらキンセルする **
        /// <summary>
        /// Number of queued lines NextCommand shows per press.
        /// </summary>
        private const int PENDING_POP_LINES = 1; // キンセル解除ボタン押下時に表示する行数

        // 表示文字列設定用
        private List<string> originalLines = new List<string>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="messenger"></param>
        public LogViewModel(InteractionMessenger messenger = null, MainWindowViewModel mainModel = null)
        {
            try
            {
                this.MainModel = mainModel;
                if (messenger != null)
                {
                    this.Messenger = messenger;
                }
                // Registers OnDispose with Livet's CompositeDisposable so that disposing the view
                // model also asks the worker to cancel; a messenger is only replaced when one is
                // passed in.
                this.CompositeDisposable.Add(new Action(this.OnDispose));
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// ログ監視開始
        /// </summary>
        public void Start()
        {
            // Must run after LogView is assigned, since LogView is used both here and in the
            // dispatched lambda. The highlight pattern and TextWrapping are pushed at ContextIdle
            // priority, after layout and rendering.
            try
            {
                // Dispatcherで画面表示が反映済みにしてからハイライトパターンを設定する。
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    LogView.HighlightPattern = highlightPattern;
                    RaisePropertyChanged("TextWrapping");
                }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                // The worker and the LogView event handlers are set up only once; calling Start
                // again only pushes the highlight pattern again.
                if (logWatchWorker == null)
                {
                    // バックグラウンドスレッドでのファイル参照開始
                    logWatchWorker = new BackgroundWorker();
                    logWatchWorker.WorkerSupportsCancellation = true;
                    logWatchWorker.DoWork += new DoWorkEventHandler(logWatchWorker_DoWork);
                    logWatchWorker.RunWorkerAsync();
                    LogView.IsVisibleChanged += new DependencyPropertyChangedEventHandler(LogView_IsVisibleChanged);

                    LogView.MouseDoubleClick += new MouseButtonEventHandler(LogView_MouseDoubleClick);
                    LogView.AllowDrop = true;
                    LogView.PreviewDragOver += new DragEventHandler(LogView_PreviewDragOver);
                    LogView.Drop += new DragEventHandler(LogView_Drop);
                    LogView.Focus();
                }
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// ログ監視終了
        /// </summary>
        public void End()
        {
            // Cancellation is cooperative: the worker notices it at its next loop check, after at
            // most about 100 ms in the inner loop or 500 ms in the outer loop. logWatchWorker
            // stays non-null afterwards, so a later Start will not create a new worker.
            try
            {
                if (logWatchWorker != null)
                    logWatchWorker.CancelAsync();
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// ドロップしたら
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogView_Drop(object sender, DragEventArgs e)
        {
            // FileDrop data is an array of paths, and each path becomes a Uri; the hand-off is
            // queued with BeginInvoke so the drop event finishes before new tabs are added.
            IEnumerable<Uri> files = (e.Data.GetData(DataFormats.FileDrop, true) as string[]).Select(x => new Uri(x));
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                AddItems(files);
            }));
        }

        /// <summary>
        /// ドラッグしたら
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogView_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Shows the copy cursor only for file drops, so other dragged data is refused.
            e.Effects = e.Data.GetDataPresent(DataFormats.FileDrop, true) ? DragDropEffects.Copy : DragDropEffects.None;
        }

        /// <summary>
        /// ダブルクリックでリンク先を開く
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LogView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Three reactions are tried in order, and each ends the handler when it applies: open
            // the full text of a shortened line, open a link under the caret, or select the word
            // under the caret. A failure in one step is logged and the next step is tried.
            if (LogView.SelectionStart < 0) return;
            try
            {
                // 行情報取得出来たら
                string target = this.LogView.GetLineTagByCharIndex(LogView.SelectionStart) as string;
                // Only the notice line added for an over-long line carries a string tag, which
                // holds the full original line. It is written to overflow_log.txt under
                // Env.RootDir, overwriting any earlier content, and that file is then started.
                if (!string.IsNullOrEmpty(target))
                {

                    string overflowFilePath = Path.Combine(Env.RootDir, "overflow_log.txt");
                    File.WriteAllText(overflowFilePath, target, enc.Encoding);
                    System.Diagnostics.Process.Start(overflowFilePath);
                    return;
                }
            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                // 判定処理失敗はスルー
            }
            try
            {
                // 文字情報を取得出来たら
                object target = this.LogView.GetCharTagByCharIndex(LogView.SelectionStart);
                // Character tags of type UriInfo mark link text; after the link is opened, the
                // whole link span is selected so the user sees what was opened.
                if (target is UriInfo)
                {
                    // リンク先を開く
                    UriInfo uriInfo = (UriInfo)target;
                    uriInfo.Open();
                    // 選択領域設定
                    this.LogView.SelectionStart = uriInfo.Index;
                    this.LogView.SelectionLength = uriInfo.Length;
                    return;
                }
            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                // 判定処理失敗はスルー
            }

            // 文末設定がない場合は単語選択を単語選択する。
            try
            {
                // 選択されているインデックスを含む行を取得
                string targetLine = this.LogView.GetLineByCharIndex(this.LogView.SelectionStart);
                // The regex reports match positions relative to the line, so this offset turns
                // them into document positions.
                int targetLineFirstCharIndex = this.LogView.GetLineFirstCharIndexByCharIndex(this.LogView.SelectionStart);

                // 行から単語待分割して、現在のインデックスの単語選択を単語選択させる（UnicodCategory.OtherLetter は中国語？）
                foreach (Match m in Regex.Matches(targetLine, @"([A-Za-z0-9\-]+|[\p{IsKatakana}\u31F0-\u31FF\u3099-\u309C\uFF65-\uFF9F]+|\p{IsHiragana}+|[\p{IsCJKUnifiedIdeographs}\p{IsCJKCompatibilityIdeographs}\p{IsCJKUnifiedIdeographsExtensionA}\uD840-\uD869\uDC00-\uDFFF]+)"))
                {
                    // Example: the line starts at character 100, the caret is at 105, and "ERROR"
                    // matches at 3 with length 5; 103 <= 105 < 108, so characters 103 to 107 are
                    // selected. If no run contains the caret, the selection is left as it was.
                    if (m.Index + targetLineFirstCharIndex <= this.LogView.SelectionStart && this.LogView.SelectionStart < m.Index + m.Length + targetLineFirstCharIndex)
                    {
                        this.LogView.SelectionStart = m.Index + targetLineFirstCharIndex;
                        this.LogView.SelectionLength = m.Length;
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", ex);
                // 判定処理失敗はスルー
            }
        }

        /// <summary>
        /// 表示タブ退避処理
        /// 別のタブに切り替わったら、停止処理（切り替わる前が停止中だったら維持）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void LogView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A NewValue that is not a bool is treated as visible, so the tab resumes rather
                // than staying paused.
                bool visible = e.NewValue is bool ? (bool)e.NewValue : true;
                if (visible)
                {
                    LogView.Focus();
                    // Resumes only if the user had not paused before the tab was hidden. For
                    // example, a tab paused by the user, then hidden and shown again, stays
                    // paused; a tab that was running resumes, which drops the queue and rebuilds
                    // from originalLines.
                    if (!stoppedBeforeHidden)
                        Stop = false;
                }
                else
                {
                    // Remembers the user's own pause state before the automatic pause, so that
                    // showing the tab again can restore it.
                    stoppedBeforeHidden = stop;
                    if (!stop)
                        Stop = true;
                }
            }
            catch (Exception e1)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e1);
                throw;
            }
        }

        /// <summary>
        /// 破棄時処理
        /// </summary>
        void OnDispose()
        {
            // Called through CompositeDisposable when the view model is disposed; it does the same
            // cancel request as End.
            try
            {
                // バックグラウンド処理の停止要請
                if (logWatchWorker != null)
                    logWatchWorker.CancelAsync();
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// ログ監視対象
        /// </summary>
        BackgroundWorker logWatchWorker;

        /// <summary>
        /// ログ監視スレッド
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void logWatchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The outer loop opens the file (or waits 500 ms while it is missing) and starts from
            // offset 0 each time; the inner loop polls the open stream every 100 ms. An exception
            // in one pass is logged and the file is opened again, so only cancellation ends the
            // worker.
            try
            {
                // Declared outside both loops, so only the very first read since the worker
                // started is cut to 80 lines; reads after a reload or rotation pass their whole
                // content, which updateDocument then caps at MAX_LINE.
                bool isFirst = true;
                while (!logWatchWorker.CancellationPending)
                {
                    try
                    {
                        // A snapshot of FilePath, so the inner loop can detect that the path was
                        // changed while the stream is open.
                        string target = FilePath;
                        if (File.Exists(target))
                        {
                            // ファイル開く
                            using (FileStream fs = new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.Delete | FileShare.ReadWrite))
                            {
                                Debug("ファイルを開きました。");
                                // ファイル読み取り開始位置
                                int seek = 0;
                                // Leaving this loop disposes the stream; the outer loop then opens
                                // the file again from offset 0.
                                while (!logWatchWorker.CancellationPending && !reloadFlg)
                                {

                                    // 対象ファイル名チェック
                                    if (target != FilePath)
                                    {
                                        Debug("監視対象のファイル名が変わったため、再読み込みします。");
                                        break;
                                    }
                                    // ファイルの有無チェック
                                    if (!File.Exists(target))
                                    {
                                        Debug("監視対象のファイル名が存在しない、再読み込みします。");
                                        reloadByRotateMessage();
                                        break;
                                    }
                                    // The open stream still refers to the file it was opened on;
                                    // if the file now at the path is shorter than that stream, it
                                    // has been replaced, so the reload notice is shown and the
                                    // file is opened again.
                                    if (new FileInfo(target).Length < fs.Length)
                                    {
                                        // ストリームが短い
                                        Debug("監視対象のファイルサイズがストリームのサイズと異なるため、再読み込みします。");
                                        reloadByRotateMessage();
                                        break;
                                    }
                                    // The read position lies past the end of the stream, meaning
                                    // the file was truncated in place, so it is read again from
                                    // the start.
                                    if (seek > fs.Length)
                                    {
                                        // オーバーフロー
                                        Debug("ストリーム読み込み位置よりもストリームが短くなったため、再読み込みします。");
                                        reloadByRotateMessage();
                                        break;
                                    }

                                    // Reads only when at least two unread bytes exist; for
                                    // example, with seek 10 and length 11 nothing is read until
                                    // more data arrives.
                                    if (seek < fs.Length - 1)
                                    {
                                        Debug("ストリーム読み込み位置よりもストリームが長くなったため、読み込みを開始します。読み込むサイズ=" + (fs.Length - seek));
                                        // Reads everything from seek to the current end in one
                                        // buffer. The first read of the file takes it all; later
                                        // reads take it up to the last line end, and an unfinished
                                        // line (or character) is read again once the rest arrives.
                                        byte[] readBuf = new byte[fs.Length - seek];
                                        fs.Position = seek;
                                        fs.Read(readBuf, 0, readBuf.Length);
                                        // The newline is one byte in UTF-8 and Shift-JIS and two
                                        // bytes in the UTF-16 encodings. Example for UTF-16 with 7
                                        // new bytes: readLength is rounded down to 6, then reduced
                                        // by 2 at a time until the last two bytes match the
                                        // encoded newline; if none is found it reaches 0, seek
                                        // stays put and the bytes are read again on the next poll.
                                        byte[] lineEnd = Enc.Encoding.GetBytes("\n");
                                        int readLength = readBuf.Length - readBuf.Length % lineEnd.Length;
                                        while (seek > 0 && readLength > 0 && (readBuf[readLength - 1] != lineEnd[lineEnd.Length - 1] || readBuf[readLength - lineEnd.Length] != lineEnd[0])) readLength -= lineEnd.Length;
                                        seek += readLength;

                                        // Decodes only the bytes that end on a line boundary, so a
                                        // character split across two writes is never decoded in
                                        // halves after the first read.
                                        string str = Enc.Encoding.GetString(readBuf, 0, readLength);

                                        // 改行コードがCRLFでも対応
                                        str = str.Replace("\r", string.Empty);
                                        // The carriage returns of CRLF files are removed first, so
                                        // trimming the trailing newline keeps Split from producing
                                        // an empty last line.
                                        str = str.TrimEnd('\n');
                                        // Decoding with GetString keeps a byte order mark as a
                                        // leading character, which appears when the chunk starts
                                        // at offset 0, so it is stripped before the text is split.
                                        str = str.TrimStart('\uFEFF', '\uFFFE');

                                        IEnumerable<string> lines = str.Split('\n');

                                        Debug("読み込んだ行数=" + lines.Count());
                                        // Example: a first read of 500 lines keeps only the last
                                        // 80.
                                        if (isFirst && lines.Count() > 80)
                                        {
                                            Debug("初回読み込み最大行数(" + 80 + ")を超えているため、" + (lines.Count() - 80) + "行分スキップします。");
                                            lines = lines.Skip(lines.Count() - 80);
                                        }
                                        Debug("読み込みをメインスレッドに通知します 行数=" + lines.Count());
                                        // Invoke blocks the worker until the UI thread has added
                                        // the lines, so batches stay in order; isFirst is cleared
                                        // even when nothing complete was read.
                                        if (readLength > 0)
                                            Application.Current.Dispatcher.Invoke(new Action(() =>
                                            {
                                                updateDocument(lines);
                                            }));
                                        isFirst = false;
                                    }
                                    Thread.Sleep(100);
                                    // Polls every 100 ms; the checks at the top of the loop run
                                    // before each read.
                                    fs.Flush();
                                }
                                // The flag is reset inside the synchronous Invoke, so it is
                                // already false when the outer loop opens the file again with the
                                // new encoding; otherwise the next inner loop would end at once.
                                if (reloadFlg)
                                {
                                    Debug("reloadFlg=trueのためリロードします");
                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // 以前のコンテンツを削除
                                        Clear();
                                        reloadFlg = false;
                                    }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged at Debug level only, because the file being locked, deleted or
                        // renamed between checks is expected during tailing.
                        MTail3.Commons.Log.GetInstance().Debug("ファイル監視中に例外発生(処理は継続)", ex);
                    }
                    // Skipped during cancellation so the worker ends promptly.
                    if (!logWatchWorker.CancellationPending)
                        Thread.Sleep(500);
                }
            }
            catch (Exception e1)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e1);
                throw;
            }
        }

        /// <summary>
        /// ファイルローテート検知によるリロード表示
        /// </summary>
        private void reloadByRotateMessage()
        {
            // Sends three notice lines through updateDocument with an @MTailColor prefix so they
            // are drawn in that RGB color and are never removed by the filter or hidden patterns;
            // while paused they are queued like other lines.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                updateDocument(new string[] {
                                    "@MTailColor(255,99,71)+++++++++++++++++++++++++++++++++++++++++",
                                    "@MTailColor(255,99,71)+++++++++ LOG FILE WAS RELOADED +++++++++",
                                    "@MTailColor(255,99,71)+++++++++++++++++++++++++++++++++++++++++" });
            }));
        }

        /// <summary>
        /// ログ表示コントロールを解決
        /// </summary>
        public CustomTextBox LogView { get; set; }

        /// <summary>
        /// 画面を更新する
        /// </summary>
        /// <param name="lines"></param>
        private void updateDocument(IEnumerable<string> lines, bool reset = false, bool addPending = false)
        {
            // Covers three cases: a normal call stores the lines and then queues or draws them;
            // reset clears everything first; addPending draws lines taken from the queue without
            // storing or queueing them again, even while paused.
            try
            {
                Debug("updateDocument開始 行数=" + lines.Count() + " resetフラグ=" + reset);
                // リセット時は何もかもクリア
                if (reset)
                {
                    Debug("リセットフラグがTrueのためクリアします。");
                    // ナイスタイミングで停止を解除したり順番により消されることも有るので。
                    Clear();
                }

                // Lines from NextCommand were already stored in originalLines when they were read,
                // so this branch skips them.
                if (!addPending)
                {
                    // 停止中であればキューに退避して終わり
                    originalLines.AddRange(lines);
                    // 配列が大きくなったら詰める(要請が無い時のみ)
                    while (originalLines.Count > MAX_LINE)
                        originalLines.RemoveAt(0);
                    // While paused the view is not updated, but originalLines still grows, so a
                    // later resume or rebuild shows these lines.
                    if (stop)
                    {
                        //  キューに突っ込む(キューサイズに応じた制御あり)
                        if (!pendingFull)
                            foreach (string line in lines)
                            {
                                // Once the queue is over its limit, pendingFull is set and stays
                                // set until resume, so the rest of this batch and later batches
                                // are not queued.
                                if (pendingLines.Count > MAX_PENDING_LINES)
                                {
                                    pendingFull = true;
                                    break;
                                }

                                pendingLines.Enqueue(line);
                            }

                        return;
                    }
                }
                // 行数が多ければ要求分にスキップしてItemsを更新
                if (lines.Count() > MAX_LINE)
                {
                    Debug("追加対象の行数が最大行数(" + MAX_LINE + ")を超えるためスキップします。");
                    lines = lines.Skip(lines.Count() - MAX_LINE);
                }
                // In the loop below, a non-empty filter drops lines for which IsMatchSafe is
                // false, unless the line starts with @MTailColor; an invalid pattern therefore
                // drops every unmarked line.
                Debug("追加開始 追加行数=" + lines.Count());
                // フィルタリング表示
                foreach (var line in lines)
                {
                    // フィルタ文字列に一致しない行は表示しない
                    if (!string.IsNullOrEmpty(filterPattern))
                        if (!IsMatchSafe(line, filterPattern))
                            // ただしMTAILを含むものは省略しない
                            if (!line.StartsWith("@MTailColor"))
                                continue;
                    // A hidden pattern removes every match from the line; Regex.Replace only runs
                    // after IsMatchSafe succeeded, so an invalid pattern never reaches it. For
                    // example, the pattern ^\[\w+\] turns "[INFO] started" into "started"; marked
                    // lines are left intact.
                    var replacedLine = line;
                    // 隠しパターンが設定されていたら
                    if (!string.IsNullOrEmpty(hiddenPattern))
                    {
                        // 一致したら隠したうえで
                        if (IsMatchSafe(line, hiddenPattern))
                        {
                            // ただしMTAILを含むものは除去しない
                            if (!line.StartsWith("@MTailColor"))
                                replacedLine = Regex.Replace(line, hiddenPattern, string.Empty);
                        }
                    }

                    // The check uses the text after hidden removal, but the notice line is tagged
                    // with the unmodified line, which is what double-click writes out. A long
                    // marked line is cut here without its color prefix being parsed.
                    if (replacedLine.Length > MAX_CHAR_IN_LINE)
                    {
                        this.LogView.AddLine(replacedLine.Remove(MAX_CHAR_IN_LINE), null);
                        this.LogView.AddLine("^^^^^１行が長すぎるため省略しました", line);
                    }
                    else
                    {
                        // パース（行頭の@MTailColorを外す）
                        var match = Regex.Match(replacedLine, "^@MTailColor\\((?<red>[0-9]+),(?<green>[0-9]+),(?<blue>[0-9]+)\\)(?<text>.*)");
                        // Example: "@MTailColor(255,0,0)ERROR x" is drawn as "ERROR x" with an
                        // option built from the strings "255", "0" and "0"; lines without the
                        // prefix are added unchanged.
                        if (match.Success)
                        {
                            this.LogView.AddLine(match.Groups["text"].Value, new MTailTextOption(match.Groups["red"].Value, match.Groups["green"].Value, match.Groups["blue"].Value));
                        }
                        else
                        {
                            // 表示に追加
                            this.LogView.AddLine(replacedLine, null);
                        }
                    }
                }
                Debug("追加終了 追加行数=" + lines.Count());
                RaisePropertyChanged("Document");
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// 正規表現を安全に実施する
        /// </summary>
        /// <param name="input"></param>
        /// <param name="pattern"></param>
        /// <returns></returns>
        private bool IsMatchSafe(string input, string pattern)
        {
            // Returns false for any exception, such as the ArgumentException thrown for an invalid
            // pattern; that is why filtering and hiding fail quietly instead of breaking
            // updateDocument.
            bool ret = false;
            try
            {
                ret = Regex.IsMatch(input, pattern);
            }
            catch (Exception)
            { }
            return ret;
        }

        #region OpenFolderCommand
        private ViewModelCommand m_openFolderCommand;

        /// <summary>
        /// Prefers opening Explorer with the file selected; if only the folder exists it opens the
        /// folder, and with neither present the command does nothing.
        /// </summary>
        public ICommand OpenFolderCommand
        {
            get
            {
                try
                {
                    if (m_openFolderCommand == null)
                    {
                        m_openFolderCommand = new ViewModelCommand(() =>
                        {
                            string folder = Path.GetDirectoryName(FilePath);
                            // ファイルが存在したらファイルを選択して開く
                            if (File.Exists(FilePath))
                            {
                                Process.Start("explorer", "/select,\"" + FilePath + "\"");
                                return;
                            }
                            // ディレクトリのみが存在したらディレクトリを開く
                            if (Directory.Exists(folder))
                            {
                                Process.Start("explorer", folder);
                                return;
                            }
                        });
                    }
                    return m_openFolderCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion
        #region OpenEditorCommand
        private ViewModelCommand m_openEditorCommand;

        /// <summary>
        /// Does nothing when the file no longer exists at FilePath.
        /// </summary>
        public ICommand OpenEditorCommand
        {
            get
            {
                try
                {
                    if (m_openEditorCommand == null)
                    {
                        m_openEditorCommand = new ViewModelCommand(() =>
                        {
                            // ファイルが存在したら開く
                            if (File.Exists(FilePath))
                            {
                                Process.Start(FilePath);
                                return;
                            }
                        });
                    }
                    return m_openEditorCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion
        /// <summary>
        /// サンプルパースンボタン押下(Debug用)
        /// </summary>
        #region SampleHighlightPatternCommand

        private ViewModelCommand m_sampleHighlightPatternCommand;

        public ICommand SampleHighlightPatternCommand
        {
            get
            {
                try
                {
                    if (m_sampleHighlightPatternCommand == null)
                    {
                        m_sampleHighlightPatternCommand = new ViewModelCommand(() =>
                        {
                            // The value is assigned through HighlightPattern, so the usual
                            // one-second debounce pushes it to the view.
                            HighlightPattern = @".*\[ERROR\].*|.*Exception.*|[ \t]+(at|場所)[ \t].*@color[255,0,0].*\[WARN \].*@color[255,140,0].*\[INFO \].*@color[0,0,255]";
                        });
                    }
                    return m_sampleHighlightPatternCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// クリアボタン押下
        /// </summary>
        #region ClearCommand

        private ViewModelCommand m_clearCommand;

        public ICommand ClearCommand
        {
            get
            {
                try
                {
                    // Created once on first access and reused afterwards.
                    if (m_clearCommand == null)
                        m_clearCommand = new ViewModelCommand(this.Clear);
                    return m_clearCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        /// <summary>
        /// 表示クリア
        /// </summary>
        private void Clear()
        {
            // Empties both the drawn text and originalLines, so a later rebuild or resume cannot
            // bring the cleared lines back; pendingLines and pendingFull are left unchanged.
            try
            {
                if (this.LogView != null)
                    this.LogView.Clear();
                this.originalLines.Clear();
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// ストップボタン
        /// </summary>
        #region StopCommand

        private ViewModelCommand m_stopCommand;

        public ICommand StopCommand
        {
            get
            {
                try
                {
                    if (m_stopCommand == null)
                        m_stopCommand = new ViewModelCommand(() =>
                        {
                            // Goes through the Stop setter, so turning the pause off drops the
                            // queue and rebuilds the display.
                            Stop = !stop;
                        });
                    return m_stopCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// 次へボタン
        /// </summary>
        #region NextCommand

        private ViewModelCommand m_nextCommand;

        public ICommand NextCommand
        {
            get
            {
                try
                {
                    if (m_nextCommand == null)
                        m_nextCommand = new ViewModelCommand(() =>
                        {
                            List<string> lines = new List<string>();
                            // Once the queue was capped and has been emptied, each press shows the
                            // resource message instead, until resume clears pendingFull. For
                            // example, with the cap reached and 3 lines queued, presses one to
                            // three each show a line and the fourth shows the message.
                            if (pendingFull && pendingLines.Count == 0)
                            {
                                lines.Add(Resources.LOGVIEW_PENDING_FULL);
                            }
                            else
                            {
                                for (int i = 0; i < PENDING_POP_LINES; i++)
                                    if (pendingLines.Count > 0)
                                    {
                                        lines.Add(pendingLines.Dequeue());
                                    }
                            }
                            // addPending lets these lines be drawn while paused; the filter,
                            // hidden pattern and line length limit still apply to them.
                            updateDocument(lines, false, true);
                        });
                    return m_nextCommand;
                }
                catch (Exception e)
                {
                    MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// タブ追加リクエスト
        /// </summary>
        /// <param name="urilist"></param>
        public void AddItems(IEnumerable<Uri> urilist)
        {
            // Forwards the dropped file URIs to the owning main view model; when no main model was
            // given, the request is ignored.
            try
            {
                if (mainModel != null)
                {
                    mainModel.AddItems(urilist);
                }
            }
            catch (Exception e)
            {
                MTail3.Commons.Log.GetInstance().Error("例外発生", e);
                throw;
            }
        }

        /// <summary>
        /// バックグラウンド処理からメインへの通知
        /// </summary>
        public class LogWatchWorkerReportData
        {
            /// <summary>
            /// 変更後（Delete時はnull）
            /// </summary>
            public IEnumerable<string> ReadData { get; set; }
        }
    }
}
