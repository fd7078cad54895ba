/*
 * MEF export that creates one ExtractControlCommandHandler for each interactive dothtml text view.
 * Each handler reaches the shared ExtractControlController through this provider.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class ExtractControlCommandHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public ExtractControlController ExtractControlController { get; }

        /// <summary>
        /// MEF supplies both services, but only the controller is kept.
        /// </summary>
        [ImportingConstructor]
        public ExtractControlCommandHandlerProvider(ExtractControlService extractService, ExtractControlController extractControlController)
        {
            ExtractControlController = extractControlController;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // The singleton property keeps one handler per view even if the view is reported
            // again.
            textView.Properties.GetOrCreateSingletonProperty<ExtractControlCommandHandler>(() => new ExtractControlCommandHandler(textViewAdapter, textView, this));
        }
    }
}
