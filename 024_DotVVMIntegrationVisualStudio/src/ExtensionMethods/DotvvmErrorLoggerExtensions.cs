/*
 * Logs the body of a failed web response. The response text is wrapped in a new Exception and
 * passed to the error logger, so the server's own error message is recorded. The async and
 * blocking variants do the same work.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class DotvvmErrorLoggerExtensions
    {
        public static async Task TraceWebExceptionAsync(this IDotvvmErrorLogger logger, WebException exception, int exHResult, string exMessage, string eventName = null, Dictionary<string, string> customProps = null)
        {
            // A null exception, or a WebException that carries no response, logs nothing at all.
            var innerStream = exception?.Response?.GetResponseStream();
            if (innerStream != null)
            {
                // ConfigureAwait(false) lets the read continue without returning to the caller's
                // synchronization context.
                var innerText = await new System.IO.StreamReader(innerStream).ReadToEndAsync().ConfigureAwait(false);
                logger.TrackException(new Exception(innerText), exHResult, exMessage, eventName, customProps);
            }
        }

        public static void TraceWebException(this IDotvvmErrorLogger logger, WebException exception, int exHResult, string exMessage, string eventName, Dictionary<string, string> customProps)
        {
            var innerStream = exception?.Response?.GetResponseStream();
            if (innerStream != null)
            {
                // Blocking variant: the read holds the calling thread until the whole response
                // body is read.
                var innerText = new System.IO.StreamReader(innerStream).ReadToEnd();
                logger.TrackException(new Exception(innerText), exHResult, exMessage, eventName, customProps);
            }
        }
    }
}
