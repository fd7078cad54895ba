/*
 * Builds HTML element info for an element node; the out flag reports whether its children should
 * also be handled.
 */
using Microsoft.Html.Core.Tree;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Schemas.Interfaces;
using Microsoft.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public interface IElementInfoTagger
    {
        IHtmlElementInfo TryCreateElementInfo(ElementNode element, out bool handleChildren);
    }
}
