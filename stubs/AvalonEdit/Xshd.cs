// Stand-in for ICSharpCode.AvalonEdit, written for this project from its callers: reads the part of
// the .xshd format (namespace http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008) that the
// project's MarkDown.xshd uses:
//   <SyntaxDefinition name="...">
//     <Color name="X" foreground="#RRGGBB|Named" background="..." fontWeight="bold" fontStyle="italic"/>
//     <RuleSet ignoreCase="false">                 (one; ignoreCase optional)
//       <Rule color="X">regex</Rule>              (matched within each line; text is trimmed)
//       <Span color="X" begin="regex" end="regex" multiline="true"/>
//     </RuleSet>
//   </SyntaxDefinition>
// Any other element in that namespace is an error, and so is a colour name that no <Color> defines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    /// <summary>Loads highlighting definitions from .xshd files.</summary>
    public static class HighlightingLoader
    {
        private const string Namespace = "http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008";

        /// <summary>
        /// The manager is never used, so references to rule sets in other definitions cannot
        /// resolve; AvalonEdit resolves them through it.
        /// </summary>
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager manager)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            var document = new XmlDocument();
            document.Load(reader);
            XmlElement root = document.DocumentElement;
            if (root == null || root.LocalName != "SyntaxDefinition" || root.NamespaceURI != Namespace)
                throw new HighlightingDefinitionInvalidException("The root element must be <SyntaxDefinition> in namespace " + Namespace + ".");

            // Colours first: rules may use a colour defined after them.
            var colors = new Dictionary<string, HighlightingColor>();
            foreach (XmlElement element in Children(root).Where(e => e.LocalName != "RuleSet"))
            {
                if (element.LocalName != "Color")
                    throw new HighlightingDefinitionInvalidException("<" + element.LocalName + "> is not supported in <SyntaxDefinition>.");
                HighlightingColor color = ReadColor(element);
                if (colors.ContainsKey(color.Name))
                    throw new HighlightingDefinitionInvalidException("Color '" + color.Name + "' is defined twice.");
                colors.Add(color.Name, color);
            }

            var ruleSets = Children(root).Where(e => e.LocalName == "RuleSet").ToList();
            // AvalonEdit also accepts further named rule sets; only the main one is read here.
            if (ruleSets.Count > 1)
                throw new HighlightingDefinitionInvalidException("Only one <RuleSet> is supported.");
            var rules = new List<HighlightingRule>();
            var spans = new List<HighlightingSpan>();
            foreach (XmlElement ruleSet in ruleSets)
            {
                RegexOptions options = RegexOptions.CultureInvariant | (Flag(ruleSet, "ignoreCase") ? RegexOptions.IgnoreCase : 0);
                foreach (XmlElement element in Children(ruleSet))
                {
                    if (element.LocalName == "Rule")
                    {
                        HighlightingColor color = FindColor(colors, element, true);
                        rules.Add(new HighlightingRule(MakeRegex(element.InnerText.Trim(), options, "<Rule>"), color));
                    }
                    else if (element.LocalName == "Span")
                    {
                        HighlightingColor color = FindColor(colors, element, false);
                        // Begin and end are read only as attributes; child <Begin> and <End>
                        // elements, which AvalonEdit also accepts, are ignored.
                        Regex begin = MakeRegex(Attribute(element, "begin"), options, "<Span begin>");
                        Regex end = Attribute(element, "end") == null ? null : MakeRegex(Attribute(element, "end"), options, "<Span end>");
                        spans.Add(new HighlightingSpan(begin, end, color, Flag(element, "multiline")));
                    }
                    else
                    {
                        // <Keywords> and <Import>, which AvalonEdit accepts, are rejected here.
                        throw new HighlightingDefinitionInvalidException("<" + element.LocalName + "> is not supported in <RuleSet>.");
                    }
                }
            }
            return new XshdDefinition(new HighlightingRuleSet(rules, spans));
        }

        /// <summary>The child elements in the .xshd namespace (comments and other namespaces are skipped).</summary>
        private static IEnumerable<XmlElement> Children(XmlElement parent)
        {
            return parent.ChildNodes.OfType<XmlElement>().Where(e => e.NamespaceURI == Namespace);
        }

        /// <summary>The attribute's value, or null when it is missing or empty.</summary>
        private static string Attribute(XmlElement element, string name)
        {
            string value = element.GetAttribute(name);
            return value.Length == 0 ? null : value;
        }

        private static bool Flag(XmlElement element, string name)
        {
            string value = Attribute(element, name);
            try
            {
                return value != null && XmlConvert.ToBoolean(value);
            }
            catch (FormatException ex)
            {
                throw new HighlightingDefinitionInvalidException(name + "=\"" + value + "\" must be true or false.", ex);
            }
        }

        private static HighlightingColor ReadColor(XmlElement element)
        {
            string name = Attribute(element, "name");
            if (name == null)
                throw new HighlightingDefinitionInvalidException("<Color> needs a name.");
            string foreground = Attribute(element, "foreground"), background = Attribute(element, "background");
            string weight = Attribute(element, "fontWeight"), style = Attribute(element, "fontStyle");
            try
            {
                return new HighlightingColor(name,
                    foreground == null ? (Color?)null : (Color)ColorConverter.ConvertFromString(foreground),
                    background == null ? (Color?)null : (Color)ColorConverter.ConvertFromString(background),
                    weight == null ? (FontWeight?)null : (FontWeight)new FontWeightConverter().ConvertFromInvariantString(weight),
                    style == null ? (FontStyle?)null : (FontStyle)new FontStyleConverter().ConvertFromInvariantString(style));
            }
            catch (Exception ex)
            {
                throw new HighlightingDefinitionInvalidException("Color '" + name + "' has an invalid value: " + ex.Message, ex);
            }
        }

        private static HighlightingColor FindColor(Dictionary<string, HighlightingColor> colors, XmlElement element, bool required)
        {
            string name = Attribute(element, "color");
            if (name == null && required)
                throw new HighlightingDefinitionInvalidException("<" + element.LocalName + "> needs a color attribute.");
            HighlightingColor color = null;
            if (name != null && !colors.TryGetValue(name, out color))
                throw new HighlightingDefinitionInvalidException("<" + element.LocalName + "> uses color '" + name + "', which no <Color> defines.");
            return color;
        }

        private static Regex MakeRegex(string pattern, RegexOptions options, string where)
        {
            if (string.IsNullOrEmpty(pattern))
                throw new HighlightingDefinitionInvalidException(where + " needs a regular expression.");
            try
            {
                return new Regex(pattern, options);
            }
            catch (ArgumentException ex)
            {
                throw new HighlightingDefinitionInvalidException(where + " has an invalid regular expression '" + pattern + "': " + ex.Message, ex);
            }
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
            public XshdDefinition(HighlightingRuleSet mainRuleSet)
            {
                MainRuleSet = mainRuleSet;
            }

            public HighlightingRuleSet MainRuleSet { get; }
        }
    }
}
