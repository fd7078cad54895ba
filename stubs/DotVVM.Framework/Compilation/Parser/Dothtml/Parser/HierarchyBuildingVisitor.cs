// Stand-in for the DotVVM.Framework markup/binding parser, written from this project's calls only.
using System.Collections.Generic;
using System.Linq;

namespace DotVVM.Framework.Compilation.Parser.Dothtml.Parser
{
    /// <summary>
    /// Finds the chain of nodes covering <see cref="CursorPosition"/> (both ends inclusive; an
    /// element covers its content and end tag too). Among siblings the first covering one wins.
    /// </summary>
    public class HierarchyBuildingVisitor : IDothtmlSyntaxTreeVisitor
    {
        private readonly List<DothtmlNode> hierarchy = new List<DothtmlNode>();

        public int CursorPosition { get; set; }

        /// <summary>The deepest node covering the cursor, null when none does.</summary>
        public DothtmlNode LastFoundNode { get; private set; }

        public bool Condition(DothtmlNode node)
        {
            if (LastFoundNode != null && node.ParentNode != LastFoundNode)
                return false;
            return node.StartPosition <= CursorPosition && CursorPosition <= GetOuterEnd(node);
        }

        public void Visit(DothtmlNode node)
        {
            hierarchy.Add(node);
            LastFoundNode = node;
        }

        /// <summary>The found nodes, the deepest first.</summary>
        public List<DothtmlNode> GetHierarchy()
        {
            var result = new List<DothtmlNode>(hierarchy);
            result.Reverse();
            return result;
        }

        private static int GetOuterEnd(DothtmlNode node)
        {
            var end = node.EndPosition;
            if (node is DothtmlElementNode element)
            {
                if (element.Content.Count > 0)
                    end = System.Math.Max(end, GetOuterEnd(element.Content.Last()));
                if (element.CorrespondingEndTag != null)
                    end = System.Math.Max(end, element.CorrespondingEndTag.EndPosition);
            }
            return end;
        }
    }
}
