/*
 * Factory producing an element info tagger for a given HTML editor tree.
 */
using Microsoft.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public interface IElementInfoTaggerProvider
    {
        IElementInfoTagger Create(HtmlEditorTree tree);
    }
}
