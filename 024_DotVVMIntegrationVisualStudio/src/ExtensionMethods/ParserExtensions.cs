/*
 * Converts between the range types of the DotVVM parser, the web editor core and the VS text
 * model. It also measures a binding node's extent without its edge whitespace.
 */
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using Microsoft.VisualStudio.Text;
using TextRange = DotVVM.Framework.Compilation.Parser.TextRange;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class ParserExtensions
	{
		public static Microsoft.Web.Core.Text.TextRange ToMsWebRange(this ITextRange range)
		{
			// FromBounds takes start and end, so the length is recomputed from them.
			return Microsoft.Web.Core.Text.TextRange.FromBounds(range.StartPosition, range.EndPosition);
		}

		public static TextRange ToDotvvmRange(this ITextRange range)
		{
			//we don't need the full range, since we know, that there can be no text inserted at TextRange.EndPosition
			return TextRange.FromBounds(range.StartPosition, range.EndPosition);
		}

		public static Span ToSpan(this ITextRange range)
		{
			// Span takes start and length, not start and end.
			return new Span(range.StartPosition, range.Length);
		}

		public static TextRange ToRange(this Span span)
		{
			return new TextRange(span.Start, span.Length);
		}

		public static Span GetTextSpan(this BindingParserNode node)
		{
			// Whitespace tokens are dropped so only the meaningful text is covered; e.g. tokens "
			// "(10..11), "a"(11..12), "."(12..13), "b"(13..14), " "(14..15) give 11..14.
			var tokensSpan = node.Tokens.
				Where(t => t.Type != BindingTokenType.WhiteSpace).ToList();
			if (!tokensSpan.Any())
			{
				// With no tokens, or only whitespace, the node's full extent is used.
				return new Span(node.StartPosition, node.Length);
			}
			var startPosition = tokensSpan.First().StartPosition;
			var endPosition = tokensSpan.Last().EndPosition;
			return Span.FromBounds(startPosition, endPosition);

		}
	}
}
