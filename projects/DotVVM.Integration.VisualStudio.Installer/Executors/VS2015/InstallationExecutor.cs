/*
 * Runs the VS2015 install as a fixed sequence of steps sharing one InstallState. It gets or
 * downloads the archive and extracts it, then removes old extension files and registry entries. It
 * copies the new files into each profile and registers them, then clears the component model cache
 * around a devenv /setup run. Steps run strictly in order and any exception stops the sequence, so
 * CleanupStep runs only after every other step succeeds.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015
{
    public class InstallationExecutor : ExecutorBase
    {
        public InstallState State { get; set; }

        /// <summary>
        /// Performs the VS2015 extension installation.
        /// </summary>
        public override async Task Execute()
        {
            // Steps report percentages through State.SetProgress, which now raises
            // ProgressChanged. The stage-change calls below pass 0 percent.
            State.SetProgress = OnProgressChanged;

            OnProgressChanged(0, InstallationProgress.Downloading);

            await ExecuteStep(State, new TryGetOfflineArchiveStep());
            await ExecuteStep(State, new DownloadArchiveStep());

            OnProgressChanged(0, InstallationProgress.Downloaded);

            await ExecuteStep(State, new ExtractArchiveStep());
            
            OnProgressChanged(0, InstallationProgress.RemovingFreeVs);
            
            await ExecuteStep(State, new DeleteOldExtensionFilesStep());
            await ExecuteStep(State, new DeleteOldExtensionRegistryEntriesStep());

            OnProgressChanged(0, InstallationProgress.Installing);

            await ExecuteStep(State, new InstallExtensionToUserProfileStep());
            await ExecuteStep(State, new AddExtensionRegistryEntriesStep());
            // The cache is deleted both before and after devenv /setup.
            await ExecuteStep(State, new DeleteComponentModelCacheStep());

            await ExecuteStep(State, new ForceVisualStudioConfigurationUpdateStep());
            await ExecuteStep(State, new DeleteComponentModelCacheStep());

            OnProgressChanged(0, InstallationProgress.Finishing);

            await ExecuteStep(State, new CleanupStep());
        }

        public override System.Collections.Generic.IEnumerable<System.Action> GetAfterInstallTasks()
        {
            // Lazily yields one action that starts devenv.exe from the install folder when the
            // caller invokes it.
            yield return () => { Process.Start(Path.Combine(State.VisualStudioInstallPath, @"devenv.exe")); };
        }
    }
}
