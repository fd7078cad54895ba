/*
 * Builds design-time control metadata for markup analysis from Roslyn symbols instead of runtime
 * reflection. The constructor reads the data-context attributes from the control's symbol. The
 * base class's LoadProperties and LoadPropertyGroups hooks are overridden to fill the collections
 * they are given from the symbol's members. Properties come from static fields ending in
 * "Property" and from public settable properties marked with MarkupOptionsAttribute. Property
 * groups come from PropertyGroupAttribute plus built-in HtmlGenericControl groups, and their
 * matchers are sorted with the longest prefix first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeControlMetadata : ControlResolverMetadataBase
    {

        /// <summary>
        /// Compared ignoring case, so "dot:Button" and "DOT:button" count as one entry.
        /// </summary>
        public HashSet<string> FullTagNames { get; } = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);

        private string debugView
        {
            get
            {
                // Tags {"a","b"} on type N give "<a>, <b> - N".
                return $"{string.Join(", ", FullTagNames.Select(f => $"<{f}>"))} - {type.FullName}";
            }
        }

        public override DataContextChangeAttribute[] DataContextChangeAttributes { get; }
        public override DataContextStackManipulationAttribute DataContextManipulationAttribute { get; }

        private readonly DesignTimeTypeDescriptor type;

        public DesignTimeControlMetadata(DesignTimeControlType type) : base(type)
        {
            this.type = type.Type;
            // A missing symbol gives an empty attribute array, so both attribute members end up
            // empty or null and nothing is thrown.
            var attrs = type.Type.Symbol?.GetAttributes() ?? System.Collections.Immutable.ImmutableArray.Create<AttributeData>();
            DataContextChangeAttributes = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(attrs);
            // Only the first manipulation attribute is kept; any others are ignored.
            DataContextManipulationAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(attrs).FirstOrDefault();
            // The two kinds are mutually exclusive, so a control carrying both fails at
            // construction.
            if (DataContextManipulationAttribute != null && DataContextChangeAttributes.Any())
            {
                throw new Exception($"{nameof(DataContextChangeAttributes)} and {nameof(DataContextManipulationAttribute)} can not be set at the same time at control '{type.Type.FullName}'.");
            }
        }

        protected override void LoadProperties(Dictionary<string, IPropertyDescriptor> result)
        {
            // Deferred query, enumerated again by each All check below and by the Concat.
            var propertiesFromFields =
                type.Symbol.GetAllMembers(m => m.Is<IFieldSymbol>() && m.IsStatic && m.Name.EndsWith("Property"))
                    .OfType<IFieldSymbol>()
                    .Select(f => new DesignTimePropertyDescriptor(f));

            // Group properties and properties without a public setter are dropped in the Where
            // below.
            var properties = type.Symbol.GetAllMembers(p => p.DeclaredAccessibility == Accessibility.Public && p.HasAttribute<MarkupOptionsAttribute>() && !p.IsStatic)
                .OfType<IPropertySymbol>()
                .Where(p => !p.HasAttribute<PropertyGroupAttribute>() && p.SetMethod?.DeclaredAccessibility == Accessibility.Public)
                .ToList();

            // When an override and the base property it overrides both pass the filter, only the
            // override is kept, so the name is listed once.
            var overridenProperties = properties.Where(p => p.IsOverride).Select(p => p.OverriddenProperty).ToHashSet();
            var propertiesFromProperties =
                from p in properties
                where !overridenProperties.Contains(p)
                select new DesignTimePropertyDescriptor(p);

            // Excluded mapping modes are dropped, and a field-based descriptor wins over a
            // property with the same name.
            var allProperties =
                (from pp in propertiesFromProperties
                 where pp != null && pp.MarkupOptions.MappingMode != MappingMode.Exclude
                 where propertiesFromFields.All(pf => pf.Name != pp.Name)
                 select pp)
                .Concat(propertiesFromFields)
                .ToList();

            foreach (var property in allProperties)
            {
                // Dictionary.Add throws if the name is already present, whether it was added
                // before this call or comes from two fields with the same Name.
                result.Add(property.Name, property);
            }
        }

        protected override void LoadPropertyGroups(List<PropertyGroupMatcher> result)
        {
            // Type is held by the base class; the cast is needed to reach the Roslyn symbol.
            var symbol = Type.As<DesignTimeTypeDescriptor>().Symbol;
            var groups =
                symbol
                    .GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && !m.IsStatic)
                    .OfType<IPropertySymbol>()
                    .Where(p => p.HasAttribute<PropertyGroupAttribute>())
                    .Select(property => {
                        var attribute = property.GetAttribute<PropertyGroupAttribute>();
                        var prefixes = GetPrefixesFromAttribute(attribute);
                        // The ValueType named argument wins, then the dictionary value type, then
                        // ErrorSymbol.
                        var valueType = GetValueTypeFromAttribute(property, attribute) ?? GetValueType(property);
                        return new DesignTimePropertyGroupDescriptor(property, prefixes, valueType ?? DesignTimeTypeDescriptor.ErrorSymbol);
                })
                    .ToList();

            // One matcher per prefix, so a group with prefixes "Class-" and "CssClasses" yields
            // two; default groups are placed before declared ones.
            var groupsToAdd =
                from g in EnsureDefaultHtmlGenericControlPropertyGroups(symbol).Concat(groups)
                from p in g.Prefixes
                select new PropertyGroupMatcher(p, g);
            result.AddRange(groupsToAdd);

            // Descending by length: "CssClasses" (10), "Class-" (6), "html:" (5), "" (0).
            // List.Sort is not stable, so ties keep no set order.
            result.Sort((a, b) => b.Prefix.Length.CompareTo(a.Prefix.Length));
        }

        /// <summary>
        /// The ValueType comes as a type symbol; a missing one gives null, which falls back to
        /// GetValueType.
        /// </summary>
        private static ITypeSymbol GetValueTypeFromAttribute(IPropertySymbol property, AttributeData propertyGroupAttribute)
            => propertyGroupAttribute.NamedArguments.FirstOrDefault(a => a.Key == "ValueType").Value.Value as ITypeSymbol;
        /// <summary>
        /// Array arguments contribute each element and primitive arguments one string; other kinds
        /// contribute nothing, and null values become null entries.
        /// </summary>
        private static string[] GetPrefixesFromAttribute(AttributeData propertyGroupAttribute)
            => propertyGroupAttribute.ConstructorArguments.SelectMany((ta) =>
            ta.Kind == TypedConstantKind.Array ? ta.Values.Select((tc) => tc.Value?.ToString()) :
                ta.Kind == TypedConstantKind.Primitive ? new[] { ta.Value?.ToString() } : new string[0]).ToArray();

        private static IEnumerable<DesignTimePropertyGroupDescriptor> EnsureDefaultHtmlGenericControlPropertyGroups(ITypeSymbol controlType)
        {
            // The type is matched by full name anywhere in the chain from the control itself
            // upward; if it is absent, no defaults are produced.
            var htmlGenericControlSymbol = controlType.BaseTypesAndSelf().FirstOrDefault(t => t.FullName() == "DotVVM.Framework.Controls.HtmlGenericControl");
            // The last element of HtmlGenericControl's base-type chain serves as the value type
            // for both default groups.
            var objectSymbol = htmlGenericControlSymbol?.BaseTypes()?.LastOrDefault();

            if (htmlGenericControlSymbol != null)
            {
                var declaredCssClassesGroup = htmlGenericControlSymbol.GetAllMembers(m => m.DeclaredAccessibility == Accessibility.Public && m.IsStatic)
                    .OfType<IFieldSymbol>()
                    .ToList()
                    .FirstOrDefault(f => f.Name == "CssClassesGroupDescriptor");
                if (declaredCssClassesGroup != null)
                {
                    // The CssClassesGroupDescriptor field becomes a group matched by "Class-" and
                    // "CssClasses".
                    yield return new DesignTimePropertyGroupDescriptor(declaredCssClassesGroup, new [] { "Class-", "CssClasses"}, objectSymbol);
                }

                var declaredAttributesGroup = htmlGenericControlSymbol.GetMember<IPropertySymbol>("Attributes", BindingFlags.Public | BindingFlags.Instance);
                var attributesGroupAttribute = declaredAttributesGroup?.GetAttribute<PropertyGroupAttribute>();
                // A group is built here only when Attributes lacks PropertyGroupAttribute; with
                // the attribute, LoadPropertyGroups already finds it, and this check avoids a
                // duplicate.
                if (declaredAttributesGroup != null && attributesGroupAttribute == null)
                {
                    // The empty prefix makes any attribute name match this group; "html:" is the
                    // explicit form.
                    var descriptor = new DesignTimePropertyGroupDescriptor(declaredAttributesGroup, new[] { "", "html:" }, objectSymbol);
                    descriptor.MarkupOptions.MappingMode = MappingMode.Attribute;
                    descriptor.MarkupOptions.AllowBinding = true;
                    descriptor.MarkupOptions.AllowHardCodedValue = true;
                    descriptor.MarkupOptions.AllowValueMerging = true;
                    descriptor.MarkupOptions.AllowAttributeWithoutValue = true;
                    yield return descriptor;
                }
            }
        }
        /// <summary>
        /// Only interfaces the property type itself declares are searched; for
        /// Dictionary&lt;string, object&gt;, IDictionary&lt;string, object&gt; is found and object
        /// returned, and if there is no match the result is null.
        /// </summary>
        private static ITypeSymbol GetValueType(IPropertySymbol property)
        {
            var dictionaryInterface = property.Type.Interfaces
                .FirstOrDefault(i => i.IsGenericType && i.Name == "IDictionary" && i.Arity == 2);
            if (dictionaryInterface is null) return null;

            return dictionaryInterface.TypeArguments.Last();
        }
    }
}
