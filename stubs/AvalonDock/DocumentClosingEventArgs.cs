// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry.
using System.ComponentModel;
using Xceed.Wpf.AvalonDock.Layout;

namespace Xceed.Wpf.AvalonDock
{
    /// <summary>
    /// Data of DockingManager.DocumentClosing, raised when the close button of a tab is clicked.
    /// Setting Cancel, or Document.CanClose to false, keeps the manager from removing the item.
    /// </summary>
    public class DocumentClosingEventArgs : CancelEventArgs
    {
        public DocumentClosingEventArgs(LayoutDocument document)
        {
            Document = document;
        }

        /// <summary>The layout document of the tab being closed; its Content is the item.</summary>
        public LayoutDocument Document { get; private set; }
    }
}
