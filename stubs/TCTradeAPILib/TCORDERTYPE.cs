// Stand-in for the trading core's trade constants library (TCTradeAPILib): the order types
// callers name (the same codes as the trade client: 2 limit, 4 stop limit).
namespace TCTradeAPILib
{
    public enum TCORDERTYPE { TCORDTYPE_LIMIT = 2, TCORDTYPE_STOPLIMIT = 4 }
}
