/*
 * IHeirarchyEventService extends IMassiveEventService, so it takes events through the inherited
 * Feed. It registers delegates by event Type in three kinds: root tasks, sub-group tasks that
 * return lists of child-to-parent events together with a handler for those, and step tasks. Every
 * registration method returns the service, so calls can be chained. IHeirarchyEventServiceFactory
 * hands out services by handle name and destroys them by the same name.
 */
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    /// <summary>
    /// This service dedicated to transmitt the channel-based event through Service oriented class.
    /// </summary>
    public interface IHeirarchyEventService : IMassiveEventService, IDisposable
    {
        #region - Inspect methods :

        /// <summary>
        /// GroupName and OnError are read-only here; OnError has the same Action&lt;string&gt; type
        /// that the factory overloads accept.
        /// </summary>
        string GroupName { get; }

        Action<string> OnError { get; }

        #endregion none

        #region - Root service related methods :

        // Add task for current service only
        IHeirarchyEventService AddTask(Type eventType, Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> heirarchyTask);

        // Remove task for current service only
        IHeirarchyEventService DelTask(Type eventType, Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> heirarchyTask);

        // Allocate multithread into subservice
        IHeirarchyEventService AllocateSubService(string subGroupName, int numOfActor);

        // Add subservice kernel
        IHeirarchyEventService AddSubTask(string subGroupName, Type eventType,
                                            Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> heirarchySubTask,
                                            Type childToParentEventType,
                                            Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> childToParentTask);

        // Remove subservice kernel
        IHeirarchyEventService DelSubTask(string subGroupName, Type eventType,
                                            Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> heirarchySubTask,
                                            Type childToParentEventType,
                                            Action<EPHeirarchyEventBase, Dictionary<string, object>, Dictionary<string, object>> childToParentTask);

        // Remove all root and sub service
        IHeirarchyEventService DeleteAll();

        /// <summary>
        /// Step tasks take a string first instead of an event object, followed by the same two
        /// Dictionary&lt;string, object&gt; arguments that the other tasks receive.
        /// </summary>
        IHeirarchyEventService RegisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        IHeirarchyEventService UnregisterStepTask(Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        /// <summary>
        /// The sub-group variants take the same subGroupName that AllocateSubService and AddSubTask
        /// use.
        /// </summary>
        IHeirarchyEventService RegisterSubStepTask(string subGroupName, Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        IHeirarchyEventService UnregisterSubStepTask(string subGroupName, Action<string, Dictionary<string, object>, Dictionary<string, object>> stepTask);

        /// <summary>
        /// Takes no arguments, unlike the Unregister methods above, which each take a delegate.
        /// </summary>
        IHeirarchyEventService UnregisterAllStepTask();

        #endregion none
    }

    /// <summary>
    /// This service allow client to fetch outside IEventPlatform byEvent type + channel ID.
    /// Obviously this kind of design is intend to reduce the risk of using static class.
    /// </summary>
    public interface IHeirarchyEventServiceFactory
    {
        /// <summary>
        /// The generic overloads constrain T to IHeirarchyEventService but still return the
        /// interface type, so a caller must cast to reach members of T.
        /// </summary>
        IHeirarchyEventService FetchHeirarchyEventService<T>(string handleName, EPHeirarchyServiceRegArgs args) where T : IHeirarchyEventService;
        IHeirarchyEventService FetchHeirarchyEventService<T>(string handleName, EPHeirarchyServiceRegArgs args, Action<string> OnError) where T : IHeirarchyEventService;

        IHeirarchyEventService FetchHeirarchyEventService(string handleName, EPHeirarchyServiceRegArgs args);
        IHeirarchyEventService FetchHeirarchyEventService(string handleName, EPHeirarchyServiceRegArgs args, Action<string> OnError);

        /// <summary>
        /// The overloads differ by whether they take EPHeirarchyServiceRegArgs and an OnError
        /// callback; this pair takes only the handle name.
        /// </summary>
        IHeirarchyEventService FetchHeirarchyEventService(string handleName);
        IHeirarchyEventService FetchHeirarchyEventService(string handleName, Action<string> OnError);

        /// <summary>
        /// Takes the same handleName string that the Fetch overloads use.
        /// </summary>
        void DestroyHeirarchyEventService(string handleName);
    }
}
