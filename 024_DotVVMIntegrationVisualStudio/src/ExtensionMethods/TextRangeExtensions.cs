/*
 * Builds VS Span values from web-editor ranges, dothtml tokens and nodes, and reads text from
 * snapshots, tracking spans and buffers. GetCoreSpan trims whitespace tokens from the edges of a
 * node or token list, and the tracking-span helpers always map onto the buffer's current snapshot.
 */
using Microsoft.Web.Core.Text;
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using TextRange = DotVVM.Framework.Compilation.Parser.TextRange;
using ITextRange = Microsoft.Web.Core.Text.ITextRange;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class TextRangeExtensions
	{
		public static Span ToSpan(this ITextRange range)
		{
			return new Span(range.Start, range.Length);
		}


		public static Span GetSpan(this TokenBase token)
		{
			return new Span(token.StartPosition, token.Length);
		}

		public static Span GetSpan(this DothtmlNode node)
		{
			return new Span(node.StartPosition, node.Length);
		}

		public static Span GetCoreSpan(this DothtmlNode node)
		{
			// Passes the node's tokens with dothtml whitespace treated as ignorable.
			return GetCoreSpan(node.Tokens, t => t.Type == DothtmlTokenType.WhiteSpace);
		}

		public static Span Shift(this Span s, int offset)
		{
			return new Span(s.Start + offset, s.Length);
		}

		public static Span GetCoreSpan<TToken>(this IEnumerable<TToken> tokens, Func<TToken, bool> isWhitespace) where TToken : TokenBase
		{
			// Keeps the lowest start and highest end, so token order does not matter; e.g. ws
			// 5..8, 8..12, ws 12..13, 13..20 gives 8..20.
			var start = int.MaxValue;
			var end = 0;
			foreach (var t in tokens)
			{
				if (!isWhitespace(t))
				{
					if (start > t.StartPosition) start = t.StartPosition;
					if (end < t.StartPosition + t.Length) end = t.StartPosition + t.Length;
				}
			}
			// If every token is whitespace or there are none, start resets to 0 and end stays 0,
			// giving an empty span at 0.
			if (start == int.MaxValue) start = 0;
			return Span.FromBounds(start, end);
		}

		public static string GetText(this ITextSnapshot snapshot, ITextRange range)
		{
			return snapshot.GetText(range.Start, range.Length);
		}

		public static SnapshotSpan GetCurrentSpan(this ITrackingSpan trackingSpan)
		{
			// Maps the tracking span onto the buffer's latest snapshot, so edits made after it was
			// created are taken into account.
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
