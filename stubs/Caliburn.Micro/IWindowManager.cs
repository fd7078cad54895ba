// Stand-in for Caliburn.Micro's WPF IWindowManager (not served by NuGet): the two calls the installer makes.
using System.Collections.Generic;

namespace Caliburn.Micro
{
    public interface IWindowManager
    {
        bool? ShowDialog(object rootModel, object context = null, IDictionary<string, object> settings = null);

        void ShowWindow(object rootModel, object context = null, IDictionary<string, object> settings = null);
    }
}
