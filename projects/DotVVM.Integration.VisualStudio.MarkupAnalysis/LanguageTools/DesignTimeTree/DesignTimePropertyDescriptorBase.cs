/*
 * Base for single and group property descriptors; it passes every construction argument to
 * DesignTimeControlAttributeDescriptor and adds members derived from the declaring type and the
 * property type.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public abstract class DesignTimePropertyDescriptorBase : DesignTimeControlAttributeDescriptor, IPropertyDescriptor
    {
        /// <summary>
        /// True when the property's type is assignable to IBinding, meaning the property holds a
        /// binding object.
        /// </summary>
        public bool IsBindingProperty => PropertyType.IsAssignableTo(typeof(IBinding));
        /// <summary>
        /// For example, declaring type Button and name Text give Button.Text; a group member gives
        /// names such as Button.Attributes:class.
        /// </summary>
        public string FullName => DeclaringType.Name + "." + Name;
        /// <summary>
        /// Read from the symbol of PropertyType.
        /// </summary>
        public bool IsVirtual => PropertyType.Symbol.IsVirtual;

        protected DesignTimePropertyDescriptorBase(string name, DesignTimeTypeDescriptor declaringType, DesignTimeTypeDescriptor propertyType, MarkupOptionsAttribute markupOptions, DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute, AttachedPropertyAttribute attachedPropertyAttribute, System.ObsoleteAttribute obsoleteAttribute, IFieldSymbol roslynFieldSymbol, IPropertySymbol roslynPropertySymbol)
            : base(name, declaringType, propertyType, markupOptions, dataContextChangeAttributes, dataContextManipulationAttribute, attachedPropertyAttribute, obsoleteAttribute, roslynFieldSymbol, roslynPropertySymbol)
        {
        }
    }
}
