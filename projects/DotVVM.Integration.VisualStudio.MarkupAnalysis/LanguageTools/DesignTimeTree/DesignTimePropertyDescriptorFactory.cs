/*
 * Builds design-time descriptors for DotVVM properties and property groups from three sources:
 * property declaration directives in markup, Roslyn property symbols and Roslyn static field
 * symbols. Each path turns attributes into AttributeInfo lists, reads markup options from them,
 * chooses the name and type, extracts the data-context attributes (rejecting both kinds on one
 * property) and passes everything to the descriptor constructor. For fields, the matching CLR
 * property is found first, by walking the field initializer's operations for a property reference,
 * with a name-based fallback. That walk needs a semantic model, looked up in this compilation and
 * then in every compilation it references. EnsureDesignTime maps runtime DotvvmProperty objects
 * back to these symbol-based descriptors.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Compilation.Parser.Binding.Parser;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.LanguageTools.DesignTimeTree.Nodes;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Operations;
using DotvvmMarkupOptions = DotVVM.Framework.Controls.MarkupOptionsAttribute;
using RoslynMappingMode = DotVVM.Framework.Controls.MappingMode;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class DesignTimePropertyDescriptorFactory
    {
        /// <summary>
        /// Used only to resolve semantic models for field declarations; the search starts here and
        /// then goes down through referenced compilations.
        /// </summary>
        private readonly Compilation compilation;
        /// <summary>
        /// Turns directive types and runtime declaring types into design-time type descriptors.
        /// </summary>
        private readonly CompilationTypeFinder typeFinder;

        public DesignTimePropertyDescriptorFactory(Compilation compilation, CompilationTypeFinder typeFinder)
        {
            this.compilation = compilation;
            this.typeFinder = typeFinder;
        }

        /// <summary>
        /// Attributes here come from directive attribute references, not Roslyn AttributeData, so
        /// only named values written as literals reach the options; no field or property symbol is
        /// passed to the descriptor.
        /// </summary>
        public DesignTimePropertyDescriptor CreateDotvvmProperty(IAbstractPropertyDeclarationDirective propertyDirective)
        {
            var attributes = CreateAttributeInfos(propertyDirective.Attributes);
            var markupOptions = LoadMarkupOptions(attributes);

            var propertyTypeDescriptor = typeFinder.EnsureDesignTime(propertyDirective.PropertyType);
            
            // A non-empty markup-options name wins over the name written in the directive.
            var propertyName = !string.IsNullOrEmpty(markupOptions.Name) ? markupOptions.Name : propertyDirective.NameSyntax.Name;
            var (dataContextChangeAttributes, dataContextManipulationAttribute) = GetDataContextChangingAttributes(attributes, propertyTypeDescriptor);
            var attachedPropertyAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes).FirstOrDefault();
            var obsoleteAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<ObsoleteAttribute>(attributes).FirstOrDefault();
            
            return new DesignTimePropertyDescriptor(propertyName,
                typeFinder.EnsureDesignTime(propertyDirective.DeclaringType),
                propertyTypeDescriptor,
                markupOptions,
                dataContextChangeAttributes,
                dataContextManipulationAttribute,
                attachedPropertyAttribute,
                obsoleteAttribute);
        }

        /// <summary>
        /// The descriptor gets a null field and the property symbol itself, and its type is the
        /// declared CLR type of the property.
        /// </summary>
        public DesignTimePropertyDescriptor CreateDotvvmProperty(IPropertySymbol property)
        {
            var attributes = DesignTimeTypeDescriptor.CreateAttributeInfos(property.GetAttributes());
            var markupOptions = LoadMarkupOptions(attributes);
            var propertyTypeDescriptor = new DesignTimeTypeDescriptor(property.Type);
            
            var propertyName = GetDotvvmPropertyName(property, markupOptions);
            var (dataContextChangeAttributes, dataContextManipulationAttribute) = GetDataContextChangingAttributes(attributes, propertyTypeDescriptor);
            var attachedPropertyAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes).FirstOrDefault();
            var obsoleteAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<ObsoleteAttribute>(attributes).FirstOrDefault();
            
            return new DesignTimePropertyDescriptor(propertyName,
                new DesignTimeTypeDescriptor(property.ContainingType),
                propertyTypeDescriptor,
                markupOptions,
                dataContextChangeAttributes,
                dataContextManipulationAttribute,
                attachedPropertyAttribute,
                obsoleteAttribute, 
                null, 
                property);
        }

        /// <summary>
        /// Attributes from the field and from its matched property are merged, so options may sit
        /// on either. The name is the markup-options name, else the matched property's name, else
        /// the field name minus "Property", e.g. "TextProperty" becomes "Text".
        /// </summary>
        public DesignTimePropertyDescriptor CreateDotvvmProperty(IFieldSymbol field)
        {
            var propertySymbol = GetAttachedProperty(field, FieldSuffix.Property);
            var attributes = DesignTimeTypeDescriptor.CreateAttributeInfos(GetAllApplicableAttributes(field, propertySymbol));
            var markupOptions = LoadMarkupOptions(attributes);
            
            var propertyName = GetDotvvmPropertyName(propertySymbol, field, FieldSuffix.Property, markupOptions);

            // Taken from the matched property if one was found, otherwise from the field's
            // AttachedProperty attribute or the containing type.
            var type = GetDotvvmPropertyType(field, propertySymbol);
            var propertyTypeDescriptor = new DesignTimeTypeDescriptor(type);

            var (dataContextChangeAttributes, dataContextManipulationAttribute) = GetDataContextChangingAttributes(attributes, propertyTypeDescriptor);
            var attachedPropertyAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes).FirstOrDefault();
            var obsoleteAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<ObsoleteAttribute>(attributes).FirstOrDefault();
            
            return new DesignTimePropertyDescriptor(propertyName,
                new DesignTimeTypeDescriptor(field.ContainingType),
                propertyTypeDescriptor,
                markupOptions,
                dataContextChangeAttributes,
                dataContextManipulationAttribute,
                attachedPropertyAttribute,
                obsoleteAttribute,
                field,
                propertySymbol);
        }

        /// <summary>
        /// The value type describes each member of the group, while propertyTypeDescriptor keeps
        /// the declared type of the property; prefixes are passed through unchanged.
        /// </summary>
        public DesignTimePropertyGroupDescriptor CreatePropertyGroup(IPropertySymbol property,
            string[] prefixes, ITypeSymbol valueType)
        {
            var attributes = DesignTimeTypeDescriptor.CreateAttributeInfos(property.GetAttributes());
            var markupOptions = LoadMarkupOptions(attributes);
            
            var propertyName = GetDotvvmPropertyName(property, markupOptions);
            var valueTypeDescriptor = new DesignTimeTypeDescriptor(valueType);
            var propertyTypeDescriptor = new DesignTimeTypeDescriptor(property.Type);
            var (dataContextChangeAttributes, dataContextManipulationAttribute) = GetDataContextChangingAttributes(attributes, propertyTypeDescriptor);
            var attachedPropertyAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes).FirstOrDefault();
            var obsoleteAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<ObsoleteAttribute>(attributes).FirstOrDefault();
            
            return new DesignTimePropertyGroupDescriptor(propertyName,
                new DesignTimeTypeDescriptor(property.ContainingType),
                valueTypeDescriptor,
                markupOptions,
                dataContextChangeAttributes,
                dataContextManipulationAttribute,
                attachedPropertyAttribute,
                obsoleteAttribute,
                null, 
                property,
                prefixes,
                propertyTypeDescriptor);
        }

        /// <summary>
        /// Same as the field overload of CreateDotvvmProperty but with the "GroupDescriptor"
        /// suffix, so a field "AttributesGroupDescriptor" with no matched property and no markup
        /// name yields "Attributes".
        /// </summary>
        public DesignTimePropertyGroupDescriptor CreatePropertyGroup(IFieldSymbol field, string[] prefixes,
            ITypeSymbol valueType)
        {
            var propertySymbol = GetAttachedProperty(field, FieldSuffix.GroupDescriptor);
            var attributes = DesignTimeTypeDescriptor.CreateAttributeInfos(GetAllApplicableAttributes(field, propertySymbol));
            var markupOptions = LoadMarkupOptions(attributes);
            
            var propertyName = GetDotvvmPropertyName(propertySymbol, field, FieldSuffix.GroupDescriptor, markupOptions);
            var type = GetDotvvmPropertyType(field, propertySymbol);
            var propertyTypeDescriptor = new DesignTimeTypeDescriptor(type);
            var valueTypeDescriptor = new DesignTimeTypeDescriptor(valueType);
            var (dataContextChangeAttributes, dataContextManipulationAttribute) = GetDataContextChangingAttributes(attributes, propertyTypeDescriptor);
            var attachedPropertyAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<AttachedPropertyAttribute>(attributes).FirstOrDefault();
            var obsoleteAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<ObsoleteAttribute>(attributes).FirstOrDefault();
            
            return new DesignTimePropertyGroupDescriptor(propertyName,
                new DesignTimeTypeDescriptor(field.ContainingType),
                valueTypeDescriptor,
                markupOptions,
                dataContextChangeAttributes,
                dataContextManipulationAttribute,
                attachedPropertyAttribute,
                obsoleteAttribute,
                field,
                propertySymbol,
                prefixes,
                propertyTypeDescriptor);
        }

        /// <summary>
        /// Descriptors that are already design-time are returned as they are; a runtime
        /// DotvvmProperty is rebuilt from symbols; any other implementation throws
        /// NotSupportedException.
        /// </summary>
        public DesignTimePropertyDescriptorBase EnsureDesignTime(IPropertyDescriptor property)
        {
            if (property is DesignTimePropertyDescriptorBase knownMetadata)
                return knownMetadata;
            if (property is DotvvmProperty dotvvmProperty)
                return FindProperty(dotvvmProperty);

            throw new NotSupportedException();
        }

        /// <summary>
        /// Looks first for a static field named after the property plus "Property", then for an
        /// instance CLR property with the PropertyInfo name, so when both exist the field-based
        /// descriptor is returned.
        /// </summary>
        private DesignTimePropertyDescriptor FindProperty(DotvvmProperty property)
        {
            var declaringType = typeFinder.FindType(property.DeclaringType);
            var field = declaringType.Symbol.GetMember<IFieldSymbol>(property.Name + FieldSuffix.Property, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
            if (field != null)
                return CreateDotvvmProperty(field);
            
            var prop = declaringType.Symbol.GetMember<IPropertySymbol>(property.PropertyInfo.Name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            if (prop != null)
                return CreateDotvvmProperty(prop);
            
            // Reached only when the declaring type has neither member under those names.
            throw new NotSupportedException("Cannot resolve property. " + property.Name);
        }

        private static string GetDotvvmPropertyName(IPropertySymbol property, DotvvmMarkupOptions markupOptions)
        {
            return string.IsNullOrEmpty(markupOptions.Name) ? property.Name : markupOptions.Name;
        }

        /// <summary>
        /// Falls back in order: markup-options name, property name when a property was matched,
        /// then the field name with the suffix stripped.
        /// </summary>
        private static string GetDotvvmPropertyName(IPropertySymbol property, IFieldSymbol filed, string fieldSuffix, DotvvmMarkupOptions markupOptions)
        {
            return (string.IsNullOrEmpty(markupOptions.Name)
                ? property?.Name ?? GetName(filed.Name, fieldSuffix)
                : markupOptions.Name);
        }
        
        /// <summary>
        /// Shared by every factory path; the change attributes come back as an array that may be
        /// empty, and the manipulation attribute may be null.
        /// </summary>
        private (DataContextChangeAttribute[] dataContextChangeAttributes, DataContextStackManipulationAttribute dataContextManipulationAttribute) GetDataContextChangingAttributes(
            IList<DesignTimeTypeDescriptor.AttributeInfo> attributes,
            DesignTimeTypeDescriptor dotvvmPropertyTypeDescriptor
        )
        {
            var dataContextChangeAttributes = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextChangeAttribute>(attributes);
            var dataContextManipulationAttribute = DesignTimeTypeDescriptor.GetInstantiatedAttributesFromRoslynData<DataContextStackManipulationAttribute>(attributes).FirstOrDefault();
            
            ThrowIfBothUsed(dataContextChangeAttributes, dataContextManipulationAttribute, dotvvmPropertyTypeDescriptor);
            
            return (dataContextChangeAttributes, dataContextManipulationAttribute);
        }

        private void ThrowIfBothUsed(
            DataContextChangeAttribute[] dataContextChangeAttributes,
            DataContextStackManipulationAttribute dataContextManipulationAttribute,
            DesignTimeTypeDescriptor dotvvmPropertyTypeDescriptor)
        {
            // Both kinds together are rejected with an ArgumentException, which aborts building
            // the whole descriptor.
            if (dataContextManipulationAttribute != null && dataContextChangeAttributes.Any())
            {
                throw new ArgumentException(
                    $"{nameof(DataContextChangeAttribute)}s and DataContextManipulationAttribute cannot be set both at property '{dotvvmPropertyTypeDescriptor.FullName}'.");
            }
        }

        /// <summary>
        /// Only resolved directive attribute references with a non-blank name are kept, and they
        /// are grouped by attribute type, so two references to MarkupOptions, one setting
        /// AllowBinding and one setting Name, become one AttributeInfo with two named arguments.
        /// The same name twice for one type makes ToDictionary throw; constructor arguments are
        /// always empty.
        /// </summary>
        private static List<DesignTimeTypeDescriptor.AttributeInfo> CreateAttributeInfos(IList<IAbstractDirectiveAttributeReference> attributes) => 
            attributes.OfType<DesignTimeDirectiveAttributeReference>()
                .Where(a => a.Type != null && !string.IsNullOrWhiteSpace(a.NameSyntax?.Name))
                .GroupBy(a => a.Type.FullName, a => a)
                .Select(b =>
                {
                    // Every reference in the group has the same type full name, so the first one's
                    // symbol stands for the group.
                    var type = b.First().Type.Symbol as INamedTypeSymbol;
                    var namedArguments = b
                        .Select(a => (a.NameSyntax.Name, (object)(a.Initializer as LiteralExpressionBindingParserNode)?.Value ?? ""))
                        .ToDictionary(a => a.Item1, a => a.Item2);
                    return (type, namedArguments);
                })
                .Select(a => new DesignTimeTypeDescriptor.AttributeInfo(a.type, a.namedArguments, new List<TypedConstant>()))
                .ToList();

        /// <summary>
        /// Without a MarkupOptions attribute the instance keeps the defaults set by its own
        /// constructor. With one, each missing or wrongly typed named argument falls back:
        /// AllowBinding true, AllowHardCodedValue true, Required false, MappingMode Attribute, Name
        /// null.
        /// </summary>
        private static DotvvmMarkupOptions LoadMarkupOptions(IList<DesignTimeTypeDescriptor.AttributeInfo> attributes)
        {
            var info = new DotvvmMarkupOptions();
            
            // Only the first MarkupOptions attribute is read; for fields the field's attributes
            // come first, so its options win over the matched property's.
            var markupOptionsAttribute = attributes.FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(DotvvmMarkupOptions)));
            if (markupOptionsAttribute != null)
            {
                info.AllowBinding = markupOptionsAttribute.NamedArguments.Where(a => a.Key == nameof(DotvvmMarkupOptions.AllowBinding)).Select(a => a.Value as bool?).FirstOrDefault() ?? true;
                info.AllowHardCodedValue = markupOptionsAttribute.NamedArguments.Where(a => a.Key == nameof(DotvvmMarkupOptions.AllowHardCodedValue)).Select(a => a.Value as bool?).FirstOrDefault() ?? true;
                info.Required = markupOptionsAttribute.NamedArguments.Where(a => a.Key == nameof(DotvvmMarkupOptions.Required)).Select(a => a.Value as bool?).FirstOrDefault() ?? false;
                // The value is read as an int and cast to the enum, so a value of any other type,
                // e.g. an empty string from a non-literal initializer, gives Attribute.
                info.MappingMode = (RoslynMappingMode) (markupOptionsAttribute.NamedArguments.Where(a => a.Key == nameof(DotvvmMarkupOptions.MappingMode)).Select(a => a.Value as int?).FirstOrDefault() ?? (int) RoslynMappingMode.Attribute);
                info.Name = markupOptionsAttribute.NamedArguments.Where(a => a.Key == nameof(DotvvmMarkupOptions.Name)).Select(a => a.Value as string).FirstOrDefault();
            }

            return info;
        }
        
        /// <summary>
        /// The order is: matched property type, then the single constructor argument of an
        /// AttachedProperty attribute on the field, then the last entry of the containing type's
        /// BaseTypes().
        /// </summary>
        private static ITypeSymbol GetDotvvmPropertyType(IFieldSymbol field, IPropertySymbol property)
        {
            if (property != null)
                return property.Type;

            var attribute = field.GetAttributes()
                .FirstOrDefault(a => a.AttributeClass.EqualTo(typeof(AttachedPropertyAttribute)));
            if (attribute != null)
                if (attribute.ConstructorArguments.Length == 1)
                    return (ITypeSymbol) attribute.ConstructorArguments[0].Value;

            return field.ContainingType.BaseTypes().Last(); 
        }

        /// <summary>
        /// The check is ordinal and case-sensitive: "TextProperty" with "Property" gives "Text",
        /// "Textproperty" stays unchanged, and "Property" alone gives an empty string.
        /// </summary>
        protected static string GetName(string fieldName, string suffix)
        {
            if (!fieldName.EndsWith(suffix, StringComparison.Ordinal)) return fieldName;
            return fieldName.Substring(0, fieldName.Length - suffix.Length);
        }

        /// <summary>
        /// Field attributes come first, then property attributes, which decides every
        /// FirstOrDefault lookup done on the merged list.
        /// </summary>
        protected static ImmutableArray<AttributeData> GetAllApplicableAttributes(IFieldSymbol field, IPropertySymbol property)
        {
            var result = field.GetAttributes();
            if (property == null)
                return result;
            return result.AddRange(property.GetAttributes());
        }
        
        /// <summary>
        /// Finds the CLR property that belongs to a field. The preferred route walks the field
        /// initializer's operations for a property reference; the heuristic looks for a public
        /// instance property named after the field minus the suffix.
        /// </summary>
        protected IPropertySymbol GetAttachedProperty(IFieldSymbol field, string fieldSuffix)
        {
            IPropertySymbol Heuristic() => field.ContainingType.GetMember<IPropertySymbol>(GetName(field.Name, fieldSuffix), BindingFlags.Public | BindingFlags.Instance);

            // Only the first declaration is used; a field known only from metadata has no syntax
            // and goes straight to the heuristic.
            var declaringSyntaxNode = field.DeclaringSyntaxReferences.FirstOrDefault()?.GetSyntax(default);
            
            if (declaringSyntaxNode == null)
                return Heuristic(); // falls back to the heuristic in the rare case we don't get the correct value
            
            var semanticModel = TryResolveSemanticModelOrDefault(declaringSyntaxNode);
            // Only a variable declarator carries an initializer; other syntax shapes or a field
            // without an initializer use the heuristic.
            var initializer = (declaringSyntaxNode as VariableDeclaratorSyntax)?.Initializer;

            if (semanticModel != null && initializer != null)
            {
                // The operation tree comes from the semantic model of the compilation that owns
                // the file, which may be a referenced one.
                var initializerBody = semanticModel.GetOperation(initializer);

                var propertyFinder = new PropertyReferenceFinder();
                propertyFinder.Visit(initializerBody);

                // If the initializer references no property, the name heuristic still gets a
                // chance.
                return propertyFinder.Property ?? Heuristic();
            }

            return Heuristic(); // perform heuristic
        }

        /// <summary>
        /// Tries this compilation first, then searches referenced compilations depth first,
        /// including their own references; failures in a lookup are swallowed and the search moves
        /// on, with null meaning nothing matched.
        /// </summary>
        private SemanticModel TryResolveSemanticModelOrDefault(SyntaxNode declaringSyntaxNode)
        {
            var underlyingSemanticModel = TryOrDefault(() => ResolveSemanticModelUnsafe(declaringSyntaxNode.SyntaxTree, this.compilation));
            if (underlyingSemanticModel != null)
                return underlyingSemanticModel;

            SemanticModel FindInCompilation(Compilation c)
            {
                foreach (var refer in c.References.OfType<CompilationReference>())
                {
                    var semanticModel = TryOrDefault(() => ResolveSemanticModelUnsafe(declaringSyntaxNode.SyntaxTree, refer.Compilation));
                    if (semanticModel != null)
                        return semanticModel;

                    var nestedSemanticModel = FindInCompilation(refer.Compilation);
                    if (nestedSemanticModel != null)
                        return nestedSemanticModel;
                }

                return null;
            }
            
            return FindInCompilation(this.compilation);
        }

        /// <summary>
        /// A compilation is accepted only when some location of its source module has the same file
        /// path as the tree; otherwise null is returned. Exceptions from GetSemanticModel are left
        /// to the TryOrDefault wrapper.
        /// </summary>
        static SemanticModel ResolveSemanticModelUnsafe(SyntaxTree tree, Compilation compilation)
        {
            if (compilation.SourceModule.Locations.Any(s => s.SourceTree.FilePath == tree.FilePath))
                return compilation.GetSemanticModel(tree);
            return null;
        }

        /// <summary>
        /// Any exception becomes default, which is null for the semantic models it is used with
        /// here.
        /// </summary>
        static T TryOrDefault<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception)
            {
                return default;
            }
        }
        
        /// <summary>
        /// Records property references in the order the walker reaches them; each visit overwrites
        /// the value, so the last reference visited is kept.
        /// </summary>
        private class PropertyReferenceFinder : OperationWalker
        {
            public IPropertySymbol Property { get; private set; }

            /// <summary>
            /// Base is not called, so operations nested inside a property reference are not
            /// visited.
            /// </summary>
            public override void VisitPropertyReference(IPropertyReferenceOperation operation)
            {
                this.Property = operation.Property;
            }
        }

        /// <summary>
        /// nameof makes these the strings "Property" and "GroupDescriptor", the suffixes stripped
        /// from field names and appended when finding fields.
        /// </summary>
        private static class FieldSuffix
        {
            public const string Property = nameof(Property);
            public const string GroupDescriptor = nameof(GroupDescriptor);
        }
        
    }
}
