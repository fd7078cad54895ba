/*
 * Offers completions for the value of a property directive. The export attribute names no
 * directive, so GetEntriesAsync checks the current directive itself and returns nothing for any
 * other. It then fetches candidates for DesignTimePropertyDirective, keeps those passing the
 * method-member filter and builds items with icons by symbol kind.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using Microsoft.VisualStudio.Threading;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue)]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class PropertyDeclarationDirectiveCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        private readonly ICompletionIconProvider completionIconProvider;
        private readonly IThreadingService threadingService;

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        /// <summary>
        /// Async cache, reset in OnWorkspaceChanged.
        /// </summary>
        private AsyncCache<IEnumerable<DirectiveCompletionData>> typeNames = new AsyncCache<IEnumerable<DirectiveCompletionData>>();

        [ImportingConstructor]
        public PropertyDeclarationDirectiveCompletionProvider(ICompletionIconProvider completionIconProvider, IThreadingService threadingService)
        {
            this.completionIconProvider = completionIconProvider;
            this.threadingService = threadingService;
        }

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            var currentDirective = context.GetCurrentDirective();
            var name = currentDirective?.Name ?? string.Empty;
            // A missing directive gives an empty name and therefore no items; the comparison
            // ignores case, so "Property" also qualifies.
            if (!name.Equals("property", StringComparison.OrdinalIgnoreCase)) return Enumerable.Empty<CompletionItem>();

            var values = await DirectiveCompletionLogic.GetDirectiveCompletions<DesignTimePropertyDirective>(
                    context,
                    "property");

            // The method-member filter takes the context and runs before any items are built.
            values = BindingCompletionLogic.FilterMethodMembers(values, context);

            return values.Select(t => new CompletionItem(t.Name, completionSource, completionIconProvider.GetIcon(t.SymbolKind)));
        }

        public void OnWorkspaceChanged()
        {
            // The clear goes through the threading service's RunNonBlocking, and this method does
            // not await it.
            threadingService.RunNonBlocking(() => typeNames.ClearAsync());
        }

    }
}
