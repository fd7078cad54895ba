using System.Collections.Generic;
using System.Linq;
using DotVVM.Framework.ResourceManagement;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    /// <summary>
    /// Lists what completion offers beyond the markup itself: the types of the referenced
    /// assemblies and the registered resources.
    /// </summary>
    public static class CompletionHelper
    {
        /// <summary>
        /// Every type (nested ones included) declared in the assemblies the compilation references.
        /// </summary>
        public static IEnumerable<INamedTypeSymbol> GetReferencedSymbols(Compilation compilation)
        {
            return compilation.References
                .Select(compilation.GetAssemblyOrModuleSymbol)
                .OfType<IAssemblySymbol>()
                .SelectMany(a => GetTypes(a.GlobalNamespace));
        }

        private static IEnumerable<INamedTypeSymbol> GetTypes(INamespaceOrTypeSymbol container)
        {
            foreach (var type in container.GetTypeMembers())
            {
                yield return type;
                foreach (var nested in GetTypes(type))
                    yield return nested;
            }
            if (container is INamespaceSymbol ns)
            {
                foreach (var child in ns.GetNamespaceMembers())
                foreach (var type in GetTypes(child))
                    yield return type;
            }
        }

        /// <summary>
        /// The resources registered by name; each named parent repository is listed as a group
        /// with no resource.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, IResource>> ListResources(DotvvmResourceRepository repository)
        {
            return repository.Resources
                .Concat(repository.Parents.Keys.Select(name => new KeyValuePair<string, IResource>(name, null)));
        }
    }
}
