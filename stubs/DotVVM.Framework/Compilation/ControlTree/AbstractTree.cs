// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;

namespace DotVVM.Framework.Compilation.ControlTree
{
    // The tree the control tree resolver builds through IAbstractTreeBuilder.

    public interface IAbstractTreeNode
    {
        DothtmlNode DothtmlNode { get; }
        IAbstractTreeNode Parent { get; }
        IAbstractTreeRoot TreeRoot { get; }
    }

    public interface IAbstractContentNode : IAbstractTreeNode
    {
        IEnumerable<IAbstractControl> Content { get; }
        IControlResolverMetadata Metadata { get; }
        IDataContextStack DataContextTypeStack { get; }
    }

    public interface IAbstractControl : IAbstractContentNode
    {
        IEnumerable<IPropertyDescriptor> PropertyNames { get; }
        IEnumerable<KeyValuePair<IPropertyDescriptor, IAbstractPropertySetter>> Properties { get; }
        bool TryGetProperty(IPropertyDescriptor property, out IAbstractPropertySetter value);
        object[] ConstructorParameters { get; set; }
    }

    public interface IAbstractTreeRoot : IAbstractControl
    {
        Dictionary<string, List<IAbstractDirective>> Directives { get; }
        string FileName { get; }
        IAbstractControlBuilderDescriptor MasterPage { get; }
    }

    public interface IAbstractBinding : IAbstractTreeNode
    {
        DothtmlBindingNode BindingNode { get; }
        Type BindingType { get; }
        string Value { get; }
        IDataContextStack DataContextTypeStack { get; }
        ITypeDescriptor ResultType { get; }
    }

    public interface IAbstractPropertySetter : IAbstractTreeNode
    {
        IPropertyDescriptor Property { get; }
    }

    public interface IAbstractPropertyBinding : IAbstractPropertySetter
    {
        IAbstractBinding Binding { get; }
    }

    public interface IAbstractPropertyControl : IAbstractPropertySetter
    {
        IAbstractControl Control { get; }
    }

    public interface IAbstractPropertyControlCollection : IAbstractPropertySetter
    {
        IEnumerable<IAbstractControl> Controls { get; }
    }

    public interface IAbstractPropertyTemplate : IAbstractPropertySetter
    {
        IEnumerable<IAbstractControl> Content { get; }
    }

    public interface IAbstractPropertyValue : IAbstractPropertySetter
    {
        object Value { get; }
    }

    public interface IAbstractDirective : IAbstractTreeNode
    {
        string Value { get; }
    }

    public interface IAbstractTypeSpecificationDirective : IAbstractDirective
    {
        ITypeDescriptor ResolvedType { get; }
    }

    public interface IAbstractBaseTypeDirective : IAbstractTypeSpecificationDirective
    {
        BindingParserNode NameSyntax { get; }
    }

    public interface IAbstractViewModelDirective : IAbstractTypeSpecificationDirective
    {
        BindingParserNode NameSyntax { get; }
    }

    public interface IAbstractImportDirective : IAbstractDirective
    {
        BindingParserNode NameSyntax { get; }
        BindingParserNode AliasSyntax { get; }
        bool IsNamespace { get; }
        bool IsType { get; }
        bool HasAlias { get; }
    }

    public interface IAbstractServiceInjectDirective : IAbstractDirective
    {
        SimpleNameBindingParserNode NameSyntax { get; }
        BindingParserNode TypeSyntax { get; }
        ITypeDescriptor Type { get; }
    }

    public interface IAbstractViewModuleDirective : IAbstractDirective
    {
        string ImportedResourceName { get; }
    }

    public interface IAbstractPropertyDeclarationDirective : IAbstractDirective
    {
        SimpleNameBindingParserNode NameSyntax { get; }
        TypeReferenceBindingParserNode PropertyTypeSyntax { get; }
        BindingParserNode InitializerSyntax { get; }
        ITypeDescriptor PropertyType { get; }
        ITypeDescriptor DeclaringType { get; }
        IList<IAbstractDirectiveAttributeReference> Attributes { get; }
    }

    public interface IAbstractDirectiveAttributeReference
    {
        IdentifierNameBindingParserNode NameSyntax { get; }
        TypeReferenceBindingParserNode TypeSyntax { get; }
        BindingParserNode Initializer { get; }
        ITypeDescriptor Type { get; }
    }

    /// <summary>A compiled page or master page, as the tree root refers to its master page.</summary>
    public interface IAbstractControlBuilderDescriptor
    {
        ITypeDescriptor DataContextType { get; }
        ITypeDescriptor ControlType { get; }
        string FileName { get; }
        IAbstractControlBuilderDescriptor MasterPage { get; }
        ImmutableArray<(string name, string value)> Directives { get; }
    }
}
