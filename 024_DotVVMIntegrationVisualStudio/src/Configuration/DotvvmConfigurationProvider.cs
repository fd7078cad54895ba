/*
 * Builds the DotVVM framework configuration for a project from JSON supplied by pluggable
 * providers. It caches the chosen JSON and the deserialized object separately, keyed by the
 * project's unique name. Providers are ranked by their Order metadata, and on a fresh lookup the
 * first one to return JSON wins. A provider's Changed event drops the cached object and marks that
 * provider as invalidated for the project, so the next GetConfiguration asks only the invalidated
 * providers for newer JSON. When deserialization fails, the default configuration is used instead.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DotVVM.Framework.Configuration;
using DotVVM.Integration.VisualStudio.Logging;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Environment;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.NotificationService;
using Microsoft.VisualStudio.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using DotVVM.Integration.VisualStudio.VSShared.Configuration;


namespace DotVVM.Integration.VisualStudio.Configuration
{
    [Export]
    [Export(typeof(IDotvvmConfigurationProvider))]
    public class DotvvmConfigurationProvider : IDotvvmConfigurationProvider
    {
        /// <summary>
        /// Providers in Order-metadata order. Each entry also remembers the last JSON it produced
        /// per project and which projects it was told had changed.
        /// </summary>
        private ConfigProviderInfo[] jsonProviders;
        public event Action<string> ProjectConfigChanged;
        /// <summary>
        /// jsonCache holds the JSON picked by CreateJson, and objectCache holds the
        /// DotvvmConfiguration built from it. Both are keyed by ProjectInfo.UniqueName.
        /// </summary>
        private CachedValue<string, JObject> jsonCache = new CachedValue<string, JObject>();
        private CachedValue<string, DotvvmConfiguration> objectCache = new CachedValue<string, DotvvmConfiguration>();
        private IProjectSystemService projectSystemService;
        private DotvvmConfigurationDeserializer deserializer = new DotvvmConfigurationDeserializer();

        [ImportingConstructor]
        public DotvvmConfigurationProvider([ImportMany] IEnumerable<Lazy<IConfigurationJsonProvider, IConfigurationJsonProviderMetadata>> jsonProviders, IProjectSystemService projectSystemServ)
        {
            // Errors in single members go to JsonSerializer_Error, which marks them handled so
            // that one bad member does not abort the whole configuration.
            deserializer.Error += JsonSerializer_Error;
            this.projectSystemService = projectSystemServ;
            this.jsonProviders = jsonProviders
                .Order()
                .Select(l => new ConfigProviderInfo() { Name = l.Metadata.Name, Provider = l.Value })
                .ToArray();
            foreach (var provider in this.jsonProviders)
            {
                // Providers flagged RefreshAlways get no Changed subscription; the others
                // invalidate caches through ConfigChanged. A C# foreach variable is fresh on each
                // iteration, so each handler captures its own provider.
                if (!provider.RefreshAlways)
                {
                    provider.Provider.Changed += projectName => ConfigChanged(projectName, provider);
                }
            }
        }

        private void JsonSerializer_Error(object sender, ErrorEventArgs e)
        {
            // Setting Handled lets Json.NET skip the failing value and carry on. The error is
            // written to the output window and logged together with its JSON path.
            e.ErrorContext.Handled = true;
            DotvvmOutputWindow.WriteLine(string.Format(
                "Could not deserialize object in DotvvmConfiguration: {0} at {1} obj: {2}",
                e.ErrorContext.Error.Message,
                e.ErrorContext.Path,
                e.CurrentObject.ToString()
            ), true);
            e.ErrorContext.Error.Log(properties: new Dictionary<string, string>
            {
                { "jsonPath", e.ErrorContext.Path },
                { "currentMember", e.ErrorContext.Member?.ToString() }
            });
        }

        class ConfigProviderInfo
        {
            /// <summary>
            /// When set, a change notification from this provider also discards the cached JSON,
            /// not only the deserialized object.
            /// </summary>
            public bool TopPriority { get; set; }

            public bool RefreshAlways { get; set; }

            public string Name { get; set; }

            public IConfigurationJsonProvider Provider { get; set; }

            /// <summary>
            /// Returns the provider's current JSON. If the provider returns null, it returns a
            /// fresh parse of the last JSON that provider produced for the project. Storing a
            /// compact string and parsing it again gives each caller a new JObject. Returns null
            /// only if the provider has never produced JSON for the project.
            /// </summary>
            public JObject GetConfiguration(ProjectInfo project)
            {
                var config = Provider.GetConfiguration(project);
                if (config != null)
                {
                    LastConfigForProject[project.UniqueName] = config.ToString(Formatting.None);
                }
                else if (LastConfigForProject.ContainsKey(project.UniqueName))
                {
                    config = JObject.Parse(LastConfigForProject[project.UniqueName]);
                }

                return config;
            }

            public Dictionary<string, string> LastConfigForProject { get; set; } = new Dictionary<string, string>();
            /// <summary>
            /// Projects whose Changed notification has not yet been consumed by CreateJson.
            /// </summary>
            public HashSet<string> InvalidatedProjects = new HashSet<string>();
        }

        /// <summary>
        /// Drops the deserialized object so the next GetConfiguration rebuilds it. The raw JSON is
        /// dropped only for TopPriority providers; otherwise CreateJson refreshes it from the
        /// invalidated providers. ProjectConfigChanged lets listeners read the configuration again.
        /// </summary>
        private void ConfigChanged(string projectName, ConfigProviderInfo provider)
        {
            objectCache.ClearCachedValue(projectName);
            provider.InvalidatedProjects.Add(projectName);
            if (provider.TopPriority)
            {
                jsonCache.ClearCachedValue(projectName);
            }
            ProjectConfigChanged?.Invoke(projectName);
        }

        public DotvvmConfiguration GetConfiguration(ProjectInfo project)
        {
            // With no project there is no key to cache under, so each call returns a fresh
            // default.
            if (project == null) return DotvvmConfiguration.CreateDefault();

            var projectName = project.UniqueName;

            return objectCache.GetOrRetrieve(projectName, () =>
            {
                DotvvmConfiguration result = null;

                var jConfig = CreateJson(project);
                if (jConfig != null)
                {
                    try
                    {
                        result = deserializer.Deserialize(jConfig);
                    }
                    catch (Exception error)
                    {
                        // Failures of the whole document are logged here and fall through to the
                        // default configuration below.
                        error.Log();
                        DotvvmOutputWindow.WriteLine("Could not deserialize DotvvmConfiguration: " + error.ToString(), false);
                    }
                }
                if (result == null)
                {
                    result = DotvvmConfiguration.CreateDefault();
                }

                // Set on every result, including the default, so that paths resolve against the
                // project folder.
                result.ApplicationPhysicalPath = project.FullPath;

                return result;
            });
        }

        /// <summary>
        /// On a cache miss, asks providers in order and takes the first non-null JSON. On a hit,
        /// asks only providers that reported a change for this project; the first non-null answer
        /// replaces the cached JSON, and otherwise the cached JSON stays. Example: provider A
        /// supplied the cached JSON and provider B's file changed; only B is asked, and if B
        /// returns JSON, it replaces A's.
        /// </summary>
        private JObject CreateJson(ProjectInfo project)
        {
            var cachedResult = jsonCache.TryRetrieve(project.UniqueName);
            if (cachedResult == null)
            {
                cachedResult = jsonProviders.Select(p => p.GetConfiguration(project)).FirstOrDefault(c => c != null);
            }
            else
            {
                var nextConfig = jsonProviders
                    .Where(p => p.InvalidatedProjects.Contains(project.UniqueName))
                    .Select(p => p.GetConfiguration(project))
                    .FirstOrDefault(c => c != null);
                if (nextConfig != null)
                {
                    cachedResult = nextConfig;
                }
            }

            // Marks are cleared on every provider, including any skipped because an earlier one
            // answered, so one notification leads to one refresh.
            foreach (var provider in jsonProviders)
            {
                provider.InvalidatedProjects.Remove(project.UniqueName);
            }

            // Stored even when null. In that case the next call's null check sends the project
            // down the full-query branch again.
            jsonCache.Set(project.UniqueName, cachedResult);
            return cachedResult;
        }
    }
}
