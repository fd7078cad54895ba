/*
 * Colors dothtml text in the editor by turning the HTML editor's directive and binding artifacts
 * into classification spans. When a license is present and the design-time tree can be built, it
 * also adds spans for the literals and identifiers resolved inside each binding. The provider is
 * exported for the "dothtml" content type and keeps one classifier per dothtml buffer. It passes
 * each classifier a getter that finds the HtmlClassifier's artifact collection lazily. The
 * provider also listens for theme changes so the color manager can refresh its colors, and it
 * stops listening when disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.Classification;
using Microsoft.Web.Core.Text;
using Microsoft.Web.Editor.Host;
using Microsoft.Web.Editor.Services;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.Common.Licensing;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.Classification
{
    public class DothtmlClassifier : IClassifier
    {
        private readonly ITextBuffer _buffer;
        private readonly DothtmlClassifierProvider _provider;
        /// <summary>
        /// The getter is called on every request instead of being stored once, so each call sees
        /// the current artifacts. A null result gives no spans.
        /// </summary>
        private readonly Func<ArtifactCollection> _artifactsGetter;
        private readonly ILicenseFacade licenseFacade;

        public DothtmlClassifier(ITextBuffer buffer, Func<ArtifactCollection> artifactsGetter, DothtmlClassifierProvider provider)
        {
            this._buffer = buffer;
            this._provider = provider;
            _artifactsGetter = artifactsGetter;
            licenseFacade = WebEditor.ExportProvider.GetExportedValue<ILicenseFacade>();
        }

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        /// <summary>
        /// Walks artifact indices from the first item at or after span.Start to the last item at or
        /// before span.End. For each directive or binding artifact it adds that artifact's own
        /// spans, then the spans for the identifiers in its expression host.
        /// </summary>
        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var spans = new List<ClassificationSpan>();
            var artifacts = _artifactsGetter();

            if (artifacts == null)
                return new ClassificationSpan[0];

            var firstArtifact = artifacts.GetFirstItemAfterOrAtPosition(span.Start);
            var lastArtifact = artifacts.GetLastItemBeforeOrAtPosition(span.End);

            // A negative index means no artifact was found in that direction, so the empty list is
            // returned.
            if (firstArtifact < 0 || lastArtifact < 0)
                return spans;
            for (int i = firstArtifact; i <= lastArtifact; i++)
            {
                var artifact = artifacts[i];
                // Only the directive and binding callbacks set this. For any other artifact it
                // stays null, and no identifier spans are added.
                DothtmlNode hostDothtmlNode = null;
                artifact.Is<DirectiveArtifact>(da =>
                {
                    spans.AddRange(da.ToClassificationSpans(span.Snapshot, _provider.Registry));
                    hostDothtmlNode = da.Node;
                });

                artifact.Is<BindingArtifact>(ba =>
                {
                    spans.AddRange(ba.ToClassificationSpans(span.Snapshot, _provider.Registry));
                    hostDothtmlNode = ba.Node;
                });

                if (hostDothtmlNode != null)
                {
                    spans.AddRange(ClassifyExpresionHost(span.Snapshot, hostDothtmlNode));
                }
            }
            return spans;
        }

        private IEnumerable<ClassificationSpan> ClassifyExpresionHost(ITextSnapshot snapshot, DothtmlNode hostDothtmlNode)
        {
            // Without a license, identifier-level coloring is skipped. The artifact spans added by
            // GetClassificationSpans are still returned.
            if (!licenseFacade.IsLicensed)
                return Enumerable.Empty<ClassificationSpan>();

            DothtmlFileContext context = _provider.ContextProvier.GetContext(_buffer);
            // The || chain stops at the first failing check, so TryGetTree runs only on a non-null
            // context that reports everything OK.
            if (context == null || !context.IsEverythingOk || !context.TryGetTree())
                return Enumerable.Empty<ClassificationSpan>();

            IDothtmlExpressionHost host = GetValidHost(context, hostDothtmlNode);
            if (host == null)
                return Enumerable.Empty<ClassificationSpan>();

            // Identifiers that get no classification come back as null and are filtered out.
            // ToList builds the result once.
            return host.ResolvedIdentifiers
                .Select(id => ClassifyHostIdentifier(snapshot, id))
                .Where(cs => cs != null).ToList();
        }

        /// <summary>
        /// Chooses a classification type name. Literals become "string" or "number". Identifier
        /// names become "class name" or "keyword" through aliases, DotVVM keywords or named-type
        /// symbols. Any other node gives an empty name, so the method returns null and no span is
        /// made.
        /// </summary>
        private ClassificationSpan ClassifyHostIdentifier(ITextSnapshot snapshot,
            ResolvedExpressionNode resolvedIdentifier)
        {
            var span = new SnapshotSpan(snapshot, resolvedIdentifier.GetAbsoluteRange().ToSpan());
            var aliases = IdentifierAliasRegistry.Default.AliasesList();
            var classificationType = string.Empty;

            if (resolvedIdentifier.BindingParserNode is
                Framework.Compilation.Parser.Binding.Parser.LiteralExpressionBindingParserNode)
            {
                // Only a type symbol named "String" gives "string". For example, a literal whose
                // type symbol is Boolean, or a literal with no symbol, becomes "number".
                classificationType = resolvedIdentifier.Symbol?.As<Microsoft.CodeAnalysis.ITypeSymbol>()?.Name == "String"
                    ? "string"
                    : "number";
            }
            else if (resolvedIdentifier.BindingParserNode is Framework.Compilation.Parser.Binding.Parser.IdentifierNameBindingParserNode)
            {
                // The alias list is fetched for each identifier and matched by exact name, and the
                // first match wins. An import alias is colored as a class name; any other alias is
                // colored as a keyword.
                DesignTimeBindingTypeResolver.AliasInfo alias = aliases
                    .FirstOrDefault(a =>
                        a.Name ==
                        resolvedIdentifier.BindingParserNode.CastTo<Framework.Compilation.Parser.Binding.Parser.IdentifierNameBindingParserNode>().Name);
                if (alias != null)
                {
                    classificationType = alias.IsImport ? "class name" : "keyword";
                }
                else if (resolvedIdentifier.IsDotvvmKeyword)
                {
                    classificationType = "keyword";
                }
                else if (resolvedIdentifier?.Symbol != null)
                {
                    if (resolvedIdentifier.Symbol.Kind == Microsoft.CodeAnalysis.SymbolKind.NamedType)
                    {
                        classificationType = "class name";
                    }
                }
            }

            return !string.IsNullOrEmpty(classificationType)
                ? new ClassificationSpan(span, _provider.Registry.GetClassificationType(classificationType))
                : null;
        }

        /// <summary>
        /// Finds the expression host at the node's start position. The host is kept only when its
        /// container range equals this node, so a host for some other range at that position is not
        /// used.
        /// </summary>
        private static IDothtmlExpressionHost GetValidHost(DothtmlFileContext context, DothtmlNode hostDothtmlNode)
        {
            var host = context.DesignTimeTree.GetExpressionHost(hostDothtmlNode.StartPosition);
            if (host == null || !Equals(host.ContainerRange, hostDothtmlNode))
                return null;
            return host;
        }
    }

    [Export(typeof(IClassifierProvider))]
    [ContentType("dothtml")]
    public class DothtmlClassifierProvider : IClassifierProvider, IDisposable
    {
        public IClassificationTypeRegistryService Registry { get; }
        public DothtmlCompletionContextProvider ContextProvier { get; }
        private readonly ClassificationColorManager classificationColorManager;

        [ImportingConstructor]
        public DothtmlClassifierProvider(IClassificationTypeRegistryService registry,
            DothtmlCompletionContextProvider contextProvier, ClassificationColorManager classificationColorManager)
        {
            this.Registry = registry;
            this.ContextProvier = contextProvier;
            this.classificationColorManager = classificationColorManager;
            // ThemeChanged is a static event, so it keeps a reference to this provider until
            // Dispose removes the handler.
            VSColorTheme.ThemeChanged += UpdateTheme;

        }

        public IClassifier GetClassifier(ITextBuffer textBuffer)
        {
            var dotvvmBuffer = textBuffer.GetDothtmlBuffer();

            HtmlClassifier classifier = null;

            // The HtmlClassifier service is looked up the first time the getter runs. It is cached
            // in the captured variable, and later calls reuse it.
            Func<ArtifactCollection> arterfctsGetter = () => (classifier ?? (classifier = ServiceManager.GetService<HtmlClassifier>(dotvvmBuffer))).ArtifactCollection;

            // There is one classifier per dothtml buffer. Later calls return the instance stored
            // in the buffer's properties, and the new getter is then never used.
            return dotvvmBuffer.Properties.GetOrCreateSingletonProperty(() => new DothtmlClassifier(dotvvmBuffer, arterfctsGetter, this));
        }

        private void UpdateTheme(ThemeChangedEventArgs e)
        {
            // Runs when the Visual Studio theme changes and makes the color manager reload its
            // colors.
            classificationColorManager.UpdateColors();
        }

        public void Dispose()
        {
            VSColorTheme.ThemeChanged -= UpdateTheme;
        }
    }
}
