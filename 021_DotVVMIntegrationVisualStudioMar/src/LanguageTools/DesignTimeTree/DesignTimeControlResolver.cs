/*
 * Resolves DotVVM controls and attached properties against a Roslyn compilation, so markup can be
 * analysed at design time without loading assemblies. Compiled controls are looked up by namespace
 * and name through the CompilationTypeFinder. Markup controls get their base type and view model
 * from the baseType and viewModel directives in the cached syntax tree of their file. Two lazily
 * filled caches hold the attached properties and the controls registered in configuration, and
 * ResolveControl fills the second one before it delegates to the base resolver. The
 * EnsureDesignTime overloads turn runtime descriptors into their symbol-based counterparts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using DotVVM.Framework.Compilation.ControlTree.Resolved;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimeControlResolver : ControlResolverBase
    {
        public CompilationTypeFinder TypeFinder => typeFinder;

        private readonly DotvvmConfiguration configuration;
        private readonly IProcessedFilesCache cache;
        private readonly CompilationTypeFinder typeFinder;

        /// <summary>
        /// Filled on the first GetAllAttachedProperties call; FindGlobalProperty searches this
        /// list.
        /// </summary>
        private CachedValue<List<DesignTimePropertyDescriptor>> attachedPropertiesCache =
            new CachedValue<List<DesignTimePropertyDescriptor>>();

        /// <summary>
        /// Holds the controls registered in configuration.Markup.Controls, built by
        /// GetOrRetriveAllRegistredControlsCache.
        /// </summary>
        private CachedValue<List<DesignTimeControlMetadata>> allControlsCache =
           new CachedValue<List<DesignTimeControlMetadata>>();

        public DesignTimeControlResolver(CompilationTypeFinder typeFinder, DotvvmConfiguration configuration,
            IProcessedFilesCache cache) : base(configuration)
        {
            this.configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.typeFinder = typeFinder ?? throw new ArgumentNullException(nameof(typeFinder));
        }

        public bool IsDotvvmReferenced()
        {
            return typeFinder.IsDotvvmReferenced();
        }

        public override IControlResolverMetadata BuildControlMetadata(IControlType type)
        {
            return new DesignTimeControlMetadata((DesignTimeControlType)type);
        }

        public override IControlResolverMetadata ResolveControl(ITypeDescriptor controlType)
        {
            // The returned list is discarded; the call only makes sure the registered-controls
            // cache is built before resolving.
            GetOrRetriveAllRegistredControlsCache();
            var designTime = EnsureDesignTime(controlType);
            // A descriptor that is neither design-time nor a ResolvedTypeDescriptor leaves the
            // control unresolved.
            if (designTime == null) return null;
            return base.ResolveControl(new DesignTimeControlType(designTime));
        }

        protected override IControlType FindCompiledControl(string tagName, string namespaceName, string assemblyName)
        {
            // assemblyName is not used; only the namespace and the tag name select the type.
            var type = typeFinder.FindType(namespaceName, tagName);
            if (type == null) return null;
            return new DesignTimeControlType(type);
        }

        /// <summary>
        /// Missing files or directories do not throw: their message is kept as the Error of the
        /// returned control type, and the base type falls back to DotvvmMarkupControl.
        /// </summary>
        protected override IControlType FindMarkupControl(string file)
        {
            DesignTimeTypeDescriptor baseType = null;
            DesignTimeTypeDescriptor dataContextType = null;
            string error = null;

            // The rule's Src is relative to the application's physical path; if it is rooted,
            // Path.Combine returns it unchanged.
            string fileName = System.IO.Path.Combine(configuration.ApplicationPhysicalPath, file);

            try
            {
                var richDothtmlLanguage = cache.GetSyntaxTree(fileName);
                // With no syntax tree both types stay null, so the code below falls back to the
                // DotvvmMarkupControl base and no data-context requirement.
                if (richDothtmlLanguage != null)
                {
                    var baseTypeName = richDothtmlLanguage.GetDirectiveValue("baseType");
                    if (!string.IsNullOrEmpty(baseTypeName))
                    {
                        baseType = this.typeFinder.FindType(baseTypeName);
                    }

                    var viewModelName = richDothtmlLanguage.GetDirectiveValue("viewModel");
                    if (!string.IsNullOrEmpty(viewModelName))
                    {
                        dataContextType = this.typeFinder.FindType(viewModelName);
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Only these two I/O exceptions are turned into an error message; any other
                // exception propagates.
                error = ex.Message;
            }
            catch (System.IO.DirectoryNotFoundException ex)
            {
                error = ex.Message;
            }

            // Also reached when the baseType directive names a type the finder cannot locate.
            if (baseType == null)
            {
                baseType = this.typeFinder.FindType(typeof(DotvvmMarkupControl));
            }

            // The virtual path stored is the relative file as given, not the combined physical
            // path.
            return new DesignTimeControlType(baseType, dataContextType, file, error);
        }

        /// <summary>
        /// A type qualifies if it or any base type carries ContainsDotvvmPropertiesAttribute. From
        /// each such type it takes the fields whose type is DotvvmProperty or derives from it and
        /// that are marked with AttachedPropertyAttribute.
        /// </summary>
        public List<DesignTimePropertyDescriptor> GetAllAttachedProperties()
        {
            return attachedPropertiesCache.GetOrRetrieve(() =>
            {
                return typeFinder.GetAllPublicTypes().ToList()
                  .Where(c => c.BaseTypesAndSelf().Any(t =>
                      t.GetAttributes().Any(a => a.AttributeClass.EqualTo(typeof(ContainsDotvvmPropertiesAttribute)))))
                  .SelectMany(c => c.GetMembers().OfType<IFieldSymbol>())
                  .Where(f => f.Type.BaseTypesAndSelf().OfType<INamedTypeSymbol>().Any(t => t.EqualTo(typeof(DotvvmProperty))))
                  .Where(f => f.GetAttributes().Any(a => a.AttributeClass.EqualTo(typeof(AttachedPropertyAttribute))))
                  .Select(p => new DesignTimePropertyDescriptor(p))
                  .ToList();
            });
        }

        /// <summary>
        /// A rule with Src yields one markup control tagged prefix:TagName. Any other rule yields
        /// every filtered public type in the rule's assembly and namespace, each tagged with its
        /// own name, so prefix "cc" and class Grid give "cc:Grid". Each tag is added to the
        /// FullTagNames of the metadata returned by the base resolver.
        /// </summary>
        private List<DesignTimeControlMetadata> GetOrRetriveAllRegistredControlsCache()
        {
            return this.allControlsCache.GetOrRetrieve(() =>
            {
                var controls = new List<DesignTimeControlMetadata>();

                // Names are compared as display strings, so the second type needs no runtime
                // counterpart to match.
                bool IsBindableObjectOrControl(INamedTypeSymbol t)
                {
                    return t.ToDisplayString() == typeof(DotvvmBindableObject).FullName ||
                          t.ToDisplayString() == "DotVVM.Framework.Controls.DotvvmBindableControl";
                }

                // The candidate types are filtered once and reused for every rule.
                var types = this.typeFinder
                                .GetAllPublicTypes()
                                .Where(c => CompletionHelper.GetBaseTypes(c)
                                             .OfType<INamedTypeSymbol>()
                                             .Any(IsBindableObjectOrControl))
                                .ToList();

                foreach (var rule in configuration.Markup.Controls)
                {
                    if (!string.IsNullOrEmpty(rule.Src))
                    {
                        var control = FindMarkupControl(rule.Src);

                        var metadata = (DesignTimeControlMetadata)base.ResolveControl(control);
                        metadata.FullTagNames.Add(rule.TagPrefix + ":" + rule.TagName);

                        controls.Add(metadata);
                    }
                    else
                    {
                        var controlsMatchingTheRule = types

                            .Where(c => (c.ContainingAssembly.Name == rule.Assembly || c.ContainingAssembly.ToString() == rule.Assembly) &&
                                         c.ContainingNamespace.ToDisplayString() == rule.Namespace);

                        foreach (var symbol in controlsMatchingTheRule)
                        {
                            var control = FindCompiledControl(symbol.Name, rule.Namespace, rule.Assembly);
                            var metadata = (DesignTimeControlMetadata)base.ResolveControl(control);
                            metadata.FullTagNames.Add(rule.TagPrefix + ":" + metadata.Name);
                            controls.Add(metadata);
                        }
                    }
                }
                return controls;
            });
        }

        public List<DesignTimeControlMetadata> GetAllRegistredControls()
        {
            return GetOrRetriveAllRegistredControlsCache();
        }

        /// <summary>
        /// Maps a runtime DotvvmProperty to a symbol. It first tries the static field named Name +
        /// "Property" (Text gives TextProperty), then the instance CLR property named after
        /// PropertyInfo, and throws if neither exists.
        /// </summary>
        public DesignTimePropertyDescriptor FindProperty(DotvvmProperty property)
        {
            var type = typeFinder.FindType(property.DeclaringType);
            var field = type.Symbol.GetMember<IFieldSymbol>(property.Name + "Property", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (field != null) return new DesignTimePropertyDescriptor(field);

            var prop = type.Symbol.GetMember<IPropertySymbol>(property.PropertyInfo.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (prop != null) return new DesignTimePropertyDescriptor(prop);

            throw new NotSupportedException($"Cannot resolve property. {property.Name}");
        }

        /// <summary>
        /// Design-time descriptors pass through and DotvvmProperty is mapped through FindProperty;
        /// any other descriptor throws.
        /// </summary>
        public DesignTimePropertyDescriptorBase EnsureDesignTime(IPropertyDescriptor property)
        {
            return property is DesignTimePropertyDescriptorBase d ? d :
                property is DotvvmProperty p ? FindProperty(p) :
                throw new NotSupportedException();
        }

        /// <summary>
        /// Returns null for null input or for a descriptor kind it cannot map.
        /// </summary>
        public DesignTimeTypeDescriptor EnsureDesignTime(ITypeDescriptor type)
        {
            if (type == null) return null;

            if (type is DesignTimeTypeDescriptor) return type as DesignTimeTypeDescriptor;
            if (type is ResolvedTypeDescriptor rtd) return typeFinder.FindType(rtd.Type);

            return null;
        }

        protected override IPropertyDescriptor FindGlobalProperty(string name)
        {
            // Matches FullName case-insensitively; the first match wins.
            return GetAllAttachedProperties().FirstOrDefault(p => string.Equals(p.FullName, name, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
