/*
 * Suggests directive names for a dothtml file. It collects the names of directives already
 * written, checks whether the file is a page, and asks the injected provider for the project's
 * DotVVM version. It then passes all three to CommonCompletionLogic.GetValidDirectives and turns
 * each returned name into a completion that inserts the name plus a trailing space.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveName)]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class MainDirectiveNameCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Supplied by MEF through the importing constructor and asked again on every completion
        /// request, since nothing is cached here.
        /// </summary>
        private readonly IDotvvmVersionProvider dotvvmVersionProvider;

        [ImportingConstructor]
        public MainDirectiveNameCompletionProvider(IDotvvmVersionProvider dotvvmVersionProvider)
        {
            this.dotvvmVersionProvider = dotvvmVersionProvider;
        }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveName;

        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // The directive that contains the cursor is left out, so the name being typed does not
            // count as already present in the file.
            var directivesInFile = context.SyntaxTree.Directives.Where(d => !d.ContainsPositionIncludingContent(context.CursorPosition)).Select(d => d.NameNode.NameToken.Text).ToHashSet();
            var glyph = context.GlyphService.GetGlyph(StandardGlyphGroup.GlyphKeyword, StandardGlyphItem.GlyphItemPublic);

            var designTimeTree = context.DesignTimeTree != null ? await context.DesignTimeTree.GetRootAsync() : null;
            // This is null when no design-time tree exists, and it is passed on unchanged rather
            // than defaulted.
            var isInPage = designTimeTree?.IsFilePage();

            var dotvvmVersion = await dotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync();

            return CommonCompletionLogic.GetValidDirectives(isInPage, directivesInFile, dotvvmVersion)
                .Select(d => new SimpleDothtmlCompletion(d, d + " ", glyph, context.CompletionSession));
        }

        /// <summary>
        /// There is no cached state to reset.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
