/*
 * Reads and assigns a Guid that identifies an object's channel.
 */
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IChannelObject
    {
        Guid GetChannelId();

        void SetChannelId(Guid guid);
    }
}
