/*
 * Design-time tree node for a property whose value is a binding. It owns one DesignTimeBinding
 * child, links that child's Parent back to itself, and hands the child to visitors and tree walks.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyBinding : DesignTimePropertySetter, IAbstractPropertyBinding
    {
        public DesignTimeBinding Binding { get; }
        IAbstractBinding IAbstractPropertyBinding.Binding => Binding;

        public DesignTimePropertyBinding(DothtmlNode node, DesignTimePropertyDescriptorBase property, DesignTimeBinding binding) : base(node, property)
        {
            Binding = binding;
            // The binding must be non-null here. Its Parent link lets lookups from inside the
            // binding climb to this setter and on to the tree root.
            binding.Parent = this;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyBinding(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            // Only the binding is visited here; the setter itself is dispatched by Accept.
            Binding?.Accept(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            // Yields the single binding, or nothing when it is null.
            if (Binding != null)
                return new DesignTimeTreeNode[] { Binding };
            else
                return Enumerable.Empty<DesignTimeTreeNode>();
        }
    }
}
