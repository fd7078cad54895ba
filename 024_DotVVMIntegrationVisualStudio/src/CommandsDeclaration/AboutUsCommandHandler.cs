/*
 * Registers menu command 4 of the package's button group. Running the command opens the About
 * dialog as a modeless window, queued on the current thread's dispatcher.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Threading;
using DotVVM.Integration.VisualStudio.Dialogs;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{

    public class AboutUsCommandHandler 
    {
        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            var cmdId = new CommandID(PackageGuids.ButtonsGuid, 4);
            var menuCommand = new OleMenuCommand(Execute, cmdId);

            mcs.AddCommand(menuCommand);
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                var aboutDialog = new AboutDialog();
                aboutDialog.Show();
                aboutDialog.Activate();
                // Turning Topmost on and then off lifts the new window above Visual Studio once,
                // without leaving it pinned on top.
                aboutDialog.Topmost = true;
                aboutDialog.Topmost = false;
                aboutDialog.Focus();
            });
        }

    }
}
