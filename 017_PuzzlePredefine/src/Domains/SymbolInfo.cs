/*
 * Defines the concrete symbol kinds, each fixing its SymbolType in the constructor: stock, futures
 * and options, plus a virtual symbol that wraps an existing settlement symbol and shows that
 * symbol's contract text. Options also derive display strings by applying SymbolInfoService.GetADJ
 * to the symbol code, and cache them.
 */
using Puzzle.Predefine.Domains.Services;
using Puzzle.Predefine.Domains.Services.Quote;

using Puzzle.Predefine.Enum;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 虚拟合约信息
    /// </summary>
    public class VirtualSettlementSymbolInfo : SymbolInfoBase
    {
        public SettlementSymbolInfo SymbolInfo { get; private set; }

        /// <summary>
        /// Falls back to the base text only when no wrapped symbol is present.
        /// </summary>
        public override string DisplayContract
        {
            get
            {
                if (SymbolInfo != null)
                {
                    return SymbolInfo.DisplayContract;
                }
                return base.DisplayContract;
            }
        }

        public VirtualSettlementSymbolInfo(SettlementSymbolInfo settlementSymbolInfo)
        {
            SymbolType = settlementSymbolInfo.SymbolType;
            SymbolInfo = settlementSymbolInfo;
        }
    }

    /// <summary>
    /// 股票合约基础信息
    /// </summary>
    public class StockSymbolInfo : SymbolInfoBase
    {
        public StockSymbolInfo()
        {
            SymbolType = SymbolType.Stock;
        }
    }

    /// <summary>
    /// 期货合约
    /// </summary>
    public class FutureSymbolInfo : SettlementSymbolInfo
    {
        public string ContractID { get; set; }

        public bool IsIndex { get; set; } = false;

        public FutureSymbolInfo()
        {
            SymbolType = SymbolType.Futures;
        }
    }

    /// <summary>
    /// 期权合约
    /// </summary>
    public class OptionSymbolInfo : SettlementSymbolInfo
    {
        private string displayStrike = string.Empty;

        public string Strike { get; set; }

        /// <summary>
        /// Computed on first read as Strike followed by the adjustment text for Symbol; for
        /// example, Strike "2500" with an adjustment "A" gives "2500A". Once non-empty it is not
        /// recomputed, so set Strike and Symbol before the first read.
        /// </summary>
        public string DisplayStrike
        {
            get
            {
                if (string.IsNullOrEmpty(displayStrike))
                {
                    displayStrike = Strike + SymbolInfoService.GetADJ(Symbol);
                }
                return displayStrike;
            }
        }

        public CallPutTypeEnum CallPutType { get; set; }

        private string adj = string.Empty;

        /// <summary>
        /// Uses the same lazy caching, and an empty result is looked up again on every read.
        /// </summary>
        public string Adj
        {
            get
            {
                if (string.IsNullOrEmpty(adj))
                {
                    adj = SymbolInfoService.GetADJ(Symbol);
                }
                return adj;
            }
        }

        public OptionSymbolInfo()
        {
            SymbolType = SymbolType.Options;
        }
    }
}
