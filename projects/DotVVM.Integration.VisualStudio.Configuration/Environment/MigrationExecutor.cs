/*
 * Applies configuration migrations to one target persistent configuration, passing each migration
 * the persistent and temporary backups that the constructor parsed once. Every Execute call gives
 * the migration the file manager and the current Paths, then runs it with the same two JObject
 * instances. A change one migration makes to a backup is therefore seen by every migration run
 * after it. When a migration throws, Execute returns false and stores the exception in LastError,
 * and later successful calls do not clear it.
 */
using System;
using DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public class MigrationExecutor
    {
        private readonly DotvvmPersistentEnvironmentConfiguration migrateTo;
        private JObject tempBackup;
        private JObject persistentBackup;
        private readonly IConfigurationFileManager manager;
        public Exception LastError { get; private set; }

        public MigrationExecutor(DotvvmPersistentEnvironmentConfiguration migrateTo, DotvvmExtensionEnvironmentPaths paths, IConfigurationFileManager manager)
        {
            this.migrateTo = migrateTo;
            this.manager = manager;
            Paths = paths;
            // If a backup is missing or not valid JSON, its field stays null and migrations get
            // null for it; each backup is parsed on its own, so the other one is still read.
            try
            {
                tempBackup = JObject.Parse(manager.ReadAllText(Paths.TempConfigurationBackupPath));
            }
            catch (Exception)
            {
            }
            try
            {
                persistentBackup =
                    JObject.Parse(manager.ReadAllText(Paths.PersistentConfigurationBackupPath));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Callers choose the order of migrations; calls share only the two backups and the target
        /// configuration.
        /// </summary>
        public bool Execute(AdditionalMigrationBase migration)
        {
            try
            {
                migration.FileManager = manager;
                migration.Paths = Paths;
                migration.Execute(persistentBackup, tempBackup, migrateTo);
            }
            catch (Exception e)
            {
                // A null backup reaching a version check ends up here as an exception, so that
                // migration counts as failed.
                LastError = e;
                return false;
            }

            return true;
        }

        public DotvvmExtensionEnvironmentPaths Paths { get; set; }
    }
}
