using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    /// <summary>
    /// Accesses .dothtml document current file and selection context 
    /// </summary>
    public interface IDothtmlCompletionContextProvider : IDothtmlFileContextProvider
    {
        /// <summary>
        /// Parses the snapshot point but accepts code only after snapshotPoint - preceding text is deemed syntax error
        /// </summary>
        Task<DothtmlCompletionContext> GetContextAsync(SnapshotPoint snapshotPoint);

        /// <summary>
        /// The overloads differ by input: a point yields completion context, a buffer file context,
        /// a view editor context.
        /// </summary>
        Task<DothtmlFileContext> GetContextAsync(ITextBuffer textBuffer);

        Task<DothtmlEditorContext> GetContextAsync(ITextView textView);

        /// <summary>
        /// Synchronous, unlike the GetContextAsync overloads; it returns the syntax context at the
        /// trigger point directly.
        /// </summary>
        DotvvmSyntaxContext GetDotvvmSyntexContext(SnapshotPoint triggerLocation);
    }
}
