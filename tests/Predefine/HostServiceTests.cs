/*
 * Exercises the host's two messaging factories. One hands out publish/subscribe channels by name.
 * The other hands out dedicated event services that pass each fed event to the task registered for
 * its type. A channel fetched by enum value and one fetched by the matching string are expected to
 * be the same channel.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Infrastructure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Xunit;

namespace Tests.Predefine
{
    public class HostServiceTests
    {
        /// <summary>
        /// A minimal concrete event with settable key, value and task, used as the registered event
        /// type.
        /// </summary>
        class ReportContext : EPDedicatedEventBase
        {
            public override string Key { get; set; }
            public override object Value { get; set; }
            public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
        }

        /// <summary>
        /// Derives from the registered type, yet the test expects its events not to reach
        /// ReportContext's task, so matching is by exact type.
        /// </summary>
        class OtherContext : ReportContext
        {
        }

        [Fact]
        public void ChannelMessagesReachSubscribersOfThatChannel()
        {
            var factory = new EventPlatformFactory();
            var got = new List<object>();
            Action<object> handler = got.Add;

            // Publishing "A" reaches the handler only if the enum and the string "SymbolSelected"
            // resolve to one channel. "B" on another channel and "C" after unsubscribing must not
            // arrive.
            factory.FetchEventPlatform(EventPlatformChannelEnum.SymbolSelected).Subscribe(handler);
            factory.FetchEventPlatform("SymbolSelected").Publish("A");
            factory.FetchEventPlatform("other").Publish("B");
            factory.FetchEventPlatform(EventPlatformChannelEnum.SymbolSelected).Unsubscribe(handler);
            factory.FetchEventPlatform("SymbolSelected").Publish("C");

            Assert.Equal(new object[] { "A" }, got);
        }

        [Fact]
        public void FedEventsGoInOrderToTheTaskOfTheirType()
        {
            var factory = new DedicatedEventServiceFactory();
            var handled = new BlockingCollection<string>();
            IDedicatedEventService service = factory.FetchDedicatedEventService("orders");
            // The task gets the event's key and value plus two dictionaries. The counts 1 and then
            // 2 show that the cache dictionary persists between calls of this task.
            service.AddTask("reports", typeof(ReportContext), (key, value, cache, share) =>
            {
                cache[key] = value;
                handled.Add(key + "=" + value + "/" + cache.Count);
            });

            service.Feed(new ReportContext { Key = "r1", Value = 1 });
            service.Feed(new OtherContext { Key = "x", Value = 0 });
            service.Feed(new ReportContext { Key = "r2", Value = 2 });

            // Events are handled off the test thread, so results pass through a BlockingCollection
            // with each wait capped at 5 seconds.
            Assert.True(handled.TryTake(out string first, 5000));
            Assert.True(handled.TryTake(out string second, 5000));
            Assert.Equal("r1=1/1", first);
            Assert.Equal("r2=2/2", second);
            // Fetching the same name again, with an extra argument of 1, must return the existing
            // instance. Destroying it afterwards releases the service.
            Assert.Same(service, factory.FetchDedicatedEventService("orders", 1));
            factory.DestroyDedicatedEventService("orders");
        }
    }
}
