// Stand-in for DotVVM.Framework, written from this project's calls only.
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>One frame of the data context chain: its type, the parent frame, imports and extension parameters.</summary>
    public interface IDataContextStack
    {
        ITypeDescriptor DataContextType { get; }
        IDataContextStack Parent { get; }
        ImmutableArray<NamespaceImport> NamespaceImports { get; }
        IEnumerable<(int level, BindingExtensionParameter parameter)> GetCurrentExtensionParameters();
    }
}
