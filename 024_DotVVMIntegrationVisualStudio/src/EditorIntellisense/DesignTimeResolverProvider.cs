/*
 * Builds and caches, per project, the design-time resolvers that analyse DotVVM markup against a
 * Roslyn compilation, and gives each dothtml buffer its own design-time tree. A markup file path
 * is mapped to its project, and that project's DotVVM configuration and compilation are combined
 * into a control resolver and a control tree resolver. The pair is cached under the project's
 * unique name, or under BackupProjectName when no project contains the file. Any workspace change
 * empties the cache and a project configuration change removes one entry, so the next request
 * rebuilds. Trees are stored on the buffer and receive this provider, so they reach the resolvers
 * through it.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.BindingCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;

namespace DotVVM.Integration.VisualStudio.EditorIntellisense
{
    /// <summary>
    /// Exported under its own type and under IDesignTimeResolverProvider, so MEF can satisfy
    /// imports of either type.
    /// </summary>
    [Export]
    [Export(typeof(IDesignTimeResolverProvider))]
    public class DesignTimeResolverProvider : IDesignTimeResolverProvider
    {
        /// <summary>
        /// The key is a project's unique name, or BackupProjectName for files outside any project.
        /// Entries leave only through the two change handlers.
        /// </summary>
        private readonly ConcurrentDictionary<string, CompiledResolvers> controlTreeResolvers
            = new ConcurrentDictionary<string, CompiledResolvers>();

        public IDotvvmConfigurationProvider ConfigurationProvider { get; }

        public VisualStudioWorkspace Workspace { get; }

        public IProcessedFilesCache ProcessedFilesCache { get; }

        public IEnvironmentConfigurationProvider EnvironmentConfigurationProvider { get; }

        public IProjectSystemService ProjectSystemService { get; }

        public ISyntaxGenerator SyntaxGenerator { get; }

        /// <summary>
        /// Serves both as the cache key for files without a project and as the name and assembly
        /// name of the ad-hoc Roslyn project built in CreateBackupProject.
        /// </summary>
        public string BackupProjectName { get; } = "BackupProject123";

        [ImportingConstructor]
        public DesignTimeResolverProvider(
            IDotvvmConfigurationProvider configurationProvider,
            VisualStudioWorkspace workspace,
            IProcessedFilesCache processedFilesCache,
            IEnvironmentConfigurationProvider environmentConfigurationProvider,
            IProjectSystemService projectSystemServ)
        {
            ConfigurationProvider = configurationProvider;
            Workspace = workspace;
            ProcessedFilesCache = processedFilesCache;
            EnvironmentConfigurationProvider = environmentConfigurationProvider;
            ProjectSystemService = projectSystemServ;
            SyntaxGenerator = new RoslynCodeGenerator();

            // These handlers keep the cache in step with configuration and workspace edits;
            // without them, stale resolvers would be served after project changes.
            configurationProvider.ProjectConfigChanged += ConfigurationProvider_ProjectConfigChanged;
            workspace.WorkspaceChanged += Workspace_WorkspaceChanged;
        }

        public DesignTimeControlTreeResolver GetControlTreeResolver(string fullFileName)
            => GetOrAddCompiledResolvers(fullFileName)?.ControlTreeResolver;

        public DesignTimeControlResolver GetControlResolver(string fullFileName)
            => GetOrAddCompiledResolvers(fullFileName)?.ControlResolver;

        /// <summary>
        /// Returns null while a known project has no Roslyn project in the workspace, and the
        /// public getters pass that null on through their ?. operators.
        /// </summary>
        private CompiledResolvers GetOrAddCompiledResolvers(string fullFileName)
        {
            var projectInfo = this.ProjectSystemService.GetProjectByContainedFilePath(fullFileName);

            // If the project is not loaded in the workspace (probably since it was just added, return null)
            if (projectInfo != null && Workspace.GetRoslynProject(projectInfo.FullName) == null) return null;

            string uniqueName = projectInfo?.UniqueName ?? BackupProjectName;
            // Configuration and compilation are fetched on every call, cache hit or not, because
            // GetOrAdd below uses them only when the key is missing.
            var config = ConfigurationProvider.GetConfiguration(projectInfo);
            var compilation = GetCompilation(projectInfo);

            // The factory ignores its key argument. ConcurrentDictionary may run the factory more
            // than once under contention, but it stores only one result.
            return controlTreeResolvers.GetOrAdd(uniqueName, (p) => CreateCompiledResolvers(config, compilation));
        }
        /// <summary>
        /// One control resolver is shared by the tree builder and the tree resolver. Two
        /// TypeDirectiveResolvers handle the "viewModel" and "baseType" directives over the same
        /// compilation.
        /// </summary>
        private CompiledResolvers CreateCompiledResolvers(DotvvmConfiguration configuration, Compilation compilation)
        {
            var controlResolver = new DesignTimeControlResolver(new CompilationTypeFinder(compilation), configuration, ProcessedFilesCache);
            var controlResolverService = new DesignTimeControlTreeResolver(
                                       controlResolver,
                                       new DesignTimeTreeBuilder(controlResolver),
                                       new BindingRegistry(
                                           new DesignTimeBindingTypeResolver(compilation, configuration, SyntaxGenerator),
                                           EnvironmentConfigurationProvider),
                                       new ImportDirectiveResolver(compilation, SyntaxGenerator),
                                       new TypeDirectiveResolver(compilation, "viewModel", SyntaxGenerator),
                                       new TypeDirectiveResolver(compilation, "baseType", SyntaxGenerator),
                                       EnvironmentConfigurationProvider);
            return new CompiledResolvers(controlResolver, controlResolverService);
        }

        /// <summary>
        /// Keeps the two resolvers built from one control resolver together, so they are cached and
        /// dropped as a unit.
        /// </summary>
        private class CompiledResolvers
        {
            public CompiledResolvers(DesignTimeControlResolver controlResolver, DesignTimeControlTreeResolver controlTreeResolver)
            {
                this.ControlResolver = controlResolver;
                this.ControlTreeResolver = controlTreeResolver;
            }

            public DesignTimeControlResolver ControlResolver { get; }

            public DesignTimeControlTreeResolver ControlTreeResolver { get; }
        }

        private Compilation GetCompilation(ProjectInfo project)
        {
            // Falls back to a backup project when the file has no project or the workspace has
            // none by that name.
            var roslynProject = GetRoslynProject(project);
            if (roslynProject == null)
                roslynProject = CreateBackupProject();

            // The projects in the workspace do not have documents as objects, so this is the only way how to get the compilation.
            return roslynProject.GetCompilationAsync().Result;
        }
        private Project GetRoslynProject(ProjectInfo project)
        {
            if (project?.FullName == null)
            {
                return null;
            }

            return Workspace.GetRoslynProject(project.FullName);
        }
        /// <summary>
        /// AddProject returns a new immutable Solution, so the workspace itself is not changed. The
        /// resulting project references only the assembly containing DotvvmView, so it knows
        /// framework types but no user code.
        /// </summary>
        private Project CreateBackupProject()
        {
            var projId = ProjectId.CreateNewId();
            // we need to actually pick a file
            var defReferences = new[] {MetadataReference.CreateFromFile(typeof(DotvvmView).Assembly.Location)};
            return Workspace.CurrentSolution.AddProject(
                    Microsoft.CodeAnalysis.ProjectInfo.Create(projId, VersionStamp.Create(), BackupProjectName, BackupProjectName, "C#", metadataReferences: defReferences))
                .GetProject(projId);
        }

        /// <summary>
        /// Every change event drops all cached resolver sets, including the backup entry.
        /// </summary>
        private void Workspace_WorkspaceChanged(object sender, WorkspaceChangeEventArgs e)
        {
            this.controlTreeResolvers.Clear();
        }

        /// <summary>
        /// Removes only an entry whose key equals projectName; if no entry has that key, nothing
        /// happens.
        /// </summary>
        private void ConfigurationProvider_ProjectConfigChanged(string projectName)
        {
            CompiledResolvers removed;
            this.controlTreeResolvers.TryRemove(projectName, out removed);
        }

        /// <summary>
        /// The tree is stored as a singleton property on the dothtml buffer, so the first call
        /// creates it and later calls, from either this overload or the text-view one, return the
        /// same instance.
        /// </summary>
        public DesignTimeTree ControlTreeFromTextBuffer(ITextBuffer buffer)
        {
            var dothtmlBuffer = buffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();
            return dothtmlBuffer.Properties.GetOrCreateSingletonProperty(() => CreateDesignTimeTree(dothtmlBuffer.GetFileName()));
        }

        public DesignTimeTree ControlTreeFromTextView(ITextView textView)
        {
            var dothtmlBuffer = textView.TextBuffer.ThrowIfNotDothtmlBuffer().GetDothtmlBuffer();
            return dothtmlBuffer.Properties.GetOrCreateSingletonProperty(() => CreateDesignTimeTree(dothtmlBuffer.GetFileName()));
        }

        private DesignTimeTree CreateDesignTimeTree(string fileName)
        {
            return new DesignTimeTree(fileName, ProcessedFilesCache, this);
        }
    }
}
