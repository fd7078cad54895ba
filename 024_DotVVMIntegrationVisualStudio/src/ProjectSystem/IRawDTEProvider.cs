/*
 * Exposes the raw DTE2 automation object of Visual Studio.
 */
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IRawDTEProvider
    {
        DTE2 RawDTE { get; }
    }
}
