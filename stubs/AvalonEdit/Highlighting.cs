// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: highlighting
// definitions (named colours, rules and spans) and the engine that finds the coloured ranges.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>A syntax highlighting definition: one rule set.</summary>
    public interface IHighlightingDefinition
    {
        HighlightingRuleSet MainRuleSet { get; }
    }

    /// <summary>How highlighted text is drawn; a null part keeps the editor's own.</summary>
    public sealed class HighlightingColor
    {
        public HighlightingColor(string name, Color? foreground, Color? background, FontWeight? fontWeight, FontStyle? fontStyle)
        {
            Name = name;
            Background = background;
            FontWeight = fontWeight;
            FontStyle = fontStyle;
            ForegroundBrush = MakeBrush(foreground);
            BackgroundBrush = MakeBrush(background);
        }

        public string Name { get; }
        public Color? Background { get; }
        public FontWeight? FontWeight { get; }
        public FontStyle? FontStyle { get; }
        internal Brush ForegroundBrush { get; }
        internal Brush BackgroundBrush { get; }

        private static Brush MakeBrush(Color? color)
        {
            if (!color.HasValue)
                return null;
            var brush = new SolidColorBrush(color.Value);
            brush.Freeze();
            return brush;
        }
    }

    /// <summary>Colours each match of Regex within a line.</summary>
    public sealed class HighlightingRule
    {
        public HighlightingRule(Regex regex, HighlightingColor color)
        {
            Regex = regex;
            Color = color;
        }

        public Regex Regex { get; }
        public HighlightingColor Color { get; }
    }

    /// <summary>Colours from a match of StartExpression to the next match of EndExpression, looked for
    /// on later lines too when Multiline is set, else only up to the line end. No EndExpression: to the line end.</summary>
    public sealed class HighlightingSpan
    {
        public HighlightingSpan(Regex startExpression, Regex endExpression, HighlightingColor spanColor, bool multiline)
        {
            StartExpression = startExpression;
            EndExpression = endExpression;
            SpanColor = spanColor;
            Multiline = multiline;
        }

        public Regex StartExpression { get; }
        public Regex EndExpression { get; }
        public HighlightingColor SpanColor { get; }
        public bool Multiline { get; }
    }

    /// <summary>The rules and spans of a definition, in file order.</summary>
    public sealed class HighlightingRuleSet
    {
        public HighlightingRuleSet(IList<HighlightingRule> rules, IList<HighlightingSpan> spans)
        {
            Rules = rules;
            Spans = spans;
        }

        public IList<HighlightingRule> Rules { get; }
        public IList<HighlightingSpan> Spans { get; }
    }

    /// <summary>The shared manager passed to the .xshd loader.</summary>
    public sealed class HighlightingManager
    {
        private HighlightingManager()
        {
        }

        public static HighlightingManager Instance { get; } = new HighlightingManager();
    }

    /// <summary>Thrown when a highlighting definition cannot be read.</summary>
    public class HighlightingDefinitionInvalidException : Exception
    {
        public HighlightingDefinitionInvalidException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    /// <summary>A coloured stretch of the document: [Start, End).</summary>
    internal struct HighlightedRange
    {
        public int Start, End;
        public HighlightingColor Color;
    }

    /// <summary>Runs a definition over a whole text, line by line, carrying open multiline spans on.</summary>
    internal static class HighlightingEngine
    {
        /// <summary>The coloured ranges, sorted, not overlapping, none empty.</summary>
        public static List<HighlightedRange> Run(IHighlightingDefinition definition, string text)
        {
            var result = new List<HighlightedRange>();
            HighlightingRuleSet ruleSet = definition?.MainRuleSet;
            if (ruleSet == null)
                return result;
            HighlightingSpan open = null;   // a span begun and not ended yet
            int openStart = 0;
            for (int lineStart = 0; ; )
            {
                int lineEnd = lineStart;
                while (lineEnd < text.Length && text[lineEnd] != '\r' && text[lineEnd] != '\n')
                    lineEnd++;
                string line = text.Substring(lineStart, lineEnd - lineStart);
                for (int pos = 0; pos <= line.Length; )
                {
                    if (open != null)
                    {
                        Match end = open.EndExpression?.Match(line, pos) ?? Match.Empty;
                        if (end.Success)
                        {
                            int stop = lineStart + end.Index + end.Length;
                            Add(result, openStart, stop, open.SpanColor);
                            pos = end.Index + end.Length + (stop == openStart ? 1 : 0);   // an empty span must not repeat
                            open = null;
                            continue;
                        }
                        if (!open.Multiline)
                        {
                            Add(result, openStart, lineEnd, open.SpanColor);
                            open = null;
                        }
                        break;
                    }
                    // The earliest match wins; on a tie spans before rules, each in file order.
                    Match best = null;
                    object bestItem = null;
                    foreach (object item in ruleSet.Spans.Cast<object>().Concat(ruleSet.Rules))
                    {
                        var span = item as HighlightingSpan;
                        Match m = (span != null ? span.StartExpression : ((HighlightingRule)item).Regex).Match(line, pos);
                        if (m.Success && (best == null || m.Index < best.Index))
                        {
                            best = m;
                            bestItem = item;
                        }
                    }
                    if (best == null)
                        break;
                    if (bestItem is HighlightingSpan)
                    {
                        open = (HighlightingSpan)bestItem;
                        openStart = lineStart + best.Index;
                        pos = best.Index + best.Length;
                    }
                    else
                    {
                        Add(result, lineStart + best.Index, lineStart + best.Index + best.Length, ((HighlightingRule)bestItem).Color);
                        pos = best.Index + Math.Max(1, best.Length);
                    }
                }
                if (lineEnd >= text.Length)
                    break;
                lineStart = lineEnd + (text[lineEnd] == '\r' && lineEnd + 1 < text.Length && text[lineEnd + 1] == '\n' ? 2 : 1);
            }
            if (open != null)
                Add(result, openStart, text.Length, open.SpanColor);
            return result;
        }

        private static void Add(List<HighlightedRange> result, int start, int end, HighlightingColor color)
        {
            if (end > start && color != null)
                result.Add(new HighlightedRange { Start = start, End = end, Color = color });
        }
    }
}
