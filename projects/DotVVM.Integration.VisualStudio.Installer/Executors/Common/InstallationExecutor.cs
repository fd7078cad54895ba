/*
 * Runs the common install steps against a shared InstallState and reports progress through
 * ExecutorBase.OnProgressChanged.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common.Install;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Install;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common
{
    public class InstallationExecutor : ExecutorBase
    {
        public InstallState State { get; set; }

        public override async Task Execute()
        {
            // Connects step progress to the executor's own reporting. State must be set before
            // Execute is called.
            State.SetProgress = OnProgressChanged;

            OnProgressChanged(0, InstallationProgress.Finishing);

            // Order matters: this step sets InstallerBackupExePath, which the registration step
            // below writes into the registry.
            await ExecuteStep<InstallState>(State, new CopyInstallerToAppDataStep());
            await ExecuteStep<InstallState>(State, new RegisterForUninstallationStep());

            // 100 with Done is reported only if both steps finish without throwing.
            OnProgressChanged(100, InstallationProgress.Done);
        }
    }
}
