/*
 * In-process messenger keyed by the exact type argument, with one shared instance per MEF
 * container; callbacks run synchronously on the sending thread.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.Linq;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Services
{
    [Export(typeof(IMessengerService))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class MessengerService : IMessengerService
    {
        private readonly ConcurrentDictionary<Type, ConcurrentBag<Delegate>> registeredCallbacks = new ConcurrentDictionary<Type, ConcurrentBag<Delegate>>();

        private readonly object locker = new object();



        public void Register<TMessage>(Action<TMessage> callback)
        {
            var messageType = typeof(TMessage);
            lock (locker)
            {
                // Locked so that two first registrations of a type cannot each create a bag, which
                // would lose one of them.
                if (!registeredCallbacks.TryGetValue(messageType, out var delegates))
                {
                    delegates = new ConcurrentBag<Delegate>();
                    registeredCallbacks[messageType] = delegates;
                }

                // Duplicates are kept: registering the same callback twice makes it run twice per
                // message.
                delegates.Add(callback);
            }
        }

        public void Send<TMessage>(TMessage message)
        {
            if (registeredCallbacks.TryGetValue(typeof(TMessage), out var bag))
            {
                // Runs without the lock; ConcurrentBag enumeration works on a snapshot, in no
                // defined order.
                foreach (var callback in bag.Select(a => a as Action<TMessage>))
                    callback?.Invoke(message);
            }
        }

        public void UnRegister<TMessage>(Action<TMessage> callback)
        {
            lock (locker)
            {
                if (registeredCallbacks.TryGetValue(typeof(TMessage), out var bag))
                {
                    var list = bag.ToList();
                    list.Remove(callback);
                    // List.Remove drops only the first equal delegate, and the bag is replaced
                    // rather than edited because ConcurrentBag cannot remove a chosen item.
                    registeredCallbacks[typeof(TMessage)] = new ConcurrentBag<Delegate>(list);
                }
            }
        }
    }
}
