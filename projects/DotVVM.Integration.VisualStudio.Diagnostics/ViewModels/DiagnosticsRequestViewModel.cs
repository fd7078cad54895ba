namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using DotVVM.Framework.Diagnostics.Models;
    using DotVVM.Integration.VisualStudio.Diagnostics.Services;
    using DotVVM.Integration.VisualStudio.Diagnostics.Storage;
    using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.Http;
    using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels.ViewModel;

    /// <summary>
    /// One tab of the tool window: a received request with its headers by category, the browser,
    /// the request and response view models and the exception.
    /// </summary>
    public class DiagnosticsRequestViewModel : BaseViewModel
    {
        private const string UserAgentHeader = "User-Agent";

        private readonly DiagnosticsInformation information;

        public DiagnosticsRequestViewModel(DiagnosticsInformation information, IBrowserIdentificationService browserIdentificationService, ITemporaryStorage storage)
        {
            this.information = information;

            Request = new HttpRequestViewModel
            {
                Url = information.Url,
                RequestType = information.RequestType,
                HeaderCategories = SortToCategories(information.RequestHeaders),
            };
            Response = new HttpResponseViewModel
            {
                Status = information.Status,
                Duration = information.Duration,
                Size = information.Size,
                HeaderCategories = SortToCategories(information.ResponseHeaders),
            };

            var userAgent = information.RequestHeaders?.FirstOrDefault(h => h.Key == UserAgentHeader)?.Value;
            BrowserName = browserIdentificationService.GetBrowserName(userAgent ?? string.Empty);

            RequestViewModel = new ViewModelInfoViewModel(storage);
            ResponseViewModel = new ViewModelInfoViewModel(storage);
            Exception = new ExceptionViewModel(storage);
        }

        public HttpRequestViewModel Request { get; }

        public HttpResponseViewModel Response { get; }

        public string BrowserName { get; }

        public ViewModelInfoViewModel RequestViewModel { get; }

        public ViewModelInfoViewModel ResponseViewModel { get; }

        public ExceptionViewModel Exception { get; }

        /// <summary>
        /// This request as the single row of the tab's summary list.
        /// </summary>
        public IEnumerable<DiagnosticsRequestViewModel> Summary => new[] { this };

        /// <summary>
        /// Parses the view models and writes them and the exception to temporary files. Parts the
        /// report does not carry (e.g. no request view model on a GET) stay empty.
        /// </summary>
        public async Task LoadAsync()
        {
            if (!string.IsNullOrEmpty(information.RequestViewModelJson))
            {
                await RequestViewModel.SetViewModelJson(information.RequestViewModelJson);
            }

            if (!string.IsNullOrEmpty(information.ResponseViewModelJson))
            {
                await ResponseViewModel.SetViewModelJson(information.ResponseViewModelJson);
            }

            if (!string.IsNullOrEmpty(information.Exception))
            {
                await Exception.SetExceptionText(information.Exception);
            }
        }

        /// <summary>
        /// The categorizer removes the headers it sorts from the list it gets, so it gets a copy.
        /// </summary>
        private static ObservableCollection<HttpHeaderCategory> SortToCategories(IEnumerable<HttpHeaderItem> headers)
        {
            var categorizer = new HttpHeaderCategorizer();
            return new ObservableCollection<HttpHeaderCategory>(categorizer.SortToCategories(headers?.ToList() ?? new List<HttpHeaderItem>()));
        }
    }
}
