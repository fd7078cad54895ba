/*
 * Finds the deepest design-time node whose markup contains a given text range. DefaultVisit
 * records each containing node and descends into its children, so a deeper containing child
 * overwrites its parent in FoundNode.
 */
using System;
using System.Linq;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors
{
    public class TreeNodeFinder : DesignTimeTreeVisitor
    {
        private TextRange Range { get; set; }

        private DesignTimeTreeNode FoundNode { get; set; }

        public override void DefaultVisit(DesignTimeTreeNode node)
        {
            var dothNode = node.DothtmlNode;
            // Descends only into nodes that contain the whole range; the deepest node that contains it is
            // the result.
            if (dothNode.ContainsRange(Range))
            {
                this.FoundNode = node;
                if (node.GetChildren().Any())
                {
                    base.DefaultVisit(node);
                }
                else
                {
                    this.FoundNode = node;
                }
            }
            else if(DesignTimeTreeUtils.ContainsPosition(dothNode, Range.StartPosition) || DesignTimeTreeUtils.ContainsPosition(dothNode, Range.EndPosition))
            {
                // A node that holds only the start or the end of the range straddles it, so its
                // parent, which may contain the whole range, becomes the result.
                this.FoundNode = node.Parent;
            }
        }
    }
}
