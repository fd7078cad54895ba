/*
 * Wraps, as a DataContextStackManipulationAttribute, the exceptions passed to its constructor. The
 * design-time overload returns null instead of a new stack. The runtime overload throws
 * NotImplementedDotvvmFunctionException, so only the design-time path can call it without an
 * exception.
 */
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Exceptions;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextStackManipulationError : DataContextStackManipulationAttribute
    {
        private readonly System.Exception[] attributeCreationErrors;

        /// <inheritdoc />
        public DataContextStackManipulationError(params System.Exception[] attributeCreationErrors)
        {
            this.attributeCreationErrors = attributeCreationErrors;
        }

        /// <inheritdoc />
        public override IDataContextStack ChangeStackForChildren(
            IDataContextStack original, 
            IAbstractControl control,
            IPropertyDescriptor property,
            System.Func<IDataContextStack, ITypeDescriptor, IDataContextStack> createNewFrame)
        {
            // The createNewFrame callback is never invoked, so no frame is added for the children
            // and the caller receives null.
            return null;
        }

        /// <inheritdoc />
        public override DataContextStack ChangeStackForChildren(
            DataContextStack original, 
            DotvvmBindableObject obj, 
            Framework.Binding.DotvvmProperty property,
            System.Func<DataContextStack, System.Type, DataContextStack> createNewFrame)
        {
            // The runtime DataContextStack overload always throws.
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
