/*
 * Holds the settings of one spread as mutable public fields. Besides a symbol, name and formula,
 * it has five parallel sets of per-symbol fields lettered A to E (symbols, accounts, chase prices,
 * multipliers, ratios, sides, active flags, lean volumes and time-in-force codes), plus integer
 * and long options for the spread as a whole.
 */
namespace Puzzle.Predefine.Interfaces
{
    public class SpreadSetting
    {
        public string Symbol;
        public string SymbolName;
        public string Formula;
        public string SymbolA;
        public string SymbolB;
        public string SymbolC;
        public string SymbolD;
        public string SymbolE;
        public string AccountA;
        public string AccountB;
        public string AccountC;
        public string AccountD;
        public string AccountE;
        public string ChasePriceA;
        public string ChasePriceB;
        public string ChasePriceC;
        public string ChasePriceD;
        public string ChasePriceE;
        public int Storage;
        public int CalBidAsk;
        public int Order;
        /// <summary>
        /// Multiplier, ratio and side fields default to 1, while the other numeric fields default
        /// to 0 and the strings to null. An unset letter therefore still holds a ratio and
        /// multiplier of 1.
        /// </summary>
        public int MultiplierA = 1;
        public int MultiplierB = 1;
        public int MultiplierC = 1;
        public int MultiplierD = 1;
        public int MultiplierE = 1;
        public int RatioA = 1;
        public int RatioB = 1;
        public int RatioC = 1;
        public int RatioD = 1;
        public int RatioE = 1;
        public int SideA = 1;
        public int SideB = 1;
        public int SideC = 1;
        public int SideD = 1;
        public int SideE = 1;
        public int ActiveA;
        public int ActiveB;
        public int ActiveC;
        public int ActiveD;
        public int ActiveE;
        public long TicksSize;
        public int LeanVolA;
        public int LeanVolB;
        public int LeanVolC;
        public int LeanVolD;
        public int LeanVolE;
        public int InsideQuote;
        public long QuoteLimit;
        public int HedgeRound;
        public int TimeInForceA;
        public int TimeInForceB;
        public int TimeInForceC;
        public int TimeInForceD;
        public int TimeInForceE;
    }
}
