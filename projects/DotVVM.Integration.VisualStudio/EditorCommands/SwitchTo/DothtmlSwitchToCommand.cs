/*
 * Handles the View Code and View Designer (ViewForm) commands for switching between a dothtml view
 * and its C# code. Which action runs depends on the view's content type. View Code in a dothtml
 * view navigates to the markup's code type. View Designer in a C# view looks for markup that uses
 * the active file's types. View Designer in a dothtml view is claimed but does nothing, and any
 * other combination returns false.
 */
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.EditorCommands.SwitchTo
{
    public class DothtmlSwitchToCommand : BaseCommandTarget
    {
        public override Guid CommandGroupId { get; } = typeof(VSConstants.VSStd97CmdID).GUID;
        public override uint[] CommandIds { get; } = new uint[]
        {
             (uint)VSConstants.VSStd97CmdID.ViewCode, (uint)VSConstants.VSStd97CmdID.ViewForm
        };

        private DothtmlSwitchToProvider provider;

        public DothtmlSwitchToCommand(IVsTextView textViewAdapter, ITextView textView, DothtmlSwitchToProvider provider) : base(textViewAdapter, textView, provider)
        {
            this.provider = provider;
        }

        protected override async Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {

            // In a C# view, ViewForm goes to the markup search; the result of the service call
            // becomes the result of this method.
            if (IsViewDesigner(nCmdId))
                return await provider.DothtmlSwitchToService.ProccessCodeToMarkupAsync();

            if (IsViewCode(nCmdId))
            {
                return await provider.DothtmlSwitchToService.ProcessMarkupToCodeAsync(TextView);
            }

            // Returning true here takes ViewForm in dothtml views without any action. View Code in
            // a C# view matches none of the three checks and gets false.
            if (IsViewHtmlDesigner(nCmdId))
                return true;

            return false;
        }

        private bool IsViewCode(uint nCmdId)
        {
            return TextView.TextDataModel.ContentType.TypeName == "dothtml" &&
                   nCmdId == (uint)VSConstants.VSStd97CmdID.ViewCode;
        }

        private bool IsViewDesigner(uint nCmdId)
        {
            return TextView.TextDataModel.ContentType.TypeName == "CSharp" &&
                   nCmdId == (uint)VSConstants.VSStd97CmdID.ViewForm;
        }

        private bool IsViewHtmlDesigner(uint nCmdId)
        {
            return TextView.TextDataModel.ContentType.TypeName == "dothtml" && 
                   nCmdId == (uint)VSConstants.VSStd97CmdID.ViewForm;
        }
    }
}
