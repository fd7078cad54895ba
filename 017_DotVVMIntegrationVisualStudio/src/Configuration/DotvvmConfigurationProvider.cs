using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.Configuration.Environment;
using DotVVM.Integration.VisualStudio.InfoBarService;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.Telemetry;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using DotVVM.Integration.VisualStudio.VSShared.Configuration;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    /// <summary> "All in one" coordinator of configurations, implements <see cref="IDotvvmConfigurationProvider"/>. This class
    ///  implements a chain of ConfigurationJsonProviders and provides a method to gather JSONs (required as product of these providers),
    ///  and deserialize it into <see cref="DotvvmConfiguration"/> </summary>

    [Export]
    [Export(typeof(IDotvvmConfigurationProvider))]
    public class DotvvmConfigurationProvider : IDotvvmConfigurationProvider
    {
        /// <summary>
        /// Wraps one JSON provider with its per-project last good configuration and the set of
        /// projects it has been told changed.
        /// </summary>
        class ConfigProviderInfo
        {
            /// <summary>
            /// Providers for projects that are not currently selected, if they changes and have higher pririoty, the cache is not updated.
            /// This is common problem for many providers, that are using data from design-time build
            /// </summary>
            public bool TopPriority { get; set; }
            public bool RefreshAlways { get; set; }

            public string Name { get; set; }
            public Dictionary<string, string> LastConfigForProject { get; set; } = new Dictionary<string, string>();
            public HashSet<string> InvalidatedProjects = new HashSet<string>();
            public IConfigurationJsonProvider Provider { get; set; }

            /// <summary>
            /// A provider returning null still yields its last successful JSON for the project, so
            /// a slow or failed run keeps completion working.
            /// </summary>
            public JObject GetConfiguration(ProjectInfo project)
            {
                var config = this.Provider.GetConfiguration(project);
                if (config != null)
                {
                    // sucessful provider - cache the configuration - even if it's not selected project or if it's not the highest priority provider
                    this.LastConfigForProject[project.UniqueName] = config.ToString(Newtonsoft.Json.Formatting.None);
                }
                else if(LastConfigForProject.ContainsKey(project.UniqueName))
                {
                    // cannot get fresh config, use the cached one
                    config = JObject.Parse(this.LastConfigForProject[project.UniqueName]);
                }
                return config;
            }
        }

        /// <summary> The compiler JSON provider </summary>
        private readonly ConfigProviderInfo[] jsonProviders;

        private IProjectSystemService projectSystemService;
        private readonly ICompilerLogger compilerLogger;
        private readonly Workspace workspace;

        /// <summary> A cache of JSON configurations </summary>
        private readonly CachedValue<string, JObject> jsonCache = new CachedValue<string, JObject>();

        /// <summary> A cache of DotvvmConfiguration objects </summary>
        private readonly CachedValue<string, DotvvmConfiguration> objectCache = new CachedValue<string, DotvvmConfiguration>();

        /// <summary> Initializes a new instance of the <see cref="DotvvmConfigurationProvider"/> class. </summary>
        [ImportingConstructor]
        public DotvvmConfigurationProvider([ImportMany] IEnumerable<Lazy<IConfigurationJsonProvider, IConfigurationJsonProviderMetadata>> jsonProviders,
            IProjectSystemService projectSystemServ,
            ICompilerLogger compilerLogger,
            [Import(typeof(VisualStudioWorkspace))] Workspace workspace)
        {
            this.projectSystemService = projectSystemServ;
            this.compilerLogger = compilerLogger;
            this.workspace = workspace;
            // Providers are kept in their declared order; the first one returning JSON wins, so
            // the compiler comes before the serialized file.
            this.jsonProviders = jsonProviders.Order().Select(l => new ConfigProviderInfo { Name = l.Metadata.Name, Provider = l.Value }).ToArray();
            foreach (var provider in this.jsonProviders)
            {
                // RefreshAlways is never set here, so every provider gets the Changed
                // subscription.
                if (!provider.RefreshAlways)
                {
                    Profiler.Note("DotvvmCOnfigurationProvider - cache cleared");
                    provider.Provider.Changed += projectName => this.ConfigChanged(projectName, provider);
                }
            }
        }

        private void JsonSerializer_Error(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            // Marking the error handled lets deserialization skip the bad member instead of
            // failing the whole configuration.
            e.ErrorContext.Handled = true;
            DotvvmOutputWindow.WriteLine($"Could not deserialize object in DotvvmConfiguration: {e.ErrorContext.Error.Message} at {e.ErrorContext.Path} obj: {e.CurrentObject}", writeLogEntry: true);
        }

        /// <summary> Called always on a Changed event, from jsonProvider </summary>
        private void ConfigChanged(string projectName, ConfigProviderInfo provider)
        {
            // The deserialized object is always dropped, but the JSON cache only when the provider
            // is top priority; otherwise the next read rechecks invalidated providers instead.
            this.objectCache.ClearCachedValue(projectName);
            provider.InvalidatedProjects.Add(projectName);
            if(provider.TopPriority)
                this.jsonCache.ClearCachedValue(projectName);

            this.ProjectConfigChanged?.Invoke(projectName);
        }

        /// <summary> Gets configuration for specific project as asynchronous task </summary>
        public async Task<DotvvmConfiguration> GetConfigurationAsync(ProjectInfo project)
        {
            using (var prof = Profiler.Track())
            {
                if (project == null)
                    return DotvvmConfiguration.CreateDefault();

                var projectName = project.UniqueName;
                var cachedConfig = this.objectCache.TryRetrieve(projectName);
                if (cachedConfig != null) return cachedConfig;

                // The Roslyn compilation is needed so configuration types can be resolved against
                // the project's own code.
                var compilation = await workspace.GetRoslynProject(project.FullName).GetCompilationAsync();
                var reflTree = new CompilationTypeFinder(compilation);
                var deserializer = new DotvvmConfigurationDeserializer(reflTree, compilerLogger);

                return this.objectCache.GetOrRetrieve(projectName, () =>
                {
                    deserializer.Error += JsonSerializer_Error;
                    DotvvmConfiguration result = null;
                    
                    var json = this.CreateJson(project);
                    if (json != null)
                    {
                        try
                        {
                            result = deserializer.Deserialize(json);
                        }
                        catch(Exception ex)
                        {
                            DotvvmOutputWindow.WriteLine($"Could not deserialize DotvvmConfiguration: {ex.ToString()}");
                        }
                    }

                    // Can't find config, return default one
                    if (result == null)
                        result = DotvvmConfiguration.CreateDefault();

                    // Set on default configurations too, so every result points at the project
                    // folder.
                    result.ApplicationPhysicalPath = project.FullPath;
                    deserializer.Error -= JsonSerializer_Error;

                    return result;
                });
            }
        }

        /// <summary> Tries to get json configuration using all jsonProviders </summary>
        private JObject CreateJson(ProjectInfo project)
        {
            // retrieve from cache
            var json = this.jsonCache.TryRetrieve(project.UniqueName);

            // the json is not up-to-date anymore - check which provider has the highest priority
            if (json == null)
            {
                // Providers are queried lazily in order; later ones run only when earlier ones
                // return null.
                json = this.jsonProviders.Select(p => p.GetConfiguration(project)).FirstOrDefault(c => c != null);
            }
            else
            {
                // use the cached json if there are no changes
                var providerJson = 
                    this.jsonProviders.Where(p => p.InvalidatedProjects.Contains(project.UniqueName))
                    .Select(p => p.GetConfiguration(project))
                    .FirstOrDefault(c => c != null);

                if (providerJson != null) json = providerJson;
            }

            foreach (var provider in this.jsonProviders)
                provider.InvalidatedProjects.Remove(project.UniqueName);

            // A null result is stored as well, so the next call again runs the provider chain.
            this.jsonCache.Set(project.UniqueName, json);

            return json;
        }

        public event Action<string> ProjectConfigChanged;
    }

    /// <summary>
    /// Adds the private package feed to the package sources, with credentials.
    /// </summary>
    public class DotvvmPrivateNugetFeed
    {
        private readonly NuGet.Configuration.IPackageSourceProvider provider;
        private readonly List<NuGet.Configuration.PackageSource> allSources;

        public DotvvmPrivateNugetFeed(NuGet.Protocol.Core.Types.ISourceRepositoryProvider sourceRepositoryProvider)
        {
            this.provider = sourceRepositoryProvider.PackageSourceProvider;
            this.allSources = provider.LoadPackageSources().ToList();
        }

        private string FeedUrl => EnvironmentConfiguration.Instance.GetApiConfig().GetPrivateNugetFeedUrl();

        public bool IsFeedRegistered()
        {
            return allSources.Any(s => s.Source == FeedUrl);
        }

        public void RegisterFeed(string username, string password)
        {
            var sources = allSources.Where(s => s.Source == FeedUrl).ToList();
            // Duplicate entries for the feed URL are removed, keeping only the first one to
            // update.
            if (sources.Count > 1)
            {
                foreach (var s in sources.Skip(1).ToList())
                {
                    allSources.Remove(s);
                }
            }
            var source = sources.FirstOrDefault();

            // create new source if it doesn't exist
            if (source == null)
            {
                var sourceName = EnvironmentConfiguration.Instance.GetPaths().DefaultDotvvmNugetFeedKey;
                source = new NuGet.Configuration.PackageSource(FeedUrl, sourceName, isEnabled: true);
                allSources.Add(source);
            }

            source.IsEnabled = true;
            // Protocol version 3 and credentials are applied even to an existing source, replacing
            // what it had.
            source.ProtocolVersion = 3;
            source.Credentials = NuGet.Configuration.PackageSourceCredential.FromUserInput(source.Name, username, password, false, "basic,negotiate");

            // save source
            provider.SavePackageSources(allSources);
        }
    }
}
