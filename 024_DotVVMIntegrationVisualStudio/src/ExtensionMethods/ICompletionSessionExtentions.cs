/*
 * Shortcuts that read caret offset, text buffer and file name from a completion session by going
 * through its text view, using the view and buffer helpers below.
 */
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
	public static class ICompletionSessionExtentions
	{
		public static int GetCurrentCursorPosition(this ICompletionSession session)
		{
			// The offset is in the view's top-level buffer, which may be a projection rather than
			// the dothtml source itself.
			return session.TextView.GetCursorPosition();
		}

		public static ITextBuffer GetTextBuffer(this ICompletionSession session)
		{
			return session.TextView.TextBuffer;
		}

		public static string GetCurrentFileName(this ICompletionSession session)
		{
			return session.TextView.GetFileName();
		}
	}

}
