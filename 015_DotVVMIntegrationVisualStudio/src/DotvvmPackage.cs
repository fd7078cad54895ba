using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace DotVVM.Integration.VisualStudio
{
    /// <summary>
    /// The package of the extension. Minimal: only what its callers name (the startup hooks get it
    /// as their owner); its registration and initialisation are not part of this class yet.
    /// </summary>
    [Guid("5a0f7f43-2f59-4c8e-9d6c-8b1e7c3d2a41")]
    public sealed class DotvvmPackage : AsyncPackage
    {
    }
}
