using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common.Uninstall
{
    public class RemoveDotvvmAppDataProfileStep : ExecutorStepBase<UninstallState>
    {
        protected override async Task ExecuteCore()
        {
            // Deletes the whole local data folder, which includes the installer copy kept for
            // uninstalling.
            await FileSystemHelper.SafeDeleteDirectory(EnvironmentConfiguration.Instance.GetPaths().LocalDataPath);
        }
    }
}
