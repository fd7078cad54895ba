/*
 * Runs the VS2017 install as an ordered sequence of steps sharing one InstallState. It finds or
 * downloads the archive, extracts it and locates its .vsix. It then uninstalls any current
 * version, runs RemoveDotvvmExtensionDirectoriesStep, installs the .vsix and deletes the temp
 * folder. An exception from any step skips all later steps, cleanup included.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2017.Install;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2017
{
    public class InstallationExecutor : ExecutorBase
    {
        public InstallState State { get; set; }

        /// <summary>
        /// Performs the VS2017 extension installation.
        /// </summary>
        public override async Task Execute()
        {
            // Routes step progress to ProgressChanged. The stage calls below send 0 percent.
            State.SetProgress = OnProgressChanged;

            OnProgressChanged(0, InstallationProgress.Downloading);

            await ExecuteStep(State, new TryGetOfflineArchiveStep());
            await ExecuteStep(State, new DownloadArchiveStep());

            OnProgressChanged(0, InstallationProgress.Downloaded);

            await ExecuteStep(State, new ExtractArchiveStep());
            
            OnProgressChanged(0, InstallationProgress.RemovingFreeVs);
            
            await ExecuteStep(State, new VsixInstallerUninstallCurrentVersionStep());
            await ExecuteStep(State, new RemoveDotvvmExtensionDirectoriesStep());

            OnProgressChanged(0, InstallationProgress.Installing);
            
            await ExecuteStep(State, new VsixInstallerStep());

            OnProgressChanged(0, InstallationProgress.Finishing);

            await ExecuteStep(State, new CleanupStep());
        }

        public override IEnumerable<Action> GetAfterInstallTasks()
        {
            // Yields one action that starts devenv.exe from the install folder when invoked.
            yield return () => { Process.Start(Path.Combine(State.VisualStudioInstallPath, @"devenv.exe")); };
        }
    }
}
