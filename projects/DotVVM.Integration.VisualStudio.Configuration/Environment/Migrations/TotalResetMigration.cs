/*
 * When the persistent backup's configuration version is below 31, resets a fixed set of values. It
 * turns update checks on and leaves the insider program, makes the extension a stable non-test
 * instance, and turns on immediate tagging, renaming, lazy bindings and bulk bindings. It sets the
 * swapping period to 10, turns compiler-failure reporting off and keeps output-window reporting
 * on. Configurations at version 31 or later keep every value.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotvvmWeb.WebApi.Models.Enums;
using Newtonsoft.Json.Linq;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment.Migrations
{
    public class TotalResetMigration : AdditionalMigrationBase
    {
        public override void Execute(JObject migrateFrom, JObject temp, DotvvmPersistentEnvironmentConfiguration migrateTo)
        {
            if (IsVersionLessThen(migrateFrom, 31))
            {
                migrateTo.AutoCheckNewVersion = true;
                migrateTo.JoinedInsiderProgram = false;
                migrateTo.IsTestInstance = false;
                migrateTo.ExtensionType = ExtensionType.Stable;
                migrateTo.UseImmediateTagging = true;
                migrateTo.UseRenamingInDothtmlFiles = true;
                migrateTo.SwappingPeriod = 10;
                migrateTo.UseLazyBindings = true;
                migrateTo.UseBulkBindings = true;
                migrateTo.ReportCompilerFailures = false;
                migrateTo.ReportCompilerFailuresToOutputWindow = true;
            }
        }
    }
}
