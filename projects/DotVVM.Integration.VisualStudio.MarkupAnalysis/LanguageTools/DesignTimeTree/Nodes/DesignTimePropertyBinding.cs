/*
 * Wraps a binding assigned to a control property, so it sits in the design-time tree between the
 * property setter and its binding node. The constructor sets the binding's Parent. Visitor
 * traversal and GetChildren each descend into that single binding.
 */
using System;
using System.Collections.Generic;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyBinding : DesignTimePropertySetter, IAbstractPropertyBinding
    {
        public DesignTimeBinding Binding { get; }
        IAbstractBinding IAbstractPropertyBinding.Binding => Binding;

        public DesignTimePropertyBinding(DotVVM.Framework.Compilation.Parser.Dothtml.Parser.DothtmlNode node, DesignTimePropertyDescriptorBase property, DesignTimeBinding binding) : base(node, property)
        {
            Binding = binding;
            // Links the child back to this setter, keeping upward navigation consistent with
            // GetChildren.
            binding.Parent = this;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyBinding(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            Binding?.Accept(visitor);
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            if (Binding != null) return new[] { Binding };
            return Array.Empty<DesignTimeTreeNode>();
        }
    }
}
