/*
 * Converts parser tokens, dothtml nodes and web-tools ranges into editor Span values, and reads
 * text from snapshots, buffers and tracking spans. GetCoreSpan trims ignored tokens off a token
 * sequence, and the node overload uses it with dothtml whitespace tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Microsoft.VisualStudio.Language.StandardClassification;
using Microsoft.VisualStudio.Text;
using Microsoft.WebTools.Languages.Shared.Text;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using System.Collections;
using Microsoft.VisualStudio.Text.Tagging;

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

		public static Span GetSpan(this DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode node)
		{
			return new Span(node.StartPosition, node.Length);
		}


		/// <summary>
		/// Leading and trailing whitespace tokens of the node fall outside the result.
		/// </summary>
		public static Span GetCoreSpan(this DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode node)
		{
			return node.Tokens.GetCoreSpan(t => t.Type == DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer.DothtmlTokenType.WhiteSpace);
		}

		public static Span Shift(this Span s, int offset)
		{
			return new Span(s.Start + offset, s.Length);
		}

		/// <summary>
		/// Returns a span starting at the beginning of the first token and ending at the end of the last token in given sequence.
		/// </summary>
		/// <param name="tokens">Sequence of tokens.</param>
		/// <param name="isWhitespace">Function which takes token and returns whether it should be ignored.</param>
		public static Span GetCoreSpan<TToken>(this IEnumerable<TToken> tokens, Func<TToken, bool> isWhitespace)
			where TToken : DotVVM.Framework.Compilation.Parser.TokenBase
		{
			// Sentinels: start only moves down and end only moves up, so the tokens may come in
			// any order.
			int start = int.MaxValue;
			int end = 0;
			foreach (var token in tokens)
			{
				if (!isWhitespace(token))
				{
					if (start > token.StartPosition)
					{
						start = token.StartPosition;
					}

					// Example: tokens [5,8) whitespace, [8,12), and [12,13) whitespace give the
					// span [8,12).
					if (end < token.StartPosition + token.Length)
					{
						end = token.StartPosition + token.Length;
					}
				}
			}

			// When there are no tokens, or all are ignored, start is reset so the result is the
			// empty span [0,0) and not an invalid range.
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

		/// <summary>
		/// The tracking span is mapped to whatever snapshot the buffer holds at the moment of the
		/// call.
		/// </summary>
		public static SnapshotSpan GetCurrentSpan(this ITrackingSpan trackingSpan)
		{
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
