/*
 * Shows the about dialog in response to a menu command registered as id 4 in the buttons command
 * group. Execute starts the async fetch and display on the joinable task factory and does not wait
 * for it.
 */
using DotVVM.Integration.VisualStudio.Dialogs;
using Microsoft.VisualStudio.Shell;
using System;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public class AboutUsCommandHandler : DotvvmMenuCommand
    {
        private DialogFactory dialogFactory;

        public AboutUsCommandHandler(DialogFactory dialogFactory)
            : base(PackageGuids.ButtonsGuid, 4)
        {
            this.dialogFactory = dialogFactory;
        }

        public override void Execute(object sender, EventArgs eventArgs)
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                var window = await dialogFactory.GetAboutDialogAsync();
                window.Show();
                window.Activate();
                // Setting Topmost and then clearing it raises the window above the others once,
                // without keeping it pinned on top.
                window.Topmost = true;
                window.Topmost = false;
                window.Focus();
            });
        }
    }
}
