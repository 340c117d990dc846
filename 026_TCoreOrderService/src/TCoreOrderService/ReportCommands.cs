/*
 * Enums naming the request kinds for order-service reports; apart from ReportCommand, each has a
 * single member.
 */
namespace TCoreOrderService
{
    public enum ReportCommand
    {
        FilledReportRequest,
        ExecutionReportRequest,
        ActvieReportRequest,
        StrategyReportRequest,
        SpreadReportRequest,
    }

    public enum ExerciseCommand
    {
        ExerciseDataRequest,
    }
    public enum LockReportCommand
    {
        LockReportDataRequest
    }
    public enum CombReportCommand
    {
        CombReportDataRequest
    }
    public enum ClosedPositionCommand
    {
        ClosedPositionDataRequest
    }
}
