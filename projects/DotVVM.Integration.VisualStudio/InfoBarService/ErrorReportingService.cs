/*
 * Reports known errors as Visual Studio info bars and to the DotVVM output pane. ReportError
 * returns at once and the work runs on the UI thread. There it formats the definition's Message
 * with the parameters, closes the previous bar of the same Name and shows a new one with actions
 * chosen from the definition. The suppress actions fill the two in-memory sets, which later
 * reports check before showing anything. The dictionary of shown bars lets a repeated error
 * replace its predecessor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    /// <summary>
    /// Displays InfoBar notifications for Apllication errors
    /// </summary>
    [Export]
    public class ErrorReportingService
    {
        private readonly IThreadingService threadingService;
        private readonly InfoBarService notifier;

        // just a cache for messages that the user wishes to suppress
        private HashSet<string> suppressedMessages = new HashSet<string>(StringComparer.Ordinal);

        // just a cache for message names that the user wishes to suppress
        private HashSet<string> suppressedNames = new HashSet<string>(StringComparer.Ordinal);

        // just a cache for last times messages that were shown, so we can close them
        private Dictionary<string, IVsInfoBarUIElement> lastShownErrors = new Dictionary<string, IVsInfoBarUIElement>();

        // errors that we know about
        public static readonly ErrorDefinition DotvvmCompilerNotFound = new ErrorDefinition()
        {
            Name = "DotVVM compiler not found",
            Message = "'DotVVM.Compiler.exe' or 'DotVVM.Compiler.Light.dll' not found in the project {0}!",
            MoreInfoLink = "https://www.dotvvm.com/docs/tutorials/troubleshooting-dotvvm-compiler-not-found/latest"

        };

        /// <summary>
        /// Its Message has no placeholders, so the parameters only reach the Details text shown by
        /// the Show Details action.
        /// </summary>
        public static readonly ErrorDefinition DotvvmCompilerException = new ErrorDefinition()
        {
            Name = "DotVVM compiler error",
            Message = "DotVVM compiler exited unsuccessfully. Maybe the app has not been built, the application DLL is unaccessible, or there is a problem with the Startup class.",
            Details = "DotVVM compiler has thrown an exception: {0} - {1}",
            MoreInfoLink = "https://www.dotvvm.com/docs/tutorials/troubleshooting-dotvvm-compiler-not-found/latest"
        };

        [ImportingConstructor]
        public ErrorReportingService(IThreadingService threadingService, InfoBarService notifier)
        {
            this.threadingService = threadingService;
            this.notifier = notifier;
        }

        public void ReportError(ErrorDefinition error, params object[] parameters)
        {
            threadingService.RunNonBlocking(() =>
            {
                return ReportErrorCoreAsync(error, parameters);
            });
        }

        private async Task ReportErrorCoreAsync(ErrorDefinition error, params object[] parameters)
        {
            await threadingService.SwitchToUiThreadAsync();
            // A name suppressed through the bar, or Notify set to false, stops everything,
            // including the output line.
            if (error.Notify && !suppressedNames.Contains(error.Name))
            {
                try
                {
                    // Only the latest bar per Name is tracked, so a repeated error replaces its
                    // earlier bar instead of stacking.
                    if (this.lastShownErrors.TryGetValue(error.Name, out var lastMessage))
                    {
                        lastMessage.Close();
                    }
                }
                catch (Exception ex)
                {
                    ex.Log();
                }

                try
                {
                    // Format throws when Message uses more placeholders than parameters were
                    // given; the catch below logs that and no bar is shown.
                    var errortext = string.Format(error.Message, parameters);
                    // Written before the message-suppression check, so a suppressed text still
                    // reaches the output pane but shows no bar.
                    DotvvmOutputWindow.WriteLine("Error: " + errortext);
                    if (suppressedMessages.Contains(errortext))
                    {
                        return;
                    }

                    var actions = new List<InfoBarAction>();
                    if (error.AllowByNameSuppress)
                    {
                        actions.Add(new InfoBarAction("Suppress This Kind of Error", Error_SuppressKindClick(error)));
                    }

                    // Per-message suppression is offered only if name suppression is off or the
                    // Message has a placeholder, because with a fixed text both actions would do
                    // the same thing; for example, the compiler-not-found message differs per
                    // project through {0}.
                    if (error.AllowByMessageSuppress && (!error.AllowByNameSuppress || error.Message.Contains('{')))
                    {
                        actions.Add(new InfoBarAction("Suppress This Error", Error_SuppressErrorClick(errortext)));
                    }

                    if (!string.IsNullOrEmpty(error.Details))
                    {
                        actions.Add(new InfoBarAction("Show Details", Error_ShowDetailsClick(error, parameters)));
                    }
                    if (!string.IsNullOrEmpty(error.MoreInfoLink))
                    {
                        actions.Add(new InfoBarAction("Help", _ =>
                        {
                            // Opens the link with the system's default handler for the URL.
                            Process.Start(error.MoreInfoLink);
                            return false;
                        }));
                    }

                    var message = await this.notifier.CreateInfoBarAsync(errortext, actions);
                    // Overwrites any earlier entry, so the next report of this Name closes this
                    // bar.
                    this.lastShownErrors[error.Name] = message;
                }
                catch (Exception ex)
                {
                    ex.Log();
                }
            }
        }

        private Func<IVsInfoBarUIElement, bool> Error_SuppressKindClick(ErrorDefinition error)
        {
            return _ =>
            {
                this.threadingService.AssertUiThread();

                try
                {
                    // From now on ReportErrorCoreAsync ignores every report with this Name.
                    this.suppressedNames.Add(error.Name);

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
                this.threadingService.AssertUiThread();

                try
                {
                    // Stores the formatted text, so only a report that produces exactly the same
                    // text after formatting is hidden.
                    this.suppressedMessages.Add(message);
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
                    // Makes the parameters fit Details formats with two placeholders: none gives a
                    // fallback text and an empty string, one is padded with an empty string, and
                    // two or more pass unchanged. For example, one parameter "X" with the
                    // compiler-error Details yields "DotVVM compiler has thrown an exception: X -
                    // ".
                    var effectiveParams = parameters.Length >= 1 ? (parameters.Length == 1 ? new object[] { parameters.First(), "" } : parameters) : new string[] { "No details for the error available.", "" };



                    using (var form = new ErrorDetailsForm())
                    {
                        form.ErrorText = string.Format(error.Details, effectiveParams);
                        // Shown modally; the using block disposes the form once it is closed.
                        form.ShowDialog();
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
