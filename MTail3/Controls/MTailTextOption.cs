/*
 * Holds the foreground brush that the drawing control uses for every character of a line tagged
 * with this option.
 */
using System.Windows;
using System.Windows.Media;


namespace MTail3.Controls
{
    public class MTailTextOption
    {
        private Brush foreground = Brushes.Black;
        public Brush Foreground
        {
            get
            {
                return foreground;
            }
            set
            {
                foreground = value;
            }
        }

        public MTailTextOption(string red, string green, string blue)
        {
            int r = 0, g = 0, b = 0;
            // A component that fails to parse stays 0, so ("255", "x", "0") gives pure red.
            int.TryParse(red, out r);
            int.TryParse(green, out g);
            int.TryParse(blue, out b);

            this.foreground = new SolidColorBrush(Color.FromRgb((byte)r, (byte)g, (byte)b));
        }
    }
}
