using System.ComponentModel.Composition;
using System.Management;
using System.Security.Cryptography;
using DotVVM.Integration.VisualStudio.API;
using DotvvmWeb.WebApi.Models.Request;
using DotvvmWeb.WebApi.Models.Response;

namespace DotVVM.Integration.VisualStudio.Common.Telemetry
{
    [Export]
    public partial class DotvvmTelemetryClient : ITelemetryClient
    {
    }
}
