/*
 * Answers a ping message with a null result, which lets the other side check that the handler
 * pipeline responds.
 */
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing.Handlers
{
    [Export(typeof(ITestingServerMessageHandler))]
    public class PingMessageHandler : TestingServerMessageHandler<PingMessage>
    {
        protected override Task<object> ProcessMessageCoreAsync(PingMessage message)
        {
            return Task.FromResult<object>(null);
        }
    }
}
