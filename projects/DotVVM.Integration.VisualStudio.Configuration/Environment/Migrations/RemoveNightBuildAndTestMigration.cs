/*
 * When the persistent backup's configuration version is below 26, clears the test-instance flag
 * and sets the extension type to Stable; newer configurations are left unchanged.
 */
using System;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotvvmWeb.WebApi.Models.Enums;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class RemoveNightBuildAndTestMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject migrateFrom, JObject temp, DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            if (IsVersionLessThen(migrateFrom, 26))
            {
                migrateTo.IsTestInstance = false;
                migrateTo.ExtensionType = ExtensionType.Stable;
            }
        }
    }
}
