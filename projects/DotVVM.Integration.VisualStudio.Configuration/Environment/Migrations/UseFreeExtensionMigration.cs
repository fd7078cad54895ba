/*
 * Below configuration version 15, copies the boolean UseFreeVersion value from the temporary
 * backup. This migration has no try block, so a null temp makes it fail.
 */
using System;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class UseFreeExtensionMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject persistent, JObject temp, DotvvmPersistentEnvironmentConfiguration persistentConf)
        {
            //conf version 15
            if (IsVersionLessThen(persistent, 15))
            {
                persistentConf.UseFreeVersion = temp["UseFreeVersion"].Value<bool>();
            }
        }
    }
}
