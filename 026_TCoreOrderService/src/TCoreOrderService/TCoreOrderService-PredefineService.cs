/*
 * Routes one message value by its runtime type. Reports and account, margin and hedge-pool
 * commands are wrapped in a typed store context, given a key and passed to _reportStore.Feed.
 * OrderData and SpreadOrderData skip the store and go straight to DoSendOrder or
 * DoSendSpreadOrder. The type tests run in order and the first match wins. A value of no listed
 * type, including null, falls through every test and is silently ignored. Any exception is logged
 * through _logManager and not rethrown.
 */
#region

using System;
using System.Collections.Generic;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Order;
using TCoreAPI;
using TCoreOrderService.Command;
using TCoreOrderService.Context;


#endregion

namespace TCoreOrderService
{
    /// <summary>
    /// Method implement for IOrderService
    /// </summary>
    public partial class TCoreOrderService
    {
        /// <summary>
        /// Process report message which send to a TMessageExchange object
        /// </summary>
        private void OnReportWorkSetTask(string key, object value,
            Dictionary<string, object> cache, Dictionary<string, object> shareCache)
        {
            // The whole dispatch is inside one try block, so a throwing ToChannelKey, Feed or send
            // call only drops this message and logs the error. Nothing reaches the caller that
            // delivered the message.
            try
            {
                // Each test uses "is", which is false for null, so a null value does nothing. The
                // specific report types are tested ahead of ExecutionReport. Keep that order so
                // that each one still reaches its own context type if the ExecutionReport test
                // would also match it.
                if (value is FilledReport)
                {
                    // The store key comes from the report itself, through ToChannelKey, and not
                    // from the key parameter.
                    var filledReportStoreContext =
                        new FilledReportStoreDataContext()
                        {
                            Key = (value as FilledReport).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(filledReportStoreContext);
                }
                else if (value is SpreadReport)
                {
                    var spreadReportStoreContext =
                        new SpreadReportStoreDataContext()
                        {
                            Key = (value as SpreadReport).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(spreadReportStoreContext);
                }
                else if (value is StrategyReport)
                {
                    var strategyReportStoreContext =
                        new StrategyReportStoreDataContext()
                        {
                            Key = ((ExecutionReport)(value as StrategyReport)).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(strategyReportStoreContext);
                }
                else if (value is ExecutionReport)
                {
                    // This is the general execution-report branch. It only catches execution
                    // reports that none of the more specific report tests above matched.
                    var executionReportStoreContext =
                        new ExecutionReportStoreDataContext()
                        {
                            Key = (value as ExecutionReport).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(executionReportStoreContext);
                }
                else if (value is AddAccountPositionCommand)
                {
                    var command = value as AddAccountPositionCommand;
                    // This is the first of six position and account command branches. Each of them
                    // uses the key parameter as given, instead of deriving a key from the value,
                    // and each wraps the command in the same PositionCommandStoreContext type.
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is RemoveAccountPositionsCommand)
                {
                    var command = value as RemoveAccountPositionsCommand;
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is AddAccountCombPositionCommand)
                {
                    var command = value as AddAccountCombPositionCommand;
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is RemoveAccountCombPositionsCommand)
                {
                    var command = value as RemoveAccountCombPositionsCommand;
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is AccountUpdateCommand)
                {
                    // Account updates share the position command context rather than having a
                    // context type of their own.
                    var command = value as AccountUpdateCommand;
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is UpdatePositionTrackerCommand)
                {
                    var command = value as UpdatePositionTrackerCommand;
                    _reportStore.Feed(new PositionCommandStoreContext()
                    {
                        Key = key,
                        Value = command
                    });
                }
                else if (value is OrderData)
                {
                    // Orders are sent immediately and not stored. The cache and shareCache
                    // arguments are unused on every path of this method.
                    DoSendOrder(value as OrderData);
                }
                else if (value is SpreadOrderData)
                {
                    // Spread orders follow the same direct-send path as plain orders, through
                    // their own send method.
                    DoSendSpreadOrder(value as SpreadOrderData);
                }
                else if (value is AddAccountMarginCommand)
                {
                    var command = value as AddAccountMarginCommand;
                    // The key comes from the command's Margin member. If Margin is null, reading
                    // it throws, and the catch below logs the failure, so nothing is fed.
                    _reportStore.Feed(new MarginCommandStoreContext()
                    {
                        Key = command.Margin.ToChannelKey(),
                        Value = command
                    });
                }
                else if (value is AddHedgePoolCommand)
                {
                    var command = value as AddHedgePoolCommand;
                    // The hedge pool command is keyed by its pool's ReportID instead of a channel
                    // key. A null HedgePool ends up in the catch in the same way.
                    _reportStore.Feed(new HedgePoolCommandStoreContext()
                    {
                        Key = command.HedgePool.ReportID,
                        Value = command
                    });
                }
                else if (value is ExerciseData)
                {
                    // Exercise, combination report, closed position and lock report data are all
                    // handled alike. Each gets its own context type, keyed by the value's
                    // ToChannelKey.
                    var exerciseDataStoreContext =
                        new ExerciseDataStoreDataContext()
                        {
                            Key = (value as ExerciseData).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(exerciseDataStoreContext);
                }
                else if (value is CombReportData)
                {
                    var combReportDataStoreContext =
                        new CombReportDataStoreDataContext()
                        {
                            Key = (value as CombReportData).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(combReportDataStoreContext);
                }
                else if (value is ClosedPositionData)
                {
                    var closedPositionDataStoreContext =
                        new ClosedPositionDataStoreDataContext()
                        {
                            Key = (value as ClosedPositionData).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(closedPositionDataStoreContext);
                }
                else if (value is LockReportData)
                {
                    // The lock report is the last recognised type. Anything that fails every test
                    // above is neither stored nor sent.
                    var lockReportDataStoreContext =
                        new LockReportDataStoreDataContext()
                        {
                            Key = (value as LockReportData).ToChannelKey(),
                            Value = value
                        };
                    _reportStore.Feed(lockReportDataStoreContext);
                }
            }
            catch (Exception e)
            {
                // The exception is logged with this service as the source and is not rethrown.
                _logManager.Error(this, e);
            }
        }
    }
}
