/*
 * A data-context-stack manipulation attribute that holds the exceptions raised while the real
 * attribute was being created. ChangeStackForChildren ignores its arguments and the frame factory
 * and always returns null, never a new stack.
 */
using DotVVM.Framework.Compilation.ControlTree;
using System;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DataContextStackManipulationError : DataContextStackManipulationAttribute
    {
        private readonly Exception[] attributeCreationErrors;

        public DataContextStackManipulationError(Exception[] attributeCreationErrors)
        {
            this.attributeCreationErrors = attributeCreationErrors;
        }

        public override IDataContextStack ChangeStackForChildren(
            IDataContextStack original,
            IAbstractControl control,
            IPropertyDescriptor property,
            Func<IDataContextStack, ITypeDescriptor, IDataContextStack> createNewFrame)
        {
            return null;
        }
    }
}
