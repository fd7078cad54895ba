/*
 * Reports extension errors, traces and a startup usage event to Application Insights and the
 * Visual Studio activity log, and is exported through MEF under both logger interfaces. Two
 * TelemetryClient instances are created lazily: one is keyed from ExtensionMetadataProvider and
 * used for exceptions and traces, the other is used for the startup event. TrackException keeps
 * only exceptions whose text mentions DotVVM, gathers environment, build and account details into
 * a property bag, and sends them. TrackTrace maps the extension's severity to the SDK's level, and
 * ExecuteSafe swallows failures so telemetry does not throw into callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.ApplicationInsights;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Common.Telemetry;
using Microsoft.VisualStudio.Shell;
using Microsoft.ApplicationInsights.DataContracts;
using System.Windows;

namespace DotVVM.Integration.VisualStudio.Logging
{
    [Export(typeof(IDotvvmErrorLogger))]
    [Export(typeof(ITelemetryClient))]
    public class AppInsightsLogger : IDotvvmErrorLogger, ITelemetryClient
    {
        TelemetryClient client;
        TelemetryClient dotvvmEventsTelemetryClient;


        /// <summary>
        /// MEF sets this import. The TelemetryClient property and the property gathering both read
        /// it, so it must be filled before any tracking call.
        /// </summary>
        [Import]
        public IExtensionMetadataProvider ExtensionMetadataProvider { get; set; }

        private TelemetryClient DotvvmEventsTelemetryClient 
        {
            get
            {
                if (dotvvmEventsTelemetryClient == null)
                    dotvvmEventsTelemetryClient = new TelemetryClient() { InstrumentationKey = "YOUR_INSTRUMENTATION_KEY" };

                return dotvvmEventsTelemetryClient;
            }
        }

        private TelemetryClient TelemetryClient
        {
            get
            {
                // Created on first use because the instrumentation key comes from the imported
                // provider, which MEF sets only after construction.
                if (client == null)
                    client = new TelemetryClient() { InstrumentationKey = ExtensionMetadataProvider.GetAppInsightsInstrumentationKey() };

                return client;
            }
        }

        /// <summary>
        /// Builds and sends one custom event; the whole body runs inside ExecuteSafe, so a missing
        /// provider or a failed send is silently dropped.
        /// </summary>
        public void SendUsage(string email = null)
        {
            ExecuteSafe(() =>
            {
                Dictionary<string, string> prop = new Dictionary<string, string>();
                prop.Add("SessionId", ExtensionMetadataProvider.SessionId.ToString());
                // The email is added only when it ends with one of the allowed domains. A null
                // domain list makes the ?. yield null, which is not true, so the email is left
                // out. EndsWith here uses the default culture-sensitive, case-sensitive
                // comparison.
                if(email != null && ExtensionMetadataProvider.TelemetryAllowedDomains?.Any(s => email.EndsWith(s)) == true)
                {
                    prop.Add("Email", email);
                }

                prop.Add("Extension Version", "1.1.86.0");
                prop.Add("Extension Typ", ExtensionMetadataProvider.GetExtensionType().ToString());
                prop.Add("Visual Studio", ExtensionMetadataProvider.VisualStudioVersion);

                DotvvmEventsTelemetryClient.TrackEvent("Visual Studio Started", prop);
                // Flush runs on the thread pool so the caller does not wait for the upload.
                Task.Run(() => { DotvvmEventsTelemetryClient.Flush(); });
            });
        }

        static IVsActivityLog activityLog;
        /// <summary>
        /// Caches the activity log service. If the lookup returns null, nothing is cached and the
        /// next call tries again.
        /// </summary>
        public static IVsActivityLog GetActivityLog()
        {
            return activityLog ?? (activityLog = (IVsActivityLog)ServiceProvider.GlobalProvider.GetService(typeof(SVsActivityLog)));
        }

        public void TrackException(Exception thrownException, int eventID, string message, string eventName = null, Dictionary<string, string> customProps = null)
        {
            try
            {

                // A null exception, or one unrelated to DotVVM, is dropped before any work is
                // done.
                if (!IsDotvvmRelatedException(thrownException))
                    return;

                Dictionary<string, string> prop = new Dictionary<string, string>();
                prop["DevMessage"] = message;
                prop["EventID"] = eventID.ToString();

                if(!string.IsNullOrWhiteSpace(eventName))
                {
                    prop["EventName"] = eventName;
                }

                // Each group of properties sits in its own ExecuteSafe, so a failure in one group,
                // such as the DTE being unavailable, still lets the other groups and the send go
                // ahead.
                ExecuteSafe(() =>
                {
                    prop["Environment.OSVersion"] = Environment.OSVersion.ToString();
                    prop["Environment.OSVersion.ServicePack"] = Environment.OSVersion.ServicePack;
                    prop["Environment.OSVersion.VersionString"] = Environment.OSVersion.VersionString;
                    prop["Environment.OSVersion.Platform"] = Environment.OSVersion.Platform.ToString();
                    prop["DTEHelper.DTE.Version"] = DTEHelper.DTE.Version;
                    prop["DTEHelper.DTE.LocaleID"] = DTEHelper.DTE.LocaleID.ToString();
                    prop["DTEHelper.DTE.Edition"] = DTEHelper.DTE.Edition;
                    prop["Environment.Version"] = Environment.Version?.ToString();
                });
                ExecuteSafe(() =>
                {
                    prop["Environment.CurrentDirectory"] = Environment.CurrentDirectory;
                    prop["Environment.ProcessorCount"] = Environment.ProcessorCount.ToString();
                    prop["Environment.CommandLine"] = Environment.CommandLine;
                });
                ExecuteSafe(() =>
                {
                    LicenseStorage s = new LicenseStorage();
                    prop["DotvvmCredentials.Email"] = s.GetApiAccessData()?.Email;
                });
                ExecuteSafe(() =>
                {
                    prop["VisualStudio.Session"] = ExtensionMetadataProvider.SessionId.ToString();
                });
                ExecuteSafe(() =>
                {
                    prop["Compile.Configuration"] = ExtensionMetadataProvider.IsDebug.ToString();
                    prop["Compile.NightBuild"] = ExtensionMetadataProvider.IsNightBuild.ToString();
                    prop["Compile.PreRelease"] = ExtensionMetadataProvider.IsPreRelease.ToString();
                    prop["Compile.Stable"] = ExtensionMetadataProvider.IsStable.ToString();
                    prop["Compile.TRACE"] = ExtensionMetadataProvider.IsTrace.ToString();
                });
                ExecuteSafe(() =>
                {
                    prop["Extension.AutoCheckNewVersion"] =  EnvironmentConfiguration.Instance.GetPersistent().AutoCheckNewVersion.ToString();
                });
                ExecuteSafe(() =>
                {
                    prop["Extension.Environment"] =  EnvironmentConfiguration.Instance.GetApiConfig().GetAppDomain();
                });
                ExecuteSafe(() =>
                {
                    prop["Exception.InnerException.Message"] = thrownException?.InnerException?.Message;
                    prop["Exception.InnerException.StackTrace"] = thrownException?.InnerException?.StackTrace;
                });
                ExecuteSafe(() =>
                {
                    prop["Extension.Version"] = "1.1.86.0";
                });
                ExecuteSafe(() =>
                {
                    // Custom properties only fill keys that are not already set, so they cannot
                    // replace built-in ones such as EventID.
                    if (customProps != null && customProps.Count > 0)
                        foreach (var p in customProps)
                            if (!prop.ContainsKey(p.Key))
                                prop.Add(p.Key, p.Value);
                });
                // While a debugger is attached nothing goes to Application Insights, but the
                // activity log entry below is still written.
                if (!System.Diagnostics.Debugger.IsAttached)
                    TelemetryClient.TrackException(thrownException, prop);
                ExecuteSafe(() =>
                {
                    // The entry reads "message: exception text", using the exception's full
                    // ToString, which includes the stack trace.
                    GetActivityLog()?.LogEntry((uint)__ACTIVITYLOG_ENTRYTYPE.ALE_WARNING, "DotVVM", message + ": " + thrownException);
                });
            }
            catch { }
        }

        /// <summary>
        /// This is a case-insensitive ordinal search over ToString(), which includes the message, the
        /// type names and the stack trace. For example, "DotVVM.Foo" alone matches "dotvvm".
        /// </summary>
        private static bool IsDotvvmRelatedException(Exception thrownException)
        {
            if (thrownException == null)
                return false;
            return thrownException.ToString().IndexOf("dotvvm", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public void TrackTrace(string message, ErrorSeverity severity)
        {
            try
            {
                // Stays null for any severity not listed, which sends the trace without a level.
                SeverityLevel? severityLevel = null;
                switch (severity)
                {
                    case ErrorSeverity.Critical:
                        severityLevel = SeverityLevel.Critical;
                        break;
                    case ErrorSeverity.Debug:
                        severityLevel = SeverityLevel.Verbose;
                        break;
                    case ErrorSeverity.Error:
                        severityLevel = SeverityLevel.Error;
                        break;
                    case ErrorSeverity.Information:
                        severityLevel = SeverityLevel.Information;
                        break;
                    case ErrorSeverity.Warning:
                        severityLevel = SeverityLevel.Warning;
                        break;
                }
                // The timestamp is taken in UTC at the moment of the call.
                var trace = new TraceTelemetry()
                {
                    Message = message,
                    Timestamp = DateTime.UtcNow,
                    SeverityLevel = severityLevel
                };
                TelemetryClient.TrackTrace(trace);
            }
            catch (Exception ex)
            {
                // A failed trace is reported as an exception with event ID 0, and it still has to
                // pass the DotVVM filter in TrackException.
                TrackException(ex, 0, "Error writing trace");
            }
        }

        /// <summary>
        /// Runs the action and discards any exception it throws; it is used wherever one failure
        /// should leave the remaining work untouched.
        /// </summary>
        public void ExecuteSafe(Action action)
        {
            try
            {
                action();
            }
            catch { }
        }

    }
}
