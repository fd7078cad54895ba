// Stand-in for the framework maker's view compiler: the web site's configuration, as its startup class makes it and in
// the shape the package's DotvvmConfigurationDeserializer reads (section and member names as in the framework).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Configuration;

namespace DotVVM.Compiler
{
    public static class StartupRunner
    {
        /// <summary>The default configuration, given to Configure of each IDotvvmStartup class of the web site.</summary>
        public static DotvvmConfiguration Configure(Assembly webSite, string webSitePath)
        {
            var configuration = DotvvmConfiguration.CreateDefault();
            configuration.ApplicationPhysicalPath = webSitePath;
            var startups = webSite.GetTypes()
                .Where(t => typeof(IDotvvmStartup).IsAssignableFrom(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
                .ToList();
            if (startups.Count == 0)
                throw new InvalidOperationException($"The assembly {webSite.GetName().Name} has no class that implements IDotvvmStartup.");
            foreach (var startup in startups)
                ((IDotvvmStartup)Activator.CreateInstance(startup)).Configure(configuration, webSitePath);
            return configuration;
        }
    }

    public static class ConfigurationWriter
    {
        public static Dictionary<string, object> Write(DotvvmConfiguration configuration) => new Dictionary<string, object>
        {
            ["ApplicationPhysicalPath"] = configuration.ApplicationPhysicalPath,
            ["Markup"] = new Dictionary<string, object>
            {
                ["Controls"] = configuration.Markup.Controls.Select(c => new Dictionary<string, object>
                {
                    ["TagPrefix"] = c.TagPrefix, ["TagName"] = c.TagName, ["Namespace"] = c.Namespace, ["Assembly"] = c.Assembly, ["Src"] = c.Src
                }).ToList(),
                ["Assemblies"] = configuration.Markup.Assemblies.ToList(),
                ["DefaultDirectives"] = configuration.Markup.DefaultDirectives.ToDictionary(d => d.Key, d => (object)d.Value),
                ["ImportedNamespaces"] = configuration.Markup.ImportedNamespaces.Select(i => new Dictionary<string, object>
                {
                    ["Namespace"] = i.Namespace, ["Alias"] = i.Alias
                }).ToList(),
                ["DefaultExtensionParameters"] = configuration.Markup.DefaultExtensionParameters.Select(p => new Dictionary<string, object>
                {
                    ["Identifier"] = p.Identifier,
                    ["ParameterType"] = new Dictionary<string, object> { ["Namespace"] = p.ParameterType?.Namespace, ["Name"] = p.ParameterType?.Name },
                    ["Inherit"] = p.Inherit
                }).ToList(),
            },
            ["RouteTable"] = configuration.RouteTable.ToDictionary(r => r.RouteName, r => (object)new Dictionary<string, object>
            {
                ["Url"] = r.Url, ["VirtualPath"] = r.VirtualPath
            }),
            ["Security"] = new Dictionary<string, object>
            {
                ["SessionIdCookieName"] = configuration.Security.SessionIdCookieName,
                ["FrameOptionsSameOrigin"] = Flag(configuration.Security.FrameOptionsSameOrigin),
                ["FrameOptionsCrossOrigin"] = Flag(configuration.Security.FrameOptionsCrossOrigin),
                ["XssProtectionHeader"] = Flag(configuration.Security.XssProtectionHeader),
                ["ContentTypeOptionsHeader"] = Flag(configuration.Security.ContentTypeOptionsHeader),
                ["VerifySecFetchForCommands"] = Flag(configuration.Security.VerifySecFetchForCommands),
                ["RequireSecFetchHeaders"] = Flag(configuration.Security.RequireSecFetchHeaders),
            },
            ["ExperimentalFeatures"] = new Dictionary<string, object>
            {
                ["LazyCsrfToken"] = Flag(configuration.ExperimentalFeatures.LazyCsrfToken),
                ["ServerSideViewModelCache"] = Flag(configuration.ExperimentalFeatures.ServerSideViewModelCache),
                ["ExplicitAssemblyLoading"] = new Dictionary<string, object> { ["Enabled"] = configuration.ExperimentalFeatures.ExplicitAssemblyLoading.Enabled },
            },
            ["DefaultCulture"] = configuration.DefaultCulture,
            ["ClientSideValidation"] = configuration.ClientSideValidation,
            ["Debug"] = configuration.Debug,
            ["CompiledViewsAssemblies"] = configuration.CompiledViewsAssemblies?.ToList(),
            // Properties and property groups the configuration adds to controls beyond their classes: none here.
            ["properties"] = new Dictionary<string, object>(),
            ["propertyGroups"] = new Dictionary<string, object>(),
        };

        private static Dictionary<string, object> Flag(DotvvmFeatureFlag flag) => new Dictionary<string, object>
        {
            ["Enabled"] = flag.Enabled, ["IncludedRoutes"] = flag.IncludedRoutes.ToList(), ["ExcludedRoutes"] = flag.ExcludedRoutes.ToList()
        };
    }
}
