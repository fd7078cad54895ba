/*
 * Supplies binding-value completions for "value" and "controlProperty" bindings. Before filtering,
 * the DotVVM version of the current project is read to decide which methods stay allowed. That
 * list goes to the base filter, and the result is then narrowed by three BindingCompletionLogic
 * filters in a fixed order.
 */
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// Provides completions for dothtml directive value bindings.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue,
        "value", "controlProperty")]
    public class ValueBindingCompletionProvider : BindingCompletionProviderBase
    {
        /// <summary>
        /// MEF creates the provider through this constructor; the version provider handed to the
        /// base class is what GetWhitelistedMethodsAsync later queries.
        /// </summary>
        [ImportingConstructor]
        public ValueBindingCompletionProvider(IGlyphService glyphService, IDotvvmVersionProvider dotvvmVersionProvider) : base(glyphService, dotvvmVersionProvider)
        {
        }

        /// <summary>
        /// Any whitelist the caller passes in is ignored and replaced by the one computed from the
        /// project's version. That list must be awaited before the base call can use it.
        /// </summary>
        protected override async Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context, IEnumerable<string> whitelistedMembers = null)
        {
            var whitelisted = await GetWhitelistedMethodsAsync();

            var filteredSuggestions = await base.FilterSuggestionsAsync(suggestions, context, whitelisted);
            filteredSuggestions = BindingCompletionLogic.FilterGlobalNamespacesTypesKeywords(filteredSuggestions);
            // Unlike the command provider, this provider also filters method members, and this
            // filter takes the completion context as well.
            filteredSuggestions = BindingCompletionLogic.FilterMethodMembers(filteredSuggestions, context);
            filteredSuggestions = BindingCompletionLogic.FilterInjectedServices(filteredSuggestions);

            return filteredSuggestions;
        }

        /// <summary>
        /// Compares the project's DotVVM version with 2.0.0. For example, 2.1.0 yields
        /// ["ToString"], 1.1.5 yields an empty array, and exactly 2.0.0 also yields ["ToString"]
        /// because the check uses &gt;=.
        /// </summary>
        public async Task<IEnumerable<string>> GetWhitelistedMethodsAsync()
        {
            var dotvvmVersion = await DotvvmVersionProvider.GetCurrentProjectDotvvmVersionAsync();
            var DotVVM2_0 = new Version(2, 0, 0);

            if (dotvvmVersion >= DotVVM2_0)
            {
                return new[] { "ToString" };
            }
            else
            {
                return Array.Empty<string>();
            }
        }
    }
}
