/*
 * Turns DotVVM tokens, DotVVM nodes and web-tools ranges into Visual Studio spans, shifts spans by
 * an offset, and reads text through tracking spans at the buffer's current snapshot. GetCoreSpan
 * finds the smallest span covering the non-whitespace tokens, and the DothtmlNode overload
 * supplies its own whitespace rule to the generic version.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using Microsoft.VisualStudio.Text;
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class TextRangeExtensions
    {
        public static Span ToSpan(this Microsoft.WebTools.Languages.Shared.Text.ITextRange range)
        {
            return new Span(range.Start, range.Length);
        }

        public static Span GetSpan(this DotVVM.Framework.Compilation.Parser.TokenBase token)
        {
            return new Span(token.StartPosition, token.Length);
        }

        public static Span GetSpan(this DothtmlNode node)
        {
            return new Span(node.StartPosition, node.Length);
        }

        /// <summary>
        /// Gets the span of tokens in the node without whitespaces.
        /// </summary>
        public static Span GetCoreSpan(this DothtmlNode node)
        {
            return node.Tokens.GetCoreSpan(t => t.Type == DothtmlTokenType.WhiteSpace);
        }

        public static Span Shift(this Span s, int offset) => new Span(s.Start + offset, s.Length);
        /// <summary>
        /// The new SnapshotSpan is checked against its snapshot, so a shift past either end of the
        /// text throws instead of clamping.
        /// </summary>
        public static SnapshotSpan Shift(this SnapshotSpan s, int offset) => new SnapshotSpan(s.Snapshot, s.Start + offset, s.Length);

        public static Span GetCoreSpan<TToken>(this IEnumerable<TToken> tokens, Func<TToken, bool> isWhitespace)
            where TToken : TokenBase
        {
            // Start begins at int.MaxValue and end at 0, so the first non-whitespace token sets
            // both. Because the minimum start and maximum end are kept, token order does not
            // matter: tokens at 3 with length 2, whitespace at 5, and 6 with length 4 give [3,
            // 10).
            var start = int.MaxValue;
            var end = 0;
            foreach (var t in tokens)
            {
                if (!isWhitespace(t))
                {
                    if (start > t.StartPosition)
                    {
                        start = t.StartPosition;
                    }
                    if (end < t.StartPosition + t.Length)
                    {
                        end = t.StartPosition + t.Length;
                    }
                }
            }

            // No non-whitespace token was seen, so start is reset to 0 and the result is the empty
            // span at position 0 instead of a reversed range.
            if (start == int.MaxValue)
            {
                start = 0;
            }

            return Span.FromBounds(start, end);
        }

        public static string GetText(this ITextSnapshot snapshot, Microsoft.WebTools.Languages.Shared.Text.ITextRange range)
        {
            return snapshot.GetText(range.Start, range.Length);
        }

        public static SnapshotSpan GetCurrentSpan(this ITrackingSpan trackingSpan)
        {
            // Maps the tracked span onto the buffer's latest snapshot, so the result follows edits
            // made since the span was created.
            return trackingSpan.GetSpan(trackingSpan.TextBuffer.CurrentSnapshot);
        }

        public static string GetCurrentText(this ITrackingSpan trackingSpan)
        {
            return trackingSpan.GetText(trackingSpan.TextBuffer.CurrentSnapshot);
        }

        public static string GetCurrentText(this ITextBuffer buffer, Span span)
        {
            return buffer.CurrentSnapshot.GetText(span);
        }
    }
}
