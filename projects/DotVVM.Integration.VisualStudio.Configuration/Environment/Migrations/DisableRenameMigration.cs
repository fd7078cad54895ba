/*
 * Turns off renaming in dothtml files when the persistent backup's configuration version is below
 * 37; configurations at 37 or later keep their setting.
 */
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class DisableRenameMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject migrateFrom, JObject temp, DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            if (IsVersionLessThen(migrateFrom, 37))
            {
                migrateTo.UseRenamingInDothtmlFiles = false;
            }
        }
    }
}
