using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.Bases
{
    /// <summary>
    /// Base of the editor command providers: turns the created view adapter into its text view and
    /// hands both to VsTextViewCreatedCore, which attaches the command target.
    /// </summary>
    public abstract class BaseHandlerProvider : IVsTextViewCreationListener
    {
        [Import]
        public IVsEditorAdaptersFactoryService AdapterService { get; set; }

        [Import]
        public SVsServiceProvider ServiceProvider { get; set; }

        [Import]
        public ICompletionBroker CompletionBroker { get; set; }

        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            var textView = AdapterService.GetWpfTextView(textViewAdapter);
            // Views without a WPF text view (e.g. some tool windows) get no command target.
            if (textView == null)
            {
                return;
            }
            VsTextViewCreatedCore(textView, textViewAdapter);
        }

        public abstract void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter);
    }
}
