/*
 * Install step that downloads the extension archive for Visual Studio 2015 unless an earlier step
 * already found one on disk. It uses the first URL from the persistent environment configuration
 * and reports progress through State.SetProgress.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common.Install;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class DownloadArchiveStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            // TryGetOfflineArchiveStep sets this flag when the archive file already exists, so
            // that case skips the download.
            if (!State.IsExtensionArchiveReady)
            {
                // The version argument is null. First() throws InvalidOperationException when no
                // URL comes back.
                var url = EnvironmentConfiguration.Instance.GetPersistent().ExtensionType.GetDownloadExtensionSpecificVersionApiUrl(
                    VisualStudioVersion.VS2015, null).First();

                await DownloadHelper.DownloadFile(url, State.ExtensionArchivePath, State.SetProgress);

                // The flag is set only after the download completes, so a failed download leaves
                // it false.
                State.IsExtensionArchiveReady = true;
            }
        }
    }
}
