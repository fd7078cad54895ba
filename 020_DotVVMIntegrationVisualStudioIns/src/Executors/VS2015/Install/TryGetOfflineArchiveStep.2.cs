/*
 * Install step that checks whether the extension archive is already at ExtensionArchivePath. If it
 * is, the step marks it ready so DownloadArchiveStep skips the download.
 */
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class TryGetOfflineArchiveStep : ExecutorStepBase<InstallState>
    {
        /// <summary>
        /// Synchronous, so it returns an already completed task.
        /// </summary>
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
