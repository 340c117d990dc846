/*
 * Extends ExecutionReport with child reports keyed by string. Both strategy totals are recomputed
 * on every read by summing the children's CumQty or LeavesQty, and their setters discard assigned
 * values.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class StrategyReport : ExecutionReport
    {
        /// <summary>
        /// 在基本报单基础上加 报盘ID
        /// </summary>
        public Dictionary<String, StrategyReport> AllReports = new Dictionary<string, StrategyReport>();

        /// <summary>
        /// 累计总数量
        /// </summary>
        public Int32 StrategyCumQty { get { int totalqty = 0; foreach (var onereport in this.AllReports.Values) { totalqty += onereport.CumQty; } return totalqty; } set { } }
        public Int32 StrategyLeavesQty { get { int totalqty = 0; foreach (var onereport in this.AllReports.Values) { totalqty += onereport.LeavesQty; } return totalqty; } set { } }

    }
}
