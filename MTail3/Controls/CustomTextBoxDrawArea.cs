/*
 * A WPF control that draws an append-only list of log lines itself in OnRender, one positioned box
 * per character. AddLine lays each line out with CharUtil's width table, wrapping at the viewport
 * width, while UpdateLineInfo re-lays out every line after a font, wrapping or highlight change.
 * Once the list passes 1000 lines, the oldest are dropped without a relayout: infoOffsetY and
 * infoOffsetCharIndex collect the removed size, and every draw, hit-test and index lookup adds
 * them to the stored coordinates. The caller supplies scroll offsets and the viewport through
 * SetScrollInfo, and the mouse handlers turn points into character indices for selection, copy and
 * the link cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using System.Text.RegularExpressions;
using MTail3.Commons;
using System.Diagnostics;


namespace MTail3.Controls
{
    public class CustomTextBoxDrawArea : UserControl
    {
        /// <summary>
        /// AddLine removes lines from the front until adding one more keeps the count at this
        /// limit.
        /// </summary>
        private const int MAX_LINE = 1000;

        private const int LEFT_MARGIN = 2;
        private const int RIGHT_MARGIN = 2;
        private const int LINE_MARGIN = 0;
        private const int BOTTOM_MARGIN = 10;

        private static SolidColorBrush BrushesTomato = Brushes.Tomato;

        /// <summary>
        /// The relayout is queued on the dispatcher at ContextIdle instead of running inline, so
        /// the old layout stays on screen until that queued call runs.
        /// </summary>
        public bool TextWrapping
        {
            get { return textWrapping; }
            set
            {
                textWrapping = value;
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UpdateLineInfo();
                }), DispatcherPriority.ContextIdle);
            }
        }

        /// <summary>
        /// The pattern is either one regex whose matches get a yellow background, or a chain of
        /// "regex@color[r,g,b]" rules that set the foreground of their matches. Setting it re-lays
        /// out every line, which drops the previous colors.
        /// </summary>
        public string HighlightPattern
        {
            get { return highlightPattern; }
            set
            {
                highlightPattern = value;
                ResetColor();
                UpdateLineInfo();
            }
        }

        public int MouseDownIndex
        {
            get { return mouseDownCharIdx; }
            set { mouseDownCharIdx = value; }
        }

        public int MouseUpIndex
        {
            get { return mouseUpCharIdx; }
            set { mouseUpCharIdx = value; }
        }

        /// <summary>
        /// Selection indices count characters from the first retained line, the same space as Text,
        /// and -1 means no selection; setting either property redraws.
        /// </summary>
        public int SelectionStart
        {
            get { return selectionStart; }
            set 
            {
                selectionStart = value;
                InvalidateVisual();
            }
        }

        public int SelectionLength
        {
            get { return selectionLength; }
            set 
            {
                selectionLength = value;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Each LineStr ends in '\n' and has one CharInfo per character, so an index into this
        /// string is the same as a shifted character index.
        /// </summary>
        public String Text
        {
            get
            {
                var lineStr = from x in lines select x.LineStr;
                return string.Join(null, lineStr);
            }
        }

        private void ResetColor()
        {
            foreach (var info in lines)
            {
                info.ColorChecked = false;
            }
        }

        /// <summary>
        /// Only lines overlapping the viewport are colored and drawn. Within a line, runs of
        /// characters with equal brushes on the same visual row become a single DrawText call.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            int drawFirstLineIndex = -1;
            int drawTailLineIndex = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                // A line is visible when its shifted span from Y to Y plus Height overlaps the
                // range from offsetY to offsetY plus viewportHeight.
                if (offsetY <= lines[i].Y + infoOffsetY + lines[i].Height && lines[i].Y + infoOffsetY < offsetY + viewportHeight)
                {
                    if (drawFirstLineIndex < 0) drawFirstLineIndex = i;
                    drawTailLineIndex = i;

                    if (lines[i].Chars.Count() > 0)
                    {
                        // Coloring runs lazily, once per visible line, and is cached through
                        // ColorChecked until a relayout replaces Chars.
                        if (!lines[i].ColorChecked)
                        {
                            lines[i].ColorChecked = true;

                            // Each URI match that UriInfo accepts turns green and tags its
                            // characters with the UriInfo, which OnPreviewMouseMove reads. The
                            // UriInfo index is the shifted position of the match start.
                            foreach (Match match in Regex.Matches(lines[i].LineStr, UriInfo.URI_PATTERN, RegexOptions.IgnoreCase))
                            {
                                try
                                {
                                    UriInfo info = new UriInfo(match.Value, lines[i].FirstCharIndex + infoOffsetCharIndex + match.Index);
                                    if (info.IsEnable)
                                    {
                                        for (int j = match.Index; j < match.Index + match.Length; j++)
                                        {
                                            lines[i].Chars[j].Foreground = Brushes.Green;
                                            lines[i].Chars[j].Tag = info;
                                        }
                                    }
                                }
                                catch (Exception ex) { Log.GetInstance().Error("例外発生", ex); }
                            }
                            if (!string.IsNullOrEmpty(HighlightPattern))
                            {
                                try
                                {
                                    // Each match captures the text before an "@color[r,g,b]" as a
                                    // pattern: "ERROR@color[255,0,0]WARN@color[0,0,255]" gives the
                                    // rules ERROR in red and WARN in blue.
                                    var colorRules = Regex.Matches(HighlightPattern, @"(?<pattern>.*?)(?=@color|$)@color\[(?<red>[0-9]+),(?<green>[0-9]+),(?<blue>[0-9]+)\]", RegexOptions.IgnoreCase);
                                    // Without any @color rule, the whole string is used as one
                                    // regex and its matches get a yellow background.
                                    if (colorRules.Count == 0)
                                    {
                                        foreach (Match match in Regex.Matches(lines[i].LineStr, HighlightPattern, RegexOptions.IgnoreCase))
                                        {
                                            for (int j = match.Index; j < match.Index + match.Length; j++)
                                            {
                                                lines[i].Chars[j].Background = Brushes.Yellow;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        foreach (var colorRule in colorRules.OfType<Match>())
                                        {
                                            foreach (Match match in Regex.Matches(lines[i].LineStr, colorRule.Groups["pattern"].Value, RegexOptions.IgnoreCase))
                                            {
                                                for (int j = match.Index; j < match.Index + match.Length; j++)
                                                {
                                                    // Rules apply in order, so a later rule overwrites
                                                    // an earlier one where their matches overlap, and
                                                    // both override the URI green.
                                                    lines[i].Chars[j].Foreground = new SolidColorBrush(Color.FromRgb((byte)colorRule.Groups["red"].Value.ToInt(0), (byte)colorRule.Groups["green"].Value.ToInt(0), (byte)colorRule.Groups["blue"].Value.ToInt(0)));
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) { Log.GetInstance().Error("例外発生", ex); }
                            }
                        }

                        // cursor is the index of the current character; startCursor is the first
                        // character of the run not yet drawn.
                        int cursor = 0;
                        int startCursor = 0;

                        // Chars is never empty because createLineInfo appends '\n', so First()
                        // always has an element here.
                        CharInfo before = lines[i].Chars.First();
                        Rect selection = Rect.Empty;

                        foreach (CharInfo current in lines[i].Chars)
                        {
                            // Selected characters on the same visual row extend one rectangle.
                            // Reaching a new row draws the finished rectangle and starts another.
                            if (SelectionStart >= 0 && SelectionLength >= 0 && SelectionStart <= current.Index + infoOffsetCharIndex && current.Index + infoOffsetCharIndex < SelectionStart + SelectionLength)
                            {
                                if (selection == Rect.Empty)
                                {
                                    selection = new Rect(lines[i].Chars[cursor].X, lines[i].Chars[cursor].Y + infoOffsetY, lines[i].Chars[cursor].Width, lines[i].Chars[cursor].Height);
                                }
                                else
                                {
                                    if (selection.Top == (current.Y + infoOffsetY))
                                    {
                                        selection.Width += current.Width;
                                    }
                                    else
                                    {
                                        drawingContext.DrawRectangle(selectionBrush, null, selection);
                                        selection = new Rect(lines[i].Chars[cursor].X, lines[i].Chars[cursor].Y + infoOffsetY, lines[i].Chars[cursor].Width, lines[i].Chars[cursor].Height);
                                    }
                                }

                            }

                            // A change in either brush or in row closes the run [startCursor,
                            // cursor) and draws it with the previous character's brushes. For
                            // example, plain "ab" followed by green "cd" draws "ab" when cursor
                            // reaches 2.
                            if ((before.Background != current.Background || before.Foreground != current.Foreground) || before.Y + infoOffsetY != current.Y + infoOffsetY)
                            {
                                double x = lines[i].Chars[startCursor].X;
                                double y = lines[i].Chars[startCursor].Y + infoOffsetY;
                                double w = lines[i].Chars[cursor - 1].X + lines[i].Chars[cursor - 1].Width - lines[i].Chars[startCursor].X;
                                double h = lines[i].Chars[startCursor].Height;

                                // The background rectangle is drawn before the text so the glyphs
                                // appear on top of it.
                                if (before.Background != null && before.Background != Brushes.Transparent)
                                    drawingContext.DrawRectangle(before.Background, null, new Rect(x, y, w, h));
                                // getFormattedText turns tabs into single spaces, and a missing
                                // foreground is drawn in black.
                                drawingContext.DrawText(getFormattedText(lines[i].LineStr.Substring(startCursor, cursor - startCursor), before.Foreground == null ? Brushes.Black : before.Foreground), new Point(x, y));

                                startCursor = cursor;
                            }

                            cursor++;
                            before = current;
                        }

                        // Draws the selection rectangle still open for the last row of this line.
                        if (selection != Rect.Empty)
                            drawingContext.DrawRectangle(selectionBrush, null, selection);

                        {
                            // The final run spans through the last character for its width and
                            // background, but its substring drops one character, the trailing
                            // '\n', so no newline is drawn.
                            double x = lines[i].Chars[startCursor].X;
                            double y = lines[i].Chars[startCursor].Y + infoOffsetY;
                            double w = lines[i].Chars[cursor - 1].X + lines[i].Chars[cursor - 1].Width - lines[i].Chars[startCursor].X;
                            double h = lines[i].Chars[startCursor].Height;

                            if (before.Background != null && before.Background != Brushes.Transparent)
                                drawingContext.DrawRectangle(before.Background, null, new Rect(x, y, w, h));
                            drawingContext.DrawText(getFormattedText(lines[i].LineStr.Substring(startCursor, cursor - startCursor - 1), before.Foreground == null ? Brushes.Black : before.Foreground), new Point(x, y));
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Text is drawn with the control's own FontFamily and FontSize; positions come from
        /// CharUtil's table, which UpdateLineInfo builds for that same font.
        /// </summary>
        private FormattedText getFormattedText(string str, Brush brush)
        {
            return new FormattedText(
                str.Replace('\t', ' '),
                System.Globalization.CultureInfo.CurrentCulture,
                System.Windows.FlowDirection.LeftToRight,
                new Typeface(this.FontFamily.Source),
                this.FontSize,
                brush
                , null
                , TextFormattingMode.Display
                );
        }

        /// <summary>
        /// Ctrl plus the wheel zooms: Delta/100 is integer division, so a delta of 120 adds 1 point
        /// and a delta of 50 adds nothing, with the size clamped to between 7 and 200. The current
        /// size is returned whether or not it changed, and any exception leaves the size as it was.
        /// </summary>
        internal double MouseWheelProc(MouseWheelEventArgs e)
        {
            try
            {
                if ((System.Windows.Forms.Control.ModifierKeys & System.Windows.Forms.Keys.Control) == System.Windows.Forms.Keys.Control)
                {
                    double now = this.FontSize;
                    double value = Math.Max(7, now + e.Delta / 100);
                    value = Math.Min(200, value);
                    this.FontSize = value;
                    UpdateLineInfo();
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
            return this.FontSize;
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            MouseWheelProc(e);
            base.OnPreviewMouseWheel(e);
        }

        /// <summary>
        /// A press starts a new empty selection at the nearest character boundary. Capturing the
        /// mouse keeps move and up events arriving while the pointer is outside the control.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            this.mouseDownCharIdx = GetCharIndexFromPoint(e.GetPosition(this));
            SelectionStart = this.mouseDownCharIdx;
            SelectionLength = 0;
            this.InvalidateVisual();
            Debug.WriteLine("OnPreviewMouseDown CaptureMouse " + e.GetPosition(this));
            this.CaptureMouse();
        }

        /// <summary>
        /// Only the release index is recorded here; OnPreviewMouseMove builds the selection during
        /// the drag.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            this.mouseUpCharIdx = GetCharIndexFromPoint(e.GetPosition(this));

            this.ReleaseMouseCapture();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            // An exact hit-test returns -1 when the pointer is over no character; no line's range
            // contains -1, so both tag lookups then return null.
            var idx = GetCharIndexFromPoint(e.GetPosition(this), true);
            var ctag = GetCharTagByCharIndex(idx);
            var ltag = GetLineTagByCharIndex(idx);

            //http、https、ファイル、フォルダにポインタがあるときは、ハンドポインタにする
            bool isHand = (ctag != null && ctag is UriInfo && (ctag as UriInfo).IsEnable) || !String.IsNullOrEmpty(ltag as string);
            this.Cursor = isHand ? Cursors.Hand : Cursors.IBeam;

            // The selection runs from the press anchor to the pointer in either direction: a press
            // at 10 and a move to 4 gives start 4 and length 6.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                var currentIndex = GetCharIndexFromPoint(e.GetPosition(this));
                SelectionStart = Math.Min(currentIndex, this.mouseDownCharIdx);
                SelectionLength = Math.Abs(currentIndex - this.mouseDownCharIdx);
                this.InvalidateVisual();
            }
        }

        bool isSuspend = false;
        /// <summary>
        /// Scroll offsets and viewport size come from SetScrollInfo; maxWidth is the largest line
        /// Width from the last UpdateLineInfo.
        /// </summary>
        double offsetY = 0;
        double offsetX = 0;

        double viewportHeight = 0;
        double viewportWidth = 0;
        double maxWidth = 0;

        List<LineInfo> lines = new List<LineInfo>();
        /// <summary>
        /// A translucent blue (alpha 50) laid over selected characters.
        /// </summary>
        Brush selectionBrush = new SolidColorBrush(Color.FromArgb(50, 0, 0, 255));

        public void SetScrollInfo(double x, double y, double width, double height)
        {
            this.offsetY = y;
            this.offsetX = x;

            this.viewportWidth = width;
            this.viewportHeight = height;

            UpdateAreaSize();

            InvalidateVisual();
        }

        private void UpdateAreaSize()
        {
            // Height reaches the bottom of the last line, shifted, plus the bottom margin. Width
            // tracks the viewport when wrapping, otherwise the larger of the viewport and the
            // widest line.
            Height = lines.Count == 0 ? 0 : lines.Last().Y + infoOffsetY + lines.Last().Height + BOTTOM_MARGIN;
            Width = TextWrapping ? this.viewportWidth : Math.Max(this.viewportWidth, this.maxWidth);
        }

        bool textWrapping = true;
        string highlightPattern = string.Empty;
        int mouseDownCharIdx = 0;
        int mouseUpCharIdx = 0;

        /// <summary>
        /// -1 in both fields means no selection.
        /// </summary>
        int selectionStart = -1;
        int selectionLength = -1;

        double infoOffsetY = 0;
        int infoOffsetCharIndex = 0;

        public void AddLine(string str, object tag = null)
        {
            // Selection indices move left by the removed length: a start of 5 and length 10, after
            // an 8-character removal, becomes start 0 and length 7.
            while (lines.Count + 1 > MAX_LINE)
            {
                int count = lines.First().LineStr.Length;
                LineInfo removedLine = lines[0];
                lines.RemoveAt(0);

                //削除した文字列分選択位置を移動する
                if (selectionStart >= 0) selectionStart -= count;
                if (selectionStart < 0)
                {
                    selectionLength = Math.Max(0, selectionLength + selectionStart);
                    selectionStart = 0;
                }

                // The removed line's height and character count go into the shared offsets instead
                // of triggering a relayout of every line.
                UpdateLineInfoDrawOffsetY(removedLine.Height, removedLine.Chars.Count());
            }

            // Both values continue from the last line's unshifted stored coordinates, so the new
            // line stays in the same coordinate space as the other lines.
            var top = (lines.Count == 0 ? 0 : lines.Last().Y + lines.Last().Height) + LINE_MARGIN;
            var firstCharIndex = lines.Count == 0 ? 0 : lines.Last().FirstCharIndex + lines.Last().Chars.Count();

            lines.Add(createLineInfo(str, top, LEFT_MARGIN, firstCharIndex, tag, this.FontFamily, this.FontSize));
            UpdateAreaSize();
            InvalidateVisual();
        }

        /// <summary>
        /// Builds a LineInfo from scratch; the width table must already hold the current font,
        /// since only CharUtil's static fields are read here.
        /// </summary>
        private LineInfo createLineInfo(string str, double top, double left, int charIndex, object tag, System.Windows.Media.FontFamily fontFamily, double fontSize)
        {
            //行末の改行が無いときは付加する
            if (str.Length == 0 || str[str.Length - 1] != '\n')
                str = str + "\n";

            // After the newline is appended, Chars gets one slot per character of str, so
            // Chars.Length always equals LineStr.Length.
            LineInfo li = new LineInfo();
            li.LineStr = str;
            li.Y = top;
            li.FirstCharIndex = charIndex;
            li.Chars = new CharInfo[str.Length];
            li.Tag = tag;
            // An MTailTextOption tag colors the whole line with its brush, any other non-null tag
            // colors it tomato, and a null tag leaves the foreground null, which is drawn black.
            bool isMTailColor = li.Tag is MTailTextOption;

            //描画位置(左上)
            double y = top;

            double x = left;
            li.Width = x;
            int lineCharCounter = 0;

            double charHeight = CharUtil.CharHeight;
            double lineHeight = CharUtil.CharHeight + LINE_MARGIN;

            foreach (char c in str)
            {
                double w = CharUtil.CharWidthTable[c];

                // When a character would pass the viewport's right edge it starts a new row at the
                // left margin and the line grows by one row. With margin 2 and 10-wide characters
                // in a 100-wide viewport, 9 characters fit, since the tenth would end at 102.
                // While viewportWidth is still 0, every character lands on its own row.
                if (textWrapping && x + w > viewportWidth)
                {
                    x = left;//改行

                    y += charHeight + LINE_MARGIN;
                    lineHeight += charHeight + LINE_MARGIN;
                }

                li.Chars[lineCharCounter].Char = c;
                li.Chars[lineCharCounter].Index = charIndex;
                li.Chars[lineCharCounter].X = x;
                li.Chars[lineCharCounter].Y = y;
                li.Chars[lineCharCounter].Width = w;
                li.Chars[lineCharCounter].Height = charHeight; //改行しない場合は、常にcharHeightと同じ値になるが、一応。

                if (isMTailColor)
                    li.Chars[lineCharCounter].Foreground = (li.Tag as MTailTextOption).Foreground;
                else if (li.Tag != null)
                    li.Chars[lineCharCounter].Foreground = BrushesTomato;

                x += li.Chars[lineCharCounter].Width;

                charIndex++;
                // After the loop Width is the right edge of the last row, not of the widest row.
                li.Width = x;
                lineCharCounter++;
            }
            li.Height = lineHeight;

            return li;
        }

        //行情報の更新の抑止
        public void SuspendUpdate()
        {
            isSuspend = true;
        }

        //行情報の更新を再開
        public void ResumeUpdate()
        {
            isSuspend = false;
            UpdateLineInfo();
        }

        /// <summary>
        /// Re-lays out every line from top 0 and character index 0, so both offsets go back to
        /// zero. The GetCharHeight call rebuilds the width table first whenever the font changed.
        /// </summary>
        public void UpdateLineInfo()
        {
            if (isSuspend)
                return;

            infoOffsetCharIndex = 0;
            infoOffsetY = 0;

            double top = 0;
            double left = LEFT_MARGIN;

            int firstCharIndex = 0;

            this.maxWidth = 0;
            System.Windows.Media.FontFamily fontFamily = this.FontFamily;
            double fontSize = this.FontSize;
            CharUtil.GetCharHeight(fontFamily, fontSize);

            foreach (LineInfo info in lines)
            {
                LineInfo li = createLineInfo(info.LineStr, top, left, firstCharIndex, info.Tag, fontFamily, fontSize);
                // The new Chars array has none of the old colors, so OnRender has to color the
                // line again.
                info.ColorChecked = false;
                info.Y = li.Y;
                info.FirstCharIndex = li.FirstCharIndex;
                info.Height = li.Height;
                info.Width = li.Width;
                info.Chars = li.Chars;

                top = info.Y + info.Height;
                firstCharIndex += info.Chars.Count();
                this.maxWidth = Math.Max(this.maxWidth, info.Width);
            }

            UpdateAreaSize();
            InvalidateVisual();
        }

        /// <summary>
        /// Adds the removed line's size to both offsets, and re-lays out everything only when
        /// either offset ends up above zero.
        /// </summary>
        private void UpdateLineInfoDrawOffsetY(double removeLineHeight, int removeCharCount)
        {
            infoOffsetY = infoOffsetY - removeLineHeight;
            infoOffsetCharIndex = infoOffsetCharIndex - removeCharCount;

            if (infoOffsetY > 0 || infoOffsetCharIndex > 0)
            {
                UpdateLineInfo();
            }
        }

        /// <summary>
        /// Walks the lines top to bottom and returns the shifted index of the character box
        /// containing the point. If the point lies in the right half of a character other than the
        /// last, the next index is returned, so a point at x 15 over a character at x 10 with width
        /// 8 gives that index plus one. With exact set, any miss returns -1. Otherwise a point
        /// above the first line gives 0, a point beside a row gives the line's last character, and
        /// a point below every line gives the total count.
        /// </summary>
        public int GetCharIndexFromPoint(Point pt, bool exact = false)
        {
            int result = 0;

            for (int i = 0; i < lines.Count; i++)
            {
                LineInfo line = lines[i];
                if (line.Y + infoOffsetY <= pt.Y && pt.Y < line.Y + infoOffsetY + line.Height)
                {
                    for (int j = 0; j < line.Chars.Count(); j++)
                    {
                        CharInfo ci = line.Chars[j];
                        result = ci.Index + infoOffsetCharIndex;
                        if (new Rect(ci.X, ci.Y + infoOffsetY, ci.Width, ci.Height).Contains(pt))
                        {
                            if (!exact && ci.X + (ci.Width / 2) < pt.X && j < line.Chars.Count() - 1)
                                result++;
                            return result;
                        }
                    }
                    return exact ? -1 : result;
                }
                else if (line.Y + infoOffsetY + line.Height < pt.Y)
                {
                    result += line.Chars.Count();
                }
                else break;
            }
            return exact ? -1 : result;
        }

        /// <summary>
        /// This lookup and those after it scan the lines for one whose shifted range
        /// [FirstCharIndex, FirstCharIndex + count) contains the index, and fall back to null,
        /// Rect.Empty, an empty string or 0.
        /// </summary>
        internal object GetLineTagByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    return li.Tag;
                }
            }
            return null;
        }

        internal object GetCharTagByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    // The offset into Chars is the index minus the line's shifted first index.
                    return li.Chars[index - (li.FirstCharIndex + infoOffsetCharIndex)].Tag;
                }
            }
            return null;
        }

        internal Rect GetCharRectByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    var ci = li.Chars[index - (li.FirstCharIndex + infoOffsetCharIndex)];
                    return new Rect(ci.X, ci.Y + infoOffsetY, ci.Width, ci.Height);
                }
            }
            return Rect.Empty;
        }

        internal string GetLineByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    return li.LineStr;
                }
            }
            return string.Empty;
        }

        internal int GetLineFirstCharIndexByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    return li.FirstCharIndex + infoOffsetCharIndex;
                }
            }
            return 0;
        }

        internal int GetLineLengthByCharIndex(int index)
        {
            foreach (LineInfo li in lines)
            {
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    return li.LineStr.Length;
                }
            }
            return 0;
        }

        /// <summary>
        /// lineIndex counts only retained lines, so it changes as old lines are removed from the
        /// front.
        /// </summary>
        internal int GetLineFirstCharIndexByLineIndex(int lineIndex)
        {
            if (0 <= lineIndex && lineIndex < lines.Count)
                return lines[lineIndex].FirstCharIndex + infoOffsetCharIndex;
            else
                return 0;
        }

        internal int GetLineNoByCharIndex(int index)
        {
            for (int i = 0; i < lines.Count; i++)
            {
                LineInfo li = lines[i];
                if (li.FirstCharIndex + infoOffsetCharIndex <= index && index < li.FirstCharIndex + infoOffsetCharIndex + li.Chars.Count())
                {
                    return i;
                }
            }
            // A miss returns 0, which cannot be told apart from the first line.
            return 0;
        }

        public void SelectAll()
        {
            SelectionStart = 0;
            // The length includes every line's trailing '\n'.
            SelectionLength = Text.Length;
        }
        /// <summary>
        /// Copies the selected part of Text to the clipboard. Any exception, such as a selection
        /// past the end of the text or a clipboard failure, is swallowed, so the copy does nothing.
        /// </summary>
        internal void Copy()
        {
            try
            {
                if (selectionStart >= 0 && SelectionLength >= 0)
                {
                    string copyString = this.Text.Substring(selectionStart, SelectionLength);
                    System.Windows.Clipboard.SetText(copyString);
                }
            }
            catch (Exception)
            {
            }
        }

        internal void Clear()
        {
            lines.Clear();
            // With no lines left, both offsets go back to zero so new lines start from the top.
            infoOffsetCharIndex = 0;
            infoOffsetY = 0;
            UpdateAreaSize();
            InvalidateVisual();
        }

        internal int GetLineCount()
        {
            return lines.Count;
        }

        internal double GetCharHeight()
        {
            // Also builds CharUtil's table for this control's font if it is not already built.
            return CharUtil.GetCharHeight(this.FontFamily, this.FontSize) + LINE_MARGIN;
        }
    }

    /// <summary>
    /// Y and FirstCharIndex are unshifted; readers add the control's offsets. Height covers every
    /// wrapped row, and ColorChecked marks that OnRender already colored Chars.
    /// </summary>
    public class LineInfo
    {
        public double Y;
        public double Height;
        public double Width;
        public string LineStr;
        public int FirstCharIndex;
        public CharInfo[] Chars;
        public object Tag;
        public bool ColorChecked;
    }
}
