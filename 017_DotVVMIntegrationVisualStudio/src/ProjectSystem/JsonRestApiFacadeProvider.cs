/*
 * Exported factory that returns a new JsonRestApiFacade on every Create call.
 */
using DotVVM.Integration.VisualStudio.Common;
using System.ComponentModel.Composition;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IJsonRestApiFacadeProvider))]
    public class JsonRestApiFacadeProvider : IJsonRestApiFacadeProvider
    {
        public IJsonRestApiFacade Create()
        {
            return new DotVVM.Integration.VisualStudio.API.JsonRestApiFacade();
        }
    }
}
