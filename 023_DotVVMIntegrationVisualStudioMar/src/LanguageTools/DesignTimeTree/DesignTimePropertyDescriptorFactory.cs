/*
 * Builds design-time descriptors for DotVVM properties and property groups from Roslyn symbols,
 * starting from either a CLR property or a field that registers one. For a field, it first finds
 * the CLR property the field's initializer refers to, using a semantic model, and otherwise looks
 * up a public instance property named after the field without its suffix. When a property is
 * found, its attributes are merged after the field's. Each path reads markup options from
 * attribute data, resolves the markup name, and collects data-context attributes, throwing when
 * both kinds are present. The semantic model is sought in the factory's compilation and then in
 * its compilation references, and exceptions count as not found.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.Telemetry.Profiling;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using Compilation = Microsoft.CodeAnalysis.Compilation;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimePropertyDescriptorFactory
    {
        /// <summary>
        /// Suffixes stripped from field names to get the property name, e.g. "TextProperty" gives
        /// "Text" and "ItemsGroupDescriptor" gives "Items".
        /// </summary>
        private static class FieldSuffix
        {
            public const string Property = "Property";
            public const string GroupDescriptor = "GroupDescriptor";
        }

        /// <summary>
        /// Searched first for the semantic model of a field's declaring syntax; its compilation
        /// references are searched only when this fails.
        /// </summary>
        private readonly Compilation compilation;

        public DesignTimePropertyDescriptorFactory(Compilation compilation)
        {
            this.compilation = compilation;
        }

        /// <summary>
        /// Property-based path: attributes come only from the property, the DotVVM type is the
        /// property's own type, and no field symbol is passed to the descriptor.
        /// </summary>
        public DesignTimePropertyDescriptor CreateDotvvmProperty(IPropertySymbol property)
        {
            var attributes = property.GetAttributes();
            var markupOptions = LoadMarkupOptions(attributes);
            var dotvvmPropertyTypeDescriptor = new DesignTimeTypeDescriptor(property.Type);
            var dotvvmPropertyName = GetDotvvmPropertyName(property, markupOptions);
            var dataContextChangeInformation = GetDataContextChangingAttributes(attributes, dotvvmPropertyTypeDescriptor);
            var attachedPropertyAttribute =
                DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes)
                    .FirstOrDefault();

            return new DesignTimePropertyDescriptor(dotvvmPropertyName,
                new DesignTimeTypeDescriptor(property.ContainingType), dotvvmPropertyTypeDescriptor, markupOptions,
                dataContextChangeInformation.dataContextChangeAttributes,
                dataContextChangeInformation.dataContextManipulationAttribute, attachedPropertyAttribute,
                roslynPropertySymbol: property);
        }

        /// <summary>
        /// Field-based path: the found CLR property may be null, so the name and type each have
        /// field-only fallbacks, and the attributes of both symbols are merged.
        /// </summary>
        public DesignTimePropertyDescriptor CreateDotvvmProperty(IFieldSymbol field)
        {
            var roslynPropertySymbol = GetAttachedProperty(field, FieldSuffix.Property);
            var allApplicableAttributes = GetAllApplicableAttributes(field, roslynPropertySymbol);
            var markupOptions = LoadMarkupOptions(allApplicableAttributes);
            var dotvvmPropertyName =
                GetDotvvmPropertyName(roslynPropertySymbol, field, FieldSuffix.Property, markupOptions);
            var dotvvmPropertyTypeDescriptor =
                new DesignTimeTypeDescriptor(GetDotvvmPropertyType(field, roslynPropertySymbol));
            var dataContextChangeInformation = GetDataContextChangingAttributes(allApplicableAttributes, dotvvmPropertyTypeDescriptor);
            var attachedPropertyAttribute =
                DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(
                        allApplicableAttributes)
                    .FirstOrDefault();

            return new DesignTimePropertyDescriptor(dotvvmPropertyName,
                new DesignTimeTypeDescriptor(field.ContainingType), dotvvmPropertyTypeDescriptor, markupOptions,
                dataContextChangeInformation.dataContextChangeAttributes,
                dataContextChangeInformation.dataContextManipulationAttribute, attachedPropertyAttribute, field,
                roslynPropertySymbol);
        }

        /// <summary>
        /// The property's own type becomes the collection type, while valueType describes each
        /// group entry.
        /// </summary>
        public DesignTimePropertyGroupDescriptor CreatePropertyGroup(IPropertySymbol property,
            string[] prefixes, ITypeSymbol valueType)
        {
            var attributes = property.GetAttributes();
            var markupOptions = LoadMarkupOptions(attributes);
            var dotvvmPropertyName = GetDotvvmPropertyName(property, markupOptions);
            var dotvvmValueTypeDescriptor = new DesignTimeTypeDescriptor(valueType);
            var dotvvmPropertyTypeDescriptor = new DesignTimeTypeDescriptor(property.Type);
            var dataContextChangeInformation = GetDataContextChangingAttributes(attributes, dotvvmPropertyTypeDescriptor);
            var attachedPropertyAttribute =
                DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes)
                    .FirstOrDefault();

            return new DesignTimePropertyGroupDescriptor(dotvvmPropertyName,
                new DesignTimeTypeDescriptor(property.ContainingType), dotvvmValueTypeDescriptor, markupOptions,
                dataContextChangeInformation.dataContextChangeAttributes,
                dataContextChangeInformation.dataContextManipulationAttribute, attachedPropertyAttribute,
                roslynFieldSymbol: null,
                roslynPropertySymbol: property, prefixes: prefixes, collectionType: dotvvmPropertyTypeDescriptor,
                propertyGroupMode: PropertyGroupMode.ValueCollection);
        }

        /// <summary>
        /// Same as the field-based property path, but with the GroupDescriptor suffix and the
        /// GeneratedDotvvmProperty mode; the resolved DotVVM type is passed as the collection type.
        /// </summary>
        public DesignTimePropertyGroupDescriptor CreatePropertyGroup(IFieldSymbol field,
            string[] prefixes, ITypeSymbol valueType)
        {
            IPropertySymbol roslynPropertySymbol =
                GetAttachedProperty(field, FieldSuffix.GroupDescriptor);
            var allApplicableAttributes = GetAllApplicableAttributes(field, roslynPropertySymbol);
            var markupOptions = LoadMarkupOptions(allApplicableAttributes);
            var dotvvmPropertyName =
                GetDotvvmPropertyName(roslynPropertySymbol, field, FieldSuffix.GroupDescriptor, markupOptions);
            var dotvvmPropertyTypeDescriptor =
                new DesignTimeTypeDescriptor(GetDotvvmPropertyType(field, roslynPropertySymbol));
            var valueTypeDescriptor = new DesignTimeTypeDescriptor(valueType);
            var dataContextChangeInformation = GetDataContextChangingAttributes(allApplicableAttributes, dotvvmPropertyTypeDescriptor);
            var attachedPropertyAttribute =
                DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(
                        allApplicableAttributes)
                    .FirstOrDefault();

            return new DesignTimePropertyGroupDescriptor(dotvvmPropertyName,
                new DesignTimeTypeDescriptor(field.ContainingType), valueTypeDescriptor, markupOptions,
                dataContextChangeInformation.dataContextChangeAttributes,
                dataContextChangeInformation.dataContextManipulationAttribute, attachedPropertyAttribute, field,
                roslynPropertySymbol, prefixes, dotvvmPropertyTypeDescriptor,
                PropertyGroupMode.GeneratedDotvvmProperty);
        }

        /// <summary>
        /// A non-empty MarkupOptions name overrides the CLR property name.
        /// </summary>
        private static string GetDotvvmPropertyName(IPropertySymbol property, MarkupOptionsAttribute markupOptions)
        {
            if (string.IsNullOrEmpty(markupOptions.Name))
            {
                return property.Name;
            }

            return markupOptions.Name;
        }

        private static string GetDotvvmPropertyName(IPropertySymbol property, IFieldSymbol filed, string fieldSuffix,
            MarkupOptionsAttribute markupOptions)
        {
            if (string.IsNullOrEmpty(markupOptions.Name))
            {
                // Without a CLR property, the name is the field name with its suffix removed; a
                // field not ending in the suffix keeps its full name.
                return property?.Name ?? GetName(filed.Name, fieldSuffix);
            }

            return markupOptions.Name;
        }
        
        /// <summary>
        /// Returns every DataContextChange attribute but only the first manipulation attribute, and
        /// fails when both kinds are present.
        /// </summary>
        private (DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute)
            GetDataContextChangingAttributes(ImmutableArray<AttributeData> attributes,            
                DesignTimeTypeDescriptor dotvvmPropertyTypeDescriptor)
        {
            var dataContextChangeAttributes =
                DesignTimeTypeDescriptor
                    .GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(attributes);
            var dataContextManipulationAttribute = DesignTimeTypeDescriptor
                .GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(attributes)
                .FirstOrDefault();

            ThrowIfBothUsed(dataContextChangeAttributes, dataContextManipulationAttribute, dotvvmPropertyTypeDescriptor);

            return (dataContextChangeAttributes, dataContextManipulationAttribute);
        }

        private void ThrowIfBothUsed(DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute, DesignTimeTypeDescriptor dotvvmPropertyTypeDescriptor)
        {
            // The message names the property's type via FullName, not the property's own name.
            if (dataContextManipulationAttribute != null && dataContextChangeAttributes.Any())
                throw new ArgumentException(
                    $"DataContextChangeAttributes and DataContextManipulationAttribute cannot be set both at property '{dotvvmPropertyTypeDescriptor.FullName}'.");
        }
        
        /// <summary>
        /// Rebuilds the attribute from named arguments only, ignoring constructor arguments, and
        /// considers only the first MarkupOptions attribute found. Without one, the defaults of a
        /// new MarkupOptionsAttribute are returned unchanged.
        /// </summary>
        private static MarkupOptionsAttribute LoadMarkupOptions(ImmutableArray<AttributeData> attributes)
        {
            var result = new MarkupOptionsAttribute();
            var markupOptionsAttribute =
                attributes.FirstOrDefault(a =>
                    a.AttributeClass.EqualTo(typeof(MarkupOptionsAttribute)));
            if (markupOptionsAttribute != null)
            {
                // A missing or non-bool named argument gives true for AllowBinding and
                // AllowHardCodedValue, and false for Required below.
                result.AllowBinding = markupOptionsAttribute.NamedArguments
                                          .Where(a => a.Key == nameof(MarkupOptionsAttribute.AllowBinding))
                                          .Select(a => a.Value.Value as bool?)
                                          .FirstOrDefault() ?? true;
                result.AllowHardCodedValue = markupOptionsAttribute.NamedArguments
                                                 .Where(a => a.Key == nameof(MarkupOptionsAttribute.AllowHardCodedValue))
                                                 .Select(a => a.Value.Value as bool?)
                                                 .FirstOrDefault() ?? true;
                result.Required = markupOptionsAttribute.NamedArguments
                                      .Where(a => a.Key == nameof(MarkupOptionsAttribute.Required))
                                      .Select(a => a.Value.Value as bool?)
                                      .FirstOrDefault() ?? false;
                // The enum is read as a boxed int and cast back; when absent, 1 is cast to
                // MappingMode.
                result.MappingMode = (MappingMode) (markupOptionsAttribute.NamedArguments
                                                        .Where(a => a.Key == nameof(MarkupOptionsAttribute.MappingMode))
                                                        .Select(a => a.Value.Value as int?)
                                                        .FirstOrDefault() ?? 1);
                // Stays null when not given, which makes name resolution fall back to the CLR or
                // field name.
                result.Name = markupOptionsAttribute.NamedArguments
                    .Where(a => a.Key == nameof(MarkupOptionsAttribute.Name))
                    .Select(a => a.Value.Value as string)
                    .FirstOrDefault();
            }

            return result;
        }

        /// <summary>
        /// Order of preference: the CLR property's type, then the type argument of a
        /// single-argument AttachedProperty attribute on the field, then the last entry of the
        /// containing type's BaseTypes().
        /// </summary>
        private static ITypeSymbol GetDotvvmPropertyType(IFieldSymbol field, IPropertySymbol property)
        {
            if (property != null)
                return property.Type;

            var attachedPropertyAttribute = field.GetAttributes().FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(AttachedPropertyAttribute)));
            if (attachedPropertyAttribute != null)
            {
                if (attachedPropertyAttribute.ConstructorArguments.Length == 1)
                {
                    return (ITypeSymbol) attachedPropertyAttribute.ConstructorArguments[0].Value;
                }
            }

            var containingType = field.ContainingType;
            return containingType.BaseTypes().Last();
        }
        
        protected static string GetName(string fieldName, string suffix)
        {
            // Ordinal, trailing-only match, e.g. "TextProperty" with "Property" gives "Text", and
            // a field named exactly "Property" gives an empty string.
            return fieldName.EndsWith(suffix, StringComparison.Ordinal) ? fieldName.Substring(0, fieldName.Length - suffix.Length) : fieldName;
        }

        /// <summary>
        /// Field attributes come first, so FirstOrDefault lookups over the result prefer the
        /// field's attribute over the property's.
        /// </summary>
        protected static ImmutableArray<AttributeData> GetAllApplicableAttributes(IFieldSymbol field, IPropertySymbol property)
        {
            var attributes = field.GetAttributes();
            if (property == null)
                return attributes;

            return attributes.AddRange(property.GetAttributes());
        }
        
        protected IPropertySymbol GetAttachedProperty(IFieldSymbol field, string fieldSuffix)
        {
            return Profiler.Track(
                () =>
                {
                    // Name-based lookup used whenever the initializer cannot be analysed or
                    // contains no property reference.
                    IPropertySymbol Fallback() => field.ContainingType.GetMember<IPropertySymbol>(GetName(field.Name,
                        fieldSuffix), BindingFlags.Instance | BindingFlags.Public);

                    // Fields loaded from metadata have no syntax references, so only the
                    // name-based fallback applies to them.
                    var declaringSyntaxNode =
                        field.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax();
                    if (declaringSyntaxNode == null)
                    {
                        return Fallback();
                    }

                    var semanticModel = Profiler.Track(
                        () => TryResolveSemanticModelOrDefault(declaringSyntaxNode),
                        nameof(TryResolveSemanticModelOrDefault));
                    // A field's declaring syntax is a variable declarator whose initializer holds
                    // the registration expression, for example one with a lambda like c => c.Text
                    // that references the property.
                    var initializer = declaringSyntaxNode.As<VariableDeclaratorSyntax>()?.Initializer;
                    if (semanticModel != null && initializer != null)
                    {
                        var propExpr = semanticModel.GetOperation(initializer);
                        var propExprSymbol =
                            new PropertyReferenceFinder();
                        propExprSymbol.Visit(propExpr);
                        // Falls back by name when the walker saw no property reference in the
                        // initializer.
                        return propExprSymbol.Property ?? Fallback();
                    }

                    return Fallback();
                });
        }

        /// <summary>
        /// Searches the factory's compilation first, then its compilation references depth-first,
        /// nesting into each reference's own references. A failed attempt counts as null, so the
        /// next candidate is tried.
        /// </summary>
        private SemanticModel TryResolveSemanticModelOrDefault(SyntaxNode declaringSyntaxNode)
        {
            var sm = Try(() => ResolveSemanticModelUnsafe(declaringSyntaxNode.SyntaxTree, compilation));
            if (sm != null)
            {
                return sm;
            }

            SemanticModel ResolveInReferences(Compilation c)
            {
                foreach (var reference in c.References.OfType<CompilationReference>())
                {
                    var semanticModel = Try(() => ResolveSemanticModelUnsafe(declaringSyntaxNode.SyntaxTree, reference.Compilation));
                    if (semanticModel != null)
                    {
                        return semanticModel;
                    }

                    var nestedSemanticModel = ResolveInReferences(reference.Compilation);
                    if (nestedSemanticModel != null)
                    {
                        return nestedSemanticModel;
                    }
                }

                return null;
            }

            return ResolveInReferences(compilation);
        }

        /// <summary>
        /// Because the override does not call the base, the operands of a property reference are
        /// not walked. If several property references are visited, Property keeps the last one.
        /// </summary>
        private class PropertyReferenceFinder : OperationWalker
        {
            public IPropertySymbol Property { get; private set; }

            public override void VisitPropertyReference(IPropertyReferenceOperation operation)
            {
                Property = operation.Property;
            }
        }

        private static SemanticModel ResolveSemanticModelUnsafe(SyntaxTree tree, Compilation compilation)
        {
            // Matches the tree by file path against the compilation's source module locations, and
            // returns null when no location matches.
            if (compilation.SourceModule.Locations.Any(s => s.SourceTree.FilePath == tree.FilePath))
            {
                return compilation.GetSemanticModel(tree, false);
            }

            return null;
        }

        /// <summary>
        /// Any exception becomes default(T), which is null for the reference types used here.
        /// </summary>
        internal static T Try<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception)
            {
                return default(T);
            }
        }
    }
}
