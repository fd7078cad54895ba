/*
 * Offers completion entries for the value of an @import directive in dothtml. Suggestions come
 * from DirectiveCompletionLogic, and only namespaces and named types are kept. Each one becomes a
 * completion whose shown and inserted text are both the symbol name, with an icon chosen by symbol
 * kind.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// Provides completions for dothtml import directive value (namespace or control).
    /// </summary>
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "import")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class ImportDirectiveValueCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Matches the completion type named in the class's DirectiveCompletionProvider attribute.
        /// </summary>
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        /// <summary>
        /// The Where/Select query is deferred, so completion objects are built only when the caller
        /// enumerates the result. Suggestions of any other symbol kind are dropped.
        /// </summary>
        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            var suggestions = await DirectiveCompletionLogic.GetImportDirectiveValueSuggestionsAsync(context);
            return suggestions.Where(s => s.SymbolKind == SymbolKind.Namespace || s.SymbolKind == SymbolKind.NamedType)
                .Select(s => new SimpleDothtmlCompletion(s.Name, s.Name, context.GlyphService.GetGlyph(s.SymbolKind), context.CompletionSession));
        }

        /// <summary>
        /// There is nothing to reset here because the provider keeps no fields between calls.
        /// </summary>
        public void OnWorkspaceChanged() {
        }
    }
}
