/*
 * Handles the editor's F1 help command in dothtml views. It delegates to HelpCommandService, which
 * opens the documentation link for the element or attribute under the caret, and it reports
 * whether a link was opened.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand
{
    public class DothtmlGotoHelpCommandHandler : BaseCommandTarget
    {
        private HelpCommandService service;
        /// <summary>
        /// The command group and ID select the standard F1Help command.
        /// </summary>
        public override Guid CommandGroupId { get; } = typeof(VSConstants.VSStd97CmdID).GUID;

        public override uint[] CommandIds { get; } = {(uint)VSConstants.VSStd97CmdID.F1Help};

        public DothtmlGotoHelpCommandHandler(IVsTextView textViewAdapter, ITextView textView, DothtmlGotoHelpHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
            service = provider.Service;
        }
        
        protected override Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // The work is synchronous, so the result is wrapped in a completed task. Process.Start
            // opens the link with whatever program the system associates with it.
            return Task.FromResult(service.GoToOnlineHelp(TextView, link => Process.Start(link)));
        }
    }
}
