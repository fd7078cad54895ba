/*
 * Tells the dothtml editor which tag names carry script or style content: dot:InlineScript counts
 * as a script tag and no tag counts as a style tag. A new stateless JavascriptTagService is
 * returned for every buffer.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Html.Editor.DynamicExtensibility;
using Microsoft.WebTools.Languages.Html.Tree.Def;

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
        public IReadOnlyList<string> GetScriptTagNames() => new[] { "dot:InlineScript" };

        public IReadOnlyList<string> GetStyleTagNames() => new string[0];
    }

}
