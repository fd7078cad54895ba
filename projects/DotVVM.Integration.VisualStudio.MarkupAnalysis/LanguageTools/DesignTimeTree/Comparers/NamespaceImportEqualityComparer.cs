using System.Collections.Generic;
using DotVVM.Framework.Compilation;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Comparers
{
    /// <summary>
    /// Compares imports by namespace and alias only.
    /// </summary>
    public sealed class NamespaceImportEqualityComparer: IEqualityComparer<NamespaceImport>
    {
        public bool Equals(NamespaceImport x, NamespaceImport y)
        {
            // not comparing AssemblyName because it is all the time set to NULL when we create NamespaceImport from Directive
            // see: DotVVM.Framework.Compilation.Directives.ImportDirectiveCompiler.Resolve
            // also, while tryin to set NULL value or empty string, it throws an exception
            return string.Equals(x.Namespace, y.Namespace) &&
                   string.Equals(x.Alias, y.Alias);
        }

        /// <summary>
        /// Must use exactly the fields Equals uses, so that equal imports get equal hashes.
        /// </summary>
        public int GetHashCode(NamespaceImport obj)
        {
            unchecked
            {
                var hashCode = (obj.Namespace != null ? obj.Namespace.GetHashCode() : 0);
                // Multiplying by an odd prime before the XOR keeps swapped namespace and alias
                // values from giving the same hash.
                hashCode = (hashCode * 397) ^ (obj.Alias != null ? obj.Alias.GetHashCode() : 0);
                // not using AssemblName for the same reason as in Equals method
                return hashCode;
            }
        }

        public static readonly NamespaceImportEqualityComparer Default = new NamespaceImportEqualityComparer();
    }
}
