/*
 * A MEF-exported factory in which each Create call constructs a new JsonRestApiFacade.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.API;

namespace DotVVM.Integration.VisualStudio.ProjectSystem
{
    [Export(typeof(IJsonRestApiFacadeProvider))]
    public class JsonRestApiFacadeProvider : IJsonRestApiFacadeProvider
    {
        public Common.IJsonRestApiFacade Create()
        {
            return new JsonRestApiFacade();
        }
    }
}
