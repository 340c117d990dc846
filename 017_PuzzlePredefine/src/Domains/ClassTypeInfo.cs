/*
 * Describes one category of symbols inside an exchange. It links back to its ExchangeInfo and
 * keeps that category's symbols both as an unordered set and as a string-keyed concurrent
 * dictionary, along with lists of strike and month strings. GetDisplayClassType just returns the
 * inherited Name.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains
{
    //交易所所包含的类型（主力期货、交割期货、股票）
    public class ClassTypeInfo : ClassificationsGroupInfo
    {
        public ExchangeInfo ExchangeInfo { get; set; }

        public Domains.Services.Quote.SymbolType SymbolType { get; set; }
        public string HOT { get; set; } = string.Empty;

        public string HOT2 { get; set; } = string.Empty;

        public bool IsVirtual { get; set; } = false;

        public string VirtualString { get; set; } = string.Empty;

        public bool IsIndex { get; set; } = false;

        public string TradableTime { get; set; } = string.Empty;

        public List<string> StrikeList { get; } = new List<string>();

        public List<string> MonthList { get; } = new List<string>();

        /// <summary>
        /// 所属的产品列表(没有排序)
        /// </summary>
        public HashSet<SymbolInfoBase> SymbolInfoHashSet { get; } = new HashSet<SymbolInfoBase>();

        /// <summary>
        /// Thread-safe lookup of the category's symbols by a string key. It is filled separately
        /// from SymbolInfoHashSet, and nothing here keeps the two in step.
        /// </summary>
        public ConcurrentDictionary<string, SymbolInfoBase> SymbolInfoDictionary { get; } = new ConcurrentDictionary<string, SymbolInfoBase>();

        public string GetDisplayClassType()
        {
            return Name;
        }
    }
}
