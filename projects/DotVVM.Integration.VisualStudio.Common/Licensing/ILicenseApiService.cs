/*
 * Async contract for the licensing web API: getting or renewing access tokens, then using user
 * access data to query active licenses and statuses or start a product trial.
 */
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Enums;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public interface ILicenseApiService
    {
        Task<AccessTokenData> GetAccessTokenAsync(ClientInfo clientInfo);

        Task<AccessTokenData> RenewAccessTokenAsync(UserAccessData currentData);

        Task<UserLicenses> GetActiveLicensesAsync(UserAccessData userData);

        Task<LicenseStatusDTO[]> GetLicenseStatusAsync(UserAccessData userData);

        Task ActivateTrialAsync(UserAccessData accessData, ProductId productId);
    }
}
