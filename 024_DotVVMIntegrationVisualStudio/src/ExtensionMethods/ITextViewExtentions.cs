/*
 * Caret offset and file name for a text view, both taken from the view's top-level text buffer.
 */
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class ITextViewExtentions
	{
		public static int GetCursorPosition(this ITextView textView)
		{
			return textView.Caret.Position.BufferPosition.Position;
		}

		public static string GetFileName(this ITextView textView)
		{
			return textView.TextBuffer.GetFileName();
		}
	}
}
