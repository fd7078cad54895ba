/*
 * Always writes a relative endpoint path into the shared temporary backup under this class's name,
 * so later migrations see it; a null temp throws.
 */
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class CheckUpdatesServerAddressMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject migrateFrom, JObject temp, DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            temp["CheckUpdatesServerAddressMigration"] = "/api/extension/CurrentVersion";
        }
    }
}
