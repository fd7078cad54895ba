/*
 * Replaces text only when the new text differs from the old in letter case alone, and refuses any
 * other change.
 */
using System;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class TextEditExtensions
	{
		public static void FixCapitalization(this ITextEdit edit, Span span, string text)
		{
			var currentText = edit.Snapshot.GetText(span);
			// Case-insensitive check; e.g. "Div" to "div" passes, "Div" to "Span" throws.
			if (!currentText.Equals(text, StringComparison.InvariantCultureIgnoreCase))
			{
				throw new Exception($"Attemted to replace '{currentText}' to '{text}' event though it should have been only capitalization fix.");
			}
			// Identical text queues no replacement on the edit.
			if (!currentText.Equals(text))
			{
				edit.Replace(span, text);
			}
		}
	}
}
