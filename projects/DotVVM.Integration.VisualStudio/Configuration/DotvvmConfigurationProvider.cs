/*
 * Builds a project's DotVVM configuration, control property descriptors and property group
 * descriptors from JSON returned by an ordered set of MEF-imported providers. Each result is
 * deserialized against the project's Roslyn compilation and cached under the project's unique
 * name. The three public Get methods share one shape. They return defaults for the empty project
 * or for a project missing from the workspace. Otherwise they build a deserializer and, inside the
 * cache callback, call CreateJson and deserialize, falling back to an empty or default value on
 * failure. Provider Changed events reach ConfigChanged, which clears the parsed caches, flags the
 * project for re-query and raises ProjectConfigChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.EditorIntellisense;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using ProjectInfo = DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment.ProjectInfo;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.VSShared.Configuration;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel.Composition;
using System.IO;
using DotVVM.Integration.VisualStudio.InfoBarService;

namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export]
    [Export(typeof(IDotvvmConfigurationProvider))]
    public class DotvvmConfigurationProvider : IDotvvmConfigurationProvider
    {
        private readonly ConfigProviderInfo[] jsonProviders;
        private IProjectSystemService projectSystemService;
        private readonly ICompilerLogger compilerLogger;
        private readonly Workspace workspace;

        private readonly CachedValue<string, JObject> jsonCache = new CachedValue<string, JObject>();
        private readonly CachedValue<string, DotvvmConfiguration> projecConfigurationCache = new CachedValue<string, DotvvmConfiguration>();
        private readonly CachedValue<string, Dictionary<string, List<RawDotvvmPropertyDescriptor>>> projectControlsCache = new CachedValue<string, Dictionary<string, List<RawDotvvmPropertyDescriptor>>>();
        private readonly CachedValue<string, Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>> projectPropertyGroupsCache = new CachedValue<string, Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>>();

        [ImportingConstructor]
        public DotvvmConfigurationProvider(
            [ImportMany] IEnumerable<Lazy<IConfigurationJsonProvider, IConfigurationJsonProviderMetadata>> jsonProviders,
            IProjectSystemService projectSystemServ,
            ICompilerLogger compilerLogger,
            [Import(typeof(Microsoft.VisualStudio.LanguageServices.VisualStudioWorkspace))] Workspace workspace)
        {
            this.projectSystemService = projectSystemServ;
            this.compilerLogger = compilerLogger;
            this.workspace = workspace;
            // Orderer.Order sorts the providers by their Before/After ordering metadata.
            // CreateJson relies on this order because the first non-null JSON wins. Reading
            // l.Value here creates every provider when this class is constructed.
            this.jsonProviders = Orderer.Order(jsonProviders).Select(l => new ConfigProviderInfo
            {
                Name = l.Metadata.Name,
                Provider = l.Value
            }).ToArray();
            foreach (var provider in this.jsonProviders)
            {
                // attach JSON change notification 
                if (!provider.RefreshAlways)
                {
                    // The foreach variable is fresh on each iteration, so each handler captures
                    // and flags its own provider.
                    provider.Provider.Changed += projectName => ConfigChanged(projectName, provider);
                }
            }
        }

        /// <summary>
        /// Setting Handled lets deserialization carry on past the bad value instead of aborting.
        /// The problem is only reported to the output window.
        /// </summary>
        private void JsonSerializer_Error(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs e)
        {
            e.ErrorContext.Handled = true;
            DotvvmOutputWindow.WriteLine("Could not deserialize object in DotvvmConfiguration: " + e.ErrorContext.Error.Message + " at " + e.ErrorContext.Path + " obj: " + e.CurrentObject, true);
        }

        /// <summary>
        /// The parsed configuration, control property and property group caches are cleared here. The project is recorded as
        /// invalidated so CreateJson queries this provider again even when JSON is cached.
        /// </summary>
        private void ConfigChanged(string projectName, ConfigProviderInfo provider)
        {
            // invalidate caches
            projecConfigurationCache.ClearCachedValue(projectName);
            projectControlsCache.ClearCachedValue(projectName);
            projectPropertyGroupsCache.ClearCachedValue(projectName);

            provider.InvalidatedProjects.Add(projectName);

            // For a TopPriority provider the cached JSON is also dropped. CreateJson then takes
            // its full path and asks every provider in order again. Otherwise only the flagged
            // providers are re-queried against the cached JSON.
            if (provider.TopPriority)
            {
                jsonCache.ClearCachedValue(projectName);
            }

            // Listeners are notified only after the caches are cleared, so a handler that calls
            // back into the Get methods retrieves fresh data.
            this.ProjectConfigChanged?.Invoke(projectName);
        }

        public async Task<DotvvmConfiguration> GetConfigurationAsync(ProjectInfo projectInfo)
        {
            if (ProjectInfo.Empty.Id == projectInfo.Id)
            {
                return DotvvmConfiguration.CreateDefault();
            }

            var uniqueName = projectInfo.UniqueName;

            // A project that Roslyn's workspace does not know yields the default configuration,
            // and nothing is cached for it.
            var project = workspace.GetRoslynProject(projectInfo.FullName);
            if (project == null)
            {
                return DotvvmConfiguration.CreateDefault();
            }

            // The compilation and deserializer are built before the cache lookup, on every call.
            var compilation = await project.GetCompilationAsync();
            var typeFinder = new CompilationTypeFinder(compilation);
            var deserializer = new DotvvmConfigurationDeserializer(typeFinder, compilerLogger);
            return this.projecConfigurationCache.GetOrRetrieve(uniqueName, () =>
            {
                // The handler is attached just for this deserialization. Because exceptions from
                // Deserialize are caught, the detach further down still runs.
                deserializer.Error += JsonSerializer_Error;

                DotvvmConfiguration configuration = null;
                JObject json = CreateJson(projectInfo);
                if (json != null)
                {
                    try
                    {
                        configuration = deserializer.Deserialize(json);
                    }
                    catch (Exception e)
                    {
                        DotvvmOutputWindow.WriteLine("Could not deserialize DotvvmConfiguration: " + e.ToString());
                    }
                }

                if (configuration == null)
                {
                    configuration = DotvvmConfiguration.CreateDefault();
                }

                // The physical path is set on both the deserialized and the default configuration.
                // A null ProjectDirectory becomes an empty string.
                configuration.ApplicationPhysicalPath = projectInfo.ProjectDirectory ?? "";

                deserializer.Error -= JsonSerializer_Error;

                return configuration;
            });
        }

        public async Task<Dictionary<string, List<RawDotvvmPropertyDescriptor>>> GetControlPropertiesAsync(ProjectInfo projectInfo)
        {
            if (ProjectInfo.Empty.Id == projectInfo.Id)
            {
                return new Dictionary<string, List<RawDotvvmPropertyDescriptor>>();
            }
            var uniqueName = projectInfo.UniqueName;
            var project = workspace.GetRoslynProject(projectInfo.FullName);
            if (project == null)
            {
                return new Dictionary<string, List<RawDotvvmPropertyDescriptor>>();
            }
            var compilation = await project.GetCompilationAsync();
            var typeFinder = new CompilationTypeFinder(compilation);
            var deserializer = new DotvvmConfigurationDeserializer(typeFinder, compilerLogger);
            return projectControlsCache.GetOrRetrieve(uniqueName, () =>
            {
                deserializer.Error += JsonSerializer_Error;

                Dictionary<string, List<RawDotvvmPropertyDescriptor>> controlProperties = null;
                JObject json = CreateJson(projectInfo);
                if (json != null)
                {
                    try
                    {
                        // The deserialized pairs are copied into a new Dictionary. Any exception
                        // here leaves controlProperties null, so the empty fallback below is used.
                        controlProperties = deserializer
                                .DeserializeControlProperties(json)
                                .ToDictionary(
                                    item => item.Key,
                                    item => item.Value);
                    }
                    catch (Exception e)
                    {
                        DotvvmOutputWindow.WriteLine("Could not deserialize DotvvmConfiguration: " + e.ToString());
                    }
                }

                if (controlProperties == null)
                {
                    controlProperties = new Dictionary<string, List<RawDotvvmPropertyDescriptor>>();
                }
                
                deserializer.Error -= JsonSerializer_Error;

                return controlProperties;
            });
        }

        public async Task<Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>> GetControlPropertyGroupsAsync(ProjectInfo projectInfo)
        {
            if (ProjectInfo.Empty.Id == projectInfo.Id)
            {
                return new Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>();
            }
            var uniqueName = projectInfo.UniqueName;
            var project = workspace.GetRoslynProject(projectInfo.FullName);
            if (project == null)
            {
                return new Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>();
            }
            var compilation = await project.GetCompilationAsync();
            var typeFinder = new CompilationTypeFinder(compilation);
            var deserializer = new DotvvmConfigurationDeserializer(typeFinder, compilerLogger);
            return this.projectPropertyGroupsCache.GetOrRetrieve(uniqueName, () =>
            {
                deserializer.Error += JsonSerializer_Error;

                Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>> propertyGroups = null;
                JObject json = CreateJson(projectInfo);
                if (json != null)
                {
                    try
                    {
                        // Mirrors the control-properties path above, but for property groups, with
                        // the same empty-dictionary fallback.
                        propertyGroups = deserializer
                                .DeserializeControlPropertyGroups(json)
                                .ToDictionary(
                                    item => item.Key,
                                    item => item.Value);
                    }
                    catch (Exception e)
                    {
                        DotvvmOutputWindow.WriteLine("Could not deserialize DotvvmConfiguration: " + e.ToString());
                    }
                }

                if (propertyGroups == null)
                {
                    propertyGroups = new Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>>();
                }

                deserializer.Error -= JsonSerializer_Error;

                return propertyGroups;
            });
        }

        private JObject CreateJson(ProjectInfo project)
        {
            // The JSON cache is keyed by the project's UniqueName, the same key that ConfigChanged
            // flags.
            JObject result = this.jsonCache.TryRetrieve(project.UniqueName);
            if (result == null)
            {
                // invalidate all providers, try initialize cache
                result = jsonProviders
                    .Select(p => p.GetConfiguration(project))
                    .FirstOrDefault(c => c != null);
            }
            else
            {
                // invalidate all providers following the 'cache' provider
                var invalidatedConfig = jsonProviders
                    .Where(p => p.InvalidatedProjects.Contains(project.UniqueName))
                    .Select(p => p.GetConfiguration(project))
                    .FirstOrDefault(c => c != null);

                if (invalidatedConfig != null)
                    result = invalidatedConfig;
            }
            // Every provider's flag for this project is cleared after either path, including
            // providers skipped because an earlier one answered.
            foreach (var provider in jsonProviders)
                provider.InvalidatedProjects.Remove(project.UniqueName);
            // The result is stored even when null, so a later call finds no cached JSON and takes
            // the full path again.
            jsonCache.Set(project.UniqueName, result);
            return result;
        }

        public event Action<string> ProjectConfigChanged;

        /// <summary>
        /// Pairs a provider with its per-project invalidation flags and the last JSON it produced
        /// for each project.
        /// </summary>
        private class ConfigProviderInfo
        {
            public bool TopPriority { get; set; }
            public bool RefreshAlways { get; set; }
            public string Name { get; set; }
            public IConfigurationJsonProvider Provider { get; set; }

            /// <summary>
            /// Snapshots are kept as compact strings and reparsed on use, so each caller gets a new
            /// JObject and cannot alter the stored copy.
            /// </summary>
            public Dictionary<string, string> LastConfigForProject { get; set; } = new Dictionary<string, string>();

            public HashSet<string> InvalidatedProjects = new HashSet<string>(StringComparer.Ordinal);
            /// <summary>
            /// When the provider returns null, the last non-null JSON it produced for that project
            /// is replayed. The method returns null only when the provider has never answered for
            /// that project.
            /// </summary>
            public JObject GetConfiguration(ProjectInfo project)
            {
                var config = Provider.GetConfiguration(project);
                if (config != null)
                {
                    this.LastConfigForProject[project.UniqueName] = config.ToString(Formatting.None);
                }
                else if (LastConfigForProject.ContainsKey(project.UniqueName))
                {
                    config = JObject.Parse(LastConfigForProject[project.UniqueName]);
                }
                return config;
            }
        }
    }
}
