/*
 * Shows Visual Studio info bars in the currently active window frame and routes their hyperlink
 * clicks back to caller-supplied InfoBarAction callbacks. The constructor fetches the info bar
 * factory and the selection monitor from the service provider. CreateInfoBar asks the monitor for
 * the current frame, builds a model with the title and one hyperlink per action, subscribes to the
 * bar's events and adds the bar to the frame's info bar host. A click runs the action's OnClick
 * and closes the bar when it returns true; closing the bar removes the event subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Integration.VisualStudio;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.NotificationService
{
    [Export]
    public class InfoBarNotificationService
    {
        private readonly IVsInfoBarUIFactory factory;
        private readonly IVsMonitorSelection monitorSelection;

        [ImportingConstructor]
        public InfoBarNotificationService(SVsServiceProvider serviceProvider)
        {
            factory = serviceProvider.GetService(typeof(SVsInfoBarUIFactory)) as IVsInfoBarUIFactory;
            monitorSelection = serviceProvider.GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection;
        }

        /// <summary>
        /// Returns null when the selection monitor reports failure or the current element is not a
        /// window frame.
        /// </summary>
        private IVsWindowFrame TryFindWindowFrame()
        {
            object ppvar;
            if (ErrorHandler.Succeeded(monitorSelection.GetCurrentElementValue((uint)VSConstants.VSSELELEMID.SEID_WindowFrame, out ppvar)))
            {
                return ppvar as IVsWindowFrame;
            }
            return null;
        }

        public IVsInfoBarUIElement CreateInfoBar(string title, IEnumerable<InfoBarAction> actions)
        {
            object ppvar;
            var windowFrame = TryFindWindowFrame();
            // windowFrame can be null here when no frame is active, which makes this return null,
            // as does a frame without an info-bar host.
            if (windowFrame != null && windowFrame.GetProperty((int)__VSFPROPID7.VSFPROPID_InfoBarHost, out ppvar) == VSConstants.S_OK)
            {
                // Defines the items in the bar
                var textSpan = new InfoBarTextSpan(title);
                // Each action is stored as its hyperlink's context, which is what lets the click
                // handler cast it back.
                var hyperlinks = actions.Select(a => new InfoBarHyperlink(a.Text, a)).ToArray();
                var infoBarModel = new InfoBarModel(new[] { textSpan }, hyperlinks, isCloseButtonVisible: true);

                // Create the infobar UI
                IVsInfoBarUIElement barInterface = this.factory.CreateInfoBar(infoBarModel);
                if (barInterface != null)
                {
                    // Attach event handler to infobar clicks
                    uint? infoBarCookie = null;
                    // The cookie is known only after Advise returns, so the closed handler reads
                    // it through the captured nullable and skips Unadvise if the bar closes before
                    // it is set.
                    barInterface.Advise(new InfoBarEvents(closed: () =>
                    {
                        if (infoBarCookie != null)
                            barInterface.Unadvise(infoBarCookie.Value);
                    },
                    actionClicked: item =>
                    {
                        // The cast relies on every hyperlink having been created with an
                        // InfoBarAction as its context.
                        var action = (InfoBarAction)item.ActionContext;
                        if (action.OnClick(barInterface))
                        {
                            // close notification if all went well
                            // otherwise, keep it open (for example if user should see error message)
                            barInterface.Close();
                        }
                    }), out var cookie);
                    infoBarCookie = cookie;

                    // Show infobar
                    ((IVsInfoBarHost)ppvar).AddInfoBar(barInterface);
                    // The caller may keep this element to close the bar later, as
                    // ErrorReportingService does.
                    return barInterface;
                }
            }
            // Also returned when the factory yields no element.
            return null;
        }

        class InfoBarEvents : IVsInfoBarUIEvents
        {
            Action<IVsInfoBarActionItem> actionClicked;
            Action closed;
            /// <summary>
            /// Both callbacks are optional; when one is missing, the matching event does nothing.
            /// </summary>
            public InfoBarEvents(Action closed = null, Action<IVsInfoBarActionItem> actionClicked = null)
            {
                this.closed = closed;
                this.actionClicked = actionClicked;
            }
            public void OnActionItemClicked(IVsInfoBarUIElement infoBarUIElement, IVsInfoBarActionItem actionItem) => actionClicked?.Invoke(actionItem);
            public void OnClosed(IVsInfoBarUIElement infoBarUIElement) => closed?.Invoke();
        }
    }

    public class InfoBarAction
    {
        /// <summary>
        /// OnClick receives the bar element, and its return value decides whether the bar closes
        /// after the click.
        /// </summary>
        public InfoBarAction(string text, Func<IVsInfoBarUIElement, bool> onClick)
        {
            this.Text = text;
            this.OnClick = onClick;
        }

        public string Text { get; set; }
        public Func<IVsInfoBarUIElement, bool> OnClick { get; set; }
    }
}
