/*
 * Models a chain of data context types for design-time binding resolution, where each stack holds
 * a type, its parent, namespace imports, extension parameters and a server-side-only flag. Imports
 * and extension parameters not given are taken from the parent. GetCurrentExtensionParameters
 * walks up the chain to gather the parameters visible at this level. The hash code is computed
 * once in the constructor, and Equals checks it first before comparing imports, type and parents
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using DotVVM.Framework.Compilation;
using DotVVM.Framework.Compilation.ControlTree;
using DotVVM.Framework.Runtime;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.ExtensionMethods.LanguageTools;
using DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree.Comparers;
using Microsoft.CodeAnalysis;

namespace DotVVM.Integration.VisualStudio.MarkupAnalysis.LanguageTools.DesignTimeTree
{
    [DebuggerDisplay("Count = {Types.Length}")]
    public partial class DesignTimeDataContextStack : IDataContextStack
    {
        /// <summary>
        /// Because the parent's hash is folded in, this value reflects the whole chain above this
        /// stack.
        /// </summary>
        private readonly int _hashCode;

        private readonly NamespaceImportEqualityComparer _namespaceImportsComparer =
            NamespaceImportEqualityComparer.Default;

        public DesignTimeDataContextStack Parent { get; }
        public bool ServerSideOnly { get; }
        public ImmutableArray<NamespaceImport> NamespaceImports { get; }
        public ImmutableArray<BindingExtensionParameter> ExtensionParameters { get; }
        public IEnumerable<InjectedServiceExtensionParameter> InjectedServices => ExtensionParameters.OfType<InjectedServiceExtensionParameter>();
        public DesignTimeTypeDescriptor DataContextType { get; }
        ITypeDescriptor IDataContextStack.DataContextType => DataContextType;

        public ITypeSymbol DataContextTypeSymbol => DataContextType?.Symbol;

        /// <summary>
        /// The type of the control the bindings are written in: the `_control` extension parameter.
        /// </summary>
        public ITypeSymbol RootControlType => (GetCurrentExtensionParameters().Select(p => p.parameter).FirstOrDefault(p => p.Identifier == "_control")?.ParameterType as DesignTimeTypeDescriptor)?.Symbol;

        IDataContextStack IDataContextStack.Parent => Parent;

        [DebuggerBrowsable(DebuggerBrowsableState.RootHidden)]
        private ITypeSymbol[] Types => this.ToEnumerable().ToArray();

        public DesignTimeDataContextStack(DesignTimeTypeDescriptor typeDescriptor,
            DesignTimeDataContextStack parent = null, ImmutableArray<NamespaceImport>? imports = null,
            ImmutableArray<BindingExtensionParameter>? extensionParameters = null, bool serverSideOnly = false)
        {
            DataContextType = typeDescriptor;
            Parent = parent;
            ServerSideOnly = serverSideOnly;
            // An explicit array, even an empty one, replaces the parent's; only a missing value is
            // inherited, and with no parent the result is empty.
            ExtensionParameters = extensionParameters ?? parent?.ExtensionParameters ?? ImmutableArray.Create<BindingExtensionParameter>();
            NamespaceImports = imports ?? parent?.NamespaceImports ?? ImmutableArray.Create<NamespaceImport>();
            // Computed last, after every field it reads has been set.
            _hashCode = ComputeHashCode();
        }

        public IEnumerable<(int level, BindingExtensionParameter parameter)> GetCurrentExtensionParameters()
        {
            var current = this;
            // Holds identifiers already seen, so a parameter at a nearer level hides any with the
            // same identifier further up.
            var blackList = new HashSet<string>();
            while (current != null)
            {
                // Ancestor parameters are taken only when marked Inherit. Example: this level has
                // _control, and the parent has _control and an inheriting _page; the results are
                // (0, _control), then (-1, _page), and the parent's _control is skipped.
                var requiredParameters = current.ExtensionParameters.Where(p => blackList.Add(p.Identifier) && (current == this || p.Inherit));
                foreach (var parameter in requiredParameters)
                {
                    // The level is 0 for this stack and -1 for every ancestor, however far up.
                    yield return ((current == this) ? 0 : -1, parameter);
                }

                current = current.Parent.CastTo<DesignTimeDataContextStack>();
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is null || GetType() != obj.GetType()) return false;
            return Equals(obj.CastTo<DesignTimeDataContextStack>());
        }

        public bool Equals(DesignTimeDataContextStack stack)
        {
            if (ReferenceEquals(stack, this)) return true;
            if (stack is null) return false;
            // Differing hash codes end the comparison early; otherwise the type is matched by
            // reference or full name, and parents are compared through object.Equals, which
            // recurses up the chain. Extension parameters and ServerSideOnly are not compared.
            if (_hashCode == stack._hashCode && NamespaceImports.SequenceEqual(stack.NamespaceImports, _namespaceImportsComparer))
            {
                if (DataContextType == stack.DataContextType ||
                    string.Equals(DataContextType.FullName, stack.DataContextType.FullName))
                {
                    return Equals(Parent, stack.Parent);
                }
            }

            return false;
        }

        public override int GetHashCode() => _hashCode;

        /// <summary>
        /// Folds the imports in order, the parent's hash and the type's full name, the same parts
        /// Equals compares.
        /// </summary>
        private int ComputeHashCode()
        {
            unchecked
            {
                var hash = 0;
                foreach (var @namespace in NamespaceImports)
                {
                    // Since ^ binds looser than *, each import sets hash to hash + ((hash * 47) ^
                    // itemHash), so the order of the imports changes the result.
                    hash += hash * 47 ^ _namespaceImportsComparer.GetHashCode(@namespace);
                }
                hash = hash * 397 ^ (Parent != null ? Parent.GetHashCode() : 0);
                hash = hash * 13 ^ (DataContextType?.FullName?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
