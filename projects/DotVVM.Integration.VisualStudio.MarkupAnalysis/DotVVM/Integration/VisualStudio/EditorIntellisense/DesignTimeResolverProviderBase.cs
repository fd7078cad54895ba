/*
 * Builds and caches, per project, a pair of design-time resolvers (control resolver and control
 * tree resolver) from the project's DotVVM configuration, control property metadata and Roslyn
 * compilation. Both public getters go through one lookup that resolves the project containing a
 * file, gathers these inputs and creates the resolvers only when the cache has no entry for the
 * project's key. Two event handlers keep the shared cache current. A workspace change clears it
 * unless the change concerns a single project that is not C#, and a project configuration change
 * drops just that project's entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation;

using Microsoft.CodeAnalysis;

using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    public abstract class DesignTimeResolverProviderBase : IDesignTimeResolverProvider
    {
        /// <summary>
        /// Serves as the cache key when a project has no unique name, and as the name and assembly
        /// name of the stand-alone backup Roslyn project.
        /// </summary>
        public string BackupProjectName { get; } = "BackupProject123";

        public IDotvvmConfigurationProvider ConfigurationProvider { get; }

        public Workspace Workspace { get; }

        public IProcessedFilesCache ProcessedFilesCache { get; }

        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }

        public IProjectSystemService ProjectSystemService { get; }

        public ISyntaxGenerator SyntaxGenerator { get; }

        /// <summary>
        /// Keyed by project unique name, or by BackupProjectName when that is null; each value
        /// holds the two resolvers built together for one project.
        /// </summary>
        protected readonly ConcurrentDictionary<string, CompiledResolvers> controlTreeResolvers = new ConcurrentDictionary<string, CompiledResolvers>();

        protected DesignTimeResolverProviderBase(
                IDotvvmConfigurationProvider configurationProvider,
                Workspace workspace,
                IProcessedFilesCache processedFilesCache,
                IEnvironmentConfigurationProvider environmentConfigurationProvider,
                IProjectSystemService projectSystemServ,
                ISyntaxGenerator syntaxGenerator)
        {
            this.ConfigurationProvider = configurationProvider;
            this.Workspace = workspace;
            this.ProcessedFilesCache = processedFilesCache;
            this.EnvironmentConfigurationProvider = environmentConfigurationProvider;
            this.ProjectSystemService = projectSystemServ;
            this.SyntaxGenerator = syntaxGenerator;

            // Subscribing here means stale resolvers are discarded before the next lookup rebuilds
            // them from fresh configuration and compilation.
            configurationProvider.ProjectConfigChanged += ConfigurationProvider_ProjectConfigChanged;
            workspace.WorkspaceChanged += Workspace_WorkspaceChanged;
        }

        private void Workspace_WorkspaceChanged(object sender, WorkspaceChangeEventArgs e)
        {
            // A null ProjectId means a solution-wide change, which skips the language check and
            // always clears the cache.
            if (e.ProjectId != null)
            { 
                var p = Workspace.CurrentSolution.GetProject(e.ProjectId);

                // When the project is no longer found, p is null and p?.Language is null, so the
                // change is ignored just like one to a non-C# project.
                if (p?.Language != LanguageNames.CSharp)
                {
                    return;
                }
            }

            // Everything is cleared rather than one entry, because a change in one C# project can
            // alter types that other projects' compilations reference.
            controlTreeResolvers.Clear();
        }

        private void ConfigurationProvider_ProjectConfigChanged(string projectName)
        {
            controlTreeResolvers.TryRemove(projectName, out _);
        }

        public async Task<DesignTimeControlTreeResolver?> GetControlTreeResolverAsync(string fullFileName) =>
            (await GetOrAddCompiledResolversAsync(fullFileName))?.ControlTreeResolver;
        public async Task<DesignTimeControlResolver?> GetControlResolverAsync(string fullFileName) =>
            (await GetOrAddCompiledResolversAsync(fullFileName))?.ControlResolver;

        private async Task<CompiledResolvers?> GetOrAddCompiledResolversAsync(string fullFileName)
        {
            var project = await ProjectSystemService.GetProjectByContainedFilePathAsync(fullFileName);

            // Returns null, not a fallback, when the file belongs to no known project or its full
            // name has no Roslyn project in the workspace; callers then get a null resolver.
            if (project == null || Workspace.GetRoslynProject(project.Value.FullName) == null)
            {
                return null;
            }
            string projectName = project?.UniqueName ?? BackupProjectName;
            // Configuration, property metadata and compilation are all awaited before the cache is
            // consulted, so this work happens on every call, even when an entry already exists.
            var configuration = await ConfigurationProvider.GetConfigurationAsync(project.Value);
            var controlProperties = await this.ConfigurationProvider.GetControlPropertiesAsync(project.Value);
            var controlPropertyGroups = await this.ConfigurationProvider.GetControlPropertyGroupsAsync(project.Value);
            var compilation = await GetCompilationAsync(project.Value);

           // ConcurrentDictionary.GetOrAdd may run the factory more than once under concurrent
           // calls for the same key, but only one result is stored and returned to all callers.
           return controlTreeResolvers.GetOrAdd(projectName, p => CreateCompiledResolvers(configuration, controlProperties, controlPropertyGroups, compilation));
        }


        /// <summary>
        /// Wires every resolver around one shared type finder, descriptor factory, tree builder and
        /// directive pipeline, all bound to the same compilation. As a result, both resolvers in
        /// the returned pair see the same type information.
        /// </summary>
        private CompiledResolvers CreateCompiledResolvers(DotvvmConfiguration configuration,
            Dictionary<string, List<RawDotvvmPropertyDescriptor>> controlProperties,
            Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>> controlPropertyGroups,
            Compilation compilation)
        {
            var typeFinder = new CompilationTypeFinder(compilation);
            var descriptorFactory = new DesignTimePropertyDescriptorFactory(compilation, typeFinder);
            var treeBuilder = new DesignTimeTreeBuilder(descriptorFactory, typeFinder);

            var typeDirectiveResolver = new TypeDirectiveResolver(compilation, SyntaxGenerator);
            var namespaceDirectiveResolver = new NamespaceDirectiveResolver(compilation, SyntaxGenerator);

            var propertyDirectiveResolver = new PropertyDirectiveResolver(compilation, SyntaxGenerator);
            var directiveCompilerPipeline = new DesignTimeMarkupDirectiveCompilerPipeline(
                treeBuilder,
                new DotvvmResourceRepository(),
                compilation,
                namespaceDirectiveResolver,
                typeDirectiveResolver,
                propertyDirectiveResolver,
                descriptorFactory);
            var controlResolver = new DesignTimeControlResolver(descriptorFactory, typeFinder, configuration, controlProperties, controlPropertyGroups, ProcessedFilesCache, directiveCompilerPipeline);
            // The binding type resolver is given the control resolver so binding types can be
            // resolved against the same control metadata the tree resolver uses.
            var bindingRegistry = new BindingRegistry(
                                    new DesignTimeBindingTypeResolver(
                                        compilation,
                                        configuration,
                                        SyntaxGenerator,
                                        controlResolver,
                                        new DataContextParameterResolver(configuration, typeFinder)),
                                    EnvironmentConfigurationProvider);

            // Passing this lets the tree resolver ask the provider for resolvers of other files,
            // such as referenced markup controls.
            var controlTreeResolver = new DesignTimeControlTreeResolver(
                    this,
                    controlResolver,
                    treeBuilder,
                    bindingRegistry,
                    EnvironmentConfigurationProvider,
                    typeFinder,
                    directiveCompilerPipeline,
                    configuration);
            
            return new CompiledResolvers(controlResolver, controlTreeResolver);
        }

        /// <summary>
        /// Uses the workspace's Roslyn project when one exists. Otherwise it compiles a minimal
        /// backup project, so a compilation is always produced.
        /// </summary>
        private async Task<Compilation> GetCompilationAsync(ProjectInfo project)
        {
            var roslynProject = GetRoslynProject(project);

            if (roslynProject is null)
            {
                roslynProject = CreateBackupProject();
            }

            return await roslynProject.GetCompilationAsync();
        }

        private Project? GetRoslynProject(ProjectInfo project)
        {
            // A project without a full name cannot be matched to a workspace project, so it is
            // treated as absent and the backup project is used.
            if (project.FullName == null)
                return null;

            return Workspace.GetRoslynProject(project.FullName);
        }

        /// <summary>
        /// Adds a C# project to a new Solution snapshot from CurrentSolution; Roslyn solutions are
        /// immutable, so the workspace itself is left unchanged. The only reference is the assembly
        /// containing DotvvmView, so DotVVM framework types resolve while project types do not.
        /// </summary>
        private Project CreateBackupProject()
        {
            var id = ProjectId.CreateNewId(null);
            return Workspace.CurrentSolution.AddProject(
                Microsoft.CodeAnalysis.ProjectInfo.Create(
                    id,
                    VersionStamp.Create(),
                    name: BackupProjectName,
                    assemblyName: BackupProjectName,
                    language: LanguageNames.CSharp,
                    metadataReferences: new[] {
                        MetadataReference.CreateFromFile(typeof(Framework.Controls.Infrastructure.DotvvmView).Assembly.Location)
                    })).GetProject(id);
        }

        /// <summary>
        /// Pairs the two resolvers so that one cache entry creates and discards them together.
        /// </summary>
        protected class CompiledResolvers
        {
            public DesignTimeControlResolver ControlResolver { get; }
            public DesignTimeControlTreeResolver ControlTreeResolver { get; }
            public CompiledResolvers(DesignTimeControlResolver controlResolver, DesignTimeControlTreeResolver controlTreeResolver)
            {
                ControlResolver = controlResolver;
                ControlTreeResolver = controlTreeResolver;
            }
        }
    }
}
