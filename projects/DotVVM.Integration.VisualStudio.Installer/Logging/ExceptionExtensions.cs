/*
 * Writes an exception to the installer's local log, its HResult as error code.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Installer.Logging
{
    public static class ExceptionExtensions
    {
        public static void Log(this Exception ex)
        {
            Diagnostics.TrackException(ex, ex.HResult, ex.Message);
        }
    }
}
