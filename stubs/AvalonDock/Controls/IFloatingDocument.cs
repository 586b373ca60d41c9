// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry.
namespace Xceed.Wpf.AvalonDock.Controls
{
    /// <summary>
    /// A document item that wants to know when its view leaves the docking manager for a floating
    /// window and when it comes back.
    /// </summary>
    public interface IFloatingDocument
    {
        /// <summary>Called just before the item's view moves into a floating window.</summary>
        void BeforeFloating();

        /// <summary>Called after the item's view has been docked back into the manager.</summary>
        void AfterFloating();
    }
}
