/*
 * Exported through MEF as an IElementInfoSourceProvider, it creates one DotvvmElementInfoSource
 * per HTML editor tree. It finds the project that contains the tree's buffer and loads that
 * project's DotVVM configuration. When a full configuration is available, the source gets that
 * configuration and the completion context provider. Otherwise it gets a default configuration and
 * no context provider, so its element info is limited to the configured controls and the built-in
 * tag factories.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Microsoft.WebTools.Languages.Html.Editor.Tree;
using DotVVM.Integration.VisualStudio.Configuration;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Utilities;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Compilation.Parser.Dothtml.Tokenizer;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;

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
        public DotvvmElementInfoSourceProvider(DotvvmConfigurationProvider configurationProvider, DothtmlCompletionContextProvider contextProvider, IProjectSystemService projectSystemService, IThreadingService threadingService)
        {
            this.configurationProvider = configurationProvider;
            this.contextProvider = contextProvider;
            this.projectSystemService = projectSystemService;
            this.threadingService = threadingService;
        }
        public async Task<IElementInfoSource> CreateAsync(HtmlEditorTree tree)
        {

            var project = await projectSystemService.GetContainingFileProjectAsync(tree.TextBuffer);
            // Configuration is only requested once a containing project has been found.
            var configuration = project == null ? null : await configurationProvider.GetConfigurationAsync(project);
            // Any of three conditions triggers the fallback: no project, a project without
            // properties, or no configuration.
            if (project == null || !project.HasProperties || configuration == null)
                return new DotvvmElementInfoSource(() => DotvvmConfiguration.CreateDefault(), tree, null, threadingService);
            // The configuration loaded here is captured once and returned on every later call for
            // this tree.
            return new DotvvmElementInfoSource(() => configuration, tree, contextProvider, threadingService);
    
           
        }
    }
}
