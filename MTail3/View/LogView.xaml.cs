/*
 * Once the control has loaded, a LogViewModel found in DataContext is given the named log control
 * and then started, with the control assigned before Start is called. Exceptions are logged and
 * rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MTail3;
using MTail3.Commons;
using MTail3.ViewModel;

namespace MTail3.View
{
    /// <summary>
    /// Logview.xaml の相互作用ロジック
    /// </summary>
    public partial class LogView : UserControl
    {
        public LogView()
        {
            InitializeComponent();
            Loaded += LogView_Loaded;
        }

        private void LogView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A DataContext of any other type, or null, leaves the view idle without error.
                if (DataContext is LogViewModel)
                {
                    (DataContext as LogViewModel).LogView = logView;
                    (DataContext as LogViewModel).Start();
                }
            }
            catch (Exception ex)
            {
                Log.GetInstance().Error("例外発生", ex);
                throw;
            }
        }
    }
}
