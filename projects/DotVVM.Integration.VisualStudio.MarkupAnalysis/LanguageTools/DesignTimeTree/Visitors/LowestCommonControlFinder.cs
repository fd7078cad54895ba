/*
 * Finds the nearest content node above two controls. Each control's parent chain is listed from
 * the root down, the two lists are compared index by index, and the last node they share is walked
 * upward to the first DesignTimeContentNode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class LowestCommonControlFinder
    {
        public DesignTimeContentNode Find(DesignTimeControl left, DesignTimeControl right)
        {
            // Reversed so that both lists start at the root; after that, equal indexes mean equal
            // depth.
            var leftPath = GetPathToRoot(left).Reverse().ToList();
            var rightPath = GetPathToRoot(right).Reverse().ToList();
            var shortPath = leftPath.Count <= rightPath.Count ? leftPath : rightPath;
            var longPath = rightPath.Count >= leftPath.Count ? rightPath : leftPath;

            // For paths [R, A, B] and [R, A, C], the first mismatch is at index 2, so A is
            // returned.
            var lastMatch = GetLastMatchingElementInPath(shortPath, longPath);
            // The path starts with lastMatch itself, so a shared node that is already a content
            // node is returned unchanged.
            return lastMatch == null ? null : GetPathToRoot(lastMatch).OfType<DesignTimeContentNode>().FirstOrDefault();
        }

        private T GetLastMatchingElementInPath<T>(List<T> shortPath, List<T> longPath) where T: class
        {
            for (int i = 0; i < shortPath.Count; i++)
            {
                if (shortPath[i] != longPath[i])
                {
                    if (i - 1 >= shortPath.Count)
                        return null;
                    else return shortPath[i - 1];
                }
            }
            // When the shorter path is a prefix of the longer one, the shorter control is an
            // ancestor of the other and is the match.
            return shortPath.LastOrDefault();
        }

        /// <summary>
        /// Yields the node itself first, then each parent up to the node with no parent.
        /// </summary>
        private IEnumerable<DesignTimeTreeNode> GetPathToRoot(DesignTimeTreeNode control)
        {
            var current = control;
            yield return current;
            while (current.Parent != null)
            {
                current = current.Parent;
                yield return current;
            }
        }
    }
}
