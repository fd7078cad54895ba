/*
 * Looks up the latest published extension version from the web API, either for the extension type
 * stored in the persistent environment configuration or for a given type.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotvvmWeb.WebApi.Models.Enums;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Installer.Providers
{
    /// <summary>
    /// Allows us to get necessary values from WebAPI  
    /// </summary>
    public class WebApiProvider
    {
        public async Task<string> GetCurrentVersion()
        {
            return await this.GetCurrentVersion(EnvironmentConfiguration.Instance.GetPersistent().ExtensionType);
        }

        public async Task<string> GetCurrentVersion(ExtensionType type)
        {
            using (var webClient = new WebClient())
            {
                var url = ApiConfigurationExtensions.GetExtensionSpecificVersionApiUrl(type).First();
                // Only the first URL configured for the type is used, and the response body is
                // deserialized as a System.Version and returned through its ToString.
                return JsonConvert.DeserializeObject<Version>(await webClient.DownloadStringTaskAsync(new Uri(url))).ToString();
            }
        }
    }
}
