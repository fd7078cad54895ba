/*
 * Exported through MEF as a text-view creation listener for interactive dothtml views. When such a
 * view is created, the provider attaches one help command handler to it. The HelpCommandService it
 * receives through the importing constructor is handed to each handler it creates.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole("INTERACTIVE")]
    public class DothtmlGotoHelpHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public HelpCommandService Service { get; set; }

        /// <summary>
        /// MEF calls this constructor and provides the exported HelpCommandService.
        /// </summary>
        [ImportingConstructor]
        public DothtmlGotoHelpHandlerProvider(HelpCommandService helpCommandService)
        {
            Service = helpCommandService;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // GetOrCreateSingletonProperty keys on the handler type. A view therefore gets at most
            // one handler, even if this method runs more than once for the same view.
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlGotoHelpCommandHandler(textViewAdapter, textView, this));
        }
    }
}
