/*
 * Supplies error tags for a dothtml buffer from DotVVM markup analysis. Results are cached in
 * errorInfos under a lock, and a new buffer version or a completion refresh clears them. Editor
 * idle ticks drive the work: on the second idle tick after a version change, or on any tick once
 * the last run is over 100 seconds old, RefreshTags analyses the buffer on a background task and
 * then raises TagsChanged for the whole buffer. GetTags returns the cache, or computes
 * synchronously when immediate tagging is configured, and otherwise returns nothing until an idle
 * pass fills it. All three event subscriptions are removed when the document closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.Html.Editor.Document;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.Web.Editor.Host;
using ITextBufferExtensions = DotVVM.Integration.VisualStudio.ExtensionMethods.ITextBufferExtensions;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    public class DotvvmMarkupErrorTagger : ITagger<IErrorTag>
    {
        private readonly ITextBuffer buffer;
        private readonly DothtmlCompletionContextProvider completionContextProvider;
        private readonly ErrorTaggerLogic errorTaggerLogic;
        private readonly HtmlEditorDocument htmlEditorDocument;
        private readonly ILicenseFacade licenseFacade;
        /// <summary>
        /// Guards errorInfos, lastVersion and versionIdleCount for the idle handler, the
        /// completion-refresh handler and GetTags.
        /// </summary>
        private readonly object errorInfosLock = new object();
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }
        /// <summary>
        /// Null means there is no result for the current buffer version; ComputeTags fills it.
        /// </summary>
        private ErrorInfo[] errorInfos;
        /// <summary>
        /// -1 matches no snapshot version number, so the next idle tick treats the buffer as
        /// changed.
        /// </summary>
        private int lastVersion = -1;
        /// <summary>
        /// Idle ticks seen since the buffer version last changed.
        /// </summary>
        private int versionIdleCount = 0;
        private DateTime lastTagging;
        private CancellationTokenSource cts;

        public DotvvmMarkupErrorTagger(ITextBuffer buffer, DotvvmMarkupErrorTaggerProvider provider, IEnvironmentConfigurationProvider environmentConfigurationProvider, ILicenseFacade licenseFacade)
        {
            this.EnvironmentConfigurationProvider = environmentConfigurationProvider;
            var dothtmlBuffer = buffer.ThrowIfNotDothtmlBuffer();
            this.buffer = dothtmlBuffer.GetDothtmlBuffer();
            this.licenseFacade = licenseFacade;
            completionContextProvider = provider.CompletionContextProvider;
            errorTaggerLogic = provider.ErrorTaggerLogic;
            htmlEditorDocument = HtmlEditorDocument.FromTextBuffer(buffer);

            // The document is required because its closing event is the only place the global
            // event handlers are detached.
            if (htmlEditorDocument == null)
                throw new InvalidOperationException("Cannot create dotvvm tagger with no html editor document service present.");

            // WebEditor.OnIdle and the CompletionRefreshHandler instance outlive this tagger, so
            // these subscriptions stay until HtmlEditorDocument_OnDocumentClosing removes them.
            WebEditor.OnIdle += OnIdle;
            CompletionRefreshHandler.Instance.AfterRefreshCompletion += AfterRefreshCompletion;
            htmlEditorDocument.OnDocumentClosing += HtmlEditorDocument_OnDocumentClosing;
        }

        private void HtmlEditorDocument_OnDocumentClosing(object sender, EventArgs e)
        {
            WebEditor.OnIdle -= OnIdle;
            CompletionRefreshHandler.Instance.AfterRefreshCompletion -= AfterRefreshCompletion;
            htmlEditorDocument.OnDocumentClosing -= HtmlEditorDocument_OnDocumentClosing;
        }

        /// <summary>
        /// Discards results and forgets the version, so the next idle tick restarts the count as if
        /// the text had changed.
        /// </summary>
        private void AfterRefreshCompletion(object sender, EventArgs e)
        {
            lock (this.errorInfosLock)
            {
                this.errorInfos = null;
                this.lastVersion = -1;
            }
        }

        private void OnIdle(object sender, EventArgs e)
        {
            lock (this.errorInfosLock)
            {
                if (this.lastVersion != this.buffer.CurrentSnapshot.Version.VersionNumber)
                {
                    // A new version restarts the idle count, so tags are not
                    // recomputed while the user is still typing.
                    versionIdleCount = 0;
                    lastVersion = this.buffer.CurrentSnapshot.Version.VersionNumber;
                    this.errorInfos = null;
                }
                else
                {
                    this.versionIdleCount++;
                }

                // work around missing actions from other tagger (Asp.Designer.TextBufferTagger) - if anybody wins
                // this constant magic number of 2 must ensure, that at least our project will be analyzed
                // repeatedly - I suppose, it it likely, that the other project is open much less frequently - if ever
                // if you do not believe, just remove it with care an see yourself - you saw it go down I didn't :)
                if (this.versionIdleCount != 2
                    // not longer than 100 seconds ago
                    && (this.lastTagging.AddSeconds(100) > DateTime.UtcNow))
                    return;

                // Example: after an edit, the first tick sets the count to 0, the next to 1, and
                // the third to 2 and refreshes. Later ticks at that version skip until 100 seconds
                // have passed since lastTagging; then each tick refreshes, because each run resets
                // lastTagging when its analysis starts.
                this.RefreshTags(null, true);
            }
        }
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public IEnumerable<ITagSpan<IErrorTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            lock (errorInfosLock)
            {
                if (errorInfos == null)
                {
                    // The immediate path runs the full analysis on the caller's thread while
                    // holding the lock.
                    if (EnvironmentConfigurationProvider.GetConfiguration().GetPersistent().UseImmediateTagging)
                        return ToTags(buffer.CurrentSnapshot, ComputeTags(null, true));
                    else
                        return Enumerable.Empty<ITagSpan<IErrorTag>>();
                }
                else
                {
                    return ToTags(buffer.CurrentSnapshot, errorInfos);
                }
            }
        }

        public void RefreshTags(DesignTimeTreeRoot tree = null, bool evaluateBindings = false)
        {
            // Cancelling the previous token only stops a queued task from starting; ComputeTags
            // does not observe the token once it is running.
            if (cts != null) cts.Cancel();
            cts = new CancellationTokenSource();
            Task.Run(() =>
            {
                ComputeTags(tree, evaluateBindings);
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // A span covering the whole buffer makes the editor query GetTags again for
                    // every line.
                    TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length)));
                    cts = null;
                });
            }, cts.Token);
        }

        private IEnumerable<ErrorInfo> ComputeTags(DesignTimeTreeRoot tree = null, bool evaluateBindings = false)
        {
            // Keeps version tracking consistent when a computation starts outside OnIdle, for
            // example from GetTags.
            if (lastVersion != this.buffer.CurrentSnapshot.Version.VersionNumber)
            {
                lastVersion = this.buffer.CurrentSnapshot.Version.VersionNumber;
                this.versionIdleCount = 0;
            }

            lastTagging = DateTime.UtcNow;

            // When unlicensed, errorInfos is left as it was, so GetTags cannot serve results
            // cached from this run.
            if (!licenseFacade.IsLicensed)
            {
                return Enumerable.Empty<ErrorInfo>();
            }

            // ToArray fixes the results, so later GetTags calls do not run the analysis again on
            // enumeration.
            errorInfos = errorTaggerLogic.ComputeTags(this.completionContextProvider.GetContext(buffer), buffer.CurrentSnapshot.Length).ToArray();

            return errorInfos;
        }

        /// <summary>
        /// Drops ranges that end past the snapshot, since cached results may come from longer text.
        /// For example, an error at 120–130 is dropped once the buffer shrinks to 100 characters.
        /// Every tag is labelled "compiler warning".
        /// </summary>
        private static IEnumerable<DotvvmMarkupErrorTag> ToTags(ITextSnapshot snapshot, IEnumerable<ErrorInfo> infos)
        {
            return infos.Where(ei => ei.Range.StartPosition <= snapshot.Length && ei.Range.EndPosition <= snapshot.Length).Select(ei =>
                new DotvvmMarkupErrorTag(new SnapshotSpan(snapshot, ei.Range.StartPosition, ei.Range.Length),
                    "compiler warning", ei.Message)).ToArray();
        }
    }
}
