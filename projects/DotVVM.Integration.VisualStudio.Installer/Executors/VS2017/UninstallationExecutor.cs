/*
 * Uninstalls the VS2017 extension in two ordered steps: the VSIX installer removes the pro
 * extension, then RemoveDotvvmExtensionDirectoriesStep runs. If the first step throws, the second
 * never runs.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Uninstall;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017
{
    public class UninstallationExecutor : ExecutorBase
    {
        public UninstallState State { get; set; }

        /// <summary>
        /// Performs extension uninstallation.
        /// </summary>
        public override async Task Execute()
        {
            await ExecuteStep(State, new VsixInstallerStep());
            await ExecuteStep(State, new RemoveDotvvmExtensionDirectoriesStep());
        }
    }
}
