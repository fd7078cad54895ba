/*
 * Exported through MEF as both IDotvvmErrorLogger and ITelemetryClient, this class accepts every
 * logging and telemetry call and discards it.
 */
using DotVVM.Integration.VisualStudio.Common.Telemetry;
using DotVVM.Integration.VisualStudio.Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Logging
{
    [Export(typeof(IDotvvmErrorLogger))]
    [Export(typeof(ITelemetryClient))]
    public class FakeLogger : IDotvvmErrorLogger, ITelemetryClient
    {
        public void SendExtensionUsage(string email = null)
        {
        }

        public void SendFunctionUsage(
            ExtensionFunction function,
            string email = null,
            IDictionary<string, string> customProps = null,
            IDictionary<string, double> metrics = null)
        {
        }

        public Task TrackExceptionAsync(Exception exception, int exHResult, string exMessage, string eventName = null, Dictionary<string, string> customProps = null)
        {
            // An already completed task lets awaiting callers, such as the loops in
            // ExceptionExtensions, continue immediately.
            return Task.CompletedTask;
        }

        public Task TrackTraceAsync(string message, ErrorSeverity category)
        {
            return Task.CompletedTask;
        }
    }
}
