/*
 * Adds two queries over the HTML editor's parse tree. One tells whether a position sits exactly at
 * the end of an artifact's inner range and gives that range's length. The other walks an element's
 * parent chain lazily.
 */
using System.Collections.Generic;
using Microsoft.WebTools.Languages.Html.Editor;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using Microsoft.WebTools.Languages.Html.Tree.Nodes;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class HtmlEditorTreeExtensions
    {
        /// <summary>
        /// Returns true when the artifact containing position has its inner range ending exactly at
        /// position, and reports that range's length. For example, inner range 10..15 and position
        /// 15 give true with length 5. In every other case, including a missing artifact
        /// collection, it returns false with length 0.
        /// </summary>
        public static bool IsAtArtifactEnd(this HtmlEditorTree tree, int position, out int artifactLenght)
        {
            artifactLenght = 0;
            var textBuffer = tree.TextBuffer; 
            if (tree.ArtifactCollection != null)
            {
                var containingArtifactIndex = tree.ArtifactCollection.GetItemContaining(position);
                // A negative index means no artifact contains the position.
                if (containingArtifactIndex >= 0)
                {
                    var containingArtifact = tree.ArtifactCollection[containingArtifactIndex];
                    if (position == containingArtifact.InnerRange.End)
                    {
                        artifactLenght = containingArtifact.InnerRange.Length;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Yields the immediate parent first, then each further ancestor up to the root. The
        /// element itself is excluded. Evaluation is deferred, so the chain is read as the sequence
        /// is enumerated.
        /// </summary>
        public static IEnumerable<ElementNode> Ancestors(this ElementNode element)
        {
            var p = element.Parent;
            while (p != null)
            {
                yield return p;
                p = p.Parent;
            }

        }
    }

}
