using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    /// <summary>
    /// Contains extension methods for `ITextRange` or `T : ITextRange` objects.
    /// </summary>
    public static class TextRangeExtensions
    {
        /// <summary>
        /// Updates the specified token according to text replacement in the containing document. 
        /// </summary>
        /// <param name="token">The token.</param>
        /// <param name="oldRange">The old range which is going to be replaced by the insertion text</param>
        /// <param name="insertionText">The insertion text.</param>
        /// <param name="delta">Offset of the containing range</param>
        public static void Update(this DothtmlToken token, ITextRange oldRange, string insertionText, int delta)
        {
            // we need to adjust the position within the token's value, so calculate the relative position within it
            var relativeStart = oldRange.StartPosition - token.StartPosition;
            // remove the old text from the token's value
            var text = token.Text.Remove(relativeStart, oldRange.Length);
            // insert the new text
            token.Text = text.Insert(relativeStart, insertionText);
            // update the length
            token.Length += delta;
        }

        /// <summary>
        /// Checks whether current range contains specified range
        /// </summary> 
        public static bool ContainsPosition(this ITextRange range, int position, TextRangeInclusion rangeInclusion = TextRangeInclusion.Start)
        {
            // The start is inclusive and the end exclusive by default, matching half-open ranges
            // such as [5, 10).
            bool isInside = range.StartPosition < position && position < range.EndPosition;
            bool isStart = range.StartPosition == position;
            bool isEnd = range.EndPosition == position;

            switch (rangeInclusion)
            {
                case TextRangeInclusion.Start:
                    return isInside || isStart;
                case TextRangeInclusion.End:
                    return isInside || isEnd;
                case TextRangeInclusion.StartAndEnd:
                    return isInside || isStart || isEnd;
                case TextRangeInclusion.InnerOnly:
                    return isInside;
            }

            // Reached only for a value outside the four handled cases.
            throw new System.InvalidOperationException("Unexpected enum value");
        }

        /// <summary>
        /// Checks whether current text range completely envelops specified another range.
        /// </summary>
        public static bool ContainsRange(this ITextRange token, ITextRange range)
        {
            // just calling .ContainsPosition(t) does not check whether the token does not cover only the beginning of the range
            return token.ContainsPosition(range.StartPosition, TextRangeInclusion.Start) 
                && token.ContainsPosition(range.EndPosition, TextRangeInclusion.StartAndEnd);
        }

        /// <summary>
        /// Returns a new text range with the specified boundaries.
        /// </summary>
        public static TextRange RangeFromBounds(int start, int end)
        {
            // The end is exclusive; e.g. start 3, end 8 gives length 5. An end below the start
            // gives a negative length.
            return new TextRange(start, end - start);
        }

        /// <summary>
        /// Offsets the text range by the specified number of characters.
        /// </summary>
        public static TextRange Offset(this ITextRange range, int offset)
        {
            return new TextRange(offset + range.StartPosition, range.Length);
        }

        /// <summary>
        /// Checks whether the specified ranges have the same indices.
        /// </summary>
        public static bool RangeEquals(this ITextRange first, ITextRange second)
        {
            // Ranges are compared by start and length only, so ranges of different types can still
            // be equal.
            return first.StartPosition == second.StartPosition && first.Length == second.Length;
        }

        /// <summary>
        /// Creates a copy of the range as an instance of `TextRange`
        /// </summary>
        public static TextRange ToTextRange(this ITextRange range)
        {
            return new TextRange(range.StartPosition, range.Length);
        }

        /// <summary>
        /// Returns the text range of the `BindingParserNode`, ignoring leading and trailing whitespaces
        /// </summary>
        public static TextRange ToTrimmedTextRange(this BindingParserNode node)
        {
            // Whitespace tokens are skipped so the range covers only the meaningful text, e.g. "
            // a.b " trims to the span of "a.b".
            var tokens = node.Tokens.Where(t => t.Type != BindingTokenType.WhiteSpace).ToList();

            // if there are no results, fall back to full range
            if (!tokens.Any())
                return new TextRange(node.StartPosition, node.Length);

            var start = tokens.First().StartPosition;
            var end = tokens.Last().EndPosition;

            return TextRange.FromBounds(start, end);
        }

        /// <summary>
        /// Returns pretty-printed text range
        /// </summary>
        public static string Repr(this TextRange t)
            => $"[{t.StartPosition} - {t.EndPosition})";
    }
}
