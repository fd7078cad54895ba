/*
 * Design-time leaf node for a property set to a plain value. Value is stored as given, and the
 * node has no children.
 */
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Visitors;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public class DesignTimePropertyValue : DesignTimePropertySetter, IAbstractPropertyValue
    {
        public object Value { get; }

        public DesignTimePropertyValue(DothtmlNode node, DesignTimePropertyDescriptorBase property, object value) : base(node, property)
        {
            Value = value;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyValue(this);
        }

        /// <summary>
        /// Nothing to visit: a value setter has nothing below it, which matches the empty
        /// GetChildren.
        /// </summary>
        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Enumerable.Empty<DesignTimeTreeNode>();
        }
    }
}
