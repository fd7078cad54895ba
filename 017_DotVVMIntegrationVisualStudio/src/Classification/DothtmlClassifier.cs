/*
 * Supplies Visual Studio editor colouring for dothtml buffers by walking the HTML artifacts that
 * overlap a requested span. Directive and binding artifacts add their own spans and also name a
 * host markup node. For each such node the classifier blocks on an async pass that loads the file
 * context and design-time tree, finds the expression host whose container matches that node, and
 * colours its resolved identifiers. Each identifier maps to a registry classification name
 * (string, number, keyword or class name) or is dropped when none applies. The provider supplies
 * the registry, context provider, threading service and licence facade that all these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Classifier.Artifacts;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.WebTools.Languages.Html.Artifacts;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;

namespace DotVVM.Integration.VisualStudio.Classification
{
    public class DothtmlClassifier : IClassifier
    {
        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        private readonly ITextBuffer buffer;
        private readonly DothtmlClassifierProvider provider;
        /// <summary>
        /// Called on every GetClassificationSpans call, so each request reads the current artifact
        /// collection rather than one captured at construction.
        /// </summary>
        private readonly Func<ArtifactCollection> artifactsGetter;

        public DothtmlClassifier(ITextBuffer buffer, Func<ArtifactCollection> artifactsGetter, DothtmlClassifierProvider provider)
        {
            this.buffer = buffer;
            this.provider = provider;
            this.artifactsGetter = artifactsGetter;
        }

        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var spans = new List<ClassificationSpan>();

            var artifactCollection = artifactsGetter();
            // A null collection means artifacts are not available yet, and the editor gets no
            // spans instead of an exception.
            if (artifactCollection == null)
            {
                return new ClassificationSpan[0];
            }

            // These indexes bound the artifacts touching the requested span. A negative value from
            // either lookup is treated as "none found", and the empty list is returned.
            var firstArtifactIndex = artifactCollection.GetFirstItemAfterOrAtPosition(span.Start);
            var lastArtifactIndex = artifactCollection.GetLastItemBeforeOrAtPosition(span.End);

            if (firstArtifactIndex < 0 || lastArtifactIndex < 0) return spans;
            for (var i = firstArtifactIndex; i <= lastArtifactIndex; i++)
            {
                var artifact = artifactCollection[i];

                // Reset for each artifact, so the expression-host pass below runs only for
                // directive or binding artifacts. Any other artifact leaves it null.
                DothtmlNode hostDothtmlNode = null;
                artifact.Is<DirectiveArtifact>(da =>
                {
                    spans.AddRange(da.ToClassificationSpans(span.Snapshot, provider.Registry));
                    hostDothtmlNode = da.Node;
                });
                artifact.Is<BindingArtifact>(ba =>
                {
                    spans.AddRange(ba.ToClassificationSpans(span.Snapshot, provider.Registry));
                    hostDothtmlNode = ba.Node;
                });

                if (hostDothtmlNode is not null)
                {
                    // RunBlocking bridges the async context and tree loading into this synchronous
                    // IClassifier method, so this editor call waits for the host lookup to finish.
                    var newArtifacts = provider.ThreadingService.RunBlocking(async () => await ClassifyExpresionHostAsync(span.Snapshot, hostDothtmlNode));
                    spans.AddRange(newArtifacts);
                }
            }

            return spans;
        }

        /// <summary>
        /// Returns an empty sequence when the code is unlicensed, the context is missing or not OK,
        /// the tree cannot be built, or no matching host exists. Otherwise it yields one span per
        /// resolved identifier that received a classification.
        /// </summary>
        private async Task<IEnumerable<ClassificationSpan>> ClassifyExpresionHostAsync(ITextSnapshot snapshot, DothtmlNode hostDothtmlNode)
        {
            //tip: so that the license check is triggered before the tree generation is called
            if (provider.LicensingFacade.IsLicensed == false)
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            DothtmlFileContext context = await provider.ContextProvier.GetContextAsync(buffer);
            if (context is null || context.IsEverythingOk == false || !await context.TryGetTreeAsync())
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            var host = await GetValidHostAsync(context, hostDothtmlNode);
            if (host is null)
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            // ClassifyHostIdentifier returns null for identifiers it does not colour; those are
            // filtered out, and ToList evaluates the sequence before the task completes.
            return host.ResolvedIdentifiers.Select(id => ClassifyHostIdentifier(snapshot, id)).Where(cs => cs is not null).ToList();
        }

        /// <summary>
        /// Literals become "string" only when their type symbol is named String; every other
        /// literal, including one with no symbol, becomes "number". Identifiers are checked against
        /// the alias registry first, then the DotVVM keyword flag, then whether the symbol is a
        /// named type. The first match wins.
        /// </summary>
        private ClassificationSpan ClassifyHostIdentifier(ITextSnapshot snapshot, ResolvedExpressionNode resolvedIdentifier)
        {
            var identifierSnapshotSpan = new SnapshotSpan(snapshot, resolvedIdentifier.GetAbsoluteRange().ToSpan());

            var aliases = IdentifierAliasRegistry.Default.AliasesList();

            string classificationName = string.Empty;
            if (resolvedIdentifier.BindingParserNode is LiteralExpressionBindingParserNode)
            {
                classificationName = (resolvedIdentifier.Symbol?.As<ITypeSymbol>()?.Name == "String") ? "string" : "number";
            }
            else if (resolvedIdentifier.BindingParserNode is IdentifierNameBindingParserNode)
            {
                // An alias match takes precedence. Import aliases are coloured as class names, and
                // any other alias is coloured as a keyword.
                var alias = aliases.FirstOrDefault(a => a.Name == resolvedIdentifier.BindingParserNode.CastTo<IdentifierNameBindingParserNode>().Name);
                if (alias is not null)
                {
                    classificationName = alias.IsImport ? "class name" : "keyword";
                }
                else if (resolvedIdentifier.IsDotvvmKeyword)
                {
                    classificationName = "keyword";
                }
                else if (resolvedIdentifier?.Symbol is not null && resolvedIdentifier.Symbol.Kind == SymbolKind.NamedType)
                {
                    classificationName = "class name";
                }
            }

            // An empty name means no rule matched, and null tells the caller to drop this
            // identifier.
            return !String.IsNullOrEmpty(classificationName)? new ClassificationSpan(identifierSnapshotSpan, provider.Registry.GetClassificationType(classificationName)) : null;
        }

        /// <summary>
        /// Relies on TryGetTreeAsync having succeeded first, which is why DesignTimeTree is
        /// dereferenced without a check. A host found at the node's start is accepted only if its
        /// ContainerRange equals that node, so a host belonging to a different node at the same
        /// position is rejected.
        /// </summary>
        private static async Task<IDothtmlExpressionHost?> GetValidHostAsync(DothtmlFileContext context, DothtmlNode hostDothtmlNode)
        {
            var host = await context.DesignTimeTree!.GetExpressionHostAsync(hostDothtmlNode.StartPosition);
            if (host is null || !Equals(host.ContainerRange, hostDothtmlNode)) return null;

            return host;
        }
    }
}
