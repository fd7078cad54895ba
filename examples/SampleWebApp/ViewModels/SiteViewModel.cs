/*
 * Base view model that holds the page title, with a default value.
 */
using DotVVM.Framework.ViewModel;

namespace SampleWebApp.ViewModels
{
    public class SiteViewModel : DotvvmViewModelBase
    {
        public string Title { get; set; } = "Sample tasks";
    }
}
