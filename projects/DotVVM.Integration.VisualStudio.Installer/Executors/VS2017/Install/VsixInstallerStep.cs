/*
 * Installs the .vsix that ExtractArchiveStep found, through VsixInstallerHelper. It targets the
 * install path, SKU name, SKU version and instance id held in State.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install
{
    public class VsixInstallerStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            await VsixInstallerHelper.InstallExtension(State.VisualStudioInstallPath, State.VsixPath, State.SkuName, State.SkuVersion, State.InstanceId);
        }
    }
}
