/*
 * Opens the diagnostics tool window through the owning package when the menu command runs,
 * creating the window if needed.
 */
using System;
using DotVVM.Integration.VisualStudio.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public sealed class DiagnosticsToolCommand : DotvvmMenuCommand
    {
        private readonly Package package;

        public DiagnosticsToolCommand(Package package) : base(new Guid("80945c1a-f425-433a-8b71-021b559bbb75"), 256)
        {
            this.package = package;
        }

        public override void Execute(object sender, EventArgs e)
        {
            // Instance id 0 with create set to true makes the package create the window when none
            // exists yet.
            var window = package.FindToolWindow(typeof(DiagnosticsToolWindow), 0, true);
            if (window?.Frame == null)
            {
                throw new NotSupportedException("Cannot create tool window");
            }
            // Show returns an HRESULT, which ThrowOnFailure turns into an exception on failure.
            ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
        }
    }
}
