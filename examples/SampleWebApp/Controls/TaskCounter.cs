/*
 * A markup control with one bindable integer, Count, registered as a DotvvmProperty that defaults
 * to zero and is stored through GetValue and SetValue.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Controls;

namespace SampleWebApp.Controls
{
    public class TaskCounter : DotvvmMarkupControl
    {
        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        public static readonly DotvvmProperty CountProperty
            = DotvvmProperty.Register<int, TaskCounter>(c => c.Count, 0);
    }
}
