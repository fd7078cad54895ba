/*
 * Gives text views shortcuts for reading the caret offset, reading the file name of the view's
 * buffer and moving the caret to an offset.
 */
using Microsoft.VisualStudio.Text;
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

        /// <summary>
        /// viewPosition is an offset into the current snapshot of the view's top buffer; an offset
        /// past its length makes the SnapshotPoint constructor throw.
        /// </summary>
        public static void MoveCaretTo(this ITextView textView, int viewPosition)
        {
            textView.Caret.MoveTo(textView.TextBuffer.GetCurrentSnapshotPoint(viewPosition));
        }

    }
}
