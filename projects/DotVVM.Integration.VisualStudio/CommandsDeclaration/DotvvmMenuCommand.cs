using System;
using System.ComponentModel.Design;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.CommandsDeclaration
{
    /// <summary>
    /// A menu command of the package, identified by its command group and id. SetupCommands adds
    /// it to the package's menu command service, which then calls Execute.
    /// </summary>
    public abstract class DotvvmMenuCommand
    {
        public CommandID CommandId { get; }

        public OleMenuCommand MenuCommand { get; private set; }

        protected DotvvmMenuCommand(Guid commandGroup, int commandId)
        {
            CommandId = new CommandID(commandGroup, commandId);
        }

        public void SetupCommands(DTE2 dte, OleMenuCommandService mcs)
        {
            MenuCommand = new OleMenuCommand(Execute, CommandId);
            mcs.AddCommand(MenuCommand);
        }

        public abstract void Execute(object sender, EventArgs e);
    }
}
