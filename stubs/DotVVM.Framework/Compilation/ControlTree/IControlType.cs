// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using DotVVM.Framework.Binding;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>A control class (or markup control file) that can appear in markup.</summary>
    public interface IControlType
    {
        ITypeDescriptor Type { get; }
        string VirtualPath { get; }
        ITypeDescriptor DataContextRequirement { get; }
        string PrimaryName { get; }
        string[] AlternativeNames { get; }
    }

    /// <summary>What the resolver knows about a control: its type and the properties it accepts.</summary>
    public interface IControlResolverMetadata
    {
        ITypeDescriptor Type { get; }
        string Name { get; }
        bool HasHtmlAttributesCollection { get; }
        bool IsContentAllowed { get; }
        IPropertyDescriptor DefaultContentProperty { get; }
        DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }
        IEnumerable<IPropertyDescriptor> AllProperties { get; }
        IEnumerable<PropertyGroupMatcher> PropertyGroups { get; }
    }
}
