/*
 * Shows a Visual Studio info bar for a running background job and closes it once the job's task
 * ends. CreateNotification queues work that moves to the UI thread and builds the bar through
 * CreateNotificationCoreAsync. After the task and the optional delay, it disposes the returned
 * InfoBarHandler, which closes the bar and writes the completion line. Both the core method and
 * the handler assert the UI thread, so they depend on that earlier switch.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    [Export]
    public class BackgroundJobNotificationService
    {
        private readonly InfoBarService infoBarService;
        private readonly IThreadingService threadingService;
        /// <summary>
        /// Collects the name of each job whose bar got a "not interested" click; because it is a
        /// set, repeated clicks leave one entry.
        /// </summary>
        private readonly HashSet<string> notInterested = new HashSet<string>();

        [ImportingConstructor]
        public BackgroundJobNotificationService(InfoBarService notifier, IThreadingService threadingService)
        {
            infoBarService = notifier;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Fire-and-forget: the info bar stays open while the task runs and for the delay after it,
        /// then closes.
        /// </summary>
        public void CreateNotification(Task task, string name, string message, Action cancelAction = null, bool writeToOutput = true, TimeSpan? delay = null)
        {
            threadingService.RunNonBlocking(async () =>
            {
                // Must come first, because CreateNotificationCoreAsync asserts the UI thread.
                await threadingService.SwitchToUiThreadAsync();
                try
                {
                    using (var disposablePannelHandler = await CreateNotificationCoreAsync(name, message, cancelAction, writeToOutput))
                    {
                        // WhenAny completes when the job ends but does not rethrow the job's
                        // exception, so a faulted or cancelled job still closes the bar normally
                        // instead of reaching the catch below.
                        await Task.WhenAny(task);
                        // Without a delay, the bar closes as soon as the job ends.
                        if (delay != null)
                        {
                            await Task.Delay(delay.Value);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures while creating or closing the bar are logged rather than thrown,
                    // because CreateNotification returns void and its caller cannot observe them.
                    ex.Log();
                }
            });
        }

        private async Task<IDisposable> CreateNotificationCoreAsync(string name, string message, Action cancelAction = null, bool writeToOutput = true)
        {
            threadingService.AssertUiThread();

            if (writeToOutput)
            {
                // Example: name "restore" and message "Restoring packages" write "Job restore:
                // Restoring packages"; a null name concatenates as empty text.
                DotvvmOutputWindow.WriteLine("Job " + name + ": " + message);
            }

            var actions = new List<InfoBarAction>();

            // Without a name there is nothing to record, so the bar gets no "not interested"
            // button.
            if (name != null)
            {
                actions.Add(new InfoBarAction("not interested", _ =>
                {
                    notInterested.Add(name);
                    return true;
                }));
            }

            if (cancelAction != null)
            {
                actions.Add(new InfoBarAction("cancel", _ =>
                {
                    cancelAction();
                    return true;
                }));
            }

            var infoBar = await infoBarService.CreateInfoBarAsync(message, actions);

            // The done line is written only when the start line was, for example "Job restore
            // done".
            return new InfoBarHandler(infoBar, threadingService, writeToOutput ? "Job " + name + " done" : null);
        }

        private class InfoBarHandler : IDisposable
        {
            private readonly string doneOutputMessage;
            private readonly IVsInfoBarUIElement infoBar;
            private readonly IThreadingService threadingService;

            public InfoBarHandler(IVsInfoBarUIElement infoBar, IThreadingService threadingService, string doneMessage = null)
            {
                this.infoBar = infoBar;
                this.threadingService = threadingService;
                doneOutputMessage = doneMessage;
            }

            public void Dispose()
            {
                threadingService.AssertUiThread();
                infoBar.Close();
                if (doneOutputMessage != null)
                {
                    DotvvmOutputWindow.WriteLine(doneOutputMessage);
                }
            }
        }
    }
}
