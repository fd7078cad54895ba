/*
 * Registers menu command 2 of the package's button group. Running it passes the DotVVM
 * documentation address to Process.Start, which opens it in the default browser.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public class DocsCommandHandler 
    {
        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            var cmdId = new CommandID(PackageGuids.ButtonsGuid, 2);
            var menuCommand = new OleMenuCommand(Execute, cmdId);

            mcs.AddCommand(menuCommand);
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
            Process.Start("http://www.framework-vendor.example/docs/");
        }

        internal static Action Activate;
    }
}
