/*
 * Builds HTML element info for an element node, reporting through an out flag whether to handle
 * its children.
 */
using Microsoft.WebTools.Languages.Html.Editor.Schemas.Interfaces;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public interface IElementInfoSource
    {
        IHtmlElementInfo TryCreateElementInfo(ElementNode element, out bool handleChildren);
    }
}
