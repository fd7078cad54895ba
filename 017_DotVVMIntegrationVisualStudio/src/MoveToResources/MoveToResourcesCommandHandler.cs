/*
 * Command target for a dothtml text view that claims command 32 in the context-menu button group.
 * Running that command starts the move-to-resources workflow on the view through the provider's
 * shared controller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Controls;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.ViewModel;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
	public class MoveToResourcesCommandHandler : BaseCommandTarget
	{

		public override Guid CommandGroupId => PackageGuids.ContextMenuButtonsGuid;

		public MoveToResourcesCommandProvider Provider { get; }

		/// <summary>
		/// The ids this target claims within CommandGroupId; ExecuteAsync tests for the same id.
		/// </summary>
		public override uint[] CommandIds { get; } = {
			32
		};

		public MoveToResourcesCommandHandler(IVsTextView textViewAdapter, ITextView textView, MoveToResourcesCommandProvider provider)
			: base(textViewAdapter, textView, provider)
		{
			Provider = provider;
		}

		protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn,
			System.IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
		{
			if (nCmdId == 32)
			{
				// The await finishes only after the dialog is closed, because StartAsync ends with
				// a modal ShowDialog.
				await Provider.Controller.StartAsync(TextView);
				return true;
			}

			// Any other id reports the command as not handled here.
			return false;
		}
	}
}
