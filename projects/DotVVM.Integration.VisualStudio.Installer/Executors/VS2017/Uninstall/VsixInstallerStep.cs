/*
 * Removes the pro extension by id through VsixInstallerHelper. It targets the install path, SKU
 * name, SKU version and instance id held in UninstallState.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Uninstall
{
    public class VsixInstallerStep : ExecutorStepBase<UninstallState>
    {
        protected override async Task ExecuteCore()
        {
            await VsixInstallerHelper.UninstallExtension(State.VisualStudioInstallPath, State.ProExtensionId, State.SkuName, State.SkuVersion, State.InstanceId);
        }
    }
}
