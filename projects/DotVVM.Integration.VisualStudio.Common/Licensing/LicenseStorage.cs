/*
 * Saves and reloads license data (API access data, user licenses and license status records)
 * through the inherited StoreObject and LoadObjectAsync helpers, each kind at its own file path
 * from the environment configuration. LicenseStorage is exported as ILicenseStorage, and each
 * store method has a matching async getter that reads the same path. LicenseUserNameProvider loads
 * the same access-data type from a path the caller supplies and returns only its email.
 */
using DotVVM.Integration.VisualStudio.Common.Helpers;
using DotvvmWeb.WebApi.Models.Licensing;
using Newtonsoft.Json;
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Extensions;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Common.Licensing
{
    [Export(typeof(ILicenseStorage))]
    public class LicenseStorage : BaseProtectedJsonStorage, ILicenseStorage
    {
        /// <summary>
        /// EntropyProvider supplies the entropy each time the base storage reads this property.
        /// </summary>
        public override byte[] Entropy => EntropyProvider.GetEntropy();

        /// <summary>
        /// Because these properties are expression-bodied, each access looks the path up in the
        /// configuration again rather than caching it.
        /// </summary>
        private static string AccessTokenPath => EnvironmentConfiguration.Instance.GetPaths().AccessTokenFilePath;
        private static string LicenseInformationPath => EnvironmentConfiguration.Instance.GetPaths().LicenseFilePath;
        private static string LicenseStatusInformationPath => EnvironmentConfiguration.Instance.GetPaths().LicenseStatusFilePath;

        public void Clean()
        {
            // The license status file stays in place; only the access token file and the license
            // information file are removed.
            DeleteIfExists(AccessTokenPath);
            DeleteIfExists(LicenseInformationPath);
        }
        public void StoreUserLicenseStatuses(LicenseStatusDTO[] licenseStatuses) => StoreObject(LicenseStatusInformationPath, licenseStatuses);

        public async Task<ApiAccessData> GetApiAccessDataAsync() => await LoadObjectAsync<ApiAccessData>(AccessTokenPath);
        public async Task<UserLicenses> GetUserLicenseInformationAsync() => await LoadObjectAsync<UserLicenses>(LicenseInformationPath);
        public async Task<LicenseStatusDTO[]> GetUserLicenseStatusInformationAsync() => await LoadObjectAsync<LicenseStatusDTO[]>(LicenseStatusInformationPath);

        public void StoreApiAccessData(ApiAccessData accessData) => StoreObject(AccessTokenPath, accessData);
        public void StoreUserLicenseInformation(UserLicenses licenses) => StoreObject(LicenseInformationPath, licenses);
    }

    public class LicenseUserNameProvider : BaseProtectedJsonStorage
    {
        public override byte[] Entropy => EntropyProvider.GetEntropy();

        public async Task<string> GetUsernameAsync(string accessTokenFilePath)
        {
            try
            {
                var apiToken = await LoadObjectAsync<ApiAccessData>(accessTokenFilePath);

                return apiToken?.Email;
            }
            catch(Exception)
            {
                // A failed load gives null instead of an exception, just as a missing token or
                // email does.
                return null;
            }
        }
    }
}
