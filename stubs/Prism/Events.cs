// Stand-in for Prism's publish/subscribe event (Prism.Events.PubSubEvent): every published
// payload reaches the subscribers of that event instance, on the publisher's thread.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public class PubSubEvent<TPayload>
    {
        readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers) _subscribers.Add(action);
        }

        /// <summary>Removes every subscription of an equal delegate (same method and target).</summary>
        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscribers) _subscribers.RemoveAll(s => s == action);
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> subscribers;
            lock (_subscribers) subscribers = _subscribers.ToList();
            foreach (Action<TPayload> s in subscribers)
                s(payload);
        }
    }
}
