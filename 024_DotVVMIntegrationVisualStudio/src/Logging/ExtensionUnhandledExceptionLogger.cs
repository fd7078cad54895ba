/*
 * Receives errors that the editor reports for extensions and forwards each one to every logger in
 * ExceptionExtensions.Providers.
 */
using Microsoft.VisualStudio.Text;
using System;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.Logging
{
    [Export(typeof(IExtensionErrorHandler))]
    public class ExtensionUnhandledExceptionLogger : IExtensionErrorHandler
    {
        public void HandleError(object sender, Exception exception)
        {
            // Errors whose sender is the AppInsightsLogger Type object, compared by reference, are
            // skipped and not fed back to the loggers.
            if((object)typeof(AppInsightsLogger) != sender)
            {
                foreach (var logger in ExceptionExtensions.Providers)
                {
                    logger.TrackException(exception, exception.HResult, exception.Message);
                }
            }
        }
    }
}
