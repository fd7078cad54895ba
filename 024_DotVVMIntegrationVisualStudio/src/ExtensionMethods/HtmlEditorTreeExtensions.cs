/*
 * Helpers over the HTML editor tree. One checks whether a position sits at the end of an
 * artifact's inner range, and the other walks an element's ancestors.
 */
using System.Collections.Generic;
using Microsoft.Html.Core.Tree.Nodes;
using Microsoft.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.ExtensionMethods
{
    public static class HtmlEditorTreeExtensions
    {
        /// <summary>
        /// Returns true only when the artifact containing position has an inner range ending
        /// exactly at position. In that case artifactLenght is the inner length, for example 5 for
        /// a range 10 to 15. Otherwise artifactLenght stays 0.
        /// </summary>
        public static bool IsAtArtifactEnd(this HtmlEditorTree tree, int position, out int artifactLenght)
        {
            artifactLenght = 0;
            var snapshot = tree.TextBuffer;
            if (tree.ArtifactCollection != null)
            {
                int idx = tree.ArtifactCollection.GetItemContaining(position);
                if (idx >= 0)
                {
                    var artifact = tree.ArtifactCollection[idx];
                    if (position == artifact.InnerRange.End)
                    {
                        artifactLenght = artifact.InnerRange.Length;
                        return true;
                    }
                }
            }
            return false;
        }

        public static IEnumerable<ElementNode> Ancestors(this ElementNode element)
        {
            // The walk starts at the parent, so the element itself is excluded. It yields the
            // nearest ancestor first and continues up to the root.
            ElementNode p = element.Parent;
            while (p != null)
            {
                yield return p;
                p = p.Parent;
            }
        }
    }
}
