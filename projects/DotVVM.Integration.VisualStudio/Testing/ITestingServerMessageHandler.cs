/*
 * Pairs a handled message type with an asynchronous processor that returns an object.
 */
using System.Threading.Tasks;

namespace DotVVM.Integration.VisualStudio.Testing
{
    public interface ITestingServerMessageHandler
    {
        System.Type MessageType { get; }
        Task<object> ProcessMessageAsync(object message);
    }
}
