using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// Supplies completion entries for the value of a service directive in Dothtml markup and is
    /// exported through MEF as an async completion provider. It asks DirectiveCompletionLogic for
    /// candidate symbols and keeps only named types and namespaces. Each one is wrapped in a
    /// completion whose display and insertion text are both the symbol name, with a glyph chosen by
    /// symbol kind.
    /// </summary>
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "service")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    internal class ServiceInjectDirectiveValueCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(DothtmlCompletionContext context)
        {
            // The context is cast to DothtmlEditorContext, so a context of any other type throws
            // InvalidCastException; ToList materializes the filtered symbols, while the Select
            // stays deferred until the result is enumerated.
            return (await DirectiveCompletionLogic.GetServiceInjectDirectiveValueCompletionsAsync((DothtmlEditorContext)context))
                .Where(t => t.SymbolKind == SymbolKind.NamedType || t.SymbolKind == SymbolKind.Namespace)
                .ToList()
                .Select(t => new SimpleDothtmlCompletion(t.Name, t.Name, context.GlyphService.GetGlyph(t.SymbolKind), context.CompletionSession));
        }

        /// <summary>
        /// Holds no cached state, so a workspace change needs no action here.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
