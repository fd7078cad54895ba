/*
 * A property setter node that holds a list of child controls and makes itself their parent when it
 * is built. Visitors reach it through VisitPropertyControlCollection and then each control in list
 * order. FindControl maps a cursor position to a node by handing it to the first child control
 * whose span covers it.
 */
using System.Collections.Generic;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyControlCollection : DesignTimePropertySetter, IAbstractPropertyControlCollection
    {
        public List<DesignTimeControl> Controls { get; }

        IEnumerable<IAbstractControl> IAbstractPropertyControlCollection.Controls => Controls;

        public DesignTimePropertyControlCollection(DothtmlNode node, DesignTimePropertyDescriptorBase property, List<DesignTimeControl> controls) : base(node, property)
        {
            this.Controls = controls;
            // Setting the parent links here lets upward walks from a child control reach this
            // setter and then the tree root; a null list throws at this call.
            this.Controls.ForEach(c => c.Parent = this);
        }

        /// <summary>
        /// Returns whatever the first covering control's own search returns, with controls checked
        /// in list order; returns null when no control covers the position or the list is empty.
        /// </summary>
        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            foreach (var c in Controls)
            {
                if (c.DothtmlNode.ContainsPositionIncludingContent(cursorPosition))
                {
                    return c.FindControl(cursorPosition);
                }
            }
            return null;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyControlCollection(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            foreach (var c in Controls)
            {
                c.Accept(visitor);
            }
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Controls;
        }
    }
}
