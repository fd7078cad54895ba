/*
 * Builds info bars in the main IDE window from text parts and clickable actions.
 * CreateInfoBarAsync must be called on the UI thread. It gets the info bar factory and the main
 * window's info bar host, then turns link parts and actions into hyperlinks that carry an
 * InfoBarAction. It subscribes an InfoBarEvents object that routes clicks back to those actions
 * and unsubscribes on close. The returned element lets callers close the bar themselves, as
 * BackgroundJobNotificationService and ErrorReportingService do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.Common.Data;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Imaging.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.InfoBarService
{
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
        /// Plain-title overload: the text becomes a single part that is not a link.
        /// </summary>
        public Task<IVsInfoBarUIElement> CreateInfoBarAsync(string title, IEnumerable<InfoBarAction> actions)
            => CreateInfoBarAsync(new ITextMessagePart[]
            {
                new InfoBarTitle(title)
            }, actions);

        public async Task<IVsInfoBarUIElement> CreateInfoBarAsync(ITextMessagePart[] textMessageParts, IEnumerable<InfoBarAction> actions)
        {
            threadingService.AssertUiThread();

            var globalService = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsInfoBarUIFactory));
            var infoBarFactory = globalService as IVsInfoBarUIFactory;
            var windowFrame = await TryFindWindowFrameAsync();

            var convertedTextParts = textMessageParts
                .Select(part => !part.IsHyperlink
                    ? new InfoBarTextSpan(part.Text)
                    : (IVsInfoBarTextSpan)new InfoBarHyperlink(part.Text, actionContext: new InfoBarAction(part.Text, _ =>
                    {
                        System.Diagnostics.Process.Start(part.Url);
                        return false;
                    })))
                .ToArray();

            // Each action is stored as the hyperlink's ActionContext so OnAction can cast it back
            // after a click.
            var actionItems = actions.Select(a => new InfoBarHyperlink(a.Text, actionContext: a)).ToArray();
            var model = new InfoBarModel(convertedTextParts.Cast<IVsInfoBarTextSpan>().ToArray(), actionItems.Cast<IVsInfoBarActionItem>().ToArray(), default(ImageMoniker));

            var infoBarUI = infoBarFactory.CreateInfoBar(model);
            // Returns null when the factory cannot build a bar.
            if (infoBarUI == null)
                return null;

            // Nullable because OnClosed is declared before Advise assigns the cookie; a close
            // before that point skips Unadvise.
            uint? infoBarCookie = null;
            void OnClosed()
            {
                threadingService.AssertUiThread();
                if (infoBarCookie != null)
                    infoBarUI.Unadvise(infoBarCookie.Value);
            }

            void OnAction(IVsInfoBarActionItem item)
            {
                threadingService.AssertUiThread();
                var action = (InfoBarAction)item.ActionContext;
                // The action's OnClick result decides what happens to the bar: true closes it,
                // false leaves it open.
                if (action.OnClick(infoBarUI))
                    infoBarUI.Close();
            }

            var events = new InfoBarEvents(threadingService, OnClosed, OnAction);

            // Subscribes before the bar is added to the host, so any click or close on the shown
            // bar reaches the handlers.
            infoBarUI.Advise(events, out var cookie);
            infoBarCookie = cookie;

            windowFrame.AddInfoBar(infoBarUI);
            return infoBarUI;
        }

        private async Task<IVsInfoBarHost> TryFindWindowFrameAsync()
        {
            threadingService.AssertUiThread();
            var shell = await AsyncServiceProvider.GlobalProvider.GetServiceAsync(typeof(SVsShell)) as IVsShell;

            if (shell == null)
                return null;
            // Looks up the info bar host of the main IDE window.
            shell.GetProperty((int)__VSSPROPID7.VSSPROPID_MainWindowInfoBarHost, out var result);
            return (IVsInfoBarHost)result;
        }

        /// <summary>
        /// Text-only message part; Url stays null and IsHyperlink stays false.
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

        /// <summary>
        /// Forwards the IDE's info bar events to the delegates supplied by CreateInfoBarAsync.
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

            public void OnActionItemClicked(IVsInfoBarUIElement infoBarUIElement, IVsInfoBarActionItem actionItem)
            {
                threadingService.AssertUiThread();
                actionClicked?.Invoke(actionItem);
            }

            public void OnClosed(IVsInfoBarUIElement infoBarUIElement)
            {
                threadingService.AssertUiThread();
                closed?.Invoke();
            }
        }
    }

    /// <summary>
    /// Pairs the link text shown in a bar with its click handler; the handler receives the bar
    /// element and returns whether the bar should close.
    /// </summary>
    public class InfoBarAction
    {
        public string Text { get; set; }
        public Func<IVsInfoBarUIElement, bool> OnClick { get; set; }

        public InfoBarAction(string text, Func<IVsInfoBarUIElement, bool> onClick)
        {
            Text = text;
            OnClick = onClick;
        }
    }
}
