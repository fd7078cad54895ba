/*
 * Supplies editor colouring for dothtml buffers in two layers. GetClassificationSpans takes the
 * HTML artifacts that overlap the requested span; for each directive or binding artifact it adds
 * the artifact's own spans and then colours the identifiers inside its expression. That second
 * pass needs a license, a file context and a design-time tree. GetValidHostAsync finds the
 * matching expression host, and ClassifyHostIdentifier turns each resolved identifier into string,
 * number, keyword or class-name spans. The async lookups run synchronously through the provider's
 * threading service, because the classifier interface is synchronous.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Tokenizer;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.WebTools.Languages.Html.Artifacts;

namespace DotVVM.Integration.VisualStudio.Classification
{
    public class DothtmlClassifier : IClassifier
    {
        private readonly ITextBuffer buffer;
        private readonly DothtmlClassifierProvider provider;
        /// <summary>
        /// Kept as a delegate and invoked on every GetClassificationSpans call, so each request
        /// reads whatever artifact collection the getter returns at that moment.
        /// </summary>
        private readonly Func<ArtifactCollection> artifactsGetter;

        public DothtmlClassifier(ITextBuffer buffer, Func<ArtifactCollection> artifactsGetter, DothtmlClassifierProvider provider)
        {
            this.buffer = buffer;
            this.provider = provider;
            this.artifactsGetter = artifactsGetter;
        }

        #region IClassifier

        public event EventHandler<ClassificationChangedEventArgs> ClassificationChanged;

        public IList<ClassificationSpan> GetClassificationSpans(SnapshotSpan span)
        {
            var spans = new List<ClassificationSpan>();
            // No artifacts means nothing is known about the buffer yet, so an empty result is
            // returned instead of failing.
            ArtifactCollection artifacts = artifactsGetter();
            if (artifacts is null)
            {
                return new ClassificationSpan[0];
            }

            var startIndex = artifacts.GetFirstItemAfterOrAtPosition(span.Start);
            var endIndex = artifacts.GetLastItemBeforeOrAtPosition(span.End);
            // A negative index means no artifact overlaps the span, for example when the span lies
            // wholly in plain text between artifacts.
            if (startIndex < 0 || endIndex < 0)
            {
                return spans;
            }

            // The end index is inclusive, so an artifact that starts exactly at span.End is still
            // processed.
            for (var i = startIndex; i <= endIndex; i++)
            {
                var artifact = artifacts[i];
                // Reset for each artifact so that a node recorded by the previous iteration does
                // not trigger expression classification for an artifact of another kind.
                var hostDothtmlNode = default(DothtmlNode);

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


                // Only set when one of the two callbacks above ran; such artifacts then also get
                // identifier-level spans on top of their base spans.
                if (hostDothtmlNode != null)
                {
                    var classifications = provider.ThreadingService.RunBlocking(async () =>
                        await ClassifyExpresionHostAsync(span.Snapshot, hostDothtmlNode));

                    spans.AddRange(classifications);
                }
            }

            return spans;
        }

        private async Task<IEnumerable<ClassificationSpan>> ClassifyExpresionHostAsync(ITextSnapshot snapshot, DothtmlNode hostDothtmlNode)
        {
            // Without a license the artifact spans from GetClassificationSpans are still produced;
            // only this identifier-level pass is skipped.
            if (!provider.LicensingFacade.IsLicensed)
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            var context = await provider.ContextProvier.GetContextAsync(buffer);
            // Every later step reads the design-time tree, so a missing context, a context that is
            // not fully set up, or a failed tree build all end with no extra spans.
            if (context is null || !context.IsEverythingOk || !(await context.TryGetTreeAsync()))
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            // Validate host

            var expresionHost = await GetValidHostAsync(context, hostDothtmlNode);
            if (expresionHost is null)
            {
                return Enumerable.Empty<ClassificationSpan>();
            }

            // ClassifyHostIdentifier yields null for identifiers it does not recognise, and those
            // are dropped here; ToList runs the lazy iterators before the result leaves the
            // method.
            return expresionHost.ResolvedIdentifiers
                .SelectMany(id => ClassifyHostIdentifier(snapshot, id))
                .Where(cs => cs != null)
                .ToList();
        }

        private IEnumerable<ClassificationSpan> ClassifyHostIdentifier(ITextSnapshot snapshot, ResolvedExpressionNode resolvedIdentifier)
        {
            // An iterator method, so nothing runs until the caller enumerates it. The base span
            // covers the whole identifier and is used by the literal and identifier branches.
            var identifierRange = resolvedIdentifier.GetAbsoluteRange().ToSpan();
            var snapshotSpan = new SnapshotSpan(snapshot, identifierRange);

            var allAliases = IdentifierAliasRegistry.Default.AliasesList();
            var classificationType = string.Empty;

            if (resolvedIdentifier.BindingParserNode is LiteralExpressionBindingParserNode)
            {
                // A literal whose symbol type is String becomes "string"; every other literal,
                // including one whose symbol is null, becomes "number". For example 'Yes' gives
                // string, and 42 gives number.
                classificationType = resolvedIdentifier.Symbol?.As<ITypeSymbol>()?.Name == "String" ? "string" : "number";
            }
            else if (resolvedIdentifier.BindingParserNode is InterpolatedStringBindingParserNode interpolatedBindingParserNode)
            {
                // The documentOffset approach is dependent on the fact that if the interpolated string contains
                // string literal with doublequotes (e. g. ""Yes""), the compiler emits the interpolated string
                // the same way as it was written in the code.
                var documentOffset = resolvedIdentifier.ValueRange.StartPosition - resolvedIdentifier.RoslynSyntaxNode.Span.Start;
                // documentOffset maps Roslyn positions to document positions. With a value range
                // starting at 100, a Roslyn span starting at 10 and a binding start of 3, the
                // offset is 93, so Roslyn text at 12 is coloured at 105.
                var bindingOffset = resolvedIdentifier.BindingParserNode.StartPosition;
                documentOffset += bindingOffset;

                // The first two characters of the interpolated string are coloured as its opening.
                var stringStart = new SnapshotSpan(snapshot, resolvedIdentifier.ValueRange.StartPosition + bindingOffset, 2);
                yield return new ClassificationSpan(stringStart, provider.Registry.GetClassificationType("string"));

                int index = 0;
                // Zero-length Roslyn nodes are skipped. Each interpolation consumes the next
                // binding argument in order, so index stays in step with Roslyn's children.
                foreach (var node in resolvedIdentifier.RoslynSyntaxNode.ChildNodes().Where(n => n.Span.Length > 0))
                {
                    if (node.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.Interpolation))
                    {
                        // This is not a true parent-child since we may not even have a binding object for these.
                        var childBinding = interpolatedBindingParserNode.Arguments[index++];
                        // The 2 accounts for the braces around an argument. An argument "x" gives
                        // 3, which matches a Roslyn "{x}" of length 3, so no correction is made.
                        var childLength = childBinding.ToSpan().Length + 2;
                        var childRoslynLength = node.Span.Length;

                        // Leading whitespace inside the braces exists in the binding text, so
                        // later text nodes move forward by its length.
                        if (childBinding.Tokens.First().Type == BindingTokenType.WhiteSpace)
                        {
                            documentOffset += childBinding.Tokens.First().Length;
                        }

                        // When Roslyn's interpolation is longer than the binding text, later text
                        // nodes move back by the difference; for example, 5 against 3 moves them
                        // back by 2.
                        if (childLength != childRoslynLength)
                        {
                            documentOffset -= childRoslynLength - childLength;
                        }
                    }
                    else if (node.IsKind(Microsoft.CodeAnalysis.CSharp.SyntaxKind.InterpolatedStringText))
                    {
                        var textSpan = new SnapshotSpan(
                            snapshot,
                            node.Span.Start + documentOffset,
                            node.Span.Length);

                        yield return new ClassificationSpan(textSpan, provider.Registry.GetClassificationType("string"));
                    }
                }

                // Make sure the last quote is classified as a string as well
                var bindingInnerPart = resolvedIdentifier.BindingParserNode.Tokens.Last(t => t.Type != BindingTokenType.WhiteSpace);
                // One character is coloured at the end of the last non-whitespace token, measured
                // from the binding start. classificationType stays empty on this path, so the
                // final yield is null and the caller drops it.
                var stringEnd = new SnapshotSpan(snapshot, resolvedIdentifier.ValueRange.StartPosition + bindingOffset + bindingInnerPart.Length - 1, 1);
                yield return new ClassificationSpan(stringEnd, provider.Registry.GetClassificationType("string"));
            }
            else if (resolvedIdentifier.BindingParserNode is IdentifierNameBindingParserNode)
            {
                // Aliases take precedence: an import alias is coloured as a class name and any
                // other alias as a keyword. DotVVM keywords and named-type symbols are checked
                // only when no alias matches.
                var alias = allAliases.FirstOrDefault(a => a.Name == resolvedIdentifier.BindingParserNode.CastTo<IdentifierNameBindingParserNode>().Name);
                if (alias != null)
                {
                    classificationType = alias.IsImport ? "class name" : "keyword";
                }
                else if (resolvedIdentifier.IsDotvvmKeyword)
                {
                    classificationType = "keyword";
                }
                else if (resolvedIdentifier?.Symbol != null && resolvedIdentifier.Symbol.Kind == SymbolKind.NamedType)
                {
                    classificationType = "class name";
                }
            }

            // An empty classification becomes null rather than a span with an empty type name.
            yield return string.IsNullOrEmpty(classificationType) ? null : new ClassificationSpan(snapshotSpan, provider.Registry.GetClassificationType(classificationType));
        }

        private static async Task<MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes.IDothtmlExpressionHost> GetValidHostAsync(MarkupAnalysis.Intellisense.DothtmlFileContext context, DothtmlNode hostDothtmlNode)
        {
            // The host is looked up by the node's start position, and it is accepted only when its
            // ContainerRange equals the same node; any other result means no identifiers are
            // coloured.
            var resolvedHost = await context.DesignTimeTree.GetExpressionHostAsync(hostDothtmlNode.StartPosition);

            if (resolvedHost is null || !Equals(resolvedHost.ContainerRange, hostDothtmlNode))
            {
                return null;
            }

            return resolvedHost;
        }
        #endregion
    }
}
