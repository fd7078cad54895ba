/*
 * Keeps dothtml artifacts in step with the content type handler's parsed-file cache as the
 * document changes. Each text change is widened to start at the earlier of its two start positions
 * and fed to the cache. When the cache advances without asking for a reparse, every binding,
 * directive and server-comment artifact is pointed at its updated node. IsDestructiveChange lets
 * the cache decide first.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.Html.Core.Artifacts;
using Microsoft.Html.Editor.Completion;
using Microsoft.Html.Editor.Tree;
using Microsoft.Web.Core.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.ContentTypes
{
    public class DothtmlArtifactCollection : ArtifactCollection
    {
        private DothtmlContentTypeHandler typeHandler;
        public DothtmlArtifactCollection(DothtmlContentTypeHandler typeHandler, IEnumerable<IArtifactProcessor> artifactProcessors) : base(artifactProcessors)
        {
            this.typeHandler = typeHandler;
            this.typeHandler.EditorTree.ReflectTextChange += this.EditorTree_ReflectTextChange;

            // removes ArtifactsChanged handlers registered by the HTML completion controller
            ReflectionHelper.RemoveEventHandler(this.typeHandler.EditorTree, "ArtifactsChanged", o => o is HtmlCompletionController, null);
        }

        private void EditorTree_ReflectTextChange(object sender, Microsoft.Web.Core.Text.TextChangeEventArgs e)
        {
            // Changes that lack either the old or the new text are ignored, since the cache update
            // needs both.
            if (e.OldText == null || e.NewText == null) return;

            int start = e.OldStart;
            int newLength = e.NewLength;
            int oldLength = e.OldLength;

            // For example, with OldStart 10, Start 12 and NewLength 3, the new length becomes 5.
            // With OldStart 10, Start 8 and OldLength 2, the start becomes 8 and the old length
            // becomes 4.
            if (e.Start > e.OldStart)
            {
                newLength += e.Start - e.OldStart;
            }
            else if (e.Start < e.OldStart)
            {
                oldLength += e.OldStart - e.Start;
                start = e.Start;
            }
            int verOld = typeHandler.GetCacheVersion();
            // Artifacts are fixed only when UpdateFileCache returned false and the cache version
            // went up.
            if (!typeHandler.UpdateFileCache(start, oldLength, newLength, e.OldText, e.NewText) && verOld < typeHandler.GetCacheVersion())
                this.FixArtifacts(e.Start, e.OldLength, e.NewLength);
        }

        private void FixArtifacts(int start, int oldLength, int newLength)
        {
            foreach (var b in this.Items.OfType<BindingArtifact>())
                b.Node = typeHandler.FindChangedNode<DothtmlBindingNode>(b.Node, start, oldLength, newLength);
            foreach (var d in this.Items.OfType<DirectiveArtifact>())
                d.Node = typeHandler.FindChangedNode<DothtmlDirectiveNode>(d.Node, start, oldLength, newLength);
            foreach (var comm in this.Items.OfType<ServerCommentArtifact>())
                comm.Node = typeHandler.FindChangedNode<DotHtmlCommentNode>(comm.Node, start, oldLength, newLength);
        }

        public override bool IsDestructiveChange(int start, int oldLength, int newLength, ITextProvider oldText, ITextProvider newText)
        {
            // If the cache update returns true, the change is destructive at once. Otherwise the
            // base rule decides. An ArgumentOutOfRangeException from it is logged and the change
            // is treated as destructive, while any other exception is logged and rethrown.
            if (typeHandler.UpdateFileCache(start, oldLength, newLength, oldText, newText)) return true;
            try
            {
                return base.IsDestructiveChange(start, oldLength, newLength, oldText, newText);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Probable bug in Microsoft.Html.Editor.Tree.HtmlEditorTree.IsRelevantTextChange
                ex.Log(new Dictionary<string, string>{ {"IsDestructiveChange", "Thrown exception cached and returned true." } });
            }
            catch (Exception ex)
            {
                ex.Log();
                throw;
            }
            return true;
        }

        /// <summary>
        /// Clips a node's range to maxLen for the artifact constructors. A node spanning 5 to 20
        /// with maxLen 15 gives 5 to 15, and a node ending at or before maxLen keeps its own range.
        /// </summary>
        public static ITextRange GetNodeTextRange(DothtmlNode node, int maxLen)
        {
            if (node.EndPosition <= maxLen)
                return node.ToMsWebRange();
            else
                return TextRange.FromBounds(node.StartPosition, maxLen);
        }
    }
}
