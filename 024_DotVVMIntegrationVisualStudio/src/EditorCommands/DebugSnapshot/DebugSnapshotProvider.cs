/*
 * MEF component that attaches one DebugSnapshotCommandHandler to each editable dothtml text view.
 * It gives the handler the imported completion context provider and the extension's configured
 * paths.
 */
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.EditorCommands.Bases;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.EditorCommands.DebugSnapshot
{
    [Export(typeof(IVsTextViewCreationListener))]
    [Name("Dotvvm Snapshot Handler Register")]
    [ContentType("dothtml")]
    [TextViewRole(PredefinedTextViewRoles.Editable)]
    public class DebugSnapshotProvider : BaseHandlerProvider, IVsTextViewCreationListener
    {
        [Import]
        public IProcessedFilesCache ProcessedFilesCache { get; set; }

        [Import]
        public DothtmlCompletionContextProvider ContextProvider { get; set; }

        [Import]
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; set; }

        /// <summary>
        /// Read again from the environment configuration on every access instead of being cached
        /// here.
        /// </summary>
        public DotvvmExtensionEnvironmentPaths DotvvmEnvironmentPaths => EnvironmentConfigurationProvider.GetConfiguration().GetPaths();

        public override void VsTextViewCreatedCore(ITextView textView, IVsTextView textViewAdapter)
        {
            // GetOrCreateSingletonProperty is keyed on the handler type, so a view that is
            // reported more than once still gets a single handler.
            textView.Properties.GetOrCreateSingletonProperty<DebugSnapshotCommandHandler>(() => new DebugSnapshotCommandHandler(textViewAdapter, textView, this));
        }
    }
}
