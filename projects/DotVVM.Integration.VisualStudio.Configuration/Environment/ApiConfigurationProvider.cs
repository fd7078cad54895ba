/*
 * Builds every web address the extension needs from a DotvvmTemporaryEnvironmentConfiguration,
 * picking the test or production domain through the mutable UseTestServer flag. Site pages are
 * joined onto GetAppDomain, while service endpoints are joined onto GetApiBaseUrl, which is the
 * domain plus api. All joining goes through Extensions.ConcatUrls, which strips and re-adds
 * slashes, so configured segments work with or without leading slashes. The flag is read on each
 * call, so changing it redirects later calls without rebuilding the provider.
 */
using System.Collections.Generic;
using System.Net;

namespace DotVVM.Integration.VisualStudio.Configuration.Environment
{
    public class ApiConfigurationProvider
    {
        /// <summary>
        /// Set at construction from the persisted test-instance flag and updated by
        /// EnvironmentConfiguration whenever that flag changes.
        /// </summary>
        public bool UseTestServer { get; set; }

        /// <summary>
        /// Holds a reference to the loaded temporary configuration. The provider reads its segments
        /// and domains but never assigns to them.
        /// </summary>
        private readonly DotvvmTemporaryEnvironmentConfiguration tempConfig;

        public ApiConfigurationProvider(DotvvmTemporaryEnvironmentConfiguration dotvvmTemporaryEnvironmentConfiguration, bool useTestServer)
        {
            UseTestServer = useTestServer;
            this.tempConfig = dotvvmTemporaryEnvironmentConfiguration;
        }

