/*
 * Registers menu command 3 of the package's button group. Running it shows a message box,
 * captioned with the shared resource text, stating that DotVVM has nothing to configure yet.
 * MessageBox.Show blocks until the user closes the box.
 */
using System;
using System.ComponentModel.Design;
using System.Windows;
using DotVVM.Integration.VisualStudio.Resources;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public class OptionsCommandHandler
    {
        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            var cmdId = new CommandID(PackageGuids.ButtonsGuid, 3);
            var menuCommand = new OleMenuCommand(Execute, cmdId);
            mcs.AddCommand(menuCommand);
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
	        MessageBox.Show("Currently, there is nothing to set up in DotVVM yet.", Texts.MessageBoxCaption);
        }

		internal static Action Activate;

	}
}
