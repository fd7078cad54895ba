/*
 * Models one level of a design-time data context chain. Each stack holds the Roslyn type of the
 * current data context and a link to the enclosing stack. It also holds a root control type and
 * namespace imports, both taken from the parent when not given. Equality and hashing compare the
 * imports, the data context type's display string and the whole parent chain. The hash is computed
 * once in the constructor so that repeated lookups stay cheap.
 */
using System;
using System.Linq;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using DotVVM.Framework.Compilation;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Comparers;
using DotVVM.Framework.Compilation.ControlTree;
namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree {
    public class DesignTimeDataContextStack : IDataContextStack {
        /// <summary>
        /// Caching is possible because every input to ComputeHashCode is a get-only property, and
        /// all of them are assigned before the constructor calls it.
        /// </summary>
        private readonly int _hashCode;
        public DesignTimeDataContextStack Parent { get; }
        public IReadOnlyList<NamespaceImport> NamespaceImports { get; }
        public ITypeSymbol DataContextType { get; }
        public ITypeSymbol RootControlType { get; }
        /// <summary>
        /// Builds a new type descriptor around the Roslyn symbol on every access.
        /// </summary>
        ITypeDescriptor IDataContextStack.DataContextType { get {
                return DesignTimeTypeDescriptor.Create(DataContextType);
            } }
        IDataContextStack IDataContextStack.Parent { get {
                return Parent;
            } }
        NamespaceImportEqualityComparer _namespaceImportsComparer = NamespaceImportEqualityComparer.Default;
        public DesignTimeDataContextStack(ITypeSymbol type, DesignTimeDataContextStack parent = null, ITypeSymbol rootControlType = null, IReadOnlyList<NamespaceImport> imports = null) {
            this.Parent = parent;
            this.DataContextType = type;
            // A null argument inherits the parent's value, and a null parent leaves it null, so a
            // nested stack shares its root's root control type unless it is overridden.
            this.RootControlType = rootControlType ?? parent?.RootControlType;
            this.NamespaceImports = imports ?? parent?.NamespaceImports;
            this._hashCode = ComputeHashCode();
        }
        public override bool Equals(object obj) {
            if (obj == null || GetType() != obj.GetType()) {
                return false;
            }
            return Equals(obj.CastTo<DesignTimeDataContextStack>());
        }
        public bool Equals(DesignTimeDataContextStack stack) {
            if (ReferenceEquals(stack, this)) {
                return true;
            }
            // The cached hash is a cheap first reject. Import lists match when they are the same
            // reference, or when both are non-null and equal element by element under the
            // comparer. Type symbols match when they are the same instance or have the same
            // display string.
            if (_hashCode != stack._hashCode
                || !(ReferenceEquals(NamespaceImports, stack.NamespaceImports)
                    || NamespaceImports != null && stack.NamespaceImports != null
                    && NamespaceImports.SequenceEqual(stack.NamespaceImports, _namespaceImportsComparer))
                || !ReferenceEquals(DataContextType, stack.DataContextType)
                && !string.Equals(DataContextType.ToDisplayString(), stack.DataContextType.ToDisplayString())) {
                return false;
            }
            // Recurses up the chain; static object.Equals returns true when both parents are null
            // and false when only one is.
            return Equals(Parent, stack.Parent);
        }
        public override int GetHashCode() {
            return _hashCode;
        }
        private int ComputeHashCode() {
            var hash = 0;
            if (NamespaceImports != null) {
                foreach (var @namespace in NamespaceImports) {
                    // Precedence makes this hash + ((hash * 47) ^ item), so order matters: item
                    // hashes 5 then 3 give 0 + (0 ^ 5) = 5, then 5 + (235 ^ 3) = 237.
                    hash += hash * 47 ^ _namespaceImportsComparer.GetHashCode(@namespace);
                }
            }
            // The parent's cached hash is reused, so ancestors are never rehashed; overflow wraps
            // unless checked arithmetic is enabled.
            hash = hash * 397 ^ (Parent != null ? Parent.GetHashCode() : 0);
            // Hashes the display string rather than the symbol, matching Equals, where distinct
            // symbol instances with the same display string count as equal.
            hash = hash * 13 ^ (DataContextType != null ? DataContextType.ToDisplayString().GetHashCode() : 0);
            return hash;
        }
    }
}
