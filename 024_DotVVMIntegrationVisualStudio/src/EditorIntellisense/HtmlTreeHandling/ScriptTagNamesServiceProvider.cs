/*
 * Tells the HTML editor that, in dothtml buffers, dot:InlineScript elements contain script and
 * that no element is a style tag. Each buffer gets a new service instance, and every call returns
 * a new list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.Html.Core.Tree.Def;
using Microsoft.Html.Editor.DynamicExtensibility;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IHtmlScriptOrStyleTagNamesServiceProvider))]
    [ContentType("dothtml")]
    public class ScriptTagNamesServiceProvider : IHtmlScriptOrStyleTagNamesServiceProvider
    {
        public IHtmlScriptOrStyleTagNamesService GetScriptOrStyleTagNamesService(ITextBuffer textBuffer)
        {
            return new JavascriptTagService();
        }
    }
    public class JavascriptTagService : IHtmlScriptOrStyleTagNamesService
    {
        public IReadOnlyList<string> GetScriptTagNames()
        {
            // Listing the control here lets the editor handle its content as script instead of
            // markup.
            return new List<string>(){"dot:InlineScript"};
        }

        public IReadOnlyList<string> GetStyleTagNames()
        {
            return new List<string>();
        }
    }
}
