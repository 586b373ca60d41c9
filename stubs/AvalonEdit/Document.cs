// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: the document,
// which reads and writes the text of the TextBox inside TextEditor. Offsets are string indexes;
// "\r\n", "\n" and "\r" each end a line.
using System;
using System.Windows.Controls;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>The text of a TextEditor.</summary>
    public sealed class TextDocument
    {
        private readonly TextBox box;
        private string text;   // copy of box.Text, dropped on every change

        internal TextDocument(TextBox box)
        {
            this.box = box;
            UndoStack = new UndoStack(box);
        }

        /// <summary>Setting replaces the whole text (the editor raises TextChanged if it differs).</summary>
        public string Text
        {
            get => text ?? (text = box.Text ?? string.Empty);
            set
            {
                box.Text = value ?? string.Empty;
                text = null;
            }
        }

        public int TextLength => Text.Length;
        public UndoStack UndoStack { get; }

        public string GetText(int offset, int length) => Text.Substring(offset, length);

        public DocumentLine GetLineByOffset(int offset)
        {
            string t = Text;
            if (offset < 0 || offset > t.Length)
                throw new ArgumentOutOfRangeException("offset", offset, "0 <= offset <= " + t.Length);
            return FindLine(t, offset, -1);
        }

        internal DocumentLine GetLineByNumber(int number)
        {
            DocumentLine line = number >= 1 ? FindLine(Text, -1, number) : null;
            if (line == null || line.LineNumber != number)
                throw new ArgumentOutOfRangeException("number", number, "no such line");
            return line;
        }

        internal void Invalidate() => text = null;

        /// <summary>Walks the lines until the one holding targetOffset, or numbered targetNumber, or the last.</summary>
        private static DocumentLine FindLine(string t, int targetOffset, int targetNumber)
        {
            for (int start = 0, number = 1; ; number++)
            {
                int end = start;
                while (end < t.Length && t[end] != '\r' && t[end] != '\n')
                    end++;
                int next = end >= t.Length ? end + 1 : end + (t[end] == '\r' && end + 1 < t.Length && t[end + 1] == '\n' ? 2 : 1);
                if (end >= t.Length || number == targetNumber || (targetNumber < 0 && targetOffset < next))
                    return new DocumentLine(number, start);
                start = next;
            }
        }
    }

    /// <summary>One line of a TextDocument.</summary>
    public sealed class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset)
        {
            LineNumber = lineNumber;
            Offset = offset;
        }

        /// <summary>1-based number of the line.</summary>
        public int LineNumber { get; }

        internal int Offset { get; }
    }

    /// <summary>The undo history, kept by the TextBox.</summary>
    public sealed class UndoStack
    {
        private readonly TextBox box;
        private int sizeLimit = int.MaxValue;

        internal UndoStack(TextBox box)
        {
            this.box = box;
        }

        /// <summary>How many steps can be undone (int.MaxValue: no limit). Setting 0 empties the history.</summary>
        public int SizeLimit
        {
            get => sizeLimit;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value", value, "SizeLimit must not be negative");
                sizeLimit = value;
                if (value == 0)
                {
                    // Turning undo off, and a zero limit, both drop the TextBox's undo history.
                    box.IsUndoEnabled = false;
                    box.UndoLimit = 0;
                }
                else
                {
                    box.UndoLimit = value == int.MaxValue ? -1 : value;
                    box.IsUndoEnabled = true;
                }
            }
        }
    }
}
