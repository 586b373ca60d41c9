// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry.
using System;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>
    /// Data of XmlLayoutSerializer.LayoutSerializationCallback, raised once for every
    /// LayoutDocument element read. The handler supplies the item in Content.
    /// </summary>
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutDocument model, object content)
        {
            Model = model;
            Content = content;
        }

        /// <summary>The document read from the layout, with its ContentId and Title.</summary>
        public LayoutDocument Model { get; private set; }

        /// <summary>The item that stands for Model; set by the handler.</summary>
        public object Content { get; set; }
    }
}
