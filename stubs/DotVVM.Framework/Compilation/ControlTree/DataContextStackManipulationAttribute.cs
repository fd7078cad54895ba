// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>Rebuilds the whole data context stack for a control's children.</summary>
    public abstract class DataContextStackManipulationAttribute : Attribute
    {
        public abstract IDataContextStack ChangeStackForChildren(IDataContextStack original, IAbstractControl control, IPropertyDescriptor property, Func<IDataContextStack, ITypeDescriptor, IDataContextStack> createNewFrame);

        public abstract DataContextStack ChangeStackForChildren(DataContextStack original, DotvvmBindableObject obj, DotvvmProperty property, Func<DataContextStack, Type, DataContextStack> createNewFrame);
    }
}
