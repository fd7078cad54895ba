/*
 * Base for property descriptors. It adds binding, full-name and virtual flags on top of the shared
 * attribute descriptor. One constructor reads Roslyn attributes, and the other accepts attribute
 * objects and type descriptors that are already resolved, which group members use to copy their
 * group's data.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Controls;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    public abstract class DesignTimePropertyDescriptorBase : DesignTimeControlAttributeDescriptor, IPropertyDescriptor {
        public bool IsBindingProperty { get {
                // True when the property's type can be assigned to IBinding.
                return PropertyType.IsAssignableTo(typeof(IBinding));
            } }
        public string FullName { get {
                // Yields for example "TextBox.Text" from the declaring type's simple name.
                // Property descriptor equality and hashing depend on this string.
                return $"{DeclaringType.Name}.{Name}";
            } }
        public bool IsVirtual { get {
                return PropertyType.Symbol.IsVirtual;
            } }
        protected DesignTimePropertyDescriptorBase(string name, ImmutableArray<AttributeData> attributes, ITypeSymbol propertyType, ITypeSymbol declaringType) : base(name, attributes, propertyType, declaringType) {
        }
        protected DesignTimePropertyDescriptorBase(string name, DataContextChangeAttribute[] dccas, DataContextStackManipulationAttribute dcsma, MarkupOptionsAttribute moa, DesignTimeTypeDescriptor propertyType, DesignTimeTypeDescriptor declaringType) : base(name, dccas, dcsma, moa, propertyType, declaringType) {
        }
    }
}
