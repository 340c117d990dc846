/*
 * A disposable sink whose single member, Feed, accepts any object.
 */
using System;

namespace Puzzle.Predefine.Interfaces.Infrastructure
{
    public interface IMassiveEventService : IDisposable
    {
        void Feed(object ev);
    }
}
