/*
 * Converts DotVVM parser text ranges into Visual Studio spans and snapshot spans and into the
 * web-tools TextRange, and turns spans back into DotVVM ranges, so positions found by the DotVVM
 * parsers can be used in the editor. Some converters pass start and end to a FromBounds factory
 * and others pass start and length to a constructor, while the point variants make zero-length
 * spans. GetTextSpanOrDefault measures a binding node from its non-whitespace tokens, and
 * GetSnapshotSpanOrDefault places that span on a given snapshot.
 */
using System;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ParserExtensions
    {
        public static Microsoft.WebTools.Languages.Shared.Text.TextRange ToMsWebRange(this ITextRange range)
        {
            return Microsoft.WebTools.Languages.Shared.Text.TextRange.FromBounds(range.StartPosition, range.EndPosition);
        }

        public static DotVVM.Framework.Compilation.Parser.TextRange ToDotvvmRange(this ITextRange range)
        {
            return DotVVM.Framework.Compilation.Parser.TextRange.FromBounds(range.StartPosition, range.EndPosition);
        }

        public static Span ToSpan(this ITextRange range)
        {
            return new Span(range.StartPosition, range.Length);
        }

        public static SnapshotSpan ToSnapshotSpan(this ITextRange range, ITextSnapshot textSnapshot)
        {
            return new SnapshotSpan(textSnapshot, range.StartPosition, range.Length);
        }

        public static Span PointToSpan(this int point)
        {
            return new Span(point, 0);
        }

        public static SnapshotSpan PointToSnapshotSpan(this int point, ITextSnapshot textSnapshot)
        {
            return new SnapshotSpan(textSnapshot, point, 0);
        }

        public static DotVVM.Framework.Compilation.Parser.TextRange ToRange(this Span span)
        {
            return new DotVVM.Framework.Compilation.Parser.TextRange(span.Start, span.Length);
        }

        /// <summary>
        /// Null when the node has no tokens or only whitespace tokens, so callers must check
        /// HasValue before using the result.
        /// </summary>
        public static SnapshotSpan? GetSnapshotSpanOrDefault(this BindingParserNode node, ITextSnapshot textSnapshot)
        {
            var span = node.GetTextSpanOrDefault();
            if (! span.HasValue)
            {
                return null;
            }

            return new SnapshotSpan(textSnapshot, span.Value);
        }

        /// <summary>
        /// Gets the span of the binding parser node. If the node doesn't contain any tokens which have
        /// actual content, the SpanOrDefault() will return null.
        /// 
        /// For example string "'a' + 'b'" would have span starting at 0 and ending at 9.
        /// </summary>
        public static Span? GetTextSpanOrDefault(this BindingParserNode node)
        {
            // Whitespace is dropped first so leading or trailing spaces do not widen the span:
            // tokens ' ', 'a' at 1–2 and ' ' give [1, 2). The first and last remaining tokens are
            // used as the bounds, which relies on Tokens being in text order.
            var tokens = node.Tokens.Where(t => t.Type != BindingTokenType.WhiteSpace).ToList();
            if (!tokens.Any())
            {
                return null;
            }

            var start = tokens.First().StartPosition;
            var end = tokens.Last().EndPosition;

            return Span.FromBounds(start, end);
        }
    }
}
