/*
 * A tab strip that works as a section index for an AvalonEdit editor. A section starts at a line
 * of ten or more slashes followed by a line naming it. After typing pauses for a second, the text
 * is rescanned off the UI thread, and the tabs are rebuilt on the UI thread if the list changed.
 * Moving the caret selects the tab for the section that contains it, and choosing a tab scrolls
 * the editor to that section. The disableScrollByTabChange flag stops selection changes made by
 * code from scrolling the editor. The rebuild keeps the "top" tab at index 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using ICSharpCode.AvalonEdit;
using System.Threading;
using System.Windows.Shapes;
using System.Windows.Documents;
using System.Text.RegularExpressions;

using MTail3.Model;
using MTail3.Commons;
using System.Windows.Controls.Primitives;

namespace MTail3.Controls
{
    /// <summary>
    /// キーワードタグバー
    /// </summary>
    public class TextBoxKeywordTabBar : TabControl
    {
        /// <summary>
        /// The change callback moves the event subscriptions from the old editor to the new one,
        /// so setting the property and binding it both move them.
        /// </summary>
        public static readonly DependencyProperty TextBoxProperty = DependencyProperty.Register(
            "TextBox",
            typeof(TextEditor),
            typeof(TextBoxKeywordTabBar),
            new UIPropertyMetadata(null, (d, e) => (d as TextBoxKeywordTabBar).moveTextBoxEvents(e.OldValue as TextEditor, e.NewValue as TextEditor)));

        /// <summary>
        /// 更新起動用タイマー
        /// </summary>
        private Timer tabUpdateTimer = null;

        /// <summary>
        /// タブ変更によるスクロールの抑止フラグ
        /// </summary>
        private bool disableScrollByTabChange = false;

        public TextBoxKeywordTabBar()
        {
            this.Padding = new Thickness(0);
            this.BorderThickness = new Thickness(0);

            // テンプレートの設定
            var headerTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            headerTextFactory.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("Name") });
            var headerTemplate = new DataTemplate();
            headerTemplate.VisualTree = headerTextFactory;
            this.ItemTemplate = headerTemplate;

            // テンプレートの設定
            var contentTextFactory = new FrameworkElementFactory(typeof(TextBlock));
            // The content area is a zero-height text block, so the control shows only its header
            // row.
            contentTextFactory.SetValue(TextBlock.HeightProperty, 0d);
            contentTextFactory.SetValue(TextBlock.MarginProperty, new Thickness(0));
            var contentTemplate = new DataTemplate();
            contentTemplate.VisualTree = contentTextFactory;
            this.ContentTemplate = contentTemplate;

            // トップ項目を追加しておく
            this.Items.Add(new TextBoxKeywordTabBarItem() { Name = "top" });
            this.SelectedIndex = 0;
        }

        /// <summary>
        /// 適用されたとき
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Only a template with a part named HeaderPanel is adjusted. The negative bottom
            // margin lets the header row reach 3 pixels past its slot.
            var headerPanel = this.Template.FindName("HeaderPanel", this) as FrameworkElement;
            if (headerPanel != null)
            {
                headerPanel.Margin = new Thickness(2, 2, 2, -3);
            }
        }
        /// <summary>
        /// 登録先になるテキストボックスを設定
        /// </summary>
        public TextEditor TextBox
        {
            set
            {
                // 値を保存(登録の付け替えは変更時のコールバックで行う)
                this.SetValue(TextBoxProperty, value);
            }
            get
            {
                return (TextEditor)GetValue(TextBoxProperty);
            }
        }

        /// <summary>
        /// イベントの登録を古いテキストボックスから新しいテキストボックスへ移す
        /// </summary>
        private void moveTextBoxEvents(TextEditor oldTextBox, TextEditor newTextBox)
        {
            // 既に登録されているものは登録を削除させる
            if (oldTextBox != null)
            {
                // Unhooking the old editor first means only the current editor's text and caret
                // drive this bar.
                oldTextBox.TextChanged -= TextBox_TextChanged;
                oldTextBox.TextArea.Caret.PositionChanged -= TextBox_SelectionChanged;
            }

            // プロパティ変更を登録する(同期)
            if (newTextBox != null)
            {
                newTextBox.TextChanged += TextBox_TextChanged;
                newTextBox.TextArea.Caret.PositionChanged += TextBox_SelectionChanged;
            }
        }

        /// <summary>
        /// テキストボックスのテキストを変更したときに走査とハイライトを行うように
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            var tb = sender as TextEditor;

            // テキストボックスが存在しない場合は処理しない
            if (tb == null) return;

            // 既にタイマーが動いていたらタイマーをクリアする
            if (tabUpdateTimer != null) tabUpdateTimer.Dispose();

            // 重すぎるので遅延処理を行う
            var before = string.Join("\n", this.Items.Cast<TextBoxKeywordTabBarItem>().Select(x => x.ToString()));
            // The text, and the item list serialised into before above, are read here on the UI
            // thread because the timer callback runs on a thread-pool thread.
            var text = TextBox.Text;
            // A one-shot timer that fires after 1000 ms. Each edit disposes the pending timer, so
            // a burst of typing is scanned once.
            tabUpdateTimer = new Timer(c =>
            {
                try
                {
                    // 新しい項目
                    var newItems = new List<TextBoxKeywordTabBarItem>();
                    // Every rebuilt list starts with the top tab at CharIndex 0, so there is
                    // always a tab at or before any caret position.
                    newItems.Add(new TextBoxKeywordTabBarItem() { Name = "top" });

                    // マッチングを行って列挙
                    foreach (Match m in Regex.Matches(text, @"^/{10}\/*\r\n#*(?<name>[^\r^\n]*)\r\n", RegexOptions.Multiline))
                    {
                        // Both lines must end in "\r\n". Leading '#' marks are skipped, so
                        // "//////////\r\n## Setup\r\n" gives the name " Setup", and CharIndex is
                        // the offset of the slash line. Matches come in text order, so CharIndex
                        // rises along the list.
                        newItems.Add(new TextBoxKeywordTabBarItem() { Name = m.Groups["name"].Value, CharIndex = m.Index });
                    }

                    // メインスレッドでの処理
                    var after = string.Join("\n", newItems.Select(x => x.ToString()));
                    // Skips the UI update unless a header was added, removed, renamed or shifted
                    // by an edit above it.
                    if (before != after)
                    {
                        Application.Current.Dispatcher.Invoke((Action)(() =>
                        {
                            // タブ変更によるスクロールを抑止する
                            this.disableScrollByTabChange = true;
                            try
                            {
                                // アイテムの増減を行う
                                while (this.Items.Count > newItems.Count()) this.Items.RemoveAt(this.Items.Count - 1);
                                while (this.Items.Count < newItems.Count()) this.Items.Add(null);
                                // The collection is trimmed or padded with nulls to the new
                                // length, then overwritten slot by slot. Any selection change this
                                // causes reaches OnSelectionChanged while the flag is set, so it
                                // does not scroll.
                                for (int i = 0; i < this.Items.Count; i++) this.Items[i] = newItems[i];

                                // 選択を行う
                                TextBox.SelectionStart = TextBox.SelectionStart;
                            }
                            catch (Exception) { }
                            finally { disableScrollByTabChange = false; }
                        }));
                    }
                }
                catch (Exception) { }
            }, null, 1000, Timeout.Infinite);
        }
        /// <summary>
        /// テキストボックスのカーソル位置を変更したときにタブ選択を切り替えるように
        /// </summary>
        private void TextBox_SelectionChanged(object sender, EventArgs e)
        {
            // タブ変更によるスクロールを抑止する
            this.disableScrollByTabChange = true;
            try
            {
                // 適切そうなタブを選択する
                var target = (this.Items.Cast<TextBoxKeywordTabBarItem>().Where(x => x.CharIndex <= TextBox.SelectionStart)).LastOrDefault();
                // Picks the last tab at or before the caret, which relies on text order. With
                // headers at 0, 120 and 480 and the caret at 300, the tab at 120 is selected.
                if (target != null) this.SelectedItem = target;
            }
            finally
            {
                disableScrollByTabChange = false;
            }
        }

        /// <summary>
        /// タブ変更時に
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);

            // 抑止設定がされている場合はスクロールを抑止する
            if (disableScrollByTabChange) return;

            // 今選択されているもの
            var current = this.SelectedItem as TextBoxKeywordTabBarItem;
            if (current == null) return;

            if (TextBox == null) return;

            // ドキュメントの末端にスクロール
            TextBox.ScrollToEnd();
            // The jump runs at Background priority, after layout from ScrollToEnd has been
            // processed. The IndexOf check drops the jump if a rebuild has replaced the chosen
            // item in the meantime.
            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
            {
                // 既に存在しなくなっている場合はスクロールを行わない
                if (this.Items.IndexOf(current) < 0) return;

                // スクロールを行う
                var line = TextBox.Document.GetLineByOffset(Math.Min(current.CharIndex, TextBox.Document.TextLength)).LineNumber;
                // CharIndex is clamped to the document length because the text may have shrunk
                // since the tabs were built. The line's visual top becomes the vertical offset, so
                // the header line sits at the top of the view.
                var top = TextBox.TextArea.TextView.GetVisualTopByDocumentLine(line);
                TextBox.ScrollToVerticalOffset(top);
            }), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// タブ バーのタブ単位のデータ
        /// </summary>
        private class TextBoxKeywordTabBarItem
        {
            /// <summary>
            /// テキスト文字インデックス
            /// </summary>
            public int CharIndex { get; set; }

            /// <summary>
            /// タブ名前
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// 文字列化（比較用）
            /// </summary>
            public override string ToString()
            {
                // Two lists serialise to the same text only when every Name and CharIndex matches.
                return Name + "\n" + CharIndex;
            }
        }
    }
}
