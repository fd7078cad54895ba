/*
 * Static fan-out helpers that pass exceptions and trace messages to every logger in Providers.
 * Providers starts as an empty array, so each Log call does nothing until the property is
 * assigned.
 */
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DotVVM.Integration.VisualStudio.Logging
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<IDotvvmErrorLogger> Providers { get; set; } = new IDotvvmErrorLogger[] { };


        public static void Log(this Exception ex)  
        {
            foreach (var logger in Providers)
            {
                // HResult is passed as the event ID and the exception's own message as the
                // developer message.
                logger.TrackException(ex, ex.HResult, ex.Message);
            }
        }

        public static void Log(this Exception ex, Dictionary<string, string> customLogProps)
        {
            foreach (var logger in Providers)
            {
                logger.TrackException(ex, ex.HResult, ex.Message, null, customLogProps);
            }
        }

        public static void Log(ErrorSeverity category, string message)
        {
            foreach (var logger in Providers)
            {
                logger.TrackTrace(message, category);
            }
        }

        /// <summary>
        /// When a WebException is passed with a string, this overload wins over the general one
        /// below because it is more specific, and the call goes to TraceWebException instead.
        /// </summary>
        public static void Log(this WebException exception, string eventName)
        {
            foreach (var logger in Providers)
            {
                logger.TraceWebException(exception, 0, "", eventName, null);
            }
        }

        public static void Log(this Exception exception, string eventName, string message = null)
        {
            foreach (var logger in Providers)
            {
                logger.TrackException(exception, 0, message, eventName);
            }
        }

        public static IDotvvmErrorLogger GetLogger()
        {
            // Returns null when Providers is empty.
            return Providers.FirstOrDefault();
        }
    }
}
