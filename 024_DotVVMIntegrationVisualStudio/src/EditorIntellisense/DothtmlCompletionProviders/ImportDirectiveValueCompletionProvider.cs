/*
 * Completes the value of an import directive. It takes the suggestions built by
 * DirectiveCompletionLogic, keeps only namespaces and named types, and turns each into a
 * completion entry whose glyph comes from the symbol kind. The class is exported through MEF as an
 * IDothtmlCompletionProvider and tagged for the "import" directive. It holds no state between
 * calls, so a workspace change needs no handling.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text.Editor;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "import")]
    [Export(typeof(IDothtmlCompletionProvider))]
    public class ImportDirectiveValueCompletionProvider : IDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            // All symbol lookup for the directive happens here; this provider only filters and
            // wraps the result.
            var suggestions = DirectiveCompletionLogic.GetImportDirectiveValueSuggestions(context);

            // The display text and the insertion text are both the bare symbol name. For example,
            // a namespace suggestion "System.Linq" inserts exactly "System.Linq".
            return suggestions
                .Where(s => s.SymbolKind == SymbolKind.Namespace || s.SymbolKind == SymbolKind.NamedType)
                .Select(s => new SimpleDothtmlCompletion(s.Name, s.Name, context.GlyphService.GetGlyph(s.SymbolKind), context.CompletionSession, 0, false, 0));
        }


        /// <summary>
        /// This is left empty because nothing is cached that a workspace change could make stale.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
