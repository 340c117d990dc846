/*
 * Tests for the order service's keys, records and symbol codes, and for some of its private jobs.
 * The record tests check the account key "(exchange)broker-account", the position key, the
 * empty-account checks used for all-account queries, and partial position updates. The service
 * tests build TCoreOrderService without running its constructor. NewService fills only its
 * concrete collection fields, its ReaderWriterLock fields and its static log manager. Call and
 * direct reflection then invoke private methods on that bare instance and inspect its stores.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreOrderService;
using TCoreOrderService.Command;
using Tests.TCoreQuoteService;
using Xunit;

namespace Tests.TCoreOrderService
{
    // The service class itself reads application resources (WPF) when its type is initialised,
    // so these cover the keys, records and codes its jobs rest on.
    public class OrderServiceTests
    {
        [Fact]
        public void PositionsAreKeptAndLookedUpUnderOneAccountKey()
        {
            var position = new Position { Exchange = "TWF", BrokerID = "B", AccountID = "A", Symbol = "TC.F.TWF.TXF.202706" };
            // Close-all and the stock sell volume look positions up by the symbol's exchange part.
            Assert.Equal(string.Format(PuzzleConstant.AccountKeyFormat, "TC.F.TWF.TXF.202706".Split('.')[2], "B", "A"), position.ToAccountKey());
            // The exchange in the account key matches the symbol's third dot part, TWF, which is
            // what the close-all and stock sell lookups rely on.
            Assert.Equal("(TWF)B-A", position.ToAccountKey());
            Assert.Equal("(TWF)B-A", new RemoveHedgePoolCommand { Exchange = "TWF", BrokerID = "B", AccountID = "A" }.ToAccountKey());
            // The position key is broker-account-symbol. A multi-leg position adds ",OptCombID",
            // so legs of different combinations stay apart.
            Assert.Equal("B-A-TC.F.TWF.TXF.202706", position.ToPositionKey());
            position.IsMultiLegs = true;
            position.OptCombID = "7";
            Assert.Equal("B-A-TC.F.TWF.TXF.202706,7", position.ToPositionKey());
        }

        [Fact]
        public void AQueryWithoutAnAccountIsAQueryForAllAccounts()
        {
            // A request with no broker or account gives a key the check treats as all accounts.
            // For HedgePoolRequestCommand, a null key counts as all accounts too.
            Assert.True(ReportRequest.IsEmptyAccountAccountKey(new ReportRequest().ToAccountKey()));
            Assert.True(ReportRequest.IsEmptyAccountAccountKey(new Position().ToAccountKey()));
            Assert.False(ReportRequest.IsEmptyAccountAccountKey(new ReportRequest { BrokerID = "B", Account = "A" }.ToAccountKey()));
            Assert.True(HedgePoolRequestCommand.IsEmptyAccountAccountKey(new HedgePoolRequestCommand().ToAccountKey()));
            Assert.True(HedgePoolRequestCommand.IsEmptyAccountAccountKey(null));
            Assert.False(HedgePoolRequestCommand.IsEmptyAccountAccountKey(new HedgePoolRequestCommand { BrokerID = "B", AccountID = "A" }.ToAccountKey()));
            Assert.True(ExerciseRequest.IsEmptyAccountAccountKey(new ExerciseRequest().ToAccountKey()));
            // ExerciseData and ExerciseRequest build the same key from the same broker and
            // account.
            Assert.Equal(new ExerciseData { BrokerID = "B", Account = "A" }.ToAccountKey(), new ExerciseRequest { BrokerID = "B", Account = "A" }.ToAccountKey());
        }

        [Fact]
        public void APositionReportUpdatesOnlyThePartsItMarks()
        {
            var kept = new Position { Key = "k", SumLongQty = 3, PnL = 5m, DDeltaString = "1.00" };
            // bRtUpdate copies only the quantity part: SumLongQty becomes 4 while PnL stays 5.
            kept.update(new Position { Key = "k", bRtUpdate = true, SumLongQty = 4 });
            Assert.Equal(4, kept.SumLongQty);
            Assert.Equal(5m, kept.PnL);
            // bGreeksUpdate copies PnL and DDeltaString but leaves the quantity at 4.
            kept.update(new Position { Key = "k", bGreeksUpdate = true, PnL = 6m, DDeltaString = "2.00" });
            Assert.Equal(4, kept.SumLongQty);
            Assert.Equal(6m, kept.PnL);
            Assert.Equal("2.00", kept.DDeltaString);
            // Group, strategy and spread positions mark neither part and are taken whole.
            kept.update(new Position { Key = "k", SumLongQty = 1, PnL = 0m });
            Assert.Equal(1, kept.SumLongQty);
            Assert.Equal(0m, kept.PnL);
        }

        [Fact]
        public void SymbolKindsAndSubscribedTopics()
        {
            // The kind is read from the second dot part: F is a future, O an option and S a stock.
            // A bare code without dots gives None.
            Assert.Equal(SymbolType.Future, new SimpleTCSymbol("TC.F.TWF.TXF.202706").SymbolType);
            Assert.Equal(SymbolType.Option, new SimpleTCSymbol("TC.O.TWF.TXO.202706.C.23000").SymbolType);
            Assert.Equal(SymbolType.Stock, new SimpleTCSymbol("TC.S.TWSE.2330").SymbolType);
            Assert.Equal(SymbolType.None, new SimpleTCSymbol("2330").SymbolType);
            List<string> topics = TCoreTopicName.Subscirbe.AllSubTopicName;
            // Exactly seven topics are subscribed. The test checks two that are in the list and
            // one execute topic that is not.
            Assert.Equal(7, topics.Count);
            Assert.Contains(TCoreTopicName.ReturnTopic.C_ReturnUsedMargin, topics);
            Assert.Contains(TCoreTopicName.Publish_Query.C_ProcessMessageService, topics);
            Assert.DoesNotContain(TCoreTopicName.Publish_Execute.C_TradeUsedMargin, topics);
        }

        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;

        // Its constructor starts workers and resolves host services; the stores and locks are all
        // these jobs need.
        private static global::TCoreOrderService.TCoreOrderService NewService()
        {
            var t = typeof(global::TCoreOrderService.TCoreOrderService);
            var svc = (global::TCoreOrderService.TCoreOrderService)RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in t.GetFields(Private))
                if ((f.FieldType.Namespace.StartsWith("System.Collections") && !f.FieldType.IsInterface) || f.FieldType == typeof(ReaderWriterLock))
                    f.SetValue(svc, Activator.CreateInstance(f.FieldType));
            // _logManager is static, so this fake logger is shared by every instance NewService
            // builds.
            t.GetField("_logManager", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Fake.Of<ICommonLogs>());
            return svc;
        }

        /// <summary>
        /// Finds the command type by name in the service's assembly and fills Exchange TWF, broker
        /// B and the account. PositionType is set only when the value is 0 or more. It then invokes
        /// the named private method with the command.
        /// </summary>
        private static void Call(object svc, string method, string command, string account, int positionType = -1)
        {
            Type type = svc.GetType().Assembly.GetType("TCoreOrderService." + command);
            object cmd = Activator.CreateInstance(type);
            type.GetProperty("Exchange").SetValue(cmd, "TWF");
            type.GetProperty("BrokerID").SetValue(cmd, "B");
            type.GetProperty("AccountID").SetValue(cmd, account);
            if (positionType >= 0) type.GetProperty("PositionType").SetValue(cmd, positionType);
            svc.GetType().GetMethod(method, Private).Invoke(svc, new[] { cmd });
        }

        [Fact]
        public void ClearingAnAccountsPositionsKeepsOtherAccountsWhoseIdStartsAlike()
        {
            var svc = NewService();
            foreach (string store in new[] { "_positions", "_grpacctpositions" })
            {
                var positions = (ConcurrentDictionary<string, Dictionary<string, Position>>)svc.GetType().GetField(store, Private).GetValue(svc);
                // Accounts 12 and 123 give the keys "(TWF)B-12" and "(TWF)B-123". A prefix match
                // on B-12 would wrongly remove both.
                positions["(TWF)B-12"] = new Dictionary<string, Position>();
                positions["(TWF)B-123"] = new Dictionary<string, Position>();
            }
            Call(svc, "RemovePositions", "RemoveAccountPositionsCommand", "12", (int)PositionType.OrgPos);
            // Clearing with both position types covers both stores; afterwards only account 123
            // may remain in each.
            Call(svc, "RemovePositions", "RemoveAccountPositionsCommand", "12", (int)PositionType.AggrPos);
            foreach (string store in new[] { "_positions", "_grpacctpositions" })
                Assert.Equal(new[] { "(TWF)B-123" }, ((ConcurrentDictionary<string, Dictionary<string, Position>>)svc.GetType().GetField(store, Private).GetValue(svc)).Keys);

            var comb = (ConcurrentDictionary<string, Dictionary<string, Position>>)svc.GetType().GetField("_positions", Private).GetValue(svc);
            // Account 1's key is also a prefix of 123's key. The comb removal must take only the
            // exact key.
            comb["(TWF)B-1"] = new Dictionary<string, Position>();
            Call(svc, "RemoveCombPositions", "RemoveAccountCombPositionsCommand", "1");
            Assert.Equal(new[] { "(TWF)B-123" }, comb.Keys);
        }

        [Fact]
        public void AnAccountStaysFoundForOrdersAfterARepeatedAccountUpdate()
        {
            var svc = NewService();
            MethodInfo update = svc.GetType().GetMethod("UpdateTradingAccount", Private);
            for (int n = 0; n < 2; n++)
            {
                var account = new TradingAccount { BrokerId = "B", AccountId = "A", OrderExchange = "TWF" };
                account.SymbolTypeHashSet.Add(SymbolType.Future);
                // The same account is passed in a second time. The lookup must still find it by
                // broker, account, exchange and symbol type after the repeat.
                update.Invoke(svc, new object[] { new List<TradingAccount> { account }, null, new List<TradingAccount>(), false });
                Assert.NotNull(svc.GetTradingAccount("B", "A", "TWF", SymbolType.Future));
            }
        }

        [Fact]
        public void AReportWithoutAKeyIsSkippedQuietly()
        {
            var svc = NewService();
            // An exception inside either method would reach the test wrapped in
            // TargetInvocationException and fail it. Afterwards the execution store must stay
            // empty.
            svc.GetType().GetMethod("StoreExecutionReport", Private).Invoke(svc, new object[] { new ExecutionReport() });
            svc.GetType().GetMethod("StoreSpreadReport", Private).Invoke(svc, new object[] { new SpreadReport() });
            Assert.Empty((ConcurrentDictionary<string, ExecutionReport>)svc.GetType().GetField("_executionReport_all", Private).GetValue(svc));
        }
    }
}
