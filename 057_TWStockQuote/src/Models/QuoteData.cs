using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace TWStockQuote.Models
{
    /// <summary>
    /// 即時報價視窗Data
    /// </summary>

    public class QuoteData
    {
        #region QuoteDataGrid

        /// <summary>
        /// 商品序號
        /// </summary>
        public string ShowStockNumber = "-";

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string ShowSymbolName = "-";

        /// <summary>
        /// 委買
        /// </summary>
        public string ShowBid = "-";

        /// <summary>
        /// 委賣
        /// </summary>
        public string ShowAsk = "-";

        /// <summary>
        /// 成交
        /// </summary>
        public string ShowTradingPrice = "-";

        /// <summary>
        /// 成交量
        /// </summary>
        public string ShowTradeQuantity = "-";

        /// <summary>
        /// 總量
        /// </summary>
        public string ShowTradeVolume = "-";

        /// <summary>
        /// 漲跌
        /// </summary>
        public string ShowChange = "-";

        /// <summary>
        /// 漲跌數字
        /// </summary>
        public string ShowChangePercent = "-";

        /// <summary>
        /// 最高價
        /// </summary>
        public string ShowHighPrice = "-";

        /// <summary>
        /// 最低價
        /// </summary>
        public string ShowLowPrice = "-";

        /// <summary>
        /// 買量
        /// </summary>
        public string ShowBidVolume = "-";

        /// <summary>
        /// 參考價
        /// </summary>
        public string ShowReferencePrice = "-";

        /// <summary>
        /// 賣量
        /// </summary>
        public string ShowAskVolume = "-";

        /// <summary>
        /// 開盤價
        /// </summary>
        public string ShowOpeningPrice = "-";

        /// <summary>
        /// 漲停價
        /// </summary>
        public string ShowUpperLimitPrice = "-";

        /// <summary>
        /// 跌停價
        /// </summary>
        public string ShowLowerLimitPrice = "-";

        /// <summary>
        /// 結算價
        /// </summary>
        public string ShowSettlementPrice = "-";

        /// <summary>
        /// 昨收價
        /// </summary>
        public string ShowYClosedPrice = "-";

        /// <summary>
        /// 昨量
        /// </summary>
        public string ShowYTradeVolume = "-";

        /// <summary>
        /// 未平倉量
        /// </summary>
        public string ShowOpenInterest = "-";

        /// <summary>
        /// 昨日未平倉量
        /// </summary>
        public string ShowYOpenInterest = "-";

        /// <summary>
        /// 震幅
        /// </summary>
        public string ShowAmplitudePercent = "-";

        /// <summary>
        /// 現貨指數
        /// </summary>
        public string ShowSpotPrice = "-";

        /// <summary>
        /// 基差
        /// </summary>
        public string ShowSpread = "-";

        /// <summary>
        /// 資金
        /// </summary>
        public string ShowMargin = "-";

        /// <summary>
        /// 時間
        /// </summary>
        public string ShowTime = "-";

        /// <summary>
        /// 商品代號
        /// </summary>
        public string ShowSymbol = "-";

        /// <summary>
        /// 交易所代碼
        /// </summary>
        public string ShowSymbolCode = "-";

        /// <summary>
        /// 交易所掛單委買量
        /// </summary>
        public string ShowWrkBuys = "-";

        /// <summary>
        /// 交易所掛單委賣量
        /// </summary>
        public string ShowWrkSells = "-";

        /// <summary>
        /// 交易所掛單委買檔數
        /// </summary>
        public string ShowBuyCount = "-";

        /// <summary>
        /// 交易所掛單委賣檔數
        /// </summary>
        public string ShowSellCount = "-";

        /// <summary>
        /// 履約起始日期
        /// </summary>
        public string ShowBeginDate = "-";

        /// <summary>
        /// 履約截止日期
        /// </summary>
        public string ShowEndDate = "-";

        /// <summary>
        /// 交易所
        /// </summary>
        public string ShowExchange = "-";

        /// <summary>
        /// 行情來源
        /// </summary>
        public string ShowQuoteSource = "-";

        /// <summary>
        /// 試算價格
        /// </summary>
        public string ShowSimPrice = "-";

        /// <summary>
        /// 試算量
        /// </summary>
        public string ShowSimVolume = "-";

        /// <summary>
        /// 試算跌漲
        /// </summary>
        public string ShowSimChange = "-";

        /// <summary>
        /// 市場狀態
        /// </summary>
        public string ShowStatus = "-";

        /// <summary>
        /// Star
        /// </summary>
        public string ShowStar;

        /// <summary>
        /// Symbol
        /// </summary>
        public string Symbol;

        /// <summary>
        /// 小數點位數
        /// </summary>
        public int DigitSize;

        /// <summary>
        /// Object
        /// </summary>
        public object dataObj;

        /// <summary>
        /// K棒最高價
        /// </summary>
        public long KBarHighPrice;

        /// <summary>
        /// K棒最低價
        /// </summary>
        public long KBarLowPrice;

        /// <summary>
        /// K棒開盤價
        /// </summary>
        public long KBarOpen;

        /// <summary>
        /// K棒收盤價
        /// </summary>
        public long KBarClose;

        /// <summary>
        /// Bid的LongValue
        /// </summary>
        public long LongBid;

        /// <summary>
        /// Ask的LongValue
        /// </summary>
        public long LongAsk;

        /// <summary>
        /// TradePrice的LongValue
        /// </summary>
        public long LongTradePrice;

        /// <summary>
        /// 參考價的LongValue
        /// </summary>
        public long LongReferencePrice;

        /// <summary>
        /// 漲停價的LongValue
        /// </summary>
        public long LongUpperLimitPrice;

        /// <summary>
        /// 跌停價的LongValue
        /// </summary>
        public long LongLowerLimitPrice;

        /// <summary>
        /// 設定為模擬行情或是正式行情
        /// </summary>
        public bool IsSim;

        /// <summary>
        /// TradeVolume的LongValue
        /// </summary>
        public long LongTradeVolume;

        /// <summary>
        /// 昨Volume的LongValue
        /// </summary>
        public long LongYTradeVolume;

        /// <summary>
        /// myStyle_ProgressBar
        /// </summary>
        public double BarChartPercent;

        /// <summary>
        /// BarChartPosition1
        /// </summary>
        public string BarChartWidth1;

        /// <summary>
        /// BarChartPosition2
        /// </summary>
        public string BarChartWidth2;

        /// <summary>
        /// 漲跌Percent
        /// </summary>
        public double douChangePercent;

        /// <summary>
        /// 漲跌Percent顯示正負號
        /// </summary>
        public double douSortChangePercent;

        /// <summary>
        /// 震幅Percent
        /// </summary>
        public double douAmplitudePercent;

        /// <summary>
        /// 基差
        /// </summary>
        public long LongSpread;

        /// <summary>
        /// 資金
        /// </summary>
        public long LongMargin;

        /// <summary>
        /// 漲跌LongValue
        /// </summary>
        public long LongChange;

        /// <summary>
        /// 委買顏色TimerClass
        /// </summary>
        public DispatcherTimer ChangeBidColorTimer;

        /// <summary>
        /// 委賣顏色TimerClass
        /// </summary>
        public DispatcherTimer ChangeAskColorTimer;

        /// <summary>
        /// 成交顏色TimerClass
        /// </summary>
        public DispatcherTimer ChangeTradePriceColorTimer;

        /// <summary>
        /// 委買欄位前景色
        /// </summary>
        public SolidColorBrush Bid_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 委買欄位背景色
        /// </summary>
        public SolidColorBrush Bid_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 委賣欄位前景色
        /// </summary>
        public SolidColorBrush Ask_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 委賣欄位背景色
        /// </summary>
        public SolidColorBrush Ask_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 成交欄位前景色
        /// </summary>
        public SolidColorBrush TradingPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 成交欄位背景色
        /// </summary>
        public SolidColorBrush TradingPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 成交量欄位前景色
        /// </summary>
        public SolidColorBrush TradeQuantity_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 成交量欄位背景色
        /// </summary>
        public SolidColorBrush TradeQuantity_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 漲跌欄位前景色
        /// </summary>
        public SolidColorBrush Change_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 漲跌欄位背景色
        /// </summary>
        public SolidColorBrush Change_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 漲跌數字欄位前景色
        /// </summary>
        public SolidColorBrush ChangePercent_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// ChangePercent_Background
        /// </summary>
        public SolidColorBrush ChangePercent_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 最高價欄位前景色
        /// </summary>
        public SolidColorBrush HighPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 最高價欄位背景色
        /// </summary>
        public SolidColorBrush HighPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 最低價欄位前景色
        /// </summary>
        public SolidColorBrush LowPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 最低價欄位背景色
        /// </summary>
        public SolidColorBrush LowPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 開盤價欄位前景色
        /// </summary>
        public SolidColorBrush OpeningPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 開盤價欄位背景色
        /// </summary>
        public SolidColorBrush OpeningPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 漲停價欄位背景色
        /// </summary>
        public SolidColorBrush UpperLimitPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 跌停價欄位背景色
        /// </summary>
        public SolidColorBrush LowerLimitPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 結算價欄位前景色
        /// </summary>
        public SolidColorBrush SettlementPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 結算價欄位背景色
        /// </summary>
        public SolidColorBrush SettlementPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 試算價格欄位前景色
        /// </summary>
        public SolidColorBrush SimPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 試算價格欄位背景色
        /// </summary>
        public SolidColorBrush SimPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 試算跌漲欄位前景色
        /// </summary>
        public SolidColorBrush SimChange_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 試算跌漲欄位背景色
        /// </summary>
        public SolidColorBrush SimChange_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 振幅欄位前景色
        /// </summary>
        public SolidColorBrush AmplitudePercent_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 振幅欄位背景色
        /// </summary>
        public SolidColorBrush AmplitudePercent_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 現貨指數欄位前景色
        /// </summary>
        public SolidColorBrush SpotPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 現貨指數欄位背景色
        /// </summary>
        public SolidColorBrush SpotPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 基差欄位前景色
        /// </summary>
        public SolidColorBrush Spread_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 基差欄位背景色
        /// </summary>
        public SolidColorBrush Spread_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// K線圖欄位背景色
        /// </summary>
        public SolidColorBrush KBarColor;

        #endregion
    }
}
