/*
 * Derives the markup properties and property groups of a composite control from the parameters of
 * its GetContents method, working on Roslyn symbols rather than loaded types. Analyze finds the
 * method and checks its return type, then hands each parameter to AnalyzeArgument. AnalyzeArgument
 * does one of four things: it skips request-context parameters, turns property-group parameters
 * into group descriptors, recursively expands capability types into their public properties with
 * accumulated prefixes, or emits a plain property descriptor with inferred markup options. The
 * expansion stack is the only state shared across one call; it guards against a capability type
 * containing itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Binding.Expressions;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Hosting;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Stateless between calls apart from its two injected helpers, so one instance can analyze any
    /// number of control types.
    /// </summary>
    public class CompositeControlAnalyzer
    {
        /// <summary>
        /// Resolves runtime types such as DotvvmControl or IBinding against the analyzed
        /// compilation, so every IsAssignableTo check depends on it.
        /// </summary>
        private readonly CompilationTypeFinder typeFinder;
        private readonly DesignTimePropertyDescriptorFactory propertyDescriptorFactory;

        public CompositeControlAnalyzer(
            CompilationTypeFinder typeFinder,
            DesignTimePropertyDescriptorFactory propertyDescriptorFactory)
        {
            this.typeFinder = typeFinder;
            this.propertyDescriptorFactory = propertyDescriptorFactory;
        }

        /// <summary>
        /// The returned lists are always non-null, and they stay empty when the control has no
        /// usable GetContents method.
        /// </summary>
        public CompositeControlAnalyzerResult Analyze(
            DesignTimeControlType controlType)
        {
            var result = new CompositeControlAnalyzerResult
            {
                Properties = new List<DesignTimePropertyDescriptor>(),
                PropertyGroups = new List<DesignTimePropertyGroupDescriptor>()
            };

            // A control without GetContents, or whose GetContents returns neither DotvvmControl
            // nor IEnumerable<DotvvmControl>, is treated as having no composite properties.
            var getContentsMethod = FindGetContentsMethod(controlType.Type.Symbol);
            if (getContentsMethod == null || !IsValidReturnType(getContentsMethod))
            {
                return result;
            }

            var declaringType = controlType.Type;
            // Holds the capability types on the current expansion path, compared by symbol
            // identity; it is shared by every parameter of this control.
            var expansionStack = new HashSet<ITypeSymbol>(SymbolEqualityComparer.Default);

            foreach (var parameter in getContentsMethod.Parameters)
            {
                // The parameter name becomes the property name, for example "text" becomes "Text".
                // Any value-type parameter counts as having a default, so it is never marked
                // Required, even without an explicit default.
                AnalyzeArgument(
                    ToPascalCase(parameter.Name),
                    parameter.Type,
                    parameter.GetAttributes(),
                    declaringType,
                    "",
                    parameter.HasExplicitDefaultValue || parameter.Type.IsValueType,
                    result.Properties,
                    result.PropertyGroups,
                    expansionStack);
            }

            return result;
        }

        /// <summary>
        /// Appends to the caller's lists instead of returning results, so a recursive capability
        /// expansion adds straight into the top-level result.
        /// </summary>
        private void AnalyzeArgument(
            string name,
            ITypeSymbol typeSymbol,
            System.Collections.Immutable.ImmutableArray<AttributeData> attributes,
            DesignTimeTypeDescriptor declaringType,
            string prefix,
            bool hasDefaultValue,
            List<DesignTimePropertyDescriptor> properties,
            List<DesignTimePropertyGroupDescriptor> propertyGroups,
            HashSet<ITypeSymbol> expansionStack)
        {
            // Parameters that accept the request context produce no property or group at all.
            if (typeFinder.IsAssignableTo(typeSymbol, typeof(IDotvvmRequestContext)))
            {
                return;
            }

            // The property-group check runs before the capability check, so a member carrying both
            // attributes becomes a group.
            var propertyGroupAttr = GetAttribute<PropertyGroupAttribute>(attributes);
            if (propertyGroupAttr != null)
            {
                CreatePropertyGroup(name, typeSymbol, propertyGroupAttr, declaringType, prefix, propertyGroups);
                return;
            }

            if (IsCapabilityType(typeSymbol, attributes))
            {
                // Nested capability prefixes concatenate outer first: an outer prefix "A" and an
                // inner prefix "B" make an inner property "Name" appear as "ABName". The name
                // passed in for the capability member itself is not used.
                var capPrefix = GetCapabilityPrefix(attributes) ?? "";
                var combinedPrefix = prefix + capPrefix;
                ExpandCapability(typeSymbol, declaringType, combinedPrefix, properties, propertyGroups, expansionStack);
                return;
            }

            // The descriptor exposes the unwrapped element type, while the raw type is still used
            // to decide which data flows are allowed.
            var unwrappedType = UnwrapValueOrBinding(typeSymbol);
            var markupOptions = InferMarkupOptions(typeSymbol, unwrappedType, attributes, hasDefaultValue);
            properties.Add(new DesignTimePropertyDescriptor(
                name,
                declaringType,
                new DesignTimeTypeDescriptor(unwrappedType),
                markupOptions,
                Array.Empty<DataContextChangeAttribute>(),
                null,
                null,
                null,
                null,
                null));
        }

        /// <summary>
        /// Prefers a non-empty first constructor argument, then the named Prefix argument. It
        /// returns null when the attribute is absent or neither source gives a string; the caller
        /// treats null as "".
        /// </summary>
        private string? GetCapabilityPrefix(System.Collections.Immutable.ImmutableArray<AttributeData> attributes)
        {
            var attr = GetAttribute<DotvvmControlCapabilityAttribute>(attributes);
            if (attr == null) return null;

            if (attr.ConstructorArguments.Length > 0)
            {
                var prefixValue = attr.ConstructorArguments[0].Value as string;
                if (!string.IsNullOrEmpty(prefixValue))
                {
                    return prefixValue;
                }
            }

            // When no Prefix pair exists, FirstOrDefault yields a default pair whose constant
            // value is null, so the method returns null.
            var namedArg = attr.NamedArguments.FirstOrDefault(pair => pair.Key == "Prefix");
            return namedArg.Value.Value as string;
        }

        /// <summary>
        /// Each public, non-static, non-indexer property of the capability type is fed back through
        /// AnalyzeArgument, so it may itself become a group, a nested capability or a plain
        /// property.
        /// </summary>
        private void ExpandCapability(
            ITypeSymbol typeSymbol,
            DesignTimeTypeDescriptor declaringType,
            string capabilityPrefix,
            List<DesignTimePropertyDescriptor> properties,
            List<DesignTimePropertyGroupDescriptor> propertyGroups,
            HashSet<ITypeSymbol> expansionStack)
        {
            // Add returns false when the type is already being expanded higher on the current
            // path, which ends the recursion.
            if (!expansionStack.Add(typeSymbol))
            {
                // Circular dependency detection
                return;
            }

            try
            {
                var props = typeSymbol.GetMembers().OfType<IPropertySymbol>()
                    .Where(p => p.DeclaredAccessibility == Accessibility.Public && !p.IsStatic && !p.IsIndexer);

                foreach (var prop in props)
                {
                    var propAttributes = prop.GetAttributes();
                    // The full accumulated prefix goes on every member name and is also passed
                    // down, so deeper groups and capabilities inherit it.
                    var propName = capabilityPrefix + prop.Name;

                    // A property counts as having a default when its source declaration has an
                    // initializer or its type is a value type.
                    bool propHasDefault = HasPropertyInitializer(prop) || prop.Type.IsValueType;

                    AnalyzeArgument(
                        propName,
                        prop.Type,
                        propAttributes,
                        declaringType,
                        capabilityPrefix,
                        propHasDefault,
                        properties,
                        propertyGroups,
                        expansionStack);
                }
            }
            finally
            {
                // Removing the type on the way out makes the stack a path rather than a visited
                // set, so the same capability type can still be expanded again in a sibling
                // branch.
                expansionStack.Remove(typeSymbol);
            }
        }

        /// <summary>
        /// Works only from source syntax. Properties from referenced assemblies have no syntax
        /// references and so always report false.
        /// </summary>
        private bool HasPropertyInitializer(IPropertySymbol property)
        {
            foreach (var syntaxRef in property.DeclaringSyntaxReferences)
            {
                var syntax = syntaxRef.GetSyntax() as PropertyDeclarationSyntax;
                if (syntax != null && syntax.Initializer != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Either the type itself or the member that uses it can carry the capability attribute.
        /// </summary>
        private bool IsCapabilityType(ITypeSymbol typeSymbol, System.Collections.Immutable.ImmutableArray<AttributeData> attributes)
        {
            if (GetAttribute<DotvvmControlCapabilityAttribute>(typeSymbol.GetAttributes()) != null)
            {
                return true;
            }
            if (GetAttribute<DotvvmControlCapabilityAttribute>(attributes) != null)
            {
                return true;
            }
            return false;
        }

        private void CreatePropertyGroup(
            string name,
            ITypeSymbol typeSymbol,
            AttributeData propertyGroupAttribute,
            DesignTimeTypeDescriptor declaringType,
            string prefix,
            List<DesignTimePropertyGroupDescriptor> propertyGroups)
        {
            // The outer capability prefix goes in front of each group prefix: with prefix "A" and
            // group prefixes "x-" and "y-", the group matches "Ax-" and "Ay-".
            var prefixes = ExtractPropertyGroupPrefixes(propertyGroupAttribute)
                .Select(p => prefix + p)
                .ToArray();
     
            // The group's value type is the dictionary's value type with any nullable or binding
            // wrapper removed. The raw collection type is still stored as the last descriptor
            // argument.
            var dictionaryValueType = ExtractDictionaryValueType(typeSymbol);
            var unwrappedType = UnwrapValueOrBinding(dictionaryValueType);

            // Group options are left at their defaults; attributes on the member are not applied
            // here, unlike plain properties.
            var markupOptions = new MarkupOptionsAttribute();
            DesignTimeTypeDescriptor.CreateAttributeInfos(
                (propertyGroupAttribute.AttributeClass!.ContainingAssembly == null) ? System.Collections.Immutable.ImmutableArray<AttributeData>.Empty : System.Collections.Immutable.ImmutableArray<AttributeData>.Empty
            );

            propertyGroups.Add(new DesignTimePropertyGroupDescriptor(
                name,
                declaringType,
                new DesignTimeTypeDescriptor(unwrappedType),
                markupOptions,
                Array.Empty<DataContextChangeAttribute>(),
                null,
                null,
                null,
                null,
                null,
                prefixes,
                new DesignTimeTypeDescriptor(typeSymbol)));
        }

        /// <summary>
        /// Searches the type's own interfaces and the type itself, so a parameter declared directly
        /// as IDictionary&lt;string, int&gt; also resolves to int.
        /// </summary>
        private ITypeSymbol ExtractDictionaryValueType(ITypeSymbol dictionaryType)
        {
            var namedType = dictionaryType as INamedTypeSymbol;
            if (namedType != null)
            {
                // Matching uses the display text of the open generic definition, so any
                // constructed IDictionary or IReadOnlyDictionary qualifies.
                var dictInterface = namedType.AllInterfaces
                    .Concat(new[] { namedType })
                    .OfType<INamedTypeSymbol>()
                    .FirstOrDefault(i => i.IsGenericType && 
                        (i.ConstructedFrom.ToDisplayString().StartsWith("System.Collections.Generic.IDictionary") ||
                         i.ConstructedFrom.ToDisplayString().StartsWith("System.Collections.Generic.IReadOnlyDictionary")));
                
                if (dictInterface != null && dictInterface.TypeArguments.Length == 2)
                {
                    return dictInterface.TypeArguments[1];
                }
            }
            // A type that is neither named nor a recognized dictionary is returned unchanged and
            // becomes the group's value type.
            return dictionaryType;
        }

        /// <summary>
        /// Reads only the first constructor argument. An array gives one prefix per element, a
        /// single string gives one prefix, and anything else gives none.
        /// </summary>
        private string[] ExtractPropertyGroupPrefixes(AttributeData attribute)
        {
            if (attribute.ConstructorArguments.Length == 0)
                return Array.Empty<string>();

            var arg = attribute.ConstructorArguments[0];
            if (arg.Kind == TypedConstantKind.Array)
            {
                // Null array elements become empty prefixes rather than being dropped.
                return arg.Values.Select(v => v.Value?.ToString() ?? "").ToArray();
            }
            else if (arg.Kind == TypedConstantKind.Primitive)
            {
                 var value = arg.Value as string;
                 if (value != null) return new[] { value };
            }
            return Array.Empty<string>();
        }

        /// <summary>
        /// Only the first character is upper-cased; the rest is kept, so "myValue" becomes
        /// "MyValue". An empty or null name is returned as is.
        /// </summary>
        private string ToPascalCase(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;
            return char.ToUpperInvariant(name[0]) + name.Substring(1);
        }

        /// <summary>
        /// Only members declared directly on the control's type symbol are searched. When several
        /// overloads exist, the first one returned by GetMembers is used.
        /// </summary>
        private IMethodSymbol? FindGetContentsMethod(ITypeSymbol controlTypeSymbol)
        {
            var getContentsMethods = controlTypeSymbol.GetMembers("GetContents").OfType<IMethodSymbol>().ToList();
            
            if (getContentsMethods.Count == 0)
            {
                return null;
            }
            if (getContentsMethods.Count > 1)
            {
                return getContentsMethods.First();
            }
            return getContentsMethods[0];
        }

        /// <summary>
        /// Accepts any return type assignable to either shape, including derived control types.
        /// </summary>
        private bool IsValidReturnType(IMethodSymbol methodSymbol)
        {
            var returnType = methodSymbol.ReturnType;
            return typeFinder.IsAssignableTo(returnType, typeof(DotvvmControl)) ||
                   typeFinder.IsAssignableTo(returnType, typeof(System.Collections.Generic.IEnumerable<DotvvmControl>));
        }

        /// <summary>
        /// Strips one level of Nullable&lt;T&gt;, turning int? into int. Reference types with a
        /// nullable annotation are left untouched.
        /// </summary>
        private ITypeSymbol UnwrapNullable(ITypeSymbol type)
        {
            if (type is INamedTypeSymbol named && named.ConstructedFrom.SpecialType == SpecialType.System_Nullable_T)
            {
                return named.TypeArguments[0];
            }
            return type;
        }

        private bool IsNullabeleType(ITypeSymbol typeSymbol)
        {
            // Type is Nullable<T> e.g. an int?
            if (typeSymbol is INamedTypeSymbol named && named.ConstructedFrom.SpecialType == SpecialType.System_Nullable_T)
            {
                return true;
            }
            // Reference type e.g. an MyClass?
            return typeSymbol.NullableAnnotation == NullableAnnotation.Annotated;
        }

        /// <summary>
        /// Strips Nullable&lt;T&gt;, then unwraps a binding or ValueOrBinding wrapper to its first
        /// type argument, again without Nullable: a nullable ValueOrBinding of int? becomes int.
        /// </summary>
        private ITypeSymbol UnwrapValueOrBinding(ITypeSymbol typeSymbol)
        {
            var withoutNullable = UnwrapNullable(typeSymbol);

            // Handle ValueOrBinding<T> or any IValueBinding<T> type (e.g. just IValueBinding<T>)
            if (withoutNullable is INamedTypeSymbol namedType &&
                (typeFinder.IsAssignableTo(namedType, typeof(IStaticValueBinding)) || typeFinder.IsAssignableTo(withoutNullable, typeof(ValueOrBinding))))
            {
                // Non-generic binding interfaces have no element type, so object is reported.
                if (!namedType.IsGenericType)
                {
                    // IValueBinding objValueBinding => object
                    return typeFinder.FindType(typeof(object))?.Symbol!;
                }

                return UnwrapNullable(namedType.TypeArguments[0]);
            }

            // The original type is returned, not the Nullable-stripped one, so a plain int?
            // parameter keeps int? as its property type.
            return typeSymbol;
        }

        /// <summary>
        /// Attributes here are Roslyn symbols, so they are matched by comparing the runtime type's
        /// full name with the symbol's display text.
        /// </summary>
        private static AttributeData? GetAttribute<TAttribute>(System.Collections.Immutable.ImmutableArray<AttributeData> attributes)
        {
            var attributeName = typeof(TAttribute).FullName;
            return attributes.FirstOrDefault(attr => attr.AttributeClass?.ToDisplayString() == attributeName);
        }

        /// <summary>
        /// Only named arguments are read, and each one found overwrites the inferred value; options
        /// the attribute does not set keep what InferMarkupOptions decided.
        /// </summary>
        private static void ApplyExplicitMarkupOptions(
            MarkupOptionsAttribute markupOptions,
            System.Collections.Generic.IList<DesignTimeTypeDescriptor.AttributeInfo> attributeInfos)
        {
            var dotvvmMarkupOptionsAttribute = attributeInfos.FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(MarkupOptionsAttribute)));
            if (dotvvmMarkupOptionsAttribute == null)
            {
                return;
            }
            object value;
            if (dotvvmMarkupOptionsAttribute.NamedArguments.TryGetValue("AllowBinding", out value))
            {
                markupOptions.AllowBinding = (bool)value;
            }
            if (dotvvmMarkupOptionsAttribute.NamedArguments.TryGetValue("AllowHardCodedValue", out value))
            {
                markupOptions.AllowHardCodedValue = (bool)value;
            }
            if (dotvvmMarkupOptionsAttribute.NamedArguments.TryGetValue("Required", out value))
            {
                markupOptions.Required = (bool)value;
            }
            if (dotvvmMarkupOptionsAttribute.NamedArguments.TryGetValue("MappingMode", out value))
            {
                markupOptions.MappingMode = (MappingMode)value;
            }
            if (dotvvmMarkupOptionsAttribute.NamedArguments.TryGetValue("Name", out value))
            {
                markupOptions.Name = (string)value;
            }
        }

        /// <summary>
        /// Builds the options in layers. The raw type decides whether bindings or hard-coded values
        /// are allowed, nullability and the default decide Required, the unwrapped type decides the
        /// mapping mode, and an explicit MarkupOptions attribute on the member overrides all of
        /// that last.
        /// </summary>
        private MarkupOptionsAttribute InferMarkupOptions(
            ITypeSymbol rawType,
            ITypeSymbol unwrappedType,
            System.Collections.Immutable.ImmutableArray<AttributeData> attributes,
            bool hasDefaultValue)
        {
            var markupOptions = new MarkupOptionsAttribute();

            // A value-binding parameter also gets AllowHardCodedValue false from the IBinding
            // branch below, if the binding type is assignable to IBinding as well.
            if (typeFinder.IsAssignableTo(rawType, typeof(IValueBinding)))
            {
                // It's a value binding, we don't support any other data flow.
                markupOptions.AllowHardCodedValue = false;
                markupOptions.AllowResourceBinding = false;
            }
            // A type that is neither a binding nor ValueOrBinding (nullable included) accepts only
            // literal values, for example a plain string parameter.
            if (typeFinder.IsAssignableTo(rawType, typeof(IBinding)))
            {
                // It's a binding, we don't allow a hard-coded value.
                markupOptions.AllowHardCodedValue = false;
            }
            else if (!typeFinder.IsAssignableTo(UnwrapNullable(rawType), typeof(ValueOrBinding)))
            {
                // It's just a normal value, we don't allow bindings at all.
                markupOptions.AllowBinding = false;
            }

            // Nullability is checked on both the raw and unwrapped types, so an annotated type
            // argument inside a wrapper also makes the property optional.
            var isNullableOrRef = IsNullabeleType(rawType) || IsNullabeleType(unwrappedType);

            // Example: a string parameter with no default and no nullable annotation becomes
            // Required, while int or string? does not.
            if (!hasDefaultValue && !isNullableOrRef)
            {
                markupOptions.Required = true;
            }

            // Object-like values, templates and collections of object-like values are mapped as
            // inner elements instead of attributes.
            if (typeFinder.IsAssignableTo(unwrappedType, typeof(IDotvvmObjectLike)) ||
                typeFinder.IsAssignableTo(unwrappedType, typeof(ITemplate)) ||
                typeFinder.IsAssignableTo(unwrappedType, typeof(System.Collections.Generic.IEnumerable<IDotvvmObjectLike>)))
            {
                // This is most probably a property for inner elements.
                markupOptions.MappingMode = MappingMode.InnerElement;
            }

            // Runs last so that explicit settings win over every inferred value.
            var attributeInfos = DesignTimeTypeDescriptor.CreateAttributeInfos(attributes);
            ApplyExplicitMarkupOptions(markupOptions, attributeInfos);

            return markupOptions;
        }

    }

    /// <summary>
    /// Plain holder for Analyze's output; Analyze always fills both lists, even when they stay
    /// empty.
    /// </summary>
    public class CompositeControlAnalyzerResult
    {
        public List<DesignTimePropertyDescriptor> Properties { get; set; }
        public List<DesignTimePropertyGroupDescriptor> PropertyGroups { get; set; }
    }
}
