/*
 * Attaches one DebugSnapshotCommandHandler to each editable dothtml text view as it is created. It
 * passes itself to the handler so the handler can reach the imported completion-context provider
 * and the environment paths.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm Snapshot Handler Register")]
    public class DebugSnapshotProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        [Import]
        public IProcessedFilesCache ProcessedFilesCache { get; set; }

        [Import]
        public IDothtmlCompletionContextProvider ContextProvider { get; set; }

        [Import]
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }

        /// <summary>
        /// Rebuilt from the current environment configuration on every access rather than cached,
        /// so changed paths take effect on the next dump.
        /// </summary>
        public DotvvmExtensionEnvironmentPaths DotvvmEnvironmentPaths =>
            EnvironmentConfigurationProvider.GetConfiguration().GetPaths();

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // The property bag keeps one handler per view, so repeated notifications for the same
            // view reuse the first handler.
            textView.Properties.GetOrCreateSingletonProperty(
                () => new DebugSnapshotCommandHandler(textViewAdapter, textView, this));
        }
    }
}
