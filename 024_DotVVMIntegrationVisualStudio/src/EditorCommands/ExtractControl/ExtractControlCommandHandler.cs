/*
 * Editor command target that opens the extract-control dialog for its text view when context-menu
 * command 33 runs. The work is passed to the controller held by the provider.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorCommands.ExtractControl
{
    public class ExtractControlCommandHandler : DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands.BaseCommandTarget
    {
        public override Guid CommandGroupId => PackageGuids.ContextMenuButtonsGuid;
        public ExtractControlCommandHandlerProvider Provider { get; }

        /// <summary>
        /// The only command id this target registers; it must match the case in Execute.
        /// </summary>
        public override uint[] CommandIds { get; } = new[] { 33u };

        public ExtractControlCommandHandler(IVsTextView textViewAdapter, ITextView textView, ExtractControlCommandHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
            Provider = provider;
        }

        protected override bool Execute(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            switch (nCmdId)
            {
                case 33:
                    Provider.ExtractControlController.ShowDialog(TextView);
                    // Reports the command as handled; any other id reports false.
                    return true;
                default:
                    return false;
            }
        }
    }
}
