// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Binding
{
    /// <summary>Changes the data context type of a control's children (design-time and runtime form).</summary>
    public abstract class DataContextChangeAttribute : Attribute
    {
        public abstract int Order { get; }

        public abstract ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null);

        public abstract Type GetChildDataContextType(Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null);
    }
}
