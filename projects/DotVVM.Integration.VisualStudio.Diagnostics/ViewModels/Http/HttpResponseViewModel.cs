/*
 * Response-side HTTP view: status, duration and size alongside the categorized headers.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http
{
    public class HttpResponseViewModel : BaseHttpViewModel
    {
        public int Status { get; set; }

        public int Duration { get; set; }

        public long Size { get; set; }
    }
}
