/*
 * Sends the licensing requests to the web API. Each method creates a new JsonRestApiFacade, reads
 * its endpoint URL from EnvironmentConfiguration.Instance and posts the given client or access
 * data, returning the deserialized reply where there is one. No state is kept between calls.
 * Failures are logged and rethrown. In the license, status and trial methods an HTTP 403 becomes
 * UnauthorizedAccessException, which LicenseFacade uses as its cue to force a login and repeat the
 * license query.
 */
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Logging;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    [Export(typeof(ILicenseApiService))]
    class LicenseApiService : ILicenseApiService
    {
        public async Task<AccessTokenData> GetAccessTokenAsync(ClientInfo clientInfo)
        {
            // Called before the URL is read, so the token URL comes from the configuration as it
            // stands after this call.
            EnvironmentConfiguration.Instance.SetTestInstance(clientInfo.EmailAddress);
            var apiFacade = new JsonRestApiFacade();
            var url = EnvironmentConfiguration.Instance.GetApiConfig().GetAccessTokenUrl();

            try
            {
                var response = await apiFacade.PerformPostRequestAsync<AccessTokenData>(url, clientInfo);
                return response;
            }
            catch (WebException exception)
            {
                // Only WebException is logged here; any other failure reaches the caller unlogged,
                // and the bare throw keeps the original stack.
                await exception.LogAsync("GetUserAccessToken");
                throw;
            }
        }

        /// <summary>
        /// Posts the current token data to the refresh endpoint. Unlike the three methods below, it
        /// does not set a content type header and does not map 403 to UnauthorizedAccessException.
        /// </summary>
        public async Task<AccessTokenData> RenewAccessTokenAsync(UserAccessData currentData)
        {
            var apiFacade = new JsonRestApiFacade();
            var url = EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseRefreshAccessTokenUrl();
            try
            {
                var response = await apiFacade.PerformPostRequestAsync<AccessTokenData>(url, currentData);
                return response;
            }
            catch (WebException exception)
            {
                await exception.LogAsync("RefreshUserAccessToken");
                throw;
            }
        }


        public async Task<UserLicenses> GetActiveLicensesAsync(UserAccessData userData)
        {
            var apiFacade = new JsonRestApiFacade();
            // The two token methods above do not set this header; only the license, status and
            // trial requests do.
            apiFacade.Headers.Add(HttpRequestHeader.ContentType, "application/json");
            var url = EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseInformationUrl();
            try
            {
                var response = await apiFacade.PerformPostRequestAsync<UserLicenses>(url, userData);
                return response;
            }
            catch (Exception exception)
            {
                if (exception is WebException webEx)
                {
                    await webEx.LogAsync("GetUserLicenses");
                    // Response is null when no HTTP reply came back, so the null-conditional makes
                    // the comparison false and the error falls through to the general logging
                    // below.
                    if ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                    {
                        // Thrown before exception.Log(), so a 403 is logged once through LogAsync.
                        // The new exception carries no inner exception, and callers catch this
                        // type to trigger a forced login.
                        throw new UnauthorizedAccessException();
                    }
                }
                // Any other WebException is logged twice, once by LogAsync and once here.
                // Exceptions of other types are logged only here.
                exception.Log();
                throw;
            }
        }

        /// <summary>
        /// Follows the same path as GetActiveLicensesAsync, including the 403 mapping, but posts to
        /// the status endpoint and returns an array of statuses.
        /// </summary>
        public async Task<LicenseStatusDTO[]> GetLicenseStatusAsync(UserAccessData userData)
        {
            var apiFacade = new JsonRestApiFacade();
            apiFacade.Headers.Add(HttpRequestHeader.ContentType, "application/json");
            var url = EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseStatusUrl();
            try
            {
                var response = await apiFacade.PerformPostRequestAsync<LicenseStatusDTO[]>(url, userData);
                return response;
            }
            catch (Exception exception)
            {
                if (exception is WebException webEx)
                {
                    await webEx.LogAsync("GetLicenseStatus");
                    if ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new UnauthorizedAccessException();
                    }
                }
                exception.Log();
                throw;
            }
        }

        public async Task ActivateTrialAsync(UserAccessData userData, Common.Enums.ProductId productId)
        {
            var apiFacade = new JsonRestApiFacade();

            apiFacade.Headers.Add(HttpRequestHeader.ContentType, "application/json");

            try
            {
                // The URL is built inside the try block, so a configuration failure is logged too.
                // The enum is sent as its number, so a member whose value is 3 gives
                // "?productId=3".
                var url = $"{EnvironmentConfiguration.Instance.GetApiConfig().GetActivateTrialUrl()}?productId={(int)productId}";
                // The non-generic overload is used because the trial endpoint's reply is not read.
                await apiFacade.PerformPostRequestAsync(url, userData);
            }
            catch (Exception exception)
            {
                if (exception is WebException webEx)
                {
                    await webEx.LogAsync("ActivateTrial");
                    if ((webEx.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.Forbidden)
                    {
                        throw new UnauthorizedAccessException();
                    }
                }
                exception.Log();
                throw;
            }
        }
    }
}
