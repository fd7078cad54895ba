/*
 * Shows info bars in the main window's info bar host and routes clicks back to actions supplied by
 * the caller. The message is built from text parts, which are plain text or hyperlinks, plus
 * action links, and each link carries an InfoBarAction as its action context. An InfoBarEvents
 * sink is advised on the new element. Its handlers run the clicked action, close the bar when the
 * action returns true, and unadvise the sink when the bar closes. The creation path and every
 * event handler assert that they run on the UI thread.
 */
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.ProjectSystem;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
    /// <summary>
    /// Exported both as its own type and as IInfoBarService.
    /// </summary>
    [Export]
    [Export(typeof(IInfoBarService))]
    public class InfoBarService : IInfoBarService
    {
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public InfoBarService(IThreadingService threadingService)
        {
            this.threadingService = threadingService;
        }

        /// <summary>
        /// Creates an InfoBar and attaches events for monitoring.
        /// </summary>
        public Task<IVsInfoBarUIElement> CreateInfoBarAsync(string title, IEnumerable<InfoBarAction> actions)
        {
            // A single title part that is not a hyperlink, so the message is plain text followed
            // by the action links.
            var textMessageParts = new[]
            {
                new InfoBarTitle(title),
            };

            return CreateInfoBarAsync(textMessageParts, actions);
        }

        public async Task<IVsInfoBarUIElement> CreateInfoBarAsync(ITextMessagePart[] textMessageParts, IEnumerable<InfoBarAction> actions)
        {
            threadingService.AssertUiThread();

            var infoBarUIFactory = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsInfoBarUIFactory)) as IVsInfoBarUIFactory;

            var windowFrame = await TryFindWindowFrameAsync();

            // Create the InfoBar TextSpans
            var textSpans = textMessageParts.Select(part => 
            {
                // A hyperlink part gets an action that opens part.Url with Process.Start and
                // returns false, so the bar stays open after the link is clicked.
                if (part.IsHyperlink)
                {
                    return new InfoBarHyperlink(part.Text, new InfoBarAction(part.Text, _ =>
                    {
                        Process.Start(part.Url);
                        return false;
                    }));
                }
                else
                {
                    return new InfoBarTextSpan(part.Text);
                }
            });

            // Create the InfoBar Action Hyperlinks
            InfoBarHyperlink[] infoBarHyperlinks = actions.Select(a => new InfoBarHyperlink(a.Text, a)).ToArray();

            // Create the InfoBar Model
            var infoBarModel = new InfoBarModel(
                textSpans,
                infoBarHyperlinks,
                new ImageMoniker(),
                isCloseButtonVisible: true);

            // Create the InfoBar
            var infoBarUI = infoBarUIFactory.CreateInfoBar(infoBarModel);
            // A null element from the factory is returned as null before any event sink is
            // attached.
            if (infoBarUI == null)
            {
                return null;
            }

            // This is nullable so the close handler can tell whether Advise has produced a cookie
            // yet; the cookie is assigned once Advise returns.
            uint? infoBarCookie = null;
            
            void InfoBarEventsOnClosed()
            {
                threadingService.AssertUiThread();
                
                if (infoBarCookie.HasValue)
                {
                    infoBarUI.Unadvise(infoBarCookie.Value);
                }
            }
            
            void InfoBarEventsOnActionItemClicked(IVsInfoBarActionItem item)
            {
                threadingService.AssertUiThread();
                
                // The context is an InfoBarAction both for hyperlink text parts and for action
                // links, because both are built with one above.
                var action = (InfoBarAction)item.ActionContext;

                // An action that returns true closes the bar; an action that returns false leaves
                // it open.
                if (action.OnClick(infoBarUI))
                {
                    infoBarUI.Close();
                }
            }

            // Hook up the Close event...
            var infoBarEvents = new InfoBarEvents(threadingService, InfoBarEventsOnClosed, InfoBarEventsOnActionItemClicked);

            // Advise registers the sink. The returned cookie is stored in the captured variable so
            // that InfoBarEventsOnClosed can unadvise with it.
            infoBarUI.Advise(infoBarEvents, out var cookie);
            infoBarCookie = cookie;

            // Add the InfoBar to the window frame
            windowFrame.AddInfoBar(infoBarUI);
            return infoBarUI;
        }

        // Tries to find window frame regardless of chosen window.
        private async Task<IVsInfoBarHost> TryFindWindowFrameAsync()
        {
            threadingService.AssertUiThread();

            var shell = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsShell)) as IVsShell;

            if (shell == null)
            {
                return null;
            }

            // Reads the main window's info bar host from the shell, so the bar appears there
            // whichever window is active.
            shell.GetProperty((int)__VSSPROPID7.VSSPROPID_MainWindowInfoBarHost, out var value);
            
            return (IVsInfoBarHost)value;
        }

        /// <summary>
        /// Adapts the COM event interface to two delegates. Either delegate may be null, and a null
        /// delegate is skipped.
        /// </summary>
        private class InfoBarEvents : IVsInfoBarUIEvents
        {
            private readonly Action<IVsInfoBarActionItem> actionClicked;
            private readonly IThreadingService threadingService;
            private readonly Action closed;

            public InfoBarEvents(IThreadingService threadingService, Action closed = null, Action<IVsInfoBarActionItem> actionClicked = null)
            {
                this.threadingService = threadingService;
                this.closed = closed;
                this.actionClicked = actionClicked;
            }

            /// <summary>
            /// Called when an action is clicked inside the InfoBar.
            /// </summary>
            public void OnActionItemClicked(IVsInfoBarUIElement infoBarUIElement, IVsInfoBarActionItem actionItem)
            {
                threadingService.AssertUiThread();
                
                this.actionClicked?.Invoke(actionItem);
            }

            /// <summary>
            /// Called after an InfoBar is closed.
            /// </summary>
            public void OnClosed(IVsInfoBarUIElement infoBarUIElement)
            {
                threadingService.AssertUiThread();
                
                this.closed?.Invoke();
            }
        }

        /// <summary>
        /// Title part for the message. Url and IsHyperlink are get-only and never assigned, so they
        /// stay null and false.
        /// </summary>
        private class InfoBarTitle : ITextMessagePart
        {
            public string Text { get; }

            public string Url { get; }

            public bool IsHyperlink { get; }

            public InfoBarTitle(string title)
            {
                Text = title;
            }
        }
    }

    /// <summary>
    /// Text is the link caption. OnClick receives the info bar element and returns whether the bar
    /// should then be closed.
    /// </summary>
    public class InfoBarAction
    {
        public string Text { get; set; }

        public Func<IVsInfoBarUIElement, bool> OnClick { get; set; }

        public InfoBarAction(string text, Func<IVsInfoBarUIElement, bool> onClick)
        {
            this.Text = text;
            this.OnClick = onClick;
        }
    }
}
