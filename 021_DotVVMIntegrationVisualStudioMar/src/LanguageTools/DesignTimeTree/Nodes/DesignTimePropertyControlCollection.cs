/*
 * Design-time tree node for a property holding a list of controls. It parents every control,
 * searches them in order for the one covering a cursor, and walks them in list order for visitors
 * and child enumeration.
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
            Controls = controls;
            // Each control gets this setter as Parent.
            controls.ForEach(c => { c.Parent = this; });
        }

        public DesignTimeContentNode FindControl(int cursorPosition)
        {
            // Controls are checked in list order. The first whose range contains the cursor is
            // searched and its result returned, even if null, without trying later ones.
            foreach (var control in Controls)
            {
                if (DesignTimeTreeUtils.ContainsPositionIncludingContent(control.DothtmlNode, cursorPosition))
                {
                    return control.FindControl(cursorPosition);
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
            // Visits controls in list order.
            foreach (var control in Controls)
            {
                control.Accept(visitor);
            }
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Returns the list itself, not a copy.
            return Controls;
        }
    }
}
