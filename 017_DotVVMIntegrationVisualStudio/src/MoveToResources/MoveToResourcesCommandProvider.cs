/*
 * MEF-exported listener for interactive dothtml text views. On each view creation it attaches a
 * command handler to the view, and every handler shares the single imported controller.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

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
			Controller = controller;
		}

		public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
		{
			// The singleton property is keyed by handler type, so repeated notifications for a
			// view still leave it one handler.
			textView.Properties.GetOrCreateSingletonProperty<MoveToResourcesCommandHandler>(() => new MoveToResourcesCommandHandler(textViewAdapter, textView, this));
		}
	}
}
