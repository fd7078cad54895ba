/*
 * MEF creates this listener for interactive dothtml text views. For each such view it attaches a
 * move-to-resources command handler that reaches the imported controller through this provider.
 */
using Microsoft.VisualStudio;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using Microsoft.Web.Editor;
using System.ComponentModel.Composition;
using System.Windows;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    [Export(typeof(IVsTextViewCreationListener)), ContentType("dothtml"), TextViewRole("INTERACTIVE")]
    public class MoveToResourcesCommandProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public MoveToResourcesController Controller { get; }

        /// <summary>
        /// The controller is injected once, and every handler created by this provider uses it
        /// through its Provider property.
        /// </summary>
        [ImportingConstructor]
        public MoveToResourcesCommandProvider(MoveToResourcesController controller)
        {
            this.Controller = controller;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // Stored as a view property keyed by handler type, so a view gets at most one handler
            // even if this runs again.
            textView.Properties.GetOrCreateSingletonProperty(() => new MoveToResourcesCommandHandler(textViewAdapter, textView, this));
        }
    }
}
