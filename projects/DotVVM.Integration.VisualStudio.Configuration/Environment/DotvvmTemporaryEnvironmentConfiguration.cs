/*
 * Holds the server domains, relative URL segments and download addresses that
 * ApiConfigurationProvider joins into full URLs, along with a factory for the built-in values. The
 * loader discards a stored copy whose ConfigurationVersion is below the current constant and saves
 * these defaults in its place. Raising that constant therefore replaces every user's stored
 * addresses on their next start. Most string members are relative segments, while the six download
 * lists hold absolute addresses.
 */
using System;
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    /// <summary>
    /// Temporary configuration. It will be overwritten when new version is used.
    /// </summary>
    public class DotvvmTemporaryEnvironmentConfiguration
    {
        public string ActivityLog { get; set; }
        public string BugReportUrl { get; set; }
        public int ConfigurationVersion { get; set; }
        public string CreateTrialAccountUrl { get; set; }
        public string DotvvmPrivateNugetFeedDocumentationUrl { get; set; }
        /// <summary>
        /// The download lists are absolute, each built from a domain when the defaults are created.
        /// Editing a domain in the saved file later does not change them.
        /// </summary>
        public List<string> DownloadExtension { get; set; }
        public List<string> DownloadInstaller { get; set; }
        public List<string> DownloadAutoInstaller { get; set; }
        public string FeedBackReportUrl { get; set; }
        /// <summary>
        /// Starts with a slash, unlike most segments. ConcatUrls trims it, so the joined address
        /// has a single separator.
        /// </summary>
        public string CheckUpdatesServerAddress { get; set; }
        public string LoginPageUrl { get; set; }
        public string LogProjectTemplateUsageUrl { get; set; }
        /// <summary>
        /// Both domains are stored so the provider can switch between them at run time through
        /// UseTestServer, without reloading this object.
        /// </summary>
        public string ProductionDomain { get; set; }
        public string PurchaseDotvvmForVisualStudioUrl { get; set; }
        public string TestDomain { get; set; }
        public List<string> TestDownloadExtension { get; set; }
        public List<string> TestDownloadInstaller { get; set; }
        public List<string> TestDownloadAutoInstaller { get; set; }
        public string TroubleshootingDotvvmForVisualStudioUrl { get; set; }
        public string TelemetryUsageUrl { get; set; }

        /// <summary>
        /// Builds a new instance on every call. The object initializer has to run first because the
        /// download lists below read TestDomain and ProductionDomain from it.
        /// </summary>
        public static DotvvmTemporaryEnvironmentConfiguration GetDefaultConfiguration()
        {
            var config = new DotvvmTemporaryEnvironmentConfiguration()
            {
                TestDomain = "https://test.product.example",
                ProductionDomain = "https://www.product.example",
                ConfigurationVersion = EnvironmentConfiguration.ConfigurationVersion,
                CheckUpdatesServerAddress = "/api/extension/CurrentVersion",
                ActivityLog = "api/logging/activity",
                FeedBackReportUrl = "api/report/feedback",
                BugReportUrl = "api/report/bug",
                CreateTrialAccountUrl = "get-trial",
                LoginPageUrl = "login",
                TelemetryUsageUrl = "telemetry/CurrentlyUsedExtension",
                LogProjectTemplateUsageUrl = "api/extension/LogProjectTemplateUsage",
                PurchaseDotvvmForVisualStudioUrl = "landing/dotvvm-for-visual-studio-extension",
                TroubleshootingDotvvmForVisualStudioUrl = "docs/tutorials/commercial-troubleshooting-dotvvm-for-visual-studio",
                DotvvmPrivateNugetFeedDocumentationUrl = "docs/tutorials/commercial-dotvvm-private-nuget-feed"
            };

            #region Downloads ConcatUrl

            // ConcatUrls trims the leading slash and adds one separator, so each list holds a
            // single entry of the form domain/api/extension/DownloadExtension. There is one list
            // for the test domain and one for production.
            var downloadExtensionPart = "/api/extension/DownloadExtension";
            config.TestDownloadExtension = new List<string>() { Extensions.ConcatUrls(config.TestDomain, downloadExtensionPart) };
            config.DownloadExtension = new List<string>() { Extensions.ConcatUrls(config.ProductionDomain, downloadExtensionPart) };

            var downloadInstallerPart = "/api/extension/DownloadInstaller";
            config.TestDownloadInstaller = new List<string>() { Extensions.ConcatUrls(config.TestDomain, downloadInstallerPart) };
            config.DownloadInstaller = new List<string>() { Extensions.ConcatUrls(config.ProductionDomain, downloadInstallerPart) };

            var downloadAutoInstallerPart = "/api/extension/DownloadDotvvmInstaller";
            config.TestDownloadAutoInstaller = new List<string>() { Extensions.ConcatUrls(config.TestDomain, downloadAutoInstallerPart) };
            config.DownloadAutoInstaller = new List<string>() { Extensions.ConcatUrls(config.ProductionDomain, downloadAutoInstallerPart) };

            #endregion Downloads ConcatUrl

            return config;
        }
    }
}
