/*
 * Rebuilds a DotVVM configuration and per-control property metadata from JSON. Deserialize removes
 * an optional "config" wrapper and reads the rest into a DTO with one shared JsonSerializer, whose
 * converter handles the resources section. It then copies each section onto a fresh default
 * DotvvmConfiguration. Each section is mapped inside ExecuteSafe, so a section that throws is
 * logged through the compiler logger and skipped, and the load goes on.
 * DeserializeControlProperties and DeserializeControlPropertyGroups lazily yield one list per
 * control and parse every entry on its own. Json.NET errors from the shared serializer reach
 * subscribers of Error only while its handler is attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.LanguageServices;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.ControlTree.Validation.ViewModel;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Hosting;
using DotVVM.Framework.ResourceManagement;
using DotVVM.Framework.Routing;
using DotVVM.Integration.VisualStudio.Common;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using DotVVM.Integration.VisualStudio.Compiler;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.VSShared.Configuration.DTOs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace DotVVM.Integration.VisualStudio.VSShared.Configuration
{
    public class DotvvmConfigurationDeserializer
    {
        /// <summary>
        /// Built once in the constructor by CreateSettings and reused by every Deserialize call, so
        /// its converter and settings apply to the whole DTO graph.
        /// </summary>
        private readonly JsonSerializer settings;
        /// <summary>
        /// Resolves binding extension parameter types by namespace and name when the markup section
        /// is mapped.
        /// </summary>
        private CompilationTypeFinder typeFinder;
        private readonly ICompilerLogger compilerLogger;

        public DotvvmConfigurationDeserializer(
            CompilationTypeFinder typeFinder, ICompilerLogger compilerLogger)
        {
            this.typeFinder = typeFinder;
            this.compilerLogger = compilerLogger;
            this.settings = CreateSettings();
        }

        /// <summary>
        /// Raised with Json.NET's ErrorEventArgs for each error the shared serializer reports
        /// during ToObject. Setting e.ErrorContext.Handled in a handler lets Json.NET skip the
        /// failing member and continue.
        /// </summary>
        public event Action<object, ErrorEventArgs> Error;

        public DotvvmConfiguration Deserialize(JObject json)
        {
            // The handler is attached only around the ToObject call, so errors raised during that
            // call reach Error once.
            settings.Error += Settings_Error;
            json = TryUnwrapConfiguration(json);
            var dto = json.ToObject<DotvvmConfigurationDTO>(settings);
            settings.Error -= Settings_Error;

            // Starting from framework defaults means any section that the DTO omits keeps its
            // default values, because each Map overload returns early on a null DTO.
            var dotvvm = DotvvmConfiguration.CreateDefault();

            // These assignments run outside ExecuteSafe, so an exception here reaches the caller.
            dotvvm.ApplicationPhysicalPath = dto.ApplicationPhysicalPath;
            
            ExecuteSafe(() =>
            {
                Map(dotvvm.Markup, dto.Markup);
            }, "Could not resolve Markup section.");
         
            ExecuteSafe(() =>
            {
                Map(dotvvm.RouteTable, dto.RouteTable);
            }, "Could not resolve RouteTable section.");
            
            ExecuteSafe(() =>
            {
                Map(dotvvm.Resources, dto.Resources);
            }, "Could not resolve Resources section.");
           
            ExecuteSafe(() =>
            {
                Map(dotvvm.Security, dto.Security);
            }, "Could not resolve MaSecurityrkup section.");

            ExecuteSafe(() =>
            {
                Map(dotvvm.Runtime, dto.Runtime);
            }, "Could not resolve Runtime section.");

            ExecuteSafe(() =>
            {
                Map(dotvvm.ExperimentalFeatures, dto.ExperimentalFeatures);
            }, "Could not resolve ExperimentalFeatures section.");

            // These scalar values are also copied without ExecuteSafe, so a setter that throws
            // aborts the whole Deserialize call.
            dotvvm.DefaultCulture = dto.DefaultCulture;
            dotvvm.ClientSideValidation = dto.ClientSideValidation;
            dotvvm.Debug = dto.Debug;
            dotvvm.CompiledViewsAssemblies = dto.CompiledViewsAssemblies;
            return dotvvm;
        }

        /// <summary>
        /// Expects an object keyed by control name, each value an object keyed by property name,
        /// optionally wrapped in a "properties" key. Because this is an iterator, no work runs
        /// until the result is enumerated.
        /// </summary>
        public IEnumerable<KeyValuePair<string, List<RawDotvvmPropertyDescriptor>>> DeserializeControlProperties(JObject json)
        {
            settings.Error += Settings_Error;
            json = TryUnwrapConfiguration(json, "properties");
            settings.Error -= Settings_Error;

            foreach (var mainProperty in json.Properties())
            {
                var mainPropertyValue = mainProperty.Value as JObject;

                var properties = new List<RawDotvvmPropertyDescriptor>();
               
                foreach (var property in mainPropertyValue.Properties())
                {
                    // Each property is parsed under its own ExecuteSafe, so a bad entry is logged
                    // and left out. For example, a control with three properties where the second
                    // fails yields a list of two.
                    ExecuteSafe(() =>
                    {
                        properties.Add(ParseProperty(property));
                    });
                }

                // A pair is yielded for every control, even one whose properties all failed, and
                // that control gets an empty list.
                yield return new KeyValuePair<string, List<RawDotvvmPropertyDescriptor>>(mainProperty.Name, properties);
            }
        }
     

        /// <summary>
        /// Converts the value with a new default serializer, so the shared serializer's converter
        /// and Error handler are not involved. Name is then set from the JSON key, which overwrites
        /// any name found inside the value.
        /// </summary>
        private RawDotvvmPropertyDescriptor ParseProperty(JProperty token)
        {
            string tokenName = token.Name; 
            
            var value = (RawDotvvmPropertyDescriptor)token.Value.ToObject(typeof(RawDotvvmPropertyDescriptor), JsonSerializer.CreateDefault(new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.None
            }));

            value.Name = tokenName;

            return value;
        }

        /// <summary>
        /// Works like DeserializeControlProperties, but the optional wrapper key is
        /// "propertyGroups".
        /// </summary>
        public IEnumerable<KeyValuePair<string, List<RawDotvvmPropertyGroupDescriptor>>> DeserializeControlPropertyGroups(JObject json)
        {
            settings.Error += Settings_Error;
            json = TryUnwrapConfiguration(json, "propertyGroups");
            settings.Error -= Settings_Error;

            foreach (var mainProperty in json.Properties())
            {
                var mainPropertyValue = mainProperty.Value as JObject;

                var propertyGroups = new List<RawDotvvmPropertyGroupDescriptor>();

                foreach (var property in mainPropertyValue.Properties())
                {
                    ExecuteSafe(() =>
                    {
                        propertyGroups.Add(ParsePropertyGroup(property));
                    });
                }

                yield return new KeyValuePair<string, List<RawDotvvmPropertyGroupDescriptor>>(mainProperty.Name, propertyGroups);
            }
        }

        /// <summary>
        /// Same as ParseProperty, for a property group descriptor.
        /// </summary>
        private RawDotvvmPropertyGroupDescriptor ParsePropertyGroup(JProperty token)
        {
            string tokenName = token.Name;

            var value = (RawDotvvmPropertyGroupDescriptor)token.Value.ToObject(typeof(RawDotvvmPropertyGroupDescriptor), JsonSerializer.CreateDefault(new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.None
            }));

            value.Name = tokenName;

            return value;
        }


        /// <summary>
        /// Returns the wrapper's value when the key is present and the object itself otherwise. For
        /// example, {"config": {"debug": true}} yields {"debug": true}. A wrapper whose value is
        /// not an object makes the cast throw.
        /// </summary>
        private JObject TryUnwrapConfiguration(JObject json, string enclosingProperty = "config")
        {
            //Some files may include enclosing property - in such case use it's value
            if (json.TryGetValue(enclosingProperty, out var configContent))
            {
                return (JObject)configContent;
            }
            return json;
        }

        private void Settings_Error(object sender, ErrorEventArgs e)
        {
            // Re-raises the event with this deserializer as the sender instead of the serializer.
            this.Error?.Invoke(this, e);
        }

        private void Map(DotvvmExperimentalFeaturesConfiguration dotvvm, DotvvmExperimentalFeaturesConfigurationDTO dto)
        {
            if (dto == null) return;
           
            this.Map(dotvvm.LazyCsrfToken, dto.LazyCsrfToken);
            this.Map(dotvvm.ServerSideViewModelCache, dto.ServerSideViewModelCache);
            this.Map(dotvvm.ExplicitAssemblyLoading, dto.ExplicitAssemblyLoading);
        }

        private void Map(DotvvmFeatureFlag dotvvm, DotvvmFeatureFlagDTO dto)
        {
            if (dto == null) return;

            dotvvm.Enabled = dto.Enabled;
            // Copying the routes into hash sets drops duplicates, so ["a", "a", "b"] becomes a set
            // of two routes.
            dotvvm.IncludedRoutes = dto.IncludedRoutes.ToHashSet();
            dotvvm.ExcludedRoutes = dto.ExcludedRoutes.ToHashSet();
        }

        private void Map(DotvvmGlobalFeatureFlag dotvvm, DotvvmGlobalFeatureFlagDTO dto)
        {
            if (dto == null) return;

            dotvvm.Enabled = dto.Enabled;
        }

        private void Map(DotvvmRuntimeConfiguration dotvvm, DotvvmRuntimeConfigurationDTO dto)
        {
            
        }

        /// <summary>
        /// The header settings are passed to whichever Map overload matches their flag type, and
        /// each overload ignores a null DTO.
        /// </summary>
        private void Map(DotvvmSecurityConfiguration dotvvm, DotvvmSecurityConfigurationDTO dto)
        {
            if (dto == null) return;

            dotvvm.SessionIdCookieName = dto.SessionIdCookieName;
            Map(dotvvm.FrameOptionsSameOrigin,dto.FrameOptionsSameOrigin);
            Map(dotvvm.FrameOptionsCrossOrigin, dto.FrameOptionsCrossOrigin);
            Map(dotvvm.XssProtectionHeader, dto.XssProtectionHeader);
            Map(dotvvm.ContentTypeOptionsHeader, dto.ContentTypeOptionsHeader);
            Map(dotvvm.VerifySecFetchForCommands, dto.VerifySecFetchForCommands);
            Map(dotvvm.RequireSecFetchHeaders, dto.RequireSecFetchHeaders);
        }

        /// <summary>
        /// Each route is added under its JSON key with its URL and virtual path. There is no null
        /// check here, so a missing route table throws, and the caller's ExecuteSafe only logs it.
        /// </summary>
        private void Map(DotvvmRouteTable dotvvm, Dictionary<string, RouteBaseDTO> dto)
        {
            foreach (var route in dto)
            {
                var routeValue = route.Value;
                dotvvm.Add(route.Key, routeValue.Url, routeValue.VirtualPath, null);
            }
        }

        private void Map(DotvvmResourceRepository dotvvm, ResourceRepositoryDTO dto)
        {
            if (dto == null) return;

            // Each named parent is mapped recursively into a new repository before it is
            // registered. The parents loop has no guard of its own, so a throw here stops the rest
            // of this repository at the caller's ExecuteSafe.
            foreach (var dependencyResource in dto.Parents)
            {
                var depResource = new DotvvmResourceRepository();

                Map(depResource, dependencyResource.Value);

                dotvvm.RegisterNamedParent(dependencyResource.Key, depResource);

            }
            foreach (var resourcePair in dto.Resources)
            {
                // Each resource gets its own guard, so one resource that fails to map or register
                // does not stop the others.
                ExecuteSafe(() =>
                {
                    dotvvm.Register(resourcePair.Key, Map(resourcePair.Value), true);
                }, "Resource could not be registered: " + resourcePair.Key);
            }
        }



        /// <summary>
        /// The resource kind depends on which data is present. Non-empty inline code wins over a
        /// location, and when neither is present an UnknownResource placeholder keeps the render
        /// position and dependencies. For example, a DTO with both Code and Location becomes an
        /// inline resource. A null DTO passes both checks and throws on dto.RenderPosition, which
        /// the caller's ExecuteSafe logs.
        /// </summary>
        private IResource Map(ResourceHierarchyDTO dto)
        {
            if (!string.IsNullOrEmpty(dto?.Code))
            {
                return CreateInlineResource(dto);
            }
          
                if (dto?.Location != null)
                {
                    return CreateLinkResource(dto);
                }
                 return new UnknownResource(dto.RenderPosition)
                {
                    Dependencies = dto.Dependencies
                };

        }

        private IResource CreateInlineResource(ResourceHierarchyDTO dto)
        {
            // The design-time inline resource is the fallback and is replaced when the MIME type
            // is exactly "text/javascript" or "text/css". String.Equals here is ordinal and
            // case-sensitive, so "text/JavaScript" falls through to the fallback.
            ResourceBase resource = new DesignTimeInlineResource(dto.Code);

            if (String.Equals(dto.MimeType, "text/javascript"))
            {
                resource = new InlineScriptResource(dto.Code, dto.RenderPosition, false);
            }
            else if (String.Equals(dto.MimeType, "text/css"))
            {
                resource = new InlineStylesheetResource(dto.Code);
            }
            else
            {
                resource.Dependencies = dto?.Dependencies;
            }

            return resource;
        }

        private IResource CreateLinkResource(ResourceHierarchyDTO dto)
        {
            // The location is mapped before the resource type is chosen because every link
            // resource constructor needs it.
            var location = Map(dto.Location);
            LinkResourceBase resource;

            if (String.Equals(dto.MimeType, "text/javascript"))
            {
                resource = new ScriptResource(location, true);
            }
            else if (String.Equals(dto.MimeType, "text/css"))
            {
                resource = new StylesheetResource(location);
            }
            else
            {
                resource = new DesignTimeUnknownLinkResource(dto.RenderPosition, dto.MimeType, location);
            }

            // The settings below are applied to whichever of the three link resources was chosen.
            resource.Dependencies = dto.Dependencies;
            resource.IntegrityHash = dto.IntegrityHash;
            resource.VerifyResourceIntegrity = dto.VerifyResourceIntegrity;
            resource.LocationFallback = Map(dto.LocationFallback);


            return resource;
        }

        private ResourceLocationFallback Map(ResourceLocationFallbackDTO dto)
        {
            if(dto == null) return null;
            // Each alternative location goes through the same location rules as the primary one,
            // in JSON order.
            return new ResourceLocationFallback(dto.JavascriptCondition, dto.AlternativeLocations.Select(Map).ToArray());
        }

        /// <summary>
        /// Fields are checked in a fixed order: Code, Name as an embedded resource, FilePath, then
        /// Url. For example, a DTO with both FilePath and Url becomes a file location. With none of
        /// them set, the result is UnknownResourceLocation, whose GetUrl throws.
        /// </summary>
        private IResourceLocation Map(ResourceLocationHierarchyDTO dto)
        {
            if (!string.IsNullOrEmpty(dto.Code))
            {
                return new InlineResourceLocation(dto.Code);
            }
            if (!string.IsNullOrEmpty(dto.Name))
            {
                return new DesignTimeEmbededResourceLocation(dto.Name, dto.Assembly, dto.DebugFilePath);
            }
            if (!string.IsNullOrEmpty(dto.FilePath))
            {
                return new FileResourceLocation(dto.FilePath);
            }
            if (!string.IsNullOrEmpty(dto.Url))
            {
                return new UrlResourceLocation(dto.Url);
            }
            return new UnknownResourceLocation();
        }

        private void Map(DotvvmMarkupConfiguration dotvvm, DotvvmMarkupConfigurationDTO dto)
        {
            if (dto == null) return;

            // MapCollection clears the default collections first, so the JSON replaces the
            // defaults instead of merging with them. Assemblies and default directives are copied
            // unchanged.
            MapCollection(dotvvm.Controls, dto.Controls, Map);
            MapCollection(dotvvm.Assemblies, dto.Assemblies, src => src);
            MapCollection(dotvvm.DefaultDirectives, dto.DefaultDirectives, src => src);
            MapCollection(dotvvm.ImportedNamespaces, dto.ImportedNamespaces, Map);
            MapCollection(dotvvm.DefaultExtensionParameters, dto.DefaultExtensionParameters, Map);
        }

        private BindingExtensionParameter Map(BindingExtensionParameterDTO dto)
        {
            // The parameter type is looked up in the project's compilation by its namespace and
            // name.
            var type = typeFinder.FindType(dto.ParameterType.Namespace, dto.ParameterType.Name);

            return new DesignTimeBindingExtensionParameter(dto.Identifier, type, dto.Inherit);
        }

        private NamespaceImport Map(NamespaceImportDTO dto)
        {
            return new NamespaceImport(dto.Namespace, dto.Alias);
        }

        private DotvvmControlConfiguration Map(DotvvmControlConfigurationDTO dto)
        {
            return new DotvvmControlConfiguration()
            {
                Assembly = dto.Assembly,
                Namespace = dto.Namespace,
                Src = dto.Src,
                TagName = dto.TagName,
                TagPrefix = dto.TagPrefix
            };
        }
        /// <summary>
        /// Catches any exception, logs it at debug level with the class name, the given or generic
        /// message, the exception message and the stack trace, and does not rethrow, so the caller
        /// moves on to its next step.
        /// </summary>
        private void ExecuteSafe(Action action, string failureMessage = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                compilerLogger.LogDebug($"{this.GetType().Name}: {failureMessage ?? "Could not deserialize part of the configuration file."}.\n{e.Message}\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// The destination is cleared first, null source items are skipped, and the rest are mapped
        /// in order. For example, source [a, null, b] leaves the destination as [map(a), map(b)].
        /// </summary>
        private void MapCollection<TDest,TSrc>(ICollection<TDest> destination, ICollection<TSrc> source, Func<TSrc, TDest> map)
        {
            destination.Clear();
            foreach (var item in source.Where(s => s != null))
            {
                destination.Add(map(item));
            }
        }

        private JsonSerializer CreateSettings()
        {
            var serializer = new JsonSerializer();
            // With TypeNameHandling set to None, $type entries in the JSON cannot choose which CLR
            // types get created.
            serializer.TypeNameHandling = TypeNameHandling.None;
            // This converter takes over every ResourceRepositoryDTO in the graph, which turns the
            // nested resource groups into one flat dictionary.
            serializer.Converters.Add(new ResourceRepositoryJsonConverter(compilerLogger));
            return serializer;
        }
    }

    /// <summary>
    /// Placeholder for design-time analysis of a resource that has neither code nor location.
    /// Render always throws.
    /// </summary>
    internal class UnknownResource : ResourceBase
    {
        public UnknownResource(ResourceRenderPosition renderPosition) : base(renderPosition)
        {
        }

        public override void Render(Framework.Controls.IHtmlWriter writer, IDotvvmRequestContext context, string resourceName)
        {
            throw new NotSupportedException("This resource is only for design time semantic purposes.");
        }
    }

    /// <summary>
    /// Placeholder location used when a DTO names no code, embedded name, file or URL. GetUrl
    /// always throws.
    /// </summary>
    internal class UnknownResourceLocation : IResourceLocation
    {
        public string GetUrl(IDotvvmRequestContext context, string name)
        {
            throw new InvalidOperationException($"The Location of the resource {name} is unknown! This should happen only when deserializing DotVVM 1.0.x configuration.");
        }
    }

}
