/*
 * Install step that copies the running installer's files into a persistent folder, so the
 * uninstall entry can launch the installer later.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Installer.Helpers;

namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common.Install
{
    public class CopyInstallerToAppDataStep : ExecutorStepBase<InstallState>
    {
        protected override async Task ExecuteCore()
        {
            string destination = EnvironmentConfiguration.Instance.GetPaths().LatestDownloadedInstallerFolder;

            // The destination is created first, because the copy calls below need it to exist.
            FileSystemHelper.EnsureDirectoryCreated(destination);

            // Only top-level files are copied. Subfolders are not included.
            foreach (string file in Directory.GetFiles(State.InstallerDirectory, "*", SearchOption.TopDirectoryOnly))
            {
                string filename = Path.GetFileName(file);

                // Archives are skipped, case-insensitively. "Setup.exe" is copied, while
                // "ext.VSIX" and "pack.Zip" are not.
                if (false == filename.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) &&
                    false == filename.EndsWith(".vsix", StringComparison.OrdinalIgnoreCase))
                {
                    await FileSystemHelper.CopyFileAsync(file, Path.Combine(destination, filename));
                }
            }

            // The backup path is derived from the entry assembly's file name, not checked against
            // the copied files. RegisterForUninstallationStep reads it afterwards.
            State.InstallerBackupExePath = Path.Combine(
                EnvironmentConfiguration.Instance.GetPaths().LatestDownloadedInstallerFolder,
                Path.GetFileName(Assembly.GetEntryAssembly().Location));
        }
    }
}
