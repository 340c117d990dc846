using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    /// <summary>Orders, reports and positions of the trading core.</summary>
    public interface IOrderService
    {
        event Action OnReportReset;

        /// <summary>The trading account list changed; GetTradingAccount gives the new one.</summary>
        event Action OnAccountUpdate;

        /// <summary>A report of an order: the report, its channel key and whether more follow.</summary>
        event Action<ExecutionReport, string, bool> OnExecutionReport;

        event Action<ExecutionReport, string, bool> OnQueryExecutionReport;

        event Action<Position, string, bool> OnPosition;

        /// <summary>Positions removed: exchange, broker, account and the position keys.</summary>
        event Action<string, string, string, List<string>> OnPositionRemove;

        List<TradingAccount> GetTradingAccount();

        void SendOrder(OrderData ordData);

        void CancelOrder(string reportID, string param = "");

        int CloseAllPosition(string brokerID, string account, string symbol, OrderType orderType = OrderType.Default, TimeInForce timeInForce = TimeInForce.Default, object objParam = null, List<string> list_sub_broker_acc = null, bool showCancelCloseWorkingMsg = true);

        void QueryExecutionReport(string exchange, SymbolType symbolType, string brokerId, string accountId, string txid);

        void QueryPosition(string exchange, string brokerId, string accountId, HashSet<string> symbols, string txid);
    }

    /// <summary>Hands out the program's one order service.</summary>
    public interface IOrderServiceFactory
    {
        IOrderService FetchOrderService();
    }

    /// <summary>A report record (order, fill, spread).</summary>
    public interface IReportTemplate
    {
    }

    /// <summary>A record that is a node in a tree of records of its type.</summary>
    public interface IHierarchyData<T>
    {
    }
}
