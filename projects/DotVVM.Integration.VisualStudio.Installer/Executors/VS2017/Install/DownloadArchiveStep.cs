/*
 * Downloads the VS2017 archive from the first configured URL when no offline copy was found,
 * passing SetProgress along, and marks the archive ready afterwards. An empty URL list makes First
 * throw.
 */
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install
{
    public class DownloadArchiveStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            if (!State.IsExtensionArchiveReady)
            {
                string vsUrl = EnvironmentConfiguration.Instance.GetPersistent().ExtensionType.GetDownloadExtensionSpecificVersionApiUrl(VisualStudioVersion.Vs2017).First();
                await DownloadHelper.DownloadFile(vsUrl, State.ExtensionArchivePath, State.SetProgress);
                State.IsExtensionArchiveReady = true;
            }
        }
    }
}
