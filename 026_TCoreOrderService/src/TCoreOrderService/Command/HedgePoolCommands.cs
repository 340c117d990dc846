/*
 * Marker interface for hedge-pool commands, and the enum each command returns to identify itself.
 */
namespace TCoreOrderService.Command
{
    public interface HedgePoolCommand
    {
        HedgePoolCommandType CommandType { get; }
    }
    public enum HedgePoolCommandType
    {
        RemoveHedgePool,
        AddHedgePool,
        HedgePoolRequest,
    }
}
