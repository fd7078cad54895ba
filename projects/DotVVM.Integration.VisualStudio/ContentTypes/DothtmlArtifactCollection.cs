/*
 * Keeps the editor's binding, directive and server-comment artifacts in step with the handler's
 * parsed file cache as text changes. Each text change is widened to cover the full affected span
 * and passed to the handler's cache update. When that update reports a non-destructive change but
 * the cache version still advances, every artifact is repointed at its re-parsed node.
 * IsDestructiveChange runs the same cache update first, so a cache-level destructive change wins
 * before the base check runs. The helper GetNodeTextRange is shared by all three artifact types.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.WebTools.Languages.Html.Artifacts;
using Microsoft.WebTools.Languages.Html.Editor.Completion;
using Microsoft.WebTools.Languages.Shared.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlArtifactCollection : DothtmlArtifactCollectionBase
    {
        /// <summary>
        /// Shared with every collection created by CreateNew2, so all of them read one file cache.
        /// </summary>
        private DothtmlContentTypeHandler typeHandler;

        public DothtmlArtifactCollection(DothtmlContentTypeHandler typeHandler, IEnumerable<IArtifactProcessor> artifactProcessors) : base(artifactProcessors)
        {
            this.typeHandler = typeHandler;
            // Subscribes before any edit arrives, so the file cache sees each reflected text
            // change.
            this.typeHandler.EditorTree.ReflectTextChange += EditorTree_ReflectTextChange;
            // Asks ReflectionHelper to remove the ArtifactsChanged subscriptions on the editor
            // tree whose target is an HtmlCompletionController.
            ReflectionHelper.RemoveEventHandler(typeHandler.EditorTree, nameof(typeHandler.EditorTree.ArtifactsChanged),
                o => o is HtmlCompletionController);
        }

        /// <summary>
        /// Passes on the same handler and processors, so the new collection tracks the same file
        /// cache.
        /// </summary>
        public override ArtifactCollection CreateNew2()
        {
            return new DothtmlArtifactCollection(typeHandler, ArtifactProcessors);
        }

        private void EditorTree_ReflectTextChange(object sender, TextChangeEventArgs e)
        {
            // Without both text snapshots the cache cannot be updated, so the change is ignored.
            if (e.OldText == null || e.NewText == null)
                return;
 
            int realStart = e.OldStart, realNewLength = e.NewLength, realOldLength = e.OldLength;

            // Widens the range to span both start positions. For example, with OldStart 10, Start
            // 7 and OldLength 2, realStart becomes 7 and realOldLength becomes 5.
            if (e.Start > e.OldStart)
                realNewLength += (e.Start - e.OldStart);
            if (e.Start < e.OldStart)
            {
                realOldLength += e.OldStart - e.Start;
                realStart = e.Start;
            }

            
            // The version is read before the update, so a later rise shows that the cache was
            // re-parsed.
            int origVer = this.typeHandler.GetCacheVersion();
            // FixArtifacts gets the unadjusted event values, not the widened range sent to the
            // cache.
            if (!this.typeHandler.UpdateFileCache(realStart, realOldLength, realNewLength, e.OldText, e.NewText) &&
                origVer < this.typeHandler.GetCacheVersion())
            {
                FixArtifacts(e.Start, e.OldLength, e.NewLength);
            }
        }

        /// <summary>
        /// Replaces each tracked node with the one returned by FindChangedNode for the edited span.
        /// The artifact objects themselves stay in the collection.
        /// </summary>
        private void FixArtifacts(int start, int oldLength, int newLength)
        {
            foreach (BindingArtifact a in this.OfType<BindingArtifact>())
            {
                a.Node = typeHandler.FindChangedNode(a.Node, start, oldLength, newLength);
            }

            foreach (DirectiveArtifact a in this.OfType<DirectiveArtifact>())
            {
                a.Node = typeHandler.FindChangedNode(a.Node, start, oldLength, newLength);
            }

            foreach (ServerCommentArtifact a in this.OfType<ServerCommentArtifact>())
            {
                a.Node = typeHandler.FindChangedNode(a.Node, start, oldLength, newLength);
            }
        }

        /// <summary>
        /// A true result from the cache update makes the change destructive without consulting the
        /// base logic.
        /// </summary>
        public override bool IsDestructiveChange(int start, int oldLength, int newLength, ITextProvider oldText, ITextProvider newText)
        {
            if (typeHandler.UpdateFileCache(start, oldLength, newLength, oldText, newText))
                return true;

            try
            {
                return base.IsDestructiveChange(start, oldLength, newLength, oldText, newText);
            }
            catch (ArgumentOutOfRangeException e)
            {
                // An out-of-range error from the base check is logged and counted as a destructive
                // change, so the artifacts get rebuilt instead of the exception escaping.
                e.Log(new Dictionary<string, string> { { "IsDestructiveChange", "Thrown exception cached and returned true." } });
                return true;
            }
            catch (Exception e)
            {
                // Any other exception is logged and then rethrown unchanged.
                e.Log();
                throw;
            }
        }

        /// <summary>
        /// Clamps a node's range to the current text length. For a node spanning 5 to 40 with
        /// maxLen 30, the range becomes 5 to 30.
        /// </summary>
        public static ITextRange GetNodeTextRange(DothtmlNode node, int maxLen)
        {
            if (node.EndPosition <= maxLen)
            {
                return node.ToMsWebRange();
            }

            return TextRange.FromBounds(node.StartPosition, maxLen);
        }
    }
}
