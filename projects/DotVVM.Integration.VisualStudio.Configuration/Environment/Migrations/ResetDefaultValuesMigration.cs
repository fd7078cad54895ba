using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class ResetDefaultValuesMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject persistent, JObject temp, DotvvmPersistentEnvironmentConfiguration persistentConf)
        {
            // Same check as IsVersionLessThen, written out; applies to saved versions 16 and
            // below.
            if (GetConfigurationVersion(persistent) < 17)
            {
                //special case
                //this is a fix for incompatible version resulting into null reference exceptions during switching
                //since version 17 changes are backward compatible
                persistentConf.IsTestInstance = false;
                // UseBulkBindings is set twice below; the outcome is simply true.
                persistentConf.UseBulkBindings = true;
                persistentConf.UseImmediateTagging = true;
                persistentConf.UseRenamingInDothtmlFiles = true;
                persistentConf.SwappingPeriod = 10;
                persistentConf.UseLazyBindings = true;
                persistentConf.UseBulkBindings = true;
            }
        }
    }
}
