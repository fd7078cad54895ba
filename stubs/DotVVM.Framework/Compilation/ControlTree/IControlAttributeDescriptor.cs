// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>Something a control accepts in markup: a property or a property group.</summary>
    public interface IControlAttributeDescriptor
    {
        string Name { get; }
        ITypeDescriptor DeclaringType { get; }
        ITypeDescriptor PropertyType { get; }
        MarkupOptionsAttribute MarkupOptions { get; }
        DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }
        ObsoleteAttribute ObsoleteAttribute { get; }
    }

    public interface IPropertyDescriptor : IControlAttributeDescriptor
    {
        bool IsBindingProperty { get; }
        string FullName { get; }
        bool IsVirtual { get; }
        IPropertyDescriptor OwningCapability { get; }
        IEnumerable<IPropertyDescriptor> UsedInCapabilities { get; }
    }

    public interface IPropertyGroupDescriptor : IControlAttributeDescriptor
    {
        string[] Prefixes { get; }
        ITypeDescriptor CollectionType { get; }
        IPropertyDescriptor GetDotvvmProperty(string name);
    }
}
