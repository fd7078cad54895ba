/*
 * Exposes one parameterless factory that returns an IJsonRestApiFacade.
 */
using DotVVM.Integration.VisualStudio.Common;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    public interface IJsonRestApiFacadeProvider
    {
        IJsonRestApiFacade Create();
    }
}
