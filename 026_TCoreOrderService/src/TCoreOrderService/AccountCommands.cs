using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace TCoreOrderService
{
    #region Position commands
    /// <summary>A position to store and announce; isLast marks the last one of a batch.</summary>
    class AddAccountPositionCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.AddAccountPosition; } }
        public Position Position { get; set; }
        public bool isLast { get; set; }
    }

    class AddAccountCombPositionCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.AddAccountCombPosition; } }
        public Position Position { get; set; }
        public bool isLast { get; set; }
    }

    /// <summary>
    /// Drops an account's positions, all of them or those of Symbols. PositionType 0 is the
    /// account's own positions (PositionType.OrgPos), 1 the group account's (AggrPos).
    /// </summary>
    class RemoveAccountPositionsCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.RemoveAccountPositions; } }
        public string Exchange { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string AccountID { get; set; } = string.Empty;
        public int PositionType { get; set; }
        public List<string> Symbols { get; set; }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }
    }

    class RemoveAccountCombPositionsCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.RemoveAccountCombPositions; } }
        public string Exchange { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string AccountID { get; set; } = string.Empty;
        public List<string> Symbols { get; set; }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }
    }

    /// <summary>An account was added or dropped: the account list is announced again.</summary>
    class AccountUpdateCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.AccountUpdate; } }
        public string BrokerID { get; set; }
        public string AccountID { get; set; }
    }

    /// <summary>The position tracker's data ("|"-joined JSON rows) to sum up per underlying.</summary>
    class UpdatePositionTrackerCommand : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.UpdatePositionTracker; } }
        public string posTrackerData { get; set; }
    }

    /// <summary>
    /// Asks for the stored positions of an account (all accounts when no broker and account are
    /// given). PositionType 0 own positions, 1 group account, 2 strategy, 3 spread.
    /// </summary>
    class PositionRequestCommand : PositionRequest
    {
    }

    /// <summary>The same query for the multi-leg (combination) positions.</summary>
    class CombPositionRequestCommand : PositionRequest
    {
    }

    abstract class PositionRequest : PositionCommand
    {
        public PositionCommandType CommandType { get { return PositionCommandType.PositionRequest; } }
        public string Exchange { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string AccountID { get; set; } = string.Empty;
        public HashSet<string> Symbols { get; set; }
        public int PositionType { get; set; }
        public string TxID { get; set; }

        public string ToChannelKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, "", BrokerID, AccountID);
        }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }
    }
    #endregion

    #region Margin commands
    /// <summary>A margin record from the trade API, stored or handed to a waiting query.</summary>
    public class AddAccountMarginCommand : MarginCommand
    {
        public MarginCommandType CommandType { get { return MarginCommandType.AddAccountMargin; } }
        public BalanceMargin Margin { get; set; }
    }

    /// <summary>
    /// MarginRequest replays the stored margins; MarginQuery asks the trade API and hands the
    /// answer to Callback once.
    /// </summary>
    public class MarginRequestCommand : MarginCommand
    {
        public MarginCommandType CommandType { get; set; }
        public string BrokerID { get; set; } = string.Empty;
        public string AccountID { get; set; } = string.Empty;
        public string TxID { get; set; }
        public Action<object> Callback { get; set; }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>The key BalanceMargin.ToAccountKey gives: "BrokerID-AccountID".</summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }
    }
    #endregion

    #region Report requests
    /// <summary>
    /// Asks the report store for the reports of an account (all accounts when none is given),
    /// filtered by SymbolType and Symbols; Callback, where given, receives the result.
    /// </summary>
    public class ReportRequest
    {
        public ReportCommand Command { get; set; }
        public string Exchange { get; set; } = string.Empty;
        public SymbolType SymbolType { get; set; } = SymbolType.Unknow;
        public string BrokerID { get; set; } = string.Empty;
        public string Account { get; set; } = string.Empty;
        public HashSet<string> Symbols { get; set; }
        public string TxID { get; set; }
        public Action<object> Callback { get; set; }
        public string StrategyGuid { get; set; }
        public string OrderGuid { get; set; }

        public string ToChannelKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, "", BrokerID, Account);
        }

        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, Account);
        }

        /// <summary>True for null, empty, or the key of no exchange, broker and account.</summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            return string.IsNullOrEmpty(accountKey) || accountKey.Equals(PuzzleConstant.EmptyAccountKey);
        }
    }

    /// <summary>
    /// Base of the queries for the data kept per "BrokerID-Account" (exercise, combination,
    /// closed-position and lock reports).
    /// </summary>
    public abstract class AccountDataRequest
    {
        public string BrokerID { get; set; } = string.Empty;
        public string Account { get; set; } = string.Empty;
        public string TxID { get; set; }

        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, Account);
        }

        /// <summary>True for null, empty, or "-" (no broker and no account).</summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            return string.IsNullOrEmpty(accountKey) || accountKey.Equals("-");
        }
    }

    public class ExerciseRequest : AccountDataRequest
    {
        public ExerciseCommand Command { get; set; }
    }

    public class CombReportRequest : AccountDataRequest
    {
        public CombReportCommand Command { get; set; }
    }

    public class ClosedPositionRequest : AccountDataRequest
    {
        public ClosedPositionCommand Command { get; set; }
    }

    public class LockReportRequest : AccountDataRequest
    {
        public LockReportCommand Command { get; set; }
    }
    #endregion
}
