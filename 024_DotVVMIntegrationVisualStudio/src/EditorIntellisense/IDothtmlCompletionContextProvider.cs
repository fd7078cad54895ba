/*
 * Extends the file context provider with three overloads that build a completion, file or editor
 * context from a completion session, text buffer or text view.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public interface IDothtmlCompletionContextProvider : IDothtmlFileContextProvider
    {
        DothtmlCompletionContext GetContext(ICompletionSession session);

        DothtmlFileContext GetContext(ITextBuffer textBuffer);

        DothtmlEditorContext GetContext(ITextView textView);

    }
}
