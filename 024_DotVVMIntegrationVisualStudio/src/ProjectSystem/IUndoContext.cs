/*
 * A named, disposable undo context that reports whether it was opened here.
 */
using System;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IUndoContext : IDisposable
    {
        string Name { get; }

        bool IsOpenedHere { get; }
    }
}
