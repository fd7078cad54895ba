/*
 * Holds the user's own settings, which Json.NET fills from the persistent file. Any property
 * missing from the file keeps the initializer default shown here.
 */
using System;
using DotvvmWeb.WebApi.Models.Enums;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    /// <summary>
    /// User modifiable configuration, which will not be overwritten when new version is used.
    /// </summary>
    public class DotvvmPersistentEnvironmentConfiguration
    {
        /// <summary>
        /// Compared with EnvironmentConfiguration.ConfigurationVersion on load, and a lower stored
        /// value triggers migration into a fresh default object. A plainly constructed instance
        /// holds 0 here until it is set.
        /// </summary>
        public int ConfigurationVersion { get; set; }

        public bool AutoCheckNewVersion { get; set; } = true;

        public ExtensionType ExtensionType { get; set; } = ExtensionType.Default;

        public bool UseImmediateTagging { get; set; } = true;

        public int SwappingPeriod { get; set; } = 10;

        public bool JoinedInsiderProgram { get; set; }

        public bool IsTestInstance { get; set; }

        public bool UseLazyBindings { get; set; } = true;

        public bool UseBulkBindings { get; set; } = true;

        public bool UseRenamingInDothtmlFiles { get; set; }

        public bool UseFreeVersion { get; set; }

        public bool ReportCompilerFailures { get; set; }

        public bool ReportCompilerFailuresToOutputWindow { get; set; } = true;

        public DateTime? LastMarketingTipTime { get; set; }

        public TimeSpan MarketingTipsReappearancePeriod { get; set; } = TimeSpan.FromDays(14);

        /// <summary>
        /// Created eagerly, so a file that lacks this section still yields a usable diagnostics
        /// object.
        /// </summary>
        public DotvvmDiagnosticsConfiguration Diagnostics { get; set; } = new DotvvmDiagnosticsConfiguration();
    }
}
