// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation
{
    /// <summary>
    /// An imported namespace, optionally under an alias. Two imports are equal when namespace and alias match. A value
    /// type: callers read the namespace of a default import (none found) as null.
    /// </summary>
    public readonly struct NamespaceImport : IEquatable<NamespaceImport>
    {
        public string Namespace { get; }
        public string Alias { get; }
        public bool HasAlias => Alias != null;

        public NamespaceImport(string @namespace, string alias = null)
        {
            Namespace = @namespace ?? throw new ArgumentNullException(nameof(@namespace));
            Alias = alias;
        }

        public bool Equals(NamespaceImport other) => other.Namespace == Namespace && other.Alias == Alias;
        public override bool Equals(object obj) => obj is NamespaceImport other && Equals(other);
        public override int GetHashCode() => ((Namespace?.GetHashCode() ?? 0) * 397) ^ (Alias?.GetHashCode() ?? 0);
        public override string ToString() => HasAlias ? Alias + " = " + Namespace : Namespace;
    }
}
