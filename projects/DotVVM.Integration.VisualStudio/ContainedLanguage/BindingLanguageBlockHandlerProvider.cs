/*
 * Supplies, through a MEF export, the language block handlers for an HTML editor tree. One handler
 * collects binding artifacts under the DothtmlBinding content type, and the other collects
 * directive artifacts under the DothtmlDirective content type.
 */
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Def;
using Microsoft.WebTools.Languages.Html.Editor.ContainedLanguage.Handlers;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ContentTypes;

namespace DotVVM.Integration.VisualStudio.ContainedLanguage
{
    [Export(typeof(ILanguageBlockHandlerProvider))]
    public class BindingLanguageBlockHandlerProvider : ILanguageBlockHandlerProvider
    {
        public IEnumerable<LanguageBlockHandler> GetLanguageBlockHandlers(HtmlEditorTree tree)
        {
            // Each handler is created per tree and makes its own buffer generator for its artifact
            // kind.
            yield return new DothtmlLangageBlockHandler<BindingArtifact>(tree, "DothtmlBinding");
            yield return new DothtmlLangageBlockHandler<DirectiveArtifact>(tree, "DothtmlDirective");
        }
    }
}
