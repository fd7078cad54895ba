/*
 * Queues error notifications onto the WPF dispatcher and shows each one as a Visual Studio info
 * bar through the imported InfoBarNotificationService, after writing the formatted message to the
 * DotVVM output window. Errors are keyed by their Name: a new report closes the bar last shown
 * under the same name. The user can silence later reports either by name or by exact formatted
 * message, and both are kept in in-memory sets for the life of this instance. Each bar gets
 * hyperlink actions whose callbacks return true to close the bar or false to keep it open.
 * ExceptionInfo is a separate holder that renders an exception description as text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    [Export]
    public class ErrorReportingService
    {
        /// <summary>
        /// The {0} placeholder in Message takes the first ReportError parameter, so each project
        /// named there formats to a distinct message that can be suppressed on its own.
        /// </summary>
        public static readonly ErrorDefinition DotvvmCompilerNotFound = new ErrorDefinition
        {
            Name = "DotVVM compiler not found",
            Message = "'DotVVM.Compiler.exe' or 'DotVVM.Compiler.Light.dll' not found in the project {0}!",
            MoreInfoLink = "https://www.dotvvm.com/docs/tutorials/troubleshooting-dotvvm-compiler-not-found/latest"
        };

        /// <summary>
        /// Details takes two parameters; Error_ShowDetailsClick pads missing ones so this template
        /// still formats when fewer arguments were reported.
        /// </summary>
        public static readonly ErrorDefinition DotvvmCompilerException = new ErrorDefinition
        {
            Name = "DotVVM compiler error",
            Message = "DotVVM compiler exited unsuccessfully. Maybe the app has not been built, the application DLL is unaccessible, or there is a problem with the Startup class.",
            Details = "DotVVM compiler has thrown an exception: {0} - {1}",
            MoreInfoLink = "https://www.dotvvm.com/docs/tutorials/troubleshooting-dotvvm-compiler-not-found/latest"
        };

        [Import]
        private InfoBarNotificationService notifier;


        /// <summary>
        /// Filled only by the suppress actions and never cleared, so a suppression lasts until this
        /// instance is discarded. Messages are matched by their exact text after formatting, so the
        /// same template with different parameters still shows.
        /// </summary>
        HashSet<string> suppressedMessages = new HashSet<string>();
        HashSet<string> suppressedNames = new HashSet<string>();

        /// <summary>
        /// Returns at once and the report runs later on the UI thread through BeginInvoke, so
        /// callers on any thread can report without waiting, and the bar appears only after this
        /// call returns.
        /// </summary>
        public void ReportError(ErrorDefinition error, params object[] parameters)
        {
            Application.Current.Dispatcher.BeginInvoke((Action)(() => ReportErrorCore(error, parameters)));
        }

        /// <summary>
        /// Maps an error Name to the bar last created for it, so only one bar per kind stays open.
        /// </summary>
        Dictionary<string, IVsInfoBarUIElement> lastShownErrors = new Dictionary<string, IVsInfoBarUIElement>();

        private void ReportErrorCore(ErrorDefinition error, params object[] parameters)
        {
            // An error whose name is suppressed is dropped entirely, without even the
            // output-window line.
            if (error.Notify && !suppressedNames.Contains(error.Name))
            {
                try
                {
                    // Closing sits in its own try so that a failure to close the old bar does not
                    // stop the new one from showing.
                    if (lastShownErrors.TryGetValue(error.Name, out var currentErrorElement))
                    {
                        currentErrorElement.Close();
                    }
                }
                catch (Exception ex)
                {
                    ex.Log();
                }

                try
                {
                    var message = string.Format(error.Message, parameters);
                    // Written before the message-suppression check, so suppressed messages still
                    // reach the output window.
                    DotvvmOutputWindow.WriteLine($"Error: {message}", true);
                    if (suppressedMessages.Contains(message))
                        return;

                    var actions = new List<InfoBarAction>();
                    if (error.AllowByNameSuppress)
                        actions.Add(new InfoBarAction("Suppress This Kind of Error", Error_SuppressKindClick(error)));

                    // The per-message action is offered when it is allowed and either name
                    // suppression is not offered or the template has a placeholder. A template
                    // without '{' formats to the same text every time, so suppressing it by
                    // message would equal suppressing it by name. Example: DotvvmCompilerNotFound
                    // formats differently per project, so both actions can appear if both flags
                    // are set.
                    if (error.AllowByMessageSuppress && (!error.AllowByNameSuppress || error.Message.Contains('{')))
                    {
                        actions.Add(new InfoBarAction("Suppress This Error", Error_SuppressErrorClick(message)));
                    }

                    if (!string.IsNullOrEmpty(error.Details))
                    {
                        actions.Add(new InfoBarAction("Show Details", Error_ShowDetailsClick(error, parameters)));
                    }

                    if (!string.IsNullOrEmpty(error.MoreInfoLink))
                    {
                        actions.Add(new InfoBarAction("Help", _ =>
                        {
                            Process.Start(error.MoreInfoLink);
                            // Returning false leaves the bar open after the help link is started.
                            return false;
                        }));
                    }

                    var barInterface = notifier.CreateInfoBar(message, actions);
                    // Replaces any earlier entry for this name, so the next report of the same
                    // kind closes this bar.
                    lastShownErrors[error.Name] = barInterface;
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
                try
                {
                    suppressedNames.Add(error.Name);
                    // Returning true makes InfoBarNotificationService close the bar that was
                    // clicked.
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

        private static Func<IVsInfoBarUIElement, bool> Error_ShowDetailsClick(ErrorDefinition error, object[] parameters)
        {
            return _ =>
            {
                try
                {
                    // Pads the arguments to two because Details templates can reference {1}. With
                    // no parameters, fallback text fills {0}; with one parameter, an empty string
                    // fills {1}. For example, DotvvmCompilerException with ("X") shows "DotVVM
                    // compiler has thrown an exception: X - ".
                    object[] parameters2 =
                        parameters.Length < 1 ? new object[] { "No details for the error available.", "" } :
                        parameters.Length == 1 ? new object[] { parameters.First(), "" } :
                        parameters;
                    using (var Form = new ErrorDetailsForm())
                    {
                        Form.ErrorText = string.Format(error.Details, parameters2);
                        Form.ShowDialog();
                    }
                    return false; // don't close the error panel
                }
                catch (Exception ex)
                {
                    ex.Log();
                    return false;
                }
            };
        }
    }
    public class ExceptionInfo
    {
        public string ClassName { get; set; }

        public string Message { get; set; }

        public string InnerException { get; set; }

        public string StackTraceString { get; set; }

        public override string ToString()
        {
            // Null parts render as empty text. The result is "ClassName: Message", the stack
            // trace, a "<---" separator and the inner exception text, each on its own line.
            return $"{this.ClassName ?? ""}: {this.Message ?? ""}\n{this.StackTraceString ?? ""}\n<---\n{this.InnerException?.ToString() ?? ""}";
        }
    }
}
