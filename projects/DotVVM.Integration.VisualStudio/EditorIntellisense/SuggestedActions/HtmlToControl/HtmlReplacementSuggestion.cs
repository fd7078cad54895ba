/*
 * Describes a planned replacement of an HTML element and renders the new control's markup.
 * ToFullString writes the prefixed tag name, then the new attributes, then the kept original ones.
 * It closes the tag itself when there is no content. For example, prefix "dot", name "ComboBox",
 * no new attributes, one kept attribute id="a" and no content give <dot:ComboBox id="a"/>.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.SuggestedActions.HtmlToControl
{
    public class HtmlReplacementSuggestion
    {
        public string NewElementName { get; set; }

        public Dictionary<string, string> NewElementAttributes { get; set; }

        public string NewElementContent { get; set; }

        public ElementNode Element { get; set; }

        /// <summary>
        /// Range to overwrite. When left zero-length, HtmlReplacementAction uses the element's
        /// bounds instead.
        /// </summary>
        public Span ReplacementSpan { get; set; }

        public IEnumerable<AttributeNode> Attributes { get; set; }

        /// <summary>
        /// Both attribute collections must be non-null, since Any is called on each. Values are
        /// placed between double quotes exactly as given.
        /// </summary>
        public string ToFullString(string prefix)
        {
            string elementStartString = $"<{prefix}:{NewElementName}";

            // Add new attributes
            if (NewElementAttributes.Any())
            {
                elementStartString += " " + string.Join(" ", NewElementAttributes.Select(p => p.Key + "=\"" + p.Value + "\""));
            }


            // Add original attributes
            if (Attributes.Any())
            {
                elementStartString += " " + string.Join(" ", Attributes.Select(a => a.Name + "=\"" + a.Value + "\""));
            }

            // Null or empty content produces a self-closing tag. Any other content is wrapped in a
            // matching closing tag with the same prefix.
            if (string.IsNullOrEmpty(NewElementContent))
            {
                elementStartString += "/>";
            }
            else
            {
                elementStartString += ">";
                elementStartString += NewElementContent;
                elementStartString += $"</{prefix}:{NewElementName}>";
            }

            return elementStartString;
        }
    }
}
