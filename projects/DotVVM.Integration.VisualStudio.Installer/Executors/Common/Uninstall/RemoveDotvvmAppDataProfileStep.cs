/*
 * Uninstall step that deletes the profile data directory, taking its path from the shared
 * environment configuration and deleting it through the file-system helper.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common.Uninstall
{
    public class RemoveDotvvmAppDataProfileStep : ExecutorStepBase<UninstallState>
    {
        /// <summary>
        /// Reads no step state; the path is looked up each time the step runs, not when the step is
        /// created.
        /// </summary>
        protected override async Task ExecuteCore()
        {
            // Deletes the DotVVM profile folder in AppData (settings, account and licence files).
            await FileSystemHelper.SafeDeleteDirectory(EnvironmentConfiguration.Instance.GetPaths().ProfileDataPath);
        }
    }
}
