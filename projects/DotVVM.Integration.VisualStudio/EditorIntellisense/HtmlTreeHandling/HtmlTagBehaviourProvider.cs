/*
 * Registers a dothtml tag-behavior provider ahead of the default one and uses each behavior query
 * as a hook to get the element's tree tagged by HtmlTreeHandler.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.DynamicExtensibility;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IHtmlTagBehaviorProvider<bool>))]
    [Microsoft.VisualStudio.Utilities.ContentType("dothtml")]
    [Microsoft.VisualStudio.Utilities.Name("Dothtml")]
    [Order(Before = "Default")]
    public class HtmlTagBehaviourProvider : IHtmlTagBehaviorProvider<bool>
    {
        public bool TryGetBehavior(ElementNode element, int behavior, out bool result)
        {
            HtmlTreeHandler.CheckElement(element);
            // Reports no behavior, so the next provider in order decides.
            result = false;
            return false;
        }
    }
}
