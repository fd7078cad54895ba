/*
 * Position tests on parsed markup nodes, used by the design-time nodes to decide which node lies
 * under a cursor offset. A plain node covers its own half-open span, and an element with an end
 * tag covers everything up to the end of that end tag.
 */
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public static class DesignTimeTreeUtils
    {
        public static bool ContainsPosition(this DothtmlNode node, int position)
        {
            // Half-open span: for StartPosition 10 and Length 5, positions 10 through 14 match and
            // 15 does not.
            return node.StartPosition <= position && position < node.StartPosition + node.Length;
        }

        public static bool ContainsPositionIncludingContent(this DothtmlElementNode element, int position)
        {
            if (element != null && element.CorrespondingEndTag != null)
            {
                // Strict on both ends: with the element at 10 and an end tag at 40 of length 6,
                // positions 11 through 45 match.
                return element.StartPosition < position && position < element.CorrespondingEndTag.Length + element.CorrespondingEndTag.StartPosition;
            }
            //maybe it was a single tag without end tag
            return element.ContainsPosition(position);
        }

        /// <summary>
        /// Same test as the element overload, reached when the argument is typed as a general node;
        /// nodes that are not elements, or elements without an end tag, fall back to their own
        /// span.
        /// </summary>
        public static bool ContainsPositionIncludingContent(this DothtmlNode node, int position)
        {
            if (node is DothtmlElementNode element && element.CorrespondingEndTag != null)
            {
                return element.StartPosition < position && position < element.CorrespondingEndTag.Length + element.CorrespondingEndTag.StartPosition;
            }
            //maybe it was a single tag without end tag
            return node.ContainsPosition(position);
        }
    }
}
