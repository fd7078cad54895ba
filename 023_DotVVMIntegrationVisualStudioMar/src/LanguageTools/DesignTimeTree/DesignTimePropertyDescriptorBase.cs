/*
 * Shared base for design-time property descriptors, both ordinary properties and group members. It
 * adds binding, naming and virtual checks to the control attribute descriptor and exposes the
 * result as a DotVVM property descriptor.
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
        public bool IsBindingProperty => PropertyType.IsAssignableTo(typeof(IBinding));

        /// <summary>
        /// Built from simple names without namespaces: property Text on type Button gives
        /// Button.Text.
        /// </summary>
        public string FullName => DeclaringType.Name + '.' + Name;

        public bool IsVirtual => PropertyType.Symbol.IsVirtual;

        /// <summary>
        /// The constructor only forwards its arguments, so all state lives in the base class.
        /// </summary>
        protected DesignTimePropertyDescriptorBase(string name, DesignTimeTypeDescriptor declaringType, DesignTimeTypeDescriptor propertyType,
            MarkupOptionsAttribute markupOptions, DataContextChangeAttribute[] dataContextChangeAttributes,
            DataContextStackManipulationAttribute dataContextManipulationAttribute, AttachedPropertyAttribute attachedPropertyAttribute, 
            IFieldSymbol roslynFieldSymbol, IPropertySymbol roslynPropertySymbol) 
            : base(name, declaringType, propertyType, markupOptions, dataContextChangeAttributes, dataContextManipulationAttribute, 
                attachedPropertyAttribute, roslynFieldSymbol, roslynPropertySymbol)
        {
        }
    }
}
