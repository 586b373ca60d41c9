/*
 * Keeps three text boxes showing one 32-bit integer in decimal, hexadecimal and binary. Editing
 * any box clears the other two and refills them if its text parses. The shared bProcessing flag
 * stays set while a handler writes the other boxes, so the TextChanged events those writes raise
 * return at once instead of converting back.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MTail3.Controls
{
    /// <summary>
    /// MultiConvertBox.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiConvertBox : UserControl
    {
        public MultiConvertBox()
        {
            InitializeComponent();
        }
        private bool bProcessing = false;
        private void dec_textChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bProcessing) return;
            this.bProcessing = true;
            this.tbHex.Text = this.tbBin.Text = string.Empty;
            var dec = 0;
            try
            {
                if (int.TryParse(this.tbDec.Text.Trim(), out dec))
                {
                    // For 255 this gives "FF" and "11111111". Negative values show their
                    // two's-complement bits, so -1 gives "FFFFFFFF" and thirty-two ones.
                    this.tbHex.Text = string.Format("{0:X}", dec);
                    this.tbBin.Text = Convert.ToString(dec, 2);
                }
            }
            catch (Exception) 
            {
            }
            finally
            {
                // Clearing the flag in finally keeps the other handlers working after a failed or
                // partial update.
                this.bProcessing = false;
            }
        }

        private void hex_textChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bProcessing) return;
            this.bProcessing = true;
            this.tbDec.Text = this.tbBin.Text = string.Empty;
            var dec = 0;
            try
            {
                // Text that does not parse as base 16 throws, and the empty catch leaves the other
                // two boxes cleared.
                dec = Convert.ToInt32(this.tbHex.Text.Trim(), 16);
                this.tbDec.Text = string.Format("{0}", dec);
                this.tbBin.Text = Convert.ToString(dec, 2);
            }
            catch (Exception) 
            {
            }
            finally
            {
                this.bProcessing = false;
            }
        }

        private void bin_textChanged(object sender, TextChangedEventArgs e)
        {
            if (this.bProcessing) return;
            this.bProcessing = true;
            this.tbDec.Text = this.tbHex.Text = string.Empty;
            var dec = 0;
            try
            {
                // Spaces are removed so that grouped input such as "1111 0000" reads as 240.
                var binText = this.tbBin.Text.Replace(" ", string.Empty);
                dec = Convert.ToInt32(binText, 2);
                this.tbDec.Text = string.Format("{0}", dec);
                this.tbHex.Text = string.Format("{0:X}", dec);
            }
            catch (Exception) 
            {
            }
            finally
            {
                this.bProcessing = false;
            }
        }
    }
}
