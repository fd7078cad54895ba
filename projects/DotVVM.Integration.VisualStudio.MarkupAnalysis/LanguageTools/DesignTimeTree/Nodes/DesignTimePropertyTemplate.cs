/*
 * A property setter node holding template content: a list of controls that get this node as their
 * parent when it is built. Visitors are dispatched to VisitPropertyTemplate and, through
 * AcceptChildren, to each content control in list order, and GetChildren exposes the same list.
 * FindControl hands a cursor position to the first content control that covers it.
 */
using System.Collections.Generic;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyTemplate : DesignTimePropertySetter, IAbstractPropertyTemplate
    {
        public List<DesignTimeControl> Content { get; }

        IEnumerable<IAbstractControl> IAbstractPropertyTemplate.Content => Content;

        public DesignTimePropertyTemplate(DothtmlNode node, DesignTimePropertyDescriptorBase property, List<DesignTimeControl> content) : base(node, property)
        {
            this.Content = content;
            // These parent links let an upward walk from a content control pass through this
            // setter on its way to the tree root.
            this.Content.ForEach(c => c.Parent = this);
        }

        /// <summary>
        /// The span from the control's own node up to its end tag is tested, so a cursor in a
        /// control's inner content is matched as well.
        /// </summary>
        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            foreach (var c in Content)
            {
                // Both tests are needed because the content test uses a strict lower bound: for a
                // node starting at 10 with length 5 and an end tag at 40, position 10 fails the
                // content test (10 < 10 is false) but passes ContainsPosition (10 <= 10 < 15).
                if (c.DothtmlNode.ContainsPosition(cursorPosition) || c.DothtmlNode.ContainsPositionIncludingContent(cursorPosition))
                {
                    return c.FindControl(cursorPosition);
                }
            }
            // Null means no content control covers the position, which is also the result for
            // empty content.
            return null;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyTemplate(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var c in Content)
            {
                c.Accept(visitor);
            }
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Content;
        }
    }
}
