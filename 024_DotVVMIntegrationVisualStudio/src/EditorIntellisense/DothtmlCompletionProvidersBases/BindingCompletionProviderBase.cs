/*
 * Produces completions for binding values. All suggestions come from the shared binding logic and
 * pass through an overridable filter. They are then ordered by ascending priority and mapped to
 * completions carrying description, sorting and match priorities, and a method flag.
 */
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Language.Intellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public class BindingCompletionProviderBase : IDothtmlCompletionProvider
    {
        /// <summary>
        /// Set by a MEF property import; CreateCompletions uses it, so it must be set before
        /// GetEntries runs.
        /// </summary>
        [Import]
        public IGlyphService GlyphService { get; set; }

        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingValue;

        public IEnumerable<SimpleDothtmlCompletion> GetEntries(DothtmlCompletionContext context)
        {
            var suggestions = BindingCompletionLogic.GetAllSuggestions(context);
            return FilterSuggestions(suggestions, context)
                .OrderBy(info => info.Priority)
                .Select(i => CreateCompletions(i, context.CompletionSession));
        }

        /// <summary>
        /// The default filter runs three extension filters in turn; derived classes can override it
        /// to change which suggestions survive.
        /// </summary>
        protected virtual IEnumerable<SuggestedSymbolInfo> FilterSuggestions(IEnumerable<SuggestedSymbolInfo> suggestions,
            DothtmlCompletionContext context)
            => suggestions.FilterObjectMembers().FilterDotvvmMembers().FilterNonBindable();

        /// <summary>
        /// MatchPriority is negated, so a symbol with MatchPriority 3 gets SelectionMatchPriority
        /// -3; parentheses are completed only for methods.
        /// </summary>
        protected SimpleDothtmlCompletion CreateCompletions(SuggestedSymbolInfo info, ICompletionSession session) => new SimpleDothtmlCompletion(info.Name, info.Name, GlyphService.GetGlyph(info.SymbolKind), session, schemaSpecificCommit: false)
        {
            Description = info.Description,
            SortingPriority = info.Priority,
            SelectionMatchPriority = -info.MatchPriority,
            CompleteParentheses = info.SymbolKind == SymbolKind.Method
        };

        public void OnWorkspaceChanged()
        {
        }
    }
}
