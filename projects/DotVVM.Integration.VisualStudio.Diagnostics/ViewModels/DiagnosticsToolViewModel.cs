namespace DotVVM.Integration.VisualStudio.Diagnostics.ViewModels
{
    using System.Collections.ObjectModel;
    using System.Threading;
    using DotVVM.Integration.VisualStudio.Diagnostics.Messages;
    using DotVVM.Integration.VisualStudio.Diagnostics.Services;
    using DotVVM.Integration.VisualStudio.Diagnostics.Storage;

    /// <summary>
    /// Data context of the tool window: one tab per diagnostics report received through the
    /// messenger, the newest selected.
    /// </summary>
    public class DiagnosticsToolViewModel : BaseViewModel
    {
        private readonly IBrowserIdentificationService browserIdentificationService;
        private readonly ITemporaryStorage temporaryStorage;

        /// <summary>
        /// The context of the thread that built the window; reports arrive on thread-pool threads,
        /// and the tab list is changed only on this context.
        /// </summary>
        private readonly SynchronizationContext uiContext;

        private DiagnosticsRequestViewModel selectedRequest;

        public DiagnosticsToolViewModel(IMessengerService messenger, IBrowserIdentificationService browserIdentificationService, ITemporaryStorage temporaryStorage)
        {
            this.browserIdentificationService = browserIdentificationService;
            this.temporaryStorage = temporaryStorage;
            uiContext = SynchronizationContext.Current;

            messenger.Register<DiagnosticsInformationReceivedMessage>(OnDiagnosticsInformationReceived);
        }

        public ObservableCollection<DiagnosticsRequestViewModel> Requests { get; } = new ObservableCollection<DiagnosticsRequestViewModel>();

        public bool HasRequests => Requests.Count > 0;

        public DiagnosticsRequestViewModel SelectedRequest
        {
            get
            {
                return selectedRequest;
            }

            set
            {
                if (selectedRequest == value)
                    return;

                selectedRequest = value;
                NotifyPropertyChanged("SelectedRequest");
            }
        }

        /// <summary>
        /// An empty report carries no information and adds no tab. The tab is loaded before it is
        /// added, so its views find the files already written.
        /// </summary>
        private void OnDiagnosticsInformationReceived(DiagnosticsInformationReceivedMessage message)
        {
            if (message.DiagnosticsInformation == null)
            {
                return;
            }

            var request = new DiagnosticsRequestViewModel(message.DiagnosticsInformation, browserIdentificationService, temporaryStorage);
            request.LoadAsync().GetAwaiter().GetResult();

            if (uiContext != null)
            {
                uiContext.Post(_ => AddRequest(request), null);
            }
            else
            {
                AddRequest(request);
            }
        }

        private void AddRequest(DiagnosticsRequestViewModel request)
        {
            Requests.Add(request);
            SelectedRequest = request;
            NotifyPropertyChanged("HasRequests");
        }
    }
}
