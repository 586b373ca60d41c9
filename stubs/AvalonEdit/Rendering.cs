// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: the view that
// draws the editor's text. It lies over the TextBox inside TextEditor (same place and size, not
// hit-testable) and draws each visible row in the highlighting colours at the TextBox's character
// positions, with the background renderers under the text and the Caret-layer ones over it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>The layers a background renderer can draw in.</summary>
    public enum KnownLayer { Background, Selection, Text, Caret }

    /// <summary>Draws on the TextView each time it renders: Caret layer over the text, other layers under it.</summary>
    public interface IBackgroundRenderer
    {
        KnownLayer Layer { get; }
        void Draw(TextView textView, DrawingContext drawingContext);
    }

    /// <summary>Draws the text of a TextEditor.</summary>
    public class TextView : FrameworkElement
    {
        private readonly TextEditor editor;
        private readonly ObservableCollection<IBackgroundRenderer> renderers = new ObservableCollection<IBackgroundRenderer>();
        private List<HighlightedRange> ranges;              // highlighting of the current text; null: to compute
        private ReadOnlyCollection<VisualLine> renderLines; // set while OnRender runs

        internal TextView(TextEditor editor, TextBox box)
        {
            this.editor = editor;
            Box = box;
            renderers.CollectionChanged += (s, e) => InvalidateVisual();
        }

        internal TextBox Box { get; }

        public IList<IBackgroundRenderer> BackgroundRenderers => renderers;

        /// <summary>The document lines at least partly in view, each with all its wrapped rows.</summary>
        public ReadOnlyCollection<VisualLine> VisualLines => renderLines ?? BuildVisualLines(editor.Document.Text);

        /// <summary>Rows of a TextBox are all one height: the font's line spacing.</summary>
        internal double RowHeight => Box.FontFamily.LineSpacing * Box.FontSize;

        /// <summary>The top of a line (1-based) in the scroll coordinates of TextEditor.ScrollToVerticalOffset.</summary>
        public double GetVisualTopByDocumentLine(int lineNumber)
        {
            int offset = editor.Document.GetLineByNumber(lineNumber).Offset;
            Rect rect = Box.GetRectFromCharacterIndex(offset);
            if (!rect.IsEmpty)
                return Math.Max(0, rect.Top - GetViewportRect().Top + Box.VerticalOffset);
            return Math.Max(0, Box.GetLineIndexFromCharacterIndex(offset)) * RowHeight;   // no layout there
        }

        internal void OnTextChanged()
        {
            ranges = null;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            string text = editor.Document.Text;
            renderLines = BuildVisualLines(text);
            drawingContext.PushClip(new RectangleGeometry(GetViewportRect()));
            try
            {
                foreach (var renderer in renderers.Where(r => r.Layer != KnownLayer.Caret).ToList())
                    renderer.Draw(this, drawingContext);
                DrawText(drawingContext, text);
                foreach (var renderer in renderers.Where(r => r.Layer == KnownLayer.Caret).ToList())
                    renderer.Draw(this, drawingContext);
            }
            finally
            {
                drawingContext.Pop();
                renderLines = null;
            }
        }

        /// <summary>The TextBox's scrolling viewport, in TextBox (= TextView) coordinates.</summary>
        internal Rect GetViewportRect()
        {
            var scrollViewer = Box.Template?.FindName("PART_ContentHost", Box) as ScrollViewer;
            var viewport = scrollViewer?.Template?.FindName("PART_ScrollContentPresenter", scrollViewer) as FrameworkElement ?? scrollViewer;
            if (viewport != null && Box.IsAncestorOf(viewport))
                return viewport.TransformToAncestor(Box).TransformBounds(new Rect(viewport.RenderSize));
            return new Rect(RenderSize);
        }

        /// <summary>Groups the TextBox's visible rows (its "lines" are wrapped rows) into document lines.</summary>
        private ReadOnlyCollection<VisualLine> BuildVisualLines(string text)
        {
            var lines = new List<VisualLine>();
            if (!Box.IsArrangeValid)
                return lines.AsReadOnly();
            int rowCount = Box.LineCount;
            int first = Box.GetFirstVisibleLineIndex();
            int last = Math.Min(Box.GetLastVisibleLineIndex(), rowCount - 1);
            if (rowCount <= 0 || first < 0 || last < first)
                return lines.AsReadOnly();

            int row = first;
            while (row > 0 && !IsLineStart(text, Box.GetCharacterIndexFromLineIndex(row)))
                row--;   // take in the rows above the view that belong to the first visible line
            List<VisualTextLine> rows = null;
            int lineStart = 0;
            for (; row < rowCount; row++)
            {
                int start = Box.GetCharacterIndexFromLineIndex(row);
                if (rows == null || IsLineStart(text, start))
                {
                    if (row > last)
                        break;   // the last visible line is complete
                    if (rows != null)
                        lines.Add(new VisualLine(editor.Document, lineStart, rows));
                    rows = new List<VisualTextLine>();
                    lineStart = start;
                }
                rows.Add(new VisualTextLine(text, row, start, Box.GetLineLength(row)));
            }
            if (rows != null)
                lines.Add(new VisualLine(editor.Document, lineStart, rows));
            return lines.AsReadOnly();
        }

        private static bool IsLineStart(string text, int index)
        {
            if (index <= 0 || index > text.Length)
                return true;
            char previous = text[index - 1];
            return previous == '\n' || (previous == '\r' && (index == text.Length || text[index] != '\n'));
        }

        /// <summary>Draws every visible row, split where the highlighting colour changes.</summary>
        private void DrawText(DrawingContext dc, string text)
        {
            if (ranges == null)
                ranges = HighlightingEngine.Run(editor.SyntaxHighlighting, text);
            CultureInfo culture;
            try { culture = Box.Language.GetSpecificCulture(); }
            catch (InvalidOperationException) { culture = CultureInfo.CurrentUICulture; }
            var look = new Look
            {
                Culture = culture,
                Mode = TextOptions.GetTextFormattingMode(Box),
                PixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip,
                DefaultBrush = editor.Foreground ?? Brushes.Black,
            };
            int firstRow = Box.GetFirstVisibleLineIndex(), lastRow = Box.GetLastVisibleLineIndex();
            foreach (VisualTextLine row in renderLines.SelectMany(line => line.TextLines))
            {
                if (row.RowIndex < firstRow || row.RowIndex > lastRow)
                    continue;   // a wrapped row of a visible line, but itself out of view
                int pos = row.StartOffset, end = row.StartOffset + row.VisibleLength;
                int k = FirstRangeEndingAfter(pos);
                while (pos < end)
                {
                    // Either inside range k (draw to its end) or before it (draw plain up to its start).
                    bool inside = k < ranges.Count && ranges[k].Start <= pos;
                    int next = k < ranges.Count ? Math.Min(end, inside ? ranges[k].End : ranges[k].Start) : end;
                    DrawRun(dc, text, pos, next, inside ? ranges[k].Color : null, look);
                    pos = next;
                    if (k < ranges.Count && ranges[k].End <= pos)
                        k++;
                }
            }
        }

        /// <summary>Index of the first highlighted range ending after offset (ranges are sorted, not overlapping).</summary>
        private int FirstRangeEndingAfter(int offset)
        {
            int low = 0, high = ranges.Count;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (ranges[middle].End > offset)
                    high = middle;
                else
                    low = middle + 1;
            }
            return low;
        }

        /// <summary>Draws text[start, end) of one row in one colour. Tabs are skipped (the TextBox
        /// places the next piece), and bold or italic text goes one character at a time, because
        /// it is wider than the plain text the TextBox laid out.</summary>
        private void DrawRun(DrawingContext dc, string text, int start, int end, HighlightingColor color, Look look)
        {
            if (color != null && color.Background.HasValue)
            {
                Rect from = Box.GetRectFromCharacterIndex(start), to = Box.GetRectFromCharacterIndex(end - 1, true);
                if (!from.IsEmpty && !to.IsEmpty)
                    dc.DrawRectangle(color.BackgroundBrush, null, new Rect(new Point(from.X, from.Top), new Point(to.X, to.Bottom)));
            }
            Brush brush = color?.ForegroundBrush ?? look.DefaultBrush;
            var typeface = new Typeface(Box.FontFamily, color?.FontStyle ?? Box.FontStyle, color?.FontWeight ?? Box.FontWeight, Box.FontStretch);
            bool oneByOne = typeface.Weight != Box.FontWeight || typeface.Style != Box.FontStyle;
            for (int i = start, j; i < end; i = j)
            {
                j = i + 1;
                if (text[i] == '\t')
                    continue;
                if (oneByOne && char.IsHighSurrogate(text[i]) && j < end)
                    j++;
                while (!oneByOne && j < end && text[j] != '\t')
                    j++;
                Rect at = Box.GetRectFromCharacterIndex(i);
                if (at.IsEmpty)
                    continue;
                var formatted = new FormattedText(text.Substring(i, j - i), look.Culture, FlowDirection.LeftToRight,
                    typeface, Box.FontSize, brush, null, look.Mode, look.PixelsPerDip);
                dc.DrawText(formatted, new Point(at.X, at.Top));
            }
        }

        private sealed class Look
        {
            public CultureInfo Culture;
            public TextFormattingMode Mode;
            public double PixelsPerDip;
            public Brush DefaultBrush;
        }
    }

    /// <summary>A document line in view, with its wrapped rows.</summary>
    public sealed class VisualLine
    {
        internal VisualLine(TextDocument document, int startOffset, List<VisualTextLine> rows)
        {
            Document = document;
            StartOffset = startOffset;
            TextLines = rows.AsReadOnly();
            VisualLength = rows.Sum(r => r.VisibleLength);
        }

        public TextDocument Document { get; }

        /// <summary>Document offset of the line's first character.</summary>
        public int StartOffset { get; }

        /// <summary>The wrapped rows of the line, top to bottom.</summary>
        public ReadOnlyCollection<VisualTextLine> TextLines { get; }

        /// <summary>Characters in the line, without its line break.</summary>
        internal int VisualLength { get; }
    }

    /// <summary>One wrapped row of a VisualLine.</summary>
    public sealed class VisualTextLine
    {
        internal VisualTextLine(string text, int rowIndex, int startOffset, int length)
        {
            RowIndex = rowIndex;
            StartOffset = startOffset;
            Length = length;
            int end = Math.Min(startOffset + length, text.Length);
            while (end > startOffset && (text[end - 1] == '\r' || text[end - 1] == '\n'))
                end--;
            VisibleLength = Math.Max(0, end - startOffset);
        }

        /// <summary>Characters in the row, its line break included.</summary>
        public int Length { get; }

        internal int RowIndex { get; }       // index among the TextBox's rows
        internal int StartOffset { get; }
        internal int VisibleLength { get; }  // without the line break
    }

    /// <summary>Finds where text is drawn on a TextView.</summary>
    public static class BackgroundGeometryBuilder
    {
        /// <summary>One rectangle per row of the line that columns startVC..endVC cover (clamped to the
        /// line), in TextView coordinates; at least one, of width 0 when the range is empty.</summary>
        public static IEnumerable<Rect> GetRectsFromVisualSegment(TextView textView, VisualLine line, int startVC, int endVC)
        {
            if (textView == null || line == null)
                throw new ArgumentNullException(textView == null ? "textView" : "line");
            TextBox box = textView.Box;
            int from = line.StartOffset + Math.Max(0, Math.Min(startVC, line.VisualLength));
            int to = line.StartOffset + Math.Max(from - line.StartOffset, Math.Min(endVC, line.VisualLength));
            var rects = new List<Rect>();
            foreach (VisualTextLine row in line.TextLines)
            {
                int s = Math.Max(from, row.StartOffset), e = Math.Min(to, row.StartOffset + row.VisibleLength);
                if (e < s || (s == e && (from != to || rects.Count > 0)))
                    continue;
                Rect rowRect = box.GetRectFromCharacterIndex(row.StartOffset);
                double x1 = box.GetRectFromCharacterIndex(s).X;
                double x2 = e > s ? box.GetRectFromCharacterIndex(e - 1, true).X : x1;
                if (!rowRect.IsEmpty && !double.IsInfinity(x1) && !double.IsInfinity(x2))
                    rects.Add(new Rect(Math.Min(x1, x2), rowRect.Top, Math.Abs(x2 - x1), rowRect.Height));
            }
            if (rects.Count == 0)
            {
                // No layout: place the first row by its index, rows being all one height.
                Rect view = textView.GetViewportRect();
                double top = view.Top + line.TextLines[0].RowIndex * textView.RowHeight - box.VerticalOffset;
                rects.Add(new Rect(view.Left, top, 0, textView.RowHeight));
            }
            return rects;
        }
    }
}
