/*
 * Decides whether the extension is licensed, fetching the user's active licenses from the license
 * API when a network is available and otherwise falling back to license information cached in a
 * LicenseStorage. The same storage keeps the access token and email, and a stored token counts
 * only until its expiration date. Each successful check writes the outcome into the persistent
 * environment configuration by setting the free-version flag. SignOut clears the storage and
 * forces the free version.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Dialogs;
using DotVVM.Integration.VisualStudio.Logging;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    using System.ComponentModel.Composition;

    /// <summary>
    /// With the shared creation policy, MEF gives every importer the same instance, so isLicensed
    /// and ExtensionExpirationDate are shared state.
    /// </summary>
    [Export(typeof(ILicenseFacade))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LicenseFacade : ILicenseFacade
    {
        /// <summary>
        /// Set by MEF composition and null until then, so every method that calls the API depends
        /// on imports having been satisfied.
        /// </summary>
        [Import(typeof (ILicenseApiService))]
        private ILicenseApiService service;
        private readonly LicenseStorage storage = new LicenseStorage();

        /// <summary>
        /// Null means no check has finished yet; IsLicensed reads null the same as false.
        /// </summary>
        private bool? isLicensed;

        public bool IsLicensed
        {
            get { return isLicensed == true; }
        }

        public DateTime? ExtensionExpirationDate { get; private set; }

        /// <summary>
        /// Product ids are compared with license Id values; only this one is read within this
        /// class.
        /// </summary>
        public int LicenseExtensionId
        {
            get { return 1; }
        }

        public int LicenseBootstrapId
        {
            get { return 2; }
        }

        public int LicensesBusinessPackId
        {
            get { return 3; }
        }

        public async Task<bool> CheckExtensionLicenseAsync(Func<ILoginProvider> loginProvider, bool force = false)
        {
            await CheckLicensesAsync(loginProvider, force);
            return IsLicensed;
        }

        private void UpdateExtensionLicenseInfo(UserLicenses activeLicenses)
        {
            // Null licenses (declined login, no valid stored token, or nothing cached offline)
            // leave productLicense null, so the extension counts as unlicensed and UseFreeVersion
            // becomes true.
            var productLicense = activeLicenses?.Licenses.FirstOrDefault(f => f.Id == LicenseExtensionId);
            isLicensed = productLicense != null;
            this.ExtensionExpirationDate = productLicense?.ExpirationDate;

            var environmentConfiguration = EnvironmentConfiguration.Instance;
            var persistentConfiguration = environmentConfiguration.GetPersistent();
            persistentConfiguration.UseFreeVersion = !IsLicensed;
            environmentConfiguration.SavePersistentConfiguration();
        }

        /// <summary>
        /// Any exception returns null before UpdateExtensionLicenseInfo runs, so isLicensed and the
        /// expiration date keep their previous values.
        /// </summary>
        public async Task<UserLicenses> CheckLicensesAsync(Func<ILoginProvider> loginProvider, bool forceLogin = false)
        {
            try
            {
                UserLicenses result;
                // This only reports whether some network interface is up, not whether the license
                // server can be reached.
                if (HasInternet())
                {
                    result = await GetLicenseFromServerAsync(loginProvider, forceLogin);
                }
                else
                {
                    // Returns whatever the last successful online fetch stored, which may be null
                    // if none was ever stored.
                    result = storage.GetUserLicenseInformation();
                }

                UpdateExtensionLicenseInfo(result);

                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool IsLoggedIn()
        {
            var token = GetStoredAccessData();
            return token != null;
        }

        public async Task<bool> LoginAsync(LicenseRequest request)
        {
            try
            {
                // Sets the machine id hash on request.ClientInfo and stores the token when the
                // server returns one.
                var accessToken = await GetAccessTokenFromServerAsync(request.ClientInfo);
                if (accessToken.AccessToken != null)
                    return true;
            }
            catch
            {
                return false;
            }

            return false;
        }

        public async Task RefreshAccessTokenAsync()
        {
            var accessToken = GetStoredAccessData();
            if (accessToken != null)
            {
                // The renewed token is stored under the email from the old token; with no valid
                // stored token nothing is renewed.
                var renewedToken = await service.RenewAccessTokenAsync(accessToken);
                StoreAccessData(accessToken.Email, renewedToken);
            }
        }

        public string GetUserName()
        {
            try
            {
                var userName = GetStoredAccessData().Email;
                return string.IsNullOrWhiteSpace(userName) ? null : userName;
            }
            catch (Exception e)
            {
                e.Log();
            }

            return null;
        }

        public void SignOut()
        {
            storage.Clean();
            isLicensed = false;
            ExtensionExpirationDate = null;
            var environmentConfiguration = EnvironmentConfiguration.Instance;
            var persistentConfiguration = environmentConfiguration.GetPersistent();
            persistentConfiguration.UseFreeVersion = true;
            environmentConfiguration.SavePersistentConfiguration();
        }

        private async Task<UserAccessData> GetAccessTokenFromServerAsync(ClientInfo clientInfo)
        {
            // The machine id hash is sent to the server along with the client's details.
            clientInfo.MachineIdHash = MachineIdentification.GetMachineIdHash();

            var accessTokenData = await service.GetAccessTokenAsync(clientInfo);
            if (accessTokenData.AccessToken != null)
            {
                StoreAccessData(clientInfo.EmailAddress, accessTokenData);
            }

            return new UserAccessData
            {
                AccessToken = accessTokenData.AccessToken,
                Email = clientInfo.EmailAddress
            };
        }
        private async Task<UserLicenses> GetLicenseFromServerAsync(Func<ILoginProvider> loginAction,
            bool forceLogin)
        {
            // The lambda captures forceLogin, so setting it to true before the retry makes the
            // second call prompt for login.
            Func<Task<UserLicenses>> loginGetLicense = async () =>
            {
                if (forceLogin)
                {
                    var success = loginAction().RequestLogin();
                    if (!success)
                        return null;
                }
                var accessToken = GetStoredAccessData();
                if (accessToken == null)
                    return null;
                var licenses = await service.GetActiveLicensesAsync(accessToken);
                // Caches the fetched licenses so the offline branch of CheckLicensesAsync can use
                // them later.
                storage.StoreUserLicenseInformation(licenses);
                return licenses;
            };
            try
            {
                return await loginGetLicense();
            }
            catch (System.UnauthorizedAccessException)
            {
                // After an UnauthorizedAccessException, retries once with a login prompt; a second
                // failure propagates to CheckLicensesAsync, which returns null.
                forceLogin = true;
                return await loginGetLicense();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private UserAccessData GetStoredAccessData()
        {
            var storedToken = storage.GetApiAccessData();
            // The comparison uses local time; an expired token is treated as absent, so IsLoggedIn
            // returns false and the license fetch returns null.
            if (storedToken != null && storedToken.AccessTokenData.ExpirationDate > DateTime.Now)
            {
                return new UserAccessData
                {
                    AccessToken = storedToken.AccessTokenData.AccessToken,
                    Email = storedToken.Email
                };
            }

            return null;
        }

        private bool HasInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        private void StoreAccessData(string email, AccessTokenData accessToken)
        {
            var storedAccessToken = new ApiAccessData
            {
                Email = email,
                AccessTokenData = accessToken
            };

            storage.StoreApiAccessData(storedAccessToken);
        }
    }
}
