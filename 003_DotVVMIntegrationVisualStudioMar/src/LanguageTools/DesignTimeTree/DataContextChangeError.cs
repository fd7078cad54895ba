/*
 * Stands in for a data-context change attribute and keeps the exceptions passed to its
 * constructor. At design time it reports no child data-context type, and its runtime overload is
 * not supported.
 */
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Exceptions;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextChangeError : DataContextChangeAttribute
    {
        private readonly Exception[] attributeCreationErrors;

        public DataContextChangeError(Exception[] attributeCreationErrors)
        {
            this.attributeCreationErrors = attributeCreationErrors;
        }

        /// <summary>
        /// There is no setter, so Order is always the default 0.
        /// </summary>
        public override int Order { get; }

        /// <summary>
        /// Returning null leaves children without a design-time data-context type instead of
        /// guessing one.
        /// </summary>
        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
        {
            return null;
        }

        /// <summary>
        /// Runtime resolution is not available here; calling this overload throws
        /// NotImplementedDotvvmFunctionException.
        /// </summary>
        public override Type GetChildDataContextType(Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control,
            DotvvmProperty property = null)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
