// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using DotVVM.Framework.Binding;

namespace DotVVM.Framework.Controls
{
    /// <summary>Base of everything that has DotVVM properties.</summary>
    public abstract class DotvvmBindableObject
    {
        public static readonly DotvvmProperty DataContextProperty = DotvvmProperty.Register<object, DotvvmBindableObject>(c => c.DataContext, null);

        private readonly Dictionary<DotvvmProperty, object> values = new Dictionary<DotvvmProperty, object>();

        public object DataContext { get; set; }

        /// <summary>The value set for the property on this object, else the property's default (a web project's controls read their properties so).</summary>
        public object GetValue(DotvvmProperty property) => values.TryGetValue(property, out var value) ? value : property.DefaultValue;

        /// <summary>The value of the property as its type (an extracted control's code-behind reads its properties so).</summary>
        public T GetValue<T>(DotvvmProperty property) => (T)GetValue(property);

        public void SetValue(DotvvmProperty property, object value) => values[property] = value;
    }
}
