// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation
{
    /// <summary>An imported namespace, optionally under an alias. Two imports are equal when namespace and alias match.</summary>
    public sealed class NamespaceImport : IEquatable<NamespaceImport>
    {
        public string Namespace { get; }
        public string Alias { get; }
        public bool HasAlias => Alias != null;

        public NamespaceImport(string @namespace, string alias = null)
        {
            Namespace = @namespace ?? throw new ArgumentNullException(nameof(@namespace));
            Alias = alias;
        }

        public bool Equals(NamespaceImport other) => other != null && other.Namespace == Namespace && other.Alias == Alias;
        public override bool Equals(object obj) => Equals(obj as NamespaceImport);
        public override int GetHashCode() => (Namespace.GetHashCode() * 397) ^ (Alias?.GetHashCode() ?? 0);
        public override string ToString() => HasAlias ? Alias + " = " + Namespace : Namespace;
    }
}
