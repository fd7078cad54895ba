// Stand-in for Caliburn.Micro's WPF WindowManager (not served by NuGet): finds the view for a model,
// binds it, puts it in a Window, applies the settings by property name and activates the model.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public class WindowManager : IWindowManager
    {
        public bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, true, context, settings);
            return window.ShowDialog();
        }

        public void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null)
        {
            var window = CreateWindow(rootModel, false, context, settings);
            if (Application.Current != null && Application.Current.MainWindow == null)
                Application.Current.MainWindow = window;
            window.Show();
        }

        protected virtual Window CreateWindow(object rootModel, bool isDialog, object context, IDictionary<string, object> settings)
        {
            var view = ViewLocator.LocateForModel(rootModel, context);
            // A generated window here always starts centred on screen and gets no owner unless it
            // is shown as a dialog. Caliburn.Micro gives it the active window as owner and centres
            // it on that owner when one exists.
            var window = view as Window ?? new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen
            };

            if (rootModel is IHaveDisplayName && !(view is Window))
                window.SetBinding(Window.TitleProperty, nameof(IHaveDisplayName.DisplayName));

            if (isDialog)
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
                if (owner != null && owner != window)
                    window.Owner = owner;
            }

            window.DataContext = rootModel;
            ViewModelBinder.Bind(rootModel, view, context);

            foreach (var setting in settings ?? new Dictionary<string, object>())
                window.GetType().GetProperty(setting.Key)?.SetValue(window, setting.Value);

            if (rootModel is IActivate activate)
                _ = activate.ActivateAsync();
            if (rootModel is IDeactivate deactivate)
                window.Closed += (s, e) => _ = deactivate.DeactivateAsync(true);

            return window;
        }
    }
}
