/*
 * Declares asynchronous reporting of exceptions and of trace messages tagged with an
 * ErrorSeverity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Logging
{
    public interface IDotvvmErrorLogger
    {
        /// <summary>
        /// The HResult and message are passed separately from the exception, and the event name and
        /// custom properties default to null.
        /// </summary>
        Task TrackExceptionAsync(Exception exception, int exHResult, string exMessage, string eventName = null, Dictionary<string, string> customProps = null);
        Task TrackTraceAsync(string message, ErrorSeverity category);
    }


}
