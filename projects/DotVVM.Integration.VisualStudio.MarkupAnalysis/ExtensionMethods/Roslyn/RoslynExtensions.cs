/*
 * Extension helpers over Roslyn symbols, syntax and workspaces. Symbol helpers walk a type's
 * BaseType chain, sometimes with the type itself or its interfaces, to find members and
 * attributes. They also match symbols to reflection Types by comparing strings, read the summary
 * from XML doc comments and decide whether a view-model property can be bound. Syntax helpers find
 * nodes by annotation, reach a non-public SemanticModel method through reflection, and decide
 * whether two member declarations match by name or signature. Workspace helpers find a project by
 * file path and gather every C# syntax tree with its semantic model and compilation.
 */
using DotVVM.Framework.ViewModel;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Utils;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis.CSharp;
using System.Collections.Immutable;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn
{
    public static class RoslynExtensions
    {
        /// <summary>
        /// The base types from the nearest one up to System.Object, without the type itself.
        /// </summary>
        public static IEnumerable<INamedTypeSymbol> GetBaseTypes(this ITypeSymbol type)
        {
            for (var baseType = type?.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                yield return baseType;
            }
        }

        /// <summary>
        /// Base classes come first, nearest first, followed by AllInterfaces; the type itself is
        /// not included.
        /// </summary>
        public static IEnumerable<INamedTypeSymbol> GetBaseTypesAndInterfaces(this ITypeSymbol type) =>
            type.GetBaseTypes().Concat(type.AllInterfaces);

        /// <summary>
        /// The assembly's display name, optionally without its Culture part.
        /// </summary>
        public static string GetDisplayName(this AssemblyIdentity identity, bool withCulture)
        {
            var displayName = identity.GetDisplayName();
            // Splits on ", " and drops any part starting with "Culture=". For example, "Lib,
            // Culture=neutral, PublicKeyToken=null" becomes "Lib, PublicKeyToken=null".
            return withCulture ? displayName : string.Join(", ", displayName.Split(new[] { ", " }, StringSplitOptions.None).Where(p => !p.StartsWith("Culture=", StringComparison.Ordinal)));
        }

        public static bool IsEquivalentTo(this ITypeSymbol typeSymbol, Type type)
        {
            // Matches only when Type.ToString() and the symbol's default display string are
            // exactly the same text.
            return type.ToString() == typeSymbol.ToDisplayString();
        }

        public static IEnumerable<ITypeSymbol> BaseTypes(this ITypeSymbol type)
        {
            type = type.BaseType;
            while (type != null)
            {
                yield return type;
                type = type.BaseType;
            }
        }

        public static IEnumerable<ITypeSymbol> BaseTypesAndSelf(this ITypeSymbol type)
        {
            // Yields the type itself first, then each base up the chain. A null type gives an
            // empty sequence.
            while (type != null)
            {
                yield return type;
                type = type.BaseType;
            }
        }

        public static IList<ISymbol> GetAllMembers(this ITypeSymbol type, Func<ISymbol, bool> memberCondition)
        {
            // Members declared on the type come before those of its bases. Nothing is
            // de-duplicated, so an override and the member it overrides both appear.
            return type
                .BaseTypesAndSelf()
                .SelectMany(t => t.GetMembers()
                    .Where(memberCondition))
                .ToList();
        }

        public static bool HasAttribute<TAttribute>(this ISymbol symbol)
        {
            // Looks only at attributes applied directly to the symbol. The attribute class must
            // print the same as typeof(TAttribute).ToString(), so a subclass of TAttribute does
            // not count.
            return symbol.GetAttributes().Any(a => a.AttributeClass.ToDisplayString() == typeof(TAttribute).ToString());
        }

        public static AttributeData GetAttribute<TAttribute>(this ISymbol symbol)
        {
            return symbol.GetAttributes()
                .FirstOrDefault(a => a.AttributeClass.ToDisplayString() == typeof(TAttribute).ToString());
        }

        public static IEnumerable<ISymbol> BaseTypeAndSelfPublicMembers(this ITypeSymbol type, bool isInStaticContext)
        {
            // With isInStaticContext true it keeps static members and nested types; with false it
            // keeps instance members. In both cases a member must be public and referenceable by
            // name, which leaves out constructors.
            return type
                .BaseTypesAndSelf()
                .SelectMany(t => t.GetMembers())
                .Where(m => (m.IsStatic || m.Kind == SymbolKind.NamedType) == isInStaticContext &&
                        m.DeclaredAccessibility == Accessibility.Public &&
                        m.CanBeReferencedByName);
        }

        public static AttributeData GetAttribute(this ITypeSymbol type, Predicate<AttributeData> predicate)
        {
            // The type's own attributes are checked before those of each base, and the first one
            // the predicate accepts wins.
            while (type != null)
            {
                foreach (var a in type.GetAttributes())
                {
                    if (predicate(a)) return a;
                }
                type = type.BaseType;
            }
            return null;
        }


        public static T GetMember<T>(this ITypeSymbol type, string name,
            BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance)
            where T: ISymbol
        {
            // Mimics reflection BindingFlags: the static/instance flag and the public/non-public
            // flag must both admit a member of kind T with that exact name, and the first such
            // member wins. With the default Public | Instance, only the type's own public instance
            // members are searched. A miss returns default(T).
            while (type != null)
            {
                foreach (var member in type.GetMembers())
                {
                    if (member is T && member.Name == name)
                    {
                        if (member.IsStatic && !bindingFlags.HasFlag(BindingFlags.Static))
                            continue;
                        if (!member.IsStatic && !bindingFlags.HasFlag(BindingFlags.Instance))
                            continue;
                        if (member.DeclaredAccessibility != Accessibility.Public && !bindingFlags.HasFlag(BindingFlags.NonPublic))
                            continue;
                        if (member.DeclaredAccessibility == Accessibility.Public && !bindingFlags.HasFlag(BindingFlags.Public))
                            continue;

                        return (T)member;
                    }
                }
                // Without FlattenHierarchy the search stops after the first type, so inherited
                // members are never reached.
                if (!bindingFlags.HasFlag(BindingFlags.FlattenHierarchy)) return default(T);

                type = type.BaseType;
            }
            return default(T);
        }

        public static bool EqualTo(this ITypeSymbol symbol, Type type)
        {
            // Error symbols and nameless symbols never match.
            if (symbol is IErrorTypeSymbol || symbol.ContainingNamespace == null || String.IsNullOrWhiteSpace(symbol.Name))
            {
                return false;
            }

            // Reflection names generic types with a backtick and arity, for example "List`1", so
            // the suffix is cut to compare with the symbol name "List". Type arguments and generic
            // arity are therefore not compared, only namespace and simple name.
            var symbolName = type.Name;
            var indexOfBacktick = symbolName.IndexOf('`');
            if (indexOfBacktick >= 0) symbolName = symbolName.Remove(indexOfBacktick);

            return symbol.ContainingNamespace.ToDisplayString() == type.Namespace
                && symbol.Name == symbolName;
        }

        /// <summary>
        /// Gives an empty string for a null symbol or one without a containing namespace.
        /// </summary>
        public static string NamespaceName(this ISymbol s) => s?.ContainingNamespace?.ToDisplayString() ?? "";

        public static string FullName(this ITypeSymbol s)
        {
            // Joins the namespace and the simple name with a dot, so any containing types and
            // generic arguments are left out.
            if (s.ContainingNamespace != null) return s.NamespaceName() + "." + s.Name;
            else return s.Name;
        }

        public static string GetSummaryComment(this ISymbol symbol)
        {
            // Tags inside the summary are not kept as text: a see element contributes its cref
            // with the kind prefix removed, and other elements contribute null. For example,
            // "<summary>Gets the <see cref="T:System.String"/> value.</summary>" yields "Gets the
            // System.String value.".
            var xml = symbol.GetDocumentationCommentXml(expandIncludes: true, cancellationToken: CancellationToken.None);
            if (string.IsNullOrEmpty(xml)) return null;
            try
            {
                // If there is no summary element, the null-conditional chain short-circuits, so
                // the result is null rather than an empty string.
                var summary = XElement.Parse(xml).Element("summary")?.Nodes()
                    ?.Select(node =>
                    {
                        if (node is XText) return (node as XText).Value;
                        else if (node is XElement)
                        {
                            var element = node as XElement;
                            if (element.Name == "see")
                            {
                                return CleanCref((string)element.Attribute("cref"));
                            }
                        }
                        return null;
                    })
                    .StringConcat()
                    ?.Trim();

                return summary;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string CleanCref(string cref)
        {
            // Documentation IDs begin with a kind letter and a colon, such as "T:" or "M:". Those
            // two characters are removed, and any other value is returned unchanged.
            if (cref != null && cref.Length > 2 && cref[1] == ':')
            {
                return cref.Remove(0, 2);
            }
            else return cref;
        }

        public static ITypeSymbol UnwrapNullable(this ITypeSymbol type)
        {
            if (type is INamedTypeSymbol nt)
            {
                // Unwraps Nullable<T> to T by checking the name, exactly one type argument, and
                // the last namespace segment "System". Any other type is returned as it is.
                if (nt.TypeArguments.Length == 1 && type.Name == nameof(Nullable) && type.ContainingNamespace.Name == nameof(System))
                    return nt.TypeArguments[0];
            }
            return type;
        }

        public static bool HasEditorBrowsableNeverAttribute(this ISymbol symbol)
        {
            if (symbol.HasAttribute<EditorBrowsableAttribute>())
            {
                // True only when EditorBrowsable is applied directly and an argument of type
                // EditorBrowsableState equals Never, compared as int.
                return symbol.GetAttribute<EditorBrowsableAttribute>().ConstructorArguments
                    .Any(a => a.Type.ToDisplayString() == typeof(EditorBrowsableState).FullName &&
                           (int)a.Value == (int)EditorBrowsableState.Never);
            }
            else
            {
                return false;
            }
        }

        public static bool IsBindable(this IPropertySymbol property)
        {
            // Despite the variable names, the code only requires that the property has both a
            // getter and a setter; accessor accessibility is not checked.
            var isReadOnly = property.GetMethod != null;
            var isPublic = property.SetMethod != null;
            var jsonIgnore = property.HasAttribute<JsonIgnoreAttribute>();
            // When there is no Bind attribute, or its first constructor argument is not the boxed
            // int of Direction.None, the pattern is false, so the property is not excluded.
            var bind = property.GetAttribute<BindAttribute>()?.ConstructorArguments.FirstOrDefault().Value is (int)Direction.None;
            return isReadOnly && isPublic && !(jsonIgnore || bind);
        }

        public static IEnumerable<ITypeSymbol> UnwrapGenerics(this ITypeSymbol type)
        {
            // Only the direct type arguments are returned, one level deep. A non-generic named
            // type gives an empty list, and other symbols give an empty sequence.
            if (type is INamedTypeSymbol nt)
                return nt.TypeArguments;
            return Enumerable.Empty<ITypeSymbol>();
        }
    }

    public static class SyntaxExtensions
    {
        public static IOperation GetOperationCore(this SemanticModel model, SyntaxNode syntax)
        {
            // Calls a method named GetOperationCore on the model's runtime type through
            // ReflectionHelper, passing the node and a default cancellation token, so this works
            // only while that member exists.
            var result = ReflectionHelper.InvokeMethod(model, "GetOperationCore", new object[] { syntax, default(CancellationToken) });
            return FunctionalExtensions.CastTo<IOperation>(result);
        }

        public static SyntaxNode GetNodeByAnnotation(this SyntaxNode node, string annotationKind, string annotation)
        {
            // Among nodes that carry the annotation kind, it picks the one whose first annotation
            // of that kind has the given data. No match gives null, and more than one match throws
            // from SingleOrDefault.
            return node
                .GetAnnotatedNodes(annotationKind)
                .SingleOrDefault(n => n.GetAnnotations(annotationKind).First().Data == annotation);
        }

        public static string GetAnnotationInherited(this SyntaxNode node, string kind)
        {
            // Starts at the node itself and climbs, returning the data of the first annotation of
            // that kind. The loop stops before the root (the node with no parent), so an
            // annotation that exists only on the root is never found and null is returned.
            while (node.Parent != null)
            {
                foreach (var a in node.GetAnnotations(kind))
                {
                    return a.Data;
                }
                node = node.Parent;
            }
            return null;
        }

        public static bool IsSameAs(this Microsoft.CodeAnalysis.CSharp.Syntax.MemberDeclarationSyntax originalMember,
            Microsoft.CodeAnalysis.CSharp.Syntax.MemberDeclarationSyntax newMember)
        {
            // Properties, fields and methods match across kinds by name alone. A field declaration
            // with several variables matches if any variable's name matches. Pairs of any other
            // member kinds fall through to false.
            if (originalMember is Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax property)
            {
                if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax newProperty)
                {
                    return newProperty.Identifier.ValueText == property.Identifier.ValueText;
                }
                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax newMethod)
                {
                    return property.Identifier.ValueText == newMethod.Identifier.ValueText;
                }
                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.FieldDeclarationSyntax newField)
                {
                    return newField.Declaration.Variables
                        .Any(v => v.Identifier.ValueText == property.Identifier.ValueText);
                }
            }
            else if (originalMember is Microsoft.CodeAnalysis.CSharp.Syntax.FieldDeclarationSyntax field)
            {
                if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax propertyDeclaration)
                {
                    return field.Declaration.Variables
                        .Any(v => v.Identifier.ValueText == propertyDeclaration.Identifier.ValueText);
                }
                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.FieldDeclarationSyntax fieldDeclaration)
                {
                    return field.Declaration.Variables
                        .Any(v => fieldDeclaration.Declaration.Variables
                            .Any(v2 => v2.Identifier.ValueText == v.Identifier.ValueText));
                }
                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax methodDeclaration)
                {
                    return field.Declaration.Variables
                        .Any(v => v.Identifier.ValueText == methodDeclaration.Identifier.ValueText);
                }

            }
            else if (originalMember is Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax method)
            {
                if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.PropertyDeclarationSyntax newProperty)
                {
                    return newProperty.Identifier.ValueText == method.Identifier.ValueText;
                }

                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.FieldDeclarationSyntax newField)
                {
                    return newField.Declaration.Variables
                        .Any(v => v.Identifier.ValueText == method.Identifier.ValueText);
                }

                else if (newMember is Microsoft.CodeAnalysis.CSharp.Syntax.MethodDeclarationSyntax newMethod)
                {
                    // Two methods match only when they have the same name, the same parameter
                    // count, and the same source text for each parameter type in order. For
                    // example, "int" and "System.Int32" count as different, and parameter names
                    // and modifiers are ignored.
                    if (newMethod.Identifier.ValueText == method.Identifier.ValueText)
                    {
                        var newParameters = newMethod.ParameterList.Parameters;
                        var oldParameters = method.ParameterList.Parameters;

                        if (newParameters.Count == oldParameters.Count)
                        {
                            for (int i = 0; i < newParameters.Count; i++)
                            {
                                var newParameter = newParameters[i];
                                var oldParameter = oldParameters[i];
                                if (newParameter.Type.ToString() != oldParameter.Type.ToString())
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    }
                    return false;
                }
            }

            return false;
        }
    }

    public static class WorkspaceExtensions
    {
        public static Project GetRoslynProject(this Workspace workspace, string projectFullName)
        {
            // A null project name throws, while a null workspace or solution gives null.
            if (projectFullName == null)
                throw new ArgumentNullException(nameof(projectFullName));

            // The project is found by exact, case-sensitive equality of its FilePath.
            return workspace
                ?.CurrentSolution
                ?.Projects
                ?.FirstOrDefault(p => p.FilePath == projectFullName);
        }

        /// <summary>
        /// Every syntax tree of the C# projects in the current solution, with its project's
        /// compilation and the tree's semantic model.
        /// </summary>
        public static async System.Threading.Tasks.Task<IEnumerable<(SyntaxTree Tree, SemanticModel SemanticModel, Compilation Compilation)>> GetSyntaxTreesAsync(this Workspace workspace)
        {
            var result = new List<(SyntaxTree Tree, SemanticModel SemanticModel, Compilation Compilation)>();
            // Compilations are awaited one project at a time. A project that yields no compilation
            // is skipped, and the result is a fully built list.
            foreach (var project in workspace.CurrentSolution.Projects.Where(p => p.Language == LanguageNames.CSharp))
            {
                var compilation = await project.GetCompilationAsync();
                if (compilation == null)
                    continue;
                // Each tree gets its semantic model from its own project's compilation, which is
                // returned alongside so callers can resolve symbols in that project's context.
                result.AddRange(compilation.SyntaxTrees.Select(tree => (tree, compilation.GetSemanticModel(tree), compilation)));
            }
            return result;
        }
    }
}
