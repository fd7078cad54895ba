// Stand-in for the part of Visual Studio's internal shell interop (Microsoft.Internal.VisualStudio.Shell.Interop) that
// the SDK's DialogPage constructor names: the service id of the unified settings manager, which it asks the global
// service provider for, and the UI context manager's private face, which the SDK's UI contexts look for on the shell's
// UI context manager (the host offers neither).
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.Internal.VisualStudio.Shell.Interop
{
    /// <summary>Service id of the unified settings manager.</summary>
    public interface SVsUnifiedSettingsManager { }

    /// <summary>The state of one UI context as the manager reports it under its lock.</summary>
    public struct ContextStateInfo
    {
        public UIContextState State;
    }

    public delegate void UnderLockCallback(ContextStateInfo[] uiContextInfo);

    public interface IVsUIContextManagerPrivate
    {
        /// <summary>Calls back with the states of the contexts while no context can change.</summary>
        void InvokeCallbackUnderLock(Guid[] contexts, UnderLockCallback callback);
    }
}
