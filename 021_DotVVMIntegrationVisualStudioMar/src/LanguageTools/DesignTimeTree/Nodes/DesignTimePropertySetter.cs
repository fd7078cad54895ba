/*
 * Common base for design-time property setters. It pairs the markup node with a required property
 * descriptor and exposes that descriptor through the framework's setter interface.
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
            // A null descriptor is rejected before any subclass constructor body runs.
            if (property == null) throw new ArgumentNullException(nameof(property));
            Property = property;
        }
    }
}
