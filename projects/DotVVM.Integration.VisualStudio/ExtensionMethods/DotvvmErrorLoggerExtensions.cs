/*
 * Reads the HTTP response body carried by a WebException and forwards it to the logger as the
 * message of a new Exception, along with the given HResult, message, event name and properties.
 */
using DotVVM.Integration.VisualStudio.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class DotvvmErrorLoggerExtensions
    {
        public static async Task TraceWebExceptionAsync(this IDotvvmErrorLogger logger, WebException exception, int exHResult, string exMessage, string eventName = null, System.Collections.Generic.Dictionary<string, string> customProps = null)
        {
            // A null exception, a missing response or a null stream leaves the method with nothing
            // logged.
            var responseStream = exception?.Response?.GetResponseStream();

            if (responseStream != null)
            {
                var streamReader = new StreamReader(responseStream);
                // The whole body is read as text, and it becomes the message of the wrapper
                // exception.
                var responseString = await streamReader.ReadToEndAsync().ConfigureAwait(false);

                var dotvvmWebException = new Exception(responseString);

                await logger.TrackExceptionAsync(dotvvmWebException, exHResult, exMessage, eventName, customProps);
            }
        }
    }
}
