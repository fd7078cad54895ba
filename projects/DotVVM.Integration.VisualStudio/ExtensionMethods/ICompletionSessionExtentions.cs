/*
 * Gives completion sessions and content types shorthand accessors. Cursor position, buffer and
 * file name come from the session's text view, through the ITextView and ITextBuffer helpers.
 * Content-type checks compare type names directly.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense.AsyncCompletion;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ICompletionSessionExtentions
    {
        /// <summary>
        /// Position is the caret's buffer position as read by ITextView.GetCursorPosition, as an
        /// offset into that snapshot.
        /// </summary>
        public static int GetCurrentCursorPosition(this ICompletionSession session)
        {
            return session.TextView.GetCursorPosition();
        }

        public static ITextBuffer GetTextBuffer(this ICompletionSession session)
        {
            return session.TextView.TextBuffer;
        }

        /// <summary>
        /// Falls back to "no-name" when the view's buffer chain has no document path; separators
        /// are forward slashes.
        /// </summary>
        public static string GetCurrentFileName(this ICompletionSession session)
        {
            return session.TextView.GetFileName();
        }
    }

    public static class IAsyncCompletionSessionExtentions
    {
        public static int GetCurrentCursorPosition(this IAsyncCompletionSession session)
        {
            return session.TextView.GetCursorPosition();
        }
    }

    public static class IContentTypeExtensions
    {
        /// <summary>
        /// Exact, case-sensitive comparison of the type name only, so a derived content type does
        /// not match its base type name.
        /// </summary>
        public static bool Is(this IContentType contentType, string type)
        {
            return contentType.TypeName == type;
        }
    }
}
