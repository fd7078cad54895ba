using DotVVM.Integration.VisualStudio.Common.Enums;
using DotvvmWeb.WebApi.Models.Licensing;
using System;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    /// <summary>
    /// Contract for sign-in, licence checks and trial activation, with LicenseChanged raised when
    /// licence state changes.
    /// </summary>
    public interface ILicenseFacade
    {
        event EventHandler LicenseChanged;

        /// <summary>
        /// Gets the expiration date of extension license.
        /// Returns null if the expiration date is not available.
        /// </summary>
        DateTime? ExtensionExpirationDate { get; }

        int LicenseExtensionId { get; }

        int LicenseBootstrapId { get; }

        int LicenseBootstrapFourId { get; }

        int LicenseBootstrapFiveId { get; }

        /// <summary>
        /// Gets the ID for Business Pack license.
        /// </summary>
        int LicensesBusinessPackId { get; }

        /// <summary>
        /// Gets the ID for Tailwind UI license.
        /// </summary>
        int LicensesTailwindUiId { get; }

        bool IsLicensed { get; }

        /// <summary>
        /// The login provider is passed as a factory, so callers need not create a login UI up
        /// front. force asks for a fresh check.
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

        /// <summary>
        /// Activates a trial for one ProductId. forceLogin asks for a login even when one may
        /// already exist.
        /// </summary>
        Task ActivateTrial(ProductId productId, Func<ILoginProvider> loginProvider, bool forceLogin = false);
    }
}
