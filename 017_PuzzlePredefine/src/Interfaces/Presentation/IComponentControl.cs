/*
 * Exposes a read-only Guid and a LinkChannelEnum for one control.
 */
using System;
using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Interfaces.Presentation
{
    ///为了使 控制项 1对1
    public interface IComponentControl
    {
        Guid CombineGUID { get; }
        LinkChannelEnum LinkChannel { get; }
    }
}
