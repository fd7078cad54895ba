/*
 * Supplies completion entries for DotVVM binding expressions in the editor. The synchronous
 * session entry point blocks on an async path that asks the context provider for the parsed tokens
 * and nodes around the caret. That path decides whether the caret is in a binding name or a
 * binding value, and which text span an accepted entry will replace. It then queries only the
 * registered providers whose BindingCompletionProviderAttribute matches that completion type, the
 * binding name and the surrounding element or attribute. Their entries are concatenated, sorted
 * and added as one completion set, and nothing is added when the context is unusable or no entries
 * come back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.WebTools.Languages.Shared.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    /// <summary>
    /// Instances are created per text buffer by BindingCompletionSourceProvider, so these fields
    /// are set once and shared by every completion session on that buffer.
    /// </summary>
    [ContentType("DothtmlBinding")]
    public class BindingCompletionSource : ICompletionSource
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        /// <summary>
        /// Candidate providers in registration order; each is filtered per request by its
        /// BindingCompletionProviderAttribute, and a provider without that attribute is never
        /// queried.
        /// </summary>
        private readonly IAsyncDothtmlCompletionProvider[] asyncDothtmlCompletionProviders;
        /// <summary>
        /// Consulted only for value completions; binding name completion ignores the license state.
        /// </summary>
        private readonly ILicenseFacade licenseFacade;
        /// <summary>
        /// Lets the synchronous AugmentCompletionSession run the async completion path and wait for
        /// it.
        /// </summary>
        private readonly IThreadingService threadingService;

        public BindingCompletionSource(IDothtmlCompletionContextProvider contextProvider, IAsyncDothtmlCompletionProvider[] asyncDothtmlCompletionProviders, ILicenseFacade licenseFacade, IThreadingService threadingService)
        {
            this.contextProvider = contextProvider;
            this.asyncDothtmlCompletionProviders = asyncDothtmlCompletionProviders;
            this.licenseFacade = licenseFacade;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Processes the completion session and adds the available binding completion options to the completion sets.
        /// </summary>
        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            using (Profiler.Track())
            {
                // The editor reads completionSets after this call returns, so the async work is
                // run to completion here instead of adding the set later.
                threadingService.RunBlocking(async () =>
                {
                    await AugmentCompletionSessionAsync(session, completionSets);
                });
            }
        }

        /// <summary>
        /// Updates the completion set with binding completion options
        /// </summary>
        public async Task AugmentCompletionSessionAsync(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            using (Profiler.Track())
            {
                var context = await this.contextProvider.GetContextAsync(session);
                // Returns without adding a set when the context provider reports a problem with
                // the current context.
                if (!context.IsEverythingOk)
                
                    return;
                
                // A negative CurrentTokenIndex means the caret maps to no token, so there is
                // nothing to complete against.
                if (context.Tokens == null || context.CurrentTokenIndex < 0)
                    return;

                // Entries arrive in provider order; the sort below negates SortingPriority so
                // higher priorities come first, e.g. priorities 1, 3, 2 order as 3, 2, 1, with
                // equal priorities ordered by DisplayText.
                var data = await this.GetBindingCompletionsAsync(context);

                // sort the completions
                var list = data.Completions.OrderBy(v => -v.SortingPriority).ThenBy(v => v.DisplayText).ToList();
                // Returning here leaves completionSets untouched when no provider produced
                // entries.
                if (!list.Any())
                    return;

                // Only the Snapshot of this point is used, so the tracking span is created in the
                // snapshot the caret currently belongs to.
                var caretPosition = session.TextView.Caret.Position.BufferPosition - 1;
                // EdgeInclusive lets the span grow as the user keeps typing at its edges, so
                // accepting an entry also replaces characters typed after the session opened.
                var replacementSpan = caretPosition.Snapshot.CreateTrackingSpan(data.InsertionSpan, SpanTrackingMode.EdgeInclusive);


                // create completion set and add it to the list
                var set = new DothtmlCompletionSet(replacementSpan, context, list);
                completionSets.Add(set);
            }
        }
        /// <summary>
        /// Gets the binding completions.
        /// </summary>
        private async Task<CompletionSourceData> GetBindingCompletionsAsync(DothtmlCompletionContext context)
        {
            using (Profiler.Track())
            {
                var currentToken = context.CurrentToken;
                // Null when the caret is not inside a binding; an empty result then makes the
                // caller add no set.
                var currentBinding = context.GetCurrentBinding();
                var currentNode = context.CurrentNode;

                // make sure that is is a dotvvm binding
                if (currentBinding == null)
                    return new CompletionSourceData(new List<SimpleDothtmlCompletion>(), new Span(), false);

                // Stays None only if the final branch matches neither of its inner cases;
                // providers are then picked only when their attribute also declares None, and the
                // span stays the default empty span at zero.
                DothtmlCompletionType completionType = DothtmlCompletionType.None;
                Span insertionSpan = new Span();
                var completionList = new List<SimpleDothtmlCompletion>();

                // get binding name specific completion
                if (currentToken.Type == DothtmlTokenType.DataContextOperator)
                {
                    // binding@ ...
                    insertionSpan = currentBinding.NameNode.ToSpan();
                    // The caret token is the data-context operator, so names are completed and the
                    // whole existing name is replaced.
                    completionType = DothtmlCompletionType.BindingName;
                }
                else if (currentBinding.NameNode.Length == 0 && currentBinding.StartPosition == context.CursorPosition)
                {
                    // @ ...
                    insertionSpan = currentBinding.NameNode.StartPosition.PointToSpan();
                    // The name is empty and the caret is at the binding start, so entries go into
                    // a zero-length span at the name position.
                    completionType = DothtmlCompletionType.BindingName;
                }
                else if (currentNode is DothtmlNameNode || currentBinding.NameNode.EndPosition == context.CursorPosition)
                {
                    // in the binding name
                    insertionSpan = currentBinding.NameNode.ToSpan();
                    // Also matches a caret just after the last name character, e.g. a name
                    // starting at 10 with length 5 and the caret at 15 still completes names,
                    // replacing 10 to 15.
                    completionType = DothtmlCompletionType.BindingName;
                }
                else if (currentBinding.ValueNode.Length == 0 &&
                         currentBinding.ValueNode.StartPosition == context.CursorPosition && currentBinding.SeparatorToken.Length != 0)
                {
                    // ... : (or , or ;) ...
                    insertionSpan = context.CursorPosition.PointToSpan();
                    // A separator exists, but the value is empty and the caret is where the value
                    // would start, so value entries are inserted at the caret.
                    completionType = DothtmlCompletionType.BindingValue;
                }
                else
                {
                    // insert at the cursor if it is in the value node but outside of the value token
                    if (currentNode is DothtmlValueNode && (currentBinding.ValueNode.ValueToken.StartPosition > context.CursorPosition || currentBinding.ValueNode.ValueToken.EndPosition < context.CursorPosition))
                    {
                        completionType = DothtmlCompletionType.BindingValue;
                        insertionSpan = context.CursorPosition.PointToSpan();
                    }

                    // in the binding value
                    else if (currentNode is DothtmlValueNode || currentBinding.ValueNode.EndPosition == context.CursorPosition)
                    {
                        // get the specific value if available
                        insertionSpan = currentBinding.ValueNode.ValueToken.ToSpan();
                        completionType = DothtmlCompletionType.BindingValue;
                        // Parsed binding nodes for the value; when null, the whole value token
                        // remains the replacement span.
                        var hierarchy = context.GetBindingValueHierarchy();
                        if (hierarchy != null)
                        {
                            var lastItem = hierarchy.Last();
                            // Only a trailing identifier narrows the span; its span is relative to
                            // the value token, so it is shifted by the token start, e.g. offset 4
                            // and length 3 in a token starting at 20 give 24 to 27, and a missing
                            // span falls back to a zero-length span at the caret.
                            if (lastItem != null && lastItem is IdentifierNameBindingParserNode)
                            {
                                insertionSpan = lastItem.GetTextSpanOrDefault()?.Shift(currentBinding.ValueNode.ValueToken.StartPosition) ?? context.CursorPosition.PointToSpan();
                            }
                            else
                            {
                                // Any other trailing node returns before providers are queried,
                                // and the empty list makes the caller add no set.
                                return new CompletionSourceData(completionList, insertionSpan, true);
                            }
                        }
                        
                    }
                }

                // if the ":" exists after the binding name, replace it when autocompleting
                if (completionType == DothtmlCompletionType.BindingName && currentBinding.SeparatorToken.Length > 0)
                {
                    // Applies to all three name branches: e.g. a name at 10 with length 5 and a
                    // separator ending at 16 give Span(10, 6), so accepting an entry also replaces
                    // the typed separator.
                    insertionSpan = new Span(currentBinding.NameNode.StartPosition, currentBinding.SeparatorToken.EndPosition - currentBinding.NameNode.StartPosition);
                }

                using (Profiler.Track($"{nameof(GetBindingCompletionsAsync)}().GetEntriesAsync()"))
                {
                    // Providers run one after another, each awaited before the next, and their
                    // entries are appended in provider order with duplicates across providers
                    // kept.
                    var completionProviders = GetBindingCompletionProviders(completionType, currentBinding);
                    foreach (var provider in completionProviders)
                    {
                        using (Profiler.Track($"{nameof(GetBindingCompletionsAsync)}().GetEntriesAsync().{provider.CompletionType}"))
                        {
                            var providerCompletionListTask = await provider.GetEntriesAsync(context);
                            completionList.AddRange(providerCompletionListTask);
                        }
                    }
                }

                return new CompletionSourceData(completionList, insertionSpan, true);
            }
        }

        /// <summary>
        /// Gets the binding completion providers which provide completion entries of the specific completion type.
        /// </summary>
        private List<IAsyncDothtmlCompletionProvider> GetBindingCompletionProviders(DothtmlCompletionType completionType, DothtmlBindingNode bindingNode)
        {
            using (Profiler.Track())
            {
                // Value completions are withheld when unlicensed; name completions still get
                // providers.
                if (completionType == DothtmlCompletionType.BindingValue && licenseFacade.IsLicensed == false)
                {
                    // do not show binding completions if the plugin is not licensed
                    return new List<IAsyncDothtmlCompletionProvider>();
                }
                var list = new List<IAsyncDothtmlCompletionProvider>();

                // get the attribute and element information
                foreach (var cp in this.asyncDothtmlCompletionProviders)
                {
                    var providerType = cp.GetType();
                    using (Profiler.Track($"{nameof(GetBindingCompletionProviders)}() / Provider: {providerType.Name}"))
                    {
                        // Includes inherited attributes; SingleOrDefault throws if a provider type
                        // carries more than one BindingCompletionProviderAttribute.
                        var attr = Profiler.Track(() => providerType.GetCustomAttributes(true).SingleOrDefault(customAttribute => customAttribute is BindingCompletionProviderAttribute)
                                           as BindingCompletionProviderAttribute, $"{nameof(GetBindingCompletionProviders)}() / Provider: {providerType.Name} - resolve attr");
                    
                        if (attr == null) continue;

                        // Matches when the completion type is equal and either BindingNames is
                        // empty, meaning any binding, or one entry equals the binding name
                        // exactly, with case counting.
                        var isCorrectBinding = attr.CompletionType == completionType && (attr.BindingNames.Length == 0 || attr.BindingNames.Any(name => string.Equals(name, bindingNode.Name, StringComparison.InvariantCulture)));
                        // Binding used as an attribute value: element and attribute names and
                        // prefixes must also match, ignoring case, with "*" matching anything.
                        if (bindingNode.ParentNode is DothtmlValueBindingNode)
                        {
                            using (Profiler.Track($"{nameof(GetBindingCompletionProviders)}() / Provider: {providerType.Name} / PART: DothtmlValueBindingNode"))
                            {
                                var attribute = ((DothtmlValueBindingNode)bindingNode.ParentNode).ParentNode as DothtmlAttributeNode;
                                var element = attribute.ParentNode as DothtmlElementNode;
                                if (isCorrectBinding &&
                                    (attr.ElementName == "*" || attr.ElementName.Equals(element.TagName, StringComparison.InvariantCultureIgnoreCase)) &&
                                    (attr.ElementPrefix == "*" || attr.ElementPrefix.Equals(element.TagPrefix, StringComparison.InvariantCultureIgnoreCase)) &&
                                    (attr.AttributeName == "*" || attr.AttributeName.Equals(attribute.AttributeName, StringComparison.InvariantCultureIgnoreCase)) && 
                                    (attr.AttributePrefix == "*" || attr.AttributePrefix.Equals(attribute.AttributePrefix, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    list.Add(cp);
                                }
                                // Once this location is handled, the later location checks are
                                // skipped whether or not the provider matched.
                                continue;
                            }
                        }

                        // Binding placed directly in an element: only the element name and prefix
                        // filters apply, and attribute filters are ignored.
                        if (bindingNode.ParentNode is DothtmlElementNode)
                        {
                            using (Profiler.Track($"{nameof(GetBindingCompletionProviders)}() / Provider: {providerType.Name} / PART: DothtmlElementNode"))
                            {
                                var element = bindingNode.ParentNode as DothtmlElementNode;
                                if (isCorrectBinding &&
                                    (attr.ElementName == "*" || attr.ElementName.Equals(element.TagName, StringComparison.InvariantCultureIgnoreCase)) &&
                                    (attr.ElementPrefix == "*" || attr.ElementPrefix.Equals(element.TagPrefix, StringComparison.InvariantCultureIgnoreCase)))
                                {
                                    list.Add(cp);
                                }
                                continue;
                            }
                        }

                        // Binding at the document root has no element or attribute, so only the
                        // type and name check decides.
                        if (bindingNode.ParentNode is DothtmlRootNode)
                        {
                            using (Profiler.Track($"{nameof(GetBindingCompletionProviders)}() / Provider: {providerType.Name} / PART: DothtmlRootNode"))
                            {
                                if (isCorrectBinding)
                                {
                                    list.Add(cp);
                                }

                                continue;
                            }
                        }

                        // A parent of any other kind throws with the parent's token text in the
                        // message; this is reached per provider after its attribute check, so only
                        // when some provider carries the attribute.
                        throw new Exception("Completion internal error: Unexpected binding location: " + string.Join("", bindingNode.ParentNode.Tokens.Select(token => token.Text)));
                    }
                }
                // Keeps the order of asyncDothtmlCompletionProviders, which is the order the
                // providers are later queried in.
                return list;
            }
        }

        /// <summary>
        /// The source holds nothing of its own that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
