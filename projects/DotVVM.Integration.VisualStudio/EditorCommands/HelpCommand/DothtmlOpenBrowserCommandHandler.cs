/*
 * Handles a context-menu command that opens a URL passed in the command's input argument. The
 * command group is PackageGuids.ContextMenuButtonsGuid and the command ID is 34. When the command
 * arrives with no argument, the handler does nothing and reports false.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases.Commands;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

namespace DotVVM.Integration.VisualStudio.EditorCommands.HelpCommand
{

    public class DothtmlOpenBrowserCommandHandler : BaseCommandTarget
    {
        public override Guid CommandGroupId { get; } = PackageGuids.ContextMenuButtonsGuid;

        /// <summary>
        /// Command ID 34 within the context-menu group above is the only command this handler
        /// accepts.
        /// </summary>
        public override uint[] CommandIds { get; } = {34};

        public DothtmlOpenBrowserCommandHandler(IVsTextView textViewAdapter, ITextView textView, DothtmlOpenBrowserHandlerProvider provider) : base(textViewAdapter, textView, provider)
        {
        }

        protected override Task<bool> ExecuteAsync(uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut, NextIOleCommandTarget nextCommandTarget)
        {
            // pvaIn points to a native VARIANT. The VARIANT is converted to a managed object and
            // cast to string, so a non-string argument throws InvalidCastException.
            if (pvaIn != IntPtr.Zero)
            {
                Process.Start((string)Marshal.GetObjectForNativeVariant(pvaIn));
                return Task.FromResult(true);
            }

            // With no input argument there is no URL, so the handler reports that it did not
            // handle the command.
            return Task.FromResult(false);
        }
    }
}
