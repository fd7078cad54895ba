/*
 * Last install step. It removes the temporary folder that ExtractArchiveStep filled, using the
 * path that step stored in the shared state.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install
{
    public class CleanupStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            await FileSystemHelper.SafeDeleteDirectory(State.ExtractedArchivePath);
        }
    }
}
