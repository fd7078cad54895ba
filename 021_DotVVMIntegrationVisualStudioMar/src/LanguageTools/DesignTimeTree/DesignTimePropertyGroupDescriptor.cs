/*
 * Describes a property group: a family of markup attributes sharing the given prefixes, with each
 * member of type valueType. When built from a C# property, the group is a value collection whose
 * CollectionType wraps the property's type. When built from a static field, it is in
 * generated-property mode with no collection type. In that mode its name, attributes and companion
 * property are resolved with the "GroupDescriptor" suffix.
 */
using System;
using System.Diagnostics;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    [DebuggerDisplay("{debugView,nq}")]
    public sealed class DesignTimePropertyGroupDescriptor : DesignTimeControlAttributeDescriptor, IPropertyGroupDescriptor {
        public PropertyGroupMode PropertyGroupMode { get; }
        public ITypeDescriptor CollectionType { get; }
        public string[] Prefixes { get; }
        public DesignTimePropertyGroupDescriptor(IPropertySymbol property, string[] prefixes, ITypeSymbol valueType) : base(property.Name, property.GetAttributes(), valueType, property.ContainingType) {
            PropertyGroupMode = PropertyGroupMode.ValueCollection;
            CollectionType = new DesignTimeTypeDescriptor(property.Type);
            Prefixes = prefixes;
            RoslynPropertySymbol = property;
        }
        public DesignTimePropertyGroupDescriptor(IFieldSymbol field, string[] prefixes, ITypeSymbol valueType) : base(GetName(field, "GroupDescriptor"), GetAllApplicableAttributes(field, "GroupDescriptor"), valueType, field.ContainingType) {
            PropertyGroupMode = PropertyGroupMode.GeneratedDotvvmProperty;
            CollectionType = null;
            Prefixes = prefixes;
            RoslynFieldSymbol = field;
            RoslynPropertySymbol = GetAttachedProperty(field, "GroupDescriptor");
        }
        public IPropertyDescriptor GetDotvvmProperty(string name) {
            // Each call creates a new member descriptor, and nothing is cached. Members get the
            // group's name as a prefix and share its attributes and symbols.
            return new DesignTimeGroupPropertyDescriptor(name, this);
        }
    }
}
