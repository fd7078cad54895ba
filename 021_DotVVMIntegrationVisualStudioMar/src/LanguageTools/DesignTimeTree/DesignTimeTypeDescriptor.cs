/*
 * Adapts a Roslyn type symbol to DotVVM's ITypeDescriptor, so markup can be type-checked at design
 * time without loading the types it names. Assignability and equality are decided by comparing
 * symbol identity, or name and namespace, across the symbol's base chain, itself and all its
 * interfaces. Element and property types are looked up through the symbol's members and wrapped in
 * new descriptors. Roslyn AttributeData is turned into real attribute instances by resolving the
 * attribute class to a runtime Type and invoking its constructor, with a separate path for
 * ConstantDataContextChangeAttribute. Static members hold a shared error type, reached by
 * reflection over the C# compiler's internal ErrorTypeSymbol, and the display format used for
 * names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reflection;
using DotVVM.Framework.Binding;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Compilation.ControlTree.Resolved;
using DotVVM.Framework.Controls;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// The debugger shows the fully qualified name through the private debugView property.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{debugView,nq}")]
    public class DesignTimeTypeDescriptor : ITypeDescriptor
    {
        #region Public Properties

        public ITypeSymbol Symbol { get; }

        #endregion

        #region Public functions

        public DesignTimeTypeDescriptor(ITypeSymbol symbol)
        {
            // A null symbol is rejected here; callers that may hold null should go through Create,
            // which returns null instead.
            this.Symbol = symbol ?? throw new ArgumentNullException(nameof(symbol));
        }

        public bool IsAssignableTo(ITypeDescriptor other)
        {
            DesignTimeTypeDescriptor otherDT = other as DesignTimeTypeDescriptor;
            // Matches when the other descriptor is design-time and holds the very same symbol, or
            // when any candidate has the same name and namespace. For example, List<int> is
            // assignable to a descriptor of System.Collections.IEnumerable because that interface
            // is in AllInterfaces. On the name path generic arguments are not compared, since Name
            // carries none.
            return this.Symbol.BaseTypesAndSelf().Concat(this.Symbol.AllInterfaces).Any((t => (otherDT != null ? (otherDT.Symbol == t ? true : false) : false) || t.Name == other.Name && t.NamespaceName() == other.Namespace));
        }

        public bool IsAssignableTo(Type other)
        {
            return this.Symbol.BaseTypesAndSelf().Concat(this.Symbol.AllInterfaces).Any((t => (t.Name == other.Name && t.NamespaceName() == other.Namespace)));
        }

        public bool IsAssignableFrom(ITypeDescriptor other)
        {
            // A null descriptor counts as assignable; otherwise the direction check is delegated
            // to the other descriptor's IsAssignableTo.
            return other == null || other.IsAssignableTo(this);
        }

        public ControlMarkupOptionsAttribute GetControlMarkupOptionsAttribute()
        {
            AttributeData controlMarkupOptionsAttribute = this.Symbol.GetAttribute((a => a.AttributeClass.EqualTo(typeof(ControlMarkupOptionsAttribute))));
            if (controlMarkupOptionsAttribute != null)
            {
                ControlMarkupOptionsAttribute controlMarkupOptions = new ControlMarkupOptionsAttribute();
                // Only named arguments are read. AllowContent falls back to true when it is absent
                // or not a bool, and DefaultContentProperty stays null when unset.
                controlMarkupOptions.AllowContent = controlMarkupOptionsAttribute.NamedArguments.Where((a => a.Key == nameof(ControlMarkupOptionsAttribute.AllowContent))).Select((a => a.Value.Value as bool?)).FirstOrDefault() ?? true;
                controlMarkupOptions.DefaultContentProperty = controlMarkupOptionsAttribute.NamedArguments.Where((a => a.Key == nameof(ControlMarkupOptionsAttribute.DefaultContentProperty))).Select((a => a.Value.Value as string)).FirstOrDefault();

                return controlMarkupOptions;
            }
            else
            {
                // A type without the attribute allows content and has no default content property.
                return new ControlMarkupOptionsAttribute() { AllowContent = true };
            }
        }

        public bool IsEqualTo(ITypeDescriptor other)
        {
            // Only name and namespace are compared, so assembly and generic arguments do not
            // affect equality.
            return this.Name == other.Name && this.Namespace == other.Namespace;
        }

        public ITypeDescriptor TryGetArrayElementOrIEnumerableType()
        {
            if (this.Symbol is IArrayTypeSymbol symbol)
            {
                return new DesignTimeTypeDescriptor(symbol.ElementType);
            }
            else
            {
                // Base types and the type itself come before interfaces, so a type that is itself
                // IEnumerable<T> is found first.
                var symbols = this.Symbol.BaseTypesAndSelf().Concat(this.Symbol.AllInterfaces).OfType<INamedTypeSymbol>();

                // For string this finds IEnumerable<char>, so the element type is char; for int
                // nothing matches and the method ends with null.
                INamedTypeSymbol genericIEnumerable =
                    symbols.FirstOrDefault(i => i.IsGenericType && i.EqualTo(typeof(IEnumerable<>)));
                if (genericIEnumerable != null)
                {
                    return new DesignTimeTypeDescriptor(genericIEnumerable.TypeArguments.Single());
                }

                bool nonGenericIEnumerable = symbols.Any(i => i.EqualTo(typeof(System.Collections.IEnumerable)));
                if (nonGenericIEnumerable)
                {
                    // Non-generic collections have no element type, so the root of the base chain
                    // (normally object) stands in for it; interfaces have no base types, so object
                    // is used directly.
                    var rootType = this.Symbol.BaseTypes().LastOrDefault();
                    return rootType != null ? new DesignTimeTypeDescriptor(rootType) : (ITypeDescriptor)new ResolvedTypeDescriptor(typeof(object));
                }
                return null;
            }

        }

        public ITypeDescriptor TryGetPropertyType(string propertyName)
        {
            // Only public properties with an exact, case-sensitive name match; fields and methods
            // are ignored, and the first match wins.
            ISymbol propertySymbol = this.Symbol.GetAllMembers((p => p is IPropertySymbol && p.Name == propertyName && p.DeclaredAccessibility == Accessibility.Public)).FirstOrDefault();
            if (propertySymbol == null)
            {
                return null;
            }
            // The cast cannot fail because the filter admitted only IPropertySymbol members.
            return new DesignTimeTypeDescriptor((propertySymbol as IPropertySymbol).Type);
        }

        /// <summary>
        /// Keeps attributes whose class or one of its base classes is TAttribute, then instantiates
        /// each. A failure is turned into an error placeholder when TAttribute belongs to one of
        /// the two data-context attribute families; any other failure propagates to the caller.
        /// </summary>
        public static TAttribute[] GetInstantiatedAttributesFromRoslynData<TAttribute>(ImmutableArray<AttributeData> attributes) where TAttribute : System.Attribute
        {
            return attributes.Where(a => a.AttributeClass.BaseTypesAndSelf().OfType<INamedTypeSymbol>().Any(t => t.EqualTo(typeof(TAttribute)))).Select(c => {
                try
                {
                    return CreateAttributeFromData<TAttribute>(c);
                }
                catch (Exception e) when (typeof(DataContextStackManipulationAttribute).IsAssignableFrom(typeof(TAttribute)))
                {
                    return new DataContextStackManipulationError(e) as TAttribute;
                }
                catch (Exception e) when (typeof(DataContextChangeAttribute).IsAssignableFrom(typeof(TAttribute)))
                {
                    return new DataContextChangeError(e) as TAttribute;
                }
            }).ToArray();
        }

        #endregion

        #region Helper functions

        private static TAttribute CreateAttributeFromData<TAttribute>(AttributeData c)
            where TAttribute : System.Attribute
        {
            // The Roslyn attribute class must map to a loadable runtime Type; if it does not,
            // creation stops with AttributeCreationFailedException.
            Type attributeType = new DesignTimeTypeDescriptor(c.AttributeClass).ToSystemType() ?? throw new AttributeCreationFailedException(typeof(TAttribute), $"{c.AttributeClass} was not found using reflection. (Probably it is not part of DotVVM framework, or standard .Net attributes)");

            // These are raw Roslyn constant values, so a typeof argument arrives as a type symbol,
            // not as a System.Type.
            var constructorArgumentValues = c.ConstructorArguments.Select(a => a.Value).ToList();
            // The special factory returns null for every other attribute type, which sends those
            // types down the reflection path.
            TAttribute attribute = CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(attributeType, constructorArgumentValues)
                                ?? CreateAttributeFromReflectedType<TAttribute>(attributeType, constructorArgumentValues);
            return attribute;
        }

        private static TAttribute CreateDesignTimeConstantDataContextChangeAttribute<TAttribute>(Type attributeType, List<object> constructorArgumentValues)
            where TAttribute : System.Attribute
        {
            // This attribute takes a type argument that exists only as a symbol at design time, so
            // a design-time variant is built instead of invoking the real constructor.
            if (attributeType == typeof(ConstantDataContextChangeAttribute))
            {
                if (constructorArgumentValues.Count != 2)
                {
                    throw new AttributeCreationFailedException(typeof(TAttribute), $"{nameof(ConstantDataContextChangeAttribute)} expects 2 arguments but got {constructorArgumentValues.Count}.");
                }

                // The first argument is the type symbol and the last is the step count; exactly
                // two are required above.
                var typeDescriptor = (constructorArgumentValues.First().CastTo<INamedTypeSymbol>());
                var steps = (int)constructorArgumentValues.Last();

                return new DesignTimeConstantDataContextChangeAttribute(typeDescriptor, steps).As<TAttribute>();
            }
            return null;
        }

        private static TAttribute CreateAttributeFromReflectedType<TAttribute>(Type attributeType, List<object> constructorArgumentValues)
            where TAttribute : System.Attribute
        {
            // Uses the first public constructor that reflection reports, whatever its parameter
            // list.
            var constructorInfo = attributeType.GetConstructors().First();
            var parameters = constructorInfo.GetParameters();
            // Missing trailing arguments are filled with the parameters' declared defaults: two
            // values given to a three-parameter constructor get the third default appended. The
            // caller's list is modified in place.
            for (var i = constructorArgumentValues.Count; i < parameters.Length; i++)
            {
                constructorArgumentValues.Add(parameters[i].DefaultValue);
            }

            return (TAttribute)constructorInfo.Invoke(constructorArgumentValues.ToArray());
        }

        #endregion

        #region Static memebers

        public static DesignTimeTypeDescriptor Create(ITypeSymbol symbol) {
            if (symbol != null) return new DesignTimeTypeDescriptor(symbol);
            return null;
        }

        /// <summary>
        /// These three static initializers run in textual order: ErrorSymbol reads this field and
        /// ErrorType reads ErrorSymbol, so reordering them would read an unset value.
        /// </summary>
        public static Type ErrorTypeSymbolType = ReflectionHelper.GetInternalType("Microsoft.CodeAnalysis.CSharp", "Microsoft.CodeAnalysis.CSharp.Symbols.ErrorTypeSymbol").ThrowIfErrorSymbolNull();

        public static ITypeSymbol ErrorSymbol { get; } = ReflectionHelper.GetStaticField(ErrorTypeSymbolType, "UnknownResultType").CastTo<ITypeSymbol>();

        public static DesignTimeTypeDescriptor ErrorType { get; } = Create(ErrorSymbol);

        /// <summary>
        /// Omits the global:: prefix, qualifies with containing types and namespaces, and shows
        /// type arguments, so List&lt;int&gt; prints as
        /// System.Collections.Generic.List&lt;System.Int32&gt;.
        /// </summary>
        public static SymbolDisplayFormat TypeDescriptorFormat { get; } =
            new SymbolDisplayFormat(
                SymbolDisplayGlobalNamespaceStyle.Omitted,
                SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
                SymbolDisplayGenericsOptions.IncludeTypeParameters,
                SymbolDisplayMemberOptions.None,
                SymbolDisplayDelegateStyle.NameOnly,
                SymbolDisplayExtensionMethodStyle.Default,
                SymbolDisplayParameterOptions.None,
                SymbolDisplayPropertyStyle.NameOnly,
                SymbolDisplayLocalOptions.None,
                SymbolDisplayKindOptions.None,
                SymbolDisplayMiscellaneousOptions.UseErrorTypeSymbolName );

        #endregion

        #region Overrided functions

        public string Name => this.Symbol.Name;

        /// <summary>
        /// Null when the symbol has no containing namespace; it uses the same format as FullName.
        /// </summary>
        public string Namespace => this.Symbol.ContainingNamespace?.ToDisplayString(TypeDescriptorFormat);

        /// <summary>
        /// Null when the symbol has no containing assembly.
        /// </summary>
        public string Assembly => this.Symbol.ContainingAssembly?.Name;

        public string FullName => this.Symbol.ToDisplayString(TypeDescriptorFormat);

        public override string ToString() => FullName;

        // ReSharper disable UnusedMember.Local
        private string debugView => FullName;
        // ReSharper restore UnusedMember.Local

        #endregion

    }
}
