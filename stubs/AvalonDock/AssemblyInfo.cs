// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry. This maps the XAML namespace MainWindow.xaml uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
