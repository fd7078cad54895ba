/*
 * Install-specific state that the install steps fill in and read in order. The archive path and
 * ready flag come from the offline and download steps. The extracted and .vsix paths come from
 * ExtractArchiveStep, and the install directory from InstallExtensionToUserProfileStep.
 */
namespace DotVVM.Integration.VisualStudio.Installer.Executors.Common
{
    public class InstallState : CommonState
    {
        public string ExtensionArchivePath { get; set; }

        /// <summary>
        /// Set to true by TryGetOfflineArchiveStep or DownloadArchiveStep. DownloadArchiveStep
        /// skips when it is already true.
        /// </summary>
        public bool IsExtensionArchiveReady { get; set; }

        public string InstallerBackupExePath { get; set; }

        public string CurrentlyInstalledVersion { get; set; }

        public string ExtractedArchivePath { get; set; }

        public string VsixPath { get; set; }

        public string ExtensionInstallDirectory { get; set; }

        /// <summary>
        /// Becomes part of the registry value names that AddExtensionRegistryEntriesStep writes.
        /// </summary>
        public string ExtensionVersionToInstall { get; set; }
    }
}
