/*
 * Finds Visual Studio 2017 installations through the Visual Studio setup configuration COM API,
 * reports their prerequisites from the installed package versions, and builds install and
 * uninstall executors for each installation. GetQuery obtains the COM query object.
 * GetInstalledVersions walks every setup instance it enumerates, and GetInstalledVersion turns a
 * completed 15.x instance into a VisualStudio2017VersionInfo. That richer type carries the
 * instance id, SKU, package list, setup engine path and a per-instance profile version.
 * GetRequirements and both executor factories cast to it, so they expect entries produced by this
 * provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.Installer.Executors;
using DotVVM.Integration.VisualStudio.Installer.Executors.Common;
using DotVVM.Integration.VisualStudio.Installer.Executors.VS2017;
using DotVVM.Integration.VisualStudio.Installer.Helpers;
using DotVVM.Integration.VisualStudio.Installer.ViewModels;
using Microsoft.VisualStudio.Setup.Configuration;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    public class VS2017InstallationProvider : IVisualStudioInstallationProvider
    {
        private const string VisualStudio2017Version = "15.0";
        private const string WebToolsMinVersion = "15.0.31125.0";

        /// <summary>
        /// COM HRESULT for a class that is not registered; catching it switches GetQuery to the
        /// app-local fallback.
        /// </summary>
        private const int REGDB_E_CLASSNOTREG = -2147221164;

        /// <summary>
        /// Export of the native setup configuration library, used only when COM activation fails; a
        /// negative return value signals failure.
        /// </summary>
        [DllImport("Microsoft.VisualStudio.Setup.Configuration.Native.dll", ExactSpelling = true)]
        private static extern int GetSetupConfiguration(
            [MarshalAs(UnmanagedType.Interface)] out ISetupConfiguration configuration,
            IntPtr reserved);


        /// <summary>
        /// An iterator, so the COM query starts only when the caller begins enumerating, and
        /// instances are pulled one at a time.
        /// </summary>
        public IEnumerable<VisualStudioVersionInfo> GetInstalledVersions()
        {
            var query = GetQuery(); 
            var helper = (ISetupHelper)query;
            var enumerator = ((ISetupConfiguration2)query).EnumAllInstances();
            // One-element buffer: each Next call fetches at most one instance into slot 0.
            var instances = new ISetupInstance[1]; 
            int fetched;
            do
            {
                // Next reports 0 in fetched once the enumerator is exhausted, which ends the loop.
                enumerator.Next(1, instances, out fetched);
                if (fetched > 0)
                {
                    var visualStudioVersionInfo = GetInstalledVersion(instances[0], helper);

                    // Incomplete instances and versions outside 15.x (both returned as null) are
                    // left out, and so are previews.
                    if(visualStudioVersionInfo != null && !visualStudioVersionInfo.IsPreview && visualStudioVersionInfo.Version == VisualStudio2017Version)
                        yield return visualStudioVersionInfo;
                }
            }
            while (fetched > 0);
        }

        private ISetupConfiguration GetQuery()
        { 

            // COM activation is tried first; only the class-not-registered HRESULT falls back to
            // the native export, and any other COMException propagates.
            try
            {
                // Try to CoCreate the class object.
                return new SetupConfiguration();
            }
            catch (COMException ex) when (ex.HResult == REGDB_E_CLASSNOTREG)
            {
                // Try to get the class object using app-local call.
                int hr = GetSetupConfiguration(out var query, IntPtr.Zero);

                // Negative HRESULTs are failures, and the code is kept on the thrown COMException.
                if (hr < 0)
                    throw new COMException("Failed to get the query.", hr);

                return query;
            } 
        }

        private VisualStudioVersionInfo GetInstalledVersion(ISetupInstance setupInstance, ISetupHelper helper)
        {
            var setupInstance2 = (ISetupInstance2)setupInstance;
            // Only instances in the Complete state are reported; any other state returns null.
            if (setupInstance2.GetState() != InstanceState.Complete)
                return null;

            // Skip unsupported versions
            if(!setupInstance.GetInstallationVersion().StartsWith("15."))
                return null;

            var instanceId = setupInstance2.GetInstanceId();
            // Joins the version and the instance id, e.g. id "a1b2c3d4" gives "15.0_a1b2c3d4",
            // which names the per-instance profile extensions folder used by the current-version
            // lookup and by both executors.
            var userProfileVersion = VisualStudio2017Version + "_" + instanceId;
            // A case-sensitive "pre" substring in the installation name marks a preview, and a
            // null name counts as not a preview.
            var isPreview = setupInstance.GetInstallationName()?.Contains("pre") ?? false;
            var name = setupInstance.GetDisplayName(0) + (isPreview ? " Preview" : "");
            var installationPath = setupInstance.GetInstallationPath();
            // The last folder of the installation path is taken as the SKU, e.g.
            // C:\VS\Professional gives "Professional", which GetValidSku shortens to "Pro".
            var skuName = Path.GetFileName(installationPath);
            var packages = setupInstance2.GetPackages();
            var currentVersion = GetCurrentlyInstalledVersion(userProfileVersion);
            // Every setup property is converted to its string form; an instance without
            // setupEngineFilePath makes the indexer below throw KeyNotFoundException.
            var linqProperties = setupInstance2.GetProperties().GetNames().ToDictionary(p => p, p => ((dynamic)setupInstance2.GetProperties().GetValue(p)).ToString());
            var setupPath = (string)linqProperties["setupEngineFilePath"];

            // InstallPath points at the IDE folder under the installation root, e.g.
            // C:\VS\Professional becomes C:\VS\Professional\Common7\IDE.
            return new VisualStudio2017VersionInfo()
            {
                Version = VisualStudio2017Version,
                InstallPath = Path.Combine(installationPath, @"Common7\IDE"),
                VersionName = name,
                IsPreview = isPreview,
                InstanceId = instanceId,
                PackageVersions = packages.Select(p => new KeyValuePair<string, string>(p.GetId(), p.GetVersion())).ToList(),
                CurrentlyInstalledExtensionVersion = currentVersion,
                SkuName = GetValidSku(skuName),
                VisualStudioSetupPath = setupPath,
                UserProfileVersion = userProfileVersion
                
            };
        }

        /// <summary>
        /// Maps only "Professional" to "Pro"; other folder names such as "Enterprise" or
        /// "Community" pass through unchanged.
        /// </summary>
        private static string GetValidSku(string skuName)
        {
            if (skuName == "Professional")
            {
                return "Pro";
            }
            return skuName;
        }

        /// <summary>
        /// Returns null when no generated DotVVM extension folder exists under the instance's
        /// profile extensions folder; otherwise it returns the version from that folder's manifest.
        /// </summary>
        private string GetCurrentlyInstalledVersion(string userProfileVersion)
        {
            var currentlyInstalledExtensionPath = PathsHelper.FindAutogeneratedDotvvmExtensionDirectory(PathsHelper.GetVsProfileExtensionsFolderPath(userProfileVersion));
            if (currentlyInstalledExtensionPath == null)
                return null;

            return VsixManifestHelper.GetExtensionVersionFromManifest(currentlyInstalledExtensionPath);
        }

        public IEnumerable<InstalledProgramRequirement> GetRequirements(VisualStudioVersionInfo version)
        {
            // Because this is an iterator, the cast runs on first enumeration and throws
            // InvalidCastException for entries not produced by this provider.
            var version2017 = (VisualStudio2017VersionInfo)version;


            // Checked against the instance's recorded package list, and the install action starts
            // the setup engine executable.
            yield return new InstalledProgramRequirement()
            {
                IsInstalled = version2017.IsProductInstalled("Microsoft.VisualStudio.Workload.NetWeb", new Version("15.0.25831.0")),
                Name = "ASP.NET and Web development Workload",
                RequiredVersionName = "15.0.25831.0",
                InstallAction = () => System.Diagnostics.Process.Start(version2017.VisualStudioSetupPath)
            };

            // The requirement passes when either the Roslyn compiler package or the language
            // services package is at least this version, e.g. a compiler package at 15.0.27019.1
            // is enough on its own.
            var rosylynVersion = "15.0.27019.1";
            yield return new InstalledProgramRequirement()
            {

                Name = "Visual Studio 2017 (>= 15.5.1)",
                IsInstalled = version2017.IsProductInstalled("Microsoft.VisualStudio.Component.Roslyn.Compiler", new Version(rosylynVersion)) || version2017.IsProductInstalled("Microsoft.VisualStudio.Component.Roslyn.LanguageServices", new Version(rosylynVersion)),
                RequiredVersionName = rosylynVersion,
                InstallAction = () => System.Diagnostics.Process.Start(version2017.VisualStudioSetupPath)
            };

            yield return new InstalledProgramRequirement()
            {
                Name = "ASP.NET and Web Tools",
                RequiredVersionName = $"(>= {WebToolsMinVersion})",
                IsInstalled = WebToolsVersionHelper.AreWebToolsInstalled(version, WebToolsMinVersion),
                InstallAction = () => System.Diagnostics.Process.Start("https://visualstudiogallery.msdn.microsoft.com/c94a02e9-f2e9-4bad-a952-a63a967e3935")
            };

                
            yield return new InstalledProgramRequirement()
            {
                IsInstalled = version2017.IsProductInstalled("Microsoft.VisualStudio.Workload.NetCoreTools", new Version("15.0.25831.0")),
                Name = ".NET Core cross-platform development Workload",
                RequiredVersionName = "15.0.25831.0",
                InstallAction = () => System.Diagnostics.Process.Start(version2017.VisualStudioSetupPath)
            };
        }

        public ExecutorBase GetInstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {
            var version2017 = (VisualStudio2017VersionInfo)version;
            var installerDirectory = PathsHelper.GetInstallerDirectory();

            // Unlike the VS2015 state, this one also carries the SKU, the instance id and the
            // currently installed extension version, and it lists only the per-instance profile
            // extensions folder; SkuVersion receives the same "15.0" string as
            // VisualStudioVersion.
            var state = new InstallState()
            {
                InstallerDirectory = installerDirectory,
                ExtensionArchivePath = System.IO.Path.Combine(installerDirectory, "Archive.VS2017.zip"),
                VisualStudioVersion = version2017.Version,
                VisualStudioInstallPath = version2017.InstallPath,
                ExtensionVersionToInstall = extensionVersion.ToString(),
                SkuName = version2017.SkuName,
                SkuVersion = version2017.Version,
                CurrentlyInstalledVersion = version2017.CurrentlyInstalledExtensionVersion,
                InstanceId = version2017.InstanceId,
                VisualStudioProfileExtensionsFolders = new []
                {
                    PathsHelper.GetVsProfileExtensionsFolderPath(version2017.UserProfileVersion)
                },
                ProExtensionId = "1B39C66B-16E9-4B17-A90D-841357CC282D"
                
            };

            return new Executors.VS2017.InstallationExecutor()
            {
                State = state
            };


        }

        public ExecutorBase GetUninstallExecutor(VisualStudioVersionInfo version, Version extensionVersion)
        {
            var version2017 = (VisualStudio2017VersionInfo)version;

            var installerDirectory = PathsHelper.GetInstallerDirectory();

            // Mirrors the install state without the archive, SKU and version fields.
            var state = new UninstallState()
            {
                InstallerDirectory = installerDirectory,
                VisualStudioVersion = version2017.Version,
                VisualStudioInstallPath = version2017.InstallPath,
                InstanceId = version2017.InstanceId,
                VisualStudioProfileExtensionsFolders = new []
                {
                    PathsHelper.GetVsProfileExtensionsFolderPath(version2017.UserProfileVersion)
                },
                ProExtensionId = "1B39C66B-16E9-4B17-A90D-841357CC282D"
            };

            return new Executors.VS2017.UninstallationExecutor()
            {
                State = state
            };
        }
    }
}
