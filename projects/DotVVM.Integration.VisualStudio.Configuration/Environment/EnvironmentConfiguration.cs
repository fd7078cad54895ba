/*
 * Loads, migrates and saves the extension's two JSON configuration files, and exposes them through
 * a lazily created process-wide instance along with an ApiConfigurationProvider built from them.
 * The constructor first loads the temporary configuration, replacing it with defaults when it is
 * missing, unreadable or outdated. It then loads the user configuration, migrating an outdated
 * copy into fresh defaults. Only then is the API provider created, since it needs both the
 * temporary settings and the persisted test-instance flag. Each save backs up the previous file
 * first.
 */
using System;
using System.IO;
using System.Net.Mail;
using DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public class EnvironmentConfiguration : IEnvironmentConfiguration
    {
        /// <summary>
        /// The current schema number for both files. A stored file with a lower number is replaced
        /// by defaults if it is the temporary file, or migrated if it is the persistent one, so
        /// increasing this number forces that on the next start.
        /// </summary>
        public const int ConfigurationVersion = 41;

        protected readonly DotvvmExtensionEnvironmentPaths Paths;
        public static object _locker = new object();
        public IEnvironmentFolderPathsProvider Environment { get; set; }
        private static IEnvironmentConfiguration _instance;

        /// <summary>
        /// Uses double-checked creation: the unlocked read skips locking once an instance exists,
        /// and GetInstance checks again inside the lock so concurrent first callers create only one
        /// instance.
        /// </summary>
        public static IEnvironmentConfiguration Instance
        {
            get { return _instance ?? GetInstance(); }
        }

        private static IEnvironmentConfiguration GetInstance()
        {
            if (_instance != null)
                return _instance;

            lock (_locker)
            {
                if (_instance == null)
                {
                    var environmentProvider = new EnvironmentFolderPathsProvider();
                    // The default wiring shares one folder-path provider between the configuration
                    // and its paths object, and works on the real file system.
                    _instance = new EnvironmentConfiguration(new FileManager(), environmentProvider, new DotvvmExtensionEnvironmentPaths(environmentProvider));
                }
            }

            return _instance;
        }

        protected DotvvmTemporaryEnvironmentConfiguration TemporaryConfiguration { get; private set; }
        protected DotvvmPersistentEnvironmentConfiguration PersistentConfiguration { get; private set; }
        protected ApiConfigurationProvider ApiConfigurationProvider { get; set; }
        protected IConfigurationFileManager FileManager { get; set; }

        public EnvironmentConfiguration(
            IConfigurationFileManager fileManager,
            IEnvironmentFolderPathsProvider environment, DotvvmExtensionEnvironmentPaths paths)
        {
            FileManager = fileManager;
            Environment = environment;
            this.Paths = paths;
            // Order matters: both loaders must finish before the provider below reads
            // TemporaryConfiguration and IsTestInstance. An exception from a loader's fallback
            // save propagates out of the constructor.
            LoadModifiableConfiguration();
            LoadUserConfiguration();

            ApiConfigurationProvider = new ApiConfigurationProvider(TemporaryConfiguration, PersistentConfiguration.IsTestInstance);
        }

        /// <summary>
        /// A null email, or one that MailAddress rejects, counts as external. The catch also covers
        /// failures inside SetTestInstanceCore, such as a failed save, and in that case calls it
        /// again with false.
        /// </summary>
        public void SetTestInstance(string email)
        {
            try
            {
                if (email != null)
                {
                    var adress = new MailAddress(email);

                    SetTestInstanceCore(IsInternalDomain(adress));
                }
                else
                {
                    SetTestInstanceCore(false);
                }
            }
            catch
            {
                SetTestInstanceCore(false);
            }
        }

        /// <summary>
        /// Compares the host exactly and case-insensitively against a fixed list, so subdomains of
        /// the listed hosts do not match.
        /// </summary>
        private static bool IsInternalDomain(MailAddress mail)
        {
            return mail.Host.Equals("maker.example", StringComparison.OrdinalIgnoreCase) ||
                   mail.Host.Equals("partner-net.example", StringComparison.OrdinalIgnoreCase) ||
                   mail.Host.Equals("partner-one-cz.example", StringComparison.OrdinalIgnoreCase) ||
                   mail.Host.Equals("partner-one.example", StringComparison.OrdinalIgnoreCase) ||
                   mail.Host.Equals("partner-two.example", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Does nothing when the flag is unchanged, which avoids a write. Otherwise it updates the
        /// live provider and the persisted flag together and saves, so the current session and the
        /// next start agree.
        /// </summary>
        private void SetTestInstanceCore(bool value)
        {
            if (PersistentConfiguration.IsTestInstance != value)
            {
                ApiConfigurationProvider.UseTestServer = value;
                PersistentConfiguration.IsTestInstance = value;
                SavePersistentConfiguration();
            }
        }

        /// <summary>
        /// Any exception while reading or parsing falls back to saving defaults, including a file
        /// that deserializes to null and then fails on the version read. A stored version equal to
        /// or above the current one is kept as is.
        /// </summary>
        private void LoadModifiableConfiguration()
        {
            MigrateLocalToRoamingProfile();
            var defaultConfig = DotvvmTemporaryEnvironmentConfiguration.GetDefaultConfiguration();
            if (FileManager.Exists(Paths.TempConfigurationPath))
            {
                try
                {
                    TemporaryConfiguration = LoadExtensionConfiguration();
                    if (TemporaryConfiguration.ConfigurationVersion < defaultConfig.ConfigurationVersion)
                    {
                        TemporaryConfiguration = defaultConfig;
                        SaveTemporaryConfiguration();
                    }
                }
                catch (Exception)
                {
                    TemporaryConfiguration = defaultConfig;
                    SaveTemporaryConfiguration();
                }
            }
            else
            {
                TemporaryConfiguration = defaultConfig;
                SaveTemporaryConfiguration();
            }
        }

        /// <summary>
        /// Runs only when the roaming folder is absent but the local one exists, and copies
        /// top-level files without overwriting. An exception ends the loop and is swallowed, so
        /// startup continues. Both loaders call this, but once a file is copied FileManager.Copy
        /// has created the roaming folder, so the later call skips the copy.
        /// </summary>
        private void MigrateLocalToRoamingProfile()
        {
            try
            {
                //check if roaming data not exist but local data exists
                if (!System.IO.Directory.Exists(Paths.ProfileDataPath) &&
                    System.IO.Directory.Exists(Paths.SharedProfileDataPath))
                {
                    var localSettingsFolder = new System.IO.DirectoryInfo(Paths.SharedProfileDataPath);

                    foreach (var file in localSettingsFolder.GetFiles())
                    {
                        var filename = file.Name;

                        this.FileManager.Copy(file.FullName, Path.Combine(Paths.ProfileDataPath, filename), false);
                    }
                }
            }
            catch
            {
            }
        }

        public void SaveTemporaryConfiguration()
        {
            Save(TemporaryConfiguration, Paths.TempConfigurationPath, Paths.TempConfigurationBackupPath);
        }

        private void LoadUserConfiguration()
        {
            MigrateLocalToRoamingProfile();
            try
            {
                // A missing file makes ReadAllText throw, and the catch turns that into fresh
                // defaults. Any failure during migration does the same, discarding the stored
                // values.
                PersistentConfiguration = LoadUserPersistentConfiguration();
                var defaultConfig = CreateDefaultPersistentDotvvmEnvironmentConfiguration();
                if (PersistentConfiguration.ConfigurationVersion < defaultConfig.ConfigurationVersion)
                {
                    TryMigratePersistentConfiguration(defaultConfig);

                    PersistentConfiguration = defaultConfig;
                    SavePersistentConfiguration();
                }
            }
            catch (Exception)
            {
                CreateAndSaveDefaultPersistentDotvvmEnvironmentConfiguration();
            }
        }

        private void CreateAndSaveDefaultPersistentDotvvmEnvironmentConfiguration()
        {
            PersistentConfiguration = CreateDefaultPersistentDotvvmEnvironmentConfiguration();
            SavePersistentConfiguration();
        }

        private DotvvmPersistentEnvironmentConfiguration CreateDefaultPersistentDotvvmEnvironmentConfiguration()
        {
            return new DotvvmPersistentEnvironmentConfiguration()
            {
                ConfigurationVersion = ConfigurationVersion
            };
        }

        public void SavePersistentConfiguration()
        {
            Save(PersistentConfiguration, Paths.PersistentConfigurationPath, Paths.PersistentConfigurationBackupPath);
        }

        private DotvvmTemporaryEnvironmentConfiguration LoadExtensionConfiguration()
        {
            return JsonConvert.DeserializeObject<DotvvmTemporaryEnvironmentConfiguration>(
                FileManager.ReadAllText(Paths.TempConfigurationPath));
        }

        private DotvvmPersistentEnvironmentConfiguration LoadUserPersistentConfiguration()
        {
            return JsonConvert.DeserializeObject<DotvvmPersistentEnvironmentConfiguration>(
                FileManager.ReadAllText(Paths.PersistentConfigurationPath));
        }

        /// <summary>
        /// Backs up the stored file first, then overlays its JSON onto the default object.
        /// PopulateObject also copies the old ConfigurationVersion, so the new number is saved
        /// beforehand and restored afterwards. With stored 40 and current 41, the value is briefly
        /// 40 and ends as 41 before the migrations run.
        /// </summary>
        private void TryMigratePersistentConfiguration(DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            FileManager.Copy(Paths.PersistentConfigurationPath, Paths.PersistentConfigurationBackupPath, true);
            var oldConfig = FileManager.ReadAllText(Paths.PersistentConfigurationPath);
            var configVersion = migrateTo.ConfigurationVersion;
            JsonConvert.PopulateObject(oldConfig, migrateTo);
            migrateTo.ConfigurationVersion = configVersion;
            AdditionalMigrations(migrateTo);
        }

        private void AdditionalMigrations(DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            // The migrations run in the listed order against the already populated object, and
            // each has access to the paths and the file manager.
            var executor = new MigrationExecutor(migrateTo, Paths, FileManager);
            executor.Execute(new UseFreeExtensionMigration());
            executor.Execute(new ResetDefaultValuesMigration());
            executor.Execute(new UseFreeExtension2Migration());
            executor.Execute(new RemoveNightBuildAndTestMigration());
            executor.Execute(new CheckUpdatesServerAddressMigration());
            executor.Execute(new TotalResetMigration());
            executor.Execute(new MarketingTipsMigration());
            executor.Execute(new DisableRenameMigration());
        }

        /// <summary>
        /// If a file already exists, it is copied over the backup path before the new JSON is
        /// written, so the backup holds the previous save. The very first save leaves no backup.
        /// </summary>
        public void Save(object config, string path, string backupPath)
        {
            if (FileManager.Exists(path))
                FileManager.Copy(path, backupPath, true);
            FileManager.WriteAllText(path, JsonConvert.SerializeObject(config));
        }

        /// <summary>
        /// Returns the live object, so changes made through it are stored only after
        /// SavePersistentConfiguration.
        /// </summary>
        public DotvvmPersistentEnvironmentConfiguration GetPersistent()
        {
            return PersistentConfiguration;
        }

        public ApiConfigurationProvider GetApiConfig()
        {
            return ApiConfigurationProvider;
        }

        public DotvvmExtensionEnvironmentPaths GetPaths()
        {
            return Paths;
        }
    }
}
