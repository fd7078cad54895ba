/*
 * Looks up types and namespaces in one Roslyn compilation by name and wraps each found type in a
 * design-time descriptor. An assembly-qualified name is first split into namespace and simple
 * name, then resolved through a per-instance concurrent cache keyed by both parts. A miss in that
 * cache tries the compilation's metadata-name lookup first and falls back to a case-insensitive
 * walk down from the global namespace. GetAllPublicTypes builds its list once per instance.
 * Because the compilation is fixed at construction, both caches hold results for that compilation
 * only.
 */
using DotVVM.Framework.Compilation.ControlTree;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.FindSymbols;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using Microsoft.CodeAnalysis.CSharp;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class CompilationTypeFinder
    {
        private Compilation compilation;
        /// <summary>
        /// Keyed by namespace + "+" + name. Whatever DesignTimeTypeDescriptor.Create returns is
        /// stored, including its result for a type that was not found, so the same name is never
        /// searched twice.
        /// </summary>
        private ConcurrentDictionary<string, DesignTimeTypeDescriptor> nameToTypeCache = new ConcurrentDictionary<string, DesignTimeTypeDescriptor>();
        /// <summary>
        /// Holds the list built by GetAllPublicTypes, so the syntax trees are scanned once rather
        /// than on every call.
        /// </summary>
        private CachedValue<List<INamedTypeSymbol>> allClassesCache = new CachedValue<List<INamedTypeSymbol>>();

        public CompilationTypeFinder(Compilation compilation)
        {
            this.compilation = compilation ?? throw new ArgumentNullException(nameof(compilation));
        }

        public bool IsDotvvmReferenced()
        {
            return FindType(typeof(Framework.Controls.Infrastructure.DotvvmView)) != null;
        }

        public DesignTimeTypeDescriptor FindType(Type type) => FindType(type.Namespace, type.Name);

        public DesignTimeTypeDescriptor FindType(string fullTypeNameWithAssembly)
        {
            // Anything after the first comma, such as the assembly name, is discarded. For
            // example, "App.ViewModels.HomeViewModel, App" becomes namespace "App.ViewModels" and
            // name "HomeViewModel".
            var typeParts = fullTypeNameWithAssembly.Split(',');
            if (typeParts.Length < 1) return null;
            var fullyQualifiedName = typeParts[0].Trim();
            int i = fullyQualifiedName.LastIndexOf('.');
            // A name without a dot yields no namespace, so types in the global namespace cannot be
            // found this way.
            if (i < 0) return null;

            var @namespace = fullyQualifiedName.Remove(i);
            var name = fullyQualifiedName.Substring(i + 1);

            return FindType(@namespace, name);
        }

        public DesignTimeTypeDescriptor FindType(string ns, string name)
        {
            return nameToTypeCache.GetOrAdd(ns + "+" + name, _ => DesignTimeTypeDescriptor.Create(FindTypeSymbol(ns, name)));
        }

        public ITypeSymbol FindTypeSymbol(string ns, string name)
        {
            if (compilation == null) return null;
            // GetTypeByMetadataName expects nested types joined by '+', so ns "A.B" with name
            // "Outer.Inner" is looked up as "A.B.Outer+Inner". The fallback uses the dotted form
            // "A.B.Outer.Inner" for the manual walk.
            var compilationType = compilation.GetTypeByMetadataName(ns + "." + name.Replace('.', '+'));

            return compilationType ?? FindSymbol<ITypeSymbol>(compilation, ns + "." + name.Replace('+', '.'));
        }

        public INamespaceOrTypeSymbol FindSymbol(string name) => FindSymbol<INamespaceOrTypeSymbol>(compilation, name);

        public List<INamedTypeSymbol> GetAllPublicTypes()
        {
            return allClassesCache.GetOrRetrieve(() =>
            {
                if (compilation == null) return new List<INamedTypeSymbol>();
                // Collects only class declarations, including nested ones, from every syntax tree.
                // Structs, interfaces and enums declared in source are not added here.
                var allClasses = compilation.SyntaxTrees.SelectMany(t =>
                    t.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>().Select(c => compilation.GetSemanticModel(t).GetDeclaredSymbol(c))
                    ).ToList();

                // Referenced symbols and source classes are concatenated without removing
                // duplicates. Only public, non-abstract named types are kept.
                return compilation.GetReferencedSymbols().Concat(allClasses).OfType<INamedTypeSymbol>()
                    .Where(c => c.DeclaredAccessibility == Accessibility.Public && !c.IsAbstract).ToList();
            });
        }

        private T FindSymbol<T>(Compilation c, string name) where T : class, INamespaceOrTypeSymbol
        {
            var globalScope = c.GlobalNamespace;
            // The global namespace normally has an empty name, so the full dotted name is passed
            // on unchanged. Otherwise it must start with that name plus a dot, or the lookup
            // returns null.
            var reducedName = string.IsNullOrEmpty(globalScope.Name) ? name : ReduceStart(name, globalScope.Name + ".");
            return reducedName != null ? FindSymbol(globalScope, reducedName) as T : null;
        }

        private ITypeSymbol FindType(ITypeSymbol root, string name)
        {
            foreach (var member in root.GetMembers())
            {
                if (member is ITypeSymbol type)
                {
                    if (type.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return type;
                    string newName = ReduceStart(name, type.Name + ".");
                    if (newName != null)
                        return FindType(type, newName);
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the namespace and type tree one dotted segment at a time. For example,
        /// "App.VM.Home" enters namespace App, then VM, then matches type Home case-insensitively.
        /// When a type's name plus a dot prefixes the remaining name, that nested lookup's result
        /// is returned even if it is null. A namespace branch that finds nothing lets the loop try
        /// the next member.
        /// </summary>
        private INamespaceOrTypeSymbol FindSymbol(INamespaceOrTypeSymbol root, string name)
        {
            foreach (var element in root.GetMembers())
            {
                var @namespace = element as INamespaceSymbol;
                if (element is ITypeSymbol type)
                {
                    if (type.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                        return type;
                    string newName = ReduceStart(name, type.Name + ".");
                    if (newName != null)
                        return FindSymbol(type, newName);
                }
                if (@namespace != null)
                {
                    var classType = ReduceStart(name, @namespace.Name + ".");
                    if (classType != null)
                    {
                        var r = FindSymbol(@namespace, classType);
                        if (r != null)
                            return r;
                    }
                    else
                    {
                        // The namespace itself is returned only on an exact, case-sensitive match,
                        // unlike the case-insensitive match used for types.
                        if (@namespace.Name == name)
                            return @namespace;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Strips a case-insensitive prefix, or returns null when it is absent. For example,
        /// ("App.Home", "app.") gives "Home".
        /// </summary>
        private string ReduceStart(string name, string start)
        {
            if (name.StartsWith(start, StringComparison.OrdinalIgnoreCase)) return name.Substring(start.Length);
            else return null;
        }
    }
}
