using System;
using System.IO;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations;
using DotvvmWeb.WebApi.Models.Enums;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Configuration.Tests
{
    /// <summary>
    /// Every special folder points into a fresh temp folder of the test.
    /// </summary>
    public class EnvironmentConfigurationTests : IEnvironmentFolderPathsProvider, IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "cfg-tests-" + Guid.NewGuid().ToString("N"));
        private readonly DotvvmExtensionEnvironmentPaths paths;

        public EnvironmentConfigurationTests()
        {
            paths = new DotvvmExtensionEnvironmentPaths(this);
        }

        public string GetFolderPath(System.Environment.SpecialFolder specialFolder)
        {
            return Path.Combine(root, specialFolder.ToString());
        }

        public void Dispose()
        {
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        private EnvironmentConfiguration Load()
        {
            return new EnvironmentConfiguration(new FileManager(), this, paths);
        }

        private void Write(string path, string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, json);
        }

        [Fact]
        public void OldSettingsAreMigratedSavedAndBackedUp()
        {
            var oldPersistent = "{\"ConfigurationVersion\":30,\"AutoCheckNewVersion\":false,\"ExtensionType\":5,\"UseRenamingInDothtmlFiles\":true,\"UseFreeVersion\":true,\"SwappingPeriod\":3}";
            Write(paths.PersistentConfigurationPath, oldPersistent);
            Write(paths.TempConfigurationPath, "{\"ConfigurationVersion\":30,\"ProductionDomain\":\"https://old.example\"}");

            var persistent = Load().GetPersistent();

            Assert.Equal(EnvironmentConfiguration.ConfigurationVersion, persistent.ConfigurationVersion);
            // versions below 31 are reset, then renaming is switched off for versions below 37
            Assert.True(persistent.AutoCheckNewVersion);
            Assert.Equal(ExtensionType.Stable, persistent.ExtensionType);
            Assert.Equal(10, persistent.SwappingPeriod);
            Assert.False(persistent.UseRenamingInDothtmlFiles);
            Assert.True(persistent.UseFreeVersion);

            Assert.Equal(oldPersistent, File.ReadAllText(paths.PersistentConfigurationBackupPath));
            Assert.Equal(30, JObject.Parse(File.ReadAllText(paths.TempConfigurationBackupPath))["ConfigurationVersion"].Value<int>());
            var saved = JObject.Parse(File.ReadAllText(paths.PersistentConfigurationPath));
            Assert.Equal(EnvironmentConfiguration.ConfigurationVersion, saved["ConfigurationVersion"].Value<int>());
            Assert.Equal("https://www.product.example", JObject.Parse(File.ReadAllText(paths.TempConfigurationPath))["ProductionDomain"].Value<string>());

            var configuration = Load();
            configuration.GetPersistent().UseImmediateTagging = false;
            configuration.SavePersistentConfiguration();
            Assert.False(Load().GetPersistent().UseImmediateTagging);
        }

        [Theory]
        [InlineData(36, false)]
        [InlineData(37, true)]
        public void MigrationAppliesOnlyToOlderVersions(int savedVersion, bool expectedRenaming)
        {
            Write(paths.TempConfigurationBackupPath, "{\"ConfigurationVersion\":" + savedVersion + "}");
            Write(paths.PersistentConfigurationBackupPath, "{\"ConfigurationVersion\":" + savedVersion + "}");
            var migrateTo = new DotvvmPersistentEnvironmentConfiguration { UseRenamingInDothtmlFiles = true };

            Assert.True(new MigrationExecutor(migrateTo, paths, new FileManager()).Execute(new DisableRenameMigration()));

            Assert.Equal(expectedRenaming, migrateTo.UseRenamingInDothtmlFiles);
        }

        [Fact]
        public void MigrationRunsOnThePersistentBackupWhenTheTempBackupIsMissing()
        {
            Write(paths.PersistentConfigurationBackupPath, "{\"ConfigurationVersion\":36}");
            var migrateTo = new DotvvmPersistentEnvironmentConfiguration { UseRenamingInDothtmlFiles = true };

            Assert.True(new MigrationExecutor(migrateTo, paths, new FileManager()).Execute(new DisableRenameMigration()));

            Assert.False(migrateTo.UseRenamingInDothtmlFiles);
        }

        [Fact]
        public void FailingMigrationIsReportedAndNextOneStillRuns()
        {
            Write(paths.TempConfigurationBackupPath, "{\"ConfigurationVersion\":10}");
            Write(paths.PersistentConfigurationBackupPath, "{\"ConfigurationVersion\":10}");
            var migrateTo = new DotvvmPersistentEnvironmentConfiguration { IsTestInstance = true };
            var executor = new MigrationExecutor(migrateTo, paths, new FileManager());

            // the old temp configuration has no UseFreeVersion value to carry over
            Assert.False(executor.Execute(new UseFreeExtensionMigration()));
            Assert.NotNull(executor.LastError);
            Assert.True(executor.Execute(new RemoveNightBuildAndTestMigration()));
            Assert.False(migrateTo.IsTestInstance);
        }

        [Fact]
        public void BrokenSettingsFilesAreReplacedByDefaults()
        {
            Write(paths.PersistentConfigurationPath, "{ broken");
            Write(paths.TempConfigurationPath, "not json");

            var persistent = Load().GetPersistent();

            Assert.Equal(EnvironmentConfiguration.ConfigurationVersion, persistent.ConfigurationVersion);
            Assert.Equal(ExtensionType.Stable, persistent.ExtensionType);
            Assert.Equal(EnvironmentConfiguration.ConfigurationVersion, JObject.Parse(File.ReadAllText(paths.PersistentConfigurationPath))["ConfigurationVersion"].Value<int>());
            Assert.Equal(EnvironmentConfiguration.ConfigurationVersion, JObject.Parse(File.ReadAllText(paths.TempConfigurationPath))["ConfigurationVersion"].Value<int>());
            Assert.Equal("not json", File.ReadAllText(paths.TempConfigurationBackupPath));
        }

        [Fact]
        public void SettingsFromTheOldLocalFolderAreCarriedOver()
        {
            Write(Path.Combine(paths.SharedProfileDataPath, "per.dotconf"), "{\"ConfigurationVersion\":41,\"SwappingPeriod\":25}");

            Assert.Equal(25, Load().GetPersistent().SwappingPeriod);
        }

        [Fact]
        public void InternalEmailSwitchesToTestServer()
        {
            var configuration = Load();
            Assert.Equal("https://www.product.example/api/licenses/GetAccessToken", configuration.GetApiConfig().GetAccessTokenUrl());

            configuration.SetTestInstance("developer@maker.example");
            Assert.Equal("https://test.product.example/api/licenses/GetAccessToken", configuration.GetApiConfig().GetAccessTokenUrl());
            Assert.True(Load().GetPersistent().IsTestInstance);

            configuration.SetTestInstance("not an address");
            Assert.Equal("https://www.product.example", configuration.GetApiConfig().GetAppDomain());
            Assert.False(Load().GetPersistent().IsTestInstance);
        }
    }
}
