/*
 * Opens the solution file named in the message. Any solution already open is closed first without
 * saving, so its unsaved changes are discarded. The handler returns null.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class OpenSolutionHandler : TestingServerMessageHandler<OpenSolutionMessage>
    {
        private readonly IRawDTEProvider dteProvider;

        [ImportingConstructor]
        public OpenSolutionHandler(IRawDTEProvider dteProvider)
        {
            this.dteProvider = dteProvider;
        }

        protected override async Task<object> ProcessMessageCoreAsync(OpenSolutionMessage message)
        {
            var solution = await GetDteSolutionAsync(dteProvider);
            if (solution.IsOpen)
            {
                solution.Close(SaveFirst: false);
            }
            solution.Open(message.FileName);
			return null;
        }
    }
}
