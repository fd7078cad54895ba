/*
 * Writes timestamped lines to a "DotVVM" pane of the IDE output window, creating that pane once on
 * first use through the DTE object. A COMException raised while reaching the output window is
 * logged rather than thrown. ErrorDefinition describes one kind of error that
 * ErrorReportingService reports.
 */
using System;
using EnvDTE;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public static class DotvvmOutputWindow
    {
        private static object locker = new object();
        /// <summary>
        /// Created lazily by EnsurePane and reused for every later write.
        /// </summary>
        private static OutputWindowPane pane;

        private static OutputWindowPane EnsurePane()
        {
            try
            {
                // Double-checked locking: the outer test skips the lock once the pane exists, and
                // the inner test stops two racing callers from adding two panes.
                if (pane == null)
                {
                    lock (locker)
                    {
                        if (pane == null)
                        {
                            pane = DTEHelper.DTE.ToolWindows.OutputWindow.OutputWindowPanes.Add("DotVVM");
                        }
                    }
                }
                return pane;
            }
            catch (COMException ex)
            {
                LogError(ex, nameof(EnsurePane));
            }

            // Reached only after a logged COMException; WriteLine then skips writing through the
            // null-conditional call.
            return null;
        }

        public static void WriteLine(string message, bool activatePrevPane = true)
        {
            try
            {
                // Remembers the currently active pane so it can be activated again after the
                // write, leaving the user's chosen pane in front.
                var prevPane = activatePrevPane ? DTEHelper.DTE.ToolWindows.OutputWindow.ActivePane : null;

                // Each line is prefixed with the local date and time followed by a colon.
                EnsurePane()?.OutputString($"{DateTime.Now}: {message}\n");

                prevPane?.Activate();
            }
            catch (COMException ex)
            {
                LogError(ex, nameof(WriteLine));
            }
        }

        public static void WriteDebug(string message, bool activatePrevPane = true)
        {
        }

        private static void LogError(COMException ex, string functionName)
        {
            ex.Log(new System.Collections.Generic.Dictionary<string, string>
            {
                { "Friendly description: ", $"Cannot write to output window. It could not be obtained by any means." },
                { "Method:", nameof(DotvvmOutputWindow) + "." + functionName }
            });
        }
    }

    /// <summary>
    /// Describes one kind of error. Name keys suppression and the last shown bar, Message and
    /// Details are format strings filled from the report parameters, and Notify false makes
    /// ErrorReportingService ignore the report entirely.
    /// </summary>
    public class ErrorDefinition
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public string MoreInfoLink { get; set; }
        public bool AllowByNameSuppress { get; set; } = true;
        public bool AllowByMessageSuppress { get; set; }
        public bool Notify { get; set; } = true;
        public string Details { get; set; }
    }
}
