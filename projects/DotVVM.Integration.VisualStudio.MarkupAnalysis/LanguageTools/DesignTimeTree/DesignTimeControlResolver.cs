/*
 * Resolves DotVVM controls and properties for design-time markup analysis from Roslyn symbols
 * rather than from loaded runtime types. Compiled controls are looked up by namespace and name
 * through the type finder. Markup controls are read from the processed-files cache, and their
 * directives are compiled to get a base type, a view model type and properties. The list of
 * registered controls is built from the markup configuration rules and held in a cached value.
 * Attached properties, found on types marked with ContainsDotvvmPropertiesAttribute, are cached
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Directives;
using DotVVM.Framework.Compilation.Parser.Dothtml.Parser;
using DotVVM.Framework.Compilation.Validation;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Utils;
using DotVVM.Integration.VisualStudio.Common.Configuration;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.DirectiveCompilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Subclass of ControlResolverBase that supplies design-time control types and metadata, while
    /// tag-to-control resolution stays in the base class.
    /// </summary>
    public class DesignTimeControlResolver : ControlResolverBase
    {
        /// <summary>
        /// Runtime types used as reference points: they are compared against Roslyn symbols with
        /// EqualTo or passed to TypeFinder.FindType to get their design-time descriptors.
        /// </summary>
        static readonly Type dotvvmMarkupControlType = typeof(DotvvmMarkupControl);
        static readonly Type dotvvmBindableObjectType = typeof(DotvvmBindableObject);
        static readonly Type containsDotvvmPropertiesAttributeType = typeof(ContainsDotvvmPropertiesAttribute);
        static readonly Type AttachedPropertyAttributeType = typeof(AttachedPropertyAttribute);
        static readonly Type dotvvmPropertyType = typeof(DotvvmProperty);
        static readonly Type objectType = typeof(object);

        private readonly DotvvmConfiguration configuration;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;
        private readonly IProcessedFilesCache cache;
        private readonly  DesignTimeMarkupDirectiveCompilerPipeline
            markupDirectiveCompilerPipeline;

        private readonly Dictionary<string, List<RawDotvvmPropertyDescriptor>> controlProperties;
        private readonly Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>> controlPropertyGroups;

        public CompilationTypeFinder TypeFinder { get; private set; }

        /// <summary>
        /// A new Guid is created for each resolver instance, so two resolvers can be told apart
        /// even when built from the same inputs.
        /// </summary>
        public Guid ID { get; } = Guid.NewGuid();

        public DesignTimeControlResolver(
            DesignTimePropertyDescriptorFactory propertyDescriptorFactory,
            CompilationTypeFinder typeFinder,
            DotvvmConfiguration configuration, 
            Dictionary<string, List<RawDotvvmPropertyDescriptor>> controlProperties,
            Dictionary<string, List<RawDotvvmPropertyGroupDescriptor>> controlPropertyGroups,
            IProcessedFilesCache cache,
            DesignTimeMarkupDirectiveCompilerPipeline markupDirectiveCompilerPipeline) : base(configuration.Markup)
        {
            this.configuration = configuration;
            this.controlProperties = controlProperties;
            this.controlPropertyGroups = controlPropertyGroups;
            // Only the cache and the type finder are rejected when null; the other dependencies
            // are stored as given.
            this.cache = cache ?? throw new ArgumentNullException(nameof(cache));
            this.markupDirectiveCompilerPipeline = markupDirectiveCompilerPipeline;
            this.propertyDescriptorFactory = propertyDescriptorFactory;
            TypeFinder = typeFinder ?? throw new ArgumentNullException(nameof(typeFinder));
            // Built after TypeFinder is assigned, because the analyzer is handed that type finder.
            compositeControlAnalyzer = new CompositeControlAnalyzer(TypeFinder, this.propertyDescriptorFactory);
        }

        public override IEnumerable<(string tagPrefix, string tagName, IControlType type)> EnumerateControlTypes()
        {
            // Each full tag name is split on ':', and only names with exactly two parts are kept,
            // so "dot:Button" yields ("dot", "Button", type), while a name without a colon is
            // dropped.
            return GetAllRegistredControls().SelectMany(c =>
                                                                        c.FullTagNames.Select(n => n.Split(':')).Where(n => n.Length == 2)
                                                                                .Select(n =>(n[0], n[1], c.ControlType)));
        }
        private readonly CompositeControlAnalyzer compositeControlAnalyzer;

        public override IControlResolverMetadata BuildControlMetadata(IControlType type)
        {
            // The 'as' cast followed by member access assumes the type is a DesignTimeControlType.
            var csType = type as DesignTimeControlType;
            // Only composite controls get properties and property groups here, taken from the
            // analyzer; other controls get empty lists.
            if (csType.IsCompositeControl)
            {
                var analyzeResult= compositeControlAnalyzer.Analyze(csType);
                return new DesignTimeControlMetadata((DesignTimeControlType)type, analyzeResult.Properties, analyzeResult.PropertyGroups, propertyDescriptorFactory);
            }
            return new DesignTimeControlMetadata((DesignTimeControlType)type, new List<DesignTimePropertyDescriptor>(), new List<DesignTimePropertyGroupDescriptor>(), propertyDescriptorFactory);
        }

        private List<DesignTimePropertyDescriptor> ResolvePropertyDescriptors(DesignTimeTypeDescriptor declaringType, IEnumerable<RawDotvvmPropertyDescriptor> propertyDescriptors)
        {
            var result = new List<DesignTimePropertyDescriptor>();

            if (propertyDescriptors == null)
            {
                return result;
            }

            foreach (var p in propertyDescriptors)
            {
                // The raw descriptor names its type as a string, which the type finder turns into
                // a design-time type.
                var type = TypeFinder.FindType(p.Type);
                // A missing mapping mode defaults to Attribute, and missing data context changes
                // become an empty array.
                result.Add(new DesignTimePropertyDescriptor(p.Name, declaringType, type, new MarkupOptionsAttribute { Required = p.Required, MappingMode = p.MappingMode ?? MappingMode.Attribute }, p.DataContextChange ?? Array.Empty<DataContextChangeAttribute>(), p.DataContextManipulation));
            }

            return result;
        }

        private List<DesignTimePropertyGroupDescriptor> ResolvePropertyGroupDescriptors(DesignTimeTypeDescriptor declaringType, IEnumerable<RawDotvvmPropertyGroupDescriptor> propertyGroupDescriptors)
        {
            var result = new List<DesignTimePropertyGroupDescriptor>();

            if (propertyGroupDescriptors == null)
            {
                return result;
            }

            foreach (var p in propertyGroupDescriptors)
            {
                var type = TypeFinder.FindType(p.Type);
                result.Add(new DesignTimePropertyGroupDescriptor(
                    p.Name,
                    declaringType,
                    type,
                    new MarkupOptionsAttribute(),
                    Array.Empty<DataContextChangeAttribute>(),
                    null,
                    null,
                    null,
                    null, 
                    null,
                    p.Prefixes ?? new[] { p.Prefix }, type));
            }

            return result;
        }

        public override IControlResolverMetadata ResolveControl(ITypeDescriptor controlType)
        {
            // Builds the registered-controls cache before resolving, if it has not been built yet;
            // the returned list is not used here.
            GetOrRetriveAllRegistredControlsCache();
            // A descriptor that cannot be turned into a design-time one makes this return null
            // instead of calling the base resolver.
            var withDesigntimeTypeDescriptor = TypeFinder.EnsureDesignTime(controlType);
            return withDesigntimeTypeDescriptor == null ? null :
                    base.ResolveControl(new DesignTimeControlType(withDesigntimeTypeDescriptor, null, null, null, null));
        }

        protected override IControlType FindCompiledControl(string tagPrefix, string tagName, string namespaceName, string assemblyName)
        {
            // The lookup uses only the namespace and tag name; the tag prefix and assembly name
            // are ignored.
            var type = TypeFinder.FindType(namespaceName, tagName);
            if (type == null)
            {
                return null;
            }

            return new DesignTimeControlType(type, null, null, null, null);
        }

        protected override IControlType FindMarkupControl(string file)
        {
            string fsError = null;
            MarkupPageMetadata markupCompilationResult = null;
            // A control's Src is taken as relative to the application's physical path.
            var fullPath = Path.Combine(configuration.ApplicationPhysicalPath, file);
            try
            {
                // A null syntax tree from the cache skips directive compilation, so the defaults
                // below are used.
                var fileContentsSyntaxTree = cache.GetSyntaxTree(fullPath);
                if (fileContentsSyntaxTree != null)
                {
                    markupCompilationResult = markupDirectiveCompilerPipeline.Compile(fileContentsSyntaxTree, fullPath);
                }
            }
            catch (FileNotFoundException exception)
            {
                // A missing file or directory does not throw: its message is kept and passed into
                // the control type, which is still created with default types. Other exceptions
                // propagate.
                fsError = exception.Message;
            }
            catch (DirectoryNotFoundException exception)
            {
                fsError = exception.Message;
            }

            // base type
            var baseType = markupCompilationResult?.BaseType as DesignTimeTypeDescriptor ?? TypeFinder.FindType(dotvvmMarkupControlType);

            // datacontext
            var dataContextType = (markupCompilationResult?.ViewModelType as DesignTimeTypeDescriptor) ?? TypeFinder.FindType(objectType);

            // properties
            var properties = markupCompilationResult?.Properties ?? new List<IPropertyDescriptor>().ToImmutableList();

            // Example: a file with no base type or view model directive gives DotvvmMarkupControl
            // as the base, object as the data context, and an empty property list.
            return new DesignTimeControlType(baseType, dataContextType, properties, file, fsError);
        }
        /// <summary>
        /// Both caches are filled lazily by GetOrRetrieve on first use.
        /// </summary>
        private CachedValue<List<DesignTimePropertyDescriptor>> attachedPropertiesCache = new CachedValue<List<DesignTimePropertyDescriptor>>();
        private CachedValue<List<DesignTimeControlMetadata>> allControlsCache = new CachedValue<List<DesignTimeControlMetadata>>();
        public List<DesignTimePropertyDescriptor> GetAllAttachedProperties()
        {
            // Scans public types where the type itself or a base type carries
            // ContainsDotvvmPropertiesAttribute. From those types it takes fields whose type is or
            // derives from DotvvmProperty and that also carry AttachedPropertyAttribute.
            return attachedPropertiesCache.GetOrRetrieve(() => TypeFinder.GetAllPublicTypes()
                .Where(c => c.BaseTypesAndSelf().Any(t => t.GetAttributes().Any(a => a.AttributeClass.EqualTo(containsDotvvmPropertiesAttributeType))))
                .ToList()
                .SelectMany(c => c.GetMembers().OfType<IFieldSymbol>())
                .Where(f => f.Type.BaseTypesAndSelf().OfType<INamedTypeSymbol>().Any(t => t.EqualTo(dotvvmPropertyType)))

                .Where(f => f.GetAttributes().Any(a => a.AttributeClass.EqualTo(AttachedPropertyAttributeType)))

                .Select(p => propertyDescriptorFactory.CreateDotvvmProperty(p))
                .ToList());
        }
        
        /// <summary>
        /// Each configured rule adds entries to the list, and a rule that matches several types
        /// adds one entry per type.
        /// </summary>
        private List<DesignTimeControlMetadata> GetOrRetriveAllRegistredControlsCache()
        {
            return allControlsCache.GetOrRetrieve(() =>
            {
                var dotvvmBindableObjectName = dotvvmBindableObjectType.FullName;
                var result = new List<DesignTimeControlMetadata>();
                // Compares display names, so a type matches if it is DotvvmBindableObject or a
                // type with the DotvvmBindableControl name shown.
                Func<INamedTypeSymbol, bool> isBindableObjectOrControl =
                    t => t.ToDisplayString() == dotvvmBindableObjectName ||
                            t.ToDisplayString() == "DotVVM.Framework.Controls.DotvvmBindableControl";

                // Keeps public types whose base types include either name, filtering in parallel
                // and materializing once so that each rule below can reuse the list.
                var allPublicControles = TypeFinder.GetAllPublicTypes()
                    .AsParallel()
                    .Where(c => c.GetBaseTypes().OfType<INamedTypeSymbol>().Any(isBindableObjectOrControl))
                    .ToList();
                foreach (var rule in configuration.Markup.Controls)
                {
                    // if it is a .dotvvm file
                    if (!string.IsNullOrEmpty(rule.Src))
                    {
                        var control = FindMarkupControl(rule.Src);
                        var metadata = (DesignTimeControlMetadata) base.ResolveControl(control);
                        // The tag name comes from the rule itself, for example prefix "cc" and
                        // name "Menu" give "cc:Menu".
                        metadata.FullTagNames.Add(rule.TagPrefix + ":" + rule.TagName);
                        result.Add(metadata);
                    }

                    // if it is controls registered in dotvvm_startup.cs
                    else
                    {
                        // The assembly matches by simple name, by the assembly symbol's full
                        // string, or by display name without culture. The namespace must equal the
                        // rule's namespace exactly.
                        foreach (var c in allPublicControles.Where(c =>
                            ((c.ContainingAssembly.Name == rule.Assembly
                                || c.ContainingAssembly.ToString() == rule.Assembly
                                || c.ContainingAssembly.Identity.GetDisplayName(withCulture: false) == rule.Assembly)
                            && c.ContainingNamespace.ToDisplayString()
                                == rule.Namespace)
                        ).ToList())
                        {
                            var control = FindCompiledControl(null, c.Name, rule.Namespace, rule.Assembly);
                            var metadata = (DesignTimeControlMetadata) base.ResolveControl(control);
                            // Every matching control in the namespace is registered under the
                            // rule's prefix with its own name, for example "cc:" plus "Grid".
                            metadata.FullTagNames.Add(rule.TagPrefix + ":" + metadata.Name);
                            result.Add(metadata);
                        }
                    }

                }

                return result;
            });
        }

        public List<DesignTimeControlMetadata> GetAllRegistredControls()
        {
            return GetOrRetriveAllRegistredControlsCache();
        }

        public DesignTimePropertyDescriptor FindProperty(DotvvmProperty property)
        {
            // The runtime declaring type is mapped to its design-time counterpart, and its Roslyn
            // symbol is searched.
            var type = TypeFinder.FindType(property.DeclaringType);

            // Looks first for the static field named after the property with a "Property" suffix,
            // so property "Text" looks up "TextProperty".
            var field = type.Symbol.GetMember<IFieldSymbol>($"{property.Name}Property",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            if (field != null) return propertyDescriptorFactory.CreateDotvvmProperty(field);

            // If there is no such field, it falls back to an instance property named after the
            // property's PropertyInfo, and throws when neither exists.
            var prop = type.Symbol.GetMember<IPropertySymbol>(property.PropertyInfo.Name,
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (prop != null) return propertyDescriptorFactory.CreateDotvvmProperty(prop);

            throw new NotSupportedException("Cannot resolve property. " + property.Name);
        }

        public override IControlResolverMetadata ResolveControl(string tagPrefix, string tagName, out object[] activationParameters)
        {
            return base.ResolveControl(tagPrefix, tagName, out activationParameters);
        }

        public override BindingParserOptions ResolveBinding(string bindingType)
        {
            return base.ResolveBinding(bindingType);
        }
        protected override IControlType FindControlType(string tagPrefix, string tagName)
        {
            return base.FindControlType(tagPrefix, tagName);
        }

        protected override IPropertyDescriptor FindGlobalPropertyOrGroup(string name, MappingMode requiredMode)
        {
            // Only attached properties are searched. The name is compared with FullName ignoring
            // case, and the first match wins; requiredMode is not used, and the result is null
            // when nothing matches.
            return GetAllAttachedProperties().FirstOrDefault(p => string.Equals(p.FullName, name, StringComparison.InvariantCultureIgnoreCase));
        }

        public DesignTimePropertyDescriptorBase EnsureDesignTime(IPropertyDescriptor property)
        {
            // Delegates to the descriptor factory that creates the other design-time property
            // descriptors in this resolver.
            return propertyDescriptorFactory.EnsureDesignTime(property);
        }
    }
}
