/*
 * Exposes facts about the running extension: telemetry keys and allowed domains, its extension
 * type, build-flavour flags, a session id and the Visual Studio version as a string.
 */
using System;
using System.Collections.Generic;
using DotvvmWeb.WebApi.Models.Enums;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    public interface IExtensionMetadataProvider
    {
        string GetAppInsightsErrorsTelemetryInstrumentationKey();

        ExtensionType GetExtensionType();

        Guid SessionId { get; }

        string GetAppInsightsEventTelemetryInstrumentationKey();

        bool IsDebug { get; }

        bool IsTrace { get; }

        bool IsNightBuild { get; }

        bool IsPreRelease { get; }

        bool IsStable { get; }

        string VisualStudioVersion { get; }

        List<string> TelemetryAllowedDomains { get; }
    }

    /// <summary>
    /// Member values are Visual Studio's major version numbers; the interface's VisualStudioVersion
    /// property is a string, not this enum.
    /// </summary>
    public enum VisualStudioVersion
    {
        Vs2015 = 14,
        Vs2017 = 15
    }
}
