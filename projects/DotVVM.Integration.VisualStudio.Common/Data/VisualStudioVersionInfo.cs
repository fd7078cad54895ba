/*
 * Plain mutable record for one installation: its version, name, path, preview flag and installed
 * extension version.
 */
namespace DotVVM.Integration.VisualStudio.Common.Data
{
    public class VisualStudioVersionInfo
    {
        public bool IsPreview { get; set; }
        public string Version { get; set; }
        public string VersionName { get; set; }
        public string InstallPath { get; set; }
        public string CurrentlyInstalledExtensionVersion { get; set; }


        /// <summary>
        /// Joins name, version and path: VersionName "X", Version "15.0", InstallPath "C:\VS" gives
        /// "X 15.0 (C:\VS)".
        /// </summary>
        public override string ToString() => VersionName + " " + Version + " (" + InstallPath + ")";
    }
}
