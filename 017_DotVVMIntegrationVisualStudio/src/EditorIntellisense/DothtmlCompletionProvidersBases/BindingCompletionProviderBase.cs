/*
 * Supplies completion entries for binding values. GetEntriesAsync fetches every suggestion from
 * BindingCompletionLogic for the context and passes them through FilterSuggestionsAsync, which
 * derived providers may override. It then orders the result by Priority and turns each suggestion
 * into a SimpleDothtmlCompletion through CreateCompletions, with a glyph for its symbol kind. Both
 * lookup and filtering run inside profiler tracking scopes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Language.Intellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.Completions;
using DotVVM.Integration.VisualStudio.ExtensionMethods.Vs;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Completion;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Environment;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases
{
    public class BindingCompletionProviderBase : IAsyncDothtmlCompletionProvider
    {
        public IGlyphService GlyphService { get; set; }

        public IDotvvmVersionProvider DotvvmVersionProvider { get; set; }

        /// <summary>
        /// MEF calls this constructor and supplies both services; the public setters allow them to
        /// be replaced afterwards.
        /// </summary>
        [ImportingConstructor]
        public BindingCompletionProviderBase(IGlyphService glyphService, IDotvvmVersionProvider dotvvmVersionProvider)
        {
            GlyphService = glyphService;
            DotvvmVersionProvider = dotvvmVersionProvider;
        }

        /// <summary>
        /// Marks this provider as the one used for binding value completions.
        /// </summary>
        public DothtmlCompletionType CompletionType => DothtmlCompletionType.BindingValue;

        public async Task<IEnumerable<SimpleDothtmlCompletion>> GetEntriesAsync(
            DothtmlCompletionContext context)
        {
            using (Profiler.Track($"{GetType().Name}.GetEntriesAsync()"))
            {
                var bindingSuggestions = await BindingCompletionLogic.GetAllSuggestionsAsync(context, DotvvmVersionProvider);
                var filtered = await FilterSuggestionsAsync(bindingSuggestions, context);
                // The OrderBy and Select are deferred, so CreateCompletions runs only when the
                // caller enumerates the result, after the profiler scope has closed.
                return filtered.OrderBy(info => info.Priority).Select(i => CreateCompletions(i, context.CompletionSession));
            }
        }

        /// <summary>
        /// Filters run innermost first: object members, then enum members, then DotVVM members,
        /// editor-browsable attributes and non-bindable members. Only the first two filters receive
        /// the whitelist.
        /// </summary>
        protected virtual Task<IEnumerable<SuggestedSymbolInfo>> FilterSuggestionsAsync(IEnumerable<SuggestedSymbolInfo> suggestions, DothtmlCompletionContext context, IEnumerable<string> whitelistedMembers = null)
        {
            using (Profiler.Track("FilterSuggestionsAsync"))
            {
                // A null whitelist becomes an empty sequence, so the filters that take it never
                // get null.
                if (whitelistedMembers == null)
                {
                    whitelistedMembers = Enumerable.Empty<string>();
                }
                // The filtering is synchronous; Task.FromResult only wraps it, so that overrides
                // can do asynchronous work.
                return Task.FromResult(
                    BindingCompletionLogic.FilterNonBindable(
                        BindingCompletionLogic.FilterEditorBrowsableAttributes(
                            BindingCompletionLogic.FilterDotvvmMembers(
                                BindingCompletionLogic.FilterEnumMembers(
                                   BindingCompletionLogic.FilterObjectMembers(suggestions, whitelistedMembers)
                                , whitelistedMembers)
                            )
                        )
                    )
                );
            }
        }

        protected SimpleDothtmlCompletion CreateCompletions(
            SuggestedSymbolInfo info, ICompletionSession session)
        {
            var completion = new SimpleDothtmlCompletion(info.Name, info.Name,
                GlyphService.GetGlyph(info.SymbolKind), session, 0, false, 0)
            {
                Description = info.Description,
            };
            completion.SortingPriority = info.Priority;
            // The sign is flipped, so a larger MatchPriority yields a smaller
            // SelectionMatchPriority, for example 3 becomes -3.
            completion.SelectionMatchPriority = -info.MatchPriority;
            // Only method symbols get parentheses completed; properties, fields and other kinds do
            // not.
            completion.CompleteParentheses = info.SymbolKind == Microsoft.CodeAnalysis.SymbolKind.Method;

            return completion;
        }

        /// <summary>
        /// Has nothing to do, because the provider keeps no state that depends on the workspace.
        /// </summary>
        public void OnWorkspaceChanged()
        {
        }
    }
}
