/*
 * Internal marker interface for position commands and the enum of position operations, both
 * visible only inside this assembly.
 */
namespace TCoreOrderService
{
    interface PositionCommand
    {
        PositionCommandType CommandType { get; }
    }
    enum PositionCommandType
    {
        RemoveAccountPositions,
        AddAccountPosition,
        PositionRequest,
        AccountUpdate,
        UpdatePositionTracker,
        RemoveAccountCombPositions,
        AddAccountCombPosition,
    }

}
