using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.CodeAnalysis.Text;
using System.Windows.Threading;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary>
    /// Attaches completion refresh to editable dothtml views, so workspace edits and project
    /// configuration changes reach every completion provider.
    /// </summary>
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class CompletionRefreshHandlerRegister : IVsTextViewCreationListener
    {
        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService = null;

        /// <summary> Gets or sets the configuration coordinator. </summary>
        /// <value> The configuration coordinator. </value>
        [Import]
        public DotvvmConfigurationProvider ConfigurationProvider
        {
            get; set;
        }
        [Import(typeof(VisualStudioWorkspace))]
        public VisualStudioWorkspace Workspace
        {
            get; set;
        }

        /// <summary> Gets or sets the completion providers. </summary>
        /// <value> The completion providers. </value>
        [ImportMany(typeof(IAsyncDothtmlCompletionProvider))]
        public IAsyncDothtmlCompletionProvider[] CompletionProviders
        {
            get; set;
        }

        /// <summary>
        /// Handles view initial creation — registers the completion refresh handler
        /// </summary>
        /// <param name="textViewAdapter">VS' view adapter</param>
        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            var view = AdapterService.GetWpfTextView(textViewAdapter);
            if (view == null)
                return;

            var textBuffer = view.TextBuffer;
            // The singleton factory runs only the first time a buffer gets this property; the
            // handlers are attached to the shared instance only once, whatever the number of buffers.
            textBuffer.Properties.
                GetOrCreateSingletonProperty(
                    () => { WatchWorkspaceChanges(); return CompletionRefreshHandler.Instance;  });
        }

        private bool isWatchingWorkspace;

        private void WatchWorkspaceChanges()
        {
            if (isWatchingWorkspace)
                return;
            isWatchingWorkspace = true;
            // Workspace and configuration events only request a refresh; the providers run when
            // the handler raises RefreshCompletion.
            CompletionRefreshHandler.Instance.RefreshCompletion += (_, __) => FireWorkspaceChanged();
            Workspace.WorkspaceChanged += (_, __) =>
            {
                CompletionRefreshHandler.Instance.NotifyRefreshNeeded();
            };
            ConfigurationProvider.ProjectConfigChanged += project => CompletionRefreshHandler.Instance.NotifyRefreshNeeded();
        }

        private void FireWorkspaceChanged()
        {
            // Each provider's OnWorkspaceChanged runs in sequence inside one profiling scope.
            using (var prof = Profiler.Track())
            {
                foreach (var completionProvider in CompletionProviders)
                    completionProvider.OnWorkspaceChanged();
            }
        }
    }

}
