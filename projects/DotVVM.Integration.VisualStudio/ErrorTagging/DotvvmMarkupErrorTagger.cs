/*
 * Supplies error tags for a dothtml buffer from results computed off the UI thread. Each input
 * change cancels any computation in flight and computes errors in the background. Back on the UI
 * thread, it caches the results and raises TagsChanged for the whole buffer. GetTags serves the
 * cache. Before the first result, it either computes synchronously when immediate tagging is
 * enabled or returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.ErrorTagging;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ErrorTagging
{
    public class DotvvmMarkupErrorTagger : ITagger<IErrorTag>, IDisposable
    {
        private readonly ITextBuffer buffer;
        private readonly IDothtmlCompletionContextProvider completionContextProvider;
        private readonly ErrorTaggerLogic errorTaggerLogic;
        private readonly IEnvironmentConfigurationProvider environmentConfigurationProvider;
        private readonly ILicenseFacade licenseFacade;
        private readonly IThreadingService threadingService;
        private readonly IInputNotificationService inputNotificationService;
        /// <summary>
        /// Holds the last computed errors and stays set until replaced, so after edits the previous
        /// results keep showing until a new run finishes.
        /// </summary>
        private ErrorInfo[] cachedErrorInfos;
        /// <summary>
        /// The source of the run in flight, or null when there is none; it is touched only on the
        /// UI thread.
        /// </summary>
        private CancellationTokenSource tagOperationCancellation;
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public DotvvmMarkupErrorTagger(ITextBuffer buffer, ErrorTaggerLogic errorTaggerLogic, IDothtmlCompletionContextProvider completionContextProvider, IEnvironmentConfigurationProvider environmentConfigurationProvider, ILicenseFacade licenseFacade, IThreadingService threadingService, IInputNotificationService inputNotificationService)
        {
            this.environmentConfigurationProvider = environmentConfigurationProvider;
            this.buffer = buffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();
            this.licenseFacade = licenseFacade;
            this.threadingService = threadingService;
            this.inputNotificationService = inputNotificationService;
            this.completionContextProvider = completionContextProvider;
            this.errorTaggerLogic = errorTaggerLogic;

            inputNotificationService.RegisterChange(buffer);
            inputNotificationService.InputChanged += OnInputChanged;
        }

        public void Dispose()
        {
            inputNotificationService.InputChanged -= OnInputChanged;
        }

        private void OnInputChanged(object sender, EventArgs e)
        {
            threadingService.RunNonBlocking(async () =>
            {
                await threadingService.SwitchToUiThreadAsync();
                // Cancelling the previous run makes its await below throw, so it never overwrites
                // a newer cache.
                tagOperationCancellation?.Cancel();

                var cts = new CancellationTokenSource();
                var cancellationToken = cts.Token;
                tagOperationCancellation = cts;

                await threadingService.SwitchToBackgroundAsync();
                // WithCancellation only stops waiting when cancelled; the abandoned computation
                // may still finish, but its result is discarded.
                var errorInfos = await GetErrorInfosAsync().WithCancellation(cancellationToken);

                await threadingService.SwitchToUiThreadAsync();
                cachedErrorInfos = errorInfos;
                // Cleared after success so that later cancels in GetTags do not target a finished
                // source.
                tagOperationCancellation = null;
                FireTagsChanged();
            });
        }

        private void FireTagsChanged()
        {
            // The span covers the whole buffer because the error set is recomputed in full each
            // time.
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(buffer.CurrentSnapshot, 0, buffer.CurrentSnapshot.Length)));
        }

        public IEnumerable<ITagSpan<IErrorTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            // The fields are read and written only on the UI thread, so no locks are used.
            threadingService.AssertUiThread();

            if (cachedErrorInfos != null)
            {
                return ToTags(buffer.CurrentSnapshot, cachedErrorInfos);
            }

            if (environmentConfigurationProvider.GetConfiguration().GetPersistent().UseImmediateTagging)
            {
                // Cancel any pending background run so that it cannot replace the result computed
                // here.
                tagOperationCancellation?.Cancel();
                cachedErrorInfos = GetTagsImediately();
                return ToTags(buffer.CurrentSnapshot, cachedErrorInfos);
            }
            else
            {
                return Enumerable.Empty<ITagSpan<IErrorTag>>();
            }
        }

        private ErrorInfo[] GetTagsImediately()
        {
            // RunBlocking holds the UI thread until the completion context and the errors are
            // ready.
            return threadingService.RunBlocking(GetErrorInfosAsync);
        }

        private async Task<ErrorInfo[]> GetErrorInfosAsync()
        {
            if (!licenseFacade.IsLicensed)
            {
                // An empty array is still cached, so an unlicensed editor shows no errors and
                // GetTags does not recompute.
                return Array.Empty<ErrorInfo>();
            }

            var context = await completionContextProvider.GetContextAsync(buffer);
            var result = await errorTaggerLogic.ComputeTagsAsync(context, buffer.CurrentSnapshot.Length);
            return result.ToArray();
        }

        /// <summary>
        /// For example, with a 100-character snapshot an error spanning 95 to 110 is dropped, while
        /// one from 100 to 100 still gets a zero-length tag. Every tag is labelled compiler
        /// warning.
        /// </summary>
        private static IEnumerable<DotvvmMarkupErrorTag> ToTags(ITextSnapshot snapshot, IEnumerable<ErrorInfo> infos)
        {
            // it is possible that result will still be calculated from another snapshot, so we cannot just call results.ToTagSpans(snapshot) since it can result in ArgumentOutOfRangeException
            return infos.Where(ei => ei.Range.StartPosition <= snapshot.Length && ei.Range.EndPosition <= snapshot.Length)
                .Select(ei => new DotvvmMarkupErrorTag(new SnapshotSpan(snapshot, ei.Range.StartPosition, ei.Range.Length), "compiler warning", ei.Message)).ToArray();
        }
    }
}
