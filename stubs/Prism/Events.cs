// Stand-in for Prism's event aggregator (Prism.Events): one PubSubEvent instance per event type,
// delivering each published payload to its subscribers on the chosen thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        // Captured where the aggregator is made (the UI thread in the program), for ThreadOption.UIThread.
        readonly SynchronizationContext _uiContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out EventBase ev))
                    _events[typeof(TEventType)] = ev = new TEventType { SynchronizationContext = _uiContext };
                return (TEventType)ev;
            }
        }
    }

    public enum ThreadOption
    {
        PublisherThread,
        UIThread,
        BackgroundThread,
    }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
        public SynchronizationContext SynchronizationContext { get; set; }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        class Subscription
        {
            public SubscriptionToken Token;
            public Action<TPayload> Action;
            public ThreadOption Thread;
        }

        readonly List<Subscription> _subscriptions = new List<Subscription>();

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
        {
            var subscription = new Subscription { Token = new SubscriptionToken(), Action = action, Thread = threadOption };
            lock (_subscriptions) _subscriptions.Add(subscription);
            return subscription.Token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(s => s.Action == action);
        }

        public void Publish(TPayload payload)
        {
            List<Subscription> subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.ToList();
            foreach (Subscription s in subscriptions)
            {
                if (s.Thread == ThreadOption.BackgroundThread)
                    Task.Run(() => s.Action(payload));
                else if (s.Thread == ThreadOption.UIThread && SynchronizationContext != null)
                    SynchronizationContext.Post(_ => s.Action(payload), null);
                else
                    s.Action(payload);
            }
        }
    }
}
