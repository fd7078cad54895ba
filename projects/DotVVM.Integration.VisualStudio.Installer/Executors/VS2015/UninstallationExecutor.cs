/*
 * Uninstalls the VS2015 extension with the shared steps, in order: delete extension folders,
 * delete registry entries, clear the component model cache, then run devenv /setup. UninstallState
 * is passed to CommonState steps, so it converts to CommonState.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015
{
    public class UninstallationExecutor : ExecutorBase
    {
        public UninstallState State { get; set; }

        /// <summary>
        /// Performs extension uninstallation.
        /// </summary>
        public override async Task Execute()
        {
            State.SetProgress = OnProgressChanged;
            await ExecuteStep(State, new DeleteOldExtensionFilesStep());
            await ExecuteStep(State, new DeleteOldExtensionRegistryEntriesStep());
            await ExecuteStep(State, new DeleteComponentModelCacheStep());
            await ExecuteStep(State, new ForceVisualStudioConfigurationUpdateStep());
        }
    }
}
