/*
 * Writes timestamped lines to a dedicated "DotVVM" pane of the Visual Studio Output window,
 * creating the pane on first use and reusing it afterwards. COM failures from the DTE automation
 * model are logged and swallowed, so callers never see them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers;
using DotVVM.Integration.VisualStudio.Logging;
using EnvDTE;
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    public static class DotvvmOutputWindow
    {
        static object locker = new object();
        static OutputWindowPane pane;

        static OutputWindowPane EnsurePane()
        {
            try
            {
                if (pane == null)
                {
                    // Double-checked locking: the unlocked check skips the lock once the pane
                    // exists, and the inner check stops two racing threads from each adding a
                    // pane.
                    lock (locker)
                    {
                        if (pane == null)
                            pane = DTEHelper.DTE.ToolWindows.OutputWindow.OutputWindowPanes.Add("DotVVM");
                    }
                }
                return pane;
            }
            catch (COMException ex)
            {
                LogError(ex, "EnsurePane");
                // Null makes WriteLine skip the write; because the field stays null, the next call
                // tries again to create the pane.
                return null;
            }
        }

        /// <summary>
        /// Log message to the Output window.
        /// </summary>
        /// <param name="message">text to be logged</param>
        /// <param name="activatePrevPane">when true, the previously active output pane is activated again</param>
        public static void WriteLine(string message, bool activatePrevPane = true)
        {
            try
            {
                OutputWindowPane prevPane = activatePrevPane ? DTEHelper.DTE.ToolWindows.OutputWindow.ActivePane : null;
                // Each line starts with the local time in the current culture's default format and
                // ends with a newline.
                EnsurePane()?.OutputString(DateTime.Now.ToString() + ": " + message + "\n");
                prevPane?.Activate();
            }
            catch (COMException ex)
            {
                LogError(ex, "WriteLine");
            }
        }

        public static void WriteDebug(string message, bool activatePrevPane = true)
        {
        }

        private static void LogError(COMException ex, string functionName)
        {
            // Attaches the failing method name to the log entry so the two callers can be told
            // apart.
            ex.Log(new Dictionary<string, string>
            {
                { "Friendly description: ", "Cannot write to output window. It could not be obtained by any means."},
                { "Method:", "DotvvmOutputWindow." + functionName }
            });
        }
    }
}
