/*
 * Intercepts the standard Go To Definition command in a DotVVM view and hands it to the shared
 * go-to-definition service. Under automation it passes the command straight to the next target
 * instead.
 */
using System;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.EditorCommands.GotoDefinition
{
    internal class DothtmlGotoDefinitionCommandHandler : BaseCommandTarget
    {
        private DothtmlGotoDefinitionHandlerProvider provider;

        
        public override Guid CommandGroupId { get; } = typeof(VSConstants.VSStd97CmdID).GUID;
        public override uint[] CommandIds { get; } = {
                (uint)VSConstants.VSStd97CmdID.GotoDefn
        };
        public DothtmlGotoDefinitionCommandHandler(IVsTextView textViewAdapter, ITextView textView, DothtmlGotoDefinitionHandlerProvider provider)
            : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // When automation is running, the command goes to the next target rather than to the
            // DotVVM navigation.
            if (VsShellUtilities.IsInAutomationFunction(provider.ServiceProvider))
            {
                // The property is copied into a local because Execute takes the group id by ref,
                // and a property cannot be passed by ref.
                var commandGroupId = CommandGroupId;
                return nextCommandTarget.Execute(ref commandGroupId, nCmdId, nCmdexecopt, pvaIn, pvaOut) > 0;
            }

            return await provider.Service.AttemptGoToAsync(TextView);
        }
    }
}
