/*
 * Asynchronously creates an element info source for a given HTML editor tree.
 */
using System.Threading.Tasks;
using Microsoft.WebTools.Languages.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    public interface IElementInfoSourceProvider
    {
        Task<IElementInfoSource> CreateAsync(HtmlEditorTree tree);
    }
}
