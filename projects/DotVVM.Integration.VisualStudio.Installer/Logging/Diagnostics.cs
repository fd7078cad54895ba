using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Installer.Logging
{
    /// <summary>
    /// The installer's log: every line goes to the installation log file in the temp folder
    /// (%TEMP%\DotVVM\DotVVM.Installer.log), which the failure message points the user to.
    /// </summary>
    public static class Diagnostics
    {
        private static readonly object locker = new object();

        public static string LogFilePath => Path.Combine(Path.GetTempPath(), "DotVVM", "DotVVM.Installer.log");

        public static void LogLocally(string message)
        {
            lock (locker)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFilePath));
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Same arguments as IDotvvmErrorLogger.TrackExceptionAsync; the exception is written to the local log.
        /// </summary>
        public static void TrackException(Exception exception, int errorCode = 0, string message = null, string eventName = null, Dictionary<string, string> customProps = null)
        {
            var props = customProps == null ? "" : " " + string.Join(", ", customProps.Select(p => $"{p.Key}={p.Value}"));
            LogLocally($"Exception{(eventName == null ? "" : " in " + eventName)} (code {errorCode}): {message ?? exception?.Message}{props}{Environment.NewLine}{exception}");
        }
    }
}
