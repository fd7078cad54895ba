/*
 * Keeps the extension's license state and hands callers the server's license data, falling back to
 * cached copies when no network is available. Online queries use the stored access token, can
 * first ask the user to log in, and cache each server reply in ILicenseStorage. When the API
 * reports 403, the query is repeated once with a forced login. Every license check sets
 * IsLicensedInternal, which raises LicenseChanged, and writes the matching UseFreeVersion flag to
 * the persistent configuration. Logging in stores the new token, and later calls read it back and
 * ignore it once it has expired.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.Logging;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Licensing
{
    /// <summary>
    /// The Shared creation policy gives one instance per MEF container, so every importer sees the
    /// same license state and LicenseChanged event.
    /// </summary>
    [Export(typeof(ILicenseFacade))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LicenseFacade : ILicenseFacade
    {
        /// <summary>
        /// Raised on every assignment to IsLicensedInternal, even when the value does not change.
        /// </summary>
        public event EventHandler LicenseChanged;

        private readonly ILicenseApiService licenseService;
        private readonly ILicenseStorage storage;
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;
        /// <summary>
        /// Null until the first license check or sign-out; IsLicensed treats null the same as
        /// false.
        /// </summary>
        private bool? isLicensedInternal;

        [ImportingConstructor]
        public LicenseFacade(ILicenseApiService licenseService, ILicenseStorage storage, IEnvironmentConfigurationProvider environmentConfigurationProvider)
        {
            this.licenseService = licenseService;
            this.storage = storage;
            this.environmentConfigurationProvider = environmentConfigurationProvider;
        }

        public bool? IsLicensedInternal
        {
            get { return isLicensedInternal; }
            set
            {
                isLicensedInternal = value;
                OnLicenseChanged();
            }
        }
        public bool IsLicensed => IsLicensedInternal == true;
        public DateTime? ExtensionExpirationDate { get; private set; }

        public int LicenseExtensionId => 1;
        public int LicenseBootstrapId => 2;
        public int LicenseBootstrapFourId => 2;
        public int LicenseBootstrapFiveId => 2;
        public int LicensesBusinessPackId => 3;

        /// <summary>
        /// Returns IsLicensed after the check. If CheckLicensesAsync swallows an exception, the
        /// result reflects whatever state was there before.
        /// </summary>
        public async Task<bool> CheckExtensionLicenseAsync(Func<ILoginProvider> loginProvider, bool force = false)
        {
            await CheckLicensesAsync(loginProvider, force);
            return IsLicensed;
        }
        /// <summary>
        /// A null license list gives a null match, so the extension is marked unlicensed, the
        /// expiration is cleared and UseFreeVersion is set to true and saved.
        /// </summary>
        private void UpdateExtensionLicenseInfo(UserLicenses activeLicenses)
        {
            var license = activeLicenses?.Licenses.FirstOrDefault(f => f.Id == LicenseExtensionId);
            this.IsLicensedInternal = (license != null);
            this.ExtensionExpirationDate = license?.ExpirationDate;
            this.environmentConfigurationProvider.GetConfiguration().GetPersistent().UseFreeVersion = !this.IsLicensed;
            this.environmentConfigurationProvider.GetConfiguration().SavePersistentConfiguration();
        }


        /// <summary>
        /// Any exception, from fetching or updating, is swallowed and gives null. A null return
        /// does not by itself change the licensed state.
        /// </summary>
        public async Task<UserLicenses> CheckLicensesAsync(Func<ILoginProvider> loginProvider, bool forceLogin = false)
        {
            try
            {
                UserLicenses activeLicenses;
                // Offline, the cached licenses are used and no login is requested.
                if (HasInternet())
                {
                    activeLicenses = await GetLicenseFromServerAsync(loginProvider, forceLogin);
                }
                else
                {
                    activeLicenses = await storage.GetUserLicenseInformationAsync();
                }

                UpdateExtensionLicenseInfo(activeLicenses);

                return activeLicenses;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool IsLoggedIn()
        {
            return GetStoredAccessDataAsync() != null;
        }

        /// <summary>
        /// Returns true only when the server issued a non-null token, which
        /// GetAccessTokenFromServerAsync has already stored. Any exception is logged and gives
        /// false.
        /// </summary>
        public async Task<bool> LoginAsync(LicenseRequest request)
        {
            try
            {
                var userData = await GetAccessTokenFromServerAsync(request.ClientInfo);
                if (userData.AccessToken != null)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                e.Log();
                return false;
            }

            return false;
        }

        /// <summary>
        /// Does nothing when there is no stored token or it has expired. Renewal errors reach the
        /// caller, and the new token is stored under the old email.
        /// </summary>
        public async Task RefreshAccessTokenAsync()
        {
            var currentAccessToken = await GetStoredAccessDataAsync();
            if (currentAccessToken != null)
            {
                var newAccessToken = await licenseService.RenewAccessTokenAsync(currentAccessToken);
                StoreAccessData(currentAccessToken.Email, newAccessToken);
            }
        }

        /// <summary>
        /// An email that is empty or whitespace gives null, as does any storage error after it is
        /// logged.
        /// </summary>
        public async Task<string> GetUserNameAsync()
        {
            try
            {
                var emailFromStorage = (await GetStoredAccessDataAsync())?.Email;
                return string.IsNullOrWhiteSpace(emailFromStorage) ? null : emailFromStorage;
            }
            catch (Exception e)
            {
                e.Log();
            }

            return null;
        }

        /// <summary>
        /// Follows the license query flow but has no 403 retry. Online without a valid stored token
        /// it returns null. Offline it returns cached statuses whatever forceLogin is. Errors are
        /// printed and rethrown.
        /// </summary>
        public async Task<LicenseStatusDTO[]> GetLicenseStatusAsync(Func<ILoginProvider> loginProvider, bool forceLogin)
        {
            try
            {
                if (HasInternet())
                {
                    if (forceLogin && !loginProvider().RequestLogin())
                    {
                        return null;
                    }
                    var userAccessData = await GetStoredAccessDataAsync();
                    if (userAccessData != null)
                    {
                        var serverResponse = await licenseService.GetLicenseStatusAsync(userAccessData);
                        storage.StoreUserLicenseStatuses(serverResponse);
                        return serverResponse;
                    }
                }
                else
                {
                    return await storage.GetUserLicenseStatusInformationAsync();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return null;
        }

        /// <summary>
        /// With no valid stored token, it returns without activating anything. The offline
        /// exception is caught below, printed and rethrown to the caller.
        /// </summary>
        public async Task ActivateTrial(ProductId productId, Func<ILoginProvider> loginProvider, bool forceLogin)
        {
            try
            {
                if (HasInternet())
                {
                    if (forceLogin && !loginProvider().RequestLogin())
                    {
                        return;
                    }
                    var userAccessData = await GetStoredAccessDataAsync();
                    if (userAccessData != null)
                    {
                        await licenseService.ActivateTrialAsync(userAccessData, productId);
                        return;
                    }
                }
                else
                {
                    throw new Exception(
                        "Activate trial is unavailable. Check your internet connection.");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Setting IsLicensedInternal raises LicenseChanged, and the free-version flag is persisted
        /// like a failed license check.
        /// </summary>
        public void SignOut()
        {
            this.storage.Clean();
            this.IsLicensedInternal = false;
            this.ExtensionExpirationDate = null;
            this.environmentConfigurationProvider.GetConfiguration().GetPersistent().UseFreeVersion = true;
            this.environmentConfigurationProvider.GetConfiguration().SavePersistentConfiguration();
        }

        /// <summary>
        /// The machine id hash is attached before the request. The token is stored only when it is
        /// non-null, but the returned object always carries the token, null or not, for LoginAsync
        /// to check.
        /// </summary>
        private async Task<UserAccessData> GetAccessTokenFromServerAsync(ClientInfo clientInfo)
        {
            clientInfo.MachineIdHash = MachineIdentification.GetMachineIdHash();
            var accessToken = await licenseService.GetAccessTokenAsync(clientInfo);
            if (accessToken.AccessToken != null)
            {
                StoreAccessData(clientInfo.EmailAddress, accessToken);
            }

            return new UserAccessData
            {
                AccessToken = accessToken.AccessToken,
                Email = clientInfo.EmailAddress
            };
        }

        /// <summary>
        /// The lambda captures forceLogin, so setting it in the 403 handler makes the second run
        /// ask for a login. If the retry also fails, its exception escapes, because sibling catch
        /// clauses do not handle it.
        /// </summary>
        private async Task<UserLicenses> GetLicenseFromServerAsync(Func<ILoginProvider> loginAction, bool forceLogin)
        {
            Func<Task<UserLicenses>> task = async () =>
            {
                // A declined login gives null, which CheckLicensesAsync turns into the unlicensed
                // state.
                if (forceLogin && !loginAction().RequestLogin())
                {
                    return null;
                }
                var userAccessData = await GetStoredAccessDataAsync();
                if (userAccessData != null)
                {
                    var serverResponse = await licenseService.GetActiveLicensesAsync(userAccessData);
                    // Cached so that CheckLicensesAsync can use it when offline.
                    storage.StoreUserLicenseInformation(serverResponse);
                    return serverResponse;
                }

                return null;
            };
            try
            {
                return await task();
            }
            catch (UnauthorizedAccessException)
            {
                forceLogin = true;
                return await task();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Returns null when nothing is stored or the token has expired, compared against local
        /// time. For example, a token that expired one minute ago gives null, and callers treat
        /// that as not logged in.
        /// </summary>
        public async Task<UserAccessData> GetStoredAccessDataAsync()
        {
            var apiAccessData = await storage.GetApiAccessDataAsync();
            if (apiAccessData != null && apiAccessData.AccessTokenData.ExpirationDate > DateTime.Now)
            {
                return new UserAccessData
                {
                    AccessToken = apiAccessData.AccessTokenData.AccessToken,
                    Email = apiAccessData.Email
                };
            }

            return null;
        }
        /// <summary>
        /// Only reports whether any network interface is up. If the server cannot be reached, the
        /// request fails instead of falling back to the cache.
        /// </summary>
        private bool HasInternet()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Overwrites whatever access data was stored before.
        /// </summary>
        private void StoreAccessData(string email, AccessTokenData accessToken)
        {
            var apiData = new ApiAccessData
            {
                Email = email,
                AccessTokenData = accessToken
            };

            storage.StoreApiAccessData(apiData);
        }

        private void OnLicenseChanged()
        {
            LicenseChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
