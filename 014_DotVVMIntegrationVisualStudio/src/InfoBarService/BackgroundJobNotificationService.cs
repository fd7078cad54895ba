/*
 * Shows an info bar while a background task runs and closes it when the task ends.
 * CreateNotification schedules the work without blocking and moves to the UI thread. It then
 * builds the bar through InfoBarService, with an optional "not interested" action and an optional
 * "cancel" action. After the task and an optional delay finish, it disposes the returned handler,
 * which closes the bar and can write a completion line to the DotVVM output pane. The core method
 * and the handler both assert the UI thread for all info bar and output work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    [Export]
    public class BackgroundJobNotificationService
    {
        private readonly InfoBarService infoBarService;
        private readonly IThreadingService threadingService;

        /// <summary>
        /// Names of jobs the user clicked "not interested" on, compared ordinally and
        /// case-sensitively.
        /// </summary>
        private readonly HashSet<string> notInterested = new HashSet<string>(StringComparer.Ordinal);

        [ImportingConstructor]
        public BackgroundJobNotificationService(InfoBarService notifier, IThreadingService threadingService)
        {
            infoBarService = notifier;
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Runs without blocking the caller; the bar stays while the task runs and closes when it
        /// ends (however it ends), after the optional delay.
        /// </summary>
        public void CreateNotification(Task task, string name, string message, Action cancelAction = null, bool writeToOutput = true, TimeSpan? delay = null)
        {
            threadingService.RunNonBlocking(async () =>
            {
                // The info bar and output window calls below assert the UI thread, so this switch
                // must come first.
                await threadingService.SwitchToUiThreadAsync();
                try
                {
                    var disposablePannelHandler = await CreateNotificationCoreAsync(name, message, cancelAction, writeToOutput);
                    // WhenAny completes when the task does but does not rethrow its fault or
                    // cancellation, so a failed or cancelled job still reaches Dispose and the bar
                    // closes.
                    await Task.WhenAny(task);
                    if (delay.HasValue)
                    {
                        await Task.Delay(delay.Value);
                    }

                    // If anything above throws, the exception is only logged by the catch below.
                    disposablePannelHandler.Dispose();
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            });
        }

        private async Task<IDisposable> CreateNotificationCoreAsync(string name,
            string message,
            Action cancelAction = null,
            bool writeToOutput = true)
        {
            threadingService.AssertUiThread();
            if (writeToOutput)
            {
                DotvvmOutputWindow.WriteLine("Job " + name + ": " + message);
            }

            var actions = new List<InfoBarAction>();
            // Without a name there is nothing to record, so the "not interested" action is left
            // out.
            if (name != null)
            {
                actions.Add(new InfoBarAction("not interested", _ =>
                {
                    notInterested.Add(name);
                    // Returning true tells InfoBarService to close the bar after the click.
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

            // The done message is prepared only when the start was written to output; for example,
            // name "build" gives "Job build done".
            return new InfoBarHandler(infoBar, threadingService, writeToOutput ? "Job " + name + " done" : null);
        }

        /// <summary>
        /// Closing the bar is tied to IDisposable, and Dispose must run on the UI thread.
        /// </summary>
        private class InfoBarHandler : IDisposable
        {
            private readonly string doneOutputMessage;
            private readonly IVsInfoBarUIElement infoBar;
            private readonly IThreadingService threadingService;

            public InfoBarHandler(IVsInfoBarUIElement infoBar, IThreadingService threadingService, string doneMessage = null)
            {
                this.infoBar = infoBar;
                this.threadingService = threadingService;
                this.doneOutputMessage = doneMessage;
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
