/*
 * Answers a ping with null, which the testing server turns into an empty DefaultResponseMessage,
 * so a test client can check that the IDE responds.
 */
using System.ComponentModel.Composition;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [System.ComponentModel.Composition.Export(typeof(ITestingServerMessageHandler))]
    public class PingMessageHandler : TestingServerMessageHandler<PingMessage>
    {
        protected override object ProcessMessageCore(PingMessage message)
        {
            return null;
        }
    }

}
