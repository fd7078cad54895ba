/*
 * Completes the value of the masterPage directive with the relative path of every DotVVM file that
 * the project system reports. Each path becomes one completion that inserts exactly the text
 * shown. Nothing is cached, so every request asks the project system again for the full list.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "masterPage")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class MasterPageDirectiveCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Injected through the importing constructor and used on each request.
        /// </summary>
        private IProjectSystemService projectSystemService;

        [ImportingConstructor]
        public MasterPageDirectiveCompletionProvider(IProjectSystemService projectSystemServ)
        {
            projectSystemService = projectSystemServ;
        }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // The paths are materialized into a list before completions are built from them.
            var suggests = (await projectSystemService.GetAllDotvvmFileRelativePathsAsync()).ToList();
            var glyph = context.GlyphService.GetGlyph(StandardGlyphGroup.GlyphJSharpDocument, StandardGlyphItem.GlyphItemPublic);

            return suggests.Select(d => new SimpleDothtmlCompletion(d, d, glyph, context.CompletionSession, 0, false));
        }

        /// <summary>
        /// There is no cache, so a workspace change needs no work.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
