/*
 * Follows the same handler pattern as its siblings, but SetupCommands adds nothing to the menu
 * command service, so no menu entry is routed to Execute. Execute queues an empty delegate on the
 * current thread's dispatcher, which later runs with no effect.
 */
using System;
using System.ComponentModel.Design;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Threading;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.Resources;
using EnvDTE80;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.Web.Editor.Host;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    public class ReportingCommandHandler 
    {
        public ReportingCommandHandler()
        {
        }

        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
        }

        public void Execute(object sender, EventArgs eventArgs)
        {
            Dispatcher.CurrentDispatcher.InvokeAsync(() =>
            {
                
            });
        }

    }
}
