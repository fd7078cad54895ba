/*
 * Request-side HTTP view: the URL and request type alongside the categorized headers.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http
{
    using DotVVM.Framework.Diagnostics.Models;

    public class HttpRequestViewModel : BaseHttpViewModel
    {
        public string Url { get; set; }

        public RequestType RequestType { get; set; }
    }
}
