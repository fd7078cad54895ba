/*
 * Supplies member completions inside command and controlCommand bindings: the shared base
 * filtering runs first, then two further BindingCompletionLogic filters narrow the result.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using System;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "command", "controlCommand")]
    public class CommandBindingCompletionProvider : BindingValueCompletionProviderBase

    {
        [ImportingConstructor]
        public CommandBindingCompletionProvider(IDotvvmVersionProvider dotvvmVersionProvider, ICompletionIconProvider imageService)
            : base(dotvvmVersionProvider, imageService)
        {
        }

        /// <summary>
        /// The whitelistedMembers argument is not forwarded, so the base filter uses its default;
        /// FilterGlobalNamespacesTypesKeywords runs before FilterInjectedServices.
        /// </summary>
        protected override async Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(
            IEnumerable<SuggestedSymbolInfo> suggestions,
            DothtmlCompletionContext context,
            IEnumerable<string> whitelistedMembers = null)
        {
            var values = await base.FilterSuggestionsAsync(suggestions, context); 
            return BindingCompletionLogic.FilterInjectedServices(
                BindingCompletionLogic.FilterGlobalNamespacesTypesKeywords(values));
        }
    }
}
