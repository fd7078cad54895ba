/*
 * A leaf property setter node that carries a plain value rather than controls. Visitors see it
 * through VisitPropertyValue, and it reports no children, so both AcceptChildren and GetChildren
 * end traversal here.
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
        /// <summary>
        /// Typed as object because the kind of value depends on the property; it is stored as
        /// given, null included, with no check against the property type.
        /// </summary>
        public object Value { get; }

        public DesignTimePropertyValue(DothtmlNode node, DesignTimePropertyDescriptorBase property, object value) : base(node, property)
        {
            this.Value = value;
        }

        public override void Accept(IDesignTimeTreeVisitor visitor)
        {
            visitor.VisitPropertyValue(this);
        }

        public override void AcceptChildren(IDesignTimeTreeVisitor visitor)
        {
            //do nothing
        }

        public override IEnumerable<DesignTimeTreeNode> GetChildren()
        {
            return Enumerable.Empty<DesignTimeTreeNode>();
        }
    }
}
