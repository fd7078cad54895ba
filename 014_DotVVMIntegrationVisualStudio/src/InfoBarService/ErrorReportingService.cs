/*
 * Reports errors described by ErrorDefinition as info bars with suppression, details and help
 * actions, and logs each composed message to the DotVVM output pane. ReportError returns at once,
 * and the core runs on the UI thread, where all three collections are read and changed. Before a
 * new bar is shown, a report closes the earlier bar with the same Name, so this service shows at
 * most one bar per kind. Users can suppress a whole kind by Name or one composed message; both
 * sets last for the lifetime of the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Infrastructure.CommandLinePanel;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    [Export]
    public class ErrorReportingService
    {
        private readonly IThreadingService threadingService;
        private readonly InfoBarService notifier;

        /// <summary>
        /// Has one placeholder, filled with the project; for example, parameter "Web" yields
        /// "...not found in the project Web!".
        /// </summary>
        public static readonly ErrorDefinition DotvvmCompilerNotFound = new ErrorDefinition
        {
            Name = "DotVVM compiler not found",
            Message = "'DotVVM.Compiler.exe' or 'DotVVM.Compiler.Light.dll' not found in the project {0}!",
            MoreInfoLink = "https://docs.example/tutorials/troubleshooting-compiler-not-found/latest"
        };

        /// <summary>
        /// Message has no placeholders, while Details takes two; see the Show Details action for
        /// how missing parameters are padded.
        /// </summary>
        public static readonly ErrorDefinition DotvvmCompilerException = new ErrorDefinition
        {
            Name = "DotVVM compiler error",
            Message = "DotVVM compiler exited unsuccessfully. Maybe the app has not been built, the application DLL is unaccessible, or there is a problem with the Startup class.",
            Details = "DotVVM compiler has thrown an exception: {0} - {1}",
            MoreInfoLink = "https://docs.example/tutorials/troubleshooting-compiler-not-found/latest"
        };

        private HashSet<string> suppressedMessages = new HashSet<string>(StringComparer.Ordinal);
        private HashSet<string> suppressedNames = new HashSet<string>(StringComparer.Ordinal);
        /// <summary>
        /// Last bar shown per error Name, overwritten on each new report so only the latest one is
        /// closed by the next report.
        /// </summary>
        private Dictionary<string, IVsInfoBarUIElement> lastShownErrors = new Dictionary<string, IVsInfoBarUIElement>();

        [ImportingConstructor]
        public ErrorReportingService(IThreadingService threadingService, InfoBarService notifier)
        {
            this.threadingService = threadingService;
            this.notifier = notifier;
        }

        public void ReportError(ErrorDefinition error, params object[] parameters)
        {
            // Fire-and-forget; exceptions inside the core are logged there, not returned to the
            // caller.
            threadingService.RunNonBlocking(() => ReportErrorCoreAsync(error, parameters));
        }

        private async Task ReportErrorCoreAsync(ErrorDefinition error, params object[] parameters)
        {
            await threadingService.SwitchToUiThreadAsync();
            if (error.Notify)
            {
                // don't show if suppressed.
                if (!suppressedNames.Contains(error.Name))
                {
                    // close previous error with the same kind:
                    try
                    {
                        // This runs even if the new message turns out to be suppressed below, so a
                        // suppressed repeat still removes the old bar.
                        if (lastShownErrors.TryGetValue(error.Name, out var infoBarUI))
                        {
                            infoBarUI.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Log();
                    }

                    try
                    {
                        // compose the error message
                        var message = string.Format(error.Message, parameters);
                        // log
                        DotvvmOutputWindow.WriteLine("Error: " + message);

                        // don't show if suppressed.
                        if (suppressedMessages.Contains(message))
                        {
                            // Message suppression is checked after logging, so suppressed messages
                            // still appear in the output pane; suppressed kinds were dropped
                            // earlier and are not logged.
                            return;
                        }

                        var actions = new List<InfoBarAction>();
                        if (error.AllowByNameSuppress)
                        {
                            actions.Add(new InfoBarAction("Suppress This Kind of Error", Error_SuppressKindClick(error)));
                        }

                        if (error.AllowByMessageSuppress)
                        {
                            // A message with no placeholders is always the same text, so
                            // suppression by kind already covers it and the extra action is
                            // omitted.
                            if (!error.AllowByNameSuppress || error.Message.Contains('{')) // don't offer suppressing non-parameterized messages if they are already suppressed by kind 
                            {
                                actions.Add(new InfoBarAction("Suppress This Error", Error_SuppressErrorClick(message)));
                            }
                        }

                        if (!string.IsNullOrEmpty(error.Details))
                        {
                            actions.Add(new InfoBarAction("Show Details", Error_ShowDetailsClick(error, parameters)));
                        }

                        if (!string.IsNullOrEmpty(error.MoreInfoLink))
                        {
                            actions.Add(new InfoBarAction("Help", _ =>
                            {
                                System.Diagnostics.Process.Start(error.MoreInfoLink);
                                // Returning false keeps the bar open after the link is opened.
                                return false;
                            }));
                        }

                        var infoBar = await notifier.CreateInfoBarAsync(message, actions);
                        // Replaces any entry for this Name; if anything above throws, the old
                        // entry stays.
                        lastShownErrors[error.Name] = infoBar;
                    }
                    catch (Exception ex)
                    {
                        // Also catches the FormatException that string.Format throws when Message
                        // has more placeholders than the parameters supply.
                        ex.Log();
                    }
                }
            }
        }

        /// <summary>
        /// Suppression handlers run from InfoBarService on the UI thread and return true, so the
        /// bar closes after the click.
        /// </summary>
        private Func<IVsInfoBarUIElement, bool> Error_SuppressKindClick(ErrorDefinition error)
        {
            return _ =>
            {
                threadingService.AssertUiThread();
                try
                {
                    suppressedNames.Add(error.Name);
                    return true;
                }
                catch (Exception ex)
                {
                    ex.Log();
                    return false;
                }
            };
        }

        private Func<IVsInfoBarUIElement, bool> Error_SuppressErrorClick(string message)
        {
            return _ =>
            {
                threadingService.AssertUiThread();
                try
                {
                    suppressedMessages.Add(message);
                    return true;
                }
                catch (Exception ex)
                {
                    ex.Log();
                    return false;
                }
            };
        }

        private Func<IVsInfoBarUIElement, bool> Error_ShowDetailsClick(ErrorDefinition error, object[] parameters)
        {
            return _ =>
            {
                threadingService.AssertUiThread();
                try
                {
                    // Pads the parameters to the two that Details expects. No parameters gives "No
                    // details for the error available." and "", one parameter p gives p and "",
                    // and two or more are passed as they are. For example, DotvvmCompilerException
                    // with "Type" and "msg" reads "...an exception: Type - msg".
                    var paramArray = parameters.Length >= 1 ? (parameters.Length == 1 ? new object[] { parameters.First(), "" } : parameters) : new object[] { "No details for the error available.", "" };
                    using (var errorDetailsForm = new ErrorDetailsForm())
                    {
                        errorDetailsForm.ErrorText = string.Format(error.Details, paramArray);
                        // The dialog is modal, so the handler returns only after it closes;
                        // returning false keeps the bar open.
                        errorDetailsForm.ShowDialog();
                    }
                    return false;
                }
                catch (Exception ex)
                {
                    ex.Log();
                    return false;
                }
            };
        }
    }
}
