/*
 * Supplies design-time control trees for dothtml editor buffers, building on the shared resolver
 * logic in DesignTimeResolverProviderBase with a RoslynCodeGenerator. It is exported through MEF
 * both as IDesignTimeResolverProvider and as its own type. Each buffer caches a single tree in its
 * property bag, so repeated lookups from the buffer, or from any view on it, return the same
 * instance.
 */
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export(typeof(IDesignTimeResolverProvider))]
    [Export]
    public class DesignTimeResolverProvider : DesignTimeResolverProviderBase
    {
        /// <summary>
        /// A fresh Guid for each instance, so two provider instances can be told apart.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        [ImportingConstructor]
        public DesignTimeResolverProvider(
            IDotvvmConfigurationProvider configurationProvider,
            VisualStudioWorkspace workspace,
            IProcessedFilesCache processedFilesCache,
            IEnvironmentConfigurationProvider environmentConfigurationProvider,
            IProjectSystemService projectSystemServ)
            : base(configurationProvider, workspace, processedFilesCache, environmentConfigurationProvider, projectSystemServ, new RoslynCodeGenerator())
        {
        }

        public DesignTimeTree ControlTreeFromTextBuffer(ITextBuffer buffer)
        {
            var dotBuffer = buffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();

            // The factory runs only when the buffer has no DesignTimeTree yet; the file name is
            // read at that moment and is not refreshed on later calls.
            return dotBuffer.Properties.GetOrCreateSingletonProperty(() => CreateDesignTimeTree(dotBuffer.GetFileName()));
        }

        public DesignTimeTree ControlTreeFromTextView(ITextView textView)
        {
            var dotBuffer = textView.TextBuffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();

            return dotBuffer.Properties.GetOrCreateSingletonProperty(() => CreateDesignTimeTree(dotBuffer.GetFileName()));
        }

        private DesignTimeTree CreateDesignTimeTree(string fileName)
        {
            return new DesignTimeTree(fileName, ProcessedFilesCache, this);
        }
    }
}
