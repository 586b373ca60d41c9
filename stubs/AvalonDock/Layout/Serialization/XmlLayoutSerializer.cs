// Stand-in for Xceed.Wpf.AvalonDock, written for this project from its callers: the docking
// library is not served by any package registry.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    /// <summary>
    /// Saves the manager's documents as a LayoutRoot XML and reads such XML back. Reading only
    /// reports each document through LayoutSerializationCallback; the handler adds the items.
    /// </summary>
    public class XmlLayoutSerializer
    {
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";
        private const string XsdNamespace = "http://www.w3.org/2001/XMLSchema";

        private readonly DockingManager manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            if (manager == null) throw new ArgumentNullException("manager");
            this.manager = manager;
        }

        /// <summary>Raised for every LayoutDocument element read by Deserialize.</summary>
        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            using (var xml = XmlWriter.Create(stream, WriterSettings()))
            {
                BuildLayout().WriteTo(xml);
            }
        }

        public void Deserialize(Stream stream)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            ReadLayout(XDocument.Load(stream));
        }

        private static XmlWriterSettings WriterSettings()
        {
            // No XML declaration; the caller's stream is left open.
            return new XmlWriterSettings
            {
                OmitXmlDeclaration = true,
                Indent = true,
                Encoding = new UTF8Encoding(false),
                CloseOutput = false,
            };
        }

        /// <summary>
        /// LayoutRoot / RootPanel / LayoutDocumentPane with one LayoutDocument per item of the
        /// manager's DocumentsSource, in order; IsSelected="True" marks the active one.
        /// </summary>
        private XElement BuildLayout()
        {
            var pane = new XElement("LayoutDocumentPane");
            foreach (var document in manager.GetLayoutDocuments())
            {
                var element = new XElement("LayoutDocument",
                    new XAttribute("Title", document.Title ?? string.Empty),
                    new XAttribute("ContentId", document.ContentId ?? string.Empty));
                if (document.IsSelected) element.Add(new XAttribute("IsSelected", "True"));
                pane.Add(element);
            }

            return new XElement("LayoutRoot",
                new XAttribute(XNamespace.Xmlns + "xsi", XsiNamespace),
                new XAttribute(XNamespace.Xmlns + "xsd", XsdNamespace),
                new XElement("RootPanel", new XAttribute("Orientation", "Horizontal"), pane));
        }

        /// <summary>
        /// Raises the callback for every LayoutDocument element in document order (other
        /// elements and unknown attributes are ignored), then activates the selected content.
        /// </summary>
        private void ReadLayout(XDocument doc)
        {
            object selectedContent = null;
            var elements = doc.Root.Descendants().Where(x => x.Name.LocalName == "LayoutDocument").ToList();
            foreach (var element in elements)
            {
                bool selected = string.Equals((string)element.Attribute("IsSelected"), "True", StringComparison.OrdinalIgnoreCase);
                var model = new LayoutDocument
                {
                    ContentId = (string)element.Attribute("ContentId"),
                    Title = (string)element.Attribute("Title"),
                    IsSelected = selected,
                };

                var args = new LayoutSerializationCallbackEventArgs(model, null);
                var handler = LayoutSerializationCallback;
                if (handler != null) handler(this, args);

                model.Content = args.Content;
                if (selected && args.Content != null) selectedContent = args.Content;
            }

            if (selectedContent != null) manager.ActivateContent(selectedContent);
        }
    }
}
