/*
 * Holds a single control assigned as a property value and links it into the design-time tree with
 * a parent pointer. FindControl lets the owning control's hit-test descend into it. Visiting and
 * child enumeration each yield exactly that control.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyControl: DesignTimePropertySetter, IAbstractPropertyControl
    {
        public DesignTimeControl Control { get; }
        IAbstractControl IAbstractPropertyControl.Control => Control;

        public DesignTimePropertyControl(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode node, DesignTimePropertyDescriptorBase property, DesignTimeControl control) : base(node, property)
        {
            Control = control;
            control.Parent = this;
        }

        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            // Uses the range including the element's content, so a cursor inside the nested
            // control's body still reaches it. Returning null tells the owning control to try its
            // next property.
            if (DesignTimeTreeUtils.ContainsPositionIncludingContent(Control.DothtmlNode, cursorPosition))
                return Control.FindControl(cursorPosition);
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
            if (Control != null) return new[] { Control };
            return Array.Empty<DesignTimeTreeNode>();
        }
    }
}
