/*
 * Shared base for request and response views, holding headers grouped into named categories.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http
{
    using System.Collections.ObjectModel;

    public class BaseHttpViewModel
    {
        public ObservableCollection<HttpHeaderCategory> HeaderCategories { get; set; }
    }
}
