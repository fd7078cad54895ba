/*
 * Applies a case-only correction through an editor edit. The current text of the span must equal
 * the replacement ignoring case, or an exception is thrown; the replacement is queued only when an
 * ordinal comparison still finds a difference.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class TextEditExtensions
	{
		/// <summary>
		/// Replaces the span with given text only if it differs by capitalization.
		/// </summary>
		public static void FixCapitalization(this ITextEdit edit, Span span, string text)
		{
			string currentText = edit.Snapshot.GetText(span);
			if (!currentText.Equals(text, StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception($"Attemted to replace '{currentText}' to '{text}' event though it should have been only capitalization fix.");
			}

			// Text that is already identical is left alone, so no replacement is added to the
			// edit.
			if (!currentText.Equals(text, StringComparison.Ordinal))
			{
				edit.Replace(span, text);
			}
		}
	}
}
