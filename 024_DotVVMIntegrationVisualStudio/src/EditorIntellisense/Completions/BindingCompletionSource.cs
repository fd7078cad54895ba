/*
 * Supplies completion entries for binding expressions in Dothtml markup to the editor's completion
 * session. AugmentCompletionSession gets a context for the session and passes it to
 * GetBindingCompletions. That method decides whether the caret is on the binding name or the
 * binding value, and computes the buffer span that a chosen entry will replace.
 * GetBindingCompletionProviders then keeps only the injected providers whose
 * BindingCompletionProviderAttribute checks accept this binding and kind, and their entries are
 * merged. The merged entries are sorted and added as one completion set that tracks that span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    [ContentType("DothtmlBinding")]
    public class BindingCompletionSource : ICompletionSource, IDisposable
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        /// <summary>
        /// Holds every injected provider; they are filtered again on each request, so the array
        /// itself never changes.
        /// </summary>
        private readonly IDothtmlCompletionProvider[] completionProviders;
        private readonly ILicenseFacade licenseFacade;

        public BindingCompletionSource(IDothtmlCompletionContextProvider contextProvider, IDothtmlCompletionProvider[] completionProviders,
            ILicenseFacade licenseFacade)
        {
            this.contextProvider = contextProvider;
            this.completionProviders = completionProviders;
            this.licenseFacade = licenseFacade;
        }

        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            var context = contextProvider.GetContext(session);

            // Returning without adding a set leaves the session to the other completion sources.
            if (!context.IsEverythingOk)
            {
                return;
            }

            // A token at the caret is required; a negative index means the caret is on no token.
            if (context.Tokens == null || context.CurrentTokenIndex < 0)
            {
                return;
            }

            var entries = GetBindingCompletions(context, out var insertionSpan, out var discardHtmlCompletions);

            // Negating the priority sorts higher priorities first, so 10 comes before 5; entries
            // with equal priority are ordered by display text.
            var orderedEntries = entries
                .OrderBy(v => -v.SortingPriority)
                .ThenBy(v => v.DisplayText);

            // The ordered sequence is lazy, so Count runs the sort and every provider query; when
            // it finds nothing, no empty set is added.
            if (orderedEntries.Count() > 0)
            {
                // Only the Snapshot of this point is used, so the tracking span is created on the
                // caret's current snapshot.
                var caretPos = session.TextView.Caret.Position.BufferPosition - 1;
                // The span is EdgeInclusive, so it grows while the user types at its edges.
                var set = new DothtmlCompletionSet(caretPos.Snapshot.CreateTrackingSpan(insertionSpan, SpanTrackingMode.EdgeInclusive), context, orderedEntries);
                completionSets.Add(set);
            }
        }

        /// <summary>
        /// Returns no entries and allows HTML completions when the caret is outside a binding;
        /// inside a binding, HTML completions are discarded and the replaced span depends on where
        /// the caret sits.
        /// </summary>
        private List<SimpleDothtmlCompletion> GetBindingCompletions(DothtmlCompletionContext context, out Span insertionSpan, out bool discardHtmlCompletions)
        {
            var token = context.CurrentToken;
            var binding = context.GetCurrentBinding();
            var node = context.CurrentNode;
            var completionType = DothtmlCompletionType.None;
            insertionSpan = new Span();

            if (binding == null)
            {
                discardHtmlCompletions = false;
                return new List<SimpleDothtmlCompletion>();
            }
            else
            {
                discardHtmlCompletions = true;
            }

            //When binding is not empty {{binding }} and we are inserting a new binding.
            if (token.Type == DothtmlTokenType.DataContext)
            {
                insertionSpan = new Span(binding.NameNode.StartPosition, binding.NameNode.Length);
                completionType = DothtmlCompletionType.BindingName;
            }
            //We are in empty braces string {{...}} and we are typing now binding.
            else if (binding.NameNode.Length == 0 && binding.StartPosition == context.CursorPosition)
            {
                insertionSpan = new Span(binding.NameNode.StartPosition, 0);
                completionType = DothtmlCompletionType.BindingName;
            }
            //We are typing binding name or inserting after the binding name.
            else if (node is DothtmlNameNode || binding.NameNode.StartPosition + binding.NameNode.Length == context.CursorPosition)
            {
                insertionSpan = new Span(binding.NameNode.StartPosition, binding.NameNode.Length);
                completionType = DothtmlCompletionType.BindingName;
            }
            //binding value will be inserted right after the separator
            else if (binding.ValueNode.Length == 0 && binding.ValueNode.StartPosition == context.CursorPosition && binding.SeparatorToken.Length != 0)
            {
                insertionSpan = new Span(context.CursorPosition, 0);
                completionType = DothtmlCompletionType.BindingValue;
            }
            else
            {
                //We are at empty binding value { name: } and we are typing value.
                if (node is DothtmlValueNode && (binding.ValueNode.ValueToken.StartPosition > context.CursorPosition || binding.ValueNode.ValueToken.StartPosition + binding.ValueNode.ValueToken.Length < context.CursorPosition))
                {
                    completionType = DothtmlCompletionType.BindingValue;
                    insertionSpan = new Span(context.CursorPosition, 0);
                }
                //We are typing binding value or inserting after the binding value.
                else if (node is DothtmlValueNode || binding.ValueNode.StartPosition + binding.ValueNode.Length == context.CursorPosition)
                {
                    insertionSpan = new Span(binding.ValueNode.ValueToken.StartPosition, binding.ValueNode.ValueToken.Length);
                    completionType = DothtmlCompletionType.BindingValue;
                    // Node spans in the hierarchy are relative to the value token, so Shift moves
                    // them into buffer positions. A value token at 20 with an identifier at offset
                    // 4 of length 3 gives the span (24,3).
                    var bindingHiearchy = context.GetBindingValueHierarchy();
                    if (bindingHiearchy != null)
                    {
                        var lastElement = bindingHiearchy.Last();
                        if (lastElement != null && lastElement is IdentifierNameBindingParserNode)
                        {
                            insertionSpan = lastElement.GetTextSpan().Shift(binding.ValueNode.ValueToken.StartPosition);
                        }
                        else
                        {
                            // A last node that is not an identifier gives no completions at all.
                            return new List<SimpleDothtmlCompletion>();
                        }
                    }
                }
            }

            // With a separator present, a name entry replaces the name through the separator. A
            // name starting at 2 and a separator ending at 8 give the span (2,6).
            if (completionType == DothtmlCompletionType.BindingName &&
                binding.SeparatorToken.Length > 0)
            {
                insertionSpan = new Span(binding.NameNode.StartPosition, binding.SeparatorToken.EndPosition - binding.NameNode.StartPosition);
            }

            // Entries from all matching providers are concatenated in the order the providers were
            // injected.
            return GetBindingCompletionProviders(completionType, binding).SelectMany(p => p.GetEntries(context)).ToList();
        }
                
        /// <summary>
        /// GetCustomAttributes returns an empty sequence when there are none, so a provider without
        /// the attribute passes the check and is yielded. The iterator is lazy and runs again each
        /// time it is enumerated.
        /// </summary>
        public IEnumerable<IDothtmlCompletionProvider> GetBindingCompletionProviders(
            DothtmlCompletionType completionType, DothtmlBindingNode bindingNode)
        {
            foreach (var provider in completionProviders)
            {
                var providerType = provider.GetType();
                
                var attrs = providerType.GetCustomAttributes<BindingCompletionProviderAttribute>();

                if (attrs != null)
                {
                    var validationPassed = true;
                    foreach (var attr in attrs)
                    {
                        // Every attribute on the provider must accept the node and kind; the first
                        // rejection excludes the provider.
                        if (!attr.IsValid(attr, bindingNode, completionType))
                        {
                            validationPassed = false;
                            break;
                        }
                    }

                    if (validationPassed)
                    {
                        yield return provider;
                    }
                }
            }
        }

        #pragma warning disable 1591
        #region IDisposable

        /// <summary>
        /// Holds no resources, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {

        }

        #endregion
    }
}
