/*
 * Detects a single Visual Studio 2015 installation from the registry, reports its prerequisites
 * and builds install and uninstall executors for it. GetInstalledVersions yields at most one
 * entry, and only when the DTE 14.0 class is registered and an install directory is recorded. That
 * entry carries the extension version read from the manifest in the version's static extension
 * directory. Both executor factories fill a state object with the installer directory, two
 * extension folders and the installation path, and the install state also points at the VS2015
 * archive in the installer directory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2015;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;
using Microsoft.Win32;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public class VS2015InstallationProvider : IVisualStudioInstallationProvider
    {
        private const string VS2015Version = "14.0";
        private const string VisualStudioRegistryPath = @"SOFTWARE\Microsoft\VisualStudio";
        private const string VisualStudioUpdateRegistryPath = @"SOFTWARE\Microsoft\DevDiv\vs\Servicing\14.0\devenv";
        /// <summary>
        /// Compared as a System.Version against the registry UpdateVersion value in
        /// IsVs2015Update3Installed.
        /// </summary>
        private const string VisualStudioMinVersion = "14.0.25420"; // Update 3
        private const string WebToolsMinVersion = "14.1.30801.0";


        public IEnumerable<VisualStudioVersionInfo> GetInstalledVersions()
        {
            if (IsVS2015Installed())
            {
                var installDir = GetInstallDir();
                // A registered DTE class without a recorded install directory yields nothing,
                // because GetInstallDir then returns null or an empty string.
                if (!string.IsNullOrEmpty(installDir))
                {
                    yield return new VisualStudioVersionInfo
                    {
                        Version = VS2015Version,
                        VersionName = "Visual Studio 2015",
                        InstallPath = installDir,
                        CurrentlyInstalledExtensionVersion = GetCurrentlyInstalledDotvvmVersion()
                    };
                }

                
            }

        }
        
        private string GetCurrentlyInstalledDotvvmVersion()
        {
            return VsixManifestHelper.GetExtensionVersionFromManifest(PathsHelper.GetStaticDotvvmExtensionDirectory(VS2015Version));
        }

        private string GetInstallDir()
        {
            // Reads from the 32-bit registry view of HKLM; a missing key gives null through the
            // null-conditional chain, and a missing InstallDir value gives the empty-string
            // default.
            return RegistryHelper.OpenPath(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32), RegistryKeyStrategy.ReturnNullIfNotExists, VisualStudioRegistryPath, VS2015Version)?.GetValue("InstallDir", string.Empty)?.ToString();
        }

         private bool IsVS2015Installed()
         {
            // DTE 12 = Visual Studio 2013
            // DTE 14 = Visual Studio 2015
            return Registry.ClassesRoot.GetSubKeyNames().Contains("VisualStudio.DTE.14.0");
         }

        /// <summary>
        /// Lazy sequence: each IsInstalled check runs only when its item is enumerated, and each
        /// InstallAction starts its URL only when invoked.
        /// </summary>
        public IEnumerable<InstalledProgramRequirement> GetRequirements(VisualStudioVersionInfo version)
        {
            yield return new InstalledProgramRequirement()
            {
                Name = "Visual Studio 2015",
                RequiredVersionName = $"Update 3 (>= {VisualStudioMinVersion})",
                IsInstalled = IsVs2015Update3Installed(),
                InstallAction = () => System.Diagnostics.Process.Start("http://go.microsoft.com/fwlink/?LinkId=691129")
            };

            yield return new InstalledProgramRequirement()
            {
                Name = "ASP.NET and Web Tools",
                RequiredVersionName = $"(>= {WebToolsMinVersion})",
                IsInstalled = WebToolsVersionHelper.AreWebToolsInstalled(version, WebToolsMinVersion),
                InstallAction = () => System.Diagnostics.Process.Start("https://visualstudiogallery.msdn.microsoft.com/c94a02e9-f2e9-4bad-a952-a63a967e3935")
            };
        }
        public ExecutorBase GetInstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {
            var installerDirectory = PathsHelper.GetInstallerDirectory();

            // Both the per-user profile extensions folder and the installation's global extensions
            // folder are listed, while the VS2017 provider lists only the profile folder; the
            // version to install is stored as a string, e.g. new Version(2, 1, 0) becomes "2.1.0".
            var state = new InstallState()
            {
                InstallerDirectory = installerDirectory,
                ExtensionArchivePath = System.IO.Path.Combine(installerDirectory, "Archive.VS2015.zip"),
                VisualStudioVersion = version.Version,
                VisualStudioProfileExtensionsFolders = new []
                {
                    PathsHelper.GetVsProfileExtensionsFolderPath(version.Version),
                    PathsHelper.GetVersionExtensionsGlobalFolderPath(version)
                },
                VisualStudioInstallPath = version.InstallPath,
                ExtensionVersionToInstall = extensionVersion.ToString(),
                ProExtensionId = "1B39C66B-16E9-4B17-A90D-841357CC282C"
                
            };
            return new Executors.VS2015.InstallationExecutor()
            {
                State = state
            };
        }

        public ExecutorBase GetUninstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {

            var installerDirectory = PathsHelper.GetInstallerDirectory();

            // Uses the same paths as the install state, without the archive and the version to
            // install.
            var state = new UninstallState()
            {
                InstallerDirectory = installerDirectory,
                VisualStudioVersion = version.Version,
                VisualStudioProfileExtensionsFolders = new[]
                {
                    PathsHelper.GetVsProfileExtensionsFolderPath(version.Version),
                    PathsHelper.GetVersionExtensionsGlobalFolderPath(version)
                },
                VisualStudioInstallPath = version.InstallPath,
                ProExtensionId = "1B39C66B-16E9-4B17-A90D-841357CC282C"
            };
            return new Executors.VS2015.UninstallationExecutor()
            {
                State = state
            };
        }


        public bool IsVs2015Update3Installed()
        {
            var key = RegistryHelper.OpenPath(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32), RegistryKeyStrategy.ReturnNullIfNotExists, VisualStudioUpdateRegistryPath);
            // A missing servicing key counts as not installed; otherwise the versions compare
            // field by field, e.g. "14.0.25431.1" passes because its third field 25431 is greater
            // than 25420.
            return key != null && new Version((string)key.GetValue("UpdateVersion")) >= new Version(VisualStudioMinVersion);
        }
    }
}
