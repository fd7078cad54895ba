/*
 * Connects the testing server's MessageReceived event to the message handlers imported through
 * MEF. A single message goes to the handler whose MessageType equals its runtime type. An
 * enumerable message is treated as a batch and answered with an array of responses in the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using DotVVM.Integration.VisualStudio.UITestingHelper;
using DotVVM.Integration.VisualStudio.UITestingHelper.Messages;

namespace DotVVM.Integration.VisualStudio.Testing
{
    public class DotvvmTestingServer
    {
        private TestingServer testServer;

        /// <summary>
        /// MEF composition fills this list; if it stays empty, every message fails with a
        /// handler-not-found error.
        /// </summary>
        [ImportMany(typeof(ITestingServerMessageHandler))]
        private List<ITestingServerMessageHandler> handlers = new List<ITestingServerMessageHandler>();

        public DotvvmTestingServer()
        {
            testServer = new TestingServer();
            testServer.MessageReceived += MessageReceived;
        }

        private async Task<object> MessageReceived(object message)
        {
            try
            {
                if (message is IEnumerable)
                {
                    var responses = new List<object>();
                    foreach (var item in (IEnumerable)message)
                    {
                        // Items are processed one at a time, and each is awaited before the next
                        // starts.
                        responses.Add(await ProcessMessageAsync(item));
                    }
                    return responses.ToArray();
                }
                return await ProcessMessageAsync(message);
            }
            catch (Exception ex)
            {
                // Any exception, from a handler or from a missing handler, replaces the whole
                // reply, so one failing item in a batch discards the responses already collected.
                return new DefaultResponseMessage() { Exception = ex };
            }
        }

        private async Task<object> ProcessMessageAsync(object message)
        {
            // This is an exact type match, so a message of a derived type does not reach its base
            // type's handler. If two handlers take the same type, the first one in the list wins.
            var handler = handlers.FirstOrDefault(h => h.MessageType == message.GetType());
            if (handler != null)
            {
                return await handler.ProcessMessageAsync(message) ?? new DefaultResponseMessage();
            }
            throw new Exception($"Handler for the message of type {message.GetType()} was not found!");
        }
    }
}
