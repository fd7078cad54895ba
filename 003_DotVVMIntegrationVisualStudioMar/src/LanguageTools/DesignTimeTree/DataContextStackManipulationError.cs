/*
 * Stands in for a data-context stack manipulation attribute and keeps the exceptions passed to its
 * constructor. Its design-time overload produces no changed stack for child controls, and its
 * runtime overload throws NotImplementedDotvvmFunctionException.
 */
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.Common.Exceptions;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextStackManipulationError : DataContextStackManipulationAttribute
    {
        private readonly Exception[] attributeCreationErrors;

        public DataContextStackManipulationError(
            Exception[] attributeCreationErrors)
        {
            this.attributeCreationErrors = attributeCreationErrors;
        }
        /// <summary>
        /// Null means no changed stack is produced for the children, and the createNewFrame
        /// callback is never invoked.
        /// </summary>
        public override IDataContextStack ChangeStackForChildren(IDataContextStack original, IAbstractControl control, IPropertyDescriptor property, Func<IDataContextStack, ITypeDescriptor, IDataContextStack> createNewFrame)
        {
            return null;
        }

        public override DataContextStack ChangeStackForChildren(DataContextStack original, DotvvmBindableObject obj,
            DotvvmProperty property, Func<DataContextStack, Type, DataContextStack> createNewFrame)
        {
            throw new NotImplementedDotvvmFunctionException();
        }
    }
}
