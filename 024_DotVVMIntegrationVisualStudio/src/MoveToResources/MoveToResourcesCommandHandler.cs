/*
 * Handles the move-to-resources context menu command for a text view. Only command id 32 in the
 * context menu group is acted on; it starts the shared controller's dialog on this view.
 */
using Microsoft.VisualStudio.Text.Editor;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using Microsoft.VisualStudio;

namespace DotVVM.Integration.VisualStudio.MoveToResources
{
    public class MoveToResourcesCommandHandler : BaseCommandTarget
    {
        public override Guid CommandGroupId => PackageGuids.ContextMenuButtonsGuid;
        /// <summary>
        /// This id must stay equal to the one tested in Execute, or the command is never handled.
        /// </summary>
        public override uint[] CommandIds { get; } = new uint[] {32};
        public MoveToResourcesCommandProvider Provider { get; }

        public MoveToResourcesCommandHandler(IVsTextView textViewAdapter, ITextView textView, MoveToResourcesCommandProvider provider) : base(textViewAdapter, textView, provider)
        {
            this.Provider = provider;
        }

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            if (nCmdId == 32)
            {
                // The cast assumes the view is WPF-based, since the controller's Start takes an
                // IWpfTextView.
                this.Provider.Controller.Start((IWpfTextView)this.TextView);
                return true;
            }
            // Returning false reports other command ids as not handled here.
            return false;
        }
    }
}
