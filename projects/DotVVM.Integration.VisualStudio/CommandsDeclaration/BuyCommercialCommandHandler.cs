/*
 * Registers menu command 8, which opens the purchase page in the default browser. It also hooks
 * the static Activate delegate so the command is disabled whenever the license facade reports a
 * license.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.Web.Editor.Host;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    class BuyCommercialCommandHandler
    {
        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            var cmdId = new CommandID(PackageGuids.ButtonsGuid, 8);
            var command = new OleMenuCommand(Execute, cmdId);

            mcs.AddCommand(command);

            // Activate is static, so every instance that ran SetupCommands adds a subscription.
            // The facade is fetched on each invocation, so the enabled state follows the current
            // license.
            Activate += () =>
            {
                var licenseFacade = WebEditor.ExportProvider.GetExportedValue<ILicenseFacade>();
                command.Enabled = !licenseFacade.IsLicensed;
            };
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
            Process.Start("https://www.framework-vendor.example/landing/visual-studio-extension");
        }

        internal static Action Activate;
    }
}
