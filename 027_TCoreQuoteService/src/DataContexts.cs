using System;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;

namespace TCoreQuoteService
{
    /// <summary>
    /// An event of the service's dedicated queues (SetWorkSetAndStore): Value keeps only a T, as
    /// the context classes beside TCoreQuoteService do; anything else is stored as null.
    /// </summary>
    public abstract class DedicatedDataContext<T> : EPDedicatedEventBase where T : class
    {
        private T _value;

        public override string Key { get; set; }

        public override object Value
        {
            get { return _value; }
            set { _value = value as T; }
        }

        public override Action<string, object, Dictionary<string, object>, Dictionary<string, object>> DedicateTask { get; set; }
    }

    public class QuoteWorkSetDataContext : DedicatedDataContext<QuoteData> { }
    public class QuoteStoreDataContext : DedicatedDataContext<QuoteData> { }
    public class UserDefineWorkSetDataContext : DedicatedDataContext<UserDefineData> { }
    public class UserDefineStoreDataContext : DedicatedDataContext<UserDefineData> { }
    public class SnapshotQuoteWorkSetDataContext : DedicatedDataContext<Tuple<string, QuoteData>> { }
    public class SnapshotQuoteStoreDataContext : DedicatedDataContext<Tuple<string, QuoteData>> { }
    public class SnapshotGreeksWorkSetDataContext : DedicatedDataContext<Tuple<string, GreeksData>> { }
    public class SnapshotGreeksStoreDataContext : DedicatedDataContext<Tuple<string, GreeksData>> { }
    public class SnapshotUnderlyingListWorkSetDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class SnapshotUnderlyingListStoreDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class SnapshotUnderlyingFListWorkSetDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class SnapshotUnderlyingFListStoreDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class SnapshotSymbolListWorkSetDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class SnapshotSymbolListStoreDataContext : DedicatedDataContext<Tuple<string, string>> { }
    public class PriceListWorkSetDataContext : DedicatedDataContext<PriceListDataCount> { }
    public class PriceListStoreDataContext : DedicatedDataContext<PriceListDataCount> { }
    public class MinKStoreDataContext : DedicatedDataContext<MinKDataCount> { }
    public class VolWorkSetDataContext : DedicatedDataContext<VolDataCount> { }
    public class VolStoreDataContext : DedicatedDataContext<VolDataCount> { }
    public class VolTWorkSetDataContext : DedicatedDataContext<HistoryTickDataCount> { }
    public class VolTStoreDataContext : DedicatedDataContext<HistoryTickDataCount> { }
    public class SecGreeksWorkSetDataContext : DedicatedDataContext<SecGreeksDataCount> { }
    public class SecGreeksStoreDataContext : DedicatedDataContext<SecGreeksDataCount> { }
    public class DayVolWorkSetDataContext : DedicatedDataContext<DayVolDataCount> { }
    public class DayVolStoreDataContext : DedicatedDataContext<DayVolDataCount> { }

    /// <summary>
    /// What a history reply holds, fed through the queues instead of the reply itself: the
    /// symbol, its time range, the number of rows and, for a piecewise request, its key. The rows
    /// stay in the service's cache under "symbol,start,end" (or "symbol,piecewiseKey,end").
    /// </summary>
    public class QuoteDataCount
    {
        public string Symbol { get; set; }

        public int Count { get; set; }

        public int StartTime { get; set; }

        public int EndTime { get; set; }

        public string PiecewiseKey { get; set; }
    }

    public class SecDataCount : QuoteDataCount { }
    public class MatchListDataCount : QuoteDataCount { }
    public class PriceListDataCount : QuoteDataCount { }
    public class MinKDataCount : QuoteDataCount { }
    public class DayKDataCount : QuoteDataCount { }
    public class HistoryTickDataCount : QuoteDataCount { }

    /// <summary>
    /// ExtendGreeks names the series of a Greeks history: 0 Greeks, 1 IV, 2 put/call ratio. The
    /// three kinds stay apart (no one derives from another), since the queue handlers tell them
    /// apart by type.
    /// </summary>
    public class VolDataCount : QuoteDataCount
    {
        public int ExtendGreeks { get; set; }
    }

    public class DayVolDataCount : QuoteDataCount
    {
        public int ExtendGreeks { get; set; }
    }

    public class SecGreeksDataCount : QuoteDataCount
    {
        public int ExtendGreeks { get; set; }
    }
}
