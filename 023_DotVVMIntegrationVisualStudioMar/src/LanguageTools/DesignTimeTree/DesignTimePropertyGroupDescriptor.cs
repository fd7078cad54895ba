/*
 * Describes a property group by adding its prefixes, collection type and group mode to the shared
 * control attribute data. Individual group members are produced on request, each as a descriptor
 * wrapping this group under a given name.
 */
using System.Diagnostics;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public sealed class DesignTimePropertyGroupDescriptor : DesignTimeControlAttributeDescriptor, IPropertyGroupDescriptor
    {
        public PropertyGroupMode PropertyGroupMode { get; }

        public ITypeDescriptor CollectionType { get; }

        public string[] Prefixes { get; }

        public DesignTimePropertyGroupDescriptor(string name, DesignTimeTypeDescriptor declaringType,
        DesignTimeTypeDescriptor propertyType, MarkupOptionsAttribute markupOptions,
        DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute,
        AttachedPropertyAttribute attachedPropertyAttribute, IFieldSymbol roslynFieldSymbol,
        IPropertySymbol roslynPropertySymbol, string[] prefixes, ITypeDescriptor collectionType, PropertyGroupMode propertyGroupMode) : base(
    name, declaringType, propertyType, markupOptions, dataContextChangeAttributes, dataContextManipulationAttribute, attachedPropertyAttribute, roslynFieldSymbol, roslynPropertySymbol)
        {
            Prefixes = prefixes;
            CollectionType = collectionType;
            PropertyGroupMode = propertyGroupMode;
        }

        /// <summary>
        /// Builds a new member descriptor on every call and does not check the name against the
        /// prefixes.
        /// </summary>
        public IPropertyDescriptor GetDotvvmProperty(string name) => new DesignTimeGroupPropertyDescriptor(name, this);

        /// <summary>
        /// Only the group's name is offered; the prefixes are not included here.
        /// </summary>
        public override string[] GetPossibleMarkupNames()
        {
            return new []{ Name };
        }
    }
}
