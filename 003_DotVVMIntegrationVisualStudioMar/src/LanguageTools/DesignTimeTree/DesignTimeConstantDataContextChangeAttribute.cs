/*
 * A data-context change attribute that gives child controls one fixed Roslyn type, whatever the
 * parent data context, control or property. Its runtime overload returns null.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeConstantDataContextChangeAttribute : DataContextChangeAttribute
    {
        protected INamedTypeSymbol type;
        /// <summary>
        /// Set only by the constructor; it defaults to 0.
        /// </summary>
        public override int Order { get; }
        public DesignTimeConstantDataContextChangeAttribute(INamedTypeSymbol type, int order = 0)
        {
            this.type = type;
            this.Order = order;
        }
        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
        {
            // A new descriptor wrapping the stored symbol is created on every call.
            return new DesignTimeTypeDescriptor(type);
        }

        public override Type GetChildDataContextType(Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null)
        {
            return null;
        }
    }
}
