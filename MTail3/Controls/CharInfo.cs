/*
 * Holds one character's layout box, its index, the brushes it is drawn with, and an arbitrary tag.
 */
using System.Windows.Media;

namespace MTail3.Controls
{
    /// <summary>
    /// 文字情報を保持します
    /// </summary>
    public struct CharInfo
    {
        public double X;
        public double Y;
        public double Width;
        public double Height;
        public char Char;
        public int Index;
        public Brush Background;
        public Brush Foreground;
        public object Tag;
    }
}
