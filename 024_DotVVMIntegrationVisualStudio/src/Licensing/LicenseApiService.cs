/*
 * Sends licensing requests to the remote licensing API: it gets an access token for a client,
 * renews that token, and reads the user's active licenses. Each method creates its own WebClient
 * with JSON Accept and Content-Type headers. It POSTs the argument, serialized with Json.NET, to a
 * URL taken from the current EnvironmentConfiguration, then deserializes the JSON reply. Failures
 * are logged through the ExceptionExtensions helpers and then rethrown, so callers still see them.
 */
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Logging;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Net;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    [Export(typeof(ILicenseApiService))]
    class LicenseApiService : ILicenseApiService
    {
        public async Task<AccessTokenData> GetAccessTokenAsync(ClientInfo clientInfo)
        {

            // This runs before the URL is resolved below, so any environment change it makes for
            // this email applies to the request.
            EnvironmentConfiguration.Instance.SetTestInstance(clientInfo.EmailAddress);
            using (var wc = new WebClient())
            {
                wc.Headers.Add(HttpRequestHeader.Accept, "application/json");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                try
                {
                    // ConfigureAwait(false) lets the continuation run off the caller's context,
                    // and the WebClient is disposed only after the upload has completed.
                    var response = await wc.UploadStringTaskAsync(EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseGetAccessTokenUrl(), "POST", JsonConvert.SerializeObject(clientInfo)).ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<AccessTokenData>(response);
                }
                catch (Exception ex)
                {
                    if (ex is WebException webException)
                    {
                        webException.Log(@"GetUserAccessToken");
                    }
                    // A bare throw keeps the original stack trace; exceptions that are not
                    // WebException are rethrown without being logged here.
                    throw;
                }
            }
        }

        public async Task<AccessTokenData> RenewAccessTokenAsync(UserAccessData currentData)
        {
            using (var wc = new WebClient())
            {
                wc.Headers.Add(HttpRequestHeader.Accept, "application/json");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                try
                {
                    var response = await wc.UploadStringTaskAsync(EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseRefreshAccessTokenUrl(), "POST", JsonConvert.SerializeObject(currentData)).ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<AccessTokenData>(response);
                }
                catch (Exception ex)
                {
                    if (ex is WebException webException)
                    {
                        webException.Log(@"RefreshUserAccessToken");
                    }

                    throw;
                }
            }
        }

        public async Task<UserLicenses> GetActiveLicensesAsync(UserAccessData userData)
        {
            using (var wc = new WebClient())
            {
                wc.Headers.Add(HttpRequestHeader.Accept, "application/json");
                wc.Headers.Add(HttpRequestHeader.ContentType, "application/json");
                try
                {
                    var response = await wc.UploadStringTaskAsync(EnvironmentConfiguration.Instance.GetApiConfig().GetLicenseInformationUrl(), "POST", JsonConvert.SerializeObject(userData)).ConfigureAwait(false);
                    return JsonConvert.DeserializeObject<UserLicenses>(response);
                }
                catch (Exception ex)
                {
                    if (ex is WebException webException)
                    {
                        webException.Log(@"GetUserLicences");

                        // Response is null when no HTTP reply arrived, such as on a connection
                        // failure, so the null check covers that case.
                        var httpResponse = webException.Response as HttpWebResponse;
                        // A 403 becomes an UnauthorizedAccessException with no inner exception and
                        // skips the general log below. Other web errors are logged twice, once by
                        // event name and once as a plain exception.
                        if (httpResponse != null && httpResponse.StatusCode == HttpStatusCode.Forbidden)
                            throw new UnauthorizedAccessException();
                    }
                    ex.Log();
                    throw;
                }
            }
        }
    }
}
