/*
 * Produces completion items for the value of an import directive. DirectiveCompletionLogic
 * supplies the candidates for DesignTimeImportDirective, the import-specific filter narrows them,
 * and each remaining symbol becomes an item whose icon depends on its symbol kind. No state is
 * kept between calls.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using System;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue, "import")]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class ImportDirectiveValueCompletionProvider : IAsyncDothtmlCompletionProvider

    {
        /// <summary>
        /// Maps each symbol's SymbolKind to the icon of its item.
        /// </summary>
        private readonly ICompletionIconProvider completionIconProvider;

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        [ImportingConstructor]
        public ImportDirectiveValueCompletionProvider(ICompletionIconProvider completionIconProvider)
        {
            this.completionIconProvider = completionIconProvider;
        }

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            var completionInfo = await DirectiveCompletionLogic.GetDirectiveCompletions<DesignTimeImportDirective>(
                                     context,
                                     "import");
            
            // The filter gets the raw candidates and the context; only its output is converted, so
            // an empty result gives no items.
            return (await DirectiveCompletionLogic.ApplyImportDirectiveFilter(completionInfo, context)).Select(s => new CompletionItem(s.Name, completionSource, completionIconProvider.GetIcon(s.SymbolKind)));
        }

        /// <summary>
        /// Nothing to reset, since this provider caches nothing.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
