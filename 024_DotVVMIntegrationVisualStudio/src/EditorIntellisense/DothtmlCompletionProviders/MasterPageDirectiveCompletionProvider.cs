/*
 * Suggests values for the masterPage directive: each relative path returned by
 * GetAllDotvvmFileRelativePaths becomes one completion. The project system service arrives through
 * the MEF importing constructor. Nothing is cached, so the paths are read again on every request.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.Web.Editor.Completion;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [Export(typeof(IDothtmlCompletionProvider))]
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "masterPage")]
    public class MasterPageDirectiveCompletionProvider : IDothtmlCompletionProvider
    {
        private IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public MasterPageDirectiveCompletionProvider(IProjectSystemService projectSystemServ)
        {
            projectSystemService = projectSystemServ;
        }


        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            var fileList = projectSystemService.GetAllDotvvmFileRelativePaths().ToList();
            var masterPageGlyph = context.GlyphService.GetGlyph(StandardGlyphGroup.GlyphJSharpDocument,
                StandardGlyphItem.GlyphItemPublic);

            // The path is both the shown text and the inserted text, and schemaSpecificCommit is
            // turned off.
            return fileList.Select(
                d =>
                    new SimpleDothtmlCompletion(d, d, masterPageGlyph, context.CompletionSession, schemaSpecificCommit: false));
        }


        /// <summary>
        /// Left empty because this provider holds no cached state to reset.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
