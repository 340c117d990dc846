/*
 * Holds the display state of one quote row. It keeps the raw long prices and volumes, formatted
 * strings that start as "-", and a foreground and background brush per cell. It also has three
 * timers and some bar-chart values. The file has no methods, so other code fills in and reads
 * every value.
 */
using System;
using System.Windows.Media;
using System.Windows.Threading;
using GarviRex;

namespace TWStockSpread.Models
{
    class QuoteData
    {
        /// <summary>
        /// Quote 的來源物件
        /// </summary>
        public Object dataObj;
        /// <summary>
        /// 對應報價清單(行情報價視窗)上每口倉位資訊的商品代號
        /// </summary>
        public string Symbol;
        /// <summary>
        /// Starts at 0, and nothing in this class changes it.
        /// </summary>
        public int DigitSize = 0;
        /// <summary>
        /// Defaults to false, and no code in this class reads it.
        /// </summary>
        public bool IsSim = false;



        #region KBar

        /// <summary>
        /// Raw bar values start at 0 until they are written, like the other long fields.
        /// </summary>
        public long KBarHighPrice = 0;
        public long KBarLowPrice = 0;
        public long KBarOpen = 0;
        public long KBarClose = 0;
        /// <summary>
        /// Unlike the cell brushes below, this brush has no initializer, so it stays null until it
        /// is assigned.
        /// </summary>
        public SolidColorBrush KBarColor;
        /// <summary>
        /// Starts at 0, while the two width strings below start as null rather than "-".
        /// </summary>
        public double BarChartPercent = 0;
        public string BarChartWidth1 = null;
        public string BarChartWidth2 = null;

        #endregion

        #region 面板顯示用
        /// <summary>
        /// Starts as null, unlike the other Show strings, which start as "-".
        /// </summary>
        public string ShowStar = null;
        /// <summary>
        /// Each Show string holds preformatted text and reads "-" until a value is written. The
        /// Long fields next to some of them hold the matching raw number.
        /// </summary>
        public string ShowSymbolName = "-";
        public string ShowBid = "-";
        public long LongBid = 0; // Quote內「揭示買價」的值。數值除以DigitSize應等於ShowBid的數字(是數字)。
        public string ShowAsk = "-";
        public long LongAsk = 0; // Quote內「揭示賣價」的值。數值除以DigitSize應等於ShowAsk的數字(是數字)。
        public string ShowTradingPrice = "-";
        public long LongTradePrice = 0; // Quote內「成交價」的值。數值除以DigitSize應等於ShowTradingPrice的數字(是數字)。
        public long LongReferencePrice = 0; // Quote內「參考價」的值。數值除以DigitSize應等於ShowReferencePrice的數字(是數字)。
        public long LongUpperLimitPrice = 0; // Quote內「昨漲停價」的值。數值除以DigitSize應等於ShowUpperLimitPrice的數字(是數字)。
        public long LongLowerLimitPrice = 0; // Quote內「昨跌停價」的值。數值除以DigitSize應等於ShowLowerLimitPrice的數字(是數字)。
        public long LongTradeVolume = 0; // Quote內「現量」的值。數值除以DigitSize應等於ShowTradeQuantity的數字(是數字)。
        public long LongYTradeVolume = 0; // Quote內「昨量」的值。數值除以DigitSize應等於ShowYTradeVolume的數字(是數字)。
        /// <summary>
        /// Has no Long counterpart, unlike ShowTradeVolume, which LongTradeVolume is paired with.
        /// </summary>
        public string ShowTradeQuantity = "-";
        public string ShowTradeVolume = "-";
        public string ShowChange = "-";
        public double douChangePercent = 0; // Quote內「漲跌幅」的值
        public string ShowChangePercent = "-";
        public string ShowHighPrice = "-";
        public string ShowLowPrice = "-";
        public string ShowBidVolume = "-";
        public string ShowReferencePrice = "-";
        public string ShowAskVolume = "-";
        public string ShowOpeningPrice = "-";
        public string ShowUpperLimitPrice = "-";
        public string ShowLowerLimitPrice = "-";
        public string ShowSettlementPrice = "-";
        public string ShowYClosedPrice = "-";
        public string ShowYTradeVolume = "-";
        public string ShowOpenInterest = "-";
        public string ShowYOpenInterest = "-";
        public string ShowTime = "-";
        /// <summary>
        /// Each cell has a foreground and background brush pair, and both start as the module's
        /// Foreground_Par and Background_Par. The upper and lower limit cells get only a background
        /// brush.
        /// </summary>
        public SolidColorBrush Bid_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush Bid_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush Ask_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush Ask_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush TradingPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush TradingPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush TradeQuantity_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush TradeQuantity_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush Change_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush Change_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush ChangePercent_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush ChangePercent_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush HighPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush HighPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush LowPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush LowPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush OpeningPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush OpeningPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush UpperLimitPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush LowerLimitPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush SettlementPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush SettlementPrice_Background = TWStockSpreadModule.Background_Par;
        /// <summary>
        /// These three timers have no initializer and stay null until something assigns them.
        /// </summary>
        public DispatcherTimer ChangeBidColorTimer;
        public DispatcherTimer ChangeAskColorTimer;
        public DispatcherTimer ChangeTradePriceColorTimer;
        /// <summary>
        /// The second group of display strings also starts as "-".
        /// </summary>
        public string ShowSymbol = "-";
        public string ShowSymbolCode = "-";
        public string ShowWrkBuys = "-";
        public string ShowWrkSells = "-";
        public string ShowBuyCount = "-";
        public string ShowSellCount = "-";
        public string ShowBeginDate = "-";
        public string ShowEndDate = "-";
        public string ShowExchange = "-";
        public string ShowQuoteSource = "-";
        public string ShowSimPrice = "-";
        public string ShowSimVolume = "-";
        public string ShowSimChange = "-";
        public string ShowStatus = "-";
        /// <summary>
        /// Raw values with no Show string paired to them in this class; they start at 0.
        /// </summary>
        public long LongSpread = 0;
        public long LongMargin = 0;
        public long LongChange = 0;
        /// <summary>
        /// A double value, like douChangePercent, and it starts at 0.
        /// </summary>
        public double douAmplitudePercent = 0;
        /// <summary>
        /// The simulated price and change cells use the same pair of default brushes as the cells
        /// above.
        /// </summary>
        public SolidColorBrush SimPrice_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush SimPrice_Background = TWStockSpreadModule.Background_Par;
        public SolidColorBrush SimChange_Foreground = TWStockSpreadModule.Foreground_Par;
        public SolidColorBrush SimChange_Background = TWStockSpreadModule.Background_Par;
        #endregion
    }
}
