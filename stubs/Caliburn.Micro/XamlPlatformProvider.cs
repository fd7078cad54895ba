// Stand-in for Caliburn.Micro's WPF XamlPlatformProvider (not served by NuGet): Core's Screen.TryCloseAsync
// asks the platform provider how to close a view; here that closes the WPF window holding the view.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Caliburn.Micro
{
    public class XamlPlatformProvider : DefaultPlatformProvider
    {
        public override Func<CancellationToken, Task> GetViewCloseAction(object viewModel, ICollection<object> views, bool? dialogResult)
        {
            return ct =>
            {
                foreach (var window in views.OfType<DependencyObject>().Select(v => v as Window ?? Window.GetWindow(v)).Where(w => w != null).Distinct().ToList())
                    window.Close();
                return Task.CompletedTask;
            };
        }
    }
}
