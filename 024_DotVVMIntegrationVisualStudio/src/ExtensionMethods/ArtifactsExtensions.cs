/*
 * Turns parsed DotVVM binding and directive artifacts into Visual Studio classification spans,
 * which tell the editor how to colour the text. Each method looks up its Dothtml_* classification
 * types from the registry. Both methods are lazy iterators, so spans are only created when the
 * caller enumerates them.
 */
#pragma warning disable 4014

using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.ContentTypes;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class ArtifactsExtensions
    {
        public static IEnumerable<ClassificationSpan> ToClassificationSpans(this BindingArtifact bindingArtifact, ITextSnapshot snapshot, IClassificationTypeRegistryService registry)
        {
            var bindingBrace = registry.GetClassificationType("Dothtml_BindingBrace");
            var bindingContent = registry.GetClassificationType("Dothtml_BindingContent");
            var bindingName = registry.GetClassificationType("Dothtml_BindingName");
            // When the binding parsed fully, its value is classed as content, while both its name
            // and the separator token are classed as the binding name.
            if (bindingArtifact.Node != null && bindingArtifact.Node.NameNode != null && bindingArtifact.Node.ValueNode != null)
            {
                yield return new ClassificationSpan(new SnapshotSpan(snapshot, bindingArtifact.Node.ValueNode.GetSpan()), bindingContent);
                yield return new ClassificationSpan(new SnapshotSpan(snapshot, bindingArtifact.Node.NameNode.GetSpan()), bindingName);
                yield return new ClassificationSpan(new SnapshotSpan(snapshot, bindingArtifact.Node.SeparatorToken.GetSpan()), bindingName);
            }
            else
            {
                // Without a complete node, the whole inner range is classed as content. The length
                // is clamped to the snapshot end: start 95 with length 10 in a 100-character
                // snapshot gives length 5.
                int start = bindingArtifact.InnerRange.Start;
                int length = Math.Min(snapshot.Length - start, bindingArtifact.InnerRange.Length);
                yield return new ClassificationSpan(new SnapshotSpan(snapshot, start, length), bindingContent);
            }
        }

        public static IEnumerable<ClassificationSpan> ToClassificationSpans(this DirectiveArtifact directiveArtifact, ITextSnapshot snapshot, IClassificationTypeRegistryService registry)
        {
            var directiveStart = registry.GetClassificationType("Dothtml_DirectiveStart");
            var directiveContent = registry.GetClassificationType("Dothtml_DirectiveContent");
            var node = directiveArtifact.Node;
            // The left separator gets the directive-start class and the inner range gets the
            // content class.
            yield return new ClassificationSpan(new SnapshotSpan(snapshot, directiveArtifact.LeftSeparator.Start, directiveArtifact.LeftSeparator.Length), directiveStart);
            yield return new ClassificationSpan(new SnapshotSpan(snapshot, directiveArtifact.InnerRange.Start, directiveArtifact.InnerRange.Length), directiveContent);
        }
    }
}
