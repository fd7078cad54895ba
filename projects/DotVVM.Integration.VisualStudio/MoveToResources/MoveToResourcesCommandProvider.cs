/*
 * Exports a MEF listener that gives each interactive editor view of dothtml content one
 * MoveToResourcesCommandHandler, which reaches the shared MoveToResourcesController through this
 * provider.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.ExtensionMethods;


namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class MoveToResourcesCommandProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        public MoveToResourcesController Controller { get; }

        [ImportingConstructor]
        public MoveToResourcesCommandProvider(MoveToResourcesController controller)
        {
            this.Controller = controller;
        }

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // GetOrCreateSingletonProperty stores the handler in the view's property bag, so
            // repeated notifications for the same view reuse it instead of creating another.
            textView.Properties.GetOrCreateSingletonProperty<MoveToResourcesCommandHandler>(
                () => new MoveToResourcesCommandHandler(textViewAdapter, textView, this)
            );
        }
    }
}
