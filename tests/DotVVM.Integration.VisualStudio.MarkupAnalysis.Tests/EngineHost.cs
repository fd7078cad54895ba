/*
 * Builds a throwaway analysis environment for one test: a temp folder for the views, a Roslyn
 * AdhocWorkspace with one C# project holding the given view-model source, a processed-files cache,
 * and the default DotVVM configuration. It also supplies minimal project-system, configuration and
 * resolver-provider implementations, and acts as the folder-path and environment-configuration
 * provider itself. The constructor wires all of these together. AddView then registers each view
 * on disk, in the cache and in the project system, and only after that do FileContextAsync and
 * EditorContextAsync build contexts for the view. Dispose drops the workspace and the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.CodeGenerating;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Intellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;
using DocumentInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.DocumentInfo;

// Mono loads Roslyn's compilation types wrongly when two tests do it at the same moment
// (TypeLoadException: invalid vtable method slot), so the tests run one after another.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Tests
{
    /// <summary>
    /// A small web project for the engine: a temp folder with the views, a Roslyn workspace with the
    /// view-model code (referencing the framework), and the collaborators the main package supplies.
    /// </summary>
    internal sealed class EngineHost : IDisposable, IEnvironmentFolderPathsProvider, IEnvironmentConfigurationProvider
    {
        /// <summary>
        /// A GUID in the folder name gives each host its own folder, so hosts from different tests
        /// never share files; Dispose deletes it recursively.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "ma-tests-" + Guid.NewGuid().ToString("N"));
        public string ProjectFile { get; }
        public AdhocWorkspace Workspace { get; } = new AdhocWorkspace();
        public DotVVMProcessedFilesCache Cache { get; } = new DotVVMProcessedFilesCache();
        /// <summary>
        /// ApplicationPhysicalPath is set to Root in the constructor, so the configuration treats
        /// the temp folder as the application.
        /// </summary>
        public DotvvmConfiguration Configuration { get; } = DotvvmConfiguration.CreateDefault();
        public TestProjectSystemService ProjectSystem { get; }
        public TestConfigurationProvider ConfigurationProvider { get; }
        public TestResolverProvider ResolverProvider { get; }
        /// <summary>
        /// Built once in the constructor and returned by GetConfiguration; TreeTests changes its
        /// persistent settings, and every caller of this host sees the change.
        /// </summary>
        private readonly IEnvironmentConfiguration environmentConfiguration;

        /// <summary>
        /// With referenceFramework false, Take(1) keeps only the core library reference, so
        /// framework types such as DotvvmViewModelBase cannot be resolved; ErrorTaggingTests uses
        /// this for the unresolvable-tree case.
        /// </summary>
        public EngineHost(string viewModelCode, bool referenceFramework = true)
        {
            Directory.CreateDirectory(Root);
            ProjectFile = Path.Combine(Root, "App.csproj");
            Configuration.ApplicationPhysicalPath = Root;

            var projectId = ProjectId.CreateNewId();
            var project = Microsoft.CodeAnalysis.ProjectInfo.Create(projectId, VersionStamp.Create(), "App", "App", LanguageNames.CSharp,
                filePath: ProjectFile,
                compilationOptions: new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary),
                metadataReferences: new[] { typeof(object), typeof(DotvvmView) }
                    .Take(referenceFramework ? 2 : 1)
                    .Select(t => MetadataReference.CreateFromFile(t.Assembly.Location)));
            // The view-model source becomes ViewModel.cs under Root in a new solution that holds
            // only the one project.
            var solution = Workspace.CurrentSolution.AddProject(project)
                .AddDocument(DocumentId.CreateNewId(projectId), "ViewModel.cs", SourceText.From(viewModelCode), filePath: Path.Combine(Root, "ViewModel.cs"));
            // Applying the changes makes this solution the workspace's CurrentSolution, which
            // RoslynProject and the resolver provider read.
            Workspace.TryApplyChanges(solution);

            // Describes the same project to the engine's project system; TestProjectSystemService
            // compares file paths against its ProjectDirectory.
            var projectInfo = new ProjectInfo(Guid.NewGuid(), true, ProjectFile, "App.csproj", Root, "App.dll", "App", "App.csproj", true, ".NETFramework,Version=v4.8", "App");
            // EnvironmentConfiguration receives this host as its folder-path provider, so its
            // special folders resolve under Root/env (see GetFolderPath).
            environmentConfiguration = new EnvironmentConfiguration(new FileManager(), this, new DotvvmExtensionEnvironmentPaths(this));
            ProjectSystem = new TestProjectSystemService(projectInfo);
            ConfigurationProvider = new TestConfigurationProvider(Configuration);
            // Every tree and file context resolves through this provider, which gets the
            // configuration, the workspace with the view-model code, the shared cache, this host's
            // environment and the project system.
            ResolverProvider = new TestResolverProvider(ConfigurationProvider, Workspace, Cache, this, ProjectSystem, new RoslynCodeGenerator());
        }

        /// <summary>
        /// Read on each access from CurrentSolution; Single holds because the constructor adds
        /// exactly one project.
        /// </summary>
        public Project RoslynProject => Workspace.CurrentSolution.Projects.Single();

        /// <summary>
        /// Writes the view to the project folder and hands its text to the cache as the editor does.
        /// </summary>
        public string AddView(string relativePath, string text, int version = 1)
        {
            // Backslashes become slashes, so the same form is used as the cache key, in
            // DotvvmFiles and in the prefix check of GetProjectByContainedFilePathAsync; e.g. Root
            // joined with "Views/Default.dothtml".
            var path = Path.Combine(Root, relativePath).Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Written to disk as well as cached, since FileExists on the project system checks the
            // disk.
            File.WriteAllText(path, text);
            // Registers the file so GetDotvvmFileFullPaths lists it among the project's views.
            ProjectSystem.DotvvmFiles.Add(path);
            // The text is handed over lazily with its version; adding the same path again at the
            // same version keeps the old entry (ProcessedFilesCacheTests checks this), so changed
            // text needs a higher version.
            Cache.AddOrUpdateFileCache(path, new Lazy<string>(() => text), version);
            return path;
        }

        /// <summary>
        /// The context the main package's context provider builds for a file.
        /// </summary>
        public async Task<DothtmlFileContext> FileContextAsync(string file)
        {
            // When no resolver is returned, the null-conditional passes a null type finder and the
            // context is still built, with a new DesignTimeTree over the shared cache.
            var resolver = await ResolverProvider.GetControlResolverAsync(file);
            return new DothtmlFileContext(file, ProjectFile, RoslynProject, Configuration, resolver, resolver?.TypeFinder,
                new DesignTimeTree(file, Cache, ResolverProvider), Cache);
        }

        /// <summary>
        /// Same construction as FileContextAsync, plus the cursor offset that editor features work
        /// from.
        /// </summary>
        public async Task<DothtmlEditorContext> EditorContextAsync(string file, int cursorPosition)
        {
            var resolver = await ResolverProvider.GetControlResolverAsync(file);
            return new DothtmlEditorContext(file, ProjectFile, cursorPosition, RoslynProject, Configuration, resolver, resolver?.TypeFinder,
                new DesignTimeTree(file, Cache, ResolverProvider), Cache);
        }

        /// <summary>
        /// Each special folder maps to a subfolder named after the enum value, e.g.
        /// Root/env/ApplicationData, so environment files stay inside the folder Dispose deletes.
        /// </summary>
        public string GetFolderPath(System.Environment.SpecialFolder specialFolder) => Path.Combine(Root, "env", specialFolder.ToString());

        public IEnvironmentConfiguration GetConfiguration() => environmentConfiguration;

        /// <summary>
        /// The workspace is disposed first, then the folder with all views; the existence check
        /// keeps Dispose from throwing if the folder is already gone.
        /// </summary>
        public void Dispose()
        {
            Workspace.Dispose();
            if (Directory.Exists(Root))
            {
                Directory.Delete(Root, true);
            }
        }
    }

    /// <summary>
    /// Exposes the base resolver provider with every collaborator passed in explicitly, so the host
    /// can construct it.
    /// </summary>
    internal sealed class TestResolverProvider : DesignTimeResolverProviderBase
    {
        public TestResolverProvider(IDotvvmConfigurationProvider configurationProvider, Workspace workspace, IProcessedFilesCache processedFilesCache,
            IEnvironmentConfigurationProvider environmentConfigurationProvider, IProjectSystemService projectSystemService, ISyntaxGenerator syntaxGenerator)
            : base(configurationProvider, workspace, processedFilesCache, environmentConfigurationProvider, projectSystemService, syntaxGenerator)
        {
        }
    }

    /// <summary>
    /// The configuration the main package reads from the web project; here the default one.
    /// </summary>
    internal sealed class TestConfigurationProvider : IDotvvmConfigurationProvider
    {
        private readonly DotvvmConfiguration configuration;

        public TestConfigurationProvider(DotvvmConfiguration configuration)
        {
            this.configuration = configuration;
        }

        /// <summary>
        /// Raised only through RaiseConfigChanged, with the project name as argument.
        /// </summary>
        public event Action<string> ProjectConfigChanged;

        public void RaiseConfigChanged(string projectName) => ProjectConfigChanged?.Invoke(projectName);

        /// <summary>
        /// The same configuration object is returned for every project, so changes made to
        /// host.Configuration reach the engine.
        /// </summary>
        public Task<DotvvmConfiguration> GetConfigurationAsync(ProjectInfo project) => Task.FromResult(configuration);

        /// <summary>
        /// No raw property descriptors or property groups are reported for any project.
        /// </summary>
        public Task<Dictionary<string, List<RawDotvvmPropertyDescriptor>>> GetControlPropertiesAsync(ProjectInfo project) =>
            Task.FromResult(new Dictionary<string, List<RawDotvvmPropertyDescriptor>>());

        public Task<Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>> GetControlPropertyGroupsAsync(ProjectInfo project) =>
            Task.FromResult(new Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>());
    }

    /// <summary>
    /// One project in the project folder; the members the engine does not call are not supported.
    /// </summary>
    internal sealed class TestProjectSystemService : IProjectSystemService
    {
        private readonly ProjectInfo project;

        public TestProjectSystemService(ProjectInfo project)
        {
            this.project = project;
        }

        /// <summary>
        /// Filled by EngineHost.AddView; GetDotvvmFileFullPaths returns a copy.
        /// </summary>
        public List<string> DotvvmFiles { get; } = new List<string>();

        public string[] GetDotvvmFileFullPaths() => DotvvmFiles.ToArray();

        /// <summary>
        /// After backslashes become slashes, a file belongs to the project when its path starts
        /// with the project directory; anything else gives null, e.g. a file in another host's temp
        /// folder.
        /// </summary>
        public Task<ProjectInfo?> GetProjectByContainedFilePathAsync(string containedFilePath) =>
            Task.FromResult<ProjectInfo?>(containedFilePath.Replace('\\', '/').StartsWith(project.ProjectDirectory.Replace('\\', '/')) ? project : (ProjectInfo?)null);

        /// <summary>
        /// Every lookup by name, GUID or current project returns the one project, whatever the
        /// argument.
        /// </summary>
        public Task<ProjectInfo> GetCurrentProject() => Task.FromResult(project);
        public Task<ProjectInfo?> GetProjectInfoByUniqueName(string projectUniqueName) => Task.FromResult<ProjectInfo?>(project);
        public Task<ProjectInfo> GetProjectInfoByUniqueNameAsync(string projectUniqueName) => Task.FromResult(project);
        public Task<ProjectInfo> GetProjectInfoByGuidId(Guid projectGuidId) => Task.FromResult(project);
        public bool FileExists(string path) => File.Exists(path);

        /// <summary>
        /// From here on, each member throws NotSupportedException, so a test that reaches one fails
        /// with that exception.
        /// </summary>
        public Task<string[]> GetAllDotvvmFileRelativePaths() => throw new NotSupportedException();
        public Task<ProjectItemInfo> GetProjectItemInfoByFullPath(string projectFullPath, bool throwOnError = false) => throw new NotSupportedException();
        public Task<string> GetCurrentSolutionFileName() => throw new NotSupportedException();
        public Task<string> GetCurrentSolutionDirectory() => throw new NotSupportedException();
        public Task<ProjectItemInfo[]> GetAllCurentProjectResxFilesAsync() => throw new NotSupportedException();
        public Task<ReferenceInfo[]> GetAllProjectReferences(ProjectInfo projectInfo) => throw new NotSupportedException();
        public Task<string> TryGetFullPathAsync(ProjectInfo projectInfo) => throw new NotSupportedException();
        public DocumentInfo? GetActiveDocument() => throw new NotSupportedException();
        public Task ChangeActiveWindowToAsync(string filePath, string viewKind = null) => throw new NotSupportedException();
        public ProjectItemInfo[] GetAllDotvvmProjectItems() => throw new NotSupportedException();
        public Task EnsureDocumentClosedAsync(string fileFullPath) => throw new NotSupportedException();
        public Task<ProjectItemInfo> AddFileToCurrentProjectAsync(string fileFullPath) => throw new NotSupportedException();
        public Task<ProjectItemInfo> AddFileToProjectAsync(Guid projectGuidId, string fileName, string content = null, bool overwrite = false) => throw new NotSupportedException();
        public Task<AddFolderResult> AddFoldersToProjectAsync(Guid projectGuidId, params string[] folderNames) => throw new NotSupportedException();
        public Task AddDotvvmProjectTypeGuidToProjectFileAsync(Guid projectGuidId) => throw new NotSupportedException();
    }
}
