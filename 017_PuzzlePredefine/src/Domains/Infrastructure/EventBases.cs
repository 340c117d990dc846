using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Infrastructure
{
    /// <summary>
    /// An event fed to a dedicated event service (IDedicatedEventService.Feed): the service hands
    /// Key and Value to the task registered for the event's type.
    /// </summary>
    public abstract class EPDedicatedEventBase
    {
        public abstract string Key { get; set; }

        public abstract object Value { get; set; }

        public abstract Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    /// <summary>An event of a hierarchy event service (IHeirarchyEventService).</summary>
    public abstract class EPHeirarchyEventBase
    {
        public abstract string ParentKey { get; set; }

        public abstract object Value { get; set; }
    }

    /// <summary>An event handled by a sub group, whose task answers with events for the parent.</summary>
    public abstract class EPHeirarchySubEventBase : EPHeirarchyEventBase
    {
        public abstract string SubGroupName { get; set; }

        public abstract Func<EPHeirarchySubEventBase, Dictionary<string, object>, Dictionary<string, object>, List<EPHeirarchyChildToParentEventBase>> HeirarchySubTask { get; set; }

        public abstract EPHeirarchyChildToParentEventBase GenChildToParentEvent(object value, string parentKey = "");
    }

    /// <summary>The answer of a sub event, sent on to the parent group.</summary>
    public abstract class EPHeirarchyChildToParentEventBase : EPHeirarchyEventBase
    {
        protected EPHeirarchyChildToParentEventBase(EPHeirarchySubEventBase subEvent)
        {
            SubEvent = subEvent;
        }

        public EPHeirarchySubEventBase SubEvent { get; }
    }

    /// <summary>Registration arguments of a hierarchy event service.</summary>
    public class EPHeirarchyServiceRegArgs
    {
    }
}
