/*
 * Covers small domain rules of the shared Predefine library, using plain objects and no host
 * setup. The rules are trading session time windows, string-to-enum converters, and key strings
 * built from order and fill reports. They also include account identity and display text, creating
 * symbol records by kind, and JSON round trips of settings.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Func;
using System;
using System.Collections.Generic;
using Xunit;

namespace Tests.Predefine
{
    public class SessionTests
    {
        [Fact]
        public void DaySessionIncludesBothEnds()
        {
            // A day session from 8:45 to 13:45 with the first argument left at its default. Both
            // ends count as in session and one second past the close does not. A DateTime at the
            // close also counts, and IsInSessionLast is true only exactly at the close.
            var session = new Session(default, false, new TimeSpan(8, 45, 0), new TimeSpan(13, 45, 0));

            Assert.True(session.InSession(new TimeSpan(8, 45, 0)));
            Assert.True(session.InSession(new DateTime(2026, 1, 5, 13, 45, 0)));
            Assert.False(session.InSession(new TimeSpan(13, 45, 1)));
            Assert.True(session.IsInSessionLast(new TimeSpan(13, 45, 0)));
            Assert.False(session.IsInSessionLast(new TimeSpan(13, 44, 59)));
        }

        [Fact]
        public void OverDaySessionRunsPastMidnight()
        {
            // With the over-day flag the start, 15:00, is later than the end, 5:00, so the window
            // wraps past midnight. 23:30 and 4:59 are inside, 10:00 is outside, and 5:00 is the
            // last moment.
            var night = new Session(default, true, new TimeSpan(15, 0, 0), new TimeSpan(5, 0, 0));

            Assert.True(night.InSession(new TimeSpan(23, 30, 0)));
            Assert.True(night.InSession(new TimeSpan(4, 59, 0)));
            Assert.False(night.InSession(new TimeSpan(10, 0, 0)));
            Assert.True(night.IsInSessionLast(new TimeSpan(5, 0, 0)));
        }
    }

    public class EnumConvertTests
    {
        [Fact]
        public void MarketLettersCombineAsFlags()
        {
            // Each letter sets one flag: "S" gives Stock and "f" gives Futures. Split breaks the
            // combined value back into single flags, and an unknown letter yields Undefined.
            MarketsEnum markets = MarketsEnumConvert.GetEnum("Sf");

            Assert.Equal(MarketsEnum.Stock | MarketsEnum.Futures, markets);
            Assert.Equal(new HashSet<MarketsEnum> { MarketsEnum.Stock, MarketsEnum.Futures }, MarketsEnumConvert.Split(markets));
            Assert.Equal(MarketsEnum.Undefined, MarketsEnumConvert.GetEnum("x"));
        }

        [Fact]
        public void LanguageTagsMapToScript()
        {
            // "zh-HK" maps to Traditional, while "zh-CN" and even "en-US" map to Simplified.
            Assert.Equal(LanguageTypeEnum.Traditional, LanguageTypeEnumConvert.GetEnum("zh-HK"));
            Assert.Equal(LanguageTypeEnum.Simplified, LanguageTypeEnumConvert.GetEnum("zh-CN"));
            Assert.Equal(LanguageTypeEnum.Simplified, LanguageTypeEnumConvert.GetEnum("en-US"));
        }

        [Fact]
        public void UnknownExchangeIsUndefined()
        {
            Assert.Equal(ExchangesEnum.Undefined, ExchangesEnumConvert.GetEnum("NOWHERE"));
        }
    }

    public class ReportKeyTests
    {
        [Fact]
        public void FillKeyGivesItsOrderId()
        {
            // The order id is the part of the fill key before the hyphen. When nothing precedes
            // the hyphen, the whole key comes back unchanged.
            var fill = new FilledReport { Key = "A100-3" };
            Assert.Equal("A100", fill.ToExecutionReportKey());

            fill.Key = "-3";
            Assert.Equal("-3", fill.ToExecutionReportKey());
        }

        [Fact]
        public void OrderAndItsFillShareAccountAndChannelKeys()
        {
            // An order and a fill with the same exchange, symbol, broker and account give equal
            // account and channel keys, so either report finds the same account or channel. Only
            // the account differs in the last case, and that changes the key.
            var order = new ExecutionReport { Exchange = "TWF", Symbol = "TC.F.TWF.FITX.202601", BrokerID = "B1", Account = "A1" };
            var fill = new FilledReport { Exchange = "TWF", Symbol = "TC.F.TWF.FITX.202601", BrokerID = "B1", Account = "A1" };

            Assert.Equal(order.ToAccountKey(), fill.ToAccountKey());
            Assert.Equal(order.ToChannelKey(), fill.ToChannelKey());
            Assert.NotEqual(order.ToAccountKey(), new FilledReport { Exchange = "TWF", BrokerID = "B1", Account = "A2" }.ToAccountKey());
        }

        [Fact]
        public void GroupedOrderChannelIsSymbolAndGroup()
        {
            // When a group is set, the channel key is the symbol and the group joined by a hyphen.
            var order = new ExecutionReport { Symbol = "ABC", Group = "G1" };
            Assert.Equal("ABC-G1", order.ToChannelKey());
        }

        [Fact]
        public void PositionKeysDifferBySideAndEffect()
        {
            var fill = new FilledReport { Exchange = "TWF", Symbol = "S", BrokerID = "B", Account = "A" };

            // Side and effect both enter the position key. Buy with BUY and Open with New are
            // pairs of spellings that must give one key.
            Assert.NotEqual(fill.ToPositionKey(BSType.Buy, OpenCloseType.Open), fill.ToPositionKey(BSType.Sell, OpenCloseType.Open));
            // A spelling the order service uses keeps the same key.
            Assert.Equal(fill.ToPositionKey(BSType.Buy, OpenCloseType.Open), fill.ToPositionKey(BSType.BUY, OpenCloseType.New));
        }

        [Fact]
        public void SpreadOrderChannelKey()
        {
            // A spread order's channel key is symbol, broker and account joined by hyphens.
            var order = new SpreadOrderData { Symbol = "X", BrokerId = "B", AccountId = "A" };
            Assert.Equal("X-B-A", order.ToChannelKey());
        }
    }

    public class AccountTests
    {
        [Fact]
        public void AccountIdentityAndDisplayName()
        {
            // ToString joins broker and account id with a hyphen. The display name drops the id's
            // prefix up to the hyphen ("F-123" becomes "123"), then adds name and type in
            // parentheses.
            var account = new TradingAccount { BrokerId = "B", AccountId = "F-123", AccountName = "Name", DisplayAccountType = "Futures" };

            Assert.Equal("B-F-123", account.ToString());
            Assert.Equal("123 (Name) (Futures)", account.DisplayName);
        }

        [Fact]
        public void GroupAccountShowsIdAndType()
        {
            // The order service marks group accounts with several names; all are a group.
            var account = new TradingAccount { AccountId = "G1", AccountName = "N", DisplayAccountType = "Margin", AccountGroupType = AccountGroupType.GroupAccount };

            // A group account shows its id followed directly by the type in parentheses, without
            // the account name.
            Assert.Equal("G1(Margin)", account.DisplayName);
        }

        [Fact]
        public void UpdateCopiesIntoAnAccountWithUnsetFields()
        {
            // A known account without login id or order exchange takes the new values.
            var known = new TradingAccount { BrokerId = "B", AccountId = "A", AccountName = "N", BrokerName = "BN", AccountType = "F" };

            // update returns true here because it changed the known account by filling in the
            // login id and order exchange it lacked.
            Assert.True(known.update(new TradingAccount { BrokerId = "B", AccountId = "A", AccountName = "N", BrokerName = "BN", AccountType = "F", LoginId = "L", OrderExchange = "TWF" }));
            Assert.Equal("L", known.LoginId);
            Assert.Equal("TWF", known.OrderExchange);
        }
    }

    public class SymbolInfoTests
    {
        [Fact]
        public void KindMakesItsRecord()
        {
            // The kind passed in decides the record class. Future gives a FutureSymbolInfo, the
            // OPTION spelling gives a record reporting Option, and Warrant gives null.
            var future = SymbolInfoBase.CreateSymbolInfo(SymbolType.Future);

            Assert.IsType<FutureSymbolInfo>(future);
            // 017 marks futures as Futures and options as Options; the services test Future/Option.
            Assert.Equal(SymbolType.Future, future.SymbolType);
            Assert.Equal(SymbolType.Option, SymbolInfoBase.CreateSymbolInfo(SymbolType.OPTION).SymbolType);
            Assert.Null(SymbolInfoBase.CreateSymbolInfo(SymbolType.Warrant));
        }

        [Fact]
        public void VirtualTwinOfAContract()
        {
            var contract = new FutureSymbolInfo { Symbol = "TC.F.TWF.FITX.202601", Name = "FITX 01" };
            contract.DisplayContract = "FITX Jan";

            // The virtual symbol replaces the last dot part, the contract month, with the given
            // name. It keeps a reference to the source contract and copies the contract's kind and
            // display contract.
            VirtualSettlementSymbolInfo hot = contract.CreateVirtualSettlementSymbolInfo("HOT");

            Assert.Equal("TC.F.TWF.FITX.HOT", hot.Symbol);
            Assert.Same(contract, hot.SymbolInfo);
            Assert.Equal(SymbolType.Future, hot.SymbolType);
            Assert.Equal("FITX Jan", hot.DisplayContract);
        }
    }

    public class JsonTests
    {
        public class Layout
        {
            public string Symbol { get; set; }
        }

        [Fact]
        public void SettingRoundTrip()
        {
            // Serializable and Deserializable are called on any object. Deserializable returns its
            // own instance unchanged when the text is empty.
            string text = new Layout { Symbol = "TC.S.TSE.2330" }.Serializable();

            Assert.Equal("TC.S.TSE.2330", new Layout().Deserializable<Layout>(text).Symbol);

            // With no saved text the widget keeps its current setting.
            var current = new Layout { Symbol = "keep" };
            Assert.Same(current, current.Deserializable<Layout>(""));
        }
    }
}
