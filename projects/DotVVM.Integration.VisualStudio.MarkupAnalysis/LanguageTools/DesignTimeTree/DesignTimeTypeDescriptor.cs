/*
 * Wraps a Roslyn type symbol so that it can answer DotVVM's ITypeDescriptor questions from source
 * symbols. Assignability and equality are checked either by comparing symbols or by matching the
 * simple name and namespace against the symbol's base types, itself and all its interfaces.
 * Attribute data is handled in two steps. CreateAttributeInfos first flattens Roslyn AttributeData
 * into AttributeInfo records. GetInstantiatedAttributesFromRoslynData later turns those records
 * into real attribute objects through reflection, with a design-time path for
 * ConstantDataContextChangeAttribute. ErrorType and ErrorSymbol expose one shared descriptor built
 * from an error type symbol.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Controls;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeTypeDescriptor : ITypeDescriptor
    {
        public ITypeSymbol Symbol { get; }

        /// <summary>
        /// Set only by the two-argument constructor; it stays null when the descriptor is built
        /// from a symbol alone.
        /// </summary>
        public SyntaxTree GeneratedTypeClass { get; }

        public DesignTimeTypeDescriptor(ITypeSymbol symbol)
        {
            Symbol = symbol ?? throw new ArgumentNullException(nameof(symbol));
        }

        public DesignTimeTypeDescriptor(ITypeSymbol symbol, SyntaxTree generatedTypeSyntax)
            : this(symbol)
        {
            GeneratedTypeClass = generatedTypeSyntax;
        }

        public bool IsAssignableTo(ITypeDescriptor other)
        {
            DesignTimeTypeDescriptor otherDT = other as DesignTimeTypeDescriptor;
            // Matches by symbol equality when the other descriptor is also design-time, otherwise
            // by simple name and namespace. For example, a control deriving from a base class is
            // assignable to that base class because the class appears in BaseTypesAndSelf.
            return Symbol.BaseTypesAndSelf().Concat(Symbol.AllInterfaces)
                .Any(t => (otherDT != null && otherDT.Symbol.Equals(t)) || (t.Name == other.Name && t.NamespaceName() == other.Namespace));
        }

        public bool IsAssignableTo(Type other)
        {
            // Compares only the simple name and namespace, because a System.Type cannot be
            // compared with a Roslyn symbol directly.
            return Symbol.BaseTypesAndSelf().Concat(Symbol.AllInterfaces)
                .Any(t => t.Name == other.Name && t.NamespaceName() == other.Namespace);
        }

        public bool IsAssignableFrom(ITypeDescriptor other)
        {
            // A null type counts as assignable. Otherwise the check is delegated to the other
            // descriptor with the direction reversed.
            if (other == null) return true;
            return other.IsAssignableTo(this);
        }

        public ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute()
        {
            // Only named arguments are read from the attribute; constructor arguments are ignored.
            var att = Symbol.GetAttribute(a => a.AttributeClass.EqualTo(typeof(ControlMarkupOptionsAttribute)));
            if (att != null)
            {
                // A missing AllowContent named argument defaults to true, and the other options
                // stay null.
                return new ControlMarkupOptionsAttribute()
                {
                    AllowContent = att.NamedArguments.Where(a => a.Key == "AllowContent").Select(a => a.Value.Value as bool?).FirstOrDefault() ?? true,
                    DefaultContentProperty = att.NamedArguments.Where(a => a.Key == "DefaultContentProperty").Select(a => a.Value.Value as string).FirstOrDefault(),
                    PrimaryName = att.NamedArguments.Where(a => a.Key == "PrimaryName").Select(a => a.Value.Value as string).FirstOrDefault(),
                    AlternativeNames = att.NamedArguments.Where(a => a.Key == "AlternativeNames").Select(a => a.Value.Values.Select(value => value.Value as string).ToArray()).FirstOrDefault(),
                };
            }
            // Without the attribute, content is allowed and every other option keeps its default.
            return new ControlMarkupOptionsAttribute { AllowContent = true };
        }

        public bool IsEqualTo(ITypeDescriptor other)
        {
            // Equality uses only the simple name and namespace, so List<int> and List<string> both
            // compare as "List" in the same namespace.
            return other != null && Name == other.Name && Namespace == other.Namespace;
        }

        public bool IsEqualTo(Type other)
        {
            return other != null && Name == other.Name && Namespace == other.Namespace;
        }

        public ITypeDescriptor TryGetArrayElementOrIEnumerableType()
        {
            // Arrays return their element type directly, without searching interfaces.
            if (Symbol is IArrayTypeSymbol) return new DesignTimeTypeDescriptor(((IArrayTypeSymbol)Symbol).ElementType);
            var bases = Symbol.BaseTypesAndSelf().Concat(Symbol.AllInterfaces);
            // Takes the first generic IEnumerable<T> in base-types-then-interfaces order. A class
            // implementing IEnumerable<string> yields string.
            var enumerable = bases.OfType<INamedTypeSymbol>().FirstOrDefault(i => i.IsGenericType && i.EqualTo(typeof(IEnumerable<>)));

            if (enumerable != null)
            {
                return new DesignTimeTypeDescriptor(enumerable.TypeArguments.Single());
            }
            else if (bases.OfType<INamedTypeSymbol>().Any(i => i.EqualTo(typeof(System.Collections.IEnumerable))))
            {
                // An interface has no base types, so object stands in for it.
                return (ITypeDescriptor)Create(Symbol.BaseTypes().LastOrDefault()) ?? new ResolvedTypeDescriptor(typeof(object));
            }
            else
            {
                // Neither generic nor non-generic IEnumerable was found, so the type is not
                // treated as a collection.
                return null;
            }
        }

        public ITypeDescriptor TryGetPropertyType(string propertyName)
        {
            // Only public properties are considered, and the first member with that name is used.
            var prop = Symbol.GetAllMembers(p => p is IPropertySymbol && p.Name == propertyName && p.DeclaredAccessibility == Accessibility.Public).FirstOrDefault();
            return prop != null ? new DesignTimeTypeDescriptor(((IPropertySymbol)prop).Type) : null;
        }

        public ITypeDescriptor MakeGenericType(params ITypeDescriptor[] typeArguments)
        {
            // Building generic types is not available at design time, so every call throws.
            throw new NotSupportedException();
        }

        public string Name => Symbol.Name;

        /// <summary>
        /// Omits the global:: prefix and qualifies names with containing types and namespaces,
        /// giving for example "System.Collections.Generic.List&lt;T&gt;". Error types keep their
        /// written name.
        /// </summary>
        public static SymbolDisplayFormat TypeDescriptorFormat { get; } =
                        new SymbolDisplayFormat(
                            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
                            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
                            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.UseErrorTypeSymbolName);

        /// <summary>
        /// Null when the symbol has no containing namespace.
        /// </summary>
        public string Namespace => Symbol.ContainingNamespace?.ToDisplayString(TypeDescriptorFormat);

        public string Assembly => Symbol.ContainingAssembly?.Name;

        public string FullName => Symbol.ToDisplayString(TypeDescriptorFormat);

        public override string ToString() => FullName;

        /// <summary>
        /// Static initializers run in textual order, so errorSymbol is set before errorType uses
        /// it. If the two lines were swapped, Create would receive null and ErrorType would be
        /// null.
        /// </summary>
        static ITypeSymbol errorSymbol = TypeSymbolHelper.GetErrorTypeSymbol();
        static DesignTimeTypeDescriptor errorType = DesignTimeTypeDescriptor.Create(errorSymbol);

        string debugView => FullName;

        public static DesignTimeTypeDescriptor ErrorType => errorType;

        public static ITypeSymbol ErrorSymbol => errorSymbol;

        public string CSharpName => Symbol.Name;

        public string CSharpFullName => FullName;

        public bool IsGenericTypeDefinition
        {
            get
            {
                var type = Symbol as INamedTypeSymbol;
                // True only for open forms such as List<>, not for constructed types such as
                // List<int>.
                return type != null && type.IsUnboundGenericType;
            }
        }

        public static TAttribute[] GetInstantiatedAttributesFromRoslynData<TAttribute>(IList<AttributeInfo> attributes)
            where TAttribute : Attribute
        {
            // Keeps attributes whose class is TAttribute or derives from it, so subclasses of the
            // requested attribute are instantiated too.
            return attributes.Where(a => a.AttributeClass.BaseTypesAndSelf().OfType<INamedTypeSymbol>().Any(t => t.EqualTo(typeof(TAttribute))))
                .Select(c =>
                {
                    try
                    {
                        return CreateAttributeFromData<TAttribute>(c);
                    }
                    catch (Exception e)
                    {
                        // A failure on a data-context attribute becomes an error attribute that
                        // carries the exception, so the remaining attributes are still returned.
                        // Any other failure propagates.
                        if (typeof(DataContextStackManipulationAttribute).IsAssignableFrom(typeof(TAttribute)))
                            return new DataContextStackManipulationError(e) as TAttribute;
                        if (typeof(DataContextChangeAttribute).IsAssignableFrom(typeof(TAttribute)))
                            return new DataContextChangeError(e) as TAttribute;
                        throw;
                    }
                }).ToArray();
        }

        private static TAttribute CreateAttributeFromData<TAttribute>(AttributeInfo c)
            where TAttribute : Attribute
        {
            Type attributeType;
            // Classes in a DotVVM namespace are resolved through ResolvedTypeDescriptor. All
            // others are looked up in mscorlib by full name.
            if (c.AttributeClass.ContainingNamespace.ToDisplayString().StartsWith("DotVVM"))
            {
                attributeType = ResolvedTypeDescriptor.ToSystemType(new DesignTimeTypeDescriptor(c.AttributeClass));
            }
            else
            {
                attributeType = ReflectionHelper.GetInternalType("mscorlib", c.AttributeClass.FullName());
            }
            // The caller can turn this exception into an error attribute when TAttribute is a
            // data-context attribute.
            if (attributeType == null)
                throw new AttributeCreationFailedException(typeof(TAttribute), $"{c.AttributeClass} was not found using reflection. (Probably it is not part of DotVVM framework, or standard .Net attributes, nor core library of the current framework)");

            // ConstantDataContextChangeAttribute gets a design-time substitute that keeps the view
            // model type as a Roslyn symbol. Every other attribute is built by reflection from
            // converted constructor arguments.
            var attribute = CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(attributeType, c.ConstructorArguments);
            if (attribute is null)
            {
                attribute = CreateAttributeFromReflectedType<TAttribute>(attributeType, c.ConstructorArguments.Select(CreateValue).ToList());
            }
            return attribute;
        }

        private static TAttribute CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(Type attributeType,
            IList<TypedConstant> constructorArgumentValues)
            where TAttribute : Attribute
        {
            if (attributeType == typeof(ConstantDataContextChangeAttribute))
            {
                // Exactly two arguments are expected: the view model type and the extension
                // parameter index.
                if (constructorArgumentValues.Count != 2)
                    throw new AttributeCreationFailedException(typeof(TAttribute), $"{nameof(ConstantDataContextChangeAttribute)} expects 2 arguments but got {constructorArgumentValues.Count}.");

                var viewModelType = constructorArgumentValues.First().Value.CastTo<INamedTypeSymbol>();
                // The cast throws if the second argument is not an int, and the caller handles
                // that exception like any other creation failure.
                var extensionParameterIndex = (int)constructorArgumentValues.Last().Value;
                return new DesignTimeConstantDataContextChangeAttribute(viewModelType, extensionParameterIndex).As<TAttribute>();
            }

            return null;
        }

        private static TAttribute CreateAttributeFromReflectedType<TAttribute>(Type attributeType, IList<object> constructorArguments)
            where TAttribute : Attribute
        {
            // Picks the first constructor whose parameter count equals the argument count. First
            // throws if there is none.
            var constructor = attributeType.GetConstructors()
                .Where(c => c.GetParameters().Length == constructorArguments.Count)
                .First();

            var constructorParameters = constructor.GetParameters();


            // if arguments are fewer -> fill the rest with default values
            for (int i = constructorArguments.Count; i < constructorParameters.Length; i++)
            {
                constructorArguments.Add(constructorParameters[i].DefaultValue);
            }

            // Invoke relies on CreateValue having produced runtime values, such as System.Type for
            // type arguments, that match the parameter types.
            return (TAttribute)constructor.Invoke(constructorArguments.ToArray());
        }

        public static DesignTimeTypeDescriptor Create(ITypeSymbol symbol)
        {
            // Null-tolerant factory: a null symbol gives a null descriptor instead of the
            // constructor's exception.
            if (symbol == null) return null;
            else return new DesignTimeTypeDescriptor(symbol);
        }

        public IEnumerable<ITypeDescriptor> FindGenericImplementations(ITypeDescriptor genericType)
        {
            var genericTypeSymbol = (genericType as DesignTimeTypeDescriptor)?.Symbol;
            // Needs the Roslyn symbol of the generic type, so any other descriptor kind is
            // rejected.
            if (genericTypeSymbol == null) throw new InvalidOperationException("Only DesignTimeTypeDescriptor sould be used as a parameter.");

            // Compares the unbound form of each generic base type and interface with the argument.
            // The argument should therefore be an open definition; passing IEnumerable<> yields
            // each constructed IEnumerable<X> found.
            return this.Symbol.GetBaseTypesAndInterfaces().OfType<INamedTypeSymbol>()
                .Where(i => i.IsGenericType && SymbolEqualityComparer.Default.Equals(i.ConstructUnboundGenericType(), genericTypeSymbol))
                .Select(t => new DesignTimeTypeDescriptor(t));

        }

        public ITypeDescriptor[] GetGenericArguments()
        {
            var type = this.Symbol as INamedTypeSymbol;
            // Returns null for non-generic and open generic types. For List<int> the result holds
            // one descriptor, for int.
            if (type == null || !type.IsGenericType || type.IsUnboundGenericType) return null;

            var arguments = type.TypeArguments.Select(t => new DesignTimeTypeDescriptor(t)).ToArray();
            return arguments;
        }

        /// <summary>
        /// Named arguments are already converted by CreateValue. Constructor arguments stay as raw
        /// TypedConstants so CreateAttributeFromData can choose how to convert them.
        /// </summary>
        public record AttributeInfo(INamedTypeSymbol AttributeClass, IDictionary<string, object> NamedArguments, IList<TypedConstant> ConstructorArguments);

        public static IList<AttributeInfo> CreateAttributeInfos(ImmutableArray<AttributeData> attributes)
        {
            return attributes.Select(a => new AttributeInfo(a.AttributeClass,
                        a.NamedArguments.ToDictionary(k => k.Key, v => CreateValue(v.Value)),
                        a.ConstructorArguments)).ToList();
        }

        private static object CreateValue(TypedConstant typedConstant)
        {
            // Converts a Roslyn constant into a runtime value. A null constant gives null, and
            // arrays are converted element by element into object[].
            if(typedConstant.IsNull)
                return null;
            switch (typedConstant.Kind) {
                case TypedConstantKind.Array:
                    return typedConstant.Values.Select(CreateValue).ToArray();
                case TypedConstantKind.Primitive:
                case TypedConstantKind.Enum:
                    // Enum constants keep Roslyn's stored value, not an enum object.
                    return typedConstant.Value;
                case TypedConstantKind.Type:
                    try {
                        // Type constants become System.Type. Any exception while resolving the
                        // type gives null instead of failing the whole attribute.
                        return ResolvedTypeDescriptor.ToSystemType(new DesignTimeTypeDescriptor((ITypeSymbol)typedConstant.Value));
                    }
                    catch (Exception) {
                        return null;
                    }
                default:
                    // Any other constant kind gives null.
                    return null;
            }
        }
    }
}
