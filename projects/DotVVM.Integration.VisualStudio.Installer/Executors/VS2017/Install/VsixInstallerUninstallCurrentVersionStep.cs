/*
 * Uninstalls the existing pro extension by id before the new one is installed, and does nothing
 * when CurrentlyInstalledVersion is null. It passes null where the uninstall step passes an
 * instance id.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install
{
    public class VsixInstallerUninstallCurrentVersionStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            if (State.CurrentlyInstalledVersion == null)
            {
                return;
            }

            await VsixInstallerHelper.UninstallExtension(State.VisualStudioInstallPath, State.ProExtensionId, State.SkuName, State.SkuVersion, null);
        }
    }
}
