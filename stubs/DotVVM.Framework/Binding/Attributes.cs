// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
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

    /// <summary>
    /// The children get the item type of the collection the control's DataSource holds (a control that repeats its
    /// content for each item).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class DataSourceItemDataContextChangeAttribute : DataContextChangeAttribute
    {
        public override int Order { get; }

        public DataSourceItemDataContextChangeAttribute(int order = 0)
        {
            Order = order;
        }

        public override ITypeDescriptor GetChildDataContextType(ITypeDescriptor dataContext, IDataContextStack controlContextStack, IAbstractControl control, IPropertyDescriptor property = null)
        {
            var dataSource = control.PropertyNames.FirstOrDefault(p => p.Name == "DataSource");
            return dataSource != null && control.TryGetProperty(dataSource, out var setter) && setter is IAbstractPropertyBinding binding
                ? binding.Binding.ResultType?.TryGetArrayElementOrIEnumerableType()
                : null;
        }

        public override Type GetChildDataContextType(Type dataContext, DataContextStack controlContextStack, DotvvmBindableObject control, DotvvmProperty property = null)
            => control.GetType().GetProperty("DataSource")?.GetValue(control)?.GetType().GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
    }
}
