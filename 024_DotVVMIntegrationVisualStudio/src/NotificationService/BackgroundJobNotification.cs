/*
 * Shows a Visual Studio info bar while a background task is still running and closes it when the
 * task ends. It can also write start and finish lines to a dedicated DotVVM pane in the Output
 * window. The bar is built on the UI thread through the WPF dispatcher. The returned
 * InfoBarHandler is disposed from the task's completion continuation, which closes the bar and
 * writes the done line, again on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using DotVVM.Integration.VisualStudio.Logging;
using EnvDTE;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    [Export]
    public class BackgroundJobNotificationService
    {
        readonly InfoBarNotificationService notifier;

        /// <summary>
        /// The not interested button adds the job name here, and nothing in this class removes it.
        /// </summary>
        readonly HashSet<string> notInterested = new HashSet<string>();

        [ImportingConstructor]
        public BackgroundJobNotificationService(InfoBarNotificationService notifier)
        {
            this.notifier = notifier;
        }

        /// <summary>
        /// The awaiter is taken before the delay, so completion is judged after the delay. For
        /// example, with a 2 second delay and a task that ends after 1 second, no info bar and no
        /// Output line appear.
        /// </summary>
        public async void CreateNotification(Task task, string name, string message, Action cancelAction = null, bool writeToOutput = true, TimeSpan? delay = null)
        {
            var awaiter = task.GetAwaiter();
            if (delay != null)
            {
                await Task.Delay(delay.Value);
            }
            if (!awaiter.IsCompleted)
            {
                try
                {
                    var disposable = CreateNotification(name, message, cancelAction, writeToOutput);
                    // The task may finish while the bar is being built on the UI thread, so the
                    // bar is closed right away instead of registering a continuation.
                    if (awaiter.IsCompleted)
                    {
                        disposable.Dispose();
                    }
                    else
                    {
                        // The continuation runs whether the task succeeded, failed or was
                        // canceled.
                        task.GetAwaiter().OnCompleted(() => disposable.Dispose());
                    }
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            }
        }

        IDisposable CreateNotification(string name, string message, Action cancelAction = null, bool writeToOutput = true)
        {
            IDisposable ret = null;
            // Dispatcher.Invoke blocks until the lambda has run on the UI thread, so ret is
            // assigned before it is returned.
            Application.Current.Dispatcher.Invoke(() => ret = CreateNotificationCore(name, message, cancelAction, writeToOutput));

            return ret;

        }
        IDisposable CreateNotificationCore(string name, string message, Action cancelAction = null, bool writeToOutput = true)
        {
            if (writeToOutput)
            {
                DotvvmOutputWindow.WriteLine("Job " + name + ": " + message);
            }

            var actions = new List<InfoBarAction>();
            // Without a name the bar has no not interested button. The Output line is still built,
            // so a null name prints as "Job : message".
            if (name != null)
            {
                actions.Add(new InfoBarAction("not interested",
                    _ =>
                    {
                        notInterested.Add(name);
                        return true;
                    }));
            }
            if (cancelAction != null)
            {
                actions.Add(new InfoBarAction("cancel",
                    _ =>
                    {
                        cancelAction.Invoke();
                        return true;
                    }));
            }

            // The done line is only requested when the start line was written, so the Output pane
            // gets matching pairs.
            return new InfoBarHandler(notifier.CreateInfoBar(message, actions),
                doneMessage: writeToOutput ? $"Job {name} done" : null);
        }

        class InfoBarHandler : IDisposable
        {
            private string doneOutputMessage;
            private IVsInfoBarUIElement infoBar;

            public InfoBarHandler(IVsInfoBarUIElement infoBar, string doneMessage = null)
            {
                this.infoBar = infoBar;
                this.doneOutputMessage = doneMessage;
            }

            public void Dispose()
            {
                // Closing the bar and writing the done line happen together on the UI thread, and
                // the continuation that called Dispose waits for both.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    infoBar.Close();
                    if (doneOutputMessage != null)
                    {
                        DotvvmOutputWindow.WriteLine(doneOutputMessage);
                    }
                });
            }
        }
    }

    public static class DotvvmOutputWindow
    {
        static OutputWindowPane pane;

        static OutputWindowPane EnsurePane()
        {
            try
            {
                if (pane != null)
                    return pane;
                // The pane is created once and cached in the static field. If the COM call fails,
                // the error is logged, null is returned and the next call tries again because the
                // field is still null.
                return pane = DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers.DTEHelper.DTE.ToolWindows.OutputWindow.OutputWindowPanes.Add("DotVVM");
            }
            catch (COMException ex)
            {
                LogError(ex, nameof(EnsurePane));
                return null;
            }
        }
        public static void WriteLine(string message, bool activatePrevPane = true)
        {
            try
            {
                // The pane that was active before writing is reactivated afterwards, so writing
                // does not leave the DotVVM pane in front. Pass false to skip this.
                var prevPane = activatePrevPane ? DotVVM.Integration.VisualStudio.DotvvmWizard.Helpers.DTEHelper.DTE.ToolWindows.OutputWindow.ActivePane : null;
                // Each line is prefixed with the local time. When no pane can be obtained, the
                // message is dropped.
                EnsurePane()?.OutputString(DateTime.Now + ": " + message + "\n");
                prevPane?.Activate();
            }
            catch (COMException ex)
            {
                LogError(ex, nameof(WriteLine));
            }
        }
        static void LogError(COMException ex, string functionName)
        {
            ex.Log(new Dictionary<string, string>
                {
                    {"Friendly description: ", "Cannot write to output window. It could not be obtained by any means."},
                    {"Method:", nameof(DotvvmOutputWindow) + "." + functionName }
                });
        }
    }
    /// <summary>
    /// Notify and AllowByNameSuppress default to true, and AllowByMessageSuppress defaults to
    /// false.
    /// </summary>
    public class ErrorDefinition
    {
        public string Name { get; set; }
        public string Message { get; set; }
        public bool Notify { get; set; } = true;
        public string MoreInfoLink { get; set; }
        public bool AllowByNameSuppress { get; set; } = true;
        public bool AllowByMessageSuppress { get; set; }
        public string Details { get; set; }

    }
}
