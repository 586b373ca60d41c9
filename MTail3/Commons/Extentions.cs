/*
 * Helpers used as extension methods: string-to-number parsing with a fallback value, shorthand for
 * building XmlDocument trees, and switching a WPF window's click-through extended style. The
 * methods share no state, and the XML helpers expect the parent node to belong to the given
 * document.
 */
using System.Linq;
using System.Xml;
using System.Windows.Interop;
using System.Windows;

namespace MTail3.Commons 
{
    /// <summary>
    /// 拡張メソッド用クラス
    /// </summary>
    public static class Extentions
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TRANSPARENT = 0x20;

        /// <summary>
        /// Returns def whenever int.TryParse fails, so null, "" and "12a" all give def, as does a
        /// number outside the int range.
        /// </summary>
        public static int ToInt(this string str, int def = 0)
        {
            int ret;
            if (!int.TryParse(str, out ret)) ret = def;
            return ret;
        }

        public static double ToDouble(this string str, double def = 0)
        {
            double ret;
            if (!double.TryParse(str, out ret)) ret = def;
            return ret;
        }

        public static XmlNode AppendChild(this XmlDocument doc, XmlNode parent, string name)
        {
            XmlElement element = doc.CreateElement(name);
            parent.AppendChild(element);
            return element;
        }

        public static void AppendAttribute(this XmlDocument doc, XmlNode node, string name, string value)
        {
            var attr = doc.CreateAttribute(name);
            attr.Value = value;
            node.Attributes.Append(attr);
        }

        /// <summary>
        /// 透過設定を行う
        /// </summary>
        public static void ToTransparentWindow(this Window window, bool transparent)
        {
            var handle = new WindowInteropHelper(window).Handle;
            int exStyle = SDK.GetWindowLong(handle, GWL_EXSTYLE);
            // Only the WS_EX_TRANSPARENT bit is set or cleared. Every other extended-style bit
            // read above is written back unchanged.
            if (transparent)
                SDK.SetWindowLong(handle, GWL_EXSTYLE, exStyle | WS_EX_TRANSPARENT);
            else
                SDK.SetWindowLong(handle, GWL_EXSTYLE, exStyle & ~WS_EX_TRANSPARENT);
        }
    }
}
