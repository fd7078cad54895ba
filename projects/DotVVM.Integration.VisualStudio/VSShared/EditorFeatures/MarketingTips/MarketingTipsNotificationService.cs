/*
 * Shows a marketing tip as a toast notification at most once per reappearance period, triggered
 * when an interactive view of dothtml content is created. When the last tip time stored in the
 * persistent environment configuration is missing or old enough, a background task loads the
 * stored license access data and posts it as JSON to the marketing tips URL from the API
 * configuration. A returned tip becomes a toast with up to two actions that open a browser. Only
 * after the toast is shown is the current UTC time written back to that configuration and saved,
 * which gates the next check.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.NotificationService;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotvvmWeb.WebApi.Models.MarketingTips;
using Microsoft.VisualStudio.Text.Editor;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.VSShared.EditorFeatures.MarketingTips
{
    /// <summary>
    /// The MEF export with these content type and role attributes makes the editor call
    /// VsTextViewCreated for each interactive dothtml view.
    /// </summary>
    [Export(typeof (IVsTextViewCreationListener))]
    [Name("Dotvvm Marketing Tips Manager")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Interactive)]
    public class MarketingTipsNotificationService : IVsTextViewCreationListener
    {
        private readonly IUserNotificationService userNotificationService;
        private readonly IThreadingService threadingService;
        private readonly ILicenseFacade licenseFacade;
        private readonly IDateTimeProvider dateTimeProvider;
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;
        private readonly IJsonRestApiFacadeProvider jsonRestApiFacadeProvider;

        [ImportingConstructor]
        public MarketingTipsNotificationService(IUserNotificationService userNotificationService,
            IThreadingService threadingService,
            ILicenseFacade licenseFacade,
            IDateTimeProvider dateTimeProvider,
            IEnvironmentConfigurationProvider environmentConfigurationProvider,
            IJsonRestApiFacadeProvider jsonRestApiFacadeProvider)
        {
            this.userNotificationService = userNotificationService;
            this.threadingService = threadingService;
            this.licenseFacade = licenseFacade;
            this.dateTimeProvider = dateTimeProvider;
            this.environmentConfigurationProvider = environmentConfigurationProvider;
            this.jsonRestApiFacadeProvider = jsonRestApiFacadeProvider;
        }

        /// <summary>
        /// A tip is fetched and shown in the background, without blocking the view, when none was
        /// shown yet or the reappearance period has passed since the last one.
        /// </summary>
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            var persistent = environmentConfigurationProvider.GetConfiguration().GetPersistent();
            // A never-shown tip always passes. Otherwise the elapsed time is compared inclusively:
            // with a one-day period, a tip last shown 25 hours ago triggers a request, while one
            // shown 23 hours ago does not.
            if (persistent.LastMarketingTipTime == null || dateTimeProvider.UtcNow - persistent.LastMarketingTipTime.Value >= persistent.MarketingTipsReappearancePeriod)
            {
                // The fetch and display run off the view-creation call, so opening the editor does
                // not wait on the network request.
                threadingService.RunNonBlocking(PresentBarInBackgroundAsync);
            }
        }

        private async Task PresentBarAsync()
        {
            // The stored access data becomes the POST body of the tips request.
            var accessData = await licenseFacade.GetStoredAccessDataAsync();

            var marketingTipData = await GetMarketingTipsAsync(accessData);
            // A null response returns without recording the time, so the next view that opens asks
            // again.
            if (marketingTipData == null)
            {
                return;
            }

            // Either link may be missing; a null link gives a null action, and the `?.Url` below
            // then passes a null URL.
            var primaryCommand = ToOpenBrowserAction(marketingTipData.PrimaryLink);
            var secondaryCommand = ToOpenBrowserAction(marketingTipData.SecondaryLink);

            var builder = userNotificationService.CreateToastNotificationBuilder();
            builder.SetToastActions(primaryCommand, secondaryCommand);

            await builder.ShowAsync(marketingTipData.Text, marketingTipData.Title, null, primaryCommand?.Url,
                secondaryCommand?.Url);

            // This runs only after ShowAsync completes; if the request or the toast throws, no
            // time is saved and the check passes again on the next view.
            var environmentConfiguration = environmentConfigurationProvider.GetConfiguration();
            environmentConfiguration.GetPersistent().LastMarketingTipTime = dateTimeProvider.UtcNow;
            environmentConfiguration.SavePersistentConfiguration();
        }

        private async Task<MarketingTipData> GetMarketingTipsAsync(UserAccessData currentData)
        {
            var jsonRestApiFacade = jsonRestApiFacadeProvider.Create();
            jsonRestApiFacade.Headers.Add(HttpRequestHeader.Accept, "application/json");
            jsonRestApiFacade.Headers.Add(HttpRequestHeader.ContentType, "application/json");
            var apiConfig = environmentConfigurationProvider.GetConfiguration().GetApiConfig();
            var url = apiConfig.GetMarketingTipsUrl();

            try
            {
                // The request body is serialized as JSON, which matches the Content-Type and
                // Accept headers set above.
                return await jsonRestApiFacade.PerformPostRequestAsync<MarketingTipData>(url, currentData);
            }
            catch (Exception exception)
            {
                // Only WebException failures are logged here. Every exception, logged or not, is
                // rethrown with `throw;`, which keeps the original stack trace.
                if (exception is WebException webException)
                {
                    await webException.LogAsync("GetMarketingTipsAsync");
                }
                throw;
            }
        }

        private OpenBrowserToastAction ToOpenBrowserAction(MarketingTipLink marketingTipLink)
        {
            if (marketingTipLink == null)
            {
                return null;
            }

            return new OpenBrowserToastAction(marketingTipLink.Text, marketingTipLink.Url, false);
        }

        private async Task PresentBarInBackgroundAsync()
        {
            await PresentBarAsync();
        }
    }
}
