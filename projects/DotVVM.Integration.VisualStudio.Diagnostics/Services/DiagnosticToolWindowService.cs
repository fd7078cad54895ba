/*
 * Builds the diagnostics tool window control: MEF supplies the messenger, browser identification
 * and temporary storage services through the importing constructor, and CreateControl hands them
 * to a new DiagnosticsToolViewModel wrapped in a DiagnosticsToolWindowControl.
 */
namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    using System.ComponentModel.Composition;
    using DotVVM.Integration.VisualStudio.Diagnostics.Storage;
    using DotVVM.Integration.VisualStudio.Diagnostics.ViewModels;
    using DotVVM.Integration.VisualStudio.Diagnostics.Views;

    [Export(typeof(IDiagnosticToolWindowService))]
    public class DiagnosticToolWindowService : IDiagnosticToolWindowService
    {
        private readonly IMessengerService messenger;
        private readonly IBrowserIdentificationService browserIdentificationService;
        private readonly ITemporaryStorage temporaryStorageService;

        [ImportingConstructor]
        public DiagnosticToolWindowService(
            IMessengerService messenger,
            IBrowserIdentificationService browserIdentificationService,
            ITemporaryStorage temporaryStorageService)
        {
            this.messenger = messenger;
            this.browserIdentificationService = browserIdentificationService;
            this.temporaryStorageService = temporaryStorageService;
        }

        /// <summary>
        /// Each call yields a new control and view model, but all of them share the same three
        /// service instances held by this object.
        /// </summary>
        public DiagnosticsToolWindowControl CreateControl()
        {
            return new DiagnosticsToolWindowControl(new DiagnosticsToolViewModel(
                messenger,
                browserIdentificationService,
                temporaryStorageService));
        }
    }
}
