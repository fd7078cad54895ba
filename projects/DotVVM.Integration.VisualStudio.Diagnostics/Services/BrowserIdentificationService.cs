/*
 * Turns a user-agent string into a display browser name by lowercasing it and testing for marker
 * substrings in a fixed order, returning the first match or "Unknown Browser".
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// Service which identifies browser from user agent.
    /// </summary>
    [Export(typeof(IBrowserIdentificationService))]
    public class BrowserIdentificationService : IBrowserIdentificationService
    {
        private const string GoogleChromeUserAgent = "chrome";
        private const string FirefoxUserAgent = "firefox";
        private const string OperaNewUserAgent = "opr";
        private const string OperaOldUserAgent = "opera";
        private const string EdgeUserAgent = "edge";
        private const string InternetExplorerOldUserAgent = "ie";
        private const string InternetExplorerNewUserAgent = "rv:";

        /// <summary>
        /// Returns browser name using passed user agent.
        /// </summary>
        public string GetBrowserName(string userAgent)
        {
            // ToLower uses the current culture; a null userAgent throws here before any test runs.
            var lowerUserAgent = userAgent.ToLower();

            // The order of these tests decides the result, since one user-agent string can carry
            // several markers.
            if (lowerUserAgent.Contains(FirefoxUserAgent))
            {
                return "Firefox";
            }

            if (lowerUserAgent.Contains(OperaNewUserAgent) || lowerUserAgent.Contains(OperaOldUserAgent))
            {
                return "Opera";
            }

            if (lowerUserAgent.Contains(EdgeUserAgent))
            {
                return "Microsoft Edge";
            }

            if (lowerUserAgent.Contains(InternetExplorerOldUserAgent) || lowerUserAgent.Contains(InternetExplorerNewUserAgent))
            {
                return "Internet Explorer";
            }

            // Chrome is tested last, so a string containing "chrome" together with an Opera, Edge
            // or Internet Explorer marker is reported as that other browser.
            if (lowerUserAgent.Contains(GoogleChromeUserAgent))
            {
                return "Google Chrome";
            }

            return "Unknown Browser";
        }
    }
}
