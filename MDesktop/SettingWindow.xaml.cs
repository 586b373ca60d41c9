using System.Text;
using System.Windows;
using System.Windows.Input;

namespace MDesktop
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        public bool Result { get; set; }
        public string ShortcutKey { get; set; }
        public bool AllScreen { get; set; }

        public SettingWindow()
        {
            InitializeComponent();
            this.Loaded += SettingWindow_Loaded;
        }

        private void SettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            tbKey.Text = ShortcutKey;
            // Register stays disabled until the key or the checkbox differs from the loaded
            // values.
            bnRegist.IsEnabled = false;
            chkAllScreen.IsChecked = AllScreen;
        }

        private void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            Left += e.HorizontalChange;
            Top += e.VerticalChange;
        }

        private void bnRegist_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            ShortcutKey = tbKey.Text;
            AllScreen = chkAllScreen.IsChecked ?? false;
            Close();
        }

        private void bnCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }

        private void tbKey_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Handling every key stops the text box from typing characters, so only the composed
            // shortcut text shows.
            e.Handled = true;
            bnRegist.IsEnabled = false;
            // With Alt held WPF reports Key.System and the real key is in SystemKey.
            var key = (e.Key != Key.System) ? e.Key : e.SystemKey;
            var sb = new StringBuilder();

            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                sb.Append("Ctrl+");
            }

            if ((Keyboard.Modifiers & ModifierKeys.Shift) != 0)
            {
                sb.Append("Shift+");
            }

            if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
            {
                sb.Append("Alt+");
            }

            // A modifier alone shows only its prefix, such as "Ctrl+", until a non-modifier key
            // completes the combination.
            if (key == Key.LeftShift ||
                key == Key.RightShift ||
                key == Key.LeftCtrl ||
                key == Key.RightCtrl ||
                key == Key.LeftAlt ||
                key == Key.RightAlt ||
                key == Key.LWin ||
                key == Key.RWin)
            {
                tbKey.Text = sb.ToString();
            }
            else
            {
                sb.Append(key.ToString());
                UpdateControlStatus();
                tbKey.Text = sb.ToString();
            }
        }

        private void UpdateControlStatus()
        {
            // Text ending in "+" is an unfinished combination and is cleared, so an empty key is
            // saved and the shortcut is removed.
            if (tbKey.Text.EndsWith("+"))
            {
                tbKey.Text = string.Empty;
            }
            bnRegist.IsEnabled = ShortcutKey != tbKey.Text || AllScreen != (chkAllScreen.IsChecked ?? false);
        }

        private void tbKey_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            UpdateControlStatus();
        }

        private void chkAllScreen_Click(object sender, RoutedEventArgs e)
        {
            UpdateControlStatus();
        }

        private void tbKey_LostFocus(object sender, RoutedEventArgs e)
        {
            UpdateControlStatus();
        }
    }
}
