using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Infrastructure;
using System;
using System.Collections.Generic;

namespace Puzzle.Interfaces.Infrastructure
{
    /// <summary>One named channel: what is published reaches every subscriber.</summary>
    public interface IEventPlatform
    {
        void Publish(object payload);

        /// <summary>Publishes a bare signal (a null payload).</summary>
        void Publish();

        void Subscribe(Action<object> action);

        void Unsubscribe(Action<object> action);
    }

    /// <summary>
    /// Hands out the event platform of a channel; the same name gives the same platform.
    /// </summary>
    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform(string channelName);

        IEventPlatform FetchEventPlatform(EventPlatformChannelEnum channel);
    }

    /// <summary>
    /// A work queue of its own: each fed event (EPDedicatedEventBase) is handed to the task
    /// registered for its type, with that task's cache and a cache shared by all its tasks.
    /// </summary>
    public interface IDedicatedEventService : IMassiveEventService
    {
        IDedicatedEventService AddTask(string taskName, Type eventType,
            Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task);
    }

    public interface IDedicatedEventServiceFactory
    {
        IDedicatedEventService FetchDedicatedEventService(string handleName);

        IDedicatedEventService FetchDedicatedEventService(string handleName, int numOfActor);

        void DestroyDedicatedEventService(string handleName);
    }
}
