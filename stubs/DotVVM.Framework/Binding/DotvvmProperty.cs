// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Controls;

namespace DotVVM.Framework.Binding
{
    /// <summary>
    /// A property registered on a control class (static field "{Name}Property").
    /// FullName is "DeclaringType.Name" + "." + Name, the form the design-time descriptors use too.
    /// </summary>
    public class DotvvmProperty : IPropertyDescriptor
    {
        public string Name { get; }
        public Type DeclaringType { get; }
        public Type PropertyType { get; }
        public PropertyInfo PropertyInfo { get; }
        public object DefaultValue { get; }
        public MarkupOptionsAttribute MarkupOptions { get; }
        public string FullName => DeclaringType.Name + "." + Name;

        DotvvmProperty(string name, Type declaringType, Type propertyType, object defaultValue)
        {
            Name = name;
            DeclaringType = declaringType;
            PropertyType = propertyType;
            DefaultValue = defaultValue;
            PropertyInfo = declaringType.GetProperty(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            MarkupOptions = PropertyInfo?.GetCustomAttribute<MarkupOptionsAttribute>() ?? new MarkupOptionsAttribute();
        }

        /// <summary>Registers a property named after the CLR property the expression points at.</summary>
        public static DotvvmProperty Register<TPropertyType, TDeclaringType>(Expression<Func<TDeclaringType, object>> propertyName, TPropertyType defaultValue = default)
        {
            var body = propertyName.Body is UnaryExpression u ? u.Operand : propertyName.Body;
            var name = ((MemberExpression)body).Member.Name;
            // Nothing is recorded here: no list of registered properties is kept and registering
            // the same name twice is not rejected, both of which DotVVM's Register does;
            // ControlMetadata finds properties through the static fields instead.
            return new DotvvmProperty(name, typeof(TDeclaringType), typeof(TPropertyType), defaultValue);
        }

        ITypeDescriptor IControlAttributeDescriptor.DeclaringType => new ResolvedTypeDescriptor(DeclaringType);
        ITypeDescriptor IControlAttributeDescriptor.PropertyType => new ResolvedTypeDescriptor(PropertyType);
        DataContextChangeAttribute[] IControlAttributeDescriptor.DataContextChangeAttributes =>
            PropertyInfo?.GetCustomAttributes<DataContextChangeAttribute>(true).ToArray() ?? new DataContextChangeAttribute[0];
        DataContextStackManipulationAttribute IControlAttributeDescriptor.DataContextManipulationAttribute => PropertyInfo?.GetCustomAttribute<DataContextStackManipulationAttribute>(true);
        ObsoleteAttribute IControlAttributeDescriptor.ObsoleteAttribute => PropertyInfo?.GetCustomAttribute<ObsoleteAttribute>(true);
        bool IPropertyDescriptor.IsBindingProperty => typeof(Expressions.IBinding).IsAssignableFrom(PropertyType);
        bool IPropertyDescriptor.IsVirtual => false;
        /// <summary>
        /// OwningCapability is always null and UsedInCapabilities always empty, so no property here
        /// belongs to a capability, which DotVVM's capability properties can.
        /// </summary>
        IPropertyDescriptor IPropertyDescriptor.OwningCapability => null;
        IEnumerable<IPropertyDescriptor> IPropertyDescriptor.UsedInCapabilities => new IPropertyDescriptor[0];

        public override string ToString() => FullName;
    }
}
