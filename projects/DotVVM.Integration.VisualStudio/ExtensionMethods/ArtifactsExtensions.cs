/*
 * Turns parsed dothtml artifacts into Visual Studio classification spans, which the editor colours
 * by classification type name. A binding with a complete node is split into content, name and
 * separator spans. Otherwise its whole inner range is coloured as content. A directive yields a
 * start span and a content span. Spans for the parsed binding parts are checked against the
 * snapshot length, and an overrun is logged, not thrown.
 */
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.ContentTypes;
using DotVVM.Integration.VisualStudio.Logging;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ArtifactsExtensions
    {
        /// <summary>
        /// The result is yielded lazily, so the lookups and spans are produced only when the caller
        /// enumerates.
        /// </summary>
        public static IEnumerable<ClassificationSpan> ToClassificationSpans(this BindingArtifact bindingArtifact, ITextSnapshot snapshot, IClassificationTypeRegistryService registry)
        {
            var bindingBrace = registry.GetClassificationType("Dothtml_BindingBrace");
            var bindingContent = registry.GetClassificationType("Dothtml_BindingContent");
            var bindingName = registry.GetClassificationType("Dothtml_BindingName");
            // A binding is split into parts only when both the name and the value were parsed.
            // Otherwise the fallback below runs.
            if (bindingArtifact.Node != null &&
                bindingArtifact.Node.NameNode != null &&
                bindingArtifact.Node.ValueNode != null)
            {
                var span = bindingArtifact.Node.ValueNode.GetSpan();
                // Validate only logs an overrun. The span is still passed to SnapshotSpan on the
                // next line.
                Validate(snapshot, span);
                yield return new ClassificationSpan
                (
                    new SnapshotSpan(snapshot, span),
                    bindingContent
                );
                span = bindingArtifact.Node.NameNode.GetSpan();
                Validate(snapshot, span);
                yield return new ClassificationSpan
                (
                    new SnapshotSpan(snapshot, span),
                    bindingName
                );
                // The separator token between name and value is coloured with the same type as the
                // binding name.
                span = bindingArtifact.Node.SeparatorToken.GetSpan();
                Validate(snapshot, span);
                yield return new ClassificationSpan
                (
                    new SnapshotSpan(snapshot, span),
                    bindingName
                );
            }
            else
            {
                // The length is clipped to the snapshot end. For example, a start of 10 with
                // length 8 in a 15-character snapshot gives a length of min(5, 8) = 5.
                yield return new ClassificationSpan
                (
                    new SnapshotSpan(snapshot, bindingArtifact.InnerRange.Start, Math.Min(snapshot.Length - bindingArtifact.InnerRange.Start, bindingArtifact.InnerRange.Length)),
                    bindingContent
                );
            }
        }

        /// <summary>
        /// Yields exactly two spans, first the left separator as the directive start and then the
        /// inner range as the directive content.
        /// </summary>
        public static IEnumerable<ClassificationSpan> ToClassificationSpans(this DirectiveArtifact directiveArtifact, ITextSnapshot snapshot, IClassificationTypeRegistryService registry)
        {
            var directiveStart = registry.GetClassificationType("Dothtml_DirectiveStart");

            var directiveContent = registry.GetClassificationType("Dothtml_DirectiveContent");
            var directiveNode = directiveArtifact.Node;
            yield return new ClassificationSpan
            (
                new SnapshotSpan(snapshot, directiveArtifact.LeftSeparator.Start, directiveArtifact.LeftSeparator.Length),
                directiveStart
            );
            yield return new ClassificationSpan
            (
                new SnapshotSpan(snapshot, directiveArtifact.InnerRange.Start, directiveArtifact.InnerRange.Length),
                directiveContent
            );
        }

        /// <summary>
        /// Logs an error when the span ends past the snapshot. It does not throw or change the
        /// span.
        /// </summary>
        public static void Validate(ITextSnapshot snapshot, Span span)
        {
            if (span.End > snapshot.Length)
            {
                ExceptionExtensions.Log(ErrorSeverity.Error, $"ArtifactsExtensions.ToClassificationSpans Validation Failed: span.End ({span.End}) > snapshot.Length ({snapshot.Length})");
            }
        }
    }
}
