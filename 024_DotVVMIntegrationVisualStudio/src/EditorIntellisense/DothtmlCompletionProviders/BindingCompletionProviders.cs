/*
 * Four completion providers for binding values, each tied by its attribute to one or two binding
 * names, narrow the suggestions produced by BindingCompletionProviderBase. Every override first
 * calls the base filter and then removes more items, so the base filtering always runs first. The
 * providers differ only in what they remove after that. The staticCommand provider overrides
 * nothing and passes on the base result unchanged.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProviders
{
    /// <summary>
    /// One provider serves both "value" and "controlProperty" bindings, so the two get identical
    /// suggestion lists.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "value", "controlProperty")]
    public class ValueBindingCompletionProvider : BindingCompletionProviderBase
    {
        protected override IEnumerable<SuggestedSymbolInfo> FilterSuggestions(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context)
        {
            // It runs the same namespace/type/keyword filter as the command provider and then adds
            // one more step, FilterMethodMembers. That extra step is the only difference between
            // value-style and command-style suggestions.
            return base.FilterSuggestions(suggestions, context)
                .FilterGlobalNamespacesTypesKeywords()
                .FilterMethodMembers();
        }
    }

    /// <summary>
    /// It is shared by "command" and "controlCommand" bindings.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "command", "controlCommand")]
    public class CommandBindingCompletionProvider : BindingCompletionProviderBase
    {
        protected override IEnumerable<SuggestedSymbolInfo> FilterSuggestions(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context)
        {
            return base.FilterSuggestions(suggestions, context)
                .FilterGlobalNamespacesTypesKeywords();
        }
    }

    /// <summary>
    /// It has no override, so staticCommand bindings receive whatever the base filter returns.
    /// </summary>
    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "staticCommand")]
    public class StaticCommandBindingCompletionProvider : BindingCompletionProviderBase
    {
    }

    [BindingCompletionProvider(DothtmlCompletionType.BindingValue, "resource")]
    public class ResourceBindingCompletionProvider : BindingCompletionProviderBase
    {
        /// <summary>
        /// An item survives if any one of the four checks holds. Every other kind coming from the
        /// base list is dropped.
        /// </summary>
        protected override IEnumerable<SuggestedSymbolInfo> FilterSuggestions(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context)
        {
            // keep ...
            return base.FilterSuggestions(suggestions, context)
                .Where(s => s.SymbolKind == SymbolKind.Namespace // ... namespaces
                    || s.IsImportAlias // ... import aliases
                    || s.IsResourceStringProperty
                    || s.IsResourceClass);
        }
    }
}
