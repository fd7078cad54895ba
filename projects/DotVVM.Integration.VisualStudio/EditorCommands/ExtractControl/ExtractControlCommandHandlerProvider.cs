/*
 * Attaches one ExtractControlCommandHandler to each interactive dothtml text view. Every handler
 * reaches the same imported controller through this provider.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    [Export(typeof(IVsTextViewCreationListener))]
    public class ExtractControlCommandHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public ExtractControlController ExtractControlController { get; }

        [ImportingConstructor]
        public ExtractControlCommandHandlerProvider(ExtractControlService extractService, ExtractControlController extractControlController)
        {
            ExtractControlController = extractControlController;
        }

        public override void VsTextViewCreatedCore(ITextView textView, Microsoft.VisualStudio.TextManager.Interop.IVsTextView textViewAdapter)
        {
            // The property bag keeps one handler per view, so repeated notifications reuse it.
            textView.Properties.GetOrCreateSingletonProperty(() => new ExtractControlCommandHandler(textViewAdapter, textView, this));
        }
    }
}
