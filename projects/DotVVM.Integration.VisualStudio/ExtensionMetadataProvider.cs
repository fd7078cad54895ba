/*
 * Supplies fixed build and telemetry metadata through MEF: the release channel, telemetry keys, a
 * per-process session id, the targeted Visual Studio version and the allowed telemetry domains.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Configuration;
using System;
using System.Collections.Generic;
using DotvvmWeb.WebApi.Models.Enums;

namespace DotVVM.Integration.VisualStudio
{
    [Export(typeof(IExtensionMetadataProvider))]
    public class ExtensionMetadataProvider : IExtensionMetadataProvider
    {
        /// <summary>
        /// The field is static, so every instance in the process reports the same SessionId,
        /// generated once when the type is first used.
        /// </summary>
        static Guid sessionId = Guid.NewGuid();

        /// <summary>
        /// NightBuild wins over PreRelease, and PreRelease over Stable. With the fixed flags below,
        /// this always returns Stable.
        /// </summary>
        public ExtensionType GetExtensionType()
        {
            if (IsNightBuild)
            {
                return ExtensionType.NightBuild;
            }
            else if (IsPreRelease)
            {
                return ExtensionType.PreRelease;
            }
            else
            {
                return ExtensionType.Stable;
            }
        }

        /// <summary>
        /// Error telemetry uses the same key as event telemetry.
        /// </summary>
        public string GetAppInsightsErrorsTelemetryInstrumentationKey() => GetAppInsightsEventTelemetryInstrumentationKey();

        public string GetAppInsightsEventTelemetryInstrumentationKey()
        {
            return "YOUR_APPINSIGHTS_INSTRUMENTATION_KEY";
        }

        public Guid SessionId => sessionId;

        public bool IsDebug => false;

        public bool IsTrace => false;

        /// <summary>
        /// GetExtensionType reads these fixed flags.
        /// </summary>
        public bool IsNightBuild => false;

        public bool IsPreRelease => false;

        public bool IsStable => true;

        public string VisualStudioVersion => "VS14";

        /// <summary>
        /// Each entry is a domain suffix that begins with @.
        /// </summary>
        public List<string> TelemetryAllowedDomains { get; } = new List<string>
        {
            "@prironia.cz",
            "@melnerio.ogr",
            "@jalrara.cz"
        };
    }
}
