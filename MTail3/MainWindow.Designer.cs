namespace MTail3
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Media.Animation;
    using Xceed.Wpf.AvalonDock;
    using MTail3.Controls;
    using MTail3.Properties;

    /// <summary>
    /// View定義.
    /// </summary>
    partial class MainWindow
    {
    }
}
