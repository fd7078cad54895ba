/*
 * Carries one planned replacement from a provider to an action. It holds the control name, the
 * mapped properties, the leftover attributes, the source element and an optional span to
 * overwrite. ToFullString renders the control markup.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplacementSuggestion
    {
        public string NewElementName { get; set; }
        public Dictionary<string, string> NewElementAttributes { get; set; }

        public string NewElementContent { get; set; }

        public ElementNode Element { get; set; }

        public Span ReplacementSpan { get; set; }
        
        public IEnumerable<AttributeNode> Attributes { get; set; }

        /// <summary>
        /// Mapped properties come first, in dictionary enumeration order, then leftover attributes;
        /// e.g. prefix "dot", CheckBox, Checked=true, id="a" gives `&lt;dot:CheckBox Checked="true"
        /// id="a"/&gt;`. Both collections must be non-null, and empty content yields a self-closing
        /// tag.
        /// </summary>
        public string ToFullString(string prefix)
        {
            string tag = $"<{prefix}:{NewElementName}";

            if (NewElementAttributes.Any())
            {
                tag += " " + string.Join(" ", NewElementAttributes.Select(p => $"{p.Key}=\"{p.Value}\""));
            }

            if (Attributes.Any())
            {
                tag += $" {string.Join(" ", Attributes.Select(a => $"{a.Name}=\"{a.Value}\""))}";
            }

            if (string.IsNullOrEmpty(NewElementContent))
            {
                tag += "/>";
            }
            else
            {
                tag += ">";
                tag += $"{NewElementContent}";
                tag += $"</{prefix}:{NewElementName}>";
            }
            return tag;
        }
    }
}
