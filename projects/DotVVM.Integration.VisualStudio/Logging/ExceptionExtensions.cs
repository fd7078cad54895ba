/*
 * Sends exceptions and trace messages to every IDotvvmErrorLogger in Providers. The three Log
 * overloads start the work on the JoinableTaskFactory and return at once without awaiting it, so
 * the caller never sees a provider's failure. The LogAsync overloads await each provider in turn.
 * Providers starts empty, so nothing is recorded until it is assigned.
 */
using DotVVM.Integration.VisualStudio.Common.Telemetry;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Logging
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Shared static state read by every method here. It is enumerated anew on each call, so a
        /// lazy sequence is re-evaluated each time something is logged.
        /// </summary>
        public static IEnumerable<IDotvvmErrorLogger> Providers { get; set; } = Array.Empty<IDotvvmErrorLogger>();

        public static void Log(this Exception ex)
        {
            ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                foreach (var p in Providers)
                {
                    await p.TrackExceptionAsync(ex, ex.HResult, ex.Message);
                }
            });
        }

        public static void Log(this Exception ex, Dictionary<string, string> customLogProps)
        {
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                foreach (var p in Providers)
                {
                    await p.TrackExceptionAsync(ex, ex.HResult, ex.Message, null, customLogProps);
                }
            });
        }

        public static void Log(ErrorSeverity category, string message)
        {
            _ = ThreadHelper.JoinableTaskFactory.RunAsync(async () =>
            {
                foreach (var p in Providers)
                {
                    await p.TrackTraceAsync(message, category);
                }
            });
        }

        public static async Task LogAsync(this WebException exception, string eventName)
        {
            foreach (var p in Providers)
            {
                // Passes 0 and an empty string in place of the exception's HResult and message,
                // and names the event.
                await p.TraceWebExceptionAsync(exception, 0, "", eventName);
            }
        }

        public static async Task LogAsync(this Exception exception, string eventName, string? message = null)
        {
            foreach (var p in Providers)
            {
                // Passes 0 for the HResult. The message is the caller's argument, which defaults
                // to null, not the exception's own message.
                await p.TrackExceptionAsync(exception, 0, message, eventName);
            }
        }
    }
}
