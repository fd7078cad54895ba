/*
 * Uses the dothtml tag-behaviour query only as a trigger: each query makes sure the element has
 * gone through the tree handler, then reports that no behaviour is supplied.
 */
using System.ComponentModel.Composition;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.DynamicExtensibility;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IHtmlTagBehaviorProvider<bool>))]
    [ContentType("dothtml")]
    [Order(Before = "Default")]
    [Name("Dothtml")]
    public class HtmlTagBehaviourProvider : IHtmlTagBehaviorProvider<bool>
    {
        public bool TryGetBehavior(ElementNode element, int behavior, out bool result)
        {
            HtmlTreeHandler.CheckElement(element);

            result = false;
            return false;
        }
    }
}
