/*
 * Supplies completion entries for DotVVM directive lines, the "DothtmlDirective" content type. The
 * editor calls AugmentCompletionSession synchronously, and it blocks on an async path. That path
 * gets a completion context, decides whether the cursor is on a directive name or inside a
 * directive value, picks the span to replace, and asks every matching provider for entries.
 * Results are sorted and wrapped in a DothtmlCompletionSet bound to a tracking span over that
 * range. A provider matches on the completion type in its metadata and on its directive name,
 * where "*" matches any directive.
 */
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{

    [ContentType("DothtmlDirective")]
    public class DirectiveCompletionSource : ICompletionSource
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        private readonly IThreadingService threadingService;
        /// <summary>
        /// Copied into an array once, at construction. The Lazy wrapper delays creating each
        /// provider until its metadata matches a request in GetDirectiveCompletionProviders.
        /// </summary>
        private readonly Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>[] completionProviders;

        public DirectiveCompletionSource(IDothtmlCompletionContextProvider contextProvider, IEnumerable<Lazy<IAsyncDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> completionProviders, IThreadingService threadingService)
        {
            this.contextProvider = contextProvider;
            this.threadingService = threadingService;
            this.completionProviders = completionProviders.ToArray();
        }

        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            // The completion-source interface is synchronous, so the async work runs to completion
            // before this returns; completionSets must be filled by then.
            threadingService.RunBlocking(async () =>
            {
                await AugmentCompletionSessionAsync(session, completionSets);
            });
        }

        private async Task AugmentCompletionSessionAsync(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            var context = await contextProvider.GetContextAsync(session);
            if (!context.IsEverythingOk)
            {
                return; //if there is something wrong (html syntax error, .NET analysis error) just skip
            }
            // With no tokens or a negative token index there is no current token to classify, and
            // GetDirectiveCompletionsAsync reads context.CurrentToken directly.
            if (context.Tokens == null || context.CurrentTokenIndex < 0)
            {
                return;
            }
            var result = await GetDirectiveCompletionsAsync(context);

            // Negating the priority puts higher priorities first: priorities 5 and 0 become -5 and
            // 0, so the 5 entry leads. Ties are ordered by DisplayText.
            var sortedCompletions = result.Completions.OrderBy(v => -v.SortingPriority).ThenBy(v => v.DisplayText);

            if (sortedCompletions.Count() > 0)
            {
                // A default span (start 0, length 0) means no range was chosen, for example when
                // the cursor fits none of the cases or the value hierarchy is empty. No set is
                // added then, even if completions exist.
                if (result.InsertionSpan != default(Span))
                {
                    // EdgeInclusive lets the tracked span grow as the user types at either end.
                    var dothSet = new DothtmlCompletionSet(
                        session.TextView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(result.InsertionSpan, SpanTrackingMode.EdgeInclusive),
                        context,
                        sortedCompletions);
                    
                    completionSets.Add(dothSet);
                }
            }
        }

        /// <summary>
        /// Main method that analyzes the current hierarchy and provides the list of completions.
        /// </summary>
        private async Task<CompletionSourceData> GetDirectiveCompletionsAsync(DothtmlCompletionContext context)
        {
            var token = context.CurrentToken;
            var directive = context.GetCurrentDirective();
            var node = context.CurrentNode;

            var completionType = DothtmlCompletionType.None;
            // textRange stays default when none of the branches below apply, and the caller then
            // drops the set. completionType also stays None, so only providers registered for None
            // are asked.
            var textRange = default(Span);

            if (directive is null)
            {
                // With no directive at the cursor, an empty list and a default span are returned,
                // and the caller adds nothing.
                return new CompletionSourceData(new List<SimpleDothtmlCompletion>(), textRange, false);
            }

            var providers = new List<IAsyncDothtmlCompletionProvider>();
            var discardHtmlCompletions = true;

            // find out the current node type and position
            if (token.Type == DothtmlTokenType.DirectiveName)
            {
                // plain directive name (@viewmodel|)
                textRange = new Span(directive.NameNode.StartPosition, directive.NameNode.NameToken.Length);
                completionType = DothtmlCompletionType.DirectiveName;
            }
            else if (node is DothtmlNameNode nameNode)
            {
                // directive name with whitespace in the middle of editing
                // for example: "@ viewmodel", but the suggestions are the same as in plain directive name
                var cnNameToken = (node as DothtmlNameNode).NameToken;
                // Here the span comes from the name token under the cursor, not from the
                // directive's NameNode.
                textRange = new Span(cnNameToken.StartPosition, cnNameToken.Length);
                completionType = DothtmlCompletionType.DirectiveName;
            }
            else if (directive.NameNode.StartPosition + directive.NameNode.Length == context.CursorPosition && directive.NameNode.WhitespacesAfter.All(whitespace => whitespace.Length == 0))
            {
                // directive name with whitespace in the middle of editing
                textRange = new Span(directive.NameNode.StartPosition, directive.NameNode.Length);
                // Reached when the cursor sits exactly at the end of the name node and every
                // whitespace after it is empty. The whole name node is replaced.
                completionType = DothtmlCompletionType.DirectiveName;
            }
            else if (node is DothtmlValueTextNode)
            {
                // inside value
                completionType = DothtmlCompletionType.DirectiveValue;
                // Only import and service directives yield a hierarchy; for any other directive,
                // the whole value token is replaced.
                var importHierarchy = GetDirectiveHierarchy(context, directive);
                if (importHierarchy != null)
                {
                    textRange = DecideTextRange(directive, importHierarchy, context.CursorPosition);
                }
                else
                {
                    textRange = new Span(directive.ValueNode.ValueToken.StartPosition, directive.ValueNode.ValueToken.Length);
                }
            }

            // add providers for the directives
            var completionExtensions = GetDirectiveCompletionProviders(completionType, directive);
            providers.AddRange(completionExtensions);

            // compute completions
            var completionList = new List<SimpleDothtmlCompletion>();
            foreach (var provider in providers)
            {
                // Providers are awaited one after another, and their entries are appended in
                // provider order; sorting happens in the caller.
                var providerCompletions = await provider.GetEntriesAsync(context);
                completionList.AddRange(providerCompletions);
            }

            // enable completions to be on one line
            if (completionType == DothtmlCompletionType.DirectiveName)
            {
                // Whitespace after the name is folded into the replacement. The span grows by its
                // length, and each insertion text is trimmed and gets the same whitespace
                // appended. Example: a name at 1 with length 9, followed by one space, gives a
                // span of length 10, and the insertion "viewmodel " keeps the user's space.
                var foundWhitespaces = string.Concat(directive.NameNode.WhitespacesAfter.Select(w => w.Text));
                if (foundWhitespaces.Length > 0)
                {
                    textRange = new Span(textRange.Start, textRange.Length + foundWhitespaces.Length);
                    foreach (var completion in completionList)
                    {
                        completion.InsertionText = completion.InsertionText.TrimEnd() + foundWhitespaces;
                    }
                }
            }

            return new CompletionSourceData(completionList, textRange, discardHtmlCompletions);
        }

        /// <summary>
        /// Gets the namespace-class or service path hierarchy from the specified position.
        /// </summary>
        private static BindingParserNode[] GetDirectiveHierarchy(DothtmlCompletionContext context, DothtmlDirectiveNode directive)
        {
            // "import" is compared case-insensitively on the name token text, while "service" is
            // compared ordinally and case-sensitively on directive.Name.
            if (string.Equals(directive.NameNode.NameToken.Text, "import", StringComparison.OrdinalIgnoreCase))
            {
                return directive.GetImportDirectiveHierarchy(context.CursorPosition);
            }
            else if (string.Equals(directive.Name, "service"))
            {
                return directive.GetServiceDirectiveHierarchy(context.CursorPosition);
            }
            else
            {
                return null;
            }
        }

        private static Span DecideTextRange(DothtmlDirectiveNode directive, BindingParserNode[] importDirectiveHierarchy, int cursorPosition)
        {
            // An empty hierarchy gives a default span, which the caller treats as no completion
            // set.
            var lastNode = importDirectiveHierarchy.LastOrDefault();
            if (lastNode is null)
            {
                return default; // we need at least single node to complete after
            }
            if(lastNode is IdentifierNameBindingParserNode)
            {
                // The identifier span is relative to the value text, so it is shifted by the value
                // token start into buffer positions. Example: a value starting at 8 and an
                // identifier at 6 with length 3 give 14..17. With no span, a zero-length span at
                // the cursor is used.
                var range = lastNode.GetTextSpanOrDefault()?.Shift(directive.ValueNode.ValueToken.StartPosition) ?? cursorPosition.PointToSpan();
                return new Span(range.Start, range.Length);
            }
            else
            {
                // After a non-identifier node, such as a separator, nothing is replaced and text
                // is inserted at the cursor.
                return new Span(cursorPosition, 0); // nothing to replace, just insert
            }
        }
        // get all directive-providers that responds to the completion
        public IEnumerable<IAsyncDothtmlCompletionProvider> GetDirectiveCompletionProviders(DothtmlCompletionType completionType, DothtmlDirectiveNode directiveNode)
        {
            foreach (var completionProvider in completionProviders)
            {
                var directiveMetadata = completionProvider.Metadata;
                // A provider is skipped if it has no metadata or a different completion type.
                // Otherwise its directive name must be "*" or equal directiveNode.Name exactly.
                if (directiveMetadata == null || directiveMetadata.CompletionType != completionType)
                {
                    continue;
                }
                else if (directiveMetadata.DirectiveName == "*" || directiveMetadata.DirectiveName == directiveNode.Name)
                {
                    yield return completionProvider.Value;
                }
            }
        }

        /// <summary>
        /// Holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
