/*
 * Extension helpers that compare Roslyn symbols with reflection Types by string, walk base-type
 * chains to gather members and attributes, mimic reflection's member lookup with BindingFlags, and
 * read the summary text of a symbol's XML doc comment. BaseTypesAndSelf feeds the member-gathering
 * methods, while GetAttribute(predicate) and GetMember walk BaseType themselves. All type matching
 * is textual, on display strings, namespaces and simple names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System.Xml.Linq;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn
{
    public static class RoslynExtensions
    {
        public static bool IsEquivalentTo(this ITypeSymbol typeSymbol, Type type)
        {
            // Purely textual comparison between the reflection name and Roslyn's display string.
            return type.ToString() == typeSymbol.ToDisplayString();
        }

        /// <summary>
        /// Leaves out the type itself; for a class the last item is System.Object, and a type with
        /// no BaseType yields nothing.
        /// </summary>
        public static IEnumerable<ITypeSymbol> BaseTypes(this ITypeSymbol type)
        {
            type = type.BaseType;
            while (type != null)
            {
                yield return type;
                type = type.BaseType;
            }
        }

        /// <summary>
        /// Same walk as BaseTypes but yields the starting type first.
        /// </summary>
        public static IEnumerable<ITypeSymbol> BaseTypesAndSelf(this ITypeSymbol type)
        {
            while (type != null)
            {
                yield return type;
                type = type.BaseType;
            }
        }

        public static IList<ISymbol> GetAllMembers(this ITypeSymbol type, Func<ISymbol, bool> memberCondition)
        {
            // Members come in order from the type itself up to its root base, so a member
            // overridden in a derived type appears once for each type that declares it.
            return type.BaseTypesAndSelf().SelectMany(t => t.GetMembers().Where(memberCondition)).ToList();
        }

        public static bool HasAttribute<TAttribute>(this ISymbol symbol)
        {
            // Checks only attributes applied directly to the symbol, matched by full class name.
            return symbol.GetAttributes().Any(a => a.AttributeClass.ToDisplayString() == typeof(TAttribute).ToString());
        }

        public static AttributeData GetAttribute<TAttribute>(this ISymbol symbol)
        {
            return symbol.GetAttributes().FirstOrDefault(a => a.AttributeClass.ToDisplayString() == typeof(TAttribute).ToString());
        }
        
        public static IEnumerable<ISymbol> BaseTypeAndSelfPublicMembers(this ITypeSymbol type, bool isInStaticContext)
        {
            // A member passes when its static-ness equals isInStaticContext (nested types count as
            // static), it is public, and it can be referenced by name, which drops constructors
            // and accessor methods.
            return type.BaseTypesAndSelf().SelectMany(t => t.GetMembers())
                // pick public, static or properties or local methods
                .Where(m => (m.IsStatic || m.Kind == SymbolKind.NamedType) == isInStaticContext &&
                            m.DeclaredAccessibility == Accessibility.Public && m.CanBeReferencedByName);
        }

        // kind of Attribute.GetCustomAttribute
        public static AttributeData GetAttribute(this ITypeSymbol type, Predicate<AttributeData> predicate)
        {
            // Checks the type itself first, then each base, and returns the first attribute the
            // predicate accepts, or null if none does.
            while (type != null)
            {
                foreach (var attr in type.GetAttributes())
                {
                    if (predicate(attr)) return attr;
                }
                type = type.BaseType;
            }
            return null;
        }

        // kind of Type.GetMember
        public static T GetMember<T>(this ITypeSymbol type, string name, BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public) where T : ISymbol
        {
            while (type != null)
            {
                foreach (var method in type.GetMembers())
                {
                    if (method is T && method.Name == name)
                    {
                        // Each nested test mirrors one flag: static members need Static, instance
                        // members need Instance, public members need Public, non-public members
                        // need NonPublic.
                        if (!method.IsStatic || (bindingFlags & BindingFlags.Static) > 0)
                        {
                            if (method.IsStatic || (bindingFlags & BindingFlags.Instance) > 0)
                            {
                                if (method.DeclaredAccessibility != Accessibility.Public || (bindingFlags & BindingFlags.Public) > 0)
                                {
                                    if (method.DeclaredAccessibility == Accessibility.Public || (bindingFlags & BindingFlags.NonPublic) > 0)
                                    {
                                        return (T)method;
                                    }
                                }
                            }
                        }
                    }
                }
                // Without FlattenHierarchy the search ends after the declared type; with it, base
                // types are searched for instance and static members alike. With the default
                // Instance|Public, only public instance members declared on the type itself are
                // found.
                if ((bindingFlags & BindingFlags.FlattenHierarchy) == 0) return default(T);
                type = type.BaseType;
            }
            return default(T);
        }

        public static bool EqualTo(this ITypeSymbol symbol, Type type)
        {
            // Error types, symbols without a containing namespace and unnamed symbols never match.
            if (symbol is IErrorTypeSymbol || symbol.ContainingNamespace == null || String.IsNullOrWhiteSpace(symbol.Name))
            {
                return false;
            }

            var name = type.Name;

            // Drops the arity suffix: typeof(List<int>).Name is "List`1", which becomes "List";
            // type arguments are not compared.
            var genericArgStart = name.IndexOf('`');
            if (genericArgStart >= 0)
            {
                name = name.Remove(genericArgStart);
            }
            
            return symbol.ContainingNamespace.ToDisplayString() == type.Namespace && symbol.Name == name;
        }

        public static string NamespaceName(this ISymbol s) => s.ContainingNamespace.ToDisplayString();

        /// <summary>
        /// Joins the namespace display string and the simple name, so containing types and type
        /// arguments are not part of the result.
        /// </summary>
        public static string FullName(this ITypeSymbol s) => s.ContainingNamespace != null ? s.NamespaceName() + "." + s.Name : s.Name;

        public static string GetSummaryComment(this ISymbol symbol)
        {
            // Text nodes and the targets of see cref are joined together and other elements are
            // dropped; a missing summary, an empty comment or XML that fails to parse all give
            // null.
            var comment = symbol.GetDocumentationCommentXml();
            if (!string.IsNullOrEmpty(comment))
            {
                try
                {
                    return XElement.Parse(comment)
                        .Element("summary")
                        ?.Nodes()
                        .Select(node => node is XText
                                      ? node.CastTo<XText>().Value
                                      : node is XElement
                                      ? node.CastTo<XElement>().Name == "see"
                                          ? CleanCref((string)node.CastTo<XElement>().Attribute("cref"))
                                          : null
                                      : null)
                       .StringConcat()
                       .Trim();

                }
                catch (Exception ex)
                {
                    return null;
                }
            }
            return null;
        }

        private static string CleanCref(string cref)
        {
            // Removes a one-letter kind prefix, e.g. "T:System.String" becomes "System.String".
            if (cref != null && cref.Length > 2 && cref[1] == ':')
            {
                return cref.Remove(0, 2);
            }
            return cref;
        }

        public static ITypeSymbol UnwrapNullable(this ITypeSymbol type)
        {
            if (type is INamedTypeSymbol namedType)
            {
                // Nullable<int> gives int; any other type is returned unchanged.
                if (namedType.TypeArguments.Length == 1 &&
                    type.Name == "Nullable" &&
                    type.ContainingNamespace.Name == "System")
                    return namedType.TypeArguments[0];

            }
            return type;
        }
    }
}
