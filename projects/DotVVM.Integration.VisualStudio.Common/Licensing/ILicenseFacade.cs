/*
 * Declares license and sign-in operations: license state, per-product ids, async license checks,
 * login, token refresh, sign-out and trial activation, plus a LicenseChanged event. The second
 * interface supplies the login step that those checks can use.
 */
using System;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public interface ILicenseFacade
    {
        event EventHandler LicenseChanged;

        DateTime? ExtensionExpirationDate { get; }

        int LicenseExtensionId { get; }

        int LicenseBootstrapId { get; }

        int LicenseBootstrapFourId { get; }

        int LicenseBootstrapFiveId { get; }

        int LicensesBusinessPackId { get; }

        bool IsLicensed { get; }

        /// <summary>
        /// The login provider is passed as a factory, so no provider is created until the
        /// implementation invokes it, and it may never be invoked.
        /// </summary>
        Task<bool> CheckExtensionLicenseAsync(Func<ILoginProvider> loginProvider, bool force = false);

        Task<UserLicenses> CheckLicensesAsync(Func<ILoginProvider> loginProvider, bool forceLogin = false);

        Task<UserAccessData> GetStoredAccessDataAsync();

        bool IsLoggedIn();

        void SignOut();

        Task<bool> LoginAsync(LicenseRequest request);

        Task RefreshAccessTokenAsync();

        Task<string> GetUserNameAsync();

        Task<LicenseStatusDTO[]> GetLicenseStatusAsync(Func<ILoginProvider> loginProvider, bool force = false);

        Task ActivateTrial(ProductId productId, Func<ILoginProvider> loginProvider, bool forceLogin = false);
    }

    public interface ILoginProvider
    {
        bool RequestLogin();
    }
}
