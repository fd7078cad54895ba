/*
 * Offers type names as completions for the viewModel and baseType directive values. It finds the
 * current directive, collects the import directives before it and stops early for any other
 * directive. Next it takes the full suggestion list from a shared cache, filters it by the typed
 * text, enhances it with the imports and, for baseType only, keeps only markup controls. Each
 * remaining suggestion becomes a completion item with a description and a priority.
 * OnWorkspaceChanged clears the cache without blocking, so the next request builds the list again.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;

using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;


namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [DirectiveCompletionProvider(DothtmlCompletionType.DirectiveValue)]
    [Export(typeof(IAsyncDothtmlCompletionProvider))]
    public class TypeNameDirectiveCompletionProvider : IAsyncDothtmlCompletionProvider
    {
        private readonly ICompletionIconProvider completionIconProvider;
        private readonly IThreadingService threadingService;

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.DirectiveValue;

        /// <summary>
        /// Holds the unfiltered suggestion list shared by all requests. It is filled on first use
        /// and emptied by OnWorkspaceChanged.
        /// </summary>
        private AsyncCache<IEnumerable<DirectiveCompletionData>> typeNames = new AsyncCache<IEnumerable<DirectiveCompletionData>>();

        [ImportingConstructor]
        public TypeNameDirectiveCompletionProvider(
            ICompletionIconProvider completionIconProvider,
            IThreadingService threadingService
        )
        {
            this.completionIconProvider = completionIconProvider;
            this.threadingService = threadingService;
        }


        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            var directive = context.GetCurrentDirective();

            // A missing directive gives an empty name, which fails both checks below and returns
            // no entries.
            var currentDirectiveName = directive?.Name ?? string.Empty;
            // Only sibling directives that come before this one and are named import, in any case,
            // are collected.
            var imports = directive.GetAllPrecedingSiblings(
                s => s is DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode dirNode && dirNode.Name.Equals("import", System.StringComparison.OrdinalIgnoreCase));

            if (
                !currentDirectiveName.Equals("viewModel", System.StringComparison.OrdinalIgnoreCase)
                && !currentDirectiveName.Equals("baseType", System.StringComparison.OrdinalIgnoreCase)
            )
            {
                return Enumerable.Empty<CompletionItem>();
            }

            // ToList materializes the suggestions, so the cached value is a fixed list rather than
            // a query run again on each read.
            var preDirectiveCompletions = await typeNames.GetOrCreateAsync(async () => (await DirectiveCompletionLogic.GetTypeNameAssemblySuggestionsAsync(context)).ToList());

            // Filtering runs on every call against the cached list, so the cache does not depend
            // on the typed text.
            var directiveCompletions = DirectiveCompletionLogic.FilterByTypedText(context, preDirectiveCompletions);
            // The result is not assigned, so any effect of the imports is on the items passed in.
            DirectiveCompletionLogic.EnhanceWithImports(context, directiveCompletions, imports.Cast<DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlDirectiveNode>());
            if (currentDirectiveName.Equals("baseType", System.StringComparison.OrdinalIgnoreCase))
            {
                directiveCompletions = DirectiveCompletionLogic.SelectMarkupControls(context, directiveCompletions);
            }

            // Select is lazy: items are created only when the caller enumerates the result.
            return directiveCompletions.Select(directiveCompletion => CreateCompletion(completionSource, directiveCompletion, context.FileName, currentDirectiveName));
        }

        protected CompletionItem CreateCompletion(IAsyncCompletionSource source, DirectiveCompletionData directiveCompletion, string fileName, string directiveName)
        {
            var comp = new CompletionItem(DirectiveCompletionLogic.ToDescriptionString(directiveCompletion), source, completionIconProvider.GetIcon(directiveCompletion));
            comp.AddProperty(CompletionProperties.DescriptionProperty, DirectiveCompletionLogic.ToDescriptionString(directiveCompletion));
            comp.AddProperty(
                CompletionProperties.PriorityProperty,
                DirectiveCompletionLogic.GetPriority(directiveCompletion, fileName + "/" + directiveName)
            );
            return comp;
        }

        public void OnWorkspaceChanged()
        {
            // The cache is cleared through the threading service without waiting for it to finish.
            threadingService.RunNonBlocking(typeNames.ClearAsync);
        }
    }
}
