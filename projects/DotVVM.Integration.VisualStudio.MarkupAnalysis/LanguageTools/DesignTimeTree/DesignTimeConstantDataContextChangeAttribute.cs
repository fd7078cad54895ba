using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Attribute which changes the data context type for a control or property to specified type.
    /// </summary>
    public class DesignTimeConstantDataContextChangeAttribute : DataContextChangeAttribute
    {
        /// <summary>
        /// Order is fixed when the attribute is constructed; it defaults to 0.
        /// </summary>
        public override int Order { get; }

        /// <summary>
        /// Constructs the attribute with a specified type.
        /// </summary>
        public DesignTimeConstantDataContextChangeAttribute(INamedTypeSymbol type, int order = 0)
        {
            this.type = type;
            Order = order;
        }

        protected INamedTypeSymbol type;

        /// <summary>
        /// Gets the new data context
        /// </summary>
        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
        {
            // The data context and the control are ignored; the children always get the configured
            // type.
            return new DesignTimeTypeDescriptor(type);
        }

        public override System.Type GetChildDataContextType(System.Type dataContext, DotVVM.Framework.Compilation.ControlTree.DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null)
        {
            // The runtime overload has no Roslyn type to return, so it always gives null.
            return default;
        }
    }
}
