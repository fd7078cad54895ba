/*
 * Shows a Visual Studio info bar while a task runs and closes it when the task finishes.
 * CreateNotification hands the work to the threading service without blocking and switches to the
 * UI thread. It then asks CreateNotificationCoreAsync to log the start to the DotVVM output pane
 * and build the bar with its actions. The bar is wrapped in InfoBarHandler, whose Dispose closes
 * it and writes the done line; disposal waits for the task and for an optional delay. Any
 * exception along the way is logged and not rethrown.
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
    /// <summary>
    /// Displays background job notification (for long tasks)
    /// </summary>
    [Export]
    public class BackgroundJobNotificationService
    {
        private readonly InfoBarService infoBarService;
        private readonly IThreadingService threadingService;
        /// <summary>
        /// Names added by the bar's "not interested" action; they are compared ordinally, so case
        /// matters.
        /// </summary>
        private readonly HashSet<string> notInterested = new HashSet<string>(StringComparer.Ordinal);

        [ImportingConstructor]
        public BackgroundJobNotificationService(InfoBarService notifier, IThreadingService threadingService)
        {
            this.infoBarService = notifier;
            this.threadingService = threadingService;
        }


        /// <summary>
        /// Returns at once and runs the notice without blocking the caller. The bar stays while the
        /// task runs and closes when it ends (however it ends), after the optional delay.
        /// </summary>
        public void CreateNotification(Task task, string name, string message, Action cancelAction = null, bool writeToOutput = true, TimeSpan? delay = null)
        {
            threadingService.RunNonBlocking(async () => {
                // This switch must come first, because CreateNotificationCoreAsync and
                // InfoBarHandler.Dispose both assert that they run on the UI thread.
                await threadingService.SwitchToUiThreadAsync();
                try
                {
                    var disposablePannelHandler = await CreateNotificationCoreAsync(name, message, cancelAction, writeToOutput);
                    // WhenAny completes when the task does, also when it fails or is cancelled.
                    await Task.WhenAny(task);
                    if (delay.HasValue)
                    {
                        // Keeps the bar visible for the delay after the task ends, for example two
                        // extra seconds when delay is TimeSpan.FromSeconds(2).
                        await Task.Delay(delay.Value);
                    }
                    disposablePannelHandler.Dispose();
                }
                catch (Exception ex)
                {
                    // Failures are only logged, so the caller never learns of them.
                    ex.Log();
                }
            });
        }

        private async Task<IDisposable> CreateNotificationCoreAsync(string name, string message, Action cancelAction = null, bool writeToOutput = true)
        {
            threadingService.AssertUiThread();
            if (writeToOutput)
            {
                DotvvmOutputWindow.WriteLine($"Job {name}: {message}");
            }

            var actions = new List<InfoBarAction>();
            // The "not interested" action is offered only when a name is given.
            if (name != null)
                actions.Add(new InfoBarAction("not interested", _ => { notInterested.Add(name); return true; }));

            if (cancelAction != null)
                actions.Add(new InfoBarAction("cancel", _ => { cancelAction(); return true; }));

            // The done line is prepared only when writeToOutput is set; with a null name it reads
            // "Job  done", because interpolating null yields an empty string.
            return new InfoBarHandler(await infoBarService.CreateInfoBarAsync(message, actions), threadingService, writeToOutput ? $"Job {name} done" : null);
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
                this.doneOutputMessage = doneMessage;
            }

            public void Dispose()
            {
                threadingService.AssertUiThread();
                this.infoBar.Close();
                if (doneOutputMessage != null)
                {
                    DotvvmOutputWindow.WriteLine(doneOutputMessage);
                }
            }
        }
    }
}