        public string GetActivityLoggerUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.ActivityLog);
        }

        /// <summary>
        /// The trailing slash in /api/ survives ConcatUrls because the last argument ends with one.
        /// With domain D the result is D/api/, so a later join with licenses/GetAccessToken gives
        /// D/api/licenses/GetAccessToken.
        /// </summary>
        public string GetApiBaseUrl()
        {
            return Extensions.ConcatUrls(UseTestServer ? this.tempConfig.TestDomain : this.tempConfig.ProductionDomain, "/api/");
        }

        public string GetAppDomain()
        {
            if (!UseTestServer)
                return tempConfig.ProductionDomain;
            return tempConfig.TestDomain;
        }

        public string GetBugReportUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.BugReportUrl);
        }

        /// <summary>
        /// Returns a new one-element list on each call. The configured address starts with a slash,
        /// which ConcatUrls trims so no double slash appears.
        /// </summary>
        public List<string> GetCheckUpdateAddresses()
        {
            var list = new List<string>();
            list.Add(Extensions.ConcatUrls(GetAppDomain(), tempConfig.CheckUpdatesServerAddress));
            return list;
        }

        public string GetCreateTrialAccountUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.CreateTrialAccountUrl);
        }

        public object GetDotvvmPrivateNugetFeedDocumentationUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.DotvvmPrivateNugetFeedDocumentationUrl);
        }

        /// <summary>
        /// Unlike most URLs here, the download lists are already absolute and are returned as
        /// stored, as the same list instance the configuration holds.
        /// </summary>
        public List<string> GetDownloadAutoInstallerUrls()
        {
            if (!UseTestServer)
                return this.tempConfig.DownloadAutoInstaller;
            return tempConfig.TestDownloadAutoInstaller;
        }

        public List<string> GetDownloadExtensionUrls()
        {
            if (!UseTestServer)
                return this.tempConfig.DownloadExtension;
            return this.tempConfig.TestDownloadExtension;
        }

        public List<string> GetDownloadInstallerUrls()
        {
            if (!UseTestServer)
                return this.tempConfig.DownloadInstaller;
            return this.tempConfig.TestDownloadInstaller;
        }

        public string GetFeedBackReportUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.FeedBackReportUrl);
        }

        public string GetAccessTokenUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "licenses/GetAccessToken");
        }

        public string GetLicenseInformationUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "licenses/GetUserLicenses");
        }

        public string GetLicenseStatusUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "licenses/GetLicenseStatus");
        }

        public string GetActivateTrialUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "licenses/ActivateTrial");
        }

        /// <summary>
        /// Joins two segments under the API base, giving D/api/customer/licenses.
        /// GetCustomerLicensesUrl uses the same segments under the site domain instead.
        /// </summary>
        public string GetLicensesUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "customer", "licenses");
        }

        public string GetLicenseRefreshAccessTokenUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "licenses/RefreshAccessToken");
        }

        public string GetMarketingTipsUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "MarketingTips/GetMarketingTips");
        }

        public string GetConnectivityTestUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "connectivity/test");
        }

        public string GetConnectivityTestGetValueUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "connectivity/GetValue");
        }

        public string GetLoginPageUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.LoginPageUrl);
        }

        /// <summary>
        /// Both credentials are URL-encoded, so characters such as &amp; or / inside them cannot
        /// split the query. The whole path-and-query string is passed as the last ConcatUrls
        /// segment, where only its outer slashes are trimmed.
        /// </summary>
        public string GetLoginUrl(string username, string password)
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), "extension/login?email=" + WebUtility.UrlEncode(username) + "&password=" + WebUtility.UrlEncode(password));
        }

        /// <summary>
        /// Reads UseFreeVersion from the shared EnvironmentConfiguration.Instance, not from the
        /// object that created this provider. The negated bool is formatted with its default text,
        /// True or False. The template name is encoded, while the version is inserted as given.
        /// </summary>
        public string GetLogProjectTemplateUsageUrl(string template, string vsPackageVersion)
        {
            var url = Extensions.ConcatUrls(GetAppDomain(), tempConfig.LogProjectTemplateUsageUrl);

            return $"{url}?template={WebUtility.UrlEncode(template)}&version={vsPackageVersion}&isCommercial={!EnvironmentConfiguration.Instance.GetPersistent().UseFreeVersion}";
        }

        /// <summary>
        /// Always uses the production domain, ignoring UseTestServer.
        /// </summary>
        public string GetPrivateNugetFeedUrl()
        {
            return Extensions.ConcatUrls(this.tempConfig.ProductionDomain, "nuget/v3/index.json");
        }

        public string GetPurchaseBootstrapUrl()
        {
            return Extensions.ConcatUrls(GetProductsUrl(), "bootstrap-for-dotvvm");
        }

        public string GetPurchaseBusinessPackUrl()
        {
            return Extensions.ConcatUrls(GetProductsUrl(), "dotvvm-business-pack");
        }

        public string GetPurchaseTailwindUiUrl()
        {
            return Extensions.ConcatUrls(GetProductsUrl(), "dotvvm-tailwind-ui");
        }

        /// <summary>
        /// ConcatUrls trims the segment's leading slash, so the result has the same shape as the
        /// other purchase pages.
        /// </summary>
        public string GetPurchaseDotvvmUrl()
        {
            return Extensions.ConcatUrls(GetProductsUrl(), "/dotvvm-for-visual-studio-professional-extension");
        }

        public string GetPurchaseDotvvmForVisualStudioUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.PurchaseDotvvmForVisualStudioUrl);
        }

        public string GetTroubleshootingDotvvmForVisualStudioUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), tempConfig.TroubleshootingDotvvmForVisualStudioUrl);
        }

        public string GetProductsUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), "products");
        }

        public string GetDocumentationUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), "docs");
        }

        public string GetIdentityDocumentationUrl()
        {
            return Extensions.ConcatUrls(GetAppDomain(), "docs/tutorials/advanced-authentication-authorization");
        }

        /// <summary>
        /// The telemetry segment is joined under the API base rather than the site domain, unlike
        /// the other configured segments.
        /// </summary>
        public string GetUsageTelemetryUrl()
        {
            return Extensions.ConcatUrls(GetApiBaseUrl(), this.tempConfig.TelemetryUsageUrl);
        }

        /// <summary>
        /// The array form joins four segments in order. None ends with a slash, so the result has
        /// no trailing slash.
        /// </summary>
        public string GetHowToStartOwinUrl()
        {
            return Extensions.ConcatUrls(new[] { GetAppDomain(), "docs", "tutorials", "how-to-start-existing-app-owin" });
        }

        public string GetHowToStartCoreUrl()
        {
            return Extensions.ConcatUrls(new[] { GetAppDomain(), "docs", "tutorials", "how-to-start-existing-app-aspnetcore" });
        }

        public string GetPrivateNugetFeedDocsUrl()
        {
            return Extensions.ConcatUrls(new[] { GetAppDomain(), "docs", "tutorials", "commercial-dotvvm-private-nuget-feed" });
        }

        public string GetCustomerLicensesUrl()
        {
            return Extensions.ConcatUrls(new[] { GetAppDomain(), "customer", "licenses" });
        }
    }
}
