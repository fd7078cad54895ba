/*
 * Sets the marketing tips reappearance period to 14 days when the persistent backup is older than
 * configuration version 36. Any exception from that assignment is swallowed, so this migration
 * fails only when reading the version throws.
 */
using System;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class MarketingTipsMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject persistent, JObject temp, DotvvmPersistentEnvironmentConfiguration persistentConf)
        {
            if (IsVersionLessThen(persistent, 36))
            {
                try
                {
                    persistentConf.MarketingTipsReappearancePeriod = TimeSpan.FromDays(14);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
