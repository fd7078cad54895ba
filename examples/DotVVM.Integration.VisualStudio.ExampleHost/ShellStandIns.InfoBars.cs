// Stand-ins for the shell's info bars (the info-bar factory, the main window's info-bar host reached through IVsShell)
// and the task list the Error List shows: plain ones that keep what they are given, so the host can print the info
// bars and the Error List's entries after a job.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace DotVVM.Integration.VisualStudio.ExampleHost
{
    /// <summary>Creates info bars and keeps each one, with whether it was closed since.</summary>
    public sealed class HostInfoBars : IVsInfoBarUIFactory, IVsInfoBarHost
    {
        /// <summary>
        /// Every bar CreateInfoBar makes is appended here in creation order and stays, whether it
        /// was later removed from the host or closed, so the printout after a job lists all of
        /// them.
        /// </summary>
        public List<HostInfoBar> Bars { get; } = new List<HostInfoBar>();

        /// <summary>
        /// Wraps the given model in a HostInfoBar and records it. Showing it is a separate step:
        /// the caller passes the same element to AddInfoBar.
        /// </summary>
        public IVsInfoBarUIElement CreateInfoBar(IVsInfoBar infoBar)
        {
            // The model is kept by reference, so Text and Actions read its spans and actions when
            // the bar is printed, not when it is created.
            var bar = new HostInfoBar(infoBar);
            Bars.Add(bar);
            return bar;
        }

        /// <summary>
        /// The element must be one this factory created, because any other IVsUIElement fails the
        /// cast with an InvalidCastException. Adding only marks the bar as shown; nothing is drawn.
        /// </summary>
        public void AddInfoBar(IVsUIElement uiElement) => ((HostInfoBar)uiElement).IsShown = true;

        /// <summary>
        /// Removing hides the bar but does not close it and does not notify its sinks. IsClosed
        /// stays false, and the bar stays in Bars.
        /// </summary>
        public void RemoveInfoBar(IVsUIElement uiElement) => ((HostInfoBar)uiElement).IsShown = false;

        /// <summary>"text [action] [action] (closed)" for each bar created.</summary>
        public IEnumerable<string> Describe() => Bars.Select(b => b.ToString());
    }

    /// <summary>
    /// An info bar as HostInfoBars creates it: it reads its text and actions from the model, tracks
    /// whether it is shown and closed, and calls back the sinks advised on it when it is closed.
    /// </summary>
    public sealed class HostInfoBar : IVsInfoBarUIElement
    {
        /// <summary>
        /// The advised sinks, keyed by cookie. Close walks them, and Unadvise removes one.
        /// </summary>
        private readonly Dictionary<uint, IVsInfoBarUIEvents> sinks = new Dictionary<uint, IVsInfoBarUIEvents>();
        /// <summary>
        /// Cookies start at 1 and grow by one for each Advise, so each sink advised on one bar gets
        /// its own cookie and 0 is never returned.
        /// </summary>
        private uint nextCookie = 1;

        public HostInfoBar(IVsInfoBar model) { Model = model; }

        public IVsInfoBar Model { get; }
        /// <summary>
        /// AddInfoBar and RemoveInfoBar set it on the host side, and Close clears it.
        /// </summary>
        public bool IsShown { get; set; }
        /// <summary>
        /// Becomes true on the first Close and never goes back to false.
        /// </summary>
        public bool IsClosed { get; private set; }

        /// <summary>
        /// The spans are joined with no separator: spans "Update " and "ready" give "Update ready".
        /// </summary>
        public string Text => string.Concat(Enumerable.Range(0, Model.TextSpans.Count).Select(i => Model.TextSpans.GetSpan(i).Text));

        /// <summary>
        /// One entry for each action item, in the model's order, holding only the text the action
        /// shows.
        /// </summary>
        public IEnumerable<string> Actions => Enumerable.Range(0, Model.ActionItems.Count).Select(i => Model.ActionItems.GetItem(i).Text);

        public int Advise(IVsInfoBarUIEvents eventSink, out uint cookie)
        {
            // Post-increment returns the current value and then advances it: the first Advise gets
            // 1, the second gets 2.
            cookie = nextCookie++;
            // This is indexer assignment, so a cookie already present would replace its sink
            // rather than throw.
            sinks[cookie] = eventSink;
            return VSConstants.S_OK;
        }

        public int Unadvise(uint cookie)
        {
            // An unknown or already removed cookie is ignored and still answers S_OK.
            sinks.Remove(cookie);
            return VSConstants.S_OK;
        }

        public int Close()
        {
            // A second Close returns at once, so sinks hear of the close only once.
            if (IsClosed) return VSConstants.S_OK;
            // Set before the sinks run, so a sink that calls Close again from OnClosed hits the
            // early return above.
            IsClosed = true;
            IsShown = false;
            // The values are copied first, so a sink that unadvises itself in OnClosed does not
            // change the dictionary while it is being enumerated.
            foreach (var sink in sinks.Values.ToList())
                sink.OnClosed(this);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Example: text "Restart needed" with actions "Restart" and "Later" on a closed bar prints
        /// "Restart needed [Restart] [Later] (closed)". A bar that was only removed from the host
        /// prints without the suffix, since IsShown is not part of the output.
        /// </summary>
        public override string ToString() => Text + string.Concat(Actions.Select(a => $" [{a}]")) + (IsClosed ? " (closed)" : "");

        /// <summary>
        /// The data-source, accelerator and UI-object members are not backed: each answers
        /// E_NOTIMPL and sets any out parameter to null.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsInfoBarUIElement.get_DataSource(out global::Microsoft.VisualStudio.Shell.Interop.IVsUISimpleDataSource @ppDataSource) { @ppDataSource = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsInfoBarUIElement.put_DataSource(global::Microsoft.VisualStudio.Shell.Interop.IVsUISimpleDataSource @pDataSource) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsInfoBarUIElement.TranslateAccelerator(global::Microsoft.VisualStudio.Shell.Interop.IVsUIAccelerator @pAccel) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsInfoBarUIElement.GetUIObject(out global::System.Object @ppUnk) { @ppUnk = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        /// <summary>
        /// The same members again, as declared on IVsUIElement, with the same E_NOTIMPL answers.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsUIElement.get_DataSource(out global::Microsoft.VisualStudio.Shell.Interop.IVsUISimpleDataSource @ppDataSource) { @ppDataSource = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsUIElement.put_DataSource(global::Microsoft.VisualStudio.Shell.Interop.IVsUISimpleDataSource @pDataSource) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsUIElement.TranslateAccelerator(global::Microsoft.VisualStudio.Shell.Interop.IVsUIAccelerator @pAccel) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsUIElement.GetUIObject(out global::System.Object @ppUnk) { @ppUnk = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>The shell's properties read by the package and the Error List.</summary>
    public sealed class HostShell : IVsShell
    {
        /// <summary>
        /// This one object is both the info-bar factory and the main window's info-bar host, so
        /// GetProperty hands out the same object that records the bars.
        /// </summary>
        private readonly HostInfoBars infoBars;

        public HostShell(HostInfoBars infoBars) { this.infoBars = infoBars; }

        /// <summary>
        /// Only two property ids are answered. The out value is set for every id, and it is null
        /// for all other ids.
        /// </summary>
        public int GetProperty(int propid, out object pvar)
        {
            // The main window's info-bar host; the shell is not shutting down (the Error List checks before it refreshes).
            pvar = propid == (int)__VSSPROPID7.VSSPROPID_MainWindowInfoBarHost ? infoBars
                : propid == (int)__VSSPROPID6.VSSPROPID_ShutdownStarted ? (object)false : null;
            // The result follows from the value. The false given for ShutdownStarted is not null,
            // so that id answers S_OK, while any unknown id leaves null and answers E_NOTIMPL.
            return pvar == null ? VSConstants.E_NOTIMPL : VSConstants.S_OK;
        }

        /// <summary>Listeners of shell property changes (the shell's properties never change here).</summary>
        public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie)
        {
            // The sink is not stored, so it is never called back. Every caller gets cookie 1.
            pdwCookie = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Any cookie is accepted, including one never handed out.
        /// </summary>
        public int UnadviseShellPropertyChanges(uint dwCookie) => VSConstants.S_OK;

        /// <summary>
        /// The rest of IVsShell answers E_NOTIMPL with default out values, so loading or querying
        /// packages through this shell fails.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.GetPackageEnum(out global::Microsoft.VisualStudio.Shell.Interop.IEnumPackages @ppenum) { @ppenum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.SetProperty(global::System.Int32 @propid, global::System.Object @var) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.AdviseBroadcastMessages(global::Microsoft.VisualStudio.Shell.Interop.IVsBroadcastMessageEvents @pSink, out global::System.UInt32 @pdwCookie) { @pdwCookie = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.UnadviseBroadcastMessages(global::System.UInt32 @dwCookie) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.LoadPackage(ref global::System.Guid @guidPackage, out global::Microsoft.VisualStudio.Shell.Interop.IVsPackage @ppPackage) { @ppPackage = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.LoadPackageString(ref global::System.Guid @guidPackage, global::System.UInt32 @resid, out global::System.String @pbstrOut) { @pbstrOut = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.LoadUILibrary(ref global::System.Guid @guidPackage, global::System.UInt32 @dwExFlags, out global::System.IntPtr @phinstOut) { @phinstOut = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.IsPackageInstalled(ref global::System.Guid @guidPackage, out global::System.Int32 @pfInstalled) { @pfInstalled = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsShell.IsPackageLoaded(ref global::System.Guid @guidPackage, out global::Microsoft.VisualStudio.Shell.Interop.IVsPackage @ppPackage) { @ppPackage = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }

    /// <summary>The Error List's task list: it keeps the registered task providers and reads their tasks.</summary>
    public sealed class HostTaskList : IVsTaskList, IVsErrorList
    {
        /// <summary>
        /// The registered providers, keyed by cookie. Describe asks them for their tasks each time
        /// its result is enumerated.
        /// </summary>
        private readonly Dictionary<uint, IVsTaskProvider> providers = new Dictionary<uint, IVsTaskProvider>();
        /// <summary>
        /// Same scheme as the info bars: the first provider gets 1, the next gets 2, and 0 is never
        /// handed out.
        /// </summary>
        private uint nextCookie = 1;

        public int RegisterTaskProvider(IVsTaskProvider pProvider, out uint pdwProviderCookie)
        {
            pdwProviderCookie = nextCookie++;
            providers[pdwProviderCookie] = pProvider;
            return VSConstants.S_OK;
        }

        public int UnregisterTaskProvider(uint dwProviderCookie)
        {
            // An unknown cookie is ignored and still answers S_OK. A removed provider's tasks are
            // gone from the next enumeration of Describe.
            providers.Remove(dwProviderCookie);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Nothing is cached, since Describe asks each provider for its tasks anew, so a refresh
        /// has nothing to do.
        /// </summary>
        public int RefreshTasks(uint dwProviderCookie) => VSConstants.S_OK;

        /// <summary>Brings the Error List forward (it has no window here).</summary>
        public int BringToFront() => VSConstants.S_OK;

        /// <summary>
        /// There is no window to show, so this only answers S_OK.
        /// </summary>
        public int ForceShowErrors() => VSConstants.S_OK;

        /// <summary>"document(line,column): text" for each task of each provider, as the Error List lists them.</summary>
        public IEnumerable<string> Describe()
        {
            // Describe is an iterator, so providers are read only when the result is enumerated,
            // not when Describe is called. Registering or unregistering a provider during that
            // enumeration makes the dictionary's enumerator throw.
            foreach (var provider in providers.Values)
            {
                // A provider that fails to enumerate its tasks, or that gives no enumerator, is
                // skipped without an entry.
                if (provider.EnumTaskItems(out var items) != VSConstants.S_OK || items == null) continue;
                // One slot is reused for every fetch, and the fetched-count array passed to Next
                // is discarded.
                var item = new IVsTaskItem[1];
                // Reading stops at the first answer other than S_OK, such as the S_FALSE an
                // enumerator gives at its end, or at an empty slot.
                while (items.Next(1, item, new uint[1]) == VSConstants.S_OK && item[0] != null)
                {
                    // The results of these four calls are not checked; each value is printed as
                    // the item gives it.
                    item[0].Document(out var document);
                    item[0].Line(out var line);
                    item[0].Column(out var column);
                    item[0].get_Text(out var text);
                    yield return $"{document}({line},{column}): {text}";
                }
            }
        }

        /// <summary>
        /// The remaining IVsTaskList members answer E_NOTIMPL with default out values. Only
        /// provider registration, unregistration and refresh are served.
        /// </summary>
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.EnumTaskItems(out global::Microsoft.VisualStudio.Shell.Interop.IVsEnumTaskItems @ppenum) { @ppenum = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.AutoFilter(global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY @cat) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.UpdateProviderInfo(global::System.UInt32 @dwProviderCookie) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.SetSilentOutputMode(global::System.Int32 @fSilent) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.DumpOutput(global::System.UInt32 @dwReserved, global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY @cat, global::Microsoft.VisualStudio.OLE.Interop.IStream @pstmOutput, out global::System.Int32 @pfOutputWritten) { @pfOutputWritten = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.RegisterCustomCategory(ref global::System.Guid @guidCat, global::System.UInt32 @dwSortOrder, global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY[] @pCat) { @pCat = default; return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.UnregisterCustomCategory(global::Microsoft.VisualStudio.Shell.Interop.VSTASKCATEGORY @catAssigned) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
        global::System.Int32 global::Microsoft.VisualStudio.Shell.Interop.IVsTaskList.AutoFilter2(ref global::System.Guid @guidCustomView) { return global::Microsoft.VisualStudio.VSConstants.E_NOTIMPL; }
    }
}
