/*
 * Classifies Dothtml editor text by walking the parsed artifacts that overlap a requested span.
 * Directive and binding artifacts first add their own spans. Then the Dothtml node behind each one
 * is sent to the provider's classification logic for finer spans. That step is async but runs
 * blocking on the threading service, and it gives nothing unless the licensing check passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.ContentTypes;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.WebTools.Languages.Html.Tokens;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using Microsoft.VisualStudio.Text.Tagging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense.Classification;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.VisualStudio.Shell.Interop;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using Microsoft.VisualStudio.Language.Intellisense;


namespace DotVVM.Integration.VisualStudio.Classification
{
    public class DothtmlClassifier : IClassifier
    {
        private readonly ITextBuffer buffer;
        private readonly DothtmlClassifierProvider provider;
        /// <summary>
        /// This is called again on every classification request, so each request sees the current
        /// artifact collection. It may return null.
        /// </summary>
        private readonly Func<ArtifactCollection> artifactsGetter;

        public DothtmlClassifier(ITextBuffer buffer, Func<ArtifactCollection> artifactsGetter, DothtmlClassifierProvider provider)
        {
            this.buffer = buffer;
            this.provider = provider;
            this.artifactsGetter = artifactsGetter;
        }
        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var result = new List<ClassificationSpan>();

            var artifacts = this.artifactsGetter();
            if (artifacts == null)
            {
                // With no artifacts yet, nothing is classified.
                return new ClassificationSpan[] { };
            }

            // These are indices into the artifact collection, bounded by the span's ends. A
            // negative index means no artifact lies on that side of the span.
            var start = artifacts.GetFirstItemAfterOrAtPosition(span.Start);
            var end = artifacts.GetLastItemBeforeOrAtPosition(span.End);

            if (start < 0 || end < 0)
            {
                return result;
            }

            for (var i = start; i <= end; i++)
            {
                var artifact = artifacts[i];
                // Whichever Is<T> callback matches sets this node. It then decides whether the
                // deeper classification below runs for this artifact.
                DothtmlNode hostDothtmlNode = null;
                artifact.Is<DirectiveArtifact>(da =>
                {
                    result.AddRange(da.ToClassificationSpans(span.Snapshot, provider.Registry));
                    hostDothtmlNode = da.Node;
                });

                artifact.Is<BindingArtifact>(ba =>
                {
                    result.AddRange(ba.ToClassificationSpans(span.Snapshot, provider.Registry));
                    hostDothtmlNode = ba.Node;
                });

                if (hostDothtmlNode != null)
                {
                    // GetClassificationSpans must return synchronously, so the async context
                    // lookup and classification are waited on here. The file context comes from
                    // the buffer, not from the artifact.
                    var result2 = provider.ThreadingService.RunBlocking<IReadOnlyList<ClassificationInfo>>(async () =>
                    {
                        // Without a license, only the artifact-level spans added above are
                        // returned.
                        if (!provider.LicensingFacade.IsLicensed)
                        {
                            return new List<ClassificationInfo>();
                        }

                        DothtmlFileContext fileContext = await provider.ContextProvier.GetContextAsync(buffer);
                        return await provider.ClassificationLogic.ClassifyExpresionHostAsync(fileContext, hostDothtmlNode);

                    }).Select(c => new ClassificationSpan(new SnapshotSpan(span.Snapshot, c.Range.StartPosition, c.Range.Length), provider.Registry.GetClassificationType(c.Type)))
                      .ToList();
                    result.AddRange(result2);
                }

            }
            return result;
        }
    }
}
