/*
 * Wraps, as a DataContextChangeAttribute, the exceptions handed to its constructor, and keeps them
 * in a private field. Its design-time overload gives no child data context type, and its runtime
 * overload throws, so only design-time resolution can call it without an exception.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Exceptions;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextChangeError : DataContextChangeAttribute
    {
        private readonly System.Exception[] attributeCreationErrors;

        /// <inheritdoc />
        public DataContextChangeError(params System.Exception[] attributeCreationErrors)
        {
            this.attributeCreationErrors = attributeCreationErrors;
        }

        public override int Order { get; }

        /// <inheritdoc />
        public override ITypeDescriptor GetChildDataContextType(
            ITypeDescriptor dataContext,
            IDataContextStack controlContextStack,
            IAbstractControl control,
            IPropertyDescriptor property = null)
        {
            // The design-time overload answers null rather than throwing, whatever context,
            // control or property it is given.
            return null;
        }

        /// <inheritdoc />
        public override System.Type GetChildDataContextType(System.Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null)
        {
            // Any call with runtime System.Type arguments ends here with an exception.
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
