/*
 * Opens the solution named in the message, first closing any open solution, so each test starts
 * from the given solution.
 */
using DotVVM.Integration.VisualStudio.ProjectSystem;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;
using EnvDTE80;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class OpenSolutionHandler : TestingServerMessageHandler<OpenSolutionMessage>
    {
        private readonly IRawDTEProvider dteProvider;

        [System.ComponentModel.Composition.ImportingConstructor]
        public OpenSolutionHandler(IRawDTEProvider dteProvider)
        {
            this.dteProvider = dteProvider;
        }

        protected override object ProcessMessageCore(OpenSolutionMessage message)
        {
            if (dteProvider.RawDTE.Solution.IsOpen)
            {
                var solution2 = (Solution2)dteProvider.RawDTE.Solution;
                // Close comes from Solution2 and is called without asking to save first.
                solution2.Close();
            }
            dteProvider.RawDTE.Solution.Open(message.FileName);
            // The testing server turns a null reply into an empty DefaultResponseMessage.
            return null;
        }
    }
}
