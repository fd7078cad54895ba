/*
 * Position tests on markup nodes, used by the cursor searches. A node's own span is half-open: the
 * start is included and the end excluded. The including-content test widens an element that has an
 * end tag to run to that tag's end, but then excludes the start position.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public static class DesignTimeTreeUtils
    {
        public static bool ContainsPosition(this DothtmlNode node, int position)
        {
            // For example, start 10 with length 5 contains positions 10 through 14.
            return node.StartPosition <= position && position < node.StartPosition + node.Length;
        }
        public static bool ContainsPositionIncludingContent(this DothtmlElementNode element, int position)
        {
            if (element != null && element.CorrespondingEndTag != null)
            {
                // For example, an element at 10 whose end tag starts at 40 with length 6 matches
                // positions 11 to 45.
                return element.StartPosition < position && position < element.CorrespondingEndTag.Length + element.CorrespondingEndTag.StartPosition;
            }
            
            return element.ContainsPosition(position);
        }
        public static bool ContainsPositionIncludingContent(this DothtmlNode node, int position)
        {
            // Non-elements and elements without an end tag fall back to the plain span.
            var element = node as DothtmlElementNode;
            if (element != null && element.CorrespondingEndTag != null)
            {
                return element.StartPosition < position && position < element.CorrespondingEndTag.Length + element.CorrespondingEndTag.StartPosition;
            }
            
            return node.ContainsPosition(position);
        }
    }
}
