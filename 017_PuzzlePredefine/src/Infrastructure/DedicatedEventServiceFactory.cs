/*
 * Keeps named event services, each a blocking queue drained by its own background worker threads.
 * A caller fetches a service by name, registers one task per event type with AddTask, then feeds
 * events. Each worker takes the next event and, when an EPDedicatedEventBase has a task for its
 * exact type, calls that task with the event's key and value.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Infrastructure;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Puzzle.Predefine.Infrastructure
{
    /// <summary>
    /// The program's dedicated event services, by name. Each service has its own worker
    /// thread(s): a fed EPDedicatedEventBase goes to the task registered for its type, with the
    /// task's own cache and a cache that the service's tasks share. With one worker (the default)
    /// events are handled in the order they were fed.
    /// </summary>
    public class DedicatedEventServiceFactory : IDedicatedEventServiceFactory
    {
        readonly ConcurrentDictionary<string, DedicatedEventService> _services = new ConcurrentDictionary<string, DedicatedEventService>();

        public IDedicatedEventService FetchDedicatedEventService(string handleName)
        {
            return FetchDedicatedEventService(handleName, 1);
        }

        public IDedicatedEventService FetchDedicatedEventService(string handleName, int numOfActor)
        {
            // A name already present returns the existing service, so numOfActor counts only on
            // the first fetch; a count of 0 or less still gets one worker.
            return _services.GetOrAdd(handleName, _ => new DedicatedEventService(handleName, Math.Max(1, numOfActor)));
        }

        /// <summary>Stops the named service; events not yet handled are dropped.</summary>
        public void DestroyDedicatedEventService(string handleName)
        {
            // Removed before disposal, so a later fetch of the same name builds a fresh service
            // with no tasks.
            if (_services.TryRemove(handleName, out DedicatedEventService service))
                service.Dispose();
        }

        class DedicatedEventService : IDedicatedEventService
        {
            class Entry
            {
                public Action<string, object, Dictionary<string, object>, Dictionary<string, object>> Task;
                public Dictionary<string, object> Cache = new Dictionary<string, object>();
            }

            readonly BlockingCollection<object> _queue = new BlockingCollection<object>();
            readonly ConcurrentDictionary<Type, Entry> _tasks = new ConcurrentDictionary<Type, Entry>();
            readonly Dictionary<string, object> _shareCache = new Dictionary<string, object>();
            readonly CancellationTokenSource _stop = new CancellationTokenSource();

            public DedicatedEventService(string name, int numOfActor)
            {
                for (int i = 0; i < numOfActor; i++)
                    new Thread(Run) { IsBackground = true, Name = name }.Start();
            }

            public IDedicatedEventService AddTask(string taskName, Type eventType,
                Action<string, object, Dictionary<string, object>, Dictionary<string, object>> task)
            {
                // Registering a type again replaces its entry, so that task restarts with an empty
                // cache of its own.
                _tasks[eventType] = new Entry { Task = task };
                return this;
            }

            public void Feed(object ev)
            {
                // After Dispose the queue is marked complete and Add would throw, so such feeds
                // are skipped.
                if (!_queue.IsAddingCompleted)
                    _queue.Add(ev);
            }

            void Run()
            {
                try
                {
                    foreach (object ev in _queue.GetConsumingEnumerable(_stop.Token))
                    {
                        // The lookup uses the exact runtime type: an event of a derived type with
                        // no task of its own, or any other object, is taken and ignored.
                        if (ev is EPDedicatedEventBase e && _tasks.TryGetValue(ev.GetType(), out Entry entry))
                            entry.Task(e.Key, e.Value, entry.Cache, _shareCache);
                    }
                }
                catch (OperationCanceledException)
                {
                }
            }

            public void Dispose()
            {
                _queue.CompleteAdding();
                // Cancelling makes each worker's consuming loop throw OperationCanceledException,
                // which Run catches, so the workers end even with events still queued.
                _stop.Cancel();
            }
        }
    }
}
