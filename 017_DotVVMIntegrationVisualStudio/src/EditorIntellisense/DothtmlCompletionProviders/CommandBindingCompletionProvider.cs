/*
 * Supplies binding-value completions for command-style bindings in dothtml markup. The attribute
 * registers two providers by binding name. The one for "command" and "controlCommand" filters its
 * suggestions further after the base class has filtered them. The one for "staticCommand" keeps
 * the base class's behavior unchanged. Both get their services through MEF constructor injection
 * and pass them to the base class.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Binding;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Glyphs;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// Provides completions for dothtml command bindings.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue,
        "command", "controlCommand")]
    public class CommandBindingCompletionProvider : BindingCompletionProviderBase
    {
        /// <summary>
        /// MEF creates the provider through this constructor and passes the glyph and DotVVM
        /// version services to the base class; this class adds no state of its own.
        /// </summary>
        [ImportingConstructor]
        public CommandBindingCompletionProvider(IGlyphService glyphService, IDotvvmVersionProvider dotvvmVersionProvider) : base(glyphService, dotvvmVersionProvider)
        {
        }

        /// <summary>
        /// Runs the base filtering first, then narrows its output with two BindingCompletionLogic
        /// filters in turn, each working on the previous step's result. No whitelist is passed to
        /// the base call, so that call gets its parameter's default value.
        /// </summary>
        protected override async Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context, IEnumerable<string> whitelistedMembers = null)
        {
            var filteredSuggestions = await base.FilterSuggestionsAsync(suggestions, context);
            filteredSuggestions = BindingCompletionLogic.FilterGlobalNamespacesTypesKeywords(filteredSuggestions);
            filteredSuggestions = BindingCompletionLogic.FilterInjectedServices(filteredSuggestions);

            return filteredSuggestions;
        }
    }

    /// <summary>
    /// Provides completions for dothtml staticCommand bindings.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue,
        "staticCommand")]
    public class StaticCommandBindingCompletionProvider : BindingCompletionProviderBase
    {
        /// <summary>
        /// With no override, staticCommand bindings get exactly the suggestions and filtering that
        /// the base class produces.
        /// </summary>
        [ImportingConstructor]
        public StaticCommandBindingCompletionProvider(IGlyphService glyphService, IDotvvmVersionProvider dotvvmVersionProvider) : base(glyphService, dotvvmVersionProvider)
        {
        }
    }
}
