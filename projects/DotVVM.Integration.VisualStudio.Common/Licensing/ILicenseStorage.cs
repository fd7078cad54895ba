/*
 * Persists licensing state: API access data, user licenses and license statuses, each read
 * asynchronously and stored synchronously, plus a Clean operation.
 */
using System.Threading.Tasks;
using DotvvmWeb.WebApi.Models.Licensing;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    public interface ILicenseStorage
    {
        Task<ApiAccessData> GetApiAccessDataAsync();
        Task<UserLicenses> GetUserLicenseInformationAsync();

        Task<LicenseStatusDTO[]> GetUserLicenseStatusInformationAsync();

        void StoreApiAccessData(ApiAccessData accessData);
        void StoreUserLicenseInformation(UserLicenses licenses);

        void Clean();

        void StoreUserLicenseStatuses(LicenseStatusDTO[] licenseStatuses);
    }
}
