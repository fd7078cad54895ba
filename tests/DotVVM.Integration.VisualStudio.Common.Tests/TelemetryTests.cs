using System.Collections.Generic;
using DotVVM.Integration.VisualStudio.Common.Telemetry;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Telemetry;
using Newtonsoft.Json;
using Xunit;

namespace DotVVM.Integration.VisualStudio.Common.Tests
{
    public class TelemetryTests
    {
        [Fact]
        public void UsageIsPostedToTheConfiguredApi()
        {
            // The telemetry client takes its API address from the configuration file that
            // TestEnvironment wrote, so requests reach this server.
            var server = TestEnvironment.Server;
            server.Reset(r => (204, null));
            var client = new DotvvmTelemetryClient();

            client.SendExtensionUsage("user@mail.test");
            var usage = server.Next();
            Assert.Equal("/api/telemetry/CurrentlyUsedExtension", usage.PathAndQuery);
            var dto = JsonConvert.DeserializeObject<CurrentlyUsedExtensionVersionDTO>(usage.Body);
            Assert.Equal("user@mail.test", dto.Email);
            Assert.Equal(VsPackagesConfiguration.Version, dto.Version);

            client.SendFunctionUsage(ExtensionFunction.AddDotvvmToProjectFromWebForm, null, new Dictionary<string, string> { ["Project"] = "Web1" });
            var function = server.Next();
            Assert.Equal("/api/logging/activity", function.PathAndQuery);
            var entry = JsonConvert.DeserializeObject<ActivityLogModel>(function.Body);
            Assert.Equal("AddDotvvmToProjectFromWebForm", entry.Type);
            // The extra values are folded into the Description text; they are not sent as separate
            // fields.
            Assert.Contains("Web1", entry.Description);
        }
    }
}
