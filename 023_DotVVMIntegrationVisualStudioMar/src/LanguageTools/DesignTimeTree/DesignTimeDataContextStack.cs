/*
 * Models the chain of data contexts a binding sees in markup at design time: each stack holds one
 * Roslyn type symbol and links to the stack of the enclosing scope. Null namespace imports or
 * extension parameters are taken from the parent, so a scope shares its parent's lists unless it
 * is given its own. The hash code is computed once in the constructor and reused, so the parent
 * must be fully built first. Equality walks the whole parent chain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.Roslyn;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Comparers;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("Count = {Types.Length}")]
    public class DesignTimeDataContextStack : IDataContextStack
    {
        private readonly int _hashCode;
        private NamespaceImportEqualityComparer _namespaceImportsComparer = NamespaceImportEqualityComparer.Default;
        
        public DesignTimeDataContextStack Parent { get; }
        public IReadOnlyList<NamespaceImport> NamespaceImports { get; }
        public IReadOnlyList<BindingExtensionParameter> ExtensionParameters { get; }
        public IEnumerable<InjectedServiceExtensionParameter> InjectedServices => ExtensionParameters?.OfType<InjectedServiceExtensionParameter>();
        public ITypeSymbol DataContextType { get; }
        ITypeDescriptor IDataContextStack.DataContextType => DesignTimeTypeDescriptor.Create(DataContextType);
        IDataContextStack IDataContextStack.Parent => Parent;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private ITypeSymbol[] Types => this.ToEnumerable().ToArray();

        public DesignTimeDataContextStack(
            ITypeSymbol type, 
            DesignTimeDataContextStack parent = null,  
            IReadOnlyList<NamespaceImport> imports = null,
            IReadOnlyList<BindingExtensionParameter> extensionParameters = null)
        {
            Parent = parent;
            ExtensionParameters = extensionParameters ?? parent?.ExtensionParameters;
            DataContextType = type;
            NamespaceImports = imports ?? parent?.NamespaceImports;
            // Parent, imports and type must already be set here, because the hash mixes all three.
            _hashCode = ComputeHashCode();
        }
        
        /// <summary>
        /// Lazily walks from this stack up to the root and yields each parameter with its distance:
        /// level 0 is this stack, 1 its parent, and so on. The first parameter seen for an
        /// identifier wins, so nearer scopes shadow farther ones. The identifier is recorded before
        /// the Inherit check, so a non-inherited ancestor parameter is skipped but still hides a
        /// same-named one further up.
        /// </summary>
        public IEnumerable<(int Level, BindingExtensionParameter Parameter)> GetCurrentExtensionParameters()
        {
            var blackList = new HashSet<string>();
            var current = this;
            var level = 0;
            while (current != null)
            {
                if (current.ExtensionParameters != null)
                {
                    foreach (var extensionParameter in
                        current.ExtensionParameters
                            .Where(p => blackList.Add(p.Identifier) &&
                                        (current == this || p.Inherit)))
                    {
                        yield return (level, extensionParameter);
                    }
                }

                current = current.Parent;
                level++;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType()) return false;
            return this.Equals(obj.CastTo<DesignTimeDataContextStack>());
        }

        public bool Equals(DesignTimeDataContextStack stack)
        {
            if (ReferenceEquals(stack, this)) return true;
            // Comparing cached hashes first rejects most unequal stacks cheaply. Then the imports
            // must be the same list or equal item by item, the types must have the same display
            // string, and the parents must be equal recursively. Extension parameters take no
            // part.
            return _hashCode == stack._hashCode &&
                   (ReferenceEquals(NamespaceImports, stack.NamespaceImports) || (NamespaceImports != null && stack.NamespaceImports != null && NamespaceImports.SequenceEqual(stack.NamespaceImports, _namespaceImportsComparer))) &&
                   (ReferenceEquals(DataContextType, stack.DataContextType) || DataContextType.ToDisplayString() == stack.DataContextType.ToDisplayString()) &&
                   Equals(Parent, stack.Parent);
        }
        public override int GetHashCode() => _hashCode;

        private int ComputeHashCode() {
            var hashCode = 0;
            if (NamespaceImports != null) {
                foreach (var import in NamespaceImports) {
                    // Since hashCode starts at 0, the first import contributes its comparer hash
                    // unchanged. Each later import adds the prior value times 47, XORed with its
                    // own hash.
                    hashCode += (hashCode * 47) ^ _namespaceImportsComparer.GetHashCode(import);
                }
            }
            hashCode = (hashCode * 397) ^ (Parent != null ? Parent.GetHashCode() : 0);
            hashCode = (hashCode * 13) ^ (DataContextType != null ? DataContextType.ToDisplayString().GetHashCode() : 0);
            return hashCode;
        }
    }
}
