/*
 * Hands out one publish/subscribe channel per name, made on first request, so every caller using
 * the same name or enum member shares one set of subscribers. Enum channels are found by member
 * name; aliases such as 市場頻道 and ExchangeInfoSelected share a value and so share a platform.
 */
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using System;
using System.Collections.Concurrent;

namespace Puzzle.Predefine.Infrastructure
{
    /// <summary>
    /// The program's event platforms: one per channel name, each a publish/subscribe event that
    /// delivers on the publisher's thread.
    /// </summary>
    public class EventPlatformFactory : IEventPlatformFactory
    {
        readonly ConcurrentDictionary<string, EventPlatform> _platforms = new ConcurrentDictionary<string, EventPlatform>();

        public IEventPlatform FetchEventPlatform(string channelName)
        {
            // Under a race GetOrAdd may run the maker twice, but only one platform is stored and
            // returned to every caller.
            return _platforms.GetOrAdd(channelName, _ => new EventPlatform());
        }

        public IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel)
        {
            return FetchEventPlatform(channel.ToString());
        }

        class EventPlatform : IEventPlatform
        {
            readonly PubSubEvent<object> _event = new PubSubEvent<object>();

            public void Publish(object payload) => _event.Publish(payload);

            public void Publish() => _event.Publish(null);

            public void Subscribe(Action<object> action) => _event.Subscribe(action);

            public void Unsubscribe(Action<object> action) => _event.Unsubscribe(action);
        }
    }
}
