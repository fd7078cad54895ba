/*
 * Two kinds of usage records are built here, and both go through Send. SendExtensionUsage posts
 * the extension version and the extension type from persistent configuration to the usage URL.
 * SendFunctionUsage posts the function's name as Type, the product name and version as Source, and
 * the caller's extras packed into Description. Both stamp the UTC time at the moment of the call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.API;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Telemetry;
using Newtonsoft.Json;

namespace DotVVM.Integration.VisualStudio.Common.Telemetry
{
    /// <summary>
    /// Reports usage to the product's own API at the addresses of the environment configuration. Each
    /// report is posted in the background; a failure is swallowed and never reaches the caller.
    /// </summary>
    public partial class DotvvmTelemetryClient
    {
        public void SendExtensionUsage(string email = null)
        {
            var configuration = EnvironmentConfiguration.Instance;
            Send(configuration.GetApiConfig().GetUsageTelemetryUrl(), new CurrentlyUsedExtensionVersionDTO
            {
                Email = email,
                Version = VsPackagesConfiguration.Version,
                Type = configuration.GetPersistent().ExtensionType,
                CreatedDate = DateTime.UtcNow
            });
        }

        public void SendFunctionUsage(ExtensionFunction function, string email = null, IDictionary<string, string> customProps = null, IDictionary<string, double> metrics = null)
        {
            Send(EnvironmentConfiguration.Instance.GetApiConfig().GetActivityLoggerUrl(), new ActivityLogModel
            {
                Type = function.ToString(),
                Source = VsPackagesConfiguration.ProductName + " " + VsPackagesConfiguration.Version,
                Description = JsonConvert.SerializeObject(new { Email = email, CustomProps = customProps, Metrics = metrics }),
                Time = DateTime.UtcNow
            });
        }

        private static void Send(string url, object data)
        {
            // The task is not awaited, so the caller returns at once and cannot learn whether the
            // post succeeded.
            Task.Run(async () =>
            {
                try
                {
                    await RestApiFacade<object>.GetInstance().PerformPostRequest(data, url);
                }
                catch
                {
                }
            });
        }
    }
}
