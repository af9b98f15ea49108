// Stand-in for Prism's event aggregator: events created once per type, subscribers called on the
// publisher's thread, removed by action or by token.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            if (!events.TryGetValue(typeof(TEventType), out var existing))
                events[typeof(TEventType)] = existing = new TEventType();
            return (TEventType)existing;
        }
    }

    public sealed class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            var token = new SubscriptionToken();
            // The action is held by a strong reference, unlike Prism, whose plain Subscribe keeps
            // only a weak reference to it.
            subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            return token;
        }

        /// <summary>
        /// Every subscription with this action is removed, where Prism removes only the first
        /// match.
        /// </summary>
        public void Unsubscribe(Action<TPayload> subscriber) => subscribers.RemoveAll(s => s.Value == subscriber);

        public void Unsubscribe(SubscriptionToken token) => subscribers.RemoveAll(s => s.Key == token);

        public void Publish(TPayload payload)
        {
            foreach (var subscriber in subscribers.ToList())
                subscriber.Value(payload);
        }
    }
}
