/*
 * Runs the uninstall as two steps, awaiting each before starting the next.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common.Uninstall;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common
{
    public class UninstallationExecutor : ExecutorBase
    {
        /// <summary>
        /// The one instance that Execute passes to both steps.
        /// </summary>
        public UninstallState State { get; set; }

        public override async Task Execute()
        {
            // The uninstall entry is removed first, then the DotVVM profile folder.
            await ExecuteStep<UninstallState>(State, new DeleteDotvvmUninstallerRegistryKeyStep());
            // Starts only after the registry step's task completes, so an exception from that step
            // stops the run before this one.
            await ExecuteStep<UninstallState>(State, new RemoveDotvvmAppDataProfileStep());
        }
    }
}
