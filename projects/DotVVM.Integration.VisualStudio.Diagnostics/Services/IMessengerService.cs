/*
 * Publish/subscribe by message type: callbacks registered for TMessage receive each message sent
 * as TMessage.
 */
using System;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    public interface IMessengerService
    {
        void Register<TMessage>(Action<TMessage> callback);

        void Send<TMessage>(TMessage message);

        void UnRegister<TMessage>(Action<TMessage> callback);
    }
}
