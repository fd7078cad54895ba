// Stand-in for Caliburn.Micro's WPF ViewLocator (not served by NuGet): the naming convention
// "...ViewModels.XyzViewModel" -> "...Views.XyzView", looked up in the model's assembly and created through IoC.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Caliburn.Micro
{
    public static class ViewLocator
    {
        public static string GetViewTypeName(Type modelType)
        {
            var name = modelType.FullName.Replace(".ViewModels.", ".Views.");
            return name.EndsWith("ViewModel") ? name.Substring(0, name.Length - "Model".Length) : name;
        }

        public static UIElement LocateForModel(object model, object context = null)
        {
            if (model is IViewAware viewAware && viewAware.GetView(context) is UIElement existing && !(existing is Window))
                return existing;

            var viewTypeName = GetViewTypeName(model.GetType());
            var viewType = model.GetType().Assembly.GetType(viewTypeName);
            if (viewType == null)
                return new TextBlock { Text = $"Cannot find view for {model.GetType()}." };

            return (UIElement)IoC.GetInstance(viewType, null);
        }
    }
}
