/*
 * Supplies editor completion items for binding values. GetEntriesAsync collects all suggested
 * symbols and runs them through a chain of filters that subclasses can extend. It then sorts the
 * survivors by priority and turns each into a completion item carrying an icon, a description, a
 * priority and a parentheses flag.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion.Data;
using System;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public class BindingValueCompletionProviderBase : IAsyncDothtmlCompletionProvider
    {
        /// <summary>
        /// Maps a symbol kind to the icon shown beside each completion item.
        /// </summary>
        private readonly ICompletionIconProvider imageService;

        public IDotvvmVersionProvider DotvvmVersionProvider { get; set; }

        /// <summary>
        /// MEF supplies both dependencies, and the version provider stays replaceable afterwards
        /// through its public setter.
        /// </summary>
        [ImportingConstructor]
        public BindingValueCompletionProviderBase(IDotvvmVersionProvider dotvvmVersionProvider, ICompletionIconProvider imageService)
        {
            this.DotvvmVersionProvider = dotvvmVersionProvider;
            this.imageService = imageService;
        }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingValue;

        public async Task<IEnumerable<CompletionItem>> GetEntriesAsync(DothtmlCompletionContext context, IAsyncCompletionSource completionSource)
        {
            // Gathers every candidate symbol for the binding, then narrows it down using the
            // filters below.
            var suggestions = await BindingCompletionLogic.GetAllSuggestionsAsync(context, DotvvmVersionProvider);
            // The filter step is awaited, so an override may do asynchronous work before anything
            // is sorted.
            var filteredSuggestions = await FilterSuggestionsAsync(suggestions, context);

            // Lower priority values are listed first.
            return filteredSuggestions.OrderBy(info => info.Priority).Select(i => CreateCompletions(i, completionSource));
        }

        /// <summary>
        /// Subclasses override this to narrow further; whitelisted member names are passed to the
        /// object, enum and dotvvm member filters.
        /// </summary>
        protected virtual Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context, IEnumerable<string> whitelistedMembers = default)
        {
            // A null whitelist becomes an empty sequence, so the member filters below never
            // receive null.
            whitelistedMembers = whitelistedMembers ?? Enumerable.Empty<string>();

            var result = suggestions;
            // Each filter takes the previous filter's output, and only the object and enum filters
            // see the whitelist.
            result = BindingCompletionLogic.FilterObjectMembers(result, whitelistedMembers);
            result = BindingCompletionLogic.FilterEnumMembers(result, whitelistedMembers);
            result = BindingCompletionLogic.FilterDotvvmMembers(result);
            result = BindingCompletionLogic.FilterEditorBrowsableAttributes(result);
            result = BindingCompletionLogic.FilterNonBindable(result);

            // The filtering itself is synchronous, so the result is wrapped in an already
            // completed task.
            return Task.FromResult(result);
        }

        protected CompletionItem CreateCompletions(SuggestedSymbolInfo info, IAsyncCompletionSource source)
        {
            // The symbol name becomes the displayed text, and the icon is picked by the symbol's
            // kind.
            var completion = new CompletionItem(info.Name, source, imageService.GetIcon(info.SymbolKind));
            completion.AddProperty(CompletionProperties.DescriptionProperty, info.Description);
            completion.AddProperty(CompletionProperties.PriorityProperty, info.Priority);
            // Only methods get parentheses inserted on commit.
            completion.AddProperty(CompletionProperties.CompleteParenthesesProperty, info.SymbolKind == SymbolKind.Method);
            return completion;
        }

        /// <summary>
        /// Nothing is cached per workspace, so there is nothing to reset here.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
