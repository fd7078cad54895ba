/*
 * Abstract base for nodes that set a property on a control. It stores the design-time property
 * descriptor, exposes it through the framework interface, and refuses a null descriptor when
 * built.
 */
using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes
{
    public abstract class DesignTimePropertySetter : DesignTimeTreeNode, IAbstractPropertySetter
    {
        public DesignTimePropertyDescriptorBase Property { get; }

        IPropertyDescriptor IAbstractPropertySetter.Property => Property;

        public DesignTimePropertySetter(DothtmlNode node, DesignTimePropertyDescriptorBase property) : base(node)
        {
            this.Property = property ?? throw new ArgumentNullException(nameof(property));
        }
    }
}
