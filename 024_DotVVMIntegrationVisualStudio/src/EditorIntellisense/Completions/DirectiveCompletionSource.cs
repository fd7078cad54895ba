/*
 * Supplies completion items while the caret is inside a DotVVM directive. AugmentCompletionSession
 * gets a context for the session and stops early when the context is not usable.
 * GetDirectiveCompletions then decides whether the caret is on the directive name or on its value,
 * and picks the text range that a chosen item will replace. It gathers entries only from the
 * imported providers whose metadata matches that completion type and directive name. The entries
 * are sorted and handed to the editor as a DothtmlCompletionSet that tracks the replacement range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor.Completion;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completions
{
    [ContentType("DothtmlDirective")]
    public class DirectiveCompletionSource : ICompletionSource
    {
        private readonly IDothtmlCompletionContextProvider contextProvider;
        /// <summary>
        /// Lazy entries mean a provider is only built when GetDirectiveCompletionProviders reads
        /// its Value, which happens only after its metadata matches.
        /// </summary>
        private readonly Lazy<IDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>[] completionProviders;


        public DirectiveCompletionSource(
            IDothtmlCompletionContextProvider contextProvider,
            IEnumerable<Lazy<IDothtmlCompletionProvider, IDirectiveCompletionProviderAttribute>> completionProviders)
        {
            this.contextProvider = contextProvider;
            // The sequence is copied once here, so each session walks the same array and does not
            // re-run the import enumeration.
            this.completionProviders = completionProviders.ToArray();
        }

        public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
        {
            var context = contextProvider.GetContext(session);
            if (!context.IsEverythingOk)
            {
                return;
            }
            // Without tokens or a valid token index there is no current token to classify, so no
            // set is offered.
            if (context.Tokens == null || context.CurrentTokenIndex < 0)
            {
                return;
            }
            TextRange completionReplacement;
            bool discardHtmlCompletions;
            // A negated key sorts the highest SortingPriority first, and ties are broken by
            // DisplayText: priorities 5 and 0 give the 5 first.
            var completion = GetDirectiveCompletions(context, out completionReplacement, out discardHtmlCompletions)
                .OrderBy(v => -v.SortingPriority)
                .ThenBy(v => v.DisplayText);
            // A set is added only if items exist and a range was chosen. When no branch in
            // GetDirectiveCompletions matched, items fetched for type None are dropped here
            // because the range stays null.
            if (completion.Count() > 0 && completionReplacement != null)
            {
                // An EdgeInclusive span grows as the user types at either edge, so the whole typed
                // word stays the applicable span.
                var completionSet = new DothtmlCompletionSet(
                        session.TextView.TextBuffer.CurrentSnapshot.CreateTrackingSpan(completionReplacement.ToSpan(),
                            SpanTrackingMode.EdgeInclusive),
                        context,
                        completion
                    );
                completionSets.Add(completionSet);
            }
        }

        /// <summary>
        /// textRange is set only by a branch that recognises the caret position. If no branch
        /// matches, it stays null and the caller discards the list.
        /// </summary>
        private List<SimpleDothtmlCompletion> GetDirectiveCompletions(DothtmlCompletionContext context,
            out TextRange textRange, out bool discardHtmlCompletions)
        {
            var token = context.CurrentToken;
            var currentDirective = context.GetCurrentDirective();
            var currentNode = context.CurrentNode;

            DothtmlCompletionType type = DothtmlCompletionType.None;
            textRange = null;
            if (currentDirective == null)
            {
                discardHtmlCompletions = false;
                return new List<SimpleDothtmlCompletion>();
            }
            discardHtmlCompletions = true;

            if (token.Type == DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlTokenType.DirectiveName) // @inherits
            {
                // The caret is on the name token, so the range starts at the name node and spans
                // the name token's length.
                textRange = new TextRange(currentDirective.NameNode.StartPosition, currentDirective.NameNode.NameToken.Length);
                type = DothtmlCompletionType.DirectiveName;
            }
            else if (currentNode is DothtmlNameNode) // @ii|nherits
            {
                var nameToken = (currentNode as DothtmlNameNode).NameToken;
                textRange = new TextRange(nameToken.StartPosition, nameToken.Length);
                type = DothtmlCompletionType.DirectiveName;
            }
            else if (currentDirective.NameNode.StartPosition + currentDirective.NameNode.Length == context.CursorPosition &&
                currentDirective.NameNode.WhitespacesAfter.All(whitespace => whitespace.Length == 0)) // @inherits |
            {
                // The caret sits right at the end of the name and no whitespace after it has any
                // length (an empty list also passes). The whole name node is then replaced.
                textRange = new TextRange(currentDirective.NameNode.StartPosition, currentDirective.NameNode.Length);
                type = DothtmlCompletionType.DirectiveName;
            }
            else if (currentNode is DothtmlValueTextNode) // @inherits abc|
            {
                type = DothtmlCompletionType.DirectiveValue;
                // Only an "import" directive, matched case-insensitively, is parsed into a binding
                // hierarchy at the caret. Other directives replace their whole value.
                var importDirectiveHierarchy = currentDirective.NameNode.NameToken.Text.Equals("import", System.StringComparison.OrdinalIgnoreCase)
                    ? currentDirective.GetImportDirectiveHierarchy(context.CursorPosition)
                    : null;
                if (importDirectiveHierarchy != null)
                {
                    // For imports, only the identifier under the caret is replaced. A null range
                    // means no completions at all.
                    textRange = DecideTextRange(currentDirective, importDirectiveHierarchy);
                    if (textRange == null)
                    {
                        return new List<SimpleDothtmlCompletion>();
                    }
                }
                else
                {
                    textRange = new TextRange(currentDirective.ValueNode.ValueToken.StartPosition, currentDirective.ValueNode.ValueToken.Length);
                }
            }

            var items = GetDirectiveCompletionProviders(type, currentDirective).SelectMany(p => p.GetEntries(context)).ToList();

            if (type == DothtmlCompletionType.DirectiveName)
            {
                // For name completions, the whitespace that already follows the name is folded
                // into the range, and each insertion ends with exactly that whitespace. Example: a
                // trail of "  " and item "viewModel " give "viewModel  ", and a range of length 8
                // grows to 10.
                var trail = string.Concat(currentDirective.NameNode.WhitespacesAfter.Select(w => w.Text));
                if (trail.Length > 0)
                {
                    textRange = new TextRange(textRange.Start, textRange.Length + trail.Length);
                    foreach (var item in items)
                    {
                        item.InsertionText = item.InsertionText.TrimEnd() + trail;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// The identifier span is relative to the value token, so it is shifted into buffer
        /// positions: a value starting at 8 with an identifier at 4, length 3, gives start 12,
        /// length 3. An empty hierarchy or a non-identifier last node gives null.
        /// </summary>
        static TextRange DecideTextRange(DothtmlDirectiveNode directive, BindingParserNode[] importDirectiveHierarchy)
        {
            var lastParserNode = importDirectiveHierarchy.LastOrDefault();
            if (lastParserNode == null)
            {
                return null;
            }
            if (lastParserNode is IdentifierNameBindingParserNode)
            {
                var span = lastParserNode.GetTextSpan().Shift(directive.ValueNode.ValueToken.StartPosition);
                return new TextRange(span.Start, span.Length);
            }
            return null;
        }

        public IEnumerable<IDothtmlCompletionProvider> GetDirectiveCompletionProviders(DothtmlCompletionType completionType, DothtmlDirectiveNode directiveNode)
        {
            foreach (var p in completionProviders)
            {
                var meta = p.Metadata;
                if (meta != null && meta.CompletionType == completionType)
                {
                    // "*" matches every directive. Any other name must equal directiveNode.Name
                    // exactly, case included.
                    if (meta.DirectiveName == "*" || meta.DirectiveName == directiveNode.Name)
                    {
                        yield return p.Value;
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
