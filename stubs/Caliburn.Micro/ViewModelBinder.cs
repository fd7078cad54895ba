// Stand-in for Caliburn.Micro's WPF ViewModelBinder (not served by NuGet): sets the DataContext and
// applies the name conventions to the view's x:Name elements - a Button named like a method calls it
// (enabled by a Can<Name> property), an element named like a property is bound to it - then attaches the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class ViewModelBinder
    {
        public static void Bind(object viewModel, DependencyObject view, object context = null)
        {
            if (view is FrameworkElement element)
            {
                element.DataContext = viewModel;
                foreach (var named in GetNamedElements(element))
                    ApplyConventions(viewModel, named.Key, named.Value);
            }

            if (viewModel is IViewAware viewAware)
                viewAware.AttachView(view, context);
        }

        private static IEnumerable<KeyValuePair<string, object>> GetNamedElements(FrameworkElement element)
        {
            return NameScope.GetNameScope(element) is IEnumerable<KeyValuePair<string, object>> scope
                ? scope.ToList()
                : Enumerable.Empty<KeyValuePair<string, object>>();
        }

        private static void ApplyConventions(object viewModel, string name, object element)
        {
            var type = viewModel.GetType();
            // Only a ButtonBase with a public parameterless method is wired here. Caliburn.Micro
            // wires any element that has a default trigger and also matches methods that take
            // parameters.
            var method = type.GetMethod(name, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
            if (element is ButtonBase button && method != null)
            {
                button.Click += (s, e) => Invoke(viewModel, method);
                if (type.GetProperty("Can" + name) != null)
                    button.SetBinding(UIElement.IsEnabledProperty, "Can" + name);
                return;
            }

            // Names are matched to top-level properties only, whereas Caliburn.Micro also reads
            // underscores in a name as a property path.
            var property = type.GetProperty(name);
            if (property == null || !(element is DependencyObject target))
                return;

            var targetProperty = GetDefaultProperty(target);
            if (targetProperty == View.ModelProperty)
                BindingOperations.SetBinding(target, View.ModelProperty, new Binding(name));
            else if (targetProperty != null && BindingOperations.GetBindingBase(target, targetProperty) == null)
                BindingOperations.SetBinding(target, targetProperty, new Binding(name) { Mode = property.CanWrite ? BindingMode.TwoWay : BindingMode.OneWay });
        }

        private static DependencyProperty GetDefaultProperty(DependencyObject element)
        {
            switch (element)
            {
                case ToggleButton _: return ToggleButton.IsCheckedProperty;
                case ContentControl _: return View.ModelProperty;
                case ItemsControl _: return ItemsControl.ItemsSourceProperty;
                case TextBox _: return TextBox.TextProperty;
                case TextBlock _: return TextBlock.TextProperty;
                case RangeBase _: return RangeBase.ValueProperty;
                default: return null;
            }
        }

        private static async void Invoke(object viewModel, MethodInfo method)
        {
            if (method.Invoke(viewModel, null) is Task task)
                await task;
        }
    }
}
