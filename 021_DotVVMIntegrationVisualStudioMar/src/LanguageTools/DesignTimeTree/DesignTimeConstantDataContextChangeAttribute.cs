/*
 * Data-context change attribute that switches the child data context to one fixed Roslyn type
 * symbol, with its order set at construction.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeConstantDataContextChangeAttribute : DataContextChangeAttribute
    {
        protected INamedTypeSymbol type;

        public override int Order { get; }

        public DesignTimeConstantDataContextChangeAttribute(INamedTypeSymbol type, int order = 0)
        {
            this.type = type;
            Order = order;
        }

        /// <summary>
        /// Ignores every argument and always returns a descriptor for the stored symbol.
        /// </summary>
        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
        {
            return new DesignTimeTypeDescriptor(type);
        }
    }
}
