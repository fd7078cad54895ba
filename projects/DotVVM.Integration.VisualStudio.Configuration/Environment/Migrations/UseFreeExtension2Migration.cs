/*
 * Below configuration version 19, marks the free version as in use exactly when no license file
 * exists. File.Exists is called directly rather than through FileManager, and any exception in
 * this step is swallowed.
 */
using System;
using System.IO;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class UseFreeExtension2Migration : AdditionalMigrationBase
    {
        public override void Execute(JObject persistent, JObject temp, DotvvmPersistentEnvironmentConfiguration persistentConf)
        {
            if (IsVersionLessThen(persistent, 19))
            {
                try
                {
                    persistentConf.UseFreeVersion = !File.Exists(Paths.LicenseFilePath);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
