/*
 * Small range and token utilities for incremental editing: half-open containment tests, offsetting
 * and comparing ranges, trimming a binding node's range to its non-whitespace tokens, and
 * rewriting a dothtml token's text in place after an edit.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools
{
    public static class TextRangeExtensions
    {
        public static void Update(this DothtmlToken token, ITextRange oldRange, string insertionText, int delta)
        {
            // oldRange is absolute; it must lie within the token. Example: token at 10 with text
            // "abcdef", oldRange start 12 length 2 and insertion "XYZ" give "abXYZef".
            var startPosition = oldRange.StartPosition - token.StartPosition;
            var removedText = token.Text.Remove(startPosition, oldRange.Length);
            token.Text = removedText.Insert(startPosition, insertionText);
            // Length is adjusted by the caller's delta, not recomputed from the new text, so delta
            // must match the edit (+1 in the example above).
            token.Length += delta;
        }

        public static bool ContainsPosition(this ITextRange range, int position)
        {
            // Half-open: a range [5,8) contains 5, 6 and 7 but not 8.
            return range.StartPosition <= position && position < range.EndPosition;
        }

        public static bool ContainsRange(this ITextRange token, ITextRange range)
        {
            // The end of the range is exclusive, so it may reach the container's end position.
            return ContainsPosition(token, range.StartPosition) && range.EndPosition <= token.EndPosition;
        }

        public static TextRange RangeFromBounds(int start, int end)
        {
            // end is exclusive, so bounds 3 and 7 give length 4.
            return new TextRange(start, end - start);
        }

        public static TextRange Offset(this ITextRange range, int offset)
        {
            return new TextRange(offset + range.StartPosition, range.Length);
        }

        public static bool RangeEquals(this ITextRange first, ITextRange second)
        {
            // Only start and length are compared, so ranges of different concrete types can be
            // equal.
            return first.StartPosition == second.StartPosition && first.Length == second.Length;
        }

        public static TextRange ToTextRange(this ITextRange range)
        {
            return new TextRange(range.StartPosition, range.Length);
        }

        public static TextRange ToTrimmedTextRange(this BindingParserNode node)
        {
            // Whitespace tokens at either edge are excluded from the trimmed range.
            var tokens = node.Tokens.Where(t => t.Type != BindingTokenType.WhiteSpace).ToList();
            if (!tokens.Any())
            {
                // A node with no tokens, or only whitespace, keeps its full range.
                return new TextRange(node.StartPosition, node.Length);
            }
            var start = tokens.First().StartPosition;
            var end = tokens.Last().EndPosition;
            return TextRange.FromBounds(start, end);
        }

        public static string Repr(this TextRange t) => $"[{t.StartPosition} - {t.EndPosition})";
    }
}
