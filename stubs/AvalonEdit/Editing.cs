// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: the text area
// and its caret. The editing itself is done by the TextBox inside TextEditor.
using System;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The editing area of a TextEditor: its caret and the view that draws the text.</summary>
    public sealed class TextArea
    {
        internal TextArea(Caret caret, TextView textView)
        {
            Caret = caret;
            TextView = textView;
        }

        public Caret Caret { get; }
        public TextView TextView { get; }
    }

    /// <summary>The caret of a TextArea.</summary>
    public sealed class Caret
    {
        internal Caret()
        {
        }

        /// <summary>Raised when the caret or the selection moves, and whenever the selection is set.</summary>
        public event EventHandler PositionChanged;

        internal void OnPositionChanged() => PositionChanged?.Invoke(this, EventArgs.Empty);
    }
}
