// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Binding
{
    /// <summary>Marks a DotVVM property that can be set on any control (Type.Property).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class AttachedPropertyAttribute : Attribute
    {
    }

    /// <summary>The children get a fixed data context type.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class ConstantDataContextChangeAttribute : DataContextChangeAttribute
    {
        public Type Type { get; }

        public override int Order { get; }

        public ConstantDataContextChangeAttribute(Type type, int order = 0)
        {
            Type = type;
            Order = order;
        }

        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
            => new ResolvedTypeDescriptor(Type);

        public override Type GetChildDataContextType(Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null)
            => Type;
    }
}
