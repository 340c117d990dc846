/*
 * Contract for a named task runner: start with delay and interval, attach or detach callbacks,
 * stop.
 */
using System;

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IBackGroundService
    {
        string HandlerName { get; }
        void StartTask(double initDelay, double interval);
        void AttachTask(Action<object> bgTask);
        void DetachTask(Action<object> bgTask);
        void StopTask();
    }
}
