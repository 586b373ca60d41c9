/*
 * Sets up an AvalonEdit memo editor. The constructor loads a Markdown highlighting definition
 * embedded in the assembly and adds a renderer that paints a black band behind separator lines.
 * Once the control has loaded, the editor is passed to a MemoViewModel in DataContext, which is
 * then started. Ctrl plus the mouse wheel changes the font size within 7 to 20.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.Xml;

using MTail3.Commons;
using MTail3.ViewModel;

namespace MTail3.View
{
    /// <summary>
    /// MemoView.xaml の相互作用ロジック
    /// </summary>
    public partial class MemoView : UserControl
    {
        public MemoView()
        {
            InitializeComponent();

            // Markdown用のSyntax定義を読み込む
            using (Stream s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("MTail3.MarkDown.xshd"))
            {
                // GetManifestResourceStream returns null when no resource has this exact name, and
                // XmlReader.Create then throws, so the name must match the embedded file's
                // namespace-qualified name.
                using (XmlReader reader = XmlReader.Create(s))
                {
                    memoView.SyntaxHighlighting = HighlightingLoader.Load(reader, HighlightingManager.Instance);
                }
            }

            Loaded += MemoView_Loaded;
            memoView.TextArea.TextView.BackgroundRenderers.Add(new SectionLineBackgroundRenderer());
        }

        private void MemoView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is MemoViewModel)
                {
                    (DataContext as MemoViewModel).MemoView = memoView;
                    (DataContext as MemoViewModel).Start();
                }
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }

        internal void MouseWheelProc(MouseWheelEventArgs e)
        {
            // Any exception here is swallowed without logging, so a failed resize leaves the wheel
            // event to run as usual.
            try
            {
                // Reads the live keyboard state through Windows Forms rather than from the event
                // arguments; the font changes only while Ctrl is held.
                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                {
                    double size = memoView.FontSize;
                    // Delta and 100 are both ints, so the division truncates: a 120 notch gives
                    // +1, -120 gives -1, 90 gives 0. Example: size 12 with +120 becomes 13; size 7
                    // with -120 gives 6, raised back to 7 by Max.
                    double newSize = Math.Max(7, size + (e.Delta / 100));
                    // Caps the result at 20.
                    newSize = Math.Min(20, newSize);
                    memoView.FontSize = newSize;
                    // Marking the event handled keeps the editor from also scrolling for this
                    // wheel turn.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            // The zoom check runs before the base handler, so Handled is already set when the
            // event continues.
            MouseWheelProc(e);
            base.OnPreviewMouseWheel(e);
        }
    }

    /// <summary>
    /// Paints a full-width black band behind each visual line whose first row begins with ten
    /// slashes, which marks a section separator in the memo.
    /// </summary>
    public class SectionLineBackgroundRenderer : ICSharpCode.AvalonEdit.Rendering.IBackgroundRenderer
    {
        public ICSharpCode.AvalonEdit.Rendering.KnownLayer Layer
        {
            get { return ICSharpCode.AvalonEdit.Rendering.KnownLayer.Caret; }
        }

        public void Draw(ICSharpCode.AvalonEdit.Rendering.TextView textView, System.Windows.Media.DrawingContext drawingContext)
        {
            foreach (ICSharpCode.AvalonEdit.Rendering.VisualLine line in textView.VisualLines)
            {
                // Reads from the line start for the length of its first wrapped row, clamped to
                // the text left in the document so the read never passes the end.
                var str = line.Document.GetText(line.StartOffset, Math.Min(line.Document.TextLength - line.StartOffset, line.TextLines.First().Length));
                if (str.StartsWith("//////////"))
                {
                    // Only the top and height of the first rectangle are used; the band itself
                    // always spans the whole view width.
                    var rect = ICSharpCode.AvalonEdit.Rendering.BackgroundGeometryBuilder.GetRectsFromVisualSegment(textView, line, 0, 1000).First();
                    drawingContext.DrawRectangle(System.Windows.Media.Brushes.Black, null, new System.Windows.Rect(0, rect.Top, textView.ActualWidth, rect.Height));
                }
            }
        }
    }
}
