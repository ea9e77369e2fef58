using System;
using System.Collections.Generic;
using System.Linq;

namespace Zaldalin.Solsavan.EventBus
{
    /// <summary>
    /// A message published on the bus: its name, its sender's payload.
    /// </summary>
    public interface IEventMessage<T>
    {
        string Name { get; }
        T Payload { get; }
    }

    /// <summary>
    /// A message name together with the type of payload it carries.
    /// </summary>
    public class EventMessage<T> : IEventMessage<T>
    {
        public string Name { get; private set; }
        public T Payload { get; private set; }

        public EventMessage(string name)
        {
            Name = name;
        }

        internal EventMessage<T> With(T payload)
        {
            return new EventMessage<T>(Name) { Payload = payload };
        }
    }

    /// <summary>
    /// Subscriptions by message name; a message published with retain is kept and handed to
    /// later subscribers that ask for retained messages.
    /// </summary>
    public class EventAggregator
    {
        private readonly List<KeyValuePair<string, Delegate>> _handlers = new List<KeyValuePair<string, Delegate>>();
        private readonly List<KeyValuePair<string, object>> _retained = new List<KeyValuePair<string, object>>();

        public void Publish<T>(EventMessage<T> message, T payload, bool retain = false)
        {
            IEventMessage<T> sent = message.With(payload);
            if (retain) _retained.Add(new KeyValuePair<string, object>(message.Name, sent));
            foreach (var h in _handlers.Where(h => h.Key == message.Name).ToList()) ((Action<IEventMessage<T>>)h.Value)(sent);
        }

        /// <summary>
        /// The subscriber is the handler's owner; withRetained also hands over the retained messages.
        /// </summary>
        public void Subscribe<T>(object subscriber, EventMessage<T> message, Action<IEventMessage<T>> handler, bool withRetained = false)
        {
            _handlers.Add(new KeyValuePair<string, Delegate>(message.Name, handler));
            if (withRetained)
            {
                foreach (var r in _retained.Where(r => r.Key == message.Name).ToList()) handler((IEventMessage<T>)r.Value);
            }
        }
    }

    /// <summary>
    /// The application's global bus.
    /// </summary>
    public static class EventBusManager
    {
        private static readonly EventAggregator _global = new EventAggregator();

        public static void Publish<T>(EventMessage<T> message, T payload) { _global.Publish(message, payload); }
        public static void PublishAndRetainOnGlobalEventBus<T>(EventMessage<T> message, T payload) { _global.Publish(message, payload, true); }
        public static void Subscribe<T>(object subscriber, EventMessage<T> message, Action<IEventMessage<T>> handler) { _global.Subscribe(subscriber, message, handler); }
        public static void SubscribeAndRetainOnGlobalEventBus<T>(object subscriber, EventMessage<T> message, Action<IEventMessage<T>> handler) { _global.Subscribe(subscriber, message, handler, true); }
    }
}
