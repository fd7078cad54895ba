/*
 * Builds DotVVM control metadata at design time from Roslyn symbols instead of loaded runtime
 * types. The constructor reads the control's data-context attributes. The two overrides then
 * collect property descriptors and property-group matchers from four kinds of source: static
 * fields, public settable properties, the type's markup properties and the deserialized lists
 * passed in. Property groups also get built-in defaults for HtmlGenericControl and RouteLink, and
 * their matchers are sorted so that longer prefixes come first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// The debugger shows every tag name in angle brackets, joined by commas, followed by " - " and
    /// the control type's full name.
    /// </summary>
    [DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeControlMetadata: ControlResolverMetadataBase
    {
        private readonly DesignTimeControlType type;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;
        private readonly List<DesignTimePropertyDescriptor> deserializedProperties;
        private readonly List<DesignTimePropertyGroupDescriptor> deserializedPropertyGroups;

        private string debugView =>
            string.Join(", ", FullTagNames.Select(f => "<" + f + ">")) + " - " + type.Type.FullName;

        public override DataContextChangeAttribute[] DataContextChangeAttributes { get; }

        public override DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }

        public IControlType ControlType => type;

        /// <summary>
        /// Tag names are compared case-insensitively, so adding a name that differs from an
        /// existing one only in letter case changes nothing.
        /// </summary>
        public HashSet<string> FullTagNames { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        public DesignTimeControlMetadata(DesignTimeControlType type, List<DesignTimePropertyDescriptor> deserializedProperties,
            List<DesignTimePropertyGroupDescriptor> deserializedPropertyGroups,
            DesignTimePropertyDescriptorFactory propertyDescriptorFactory)
            : base(type)
        {
            this.type = type;

            // When the type has no Roslyn symbol, an empty attribute array is used, so both
            // attribute lookups below find nothing.
            var dotvvmAttributes = DesignTimeTypeDescriptor.CreateAttributeInfos(type.Type.Symbol?.GetAttributes() ?? ImmutableArray.Create<AttributeData>());

            this.deserializedProperties = deserializedProperties;
            this.deserializedPropertyGroups = deserializedPropertyGroups;

            DataContextChangeAttributes = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(dotvvmAttributes);
            // Only the first stack-manipulation attribute is kept; any further ones are dropped.
            DataContextManipulationAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(dotvvmAttributes).FirstOrDefault();
            // The two attribute kinds are mutually exclusive, so a control carrying both gets no
            // metadata; the constructor throws instead.
            if (DataContextManipulationAttribute != null && DataContextChangeAttributes.Any())
            {
                throw new Exception($"{nameof(DataContextChangeAttributes)} and {nameof(DataContextManipulationAttribute)} cannot be set at the same time at control '{type.Type.FullName}'.");
            }
            this.propertyDescriptorFactory = propertyDescriptorFactory;
        }

        protected override void LoadProperties(Dictionary<string, IPropertyDescriptor> result)
        {
            // Every static field whose name ends in "Property" becomes a descriptor through the
            // factory; these descriptors take precedence over every other source on a name clash.
            var propertiesFromFields = type.Type.Symbol.GetAllMembers(m => m.Is<IFieldSymbol>() && m.IsStatic && m.Name.EndsWith("Property"))
                .OfType<IFieldSymbol>()
                .Select(f =>
                {
                    var descriptor = propertyDescriptorFactory.CreateDotvvmProperty(f);
                    return descriptor;
                })
                .ToList();

            // Instance properties qualify only when they are public, carry MarkupOptionsAttribute,
            // have a public setter and are not property groups.
            var properties = type.Type.Symbol.GetAllMembers(p =>
                    p.DeclaredAccessibility == Accessibility.Public && p.HasAttribute<MarkupOptionsAttribute>()
                    && !p.IsStatic)
                .OfType<IPropertySymbol>()
                .Where(p => !p.HasAttribute<PropertyGroupAttribute>() && p.SetMethod?.DeclaredAccessibility == Accessibility.Public)
                .ToList();
            // Collects the base properties that a listed override replaces, so each property is
            // described once, through its most derived declaration.
            var overridenProperties = properties.Where(p => p.IsOverride).Select(p => p.OverriddenProperty).ToHashSet<ISymbol>(SymbolEqualityComparer.Default);

            // Sources are chained in this order: symbol-based descriptors with nulls and Exclude
            // mappings dropped, then type.MarkupProperties, then the deserialized list. Any entry
            // whose name matches a field-based descriptor is removed before the field-based ones
            // are appended.
            foreach (var property in properties.Where(p => !overridenProperties.Contains(p))
                .Select(p => propertyDescriptorFactory.CreateDotvvmProperty(p))
                .Where(p => p != null && p.MarkupOptions.MappingMode != MappingMode.Exclude)
                .ToList()
                .Concat<IPropertyDescriptor>(type.MarkupProperties)
                .Concat<IPropertyDescriptor>(deserializedProperties)
                .Where(pp => propertiesFromFields.All(pf => pf.Name != pp.Name))
                .Concat<IPropertyDescriptor>(propertiesFromFields)
                .ToList())
            {
                // Dictionary.Add throws on a duplicate name, for example when a markup property
                // and a deserialized property share a name that no field overrides.
                result.Add(property.Name, property);
            }
        }

        protected override void LoadPropertyGroups(List<PropertyGroupMatcher> result)
        {
            var controlType = Type.As<DesignTimeTypeDescriptor>().Symbol;
            var propertyGroups = controlType.GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && !m.IsStatic)
                .OfType<IPropertySymbol>()
                .Where(p => p.HasAttribute<PropertyGroupAttribute>())
                .Select(property =>
                {
                    var propertyGroupAttribute = property.GetAttribute<PropertyGroupAttribute>();
                    var prefixes = GetPrefixesFromAttribute(propertyGroupAttribute);
                    // The value type comes from the attribute's ValueType first, then from the
                    // property type's IDictionary<,> value argument, and falls back to the error
                    // symbol when both are null.
                    var valueType = GetValueTypeFromAttribute(property, propertyGroupAttribute) ?? GetValueType(property);
                    return propertyDescriptorFactory.CreatePropertyGroup(property, prefixes, valueType ?? DesignTimeTypeDescriptor.ErrorSymbol);
                })
                .ToList();

            // Default groups come first, then attribute-driven groups, then deserialized ones.
            // Each prefix becomes its own matcher, so a group with prefixes "Class-" and
            // "CssClasses" yields two matchers.
            var descriptors = EnsureDotvvmControlDefaultPropertyGroups(controlType)
                .Concat(propertyGroups)
                .Concat(deserializedPropertyGroups).SelectMany(g => g.Prefixes.Select(p => new PropertyGroupMatcher(p, g)));

            result.AddRange(descriptors);

            // Matchers are sorted by descending prefix length, with a null prefix counted as zero.
            // For example, "Class-" (6) is tried before the empty Attributes prefix (0), which
            // acts as the catch-all. List.Sort is unstable, so prefixes of equal length keep no
            // guaranteed order.
            result.Sort((a, b) => (b.Prefix?.Length ?? 0).CompareTo(a.Prefix?.Length ?? 0));
        }

        private static ITypeSymbol GetValueTypeFromAttribute(IPropertySymbol property, AttributeData propertyGroupAttribute)
        {
            // Only the named ValueType argument is read; positional constructor arguments are not
            // consulted here.
            var valueTypeNamed = propertyGroupAttribute.NamedArguments.FirstOrDefault(a => a.Key == nameof(PropertyGroupAttribute.ValueType));
            var valueTypeAttribute = valueTypeNamed.Value.Value as ITypeSymbol;
            // The declared type symbol is used as is; when ValueType is absent the result is null.
            return valueTypeAttribute;
        }

        private static string[] GetPrefixesFromAttribute(AttributeData propertyGroupAttribute)
        {
            // For example, PropertyGroup("Param-", "Params") arrives as one array constant and
            // flattens to ["Param-", "Params"]. Null constant values become null entries.
            return propertyGroupAttribute.ConstructorArguments
                .SelectMany(ta =>
                    ta.Kind == TypedConstantKind.Array
                        ? ta.Values.Select(tc => tc.Value?.ToString()) // The property group markup attribute constructor has one parameter with params keyword, so the string array is converted to an array of typed constant
                        : ta.Kind == TypedConstantKind.Primitive
                            ? new[] { ta.Value?.ToString() } // But this codepath can handle direct string array or just a string too
                            : new string[0]).ToArray();
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureDotvvmControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            var htmlGenericControlGroups = EnsureHtmlGenericControlDefaultPropertyGroups(controlType);
            var routeLinkGroups = EnsureRouteLinkControlDefaultPropertyGroups(controlType);
            // HtmlGenericControl defaults are listed before RouteLink defaults; each sequence is
            // empty when the control does not derive from that type.
            return htmlGenericControlGroups.Concat(routeLinkGroups);
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureRouteLinkControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            // Matches the control itself or any base type by full name; a control unrelated to
            // RouteLink gets no route groups.
            var routeLinkControlSymbol = GetControlOrBase(controlType, "DotVVM.Framework.Controls.RouteLink");
            if (routeLinkControlSymbol == null)
            {
                yield break;
            }

            // Route and query parameter groups take object values.
            var objectSymbol = GetSystemObjectSymbol(controlType);
            var paramsDescriptor = GetTargetField(routeLinkControlSymbol, "ParamsGroupDescriptor");
            var queryParametersDescriptor = GetTargetField(routeLinkControlSymbol, "QueryParametersGroupDescriptor");

            if (paramsDescriptor != null)
            {
                // The prefixes are fixed here, so "Param-Id" and "Params-Id" style attributes both
                // map to the same ParamsGroupDescriptor field.
                yield return propertyDescriptorFactory.CreatePropertyGroup(paramsDescriptor, new[] { "Param-", "Params" }, objectSymbol);
            }
            if (queryParametersDescriptor != null)
            {
                yield return propertyDescriptorFactory.CreatePropertyGroup(queryParametersDescriptor, new[] { "Query-", "QueryParameters" }, objectSymbol);
            }
        }

        private IEnumerable<DesignTimePropertyGroupDescriptor> EnsureHtmlGenericControlDefaultPropertyGroups(ITypeSymbol controlType)
        {
            var htmlGenericControlSymbol = GetControlOrBase(controlType, "DotVVM.Framework.Controls.HtmlGenericControl");
            if (htmlGenericControlSymbol != null)
            {
                var objectSymbol = GetSystemObjectSymbol(controlType);
                // The bool symbol is resolved by metadata name from the assembly that contains the
                // object symbol.
                var boolSymbol = GetBoolSymbol(objectSymbol);
                var cssClassesDescriptor = GetTargetField(htmlGenericControlSymbol, "CssClassesGroupDescriptor");

                if (cssClassesDescriptor != null)
                {
                    // CSS class group values are typed as bool, one entry per class name after the
                    // prefix.
                    yield return propertyDescriptorFactory.CreatePropertyGroup(cssClassesDescriptor, new[] { "Class-", "CssClasses" }, boolSymbol);
                }

                var attributesProperty = htmlGenericControlSymbol.GetMember<IPropertySymbol>("Attributes", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                var markupAttribute = attributesProperty.GetAttribute<PropertyGroupAttribute>();

                // When Attributes does carry PropertyGroupAttribute, the attribute-driven path in
                // LoadPropertyGroups already picks it up, so adding it here too would produce
                // duplicate matchers.
                if (attributesProperty != null && markupAttribute == null)
                {
                    // The empty prefix lets any otherwise unmatched attribute name fall into this
                    // group. The options below permit bindings, constants, merged values and
                    // attributes written without a value.
                    var descriptor = propertyDescriptorFactory.CreatePropertyGroup(attributesProperty, new[] { "", "html:" }, objectSymbol);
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
            // Searches public static fields as returned by GetAllMembers and returns null when no
            // field has that exact name.
            var targetField = htmlGenericControlSymbol.GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && m.IsStatic)
                .OfType<IFieldSymbol>()
                .ToList().FirstOrDefault(f => f.Name == targetFieldName);
            return targetField;
        }

        private static INamedTypeSymbol GetBoolSymbol(ITypeSymbol objectSymbol)
        {
            var boolSymbol = objectSymbol.ContainingAssembly.GetTypeByMetadataName("System.Boolean");
            return boolSymbol;
        }

        /// <summary>
        /// Takes the last entry of the base-type chain, its root, as the System.Object symbol; it
        /// yields null when controlType is null.
        /// </summary>
        private static ITypeSymbol GetSystemObjectSymbol(ITypeSymbol controlType) => controlType?.BaseTypes()?.LastOrDefault();

        private static ITypeSymbol GetControlOrBase(ITypeSymbol controlType, string controlTypeFullName) =>
            controlType.BaseTypesAndSelf().FirstOrDefault(t => t.FullName() == controlTypeFullName);

        /// <summary>
        /// Looks only at the interfaces listed on the property type for a generic IDictionary with
        /// two type arguments and returns the value argument. For example, Dictionary&lt;string,
        /// object&gt; gives object.
        /// </summary>
        private static ITypeSymbol GetValueType(IPropertySymbol property)
        {
            var dict = property.Type.Interfaces.FirstOrDefault(i => i.IsGenericType && i.Name == "IDictionary" && i.Arity == 2);
            if (dict == null) return null;
            return dict.TypeArguments.Last();
        }
    }
}
