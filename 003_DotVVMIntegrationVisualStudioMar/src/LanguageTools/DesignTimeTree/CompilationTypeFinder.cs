/*
 * Resolves type names coming from DotVVM markup and configuration into Roslyn symbols of one
 * Compilation, wrapped as DesignTimeTypeDescriptor. A string name goes through FindType(string):
 * names containing '[' are split by GetGenericArguments into a definition and argument names, each
 * argument is resolved recursively, and the definition is then constructed or turned into an
 * array. Plain names are split at the last dot and passed to FindType(ns, name). That overload
 * caches by a "ns+name" key and calls FindTypeSymbol, which tries the metadata name first and
 * otherwise walks the namespace tree with FindSymbol. All lookups share one cache per finder, tied
 * to the compilation given at construction.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.Controls.Infrastructure;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Caching;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Nodes;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.Shared.Configuration;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    public class CompilationTypeFinder
    {
        /// <summary>
        /// Set once in the constructor, where null is rejected; every lookup reads from it.
        /// </summary>
        private Compilation compilation;

        /// <summary>
        /// Keys are "ns+name", "ns+name[]" for arrays and "ns+name[[arg],...]" for constructed
        /// generics. Values are stored as returned, so a repeat lookup of the same key reuses the
        /// stored result instead of querying the compilation again.
        /// </summary>
        private ConcurrentDictionary<string, DesignTimeTypeDescriptor> nameToTypeCache =
            new ConcurrentDictionary<string, DesignTimeTypeDescriptor>();

        /// <summary>
        /// Backs GetAllPublicTypes through GetOrRetrieve, which receives the function that scans
        /// the compilation.
        /// </summary>
        private readonly CachedValue<List<INamedTypeSymbol>> allClassesCache = new CachedValue<List<INamedTypeSymbol>>();

        public CompilationTypeFinder(Compilation compilation)
        {
            this.compilation = compilation ?? throw new ArgumentNullException(nameof(compilation));
        }

        public bool IsDotvvmReferenced()
        {
            // Looks for the framework's DotvvmView type by namespace and name, so the answer
            // reflects the assemblies referenced by this compilation rather than those loaded by
            // the tool.
            return FindType(typeof(DotvvmView)) != null;
        }

        public DesignTimeTypeDescriptor FindType(Type type)
        {
            // Only the namespace and simple name are used, so the key matches FindType(ns, name);
            // for a generic Type the name carries its arity, e.g. List`1.
            return FindType(type.Namespace, type.Name);
        }
        public DesignTimeTypeDescriptor FindType(string fullTypeNameWithAssembly)
        {
            // A '[' marks either an array suffix or an assembly-qualified generic argument list;
            // everything before the first '[' names the type itself.
            if (fullTypeNameWithAssembly.Contains('['))
            {
                string resolvedNameWithoutAssembly = fullTypeNameWithAssembly.Substring(0, fullTypeNameWithAssembly.IndexOf('[')).Trim();
                var (resolvedNamespace, resolvedName) = this.SplitTypeFullName(resolvedNameWithoutAssembly);
                // A name without a dot is assumed to live in System, e.g. "List`1[..." gives
                // namespace System and name List`1.
                resolvedNamespace = resolvedNamespace ?? "System";
                resolvedName = resolvedName ?? resolvedNameWithoutAssembly;

                var genericTypeSymbol = this.FindTypeSymbol(resolvedNamespace, resolvedName);

                // An unknown definition yields a void descriptor, which is not cached.
                if (genericTypeSymbol == null)
                {
                    // Fallback to void
                    return new DesignTimeTypeDescriptor(compilation.GetSpecialType(SpecialType.System_Void));
                }

                // Construct needs the unbound definition, so an already constructed symbol is
                // reduced to its original definition first.
                genericTypeSymbol = genericTypeSymbol.OriginalDefinition;
                var typeArguments = new List<(string fullName, ITypeSymbol typeSymbol)>();

                // Type arguments could be very ellaborate
                // RouteLink`3[[RouteLink`1[[SystemPageListViewModel, MyApp.BL, Version=0.1.4.31740, Culture=neutral, PublicKeyToken=null]], DotVVM.Framework, Version=1.1.4.4727, Culture=neutral, PublicKeyToken=null],[RouteLink`1[[SystemPageListViewModel, MyApp.BL, Version=0.1.4.31740, Culture=neutral, PublicKeyToken=null]], DotVVM.Framework, Version=1.1.4.4727, Culture=neutral, PublicKeyToken=null],[RouteLink`1[[SystemPageListViewModel, MyApp.BL, Version=0.1.4.31740, Culture=neutral, PublicKeyToken=null]], DotVVM.Framework, Version=1.1.4.4727, Culture=neutral, PublicKeyToken=null]]
                // "System.Collections.Generic.Dictionary`2[[System.String, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089],[SomeViewModel, MyApp, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]], mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089"
                foreach (var typeArgumentFullName in GetGenericArguments(fullTypeNameWithAssembly))
                {
                    // Each argument string may be assembly-qualified or generic itself; the
                    // recursive call handles both cases.
                    var typeArgDescriptor = this.FindType(typeArgumentFullName);
                    // One unresolvable argument makes the whole type fall back to void rather than
                    // to a partly constructed type.
                    if (typeArgDescriptor?.Symbol == null)
                    {
                        // Fallback to void
                        return new DesignTimeTypeDescriptor(compilation.GetSpecialType(SpecialType.System_Void));
                    }
                    typeArguments.Add((typeArgumentFullName, typeArgDescriptor.Symbol));
                }

                // No arguments means the brackets were empty. For example, "System.Int32[]"
                // becomes a one-dimensional array of Int32, cached under "System+Int32[]".
                if (typeArguments.Count == 0)
                {
                    // Fallback
                    return nameToTypeCache.GetOrAdd(
                        $"{resolvedNamespace}+{resolvedName}[]",
                        _ => DesignTimeTypeDescriptor.Create(
                            compilation.CreateArrayTypeSymbol(genericTypeSymbol, 1)));
                }

                var instancedType = genericTypeSymbol.Construct(typeArguments.Select(arg => arg.typeSymbol).ToArray());

                // The cache key uses the display name of each resolved argument, so argument
                // names that differ only in assembly version map to the same key.
                string fullTypeDescriptor = string.Join(",", typeArguments.Select(arg => $"[{arg.typeSymbol.ToDisplayString()}]"));
                var typeFullName = $"{resolvedNamespace}+{resolvedName}[{fullTypeDescriptor}]";

                return nameToTypeCache.GetOrAdd(
                    typeFullName,
                    _ => DesignTimeTypeDescriptor.Create(instancedType));
            }

            // Without brackets, only the part before the first comma names the type, so
            // "System.String, mscorlib" gives "System.String".
            string[] typeFullNameParts = fullTypeNameWithAssembly.Split(',');

            if (typeFullNameParts.Length < 1)
            {
                return null;
            }

            var (ns, name) = SplitTypeFullName(typeFullNameParts[0].Trim());

            // A missing namespace defaults to System, so "Int32" resolves as System.Int32.
            return this.FindType(
                ns ?? "System",
                name ?? fullTypeNameWithAssembly);
        }

        /// <summary>
        /// Scans from the first '[' and tracks bracket depth with a stack of builders, one per open
        /// bracket. Whitespace is dropped, so returned names contain none. When a closing bracket
        /// brings the depth to 1 or below, its trimmed text is yielded as one argument; deeper
        /// closings are appended, bracketed, to the enclosing builder. The scan stops when the
        /// depth returns to zero. Example: "Dictionary`2[[System.String, mscorlib],[MyVm, MyApp]],
        /// mscorlib" yields "System.String,mscorlib" and then "MyVm,MyApp".
        /// </summary>
        private IEnumerable<string> GetGenericArguments(string typeFullName)
        {
            int index = typeFullName.IndexOf('[');
            int nesting = 0;

            Stack<System.Text.StringBuilder> typeNameParts = new Stack<System.Text.StringBuilder>();
            do
            {
                var currentChar = typeFullName[index++];

                if (char.IsWhiteSpace(currentChar))
                {
                    continue;
                }

                if (currentChar == '[')
                {
                    nesting++;
                    typeNameParts.Push(new System.Text.StringBuilder());
                }

                if (currentChar == ']')
                {
                    nesting--;
                    string typeName = typeNameParts.Pop().ToString().Trim(',', ' ', '[', ']');

                    // Empty text is skipped, such as the outer list whose arguments were already
                    // yielded, which trims down to nothing.
                    if (typeName.Length > 0)
                    {
                        if (nesting <= 1)
                        {
                            yield return typeName;
                        }
                        else
                        {
                            typeNameParts.Peek().Append($"[{typeName}]");
                        }
                    }
                }

                // Every character, brackets included, is also recorded in the innermost open
                // builder; the Trim on pop strips the surrounding brackets and commas.
                if (typeNameParts.Count > 0)
                {
                    typeNameParts.Peek().Append(currentChar);
                }

            } while (nesting != 0 && index < typeFullName.Length);
        }

        /// <summary>
        /// Splits at the last dot: "A.B.C" gives ("A.B", "C"). A name with no dot gives (null,
        /// null), and callers substitute their own defaults.
        /// </summary>
        private (string ns, string name) SplitTypeFullName(string typeFullName)
        {
            int lastIndexOfDot = typeFullName.LastIndexOf('.');

            if (lastIndexOfDot < 0)
            {
                return (null, null);
            }

            string ns = typeFullName.Remove(lastIndexOfDot);
            string name = typeFullName.Substring(lastIndexOfDot + 1);

            return (ns, name);
        }

        /// <summary>
        /// Caches per "ns+name" key. The descriptor is built from whatever FindTypeSymbol returns,
        /// including a null symbol when no type is found.
        /// </summary>
        public DesignTimeTypeDescriptor FindType(string ns, string name)
        {
            return nameToTypeCache.GetOrAdd(
                $"{ns}+{name}",
                _ => DesignTimeTypeDescriptor.Create(this.FindTypeSymbol(ns, name)));
        }

        public INamedTypeSymbol FindTypeSymbol(string ns, string name)
        {
            if (compilation == null)
                return null;

            // A dotted name such as "Outer.Inner" becomes "Outer+Inner", the metadata form of a
            // nested type.
            name = name.Replace('.', '+'); // Nested class resolution
            string fullname = ns + "." + name;
            string fullname2 = ns + "." + name.Replace('+', '.'); // It's actually not nested type, but dot can be used with queries on external assemblies - eg. "ClassA.NestedClass"

            // GetTypeByMetadataName is tried first. Only if it finds nothing is the namespace tree
            // walked with the dotted form, where type names match case-insensitively.
            return compilation.GetTypeByMetadataName(fullname) ?? FindSymbol<INamedTypeSymbol>(compilation, fullname2);
        }

        /// <summary>
        /// Accepts a dotted full name and may return a namespace as well as a type.
        /// </summary>
        public INamespaceOrTypeSymbol FindSymbol(string name)
        {
            return FindSymbol<INamespaceOrTypeSymbol>(this.compilation, name);
        }

        public List<INamedTypeSymbol> GetAllPublicTypes()
        {
            return allClassesCache.GetOrRetrieve(() =>
            {
                if (compilation == null) return new List<INamedTypeSymbol>();
                // Class declarations from every syntax tree are mapped to their declared symbols;
                // nested classes are included because all descendant nodes are searched.
                var localSource =
                    compilation.SyntaxTrees.SelectMany(t =>
                        t.GetRoot().DescendantNodes().OfType<ClassDeclarationSyntax>()
                            .Select(c => compilation.GetSemanticModel(t).GetDeclaredSymbol(c))).ToList();

                // Referenced symbols and local classes are merged, and then only public,
                // non-abstract named types are kept.
                var result = compilation.GetReferencedSymbols().Concat(localSource).OfType<INamedTypeSymbol>()
                    .Where(c => c.DeclaredAccessibility == Accessibility.Public && !c.IsAbstract).ToList();
                return result;
            });
        }

        /// <summary>
        /// Converts a framework type descriptor into a design-time one. Design-time descriptors
        /// pass through, runtime ones are looked up by their reflected Type, configuration ones by
        /// namespace and name, and any other kind yields null.
        /// </summary>
        public DesignTimeTypeDescriptor EnsureDesignTime(Framework.Compilation.ControlTree.ITypeDescriptor type)
        {
            switch (type)
            {
                case DesignTimeTypeDescriptor d: return d;
                case Framework.Compilation.ControlTree.Resolved.ResolvedTypeDescriptor rd:
                    return FindType(rd.Type);
                case ConfigurationTypeDescriptor cd:
                    return FindType(cd.Namespace, cd.Name);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Find any symbol
        /// </summary>
        private T FindSymbol<T>(Compilation c, string name) where T : class, INamespaceOrTypeSymbol
        {
            INamespaceSymbol globalNamespace = c.GlobalNamespace;
            // When the global namespace has a name, the input must start with that name and a dot,
            // or nothing is found. The remainder is searched from the global namespace, and the
            // result is null when it is not a T.
            string reducedName = string.IsNullOrEmpty(globalNamespace.Name) ?
                name :
                ReduceStart(name, globalNamespace.Name + ".");

            return reducedName == null ? null : FindSymbol(globalNamespace, reducedName) as T;
        }

        private ITypeSymbol FindType(ITypeSymbol root, string name)
        {
            foreach (ISymbol symbol in root.GetMembers())
            {
                if (symbol is ITypeSymbol type)
                {
                    if (type.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }


                    string reducedName = ReduceStart(name, type.Name + ".");

                    if (reducedName != null)
                    {
                        return FindType(type, reducedName);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Descends one name segment at a time. A child namespace whose name plus a dot prefixes
        /// the input is entered with the rest of the name, and later siblings are still tried if
        /// that path finds nothing; a namespace exactly equal to the remaining name is returned. A
        /// type matches the remaining name case-insensitively; a type whose name prefixes the rest
        /// leads into its members, and that result is returned even if null. Example:
        /// "System.Collections.Generic.List`1" passes System, Collections and Generic, then matches
        /// List`1.
        /// </summary>
        private INamespaceOrTypeSymbol FindSymbol(INamespaceOrTypeSymbol root, string name)
        {
            foreach (ISymbol symbol in root.GetMembers())
            {
                if (symbol is INamespaceSymbol childNs)
                {
                    string reducedName = ReduceStart(name, childNs.Name + ".");

                    if (reducedName != null)
                    {
                        INamespaceOrTypeSymbol result = this.FindSymbol(childNs, reducedName);

                        if (result != null)
                        {
                            return result;
                        }
                    }
                    else if (childNs.Name == name)
                    {
                        return childNs;
                    }
                }

                if (symbol is ITypeSymbol type)
                {
                    if (type.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        return type;
                    }


                    string reducedName = ReduceStart(name, type.Name + ".");

                    if (reducedName != null)
                    {
                        return this.FindSymbol(type, reducedName);
                    }
                }

            }

            return null;
        }

        /// <summary>
        /// Removes a prefix case-insensitively: ("System.String", "System.") gives "String". No
        /// match gives null, which callers treat as a different path.
        /// </summary>
        private string ReduceStart(string name, string start)
        {
            if (name.StartsWith(start, StringComparison.OrdinalIgnoreCase))
            {
                return name.Substring(start.Length);
            }

            return null;
        }
    }
}
