/*
 * Range arithmetic for editor code. It updates a token after an edit and tests whether a position
 * or range lies inside a range under a chosen boundary rule. It also builds, shifts and compares
 * ranges, trims whitespace from a binding's range, and formats ranges as text.
 */
using System;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    [SuppressMessage(
        category: "StyleCop.CSharp.LayoutRules",
        checkId: "SA1519:BracesMustNotBeOmittedFromMultiLineChildStatement",
        Justification = "StyleCop does not recognize new 7.3 switch in next scope expression.")]
    [SuppressMessage(
        category: "StyleCop.CSharp.SpacingRules",
        checkId: "SA1028:CodeMustNotContainTrailingWhitespace",
        Justification = "StyleCop does not recognize new 7.3 ReadonlySpan<T> usage.")]
    public static class TextRangeExtensions
    {
        #region ----------------- public -----------------
        /// <summary>
        /// oldRange must lie inside the token's text, or Remove throws. Length changes only by
        /// delta, so it matches Text only when delta equals the insertion length minus
        /// oldRange.Length. Example: a token at 10 with text "abcdef", oldRange 12/len 2, insertion
        /// "XYZ" and delta 1 gives "abXYZef" with length 7.
        /// </summary>
        public static void Update(this DothtmlToken token, ITextRange oldRange, string insertionText, int delta)
        {
            var relativeStart = oldRange.StartPosition - token.StartPosition;
            var tokenTextWithoutEditedRange = token.Text.Remove(relativeStart, oldRange.Length);
            token.Text = tokenTextWithoutEditedRange.Insert(relativeStart, insertionText);
            token.Length += delta;
        }

        /// <summary>
        /// The mode picks which endpoints count; the default Start treats the range as
        /// start-inclusive, end-exclusive. For a range 5..8, position 5 passes and 8 fails under
        /// Start; under End, 5 fails and 8 passes.
        /// </summary>
        public static bool ContainsPosition(this ITextRange range, int position,
            TextRangeInclusion rangeInclusion = TextRangeInclusion.Start)
        {
            var strictlyInRange = range.StartPosition < position && position < range.EndPosition;
            var isStart = range.StartPosition == position;
            var isEnd = range.EndPosition == position;

            switch (rangeInclusion)
            {
                case TextRangeInclusion.Start:
                    return strictlyInRange || isStart;
                case TextRangeInclusion.End:
                    return strictlyInRange || isEnd;
                case TextRangeInclusion.StartAndEnd:
                    return strictlyInRange || isStart || isEnd;
                case TextRangeInclusion.InnerOnly:
                    return strictlyInRange;
                default:
                    // Enum values outside the four cases, such as cast integers, throw.
                    throw new InvalidOperationException("Unexpected enum value");
            }
        }

        /// <summary>
        /// The end of the range may lie exactly at this range's end, since both ends are
        /// exclusive.
        /// </summary>
        public static bool ContainsRange(this ITextRange token, ITextRange range)
        {
            // The start check uses the default rule, so for this range 5..10, the range 7..10 is
            // contained but 10..10 is not.
            return token.ContainsPosition(range.StartPosition) && token.ContainsPosition(range.EndPosition, TextRangeInclusion.StartAndEnd);
        }

        /// <summary>
        /// Length is end minus start; for example, (4, 9) gives start 4 and length 5.
        /// </summary>
        public static TextRange RangeFromBounds(int start, int end)
        {
            return new TextRange(start, end - start);
        }

        /// <summary>
        /// Moves only the start; for example, 2/len 3 offset by 10 gives 12/len 3.
        /// </summary>
        public static TextRange Offset(this ITextRange range, int offset)
        {
            return new TextRange(offset + range.StartPosition, range.Length);
        }

        /// <summary>
        /// Compares only start and length, not the concrete type.
        /// </summary>
        public static bool RangeEquals(this ITextRange first, ITextRange second)
        {
            return first.StartPosition == second.StartPosition &&
                first.Length == second.Length;
        }

        /// <summary>
        /// Copies the position and length into a concrete TextRange.
        /// </summary>
        public static TextRange ToTextRange(this ITextRange range)
        {
            return new TextRange(range.StartPosition, range.Length);
        }

        // ignores whitespaces around binding expression,
        public static TextRange ToTrimmedTextRange(this BindingParserNode node)
        {
            //if binding is empty {value: }
            var tokensWithoutWhiteSpaces = node.Tokens
                .Where(t => t.Type != BindingTokenType.WhiteSpace)
                .ToList();

            // With no tokens, or only whitespace tokens, the node's full range is returned
            // unchanged.
            if (!tokensWithoutWhiteSpaces.Any())
            {
                return new TextRange(node.StartPosition, node.Length);
            }

            // Spans from the first non-whitespace token's start to the last one's end, so
            // whitespace between them stays inside the range.
            var start = tokensWithoutWhiteSpaces.First().StartPosition;
            var end =
                tokensWithoutWhiteSpaces.Last().EndPosition;

            return TextRange.FromBounds(start, end);
        }

        /// <summary>
        /// The half-open bracket marks the end as exclusive; for example, start 3 and end 7 print
        /// "[3 - 7)".
        /// </summary>
        public static string Repr(this TextRange t)
        {
            return $"[{t.StartPosition} - {t.EndPosition})";
        }
        #endregion ----------------- public -----------------
    }
}
