using System.Windows;

namespace BraroVan
{
    /// <summary>
    /// One position row of AccountManager: the core's position (quantities, average prices, cost,
    /// margin) with the latest quote, Greeks, market value and P/L of its symbol. Prices are
    /// display strings; AvgPrice stays in trade form (10 implied decimals).
    /// </summary>
    public class PositionData
    {
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumBuyQty, int sumSellQty,
            int openPrice, long avgPrice, string buyAvgPrice, string sellAvgPrice, double pl, double dayPL,
            string brokerID, string symbol, string symbolA, string symbolB, string currency, string accountName, string usedMargin,
            string cost, string strikePrice, string callPut, string settlementPrice, string prevSettlementPrice,
            string marketValue, string priceMark, string priceDir, int colorPriceDir, int longAvailable, int shortAvailable, bool bRealTime)
        {
            Account = account;
            Product = product;
            int nSide;
            Side = int.TryParse(side, out nSide) ? nSide : 0;
            Qty = qty;
            TQty = tqty;
            YQty = yqty;
            SumBuyQty = sumBuyQty;
            SumSellQty = sumSellQty;
            OpenPrice = openPrice == 0 ? "" : openPrice.ToString();
            AvgPrice = avgPrice;
            BuyAvgPrice = buyAvgPrice;
            SellAvgPrice = sellAvgPrice;
            // double.MinValue marks a P/L the core did not send.
            PL = pl == double.MinValue ? "" : pl.ToString("N");
            DayPL = dayPL == double.MinValue ? "" : dayPL.ToString("N");
            BrokerID = brokerID;
            Symbol = symbol;
            SymbolA = symbolA;
            SymbolB = symbolB;
            Currency = currency;
            UsedMargin = usedMargin;
            Cost = cost;
            StrikePrice = strikePrice;
            CallPut = callPut;
            SettlementPrice = settlementPrice;
            PrevSettlementPrice = prevSettlementPrice;
            MarketValue = marketValue;
            LongAvailable = longAvailable;
            ShortAvailable = shortAvailable;
            // A long position can close its long available quantity, a short one its short.
            Available = Side == (int)TCTradeWrapperAPILib.SIDE.SIDE_SELL ? shortAvailable : longAvailable;
            ColorSide = ColorQty = Side == (int)TCTradeWrapperAPILib.SIDE.SIDE_SELL ? (int)TCoreAPI.Define.PriceColorType.ColorDown : (int)TCoreAPI.Define.PriceColorType.ColorUp;
        }

        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string Product { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string Currency { get; set; }
        public string Month { get; set; } = "";
        public string StrikePrice { get; set; }
        public string CallPut { get; set; }
        public int Side { get; set; }
        public int Qty { get; set; }
        public int TQty { get; set; }
        public int YQty { get; set; }
        public int SumBuyQty { get; set; }
        public int SumSellQty { get; set; }
        public int Available { get; set; }
        public int LongAvailable { get; set; }
        public int ShortAvailable { get; set; }
        public long AvgPrice { get; set; }
        public string BuyAvgPrice { get; set; }
        public string SellAvgPrice { get; set; }
        public string OpenPrice { get; set; }
        public string UsedMargin { get; set; }
        public string Cost { get; set; }
        public string Fee { get; set; } = "";
        public string PL { get; set; }
        public string DayPL { get; set; }
        public string MarketValue { get; set; }
        public bool IsShow { get; set; } = true;
        public int Digit_len { get; set; }
        public object dataobj { get; set; }

        // the latest quote
        public string TradingPrice { get; set; } = "";
        public string Bid { get; set; } = "";
        public string Ask { get; set; } = "";
        public int BidVolume { get; set; }
        public int AskVolume { get; set; }
        public string ReferencePrice { get; set; } = "";
        public string UpperLimitPrice { get; set; } = "";
        public string LowerLimitPrice { get; set; } = "";
        public string SettlementPrice { get; set; }
        public string PrevSettlementPrice { get; set; }
        public string SettlementPriceChange { get; set; } = "";
        public string SettlementPriceChangePercent { get; set; } = "";
        public string Change { get; set; } = "";

        // an option's underlying future
        public string Future { get; set; } = "";
        public string FutureName { get; set; } = "";
        public string FutureTradingPrice { get; set; } = "";
        public string FutureChangePercent { get; set; } = "";

        // Greeks: per position (text) and per contract (DELTA ...)
        public string IV { get; set; } = "";
        public string Delta { get; set; } = "";
        public string Gamma { get; set; } = "";
        public string Theta { get; set; } = "";
        public string Vega { get; set; } = "";
        public string Rho { get; set; } = "";
        public string Theory { get; set; } = "";
        public decimal DELTA { get; set; }
        public decimal GAMMA { get; set; }
        public decimal THETA { get; set; }
        public decimal VEGA { get; set; }

        // colour codes (TCoreAPI.Define.PriceColorType / Common.getColorType)
        public int ColorSide { get; set; }
        public int ColorQty { get; set; }
        public int ColorAvgPrice { get; set; }
        public int ColorPL { get; set; }
        public int ColorValue { get; set; }
        public int ColorBid { get; set; }
        public int ColorAsk { get; set; }
        public int ColorTrade { get; set; }
        public int ColorSettlementPrice { get; set; }
        public int ColorUpper { get; set; }
        public int ColorLower { get; set; }
        public int ColorFuture { get; set; }

        /// <summary>A copy of the row (the multi-leg list keeps its own row for a spread position).</summary>
        public PositionData Clone()
        {
            return (PositionData)MemberwiseClone();
        }

        /// <summary>
        /// The position's cost at its average price: average price times point value times the
        /// signed quantity (short negative), so that P/L = market value - cost. Without a point
        /// value the cost stays.
        /// </summary>
        public void CalcCost()
        {
            decimal point;
            if (AvgPrice == long.MinValue || !decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(Symbol).PointValue, out point))
                return;
            int qty = Side == (int)TCTradeWrapperAPILib.SIDE.SIDE_SELL ? -Qty : Qty;
            Cost = (AvgPrice / TCoreAPI.Util.PriceScale * point * qty).ToString("N");
        }
    }

    /// <summary>The "no positions" notice of the position search: shown while the account holds none.</summary>
    public class PosSearch
    {
        public Visibility Show { get; set; } = Visibility.Collapsed;
    }
}
