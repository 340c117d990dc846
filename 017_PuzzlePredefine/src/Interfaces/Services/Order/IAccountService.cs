/*
 * Resolves a TradingAccount either from broker, account, exchange and SymbolType, or from a single
 * account key. It then answers two questions per symbol: a NoMarketTrans string and the allowed
 * time-in-force values. Each question has one overload taking a TradingAccount and one taking
 * broker and account ids.
 */
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IAccountService
    {
        TradingAccount GetTradingAccount(string brokerId, string accountId, string orderExchange, SymbolType symbolType);

        TradingAccount GetTradingAccount(string accountKey);

        string GetNoMarketTrans(TradingAccount tradingAccount, string symbol);

        string GetNoMarketTrans(string brokerId, string accountId, string symbol);

        string GetTimeInForce(TradingAccount tradingAccount, string symbol, int synthetic = 0);

        string GetTimeInForce(string brokerId, string accountId, string symbol, int synthetic = 0);

        /// <summary>
        /// Unlike the string overloads, this one also takes an OrderType and returns a
        /// List&lt;TimeInForce&gt;; synthetic defaults to 0.
        /// </summary>
        List<TimeInForce> GetTimeInForce(TradingAccount tradingAccount, string symbol, OrderType orderType, int synthetic = 0);

        List<TimeInForce> GetTimeInForce(string brokerId, string accountId, string symbol, OrderType orderType, int synthetic = 0);
    }
}
