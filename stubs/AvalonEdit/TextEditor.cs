// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: the editor
// library is not available here. A WPF TextBox does the editing (input, caret, selection,
// clipboard, undo, scrolling, wrapping) with its own text made transparent, and a TextView laid
// over it draws the text again in the syntax colours at the TextBox's character positions.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    /// <summary>A text editor control that colours its text with an .xshd highlighting definition.</summary>
    public class TextEditor : Control
    {
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            "IsReadOnly", typeof(bool), typeof(TextEditor),
            new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).box.IsReadOnly = (bool)e.NewValue));

        public static readonly DependencyProperty WordWrapProperty = DependencyProperty.Register(
            "WordWrap", typeof(bool), typeof(TextEditor),
            new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).ApplyWordWrap()));

        private readonly TextBox box;
        private readonly Grid root;
        private readonly TextView textView;
        private IHighlightingDefinition syntaxHighlighting;
        private bool selectionEventSeen;

        static TextEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(typeof(TextEditor)));
        }

        public TextEditor()
        {
            box = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                BorderThickness = new Thickness(0),
                Foreground = Brushes.Transparent,   // the TextView draws the text instead
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            box.SetBinding(TextBox.CaretBrushProperty, new Binding { Path = new PropertyPath(ForegroundProperty), Source = this });
            foreach (var property in new[] { FontFamilyProperty, FontSizeProperty, FontWeightProperty, FontStyleProperty })
                box.SetBinding(property, new Binding { Path = new PropertyPath(property), Source = this });

            textView = new TextView(this, box) { IsHitTestVisible = false };
            root = new Grid();
            root.Children.Add(box);
            root.Children.Add(textView);   // same cell and size: TextView and TextBox share coordinates
            AddVisualChild(root);

            Document = new TextDocument(box);
            TextArea = new TextArea(new Caret(), textView);
            Focusable = false;   // focus goes to the TextBox
            IsTabStop = false;
            ApplyWordWrap();

            box.TextChanged += (s, e) =>
            {
                Document.Invalidate();
                textView.OnTextChanged();
                TextChanged?.Invoke(this, EventArgs.Empty);
            };
            box.SelectionChanged += (s, e) =>
            {
                Document.Invalidate();   // in case this comes before TextChanged
                selectionEventSeen = true;
                TextArea.Caret.OnPositionChanged();
            };
            box.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => textView.InvalidateVisual()));
            box.SizeChanged += (s, e) => textView.InvalidateVisual();
        }

        /// <summary>Raised on every change of the text, typed or set.</summary>
        public event EventHandler TextChanged;

        public TextDocument Document { get; }
        public TextArea TextArea { get; }

        /// <summary>Setting replaces the whole text.</summary>
        public string Text { get => Document.Text; set => Document.Text = value; }

        public bool IsReadOnly { get => (bool)GetValue(IsReadOnlyProperty); set => SetValue(IsReadOnlyProperty, value); }
        public bool WordWrap { get => (bool)GetValue(WordWrapProperty); set => SetValue(WordWrapProperty, value); }

        /// <summary>The colouring rules; null draws all text in the Foreground.</summary>
        public IHighlightingDefinition SyntaxHighlighting
        {
            get => syntaxHighlighting;
            set
            {
                syntaxHighlighting = value;
                textView.OnTextChanged();
            }
        }

        public int SelectionStart { get => box.SelectionStart; set => SetSelection(value, box.SelectionLength); }
        public int SelectionLength { get => box.SelectionLength; set => SetSelection(box.SelectionStart, value); }

        /// <summary>Setting replaces the selection (or inserts at the caret) and selects the new text.</summary>
        public string SelectedText { get => box.SelectedText; set => box.SelectedText = value ?? string.Empty; }

        public void ScrollToEnd() => box.ScrollToEnd();

        /// <summary>Scrolls so that this offset (as TextView.GetVisualTopByDocumentLine gives) is at the top.</summary>
        public void ScrollToVerticalOffset(double offset) => box.ScrollToVerticalOffset(offset);

        /// <summary>Sets the selection, clamped to the text; the caret reports its position even if nothing moved.</summary>
        private void SetSelection(int start, int length)
        {
            int textLength = Document.TextLength;
            start = Math.Max(0, Math.Min(start, textLength));
            length = Math.Max(0, Math.Min(length, textLength - start));
            selectionEventSeen = false;
            box.Select(start, length);
            if (!selectionEventSeen)
                TextArea.Caret.OnPositionChanged();
        }

        private void ApplyWordWrap()
        {
            box.TextWrapping = WordWrap ? TextWrapping.Wrap : TextWrapping.NoWrap;
            box.HorizontalScrollBarVisibility = WordWrap ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
            textView.InvalidateVisual();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (textView == null)
                return;   // still in the constructor
            if (e.Property == ForegroundProperty || e.Property == FontSizeProperty || e.Property == FontFamilyProperty
                || e.Property == FontWeightProperty || e.Property == FontStyleProperty)
                textView.InvalidateVisual();
        }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index)
        {
            if (index != 0)
                throw new ArgumentOutOfRangeException("index");
            return root;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            root.Measure(constraint);
            return root.DesiredSize;
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            root.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }
    }
}
