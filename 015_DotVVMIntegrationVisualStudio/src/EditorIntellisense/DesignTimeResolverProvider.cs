/*
 * Builds and caches, per project, the design-time resolvers that analyse dothtml markup. A request
 * with a markup file path first finds the containing project, then gathers that project's DotVVM
 * configuration, control property descriptors and Roslyn compilation, and wires them into a
 * control resolver and a control tree resolver. The pair is stored in a concurrent dictionary
 * keyed by project name. Workspace changes clear the whole dictionary, and project configuration
 * changes drop only that project's entry. Text buffers get one lazily created design-time tree
 * each, which holds this provider.
 */
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Framework.ResourceManagement;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    [Export]
    [Export(typeof(IDesignTimeResolverProvider))]
    public class DesignTimeResolverProvider : IDesignTimeResolverProvider
    {
        #region definitions

        #region singleton

        /// <summary>
        /// Keyed by the project's UniqueName, or by BackupProjectName when that is null, so every
        /// project without a unique name shares one entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, CompiledResolvers> controlTreeResolvers = new ConcurrentDictionary<string, CompiledResolvers>();
        /// <summary>
        /// A fresh value per instance, which tells one provider instance apart from another.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        #endregion singleton

        public IDotvvmConfigurationProvider ConfigurationProvider { get; }
        public VisualStudioWorkspace Workspace { get; }
        public IProcessedFilesCache ProcessedFilesCache { get; }
        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }
        public IProjectSystemService ProjectSystemService { get; }

        public ISyntaxGenerator SyntaxGenerator { get; }

        /// <summary>The project name used if the dothtml file is not included into any project</summary>
        public string BackupProjectName { get; } = "BackupProject123";

        #endregion definitions

        /// <param name="workspace">Special type from VS SDK</param>
        /// <param name="processedFilesCache">Singleton cache instance</param>
        /// <param name="projectSystemServ"> Used to get info about the DotVVM project </param>
        [ImportingConstructor]
        public DesignTimeResolverProvider(IDotvvmConfigurationProvider configurationProvider, VisualStudioWorkspace workspace, IProcessedFilesCache processedFilesCache, IEnvironmentConfigurationProvider environmentConfigurationProvider, IProjectSystemService projectSystemServ)
        {
            ConfigurationProvider = configurationProvider;
            Workspace = workspace;
            ProcessedFilesCache = processedFilesCache;
            EnvironmentConfigurationProvider = environmentConfigurationProvider;
            ProjectSystemService = projectSystemServ;
            SyntaxGenerator = new RoslynCodeGenerator();

            // Subscribing here ties cache invalidation to the provider's lifetime; without these
            // handlers, stale resolvers would survive edits to code or configuration.
            configurationProvider.ProjectConfigChanged += ConfigurationProvider_ProjectConfigChanged;
            workspace.WorkspaceChanged += Workspace_WorkspaceChanged;
        }

        #region convenient methods for this class and its deriving classes

        /// <summary>
        /// Returns null when the file's project cannot be found or Roslyn has no project under its
        /// full name. Configuration, properties and compilation are fetched on every call, even
        /// when a cached entry exists, because only the factory passed to GetOrAdd is skipped.
        /// </summary>
        private async Task<CompiledResolvers> GetOrAddCompiledResolversAsync(string fullFileName)
        {
            var project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fullFileName);
            if (!project.HasValue || Workspace.GetRoslynProject(project.Value.FullName) == null)
                return null;

            // A project with a null UniqueName falls back to the backup name;
            // ConfigurationProvider_ProjectConfigChanged must receive the same key to evict it.
            string projectName = project.Value.UniqueName ?? BackupProjectName;

            var configuration = await ConfigurationProvider.GetConfigurationAsync(project.Value);
            var controlProperties = await ConfigurationProvider.GetControlPropertiesAsync(project.Value);
            var controlPropertyGroups = await ConfigurationProvider.GetControlPropertyGroupsAsync(project.Value);
            var compilation = await GetCompilationAsync(project.Value);

            // The factory ignores its key argument. ConcurrentDictionary.GetOrAdd may run it more
            // than once under concurrent calls, but only one result is stored and returned to
            // every caller.
            return controlTreeResolvers.GetOrAdd(projectName, p => CreateCompiledResolvers(configuration, controlProperties, controlPropertyGroups, compilation));
        }

        /// <summary>
        /// The type finder and property descriptor factory are shared by the tree builder, the
        /// directive pipeline and both resolvers, so all of them resolve types against the same
        /// compilation.
        /// </summary>
        private CompiledResolvers CreateCompiledResolvers(DotvvmConfiguration configuration, Dictionary<string, List<RawDotvvmPropertyDescriptor>> controlProperties, Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>> controlPropertyGroups, Compilation compilation)
        {
            var compilationTypeFinder = new CompilationTypeFinder(compilation);
            var propertyDescriptorFactory = new DesignTimePropertyDescriptorFactory(compilation, compilationTypeFinder);
            var abstractTreeBuilder = new DesignTimeTreeBuilder(propertyDescriptorFactory, compilationTypeFinder);
            var typeDirectiveCompiler = new TypeDirectiveResolver(compilation, SyntaxGenerator);
            var namespaceDirectiveCompiler = new NamespaceDirectiveResolver(compilation, SyntaxGenerator);
            var propertyDirectiveCompiler = new PropertyDirectiveResolver(compilation, SyntaxGenerator);

            // The same pipeline instance goes to both resolvers below, so directives are compiled
            // the same way whether a control or a whole tree is resolved.
            var compilerPipeline = new DesignTimeMarkupDirectiveCompilerPipeline(abstractTreeBuilder, new DotvvmResourceRepository(), compilation, namespaceDirectiveCompiler, typeDirectiveCompiler, propertyDirectiveCompiler, propertyDescriptorFactory);
            var controlResolver = new DesignTimeControlResolver(propertyDescriptorFactory, compilationTypeFinder, configuration, controlProperties, controlPropertyGroups, ProcessedFilesCache, compilerPipeline);
            // Passing this lets the tree resolver call back into the provider. Its binding
            // registry gets a binding type resolver built on the same control resolver.
            var controlTreeResolver = new DesignTimeControlTreeResolver(this, controlResolver,
                abstractTreeBuilder, new BindingRegistry(new DesignTimeBindingTypeResolver(compilation, configuration, SyntaxGenerator, controlResolver, new DataContextParameterResolver(configuration, compilationTypeFinder)), EnvironmentConfigurationProvider),
                EnvironmentConfigurationProvider,
                compilationTypeFinder, compilerPipeline);

            return new CompiledResolvers(controlResolver, controlTreeResolver);
        }

        /// <summary>
        /// Falls back to a throwaway project when the workspace has no Roslyn project for this one.
        /// </summary>
        private async Task<Compilation> GetCompilationAsync(ProjectInfo project)
        {
            var roslynProject = GetRoslynProject(project) ?? CreateBackupProject();
            return await roslynProject.GetCompilationAsync();
        }

        private Project GetRoslynProject(ProjectInfo project)
        {
            // A project without a full name cannot be looked up in the workspace, so it takes the
            // backup path.
            if (project.FullName == null) { return null; }
            return Workspace.GetRoslynProject(project.FullName);
        }

        /// <summary>
        /// Roslyn solutions are immutable, so AddProject returns a new solution and leaves the
        /// workspace untouched. The project has no documents and references only the assembly that
        /// contains DotvvmView, so only framework types resolve in it.
        /// </summary>
        private Project CreateBackupProject()
        {
            // no project name, create a temp project
            var id = ProjectId.CreateNewId();

            var solution = Workspace.CurrentSolution;
            solution = solution.AddProject(Microsoft.CodeAnalysis.ProjectInfo.Create(
                id,
                VersionStamp.Create(),
                BackupProjectName,
                BackupProjectName,
                LanguageNames.CSharp,
                metadataReferences: new[]
                {
                    MetadataReference.CreateFromFile(typeof(DotvvmView).Assembly.Location)
                }
            ));
            return solution.GetProject(id);
        }

        private void Workspace_WorkspaceChanged(object sender, WorkspaceChangeEventArgs e)
        {
            // Changes to TypeScript projects cannot affect markup type resolution, so they keep
            // the cache. Any other change, including one with no project id, drops every entry.
            if (e.ProjectId != null && Workspace.CurrentSolution.GetProject(e.ProjectId)?.Language == "TypeScript")
            {
                return;
            }
            controlTreeResolvers.Clear();   // if something changes, remove all compiled resolvers
        }

        private void ConfigurationProvider_ProjectConfigChanged(string projectName)
        {
            // Only this project's resolvers are rebuilt on the next request; other projects keep
            // theirs.
            controlTreeResolvers.TryRemove(projectName, out var _);
        }

        #endregion convenient methods for this class and its deriving classes

        #region interface implementation

        public async Task<DesignTimeControlTreeResolver> GetControlTreeResolverAsync(string fullFileName)
        {
            // Null propagates from GetOrAddCompiledResolversAsync when the file's project is
            // unresolved.
            return (await GetOrAddCompiledResolversAsync(fullFileName))?.ControlTreeResolver;
        }

        public async Task<DesignTimeControlResolver> GetControlResolverAsync(string fullFileName)
        {
            return (await GetOrAddCompiledResolversAsync(fullFileName))?.ControlResolver;
        }

        public DesignTimeTree ControlTreeFromTextBuffer(ITextBuffer buffer)
        {
            // Throws for buffers that are not dothtml, then works on the underlying dothtml buffer
            // so that both entry points share one property bag.
            var dothtmlBuffer = buffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();

            // The tree is created once per buffer and stored in its property bag. Later calls
            // return the same instance, and clearing the resolver cache does not replace it.
            return dothtmlBuffer.Properties.GetOrCreateSingletonProperty(() =>
            {
                return CreateDesignTimeTree(dothtmlBuffer.GetFileName());
            });
        }

        public DesignTimeTree ControlTreeFromTextView(ITextView textView)
        {
            var dothtmlBuffer = textView.TextBuffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();

            // Same lookup as ControlTreeFromTextBuffer, so a view and its buffer yield the same
            // tree.
            return dothtmlBuffer.Properties.GetOrCreateSingletonProperty(() =>
            {
                return CreateDesignTimeTree(dothtmlBuffer.GetFileName());
            });
        }

        private DesignTimeTree CreateDesignTimeTree(string fileName)
        {
            return new DesignTimeTree(fileName, ProcessedFilesCache, this);
        }

        #endregion interface implementation

        /// <summary>
        /// Keeps together the two resolvers built over one pipeline, so one cache entry hands out a
        /// matching pair.
        /// </summary>
        private class CompiledResolvers
        {
            public CompiledResolvers(DesignTimeControlResolver controlResolver, DesignTimeControlTreeResolver controlTreeResolver)
            {
                ControlResolver = controlResolver;
                ControlTreeResolver = controlTreeResolver;
            }

            public DesignTimeControlResolver ControlResolver { get; }

            public DesignTimeControlTreeResolver ControlTreeResolver { get; }
        }
    }
}
