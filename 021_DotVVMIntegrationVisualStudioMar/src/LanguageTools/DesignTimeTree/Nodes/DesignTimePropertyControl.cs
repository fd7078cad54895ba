/*
 * Design-time tree node for a property set to a single control. It parents that control and
 * forwards visitors to it. Cursor searches descend into the control only when the position falls
 * inside the control's element, including content up to its end tag.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyControl : DesignTimePropertySetter, IAbstractPropertyControl
    {
        public DesignTimeControl Control { get; }
        IAbstractControl IAbstractPropertyControl.Control => Control;

        public DesignTimePropertyControl(DothtmlNode node, DesignTimePropertyDescriptorBase property, DesignTimeControl control) : base(node, property)
        {
            Control = control;
            // The Parent link ties the control back to this setter, so tree-root lookups from
            // inside it climb through here.
            control.Parent = this;
        }


        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            // For an element with an end tag, the start position is excluded and the range runs to
            // the end tag's end. Otherwise the node's own span is used.
            if (DesignTimeTreeUtils.ContainsPositionIncludingContent(Control.DothtmlNode, cursorPosition))
            {
                return Control.FindControl(cursorPosition);
            }
            // Null means the cursor is not within this property's control.
            return null;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyControl(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            Control?.Accept(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            if (Control != null)
                return new DesignTimeTreeNode[] { Control };
            else
                return Enumerable.Empty<DesignTimeTreeNode>();
        }
    }
}
