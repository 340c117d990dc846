/*
 * A dialog raises Closed and passes itself as the argument.
 */
using System;

namespace Puzzle.Predefine.Interfaces
{
    public interface IDialogView
    {
        event Action<IDialogView> Closed;
    }
}
