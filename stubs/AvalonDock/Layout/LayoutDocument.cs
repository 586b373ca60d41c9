// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry.
namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Layout record of one document tab. The DockingManager keeps one per item of its
    /// DocumentsSource and copies the item's Title and ContentId into it; the serializer creates
    /// fresh ones for the elements it reads.
    /// </summary>
    public class LayoutDocument
    {
        public LayoutDocument()
        {
            CanClose = true;
        }

        /// <summary>The tab title (the item's Title property).</summary>
        public string Title { get; set; }

        /// <summary>The id that ties a saved layout entry to its item (the item's ContentId).</summary>
        public string ContentId { get; set; }

        /// <summary>The document item itself.</summary>
        public object Content { get; set; }

        /// <summary>When false after DocumentClosing, the manager does not remove the item itself.</summary>
        public bool CanClose { get; set; }

        /// <summary>True for the document that is the manager's ActiveContent.</summary>
        public bool IsSelected { get; set; }
    }
}
