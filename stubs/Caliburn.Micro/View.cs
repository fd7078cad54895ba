// Stand-in for Caliburn.Micro's WPF View.Model attached property (not served by NuGet): a ContentControl
// shows the view located for the model it is given, bound to that model.
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.RegisterAttached("Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host))
                return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }

            // A view model shown again gets its existing view back, already bound.
            var view = ViewLocator.LocateForModel(e.NewValue);
            if (!(view is FrameworkElement element) || element.DataContext != e.NewValue)
                ViewModelBinder.Bind(e.NewValue, view);
            host.Content = view;
        }
    }
}
