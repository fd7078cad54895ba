using DotVVM.Framework.Binding;
using DotVVM.Framework.Controls;

namespace SampleWebApp.Controls
{
    public class TaskCounter : DotvvmMarkupControl
    {
        public int Count { get; set; }

        public static readonly DotvvmProperty CountProperty
            = DotvvmProperty.Register<int, TaskCounter>(c => c.Count, 0);
    }
}
