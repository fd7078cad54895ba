/*
 * A disposable undo context that exposes its name and an IsOpenedHere flag.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IUndoContext : IDisposable
    {
        string Name { get; }

        bool IsOpenedHere { get; }
    }
}
