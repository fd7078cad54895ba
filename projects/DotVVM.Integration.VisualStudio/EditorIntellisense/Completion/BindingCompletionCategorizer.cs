/*
 * Sorts a caret position inside a parsed binding into one completion case and passes it to an
 * abstract hook whose return type the subclass chooses. Categorize tests the cases in a fixed
 * order: the opening token, the binding name, the edges of the value, then identifiers inside the
 * value. When more than one case could hold, the earlier test wins. For identifiers it takes the
 * parser node hierarchy at the caret and uses GetCurrentTokens to find the token under the caret
 * and the one before it. If no case matches, it returns default(TResult).
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System.Linq;
using Microsoft.VisualStudio.Text;
using System;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using System.ComponentModel.Design;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.Completion
{
    public abstract class BindingCompletionCategorizer<TResult>
    {
        /// <summary>
        /// Reached only when the last node of the hierarchy at the caret is an identifier node; cbn
        /// is that node.
        /// </summary>
        protected abstract TResult OnIdentifier(ITextSnapshot snapshot, DothtmlBindingNode binding, int position,
            BindingParserNode cbn);

        protected abstract TResult OnValue(ITextSnapshot snapshot, DothtmlBindingNode binding);

        protected abstract TResult OnValueWitespaces(ITextSnapshot snapshot, int position);

        protected abstract TResult OnEmptyValue(ITextSnapshot snapshot, int position);

        protected abstract TResult OnName(ITextSnapshot snapshot, DothtmlBindingNode binding);

        protected abstract TResult OnEmpty(ITextSnapshot snapshot, DothtmlBindingNode binding);

        protected abstract TResult OnBindingOpen(ITextSnapshot snapshot, DothtmlBindingNode binding);

        public TResult Categorize(ITextSnapshot snapshot, DothtmlToken token, DothtmlBindingNode binding, int position)
        {
            // Checked before any position test, so a caret on the open-binding token always goes
            // to OnBindingOpen.
            if (token.Type == DothtmlTokenType.OpenBinding)
            {
                return OnBindingOpen(snapshot, binding);
            }

            // A binding with no name yet and the caret at its very start; InName excludes the
            // start position, so it would not catch this.
            if (IsEmptyStart(binding, position))
            {
                return OnEmpty(snapshot, binding);
            }

            if (InName(binding, position))
            {
                return OnName(snapshot, binding);
            }

            // The value is empty, a separator is present and the caret sits where the value would
            // begin.
            if (IsOnEmptyValueStart(binding, position))
            {
                return OnEmptyValue(snapshot, position);
            }


            // Must come before InValue: every padding position also passes InValue and would
            // otherwise go into identifier analysis.
            if (InValueWhitespaces(binding, position))
            {
                return OnValueWitespaces(snapshot, position);
            }


            if (InValue(binding, position))
            {
                // A null result falls through to default; the last node is the one offered to
                // OnIdentifier, and the first supplies the token list.
                var bindingParserNodes = binding.GetBindingValueHierarchy(position);
                if (bindingParserNodes != null)
                {
                    var cbn = bindingParserNodes.LastOrDefault();
                    var (prevToken, currentToken, relativePosition) =
                        GetCurrentTokens(binding, bindingParserNodes, position);

                    // The token test passes with no tokens, with the caret on an identifier, dot
                    // or open parenthesis, or on an identifier right after a dot or open
                    // parenthesis. It also passes at the start of a token that follows an
                    // identifier. For example, in a+b with the caret at offset 1, the current
                    // token + starts at 1 and the previous token is a.
                    if (
                         cbn is IdentifierNameBindingParserNode && (
                            currentToken is null ||
                            ((currentToken?.Type == BindingTokenType.Identifier ||
                              (prevToken?.Type == BindingTokenType.Identifier && (currentToken?.StartPosition == relativePosition)) ||
                              currentToken?.Type == BindingTokenType.Dot ||
                              (prevToken?.Type == BindingTokenType.Dot && currentToken?.Type == BindingTokenType.Identifier)) ||
                            (currentToken?.Type == BindingTokenType.OpenParenthesis || (prevToken?.Type == BindingTokenType.OpenParenthesis && currentToken?.Type == BindingTokenType.Identifier))
                         )
                        ))
                    {
                        return OnIdentifier(snapshot, binding, position, cbn);
                    }
                }
            }

            return default;
        }

        /// <summary>
        /// Positions are made relative to the value token's start. With the value at 20 and the
        /// caret at 22, and tokens a[0,1) .[1,2) b[2,3), the offset is 2, the current token is b
        /// and the previous one is the dot.
        /// </summary>
        private (BindingToken previous, BindingToken current, int position) GetCurrentTokens(DothtmlBindingNode binding,
            BindingParserNode[] selectedHierarchy, int position)
        {
            var firstNodeTokens = selectedHierarchy.First();

            var bindingPosition = position - binding.ValueNode.ValueToken.StartPosition;
            var currentToken =
                firstNodeTokens.Tokens.SingleOrDefault(t =>
                    t.StartPosition <= bindingPosition && t.EndPosition > bindingPosition);
            // The caret lies past every token, for example at the end of the value, so the last
            // token is used.
            if (currentToken is null)
            {
                currentToken = firstNodeTokens.Tokens.LastOrDefault();
            }

            // With no tokens both are null, which Categorize accepts through its currentToken is
            // null test.
            if (currentToken is null)
                return (null, null, -1);
            var currentIndex = firstNodeTokens.Tokens.IndexOf(currentToken);
            var prevToken = currentIndex > 0 ? firstNodeTokens.Tokens[currentIndex - 1] : null;

            return (prevToken, currentToken, bindingPosition);
        }

        /// <summary>
        /// Inside the value node but not strictly inside its value token, that is, in the padding
        /// around the expression.
        /// </summary>
        private bool InValueWhitespaces(DothtmlBindingNode binding, int position)
        {
            return InValue(binding, position) &&
                   !binding.ValueNode.ValueToken.ContainsPosition(position,
                       TextRangeInclusion.ExcludeStart | TextRangeInclusion.ExcludeEnd);
        }

        private bool InName(DothtmlBindingNode binding, int position)
        {
            // The caret right after the last name character, where one types, is still on the name.
            return binding.NameNode.ContainsPosition(position, TextRangeInclusion.ExcludeStart);
        }

        private bool InValue(DothtmlBindingNode binding, int position)
        {
            return binding.ValueNode.ContainsPosition(position,
                TextRangeInclusion.ExcludeStart | TextRangeInclusion.ExcludeEnd);
        }

        private bool IsOnEmptyValueStart(DothtmlBindingNode binding, int position)
        {
            return binding.ValueNode.Length == 0 &&
                   binding.ValueNode.StartPosition == position &&
                   binding.SeparatorToken.Length != 0;
        }

        private bool IsEmptyStart(DothtmlBindingNode binding, int position)
        {
            return binding.NameNode.Length == 0 &&
                   binding.StartPosition == position;
        }
    }
}
