using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Configuration;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Provides access to types in given Roslyn compilation.
    /// </summary>
    public class CompilationTypeFinder
    {
        private readonly Compilation compilation;

        /// <summary>
        /// Cache stores found type symbols by name.
        /// Note that this class is expected to be created anew when compilation changes.
        /// </summary>
        private readonly ConcurrentDictionary<string, DesignTimeTypeDescriptor> nameToTypeCache = new ConcurrentDictionary<string, DesignTimeTypeDescriptor>();

        /// <summary>
        /// Cached value for GetAllPublicTypes results.
        /// </summary>
        private readonly CachedValue<List<INamedTypeSymbol>> allClassesCache = new CachedValue<List<INamedTypeSymbol>>();

        /// <summary>
        /// Creates instance of the CompilationTypeFinder.
        /// </summary>
        public CompilationTypeFinder(Compilation compilation)
        {
            this.compilation = compilation ?? throw new ArgumentNullException(nameof(compilation));
        }

        /// <summary>
        /// Returns true if dotvvm is referenced in current compilation.
        /// </summary>
        public bool IsDotvvmReferenced()
        {
            return (FindType(typeof(DotvvmView)) != null);
        }

        /// <summary>
        /// Finds a type descriptor for a given type.
        /// </summary>
        public DesignTimeTypeDescriptor FindType(Type type)
        {
            return FindType(type.Namespace, type.Name);
        }
        
        /// <summary>
        /// Finds a type descriptor for a given type by name.
        /// </summary>
        /// <param name="fullTypeNameWithAssembly">Full name with assembly to retrieve a symbol of.</param>
        /// <returns>A type descriptor or null if something wasn't found.</returns>
        public DesignTimeTypeDescriptor FindType(string fullTypeNameWithAssembly)
        {
            // A bracket marks either a generic instance such as "Ns.List`1[[System.Int32,
            // mscorlib]]" or an array such as "Ns.Foo[]"; both are resolved from the open
            // definition found before the bracket.
            if (fullTypeNameWithAssembly.Contains('['))
            {
                var baseGenericTypeName = fullTypeNameWithAssembly.Substring(0, fullTypeNameWithAssembly.IndexOf('[')).Trim();
                var genericTypeName = SplitTypeFullName(baseGenericTypeName);
                genericTypeName = (genericTypeName.ns ?? "System", genericTypeName.name ?? baseGenericTypeName);
                var genericTypeSymbol = this.FindTypeSymbol(genericTypeName.ns, genericTypeName.name);
                if (genericTypeSymbol == null) { return null; }
                // Construct only works on the unbound definition, so any constructed symbol
                // returned by lookup is reduced to its original definition first.
                genericTypeSymbol = genericTypeSymbol.OriginalDefinition;

                // construct generic instance recursively
                var args = new List<(string name, ITypeSymbol type)>();
                foreach (var arg in GetGenericArguments(fullTypeNameWithAssembly).ToArray())
                {
                    // An argument that cannot be resolved becomes the error type, so the instance
                    // is still constructed and the result is never null because of one bad
                    // argument.
                    var argType = FindType(arg) ?? DesignTimeTypeDescriptor.ErrorType;
                    args.Add((arg, argType.Symbol));
                }

                // "[]" yields no arguments, so an empty list is read as a one-dimensional array of
                // the base type.
                if (args.Count == 0)
                {
                    // array
                    return nameToTypeCache.GetOrAdd(genericTypeName.ns + '+' + genericTypeName.name + "[]", _ => {
                        return DesignTimeTypeDescriptor.Create(this.compilation.CreateArrayTypeSymbol(genericTypeSymbol, 1));
                    });
                }

                var instancedType = genericTypeSymbol.Construct(args.Select(arg => arg.type).ToArray());
                // Each argument goes into the key whole, so instances whose arguments differ
                // anywhere in their names get separate cache entries.
                var argN = string.Join(",", args.Select(arg => "[" + arg.name + "]"));
                string key = genericTypeName.ns + "+" + genericTypeName.name + "[" + argN + "]";

                return this.nameToTypeCache.GetOrAdd(key, _ => DesignTimeTypeDescriptor.Create(instancedType));
            }
            else
            {
                // Drops the ", Assembly" suffix. Split always returns at least one element, so the
                // length check never returns null.
                var typeAssembly = fullTypeNameWithAssembly.Split(',');
                if (typeAssembly.Length < 1) { return null; }
                var fullName = SplitTypeFullName(typeAssembly[0].Trim());

                // A name without a dot gives (null, null) from SplitTypeFullName, so it is looked
                // up in System under the full input string.
                return FindType(fullName.ns ?? "System", fullName.name ?? fullTypeNameWithAssembly);
            }
        }

        /// <summary>
        /// Returns individual type parameters (unlike `type.TypeArguments` this does not recurse into nested generic types)
        /// </summary>
        private IEnumerable<string> GetGenericArguments(string typeFullName)
        {
            // Scans from the first bracket and yields each top-level argument, with its inner
            // brackets kept, so nested generics are resolved by the recursive FindType call. For
            // "A[[B[[C]], x],[D]]" it yields "B[[C]],x" and "D"; whitespace is dropped.
            int index = typeFullName.IndexOf('[');
            int nesting = 0;

            var arguments = new Stack<StringBuilder>();

            do
            {
                var c = typeFullName[index++];

                if (!char.IsWhiteSpace(c))
                {
                    if (c == '[')
                    {
                        nesting++;
                        arguments.Push(new StringBuilder());
                    }
                    else if (c == ']')
                    {
                        nesting--;
                        var arg = arguments.Pop().ToString();
                        // Depth 1 is an argument's own bracket pair; the outermost pair, or an
                        // empty "[]", trims to nothing and is skipped.
                        if (nesting <= 1)
                        {
                            if (arg.Trim(',').Length > 0)
                            {
                                yield return arg;
                            }
                        }
                        else
                        {
                            arguments.Peek().Append("[" + arg + "]");
                        }
                    }
                    else if (arguments.Count > 0)
                    {
                        arguments.Peek().Append(c);
                    }
                }
            }
            while (nesting != 0 && index < typeFullName.Length);
        }

        /// <summary>
        /// Splits the type full name into namespace and name.
        /// </summary>
        private (string ns, string name) SplitTypeFullName(string typeFullName)
        {
            // The last dot splits the name, so "A.B.C" gives namespace "A.B" and name "C"; a
            // nested type written with dots is therefore split at its inner dot.
            var lastDotIndex = typeFullName.LastIndexOf('.');
            if (lastDotIndex < 0) { return (null, null); }

            var ns = typeFullName.Remove(lastDotIndex);
            var name = typeFullName.Substring(lastDotIndex + 1);
            return (ns, name);
        }

        /// <summary>
        /// Finds a type descriptor for a given type by namespace and name.
        /// </summary>
        public DesignTimeTypeDescriptor FindType(string ns, string name) =>
            this.nameToTypeCache.GetOrAdd(ns + '+' + name, _ =>
                DesignTimeTypeDescriptor.Create(FindTypeSymbol(ns, name))
            );

        /// <summary>
        /// Finds the type symbol for a given type by namespace and name.
        /// </summary>
        public INamedTypeSymbol FindTypeSymbol(string ns, string name)
        {
            if (this.compilation == null) return null;
            // Metadata names separate nested types with '+'. When that lookup fails, a
            // case-insensitive walk of the namespace tree is tried with dots as separators.
            return this.compilation.GetTypeByMetadataName(ns + "." + name.Replace('.', '+')) ??
                this.FindSymbol<INamedTypeSymbol>(this.compilation, ns + "." + name.Replace('+', '.'));
        }

        /// <summary>
        /// Finds the symbol for a given namespace or type name.
        /// </summary>
        public INamespaceOrTypeSymbol FindSymbol(string name)
        {
            return this.FindSymbol<INamespaceOrTypeSymbol>(this.compilation, name);
        }

        /// <summary>
        /// Gets all public types of non-abstract type in current compilation.
        /// </summary>
        public List<INamedTypeSymbol> GetAllPublicTypes()
        {
            // Computed once and then reused until the cache is reset, so types added to the
            // compilation afterwards are not seen here.
            return allClassesCache.GetOrRetrieve(() => {
                if (this.compilation == null)
                {
                    return new List<INamedTypeSymbol>();
                }

                var typesInCompilationList = compilation.SyntaxTrees
                    .SelectMany(t =>
                    {
                        var root = t.GetRoot();
                        return root.DescendantNodes()
                            .OfType<ClassDeclarationSyntax>()
                            .Select(c => compilation.GetSemanticModel(t).GetDeclaredSymbol(c));
                    })
                    .ToList();

                return CompletionHelper.GetReferencedSymbols(compilation).Concat(typesInCompilationList)
                    .OfType<INamedTypeSymbol>()
                    .Where(c => c.DeclaredAccessibility == Accessibility.Public && !c.IsAbstract)
                    .ToList();
            });
        }

        /// <summary>
        /// Ensures that the descriptor instance is a design time type descriptor instance.
        /// </summary>
        public DesignTimeTypeDescriptor EnsureDesignTime(ITypeDescriptor type)
        {
            switch (type)
            {
                case null: return null;
                case DesignTimeTypeDescriptor designTimeTypeDescriptor: return designTimeTypeDescriptor;
                // Runtime descriptors are mapped to the symbol of the same name in this
                // compilation, so the result depends on what the user's project references.
                case DotVVM.Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor typeDescriptor: return FindType(typeDescriptor.Type);
                case ConfigurationTypeDescriptor dotvvmTypeDescriptor: return FindType(dotvvmTypeDescriptor.Namespace, dotvvmTypeDescriptor.Name);
                default: return null;
            }
        }

        /// <summary>
        /// Determines whether an instance of a specified source type can be assigned to a variable of the specified target type through an implicit conversion.
        /// </summary>
        /// <param name="sourceType">The source type.</param>
        /// <param name="targetType">The target type.</param>
        /// <returns><c>true</c> if the conversion exists and is implicit, <c>false</c> otherwise.</returns>
        public bool IsAssignableTo(DesignTimeTypeDescriptor sourceType, DesignTimeTypeDescriptor targetType)
        {
            if (sourceType?.Symbol == null || targetType?.Symbol == null) return false;
            var classification = compilation.ClassifyConversion(sourceType.Symbol, targetType.Symbol);
            // Explicit conversions exist but are excluded; only implicit ones count as assignable.
            return classification.Exists && classification.IsImplicit;
        }

        /// <summary>
        /// Determines whether an instance of a specified source type can be assigned to a variable of the specified target type through an implicit conversion.
        /// </summary>
        /// <param name="sourceSymbol">The source type symbol.</param>
        /// <param name="targetType">The target type.</param>
        /// <returns><c>true</c> if the conversion exists and is implicit, <c>false</c> otherwise.</returns>
        public bool IsAssignableTo(ITypeSymbol sourceSymbol, Type targetType)
        {
            if (sourceSymbol == null || targetType == null) return false;
            var targetSymbol = this.FindType(targetType);
            if (targetSymbol?.Symbol == null) return false;
            var classification = compilation.ClassifyConversion(sourceSymbol, targetSymbol.Symbol);
            return classification.Exists && classification.IsImplicit;
        }

        private T FindSymbol<T>(Compilation c, string name) where T : class, INamespaceOrTypeSymbol
        {
            var globalSymbol = c.GlobalNamespace;
            // The global namespace normally has an empty name, and then the name is used as it is.
            var globalName = string.IsNullOrEmpty(globalSymbol.Name) ? name : ReduceStart(name, globalSymbol.Name + ".");
            if (globalName != null) return FindSymbol(globalSymbol, globalName) as T;
            return null;
        }

        /// <summary>
        /// Case-insensitive search through nested types, where each dotted prefix matching a type
        /// name leads one level deeper.
        /// </summary>
        private ITypeSymbol FindType(ITypeSymbol root, string name)
        {
            foreach (var member in root.GetMembers())
            {
                if (member is ITypeSymbol mType)
                {
                    if (mType.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return mType;
                    }

                    var subName = ReduceStart(name, mType.Name + ".");
                    if (subName != null)
                    {
                        return FindType(mType, subName);
                    }
                }
            }
            return null;
        }

        private INamespaceOrTypeSymbol FindSymbol(INamespaceOrTypeSymbol root, string name)
        {
            foreach (var member in root.GetMembers())
            {
                var namespaceSymbol = member as INamespaceSymbol;
                var typeSymbol = member as ITypeSymbol;

                if (typeSymbol != null)
                {
                    if (typeSymbol.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return typeSymbol;
                    }

                    var subName = ReduceStart(name, typeSymbol.Name + ".");
                    if (subName != null)
                    {

                        // Returns on the first type whose name prefixes the input, even when the
                        // search inside it fails, so later members are never tried.
                        return FindSymbol(typeSymbol, subName);
                    }
                }

                if (namespaceSymbol != null)
                {
                    var subName = ReduceStart(name, namespaceSymbol.Name + ".");
                    if (subName != null)
                    {
                        // Namespaces are searched on through the other members after a miss,
                        // because several namespaces may share a prefix.
                        var result = FindSymbol(namespaceSymbol, subName);
                        if (result != null) return result;
                    }
                    else if (namespaceSymbol.Name == name)
                    {
                        return namespaceSymbol;
                    }
                    
                }
            }

            return null;
        }

        private string ReduceStart(string name, string start)
        {
            // Returns null rather than the input when there is no match, and callers use null to
            // mean "not under this prefix".
            if (name.StartsWith(start, StringComparison.OrdinalIgnoreCase))
            {
                return name.Substring(start.Length);
            }
            else return null;
        }
    }
}
