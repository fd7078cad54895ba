using System.ComponentModel.Composition;
using System.Management;
using System.Security.Cryptography;
using DotVVM.Integration.VisualStudio.API;
using DotvvmWeb.WebApi.Models;
using DotvvmWeb.WebApi.Models.Telemetry;

namespace DotVVM.Integration.VisualStudio.Common.Telemetry
{
    [Export]
    public partial class DotvvmTelemetryClient : ITelemetryClient
    {
    }
}
