/*
 * Exported through MEF as the factory that gives each HTML editor tree a DotvvmElementInfoSource.
 * It finds the project containing the tree's buffer and loads that project's DotVVM configuration.
 * If either step fails, the source gets a default configuration and no completion context, so it
 * produces only preset element info.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using Microsoft.WebTools.Languages.Html.Editor.Tree;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense.HtmlTreeHandling
{
    [Export(typeof(IElementInfoSourceProvider))]
    public class DotvvmElementInfoSourceProvider : IElementInfoSourceProvider
    {

        private readonly DotvvmConfigurationProvider configurationProvider;
        private readonly DothtmlCompletionContextProvider contextProvider;
        private readonly IProjectSystemService projectSystemService;
        private readonly IThreadingService threadingService;

        [ImportingConstructor]
        public DotvvmElementInfoSourceProvider(
            DotvvmConfigurationProvider configurationProvider,
            DothtmlCompletionContextProvider contextProvider,
            IProjectSystemService projectSystemService,
            IThreadingService threadingService)
        {
            this.configurationProvider = configurationProvider;
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.threadingService = threadingService;
        }

        public async Task<IElementInfoSource> CreateAsync(HtmlEditorTree tree) {
            var project = await projectSystemService.GetContainingFileProject(tree.TextBuffer);
            var configuration = project == null ? null : await configurationProvider.GetConfigurationAsync(project.Value);
            // Project is checked first, so the middle test only fires for a found project with
            // HasProperties false; any of the three conditions selects the fallback.
            if (project == null || !project?.HasProperties == true || configuration == null) {
                // The lambda calls CreateDefault on every configuration read, so each
                // TryCreateElementInfo call builds a fresh default configuration.
                return new DotvvmElementInfoSource(() => DotvvmConfiguration.CreateDefault(), tree, null, threadingService);
            }
            // The loaded configuration is captured once and returned on every read for this tree's
            // lifetime.
            return new DotvvmElementInfoSource(() => configuration, tree, contextProvider, threadingService);
        }
    }
}
