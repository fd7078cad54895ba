/*
 * Runs devenv.exe /setup from the install folder with no window, on a thread-pool thread. It waits
 * at most 300000 ms, which is five minutes.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.VS2015.Common
{
    public class ForceVisualStudioConfigurationUpdateStep : ExecutorStepBase<CommonState>
    {
        protected override async Task ExecuteCore()
        {
            await Task.Run(() =>
            {
                var psi = new ProcessStartInfo(Path.Combine(State.VisualStudioInstallPath, "devenv.exe"));
                psi.Arguments = "/setup";
                psi.CreateNoWindow = true;
                // A null process skips the wait. A timeout isn't treated as a failure.
                Process.Start(psi)?.WaitForExit(300000);
            }).ConfigureAwait(false);
        }
    }
}
