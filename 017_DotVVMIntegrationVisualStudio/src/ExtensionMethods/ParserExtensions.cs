using System;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Shared.Sanitizer;
using Microsoft.WebTools.Languages.Shared.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	/// <summary>
	/// Converts parser ranges and binding nodes into editor spans and shared web ranges; every
	/// conversion keeps the start and end positions unchanged.
	/// </summary>
	public static class ParserExtensions
	{
		/// <summary>
		/// Converts the DotVVM.Framework.Compilation.Parser range into Web Languages shared range.
		/// </summary>
		public static TextRange ToMsWebRange(this DotVVM.Framework.Compilation.Parser.ITextRange range)
		{
			return TextRange.FromBounds(range.StartPosition, range.EndPosition);
		}

		/// <summary>
		/// Converts the DotVVM.Framework.Compilation.Parser range into DotVVM.Framework.Compilation.Parser.TextRange.
		/// </summary>
		public static DotVVM.Framework.Compilation.Parser.TextRange ToDotvvmRange(this DotVVM.Framework.Compilation.Parser.ITextRange range)
		{
			return DotVVM.Framework.Compilation.Parser.TextRange.FromBounds(range.StartPosition, range.EndPosition);
		}

		/// <summary>
		/// Converts the DotVVM.Framework.Compilation.Parser range into Microsoft.VisualStudio.Text.Span.
		/// </summary>
		public static Span ToSpan(this DotVVM.Framework.Compilation.Parser.ITextRange range)
		{
			// Span takes a start and a length, so a range from 4 to 9 becomes start 4, length 5.
			return new Span(range.StartPosition, range.Length);
		}

		/// <summary>
		/// Converts a point (i.e. int) to a span \in [point, point).
		/// </summary>
		public static Span PointToSpan(this int point)
		{
			// An empty span at the point, for example 7 becomes [7, 7), which marks a caret
			// position without covering any text.
			return new Span(point, 0);
		}

		/// <summary>
		/// Converts the Microsoft.VisualStudio.Text.Span into DotVVM.Framework.Compilation.Parser.TextRange.
		/// </summary>
		public static DotVVM.Framework.Compilation.Parser.TextRange ToRange(this Span span)
		{
			return new DotVVM.Framework.Compilation.Parser.TextRange(span.Start, span.Length);
		}

		/// <summary>
		/// Returns span starting at the beginning of the first token and ending at the end of the last token.
		/// </summary>
		public static Span? GetTextSpanOrDefault(this DotVVM.Framework.Compilation.Parser.Binding.Parser.BindingParserNode node)
		{
			// Whitespace tokens are dropped so that leading and trailing blanks do not widen the
			// span.
			var significantTokens = node.Tokens
				.Where(t => t.Type != DotVVM.Framework.Compilation.Parser.Binding.Tokenizer.BindingTokenType.WhiteSpace)
				.ToList();

			// A node made only of whitespace, or with no tokens, has no meaningful span, so null
			// is returned.
			if (!significantTokens.Any())
			{
				return null;
			}

			// Assumes the tokens are in document order, so the first and last significant tokens
			// bound the text.
			var start = significantTokens.First().StartPosition;
			var end = significantTokens.Last().EndPosition;

			return Span.FromBounds(start, end);
		}
	}
}
