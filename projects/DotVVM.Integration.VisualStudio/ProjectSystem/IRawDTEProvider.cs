using System;
using EnvDTE80;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Threading;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    /// <summary>
    /// AsyncLazy creates the DTE once, on first await, and shares it with later callers.
    /// </summary>
    public interface IRawDTEProvider
    {
        /// <summary>
        /// Lazy reference to active instance of Visual Studio.
        /// </summary>
        AsyncLazy<DTE2> DteService { get; }
    }
}
