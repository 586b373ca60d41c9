/*
 * Lays text out on a fixed grid with two character widths: a "国" glyph is measured once for the
 * current font family and size, and each of the 65536 UTF-16 code units gets either that full
 * width or half of it. The half or full choice depends on whether the character round-trips
 * through code page 932 as a single byte. GetCharHeight and the three-argument GetCharWidth
 * rebuild the shared static table only when the font differs from the cached one.
 * GetCharWidth(char) and the public fields read whatever table was built last, so a font-taking
 * call must come first.
 */
using System;
using System.Text;
using System.Windows.Media;

namespace MTail3.Controls
{
    public static class CharUtil
    {
        /// <summary>半角チェック関数</summary>
        public static bool IsHalfChar(char c)
        {
            // A character counts as half-width only when it encodes to exactly one byte and
            // decodes back to the same string, so 'A' returns true and a character replaced during
            // encoding returns false. Any exception from the encoding also returns false.
            try
            {
                //エンコードするために文字列に変換
                string s = c.ToString();

                //SJISに変換
                byte[] bs = Encoding.GetEncoding(932).GetBytes(s);

                //SJISから文字列に戻す
                string enc_c = Encoding.GetEncoding(932).GetString(bs);

                //Stringの長さが1で、変換前と変換後が一致すれば半角
                if (enc_c.Equals(s) && bs.Length == 1)
                {
                    return true;
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static void updateTable()
        {
            // Only this one full-width glyph is measured: its width is the full-width unit, half
            // of it is the half-width unit, and its height becomes the line height.
            FormattedText uText = new FormattedText("国",
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(FontFamily.Source),
                            FontSize,
                            Brushes.Black
                            , null
                            , TextFormattingMode.Display
                            );
            CharHeight = uText.Height;

            //半角文字は倍幅で計算している。
            for (int i = 0; i < CharWidthTable.Length; i++)
            {
                // IsHalfChar runs for every code unit, so a rebuild costs 65536 encode and decode
                // round-trips, which is why the getters only rebuild when the font changes.
                CharWidthTable[i] = IsHalfChar((char)i) ? uText.Width / 2 : uText.Width;
            }
        }

        public static double CharHeight = 0;
        public static double[] CharWidthTable = new double[0x10000];
        private static FontFamily FontFamily = null;
        private static double FontSize = -1;

        public static double GetCharHeight(FontFamily fontFamily, double fontSize)
        {
            // The cache key is the family and size pair; changing either one rebuilds both
            // CharHeight and the whole width table before the value is returned.
            if (FontFamily != fontFamily || FontSize != fontSize)
            {
                FontFamily = fontFamily;
                FontSize = fontSize;
                updateTable();
            }

            return CharHeight;
        }
        public static double GetCharWidth(char c, FontFamily fontFamily, double fontSize)
        {
            if (FontFamily != fontFamily || FontSize != fontSize)
            {
                FontFamily = fontFamily;
                FontSize = fontSize;
                updateTable();
            }

            return CharWidthTable[c];
        }
        public static double GetCharWidth(char c)
        {
            // Performs no font check and returns 0 for every character until one of the
            // font-taking getters has built the table.
            return CharWidthTable[c];
        }
    }
}
