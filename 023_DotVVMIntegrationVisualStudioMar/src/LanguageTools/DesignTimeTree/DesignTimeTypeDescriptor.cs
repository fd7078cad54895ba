/*
 * Wraps a Roslyn ITypeSymbol as a DotVVM ITypeDescriptor, so markup analysis can reason about
 * types read from source. Assignability and equality compare name and namespace, and assignability
 * also accepts the identical symbol when both sides are design-time descriptors. Element and
 * property types are found by walking the symbol's own type, its base types and its interfaces. A
 * static helper turns Roslyn AttributeData into real attribute instances. It finds the runtime
 * Type through reflection, treats ConstantDataContextChangeAttribute specially, and otherwise
 * calls a constructor with the converted constants. Namespace and FullName both render names with
 * TypeDescriptorFormat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Compilation.Parser;
using DotVVM.Framework.Controls;
using Microsoft.CodeAnalysis;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeTypeDescriptor : ITypeDescriptor
    {
        /// <summary>
        /// Must stay declared above ErrorType: static initializers run in textual order, so if it
        /// came later Create would receive null and ErrorType would be null.
        /// </summary>
        public static ITypeSymbol ErrorSymbol { get; } = TypeSymbolHelper.GetErrorTypeSymbol();
        public static DesignTimeTypeDescriptor ErrorType { get; } = Create(ErrorSymbol);

        /// <summary>
        /// Renders names without a global:: prefix but with every containing namespace and type and
        /// with type parameters, so a nested generic comes out as Outer.Inner&lt;T&gt;; error types
        /// keep their written name.
        /// </summary>
        public static SymbolDisplayFormat TypeDescriptorFormat { get; } = new SymbolDisplayFormat(
            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            memberOptions: SymbolDisplayMemberOptions.None,
            delegateStyle: SymbolDisplayDelegateStyle.NameOnly,
            extensionMethodStyle: SymbolDisplayExtensionMethodStyle.Default,
            parameterOptions: SymbolDisplayParameterOptions.None,
            propertyStyle: SymbolDisplayPropertyStyle.NameOnly,
            localOptions: SymbolDisplayLocalOptions.None,
            kindOptions: SymbolDisplayKindOptions.None,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseErrorTypeSymbolName
            );

        // Symbol describing type of this expression node
        // Cannot be associated in IResolvedBinding because binding could be e.g. method reference

        public ITypeSymbol Symbol { get; }

        public DesignTimeTypeDescriptor(ITypeSymbol symbol)
        {
            // Null is rejected here; Create is the variant that maps a null symbol to a null
            // descriptor.
            this.Symbol = symbol ?? throw new ArgumentNullException(nameof(symbol));
        }

        public bool IsAssignableTo(ITypeDescriptor other)
        {
            var otherDT = other as DesignTimeTypeDescriptor;
            // Succeeds if the type itself, any base type or any implemented interface matches. A
            // match is either the same symbol, which is only possible when other is design-time,
            // or an equal simple name plus namespace; generic type arguments are not compared.
            return Symbol.BaseTypesAndSelf()
                .Concat(Symbol.AllInterfaces)
                .Any(t => otherDT != null && otherDT.Symbol == t || t.Name == other.Name && t.NamespaceName() == other.Namespace);
        }

        public bool IsAssignableTo(Type other)
        {
            return Symbol.BaseTypesAndSelf()
                .Concat(Symbol.AllInterfaces)
                .Any(t => t.Name == other.Name && t.NamespaceName() == other.Namespace);
        }

        public bool IsAssignableFrom(ITypeDescriptor other)
        {
            // A null descriptor is accepted as assignable to this type.
            if (other == null)
            {
                return true;
            }
            // Reverses the question so the walk runs over the other type's hierarchy.
            return other.IsAssignableTo(this);
        }

        public ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute()
        {
            // The attribute is never instantiated; its options are rebuilt from the named
            // arguments recorded in the symbol's metadata.
            var attribute = Symbol.GetAttribute(a => a.AttributeClass.EqualTo(typeof(ControlMarkupOptionsAttribute)));
            if (attribute != null)
            {
                var result = new ControlMarkupOptionsAttribute();

                // AllowContent falls back to true when the argument is absent or not a bool,
                // matching the defaults below; DefaultContentProperty stays null when absent.
                result.AllowContent = attribute.NamedArguments.Where(a => a.Key == nameof(ControlMarkupOptionsAttribute.AllowContent)).Select(a => a.Value.Value as bool?).FirstOrDefault() ?? true;
                result.DefaultContentProperty = attribute.NamedArguments.Where(a => a.Key == nameof(ControlMarkupOptionsAttribute.DefaultContentProperty)).Select(a => a.Value.Value as string).FirstOrDefault();

                return result;
            }

            // return default options
            return new ControlMarkupOptionsAttribute()
            {
                AllowContent = true
            };
        }

        /// <summary>
        /// Only name and namespace are compared, so symbol identity and assembly play no part.
        /// </summary>
        public bool IsEqualTo(ITypeDescriptor other)
        {
            return other != null
                    && this.Name == other.Name
                    && this.Namespace == other.Namespace;
        }


        public ITypeDescriptor TryGetArrayElementOrIEnumerableType()
        {
            // Arrays yield their element type directly, e.g. int[] gives int.
            if (Symbol is IArrayTypeSymbol)
            {
                return new DesignTimeTypeDescriptor(((IArrayTypeSymbol)Symbol).ElementType);
            }

            var baseTypesAndInterfaces = Symbol.BaseTypesAndSelf().Concat(Symbol.AllInterfaces);

            // Picks the first generic type among self, base types and interfaces that EqualTo
            // matches against IEnumerable<>; for List<string> the type argument string is
            // returned.
            var iEnumerable = baseTypesAndInterfaces
                .OfType<INamedTypeSymbol>()
                .FirstOrDefault(i => i.IsGenericType && i.EqualTo(typeof(IEnumerable<>)));

            if (iEnumerable != null)
            {
                return new DesignTimeTypeDescriptor(iEnumerable.TypeArguments[0]);
            }

            // When only the non-generic IEnumerable is implemented, the result is the last entry
            // of BaseTypes(). If that is null, Create returns null and the reflection-based object
            // descriptor is used.
            if (baseTypesAndInterfaces.OfType<INamedTypeSymbol>().Any(i => i.EqualTo(typeof(IEnumerable))))
            {
                // An interface has no base types, so object stands in for it.
                return (ITypeDescriptor)Create(Symbol.BaseTypes().LastOrDefault()) ?? new ResolvedTypeDescriptor(typeof(object));
            }

            // Null means the type is not recognised as a collection.
            return null;
        }

        public ITypeDescriptor TryGetPropertyType(string propertyName)
        {
            // Names are compared with ==, so the match is ordinal and case-sensitive; non-public
            // properties are skipped and the first match wins.
            var prop = Symbol.GetAllMembers(p => p is IPropertySymbol && p.Name == propertyName && p.DeclaredAccessibility == Accessibility.Public).FirstOrDefault();
            if (prop == null)
            {
                return null;
            }

            return new DesignTimeTypeDescriptor(((IPropertySymbol)prop).Type);
        }

        public ITypeDescriptor MakeGenericType(params ITypeDescriptor[] typeArguments)
        {
            // Design-time descriptors cannot build constructed generic types; callers always get
            // NotSupportedException.
            throw new NotSupportedException();
        }


        /// <summary>
        /// Gets the instantiated attributes from roslyn data.
        /// </summary>
        public static TAttribute[] GetInstantiatedAttributesFromRoslynData<TAttribute>(ImmutableArray<AttributeData> attributes)
            where TAttribute : Attribute
        {
            // The filter also walks each attribute class's base types, so attributes derived from
            // TAttribute are included. A failed creation aborts the whole call, except for the two
            // data-context attribute families handled below.
            return attributes.Where(a => a.AttributeClass.BaseTypesAndSelf().OfType<INamedTypeSymbol>().Any(t => t.EqualTo(typeof(TAttribute))))
                .Select(c =>
                {
                    try
                    {
                        return CreateAttributeFromData<TAttribute>(c);
                    }
                    catch (Exception ex)
                    {
                        // For data-context attributes, the exception is wrapped in an error
                        // attribute instead of being thrown, so one bad attribute does not stop
                        // the rest from being built.
                        if (typeof(DataContextStackManipulationAttribute).IsAssignableFrom(typeof(TAttribute)))
                        {
                            return new DataContextStackManipulationError(ex) as TAttribute;
                        }
                        if (typeof(DataContextChangeAttribute).IsAssignableFrom(typeof(TAttribute)))
                        {
                            return new DataContextChangeError(ex) as TAttribute;
                        }
                        throw;
                    }

                }
                ).ToArray();
        }

        static TAttribute CreateAttributeFromData<TAttribute>(AttributeData c)
            where TAttribute : Attribute
        {
            // The attribute must exist as a loadable runtime Type; otherwise the thrown exception
            // reaches the catch in GetInstantiatedAttributesFromRoslynData.
            var attributeType = Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor.ToSystemType(new DesignTimeTypeDescriptor(c.AttributeClass))
                ?? throw new AttributeCreationFailedException(typeof(TAttribute), $"{c.AttributeClass} was not found using reflection. (Probably it is not part of DotVVM framework, or standard .Net attributes)");

            // The constant data-context attribute is tried first because its type argument is kept
            // as a Roslyn symbol rather than converted to a System.Type; a null result means
            // another attribute, handled by reflection.
            var result = CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(attributeType, c.ConstructorArguments);
            if (result == null)
            {
                result = CreateAttributeFromReflectedType<TAttribute>(attributeType, c.ConstructorArguments);
            }
            return result;
        }

        #region Helper methods for GetInstantiatedAttributesFromRoslynData

        static object CreateValue(TypedConstant a)
        {
            // Converts a Roslyn constant into a runtime value. Error kinds give null, primitives
            // and enums pass their raw Value through, a Type becomes a System.Type or null if it
            // cannot be resolved, and arrays are converted element by element.
            switch (a.Kind)
            {
                case TypedConstantKind.Error: return null;
                case TypedConstantKind.Primitive: return a.Value;
                case TypedConstantKind.Enum: return a.Value;
                case TypedConstantKind.Type:
                    try
                    {
                        return Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor.ToSystemType(new DesignTimeTypeDescriptor((ITypeSymbol)a.Value));
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                case TypedConstantKind.Array:
                    {
                        // The element type falls back to object when it cannot be resolved.
                        // Example: a string[] constant { "a", "b" } becomes a string[2] filled by
                        // Array.Copy.
                        var elementType = Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor.ToSystemType(new DesignTimeTypeDescriptor(((IArrayTypeSymbol)a.Type).ElementType)) ?? typeof(object);
                        var values = a.Values.Select(CreateValue).ToArray();
                        var array = Array.CreateInstance(elementType, values.Length);
                        Array.Copy(values, array, values.Length);
                        return array;
                    }
                default: return null;
            }
        }

        static TAttribute CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(Type attributeType, ImmutableArray<TypedConstant> constructorArgumentValues)
            where TAttribute : Attribute
        {
            if (attributeType == typeof(ConstantDataContextChangeAttribute))
            {
                // Exactly two constructor arguments are required: a type symbol and an int count.
                if (constructorArgumentValues.Length != 2)
                {
                    throw new AttributeCreationFailedException(typeof(TAttribute), $"{nameof(ConstantDataContextChangeAttribute)} expects 2 arguments but got {constructorArgumentValues.Length}.");
                }
                // The first argument stays an INamedTypeSymbol, so the resulting attribute refers
                // to source types that may not be loadable.
                var argument = constructorArgumentValues.First().Value.CastTo<INamedTypeSymbol>();
                var count = (int)constructorArgumentValues.Last().Value;

                return new DesignTimeConstantDataContextChangeAttribute(argument, count).As<TAttribute>();
            }
            return null;
        }

        static TAttribute CreateAttributeFromReflectedType<TAttribute>(Type attributeType, ImmutableArray<TypedConstant> constructorArguments)
            where TAttribute : Attribute
        {
            // Uses the first constructor that reflection returns and converts each supplied
            // argument with CreateValue.
            var constructor = attributeType.GetConstructors().First();
            var parameterInfos = constructor.GetParameters();
            var argumentValues = constructorArguments.Select(CreateValue).ToList();
            // define remaining arguments as its default values
            for (int i = argumentValues.Count; i < parameterInfos.Length; i++)
            {
                // Example: for a constructor (Type type, int order = 0) given one argument, the
                // loop appends 0 so Invoke receives two values.
                argumentValues.Add(parameterInfos[i].DefaultValue);
            }

            return (TAttribute)constructor.Invoke(argumentValues.ToArray());
        }
        #endregion


        public override string ToString()
        {
            return FullName;
        }

        public string Name => this.Symbol.Name;

        /// <summary>
        /// Null when the symbol has no containing namespace.
        /// </summary>
        public string Namespace => this.Symbol.ContainingNamespace?.ToDisplayString(TypeDescriptorFormat);

        public string Assembly => this.Symbol.ContainingAssembly?.Name;

        public string FullName => this.Symbol.ToDisplayString(TypeDescriptorFormat);

        private string debugView => FullName;

        /// <summary>
        /// Null in, null out; callers such as TryGetArrayElementOrIEnumerableType rely on this to
        /// chain a ?? fallback.
        /// </summary>
        public static DesignTimeTypeDescriptor Create(ITypeSymbol symbol)
        {
            if (symbol == null)
            {
                return null;
            }
            return new DesignTimeTypeDescriptor(symbol);
        }
    }
}
