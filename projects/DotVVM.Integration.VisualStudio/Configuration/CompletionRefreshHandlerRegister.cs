/*
 * Tells dothtml completion providers to drop stale state when the solution or a project's DotVVM
 * configuration changes. Each editable dothtml view's buffer is tagged with the singleton
 * CompletionRefreshHandler, and the first tagging wires three subscriptions. Workspace changes and
 * project configuration changes both call NotifyRefreshNeeded on that singleton. Its
 * RefreshCompletion event makes every imported completion provider run OnWorkspaceChanged.
 */
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.VisualStudio.LanguageServices;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(Microsoft.VisualStudio.Text.Editor.PredefinedTextViewRoles.Editable)]
    public class CompletionRefreshHandlerRegister : IVsTextViewCreationListener
    {

        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService;

        [Import]
        public DotvvmConfigurationProvider ConfigurationProvider { get; set; }

        [Import(typeof(VisualStudioWorkspace))]
        public VisualStudioWorkspace Workspace { get; set; }

        [ImportMany(typeof(IAsyncDothtmlCompletionProvider))]
        public IAsyncDothtmlCompletionProvider[] CompletionProviders { get; set; }

        /// <summary>
        /// Set on the first WatchWorkspaceChanges call so that later buffers add no second set of
        /// subscriptions; without it, providers would clear their caches once per open buffer on
        /// every change.
        /// </summary>
        private bool isWatchingWorkspace;

        public void VsTextViewCreated(IVsTextView textViewAdapter)
        {
            // A view adapter with no WPF text view, or one without a buffer, gets no handler and
            // starts no subscriptions.
            var textView = AdapterService.GetWpfTextView(textViewAdapter);
            var buffer = textView?.TextBuffer;
            if (buffer == null)
                return;
            // The factory runs once per text buffer; the shared handlers are subscribed
            // only once, on the first dothtml buffer.
            var handler = buffer.Properties.GetOrCreateSingletonProperty(typeof(CompletionRefreshHandler), () =>
            {
                WatchWorkspaceChanges();
                return CompletionRefreshHandler.Instance;
            });
        }

        private void WatchWorkspaceChanges()
        {
            if (isWatchingWorkspace)
                return;
            isWatchingWorkspace = true;
            // None of these subscriptions is removed in this class, so they stay attached to the
            // singleton, the workspace and the configuration provider.
            CompletionRefreshHandler.Instance.RefreshCompletion += (sender, args) =>
            {
                FireWorkspaceChanged(); // CompletionProviders need to clear it's cache
            };
            // main trigger for revalidation
            Workspace.WorkspaceChanged += (sender, args) =>
            {
                CompletionRefreshHandler.Instance.NotifyRefreshNeeded(); // trigger revalidation
            };
            this.ConfigurationProvider.ProjectConfigChanged += (project) =>
            {
                CompletionRefreshHandler.Instance.NotifyRefreshNeeded();
            };
        }

        private void FireWorkspaceChanged()
        {
            // Providers are told in turn; an exception from one ends the loop before the rest are
            // told.
            foreach (var c in CompletionProviders)
                c.OnWorkspaceChanged();
        }
    }
}
