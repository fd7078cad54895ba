/*
 * Keeps dothtml completion up to date. Each time an editable dothtml text view is created, the
 * shared CompletionRefreshHandler instance is stored in that view's buffer properties. The first
 * time this happens, three event subscriptions are wired. Workspace changes and project
 * configuration changes both ask the handler for a refresh, and the handler's RefreshCompletion
 * event tells every imported completion provider that the workspace changed. The
 * isWatchingWorkspace flag stops these subscriptions from being added a second time on this
 * instance.
 */
using DotVVM.Integration.VisualStudio.EditorIntellisense.DothtmlCompletionProvidersBases;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export(typeof(IVsTextViewCreationListener))]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class CompletionRefreshHandlerRegister : IVsTextViewCreationListener
    {
        [Import]
        internal IVsEditorAdaptersFactoryService AdapterService = null;

        [Import]
        public DotvvmConfigurationProvider ConfigurationProvider { get; set; }

        [Import(typeof(VisualStudioWorkspace))]
        public VisualStudioWorkspace Workspace { get; set; }

        [ImportMany(typeof(IDothtmlCompletionProvider))]
        public IDothtmlCompletionProvider[] CompletionProviders { get; set; }

        private bool isWatchingWorkspace;

        public void VsTextViewCreated(Microsoft.VisualStudio.TextManager.Interop.IVsTextView textViewAdapter)
        {
            var wpfTextView = AdapterService.GetWpfTextView(textViewAdapter);
            var buffer = wpfTextView?.TextBuffer;
            // The adapter may yield no WPF view, so a null buffer ends the method without
            // registering anything.
            if (buffer == null)
            {
                return;
            }

            // The factory runs only when this buffer has no handler yet, so reopening the same
            // buffer does not reach WatchWorkspaceChanges again.
            buffer.Properties.GetOrCreateSingletonProperty<CompletionRefreshHandler>(() =>
            {
                WatchWorkspaceChanges();
                return CompletionRefreshHandler.Instance;
            });
        }

        private void WatchWorkspaceChanges()
        {
            // Several buffers each run the factory, and this flag is what keeps the three
            // subscriptions single.
            if (isWatchingWorkspace)
            {
                return;
            }
            isWatchingWorkspace = true;
            CompletionRefreshHandler.Instance.RefreshCompletion += (sender, args) =>
            {
                FireWorkspaceChanged();
            };
            Workspace.WorkspaceChanged += (sender, args) =>
            {
                CompletionRefreshHandler.Instance.NotifyRefreshNeeded();
            };
            ConfigurationProvider.ProjectConfigChanged += project =>
            {
                CompletionRefreshHandler.Instance.NotifyRefreshNeeded();
            };
        }

        private void FireWorkspaceChanged()
        {
            foreach (var provider in CompletionProviders)
            {
                provider.OnWorkspaceChanged();
            }
        }
    }
}
