/*
 * Marks the archive ready when a file already exists at ExtensionArchivePath, so
 * DownloadArchiveStep skips the download. Otherwise the flag is left unchanged.
 */
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class TryGetOfflineArchiveStep : ExecutorStepBase<InstallState>
    {
        protected override Task ExecuteCore()
        {
            if (File.Exists(State.ExtensionArchivePath))
            {
                State.IsExtensionArchiveReady = true;
            }

            return Task.CompletedTask;
        }
    }
}
