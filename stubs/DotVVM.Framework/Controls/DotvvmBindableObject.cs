// Stand-in for DotVVM.Framework, written from this project's calls only.
using DotVVM.Framework.Binding;

namespace DotVVM.Framework.Controls
{
    /// <summary>Base of everything that has DotVVM properties.</summary>
    public abstract class DotvvmBindableObject
    {
        public static readonly DotvvmProperty DataContextProperty = DotvvmProperty.Register<object, DotvvmBindableObject>(c => c.DataContext, null);

        public object DataContext { get; set; }
    }
}
