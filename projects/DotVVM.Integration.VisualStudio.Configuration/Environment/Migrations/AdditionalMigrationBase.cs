/*
 * Base class for migrations. The executor sets Paths and FileManager and then calls Execute with
 * the persistent backup, the temporary backup and the configuration to change.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public abstract class AdditionalMigrationBase
    {
        public DotvvmExtensionEnvironmentPaths Paths { get; set; }

        public IConfigurationFileManager FileManager { get; set; }

        public abstract void Execute(JObject migrateFrom, JObject temp, DotvvmPersistentEnvironmentConfiguration migrateTo);

        /// <summary>
        /// Reads ConfigurationVersion as an int; a null conf throws.
        /// </summary>
        public virtual int GetConfigurationVersion(JObject conf)
        {
            return conf["ConfigurationVersion"].Value<int>();
        }

        /// <summary>
        /// True only when the version is strictly lower, so a stored 36 checked against 37 is true
        /// and a stored 37 is false.
        /// </summary>
        public virtual bool IsVersionLessThen(JObject persistent, int version)
        {
            return GetConfigurationVersion(persistent) < version;
        }

    }
}
