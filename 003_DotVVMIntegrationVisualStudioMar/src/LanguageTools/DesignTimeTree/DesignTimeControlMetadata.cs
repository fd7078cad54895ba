/*
 * Builds a control's design-time metadata from Roslyn symbols, so that markup tooling can resolve
 * the control's properties and property groups from source analysis. The constructor reads the
 * data-context attributes from the control symbol. The LoadProperties and LoadPropertyGroups
 * overrides fill the collections passed to them. Properties are merged from static "…Property"
 * fields, public settable instance properties marked with MarkupOptionsAttribute, and the
 * deserialized list. Property groups come from properties marked with PropertyGroupAttribute,
 * built-in HtmlGenericControl and RouteLink groups, and the deserialized groups.
 */
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Configuration;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;
using DotVVM.Integration.VisualStudio.Configuration;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// The debugger shows every tag name in angle brackets, followed by " - " and the control
    /// type's full name.
    /// </summary>
    [DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeControlMetadata: ControlResolverMetadataBase
    {
        /// <summary>
        /// The type descriptor whose Symbol is searched for members in both load methods.
        /// </summary>
        private readonly DesignTimeTypeDescriptor type;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;
        private readonly List<DesignTimePropertyDescriptor> deserializedProperties;
        private readonly List<DesignTimePropertyGroupDescriptor> deserializedPropertyGroups;

        private string debugView => String.Join(", ", this.FullTagNames.Select(f => $"<{f}>")) + " - " + type.FullName;

        public override DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        public override DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }

        /// <summary>
        /// The comparer ignores case, so tag names that differ only in letter case are stored once.
        /// </summary>
        public HashSet<string> FullTagNames { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public DesignTimeControlMetadata(DesignTimeControlType type,
            List<DesignTimePropertyDescriptor> deserializedProperties,
            List<DesignTimePropertyGroupDescriptor> deserializedPropertyGroups,
            DesignTimePropertyDescriptorFactory propertyDescriptorFactory)
            : base(type)
        {
            this.type = type.Type;

            // A missing symbol falls back to an empty attribute array, so both data-context
            // members are computed from no attributes.
            var instantiatedAttributes = type.Type.Symbol?.GetAttributes() ?? ImmutableArray.Create<AttributeData>();
            this.deserializedProperties = deserializedProperties;
            this.deserializedPropertyGroups = deserializedPropertyGroups;

            DataContextChangeAttributes = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(instantiatedAttributes);
            DataContextManipulationAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(instantiatedAttributes).FirstOrDefault();
            // A control may declare data-context change attributes or a stack manipulation
            // attribute, but not both. Having both makes construction throw.
            if (DataContextManipulationAttribute != null && DataContextChangeAttributes.Any())
            {
                throw new Exception($"DataContextChangeAttributes and DataContextManipulationAttribute cannot be set at the same time at control '{type.Type.FullName}'.");
            }

            this.propertyDescriptorFactory = propertyDescriptorFactory;
        }

        protected override void LoadProperties(Dictionary<string, IPropertyDescriptor> result)
        {
            // Takes static fields whose names end in "Property", such as a field named
            // TextProperty, and converts each one through the factory. Later steps give these
            // descriptors priority on name clashes.
            var propertiesFromFields =
                this.type.Symbol.GetAllMembers(m => m is IFieldSymbol && m.IsStatic && m.Name.EndsWith("Property"))
                    .OfType<IFieldSymbol>()
                    .Select(f => propertyDescriptorFactory.CreateDotvvmProperty(f))
                    .ToList();

            // Keeps public instance properties that carry MarkupOptionsAttribute and have a public
            // setter. Properties marked as property groups are excluded here because
            // LoadPropertyGroups handles them.
            var properties = this.type.Symbol.GetAllMembers(p => p.DeclaredAccessibility == Accessibility.Public && p.HasAttribute<MarkupOptionsAttribute>() && !p.IsStatic)
                .OfType<IPropertySymbol>()
                .Where(p => !p.HasAttribute<PropertyGroupAttribute>() && p.SetMethod?.DeclaredAccessibility == Accessibility.Public)
                .ToList();

            // An override and the base property it overrides can both be returned. Collecting the
            // overridden symbols lets only the most-derived declaration survive.
            var overridenProperties = properties.Where(p => p.IsOverride)
                .Select(p => p.OverriddenProperty)
                .ToHashSet();

            // Order matters. Null or Exclude-mapped descriptors are dropped first, and then
            // deserialized descriptors are appended. Any descriptor whose name matches a
            // field-based one is then removed, and the field-based descriptors are added last, so
            // a field named TextProperty replaces a property or deserialized entry with the same
            // Name.
            var allProperties = properties
                .Where(p => !overridenProperties.Contains(p))
                .Select(p => propertyDescriptorFactory.CreateDotvvmProperty(p))
                .ToList()
                .Where(p => p != null && p.MarkupOptions.MappingMode != MappingMode.Exclude)
                .Concat(deserializedProperties)
                .Where(pp => propertiesFromFields.All(pf => pf.Name != pp.Name))
                .Concat(propertiesFromFields)
                .ToList();

            foreach (var p in allProperties)
            {
                // Dictionary.Add throws if two remaining descriptors share a name.
                result.Add(p.Name, p);
            }
        }


        protected override void LoadPropertyGroups(List<PropertyGroupMatcher> result)
        {
            var controlType = this.Type.As<DesignTimeTypeDescriptor>().Symbol;

            var propertyGroupsFromCodeAnalysis = controlType.GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && !m.IsStatic)
                .OfType<IPropertySymbol>()
                .Where(p => p.HasAttribute<PropertyGroupAttribute>())
                .Select(property =>
                {
                    var propertyGroupAttribute = property.GetAttribute<PropertyGroupAttribute>();
                    var prefixes = GetPrefixesFromAttribute(propertyGroupAttribute);
                    var valueTypeFromAttribute = GetValueTypeFromAttribute(property, propertyGroupAttribute);
                    // The value type is resolved in this order: the attribute's ValueType, then
                    // the second type argument of an IDictionary<,> on the property type, then
                    // ErrorSymbol.
                    var valueType = valueTypeFromAttribute ?? GetValueType(property);
                    return propertyDescriptorFactory.CreatePropertyGroup(property, prefixes, valueType ?? DesignTimeTypeDescriptor.ErrorSymbol);
                })
                .ToList();
            // Each group yields one matcher per prefix. For example, a RouteLink params group
            // yields matchers for "Param-" and "Params".
            var propertyGroupMatchers = EnsureDotvvmControlDefaultPropertyGroups(controlType)
                .Concat(propertyGroupsFromCodeAnalysis)
                .Concat(this.deserializedPropertyGroups)
                .SelectMany(g => g.Prefixes.Select(p => new PropertyGroupMatcher(p, g)));

            result.AddRange(propertyGroupMatchers);
            // Matchers are sorted by descending prefix length, with null counting as 0, so longer
            // prefixes are tried first: "html:" (5) comes before "" (0). List.Sort is not stable,
            // so matchers of equal length may change order.
            result.Sort((a, b) => (b.Prefix?.Length ?? 0).CompareTo(a.Prefix?.Length ?? 0));
        }

        private static ITypeSymbol GetValueTypeFromAttribute(IPropertySymbol property, AttributeData propertyGroupAttribute)
        {
            // NamedArguments yields a default pair when ValueType is absent, and its Value.Value
            // is then null.
            var valueType = propertyGroupAttribute.NamedArguments.FirstOrDefault(a => a.Key == nameof(PropertyGroupAttribute.ValueType)).Value.Value as ITypeSymbol;
            // The type symbol supplied by the compiler is used directly. When no ValueType is
            // given, null is returned.
            return valueType;
        }

        private static string[] GetPrefixesFromAttribute(AttributeData propertyGroupAttribute)
        {
            // An array argument contributes each of its elements, a primitive argument contributes
            // one string, and any other argument contributes nothing. For example,
            // PropertyGroup(new[] { "Param-", "Params" }) gives two prefixes.
            return propertyGroupAttribute.ConstructorArguments
                .SelectMany(ta => ta.Kind == TypedConstantKind.Array
                    ? ta.Values.Select(tc => tc.Value?.ToString())
                    : ta.Kind == TypedConstantKind.Primitive ? new[] { ta.Value?.ToString() } : new string[0])
                .ToArray();
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureDotvvmControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            return EnsureHtmlGenericControlDefaultPropertyGroups(controlType)
                .Concat(EnsureRouteLinkControlDefaultPropertyGroups(controlType));
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureRouteLinkControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            // The RouteLink groups apply only when the control is RouteLink or derives from it.
            var routeLinkSymbol = GetControlOrBase(controlType, "DotVVM.Framework.Controls.RouteLink");
            if (routeLinkSymbol == null)
            {
                yield break;
            }

            // The value type for both RouteLink groups is the root of the control's base-type
            // chain.
            var objectSymbol = GetSystemObjectSymbol(controlType);

            // The descriptors are found as public static fields by exact name. A missing field
            // skips its group without an error.
            var dictionarySymbol = GetTargetField(routeLinkSymbol, "ParamsGroupDescriptor");
            var queryParametersDescriptor = GetTargetField(routeLinkSymbol, "QueryParametersGroupDescriptor");
            
            if (dictionarySymbol != null)
            {
                yield return propertyDescriptorFactory.CreatePropertyGroup(dictionarySymbol, new[]
                {
                    "Param-",
                    "Params"
                }, objectSymbol);
            }

            if (queryParametersDescriptor != null)
            {
                yield return propertyDescriptorFactory.CreatePropertyGroup(queryParametersDescriptor, new[]
                {
                    "Query-",
                    "QueryParameters"
                }, objectSymbol);
            }
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureHtmlGenericControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            var htmlGenericControlSymbol = GetControlOrBase(controlType, "DotVVM.Framework.Controls.HtmlGenericControl");
            if (htmlGenericControlSymbol != null)
            {
                var objectSymbol = GetSystemObjectSymbol(controlType);
                // Boolean is resolved from the assembly that holds the root type and serves as the
                // value type of the Class- group.
                var boolSymbol = GetBoolSymbol(objectSymbol);
                var cssClassesSymbol = GetTargetField(htmlGenericControlSymbol, "CssClassesGroupDescriptor");
                
                if (cssClassesSymbol != null)
                {
                    yield return propertyDescriptorFactory.CreatePropertyGroup(cssClassesSymbol, new[]
                    {
                        "Class-",
                        "CssClasses"
                    }, boolSymbol);
                }

                // The Attributes group is added here only when the property lacks
                // PropertyGroupAttribute. When it has the attribute, the code-analysis path in
                // LoadPropertyGroups already produces it.
                var attributesPropertySymbol = htmlGenericControlSymbol.GetMember<IPropertySymbol>("Attributes", BindingFlags.Public | BindingFlags.Instance);
                var attributesAttribute = attributesPropertySymbol.GetAttribute<PropertyGroupAttribute>();
                if (attributesPropertySymbol != null && attributesAttribute == null)
                {
                    // The empty prefix matches any attribute name, and the length sort in
                    // LoadPropertyGroups tries it after every longer prefix.
                    var descriptor = propertyDescriptorFactory.CreatePropertyGroup(attributesPropertySymbol, new[]
                    {
                        "",
                        "html:"
                    }, objectSymbol);
                    // These options let generic attributes take bindings and literal values, merge
                    // values, and appear without a value.
                    descriptor.MarkupOptions.MappingMode = MappingMode.Attribute;
                    descriptor.MarkupOptions.AllowBinding = true;
                    descriptor.MarkupOptions.AllowHardCodedValue = true;
                    descriptor.MarkupOptions.AllowValueMerging = true;
                    descriptor.MarkupOptions.AllowAttributeWithoutValue = true;
                    yield return descriptor;
                }
            }
        }

        private static IFieldSymbol GetTargetField(ITypeSymbol htmlGenericControlSymbol, string targetFieldName)
        {
            // The first public static field with the exact name is returned, or null if there is
            // none.
            var targetField = htmlGenericControlSymbol
                .GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && m.IsStatic)
                .OfType<IFieldSymbol>()
                .ToList()
                .FirstOrDefault(f => f.Name == targetFieldName);
            return targetField;
        }

        private static INamedTypeSymbol GetBoolSymbol(ITypeSymbol objectSymbol)
        {
            return objectSymbol.ContainingAssembly.GetTypeByMetadataName("System.Boolean");
        }

        private static ITypeSymbol GetSystemObjectSymbol(ITypeSymbol controlType)
        {
            // A null control type gives null, and so does a missing base chain. Otherwise the last
            // base type is the top of the hierarchy.
            return controlType?.BaseTypes()?.LastOrDefault();
        }

        private static ITypeSymbol GetControlOrBase(ITypeSymbol controlType, string controlTypeFullName)
        {
            // The control itself is checked first and then each base type, and the first one whose
            // full name matches is returned.
            return controlType.BaseTypesAndSelf()
                .FirstOrDefault(t => t.FullName() == controlTypeFullName);
        }

        private static ITypeSymbol GetValueType(IPropertySymbol property)
        {
            // Only interfaces listed on the property type itself are searched. For example, a type
            // implementing IDictionary<string, object> yields object, and a type without that
            // interface yields null.
            var definition = property
                .Type
                .Interfaces
                .FirstOrDefault(i => i.IsGenericType && i.Name == "IDictionary" && i.Arity == 2);

            return definition?.TypeArguments.Last();
        }
    }
}
