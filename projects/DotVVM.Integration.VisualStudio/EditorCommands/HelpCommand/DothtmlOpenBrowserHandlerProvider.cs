/*
 * Exported through MEF as a text-view creation listener for interactive dothtml views. When such a
 * view is created, the provider attaches one open-browser command handler to it, and it holds the
 * imported HelpCommandService in its Service property.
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
    public class DothtmlOpenBrowserHandlerProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public HelpCommandService Service { get; set; }

        /// <summary>
        /// MEF calls this constructor and supplies the exported HelpCommandService.
        /// </summary>
        [ImportingConstructor]
        public DothtmlOpenBrowserHandlerProvider(HelpCommandService helpCommandService)
        {
            Service = helpCommandService;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // The singleton property is keyed by handler type, so each view gets only one
            // open-browser handler.
            textView.Properties.GetOrCreateSingletonProperty(() => new DothtmlOpenBrowserCommandHandler(textViewAdapter, textView, this));
        }
    }
}
