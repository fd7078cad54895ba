/*
 * Describes a control's property group at design time. It is an ordinary control attribute
 * descriptor that also stores the group's collection type and its prefixes. GetDotvvmProperty
 * builds a per-name member descriptor that keeps a link back to this group.
 */
using System.Diagnostics;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public sealed class DesignTimePropertyGroupDescriptor : DesignTimeControlAttributeDescriptor, IPropertyGroupDescriptor
    {
        public ITypeDescriptor CollectionType { get; }
        public string[] Prefixes { get; }

        public DesignTimePropertyGroupDescriptor(string name,
            DesignTimeTypeDescriptor declaringType,
            DesignTimeTypeDescriptor propertyType,
            Framework.Controls.MarkupOptionsAttribute markupOptions,
            Framework.Binding.DataContextChangeAttribute[] dataContextChangeAttributes,
            Framework.Compilation.ControlTree.DataContextStackManipulationAttribute dataContextManipulationAttribute,
            Framework.Binding.AttachedPropertyAttribute attachedPropertyAttribute,
            System.ObsoleteAttribute obsoleteAttribute,
            Microsoft.CodeAnalysis.IFieldSymbol roslynFieldSymbol,
            Microsoft.CodeAnalysis.IPropertySymbol roslynPropertySymbol,
            string[] prefixes,
            ITypeDescriptor collectionType)
            : base(name, declaringType, propertyType, markupOptions,
                  dataContextChangeAttributes, dataContextManipulationAttribute, attachedPropertyAttribute,
                  obsoleteAttribute, roslynFieldSymbol, roslynPropertySymbol)
        {
            this.Prefixes = prefixes;
            this.CollectionType = collectionType;
        }

        /// <summary>
        /// Each call builds a new descriptor, so two calls with the same name give two distinct
        /// objects, each referring back to this group.
        /// </summary>
        public IPropertyDescriptor GetDotvvmProperty(string name)
        {
            return new DesignTimeGroupPropertyDescriptor(name, this);
        }

        /// <summary>
        /// Returns a one-element array holding only Name; the stored Prefixes are not added to it.
        /// </summary>
        public override string[] GetPossibleMarkupNames()
        {
            return new[] { this.Name };
        }
    }
}
