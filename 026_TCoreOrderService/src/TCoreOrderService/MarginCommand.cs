/*
 * Public marker interface for margin commands, with the enum naming each margin operation.
 */
namespace TCoreOrderService
{
    public interface MarginCommand
    {
        MarginCommandType CommandType { get; }
    }
    public enum MarginCommandType
    {
        RemoveAccountMargins,
        AddAccountMargin,
        MarginRequest,
        MarginQuery
    }
}
