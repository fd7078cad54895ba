/*
 * A data-context-change attribute that holds the exceptions raised while the real attribute was
 * being created. GetChildDataContextType ignores every argument and always returns null, so no
 * child data context type is produced.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.Attributes;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using System;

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
        /// Never assigned, so it stays 0.
        /// </summary>
        public override int Order { get; }

        public override ITypeDescriptor GetChildDataContextType(
            ITypeDescriptor dataContext,
            IDataContextStack controlContextStack,
            IAbstractControl control,
            IPropertyDescriptor property = null)
        {
            return null;
        }
    }
}
