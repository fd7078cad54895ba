/*
 * Supplies member completions for value and controlProperty bindings. The project's DotVVM version
 * decides which method names are whitelisted for the base filter, and three BindingCompletionLogic
 * filters narrow the result afterwards.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using System;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "value", "controlProperty")]
    public class ValueBindingCompletionProvider : BindingValueCompletionProviderBase
    {
        [ImportingConstructor]
        public ValueBindingCompletionProvider(IDotvvmVersionProvider dotvvmVersionProvider, ICompletionIconProvider imageService)
            : base(dotvvmVersionProvider, imageService)
        {
        }

        /// <summary>
        /// The caller's whitelistedMembers is replaced by the version-based list; the filters run
        /// innermost first: FilterGlobalNamespacesTypesKeywords, then FilterMethodMembers with the
        /// context, then FilterInjectedServices.
        /// </summary>
        protected override async Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(
            IEnumerable<SuggestedSymbolInfo> suggestions,
            DothtmlCompletionContext context,
            IEnumerable<string> whitelistedMembers = null)
        {
            var whitelisted = await GetWhitelistedMethodsAsync();
            var values = await base.FilterSuggestionsAsync(suggestions, context, whitelisted); 
            return BindingCompletionLogic.FilterInjectedServices(
                BindingCompletionLogic.FilterMethodMembers(
                    BindingCompletionLogic.FilterGlobalNamespacesTypesKeywords(values),
                    context));
        }

        /// <summary>
        /// Example: a project on 2.0.0 or later gets ["ToString"]; one on 1.1 gets an empty array,
        /// so no method is whitelisted.
        /// </summary>
        public async Task<IEnumerable<string>> GetWhitelistedMethodsAsync()
        {
            var version = await DotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync();
            var minimalVersion = new Version(2, 0, 0);
            if (version >= minimalVersion)
            {
                return new[] { "ToString" };
            }
            return new string[0];
        }

    }
}
