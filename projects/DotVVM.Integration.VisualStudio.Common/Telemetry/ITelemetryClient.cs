/*
 * Telemetry contract reporting general extension usage or use of a specific function, optionally
 * tagged with an email, custom properties and numeric metrics.
 */
using System.Collections.Generic;

namespace DotVVM.Integration.VisualStudio.Common.Telemetry
{
    public enum ExtensionFunction
    {
        AddDotvvmToProjectFromWebForm,
    }
    public interface ITelemetryClient
    {
        void SendExtensionUsage(string email = null);
        void SendFunctionUsage(ExtensionFunction function, string email = null, IDictionary<string, string> customProps = null, IDictionary<string, double> metrics = null);
    }
}
