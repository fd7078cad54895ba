/*
 * A per-view command target for the context-menu extract command. When command 33 arrives, it
 * starts the extract-control flow through the controller shared by the provider and reports true.
 * Any other id returns false.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class ExtractControlCommandHandler : BaseCommandTarget
    {
        public override Guid CommandGroupId => PackageGuids.ContextMenuButtonsGuid;
        public ExtractControlCommandHandlerProvider Provider { get; }
        public override uint[] CommandIds { get; } = { 33u };

        public ExtractControlCommandHandler(
            IVsTextView textViewAdapter,
            ITextView textView,
            ExtractControlCommandHandlerProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            Provider = provider;
        }

        protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // Checks the id again even though 33 is the only id listed in CommandIds.
            if (nCmdId == 33u)
            {
                await Provider.ExtractControlController.StartAsync(TextView);
                // Returns only after StartAsync has finished.
                return true;
            }

            return false;
        }
    }
}
