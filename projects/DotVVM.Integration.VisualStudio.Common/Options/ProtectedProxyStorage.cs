using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;

namespace DotVVM.Integration.VisualStudio.Common.Options
{
    /// <summary>
    /// The proxy options, password included, kept protected in the profile's proxy file; null when nothing is stored.
    /// </summary>
    public class ProtectedProxyStorage : BaseProtectedJsonStorage
    {
        private static string ProxyOptionsPath => EnvironmentConfiguration.Instance.GetPaths().ProxyOptionsPath;

        public async Task<ProxyOptionsData> GetProxyOptions() => await LoadObjectAsync<ProxyOptionsData>(ProxyOptionsPath);

        public void StoreProxyOptionsData(ProxyOptionsData options) => StoreObject(ProxyOptionsPath, options);
    }
}
