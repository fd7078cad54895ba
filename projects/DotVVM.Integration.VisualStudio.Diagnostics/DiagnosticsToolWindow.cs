namespace DotVVM.Integration.VisualStudio.Diagnostics
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using DotVVM.Integration.VisualStudio.Diagnostics.Services;
    using DotVVM.Integration.VisualStudio.Diagnostics.Services.Diagnostics;
    using Microsoft.VisualStudio.ComponentModelHost;
    using Microsoft.VisualStudio.Shell;

    /// <summary>
    /// The diagnostics tool window (opened by the package's DiagnosticsToolCommand). Once sited it
    /// takes its control from IDiagnosticToolWindowService and starts the diagnostics hub, so
    /// reports flow to the window while it exists. The views reach it through Current to get
    /// embedded editors.
    /// </summary>
    [Guid("d391fd13-bef0-4ae8-b325-ada50dd8122b")]
    public class DiagnosticsToolWindow : ToolWindowPane
    {
        private IVsEditorFactoryService editorFactoryService;
        private IDiagnosticsHubService diagnosticsHubService;

        public DiagnosticsToolWindow() : base(null)
        {
            Caption = "DotVVM Diagnostics";
            Current = this;
        }

        /// <summary>
        /// The last window created; the package keeps a single instance (id 0).
        /// </summary>
        public static DiagnosticsToolWindow Current { get; private set; }

        /// <summary>
        /// Returns the WPF host of a new editor view over the file.
        /// </summary>
        public Control RequestEditorControl(string filePath)
        {
            return editorFactoryService.GetVsEditor(filePath).WpfTextViewHost.HostControl;
        }

        protected override void Initialize()
        {
            base.Initialize();

            var componentModel = (IComponentModel)GetService(typeof(SComponentModel));
            editorFactoryService = componentModel.GetService<IVsEditorFactoryService>();
            diagnosticsHubService = componentModel.GetService<IDiagnosticsHubService>();
            Content = componentModel.GetService<IDiagnosticToolWindowService>().CreateControl();

            // The hub's task runs until it is stopped; it is started off the UI thread.
            _ = Task.Run(() => diagnosticsHubService.Start());
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                diagnosticsHubService?.Stop();
            }

            base.Dispose(disposing);
        }
    }
}
