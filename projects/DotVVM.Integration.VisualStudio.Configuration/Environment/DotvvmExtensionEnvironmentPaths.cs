/*
 * Computes where the extension keeps its settings, licensing and download files, all derived from
 * special folders that the injected IEnvironmentFolderPathsProvider resolves. Nearly every file
 * sits under ProfileDataPath in roaming application data, while the Shared members point at local
 * application data. Nothing is cached: each getter asks the provider again, and because the
 * members are virtual a subclass can relocate any path.
 */
using System;
using System.IO;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public class DotvvmExtensionEnvironmentPaths
    {
        private IEnvironmentFolderPathsProvider EnvironmentProvider { get; }

        public DotvvmExtensionEnvironmentPaths(IEnvironmentFolderPathsProvider environmentProvider)
        {
            EnvironmentProvider = environmentProvider;
        }

        /// <summary>
        /// Sits one level above ProfileDataPath, in the folder that PrironiaProfileDataPath
        /// returns.
        /// </summary>
        public virtual string LatestDownloadedInstallerFolder
        {
            get => Path.Combine(PrironiaProfileDataPath, "DotVVMInstaller");
        }

        /// <summary>
        /// Each configuration file has a matching backup path. EnvironmentConfiguration.Save copies
        /// the current file there before overwriting it.
        /// </summary>
        public virtual string TempConfigurationPath
        {
            get => Path.Combine(ProfileDataPath, "config.dotconf");
        }

        public virtual string TempConfigurationBackupPath
        {
            get => Path.Combine(ProfileDataPath, "config.backup.dotconf");
        }

        public virtual string PersistentConfigurationPath
        {
            get => Path.Combine(ProfileDataPath, "per.dotconf");
        }

        public virtual string PersistentConfigurationBackupPath
        {
            get => Path.Combine(ProfileDataPath, "per.backup.dotconf");
        }

        /// <summary>
        /// A fixed key name rather than a path.
        /// </summary>
        public virtual string DefaultDotvvmNugetFeedKey
        {
            get => "Dotvvm Feed";
        }

        /// <summary>
        /// Path.Combine keeps the forward slash inside the relative segment, so the file resolves
        /// under a nuget subfolder of roaming application data.
        /// </summary>
        public virtual string NugetFeedConfigPath
        {
            get => Path.Combine(EnvironmentProvider.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "nuget/NuGet.Config");
        }

        public virtual string ProfileDataPath
        {
            get => Path.Combine(EnvironmentProvider.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "Prironia/DotVVM");
        }

        /// <summary>
        /// Uses the same relative folder as ProfileDataPath but under local application data.
        /// EnvironmentConfiguration copies files from here into the roaming location when only this
        /// one exists.
        /// </summary>
        public virtual string SharedProfileDataPath
        {
            get => Path.Combine(EnvironmentProvider.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "Prironia/DotVVM");
        }

        public virtual string PrironiaProfileDataPath
        {
            get => Path.Combine(EnvironmentProvider.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                "Prironia");
        }

        public virtual string SharedPrironiaLocalDataPath
        {
            get => Path.Combine(EnvironmentProvider.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData),
                "Prironia");
        }

        public virtual string AccountFilePath
        {
            get => Path.Combine(ProfileDataPath, "account.dat");
        }

        public virtual string DebugDumpPath
        {
            get => Path.Combine(ProfileDataPath, "DebugDumps");
        }

        public virtual string AccessTokenFilePath
        {
            get => Path.Combine(ProfileDataPath, "token.dat");
        }

        public virtual string LicenseFilePath
        {
            get => Path.Combine(ProfileDataPath, "license.dat");
        }

        public virtual string LicenseStatusFilePath
        {
            get => Path.Combine(ProfileDataPath, "licenseStatus.dat");
        }

        public virtual string ProxyOptionsPath
        {
            get => Path.Combine(ProfileDataPath, "proxy.dat");
        }

        public virtual string CompilerOptionsPath
        {
            get => Path.Combine(ProfileDataPath, "compiler.dat");
        }
    }
}
