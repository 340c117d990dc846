using System;
using System.Windows;
using System.Windows.Media;

namespace TWStockQuote.Models
{
    /// <summary>
    /// 比價視窗Data
    /// </summary>
    public class CompareData
    {
        #region CompareDataGrid

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string ShowSymbolName = I4Framework.Func.GetResource("TWStockQuote.CompareDataGrid.NoSymbol", "自訂商品").ToString();

        /// <summary>
        /// 成交
        /// </summary>
        public string ShowTradingPrice = "-";

        /// <summary>
        /// 漲跌
        /// </summary>
        public string ShowChange = "-";

        /// <summary>
        /// 委買
        /// </summary>
        public string ShowBid = "-";

        /// <summary>
        /// 委買按鈕Style
        /// </summary>        
        public Style CompareBidButtonStyle = TWStockQuoteModule.Button_Style_Par;

        /// <summary>
        /// 委賣
        /// </summary>
        public string ShowAsk = "-";

        /// <summary>
        /// 委賣按鈕Style
        /// </summary>        
        public Style CompareAskButtonStyle = TWStockQuoteModule.Button_Style_Par;

        /// <summary>
        /// 最高價
        /// </summary>
        public string ShowHighPrice = "-";

        /// <summary>
        /// 最低價
        /// </summary>
        public string ShowLowPrice = "-";

        /// <summary>
        /// 總量
        /// </summary>
        public string ShowTradeVolume = "-";

        /// <summary>
        /// 到期日
        /// </summary>
        public string ShowEndDate = "-";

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
        /// 成交欄位前景色
        /// </summary>
        public SolidColorBrush TradingPrice_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 成交欄位背景色
        /// </summary>
        public SolidColorBrush TradingPrice_Background = TWStockQuoteModule.Background_Par;

        /// <summary>
        /// 漲跌欄位前景色
        /// </summary>
        public SolidColorBrush Change_Foreground = TWStockQuoteModule.Foreground_Par;

        /// <summary>
        /// 漲跌欄位背景色
        /// </summary>
        public SolidColorBrush Change_Background = TWStockQuoteModule.Background_Par;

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
        /// 商品名稱Button顯示
        /// </summary>
        public Visibility CompareSymbolNameButtonVisibility;

        /// <summary>
        /// 委賣按鈕顯示
        /// </summary>
        public Visibility CompareAskButtonVisibility;

        /// <summary>
        /// 委買按鈕顯示
        /// </summary>
        public Visibility CompareBidButtonVisibility;

        #endregion
    }
}
