// Stand-in for DotVVM.Framework, written from this project's calls only.
using System;

namespace DotVVM.Framework.Compilation.ControlTree
{
    /// <summary>Runtime data context chain (the design-time one is the project's IDataContextStack implementation).</summary>
    public sealed class DataContextStack
    {
        public Type DataContextType { get; }
        public DataContextStack Parent { get; }

        public DataContextStack(Type type, DataContextStack parent = null)
        {
            DataContextType = type;
            Parent = parent;
        }
    }
}
