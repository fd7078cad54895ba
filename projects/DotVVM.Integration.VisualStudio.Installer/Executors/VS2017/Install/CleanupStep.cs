/*
 * Deletes the temp folder that ExtractArchiveStep stored in ExtractedArchivePath. It is the final
 * install step.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install
{
    public class CleanupStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            await FileSystemHelper.SafeDeleteDirectory(State.ExtractedArchivePath);
        }
    }
}
