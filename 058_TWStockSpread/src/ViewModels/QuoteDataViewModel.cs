/*
 * Presents one futures quote for WPF binding. Every public property reads from and writes to a
 * single Models.QuoteData instance, and a change notification is raised only when the stored value
 * actually differs. Update takes a QuoteDataFuture snapshot and works in a fixed order: it decides
 * the simulated-matching state, turns raw long prices and volumes into display strings with "-"
 * for absent values, builds the symbol labels and local trade time, sizes a small candlestick and
 * a bid/ask volume bar, and then picks cell colours. Three DispatcherTimers share this state: with
 * flashing enabled, Update paints a changed bid, ask or trade price in update colours, and the
 * matching timer restores the normal colours 800 ms later.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

using TCoreAPI;
using ProductSelector2.ViewModel;

using I4Framework;

using GarviRex;

namespace TWStockSpread.ViewModels
{
    /// <summary>
    /// Every bindable property is a pass-through to m_objModel. The view model adds three things:
    /// change notification, the conversion of a quote in Update, and the timer-driven colour
    /// restore. Callers can also look properties up by string through the indexer, so renaming a
    /// property changes what those callers get back.
    /// </summary>
    public class QuoteDataViewModel : ViewModelBase
    {
        /// <summary>
        /// 索引子
        /// </summary>
        public object this[string propertyName]
        {
            // Looks the name up among this class's public properties by reflection on each call.
            // The match is case-sensitive and must equal the C# property name exactly, for example
            // "ShowBid".
            get
            {
                PropertyInfo myPropInfo = typeof(QuoteDataViewModel).GetProperty(propertyName);
                if (myPropInfo == null)
                {
                    // An unknown or misspelled name yields a boxed int 0 instead of an exception,
                    // so a caller cannot tell a nonexistent property from one whose value is zero.
                    return 0;
                }
                else
                {
                    return myPropInfo.GetValue(this, null);
                }
            }
            set
            {
                // The setter has no null check. For an unknown name GetProperty returns null and
                // the call throws a NullReferenceException, and a value of the wrong type makes
                // SetValue throw. A known name goes through the normal setter, so change
                // notification still happens.
                typeof(QuoteDataViewModel).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        public object dataObj
        {
            get { return m_objModel.dataObj; }
            set
            {
                // The property type is object, so == compares references. Assigning the same
                // instance again raises no notification, while an equal but distinct object does.
                if (m_objModel.dataObj == value) return;
                m_objModel.dataObj = value;
                OnPropertyChanged("dataObj");
            }
        }

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string Symbol
        {
            get { return m_objModel.Symbol; }
            set
            {
                // Every setter in this class follows this pattern. It returns early when the model
                // already holds an equal value, so bindings are not refreshed needlessly;
                // otherwise it stores into m_objModel and raises OnPropertyChanged with the name
                // as a string literal. That literal has to be kept in step with the property name
                // when renaming, or bound views stop updating.
                if (m_objModel.Symbol == value) return;
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// 匯率顯示小數位數
        /// </summary>
        public int DigitSize
        {
            get { return m_objModel.DigitSize; }
            set
            {
                // Passed as the last argument to every Util.ConvertToDisplay2 call in Update. It
                // therefore has to be set before Update runs for prices to be formatted with the
                // intended number of decimals.
                if (m_objModel.DigitSize == value) return;
                m_objModel.DigitSize = value;
                OnPropertyChanged("DigitSize");
            }
        }

        //是否為試撮判斷
        public bool IsSim
        {
            get { return m_objModel.IsSim; }
            set
            {
                // Update reads this flag to show simulated values instead of live ones for the
                // bid, ask, trading price, change and trade volume. Update recomputes it only for
                // symbols containing ".TWF.". For any other symbol the flag keeps whatever value
                // it already had, which is false unless something outside Update set it.
                if (m_objModel.IsSim == value) return;
                m_objModel.IsSim = value;
                OnPropertyChanged("IsSim");
            }
        }

        /// <summary>
        /// Update always writes 0 here, the top of the 23-unit candlestick area.
        /// </summary>
        public long KBarHighPrice
        {
            get { return m_objModel.KBarHighPrice; }
            set
            {
                if (m_objModel.KBarHighPrice == value) return;
                m_objModel.KBarHighPrice = value;
                OnPropertyChanged("KBarHighPrice");
            }
        }

        /// <summary>
        /// Update writes 23 here, the bottom of the candlestick area. It writes 0 when the session
        /// high equals the low, so the wick collapses for a flat bar.
        /// </summary>
        public long KBarLowPrice
        {
            get { return m_objModel.KBarLowPrice; }
            set
            {
                if (m_objModel.KBarLowPrice == value) return;
                m_objModel.KBarLowPrice = value;
                OnPropertyChanged("KBarLowPrice");
            }
        }

        /// <summary>
        /// Vertical offset of the upper edge of the candlestick body inside the 0..23 area. Update
        /// derives it from the larger of the opening and trading price and stores 0 when the offset
        /// falls outside that range.
        /// </summary>
        public long KBarOpen
        {
            get { return m_objModel.KBarOpen; }
            set
            {
                if (m_objModel.KBarOpen == value) return;
                m_objModel.KBarOpen = value;
                OnPropertyChanged("KBarOpen");
            }
        }

        /// <summary>
        /// Vertical offset of the lower edge of the candlestick body, derived from the smaller of
        /// the opening and trading price, with the same 0..23 range rule as KBarOpen.
        /// </summary>
        public long KBarClose
        {
            get { return m_objModel.KBarClose; }
            set
            {
                if (m_objModel.KBarClose == value) return;
                m_objModel.KBarClose = value;
                OnPropertyChanged("KBarClose");
            }
        }

        public SolidColorBrush KBarColor
        {
            get { return m_objModel.KBarColor; }
            set
            {
                // SolidColorBrush does not overload ==, so this check compares references.
                // Reassigning the same shared brush from TWStockSpreadModule on every update is
                // skipped, but a newly created brush with the same colour still notifies.
                if (m_objModel.KBarColor == value) return;
                m_objModel.KBarColor = value;
                OnPropertyChanged("KBarColor");
            }
        }

        /// <summary>
        /// Holds the bid share of the combined ten bid and ten ask volume levels, from 0 to 1.
        /// Update stores -1 when both totals are zero, and the two width strings test for exactly
        /// that value.
        /// </summary>
        public double BarChartPercent
        {
            get { return m_objModel.BarChartPercent; }
            set
            {
                if (m_objModel.BarChartPercent == value) return;
                m_objModel.BarChartPercent = value;
                OnPropertyChanged("BarChartPercent");
            }
        }

        /// <summary>
        /// Holds a star-sized grid length such as "0.75*" for the bid part of the volume bar, or
        /// "0" when there is no volume. BarChartWidth2 carries the complementary share, so the two
        /// parts together fill the bar.
        /// </summary>
        public string BarChartWidth1
        {
            get { return m_objModel.BarChartWidth1; }
            set
            {
                if (m_objModel.BarChartWidth1 == value) return;
                m_objModel.BarChartWidth1 = value;
                OnPropertyChanged("BarChartWidth1");
            }
        }

        public string BarChartWidth2
        {
            get { return m_objModel.BarChartWidth2; }
            set
            {
                if (m_objModel.BarChartWidth2 == value) return;
                m_objModel.BarChartWidth2 = value;
                OnPropertyChanged("BarChartWidth2");
            }
        }

        /// <summary>
        /// 依Symbol組合而成商品的顯示名稱：四個字母的商品代號(不包括交易所代號)
        /// </summary>
        public string ShowSymbolName
        {
            get { return m_objModel.ShowSymbolName; }
            set
            {
                if (m_objModel.ShowSymbolName == value) return;
                m_objModel.ShowSymbolName = value;
                OnPropertyChanged("ShowSymbolName");
            }
        }

        public string ShowStar
        {
            get { return m_objModel.ShowStar; }
            set
            {
                if (m_objModel.ShowStar == value) return;
                m_objModel.ShowStar = value;
                OnPropertyChanged("ShowStar");
            }
        }

        /// <summary>
        /// 買價，內容為"-"時表示無效的Bid；試撮時遇哨兵值需顯示市價
        /// </summary>
        public string ShowBid
        {
            get { return m_objModel.ShowBid; }
            set
            {
                if (m_objModel.ShowBid == value) return;
                m_objModel.ShowBid = value;
                OnPropertyChanged("ShowBid");
            }
        }

        /// <summary>
        /// 賣價，內容為"-"時表示無效的Ask；試撮時遇哨兵值需顯示市價
        /// </summary>
        public string ShowAsk
        {
            get { return m_objModel.ShowAsk; }
            set
            {
                if (m_objModel.ShowAsk == value) return;
                m_objModel.ShowAsk = value;
                OnPropertyChanged("ShowAsk");
            }
        }

        /// <summary>
        /// 成交價，內容為"-"時表示無效的TradingPrice
        /// </summary>
        public string ShowTradingPrice
        {
            get { return m_objModel.ShowTradingPrice; }
            set
            {
                if (m_objModel.ShowTradingPrice == value) return;
                m_objModel.ShowTradingPrice = value;
                OnPropertyChanged("ShowTradingPrice");
            }
        }

        /// <summary>
        /// 成交量，內容為"-"時表示無效的TradeQuantity
        /// </summary>
        public string ShowTradeQuantity
        {
            get { return m_objModel.ShowTradeQuantity; }
            set
            {
                if (m_objModel.ShowTradeQuantity == value) return;
                m_objModel.ShowTradeQuantity = value;
                OnPropertyChanged("ShowTradeQuantity");
            }
        }

        /// <summary>
        /// 總成交量(指盤中成交量)，內容為"-"時表示無效的TradeVolume
        /// </summary>
        public string ShowTradeVolume
        {
            get { return m_objModel.ShowTradeVolume; }
            set
            {
                if (m_objModel.ShowTradeVolume == value) return;
                m_objModel.ShowTradeVolume = value;
                OnPropertyChanged("ShowTradeVolume");
            }
        }

        /// <summary>
        /// 漲跌點數，內容為"-"時表示無效的Change
        /// </summary>
        public string ShowChange
        {
            get { return m_objModel.ShowChange; }
            set
            {
                if (m_objModel.ShowChange == value) return;
                m_objModel.ShowChange = value;
                OnPropertyChanged("ShowChange");
            }
        }

        /// <summary>
        /// 漲跌百分比，內容為"-"表示無效的LongChange
        /// </summary>
        public string ShowChangePercent
        {
            get { return m_objModel.ShowChangePercent; }
            set
            {
                if (m_objModel.ShowChangePercent == value) return;
                m_objModel.ShowChangePercent = value;
                OnPropertyChanged("ShowChangePercent");
            }
        }

        /// <summary>
        /// 最高價，內容為"-"時表示無效的HighPrice
        /// </summary>
        public string ShowHighPrice
        {
            get { return m_objModel.ShowHighPrice; }
            set
            {
                if (m_objModel.ShowHighPrice == value) return;
                m_objModel.ShowHighPrice = value;
                OnPropertyChanged("ShowHighPrice");
            }
        }

        /// <summary>
        /// 最低價，內容為"-"時表示無效的LowPrice
        /// </summary>
        public string ShowLowPrice
        {
            get { return m_objModel.ShowLowPrice; }
            set
            {
                if (m_objModel.ShowLowPrice == value) return;
                m_objModel.ShowLowPrice = value;
                OnPropertyChanged("ShowLowPrice");
            }
        }

        /// <summary>
        /// 買量，內容為"-"表示無效的BidVolume
        /// </summary>
        public string ShowBidVolume
        {
            get { return m_objModel.ShowBidVolume; }
            set
            {
                if (m_objModel.ShowBidVolume == value) return;
                m_objModel.ShowBidVolume = value;
                OnPropertyChanged("ShowBidVolume");
            }
        }

        /// <summary>
        /// 參考價，內容為"-"表示無效的ReferencePrice
        /// </summary>
        public string ShowReferencePrice
        {
            get { return m_objModel.ShowReferencePrice; }
            set
            {
                if (m_objModel.ShowReferencePrice == value) return;
                m_objModel.ShowReferencePrice = value;
                OnPropertyChanged("ShowReferencePrice");
            }
        }

        /// <summary>
        /// 賣量，內容為"-"表示無效的AskVolume
        /// </summary>
        public string ShowAskVolume
        {
            get { return m_objModel.ShowAskVolume; }
            set
            {
                if (m_objModel.ShowAskVolume == value) return;
                m_objModel.ShowAskVolume = value;
                OnPropertyChanged("ShowAskVolume");
            }
        }

        /// <summary>
        /// 開盤價，內容為"-"時表示無效的OpeningPrice
        /// </summary>
        public string ShowOpeningPrice
        {
            get { return m_objModel.ShowOpeningPrice; }
            set
            {
                if (m_objModel.ShowOpeningPrice == value) return;
                m_objModel.ShowOpeningPrice = value;
                OnPropertyChanged("ShowOpeningPrice");
            }
        }

        /// <summary>
        /// 漲停價
        /// </summary>
        public string ShowUpperLimitPrice
        {
            get { return m_objModel.ShowUpperLimitPrice; }
            set
            {
                if (m_objModel.ShowUpperLimitPrice == value) return;
                m_objModel.ShowUpperLimitPrice = value;
                OnPropertyChanged("ShowUpperLimitPrice");
            }
        }

        /// <summary>
        /// 跌停價
        /// </summary>
        public string ShowLowerLimitPrice
        {
            get { return m_objModel.ShowLowerLimitPrice; }
            set
            {
                if (m_objModel.ShowLowerLimitPrice == value) return;
                m_objModel.ShowLowerLimitPrice = value;
                OnPropertyChanged("ShowLowerLimitPrice");
            }
        }

        /// <summary>
        /// 結算價，內容為"-"時表示無效的SettlementPrice
        /// </summary>
        public string ShowSettlementPrice
        {
            get { return m_objModel.ShowSettlementPrice; }
            set
            {
                if (m_objModel.ShowSettlementPrice == value) return;
                m_objModel.ShowSettlementPrice = value;
                OnPropertyChanged("ShowSettlementPrice");
            }
        }

        /// <summary>
        /// 昨收盤價，內容為"-"時表示無效的YClosedPrice
        /// </summary>
        public string ShowYClosedPrice
        {
            get { return m_objModel.ShowYClosedPrice; }
            set
            {
                if (m_objModel.ShowYClosedPrice == value) return;
                m_objModel.ShowYClosedPrice = value;
                OnPropertyChanged("ShowYClosedPrice");
            }
        }

        /// <summary>
        /// 昨成交量(指昨日的總成交量)，內容為"-"時表示無效的YTradeVolume
        /// </summary>
        public string ShowYTradeVolume
        {
            get { return m_objModel.ShowYTradeVolume; }
            set
            {
                if (m_objModel.ShowYTradeVolume == value) return;
                m_objModel.ShowYTradeVolume = value;
                OnPropertyChanged("ShowYTradeVolume");
            }
        }

        /// <summary>
        /// 未平倉量，內容為"-"時表示無效的OpenInterest
        /// </summary>
        public string ShowOpenInterest
        {
            get { return m_objModel.ShowOpenInterest; }
            set
            {
                if (m_objModel.ShowOpenInterest == value) return;
                m_objModel.ShowOpenInterest = value;
                OnPropertyChanged("ShowOpenInterest");
            }
        }

        /// <summary>
        /// 昨未平倉量，內容為"-"時表示無效的YOpenInterest
        /// </summary>
        public string ShowYOpenInterest
        {
            get { return m_objModel.ShowYOpenInterest; }
            set
            {
                if (m_objModel.ShowYOpenInterest == value) return;
                m_objModel.ShowYOpenInterest = value;
                OnPropertyChanged("ShowYOpenInterest");
            }
        }

        /// <summary>
        /// 顯示該商品的成交時間
        /// </summary>
        public string ShowTime
        {
            get { return m_objModel.ShowTime; }
            set
            {
                if (m_objModel.ShowTime == value) return;
                m_objModel.ShowTime = value;
                OnPropertyChanged("ShowTime");
            }
        }

        /// <summary>
        /// 顯示股票、期貨代碼
        /// </summary>
        public string ShowSymbol
        {
            get { return m_objModel.ShowSymbol; }
            set
            {
                if (m_objModel.ShowSymbol == value) return;
                m_objModel.ShowSymbol = value;
                OnPropertyChanged("ShowSymbol");
            }
        }

        /// <summary>
        /// 顯示商品代號(不包括交易所代號)
        /// </summary>
        public string ShowSymbolCode
        {
            get { return m_objModel.ShowSymbolCode; }
            set
            {
                if (m_objModel.ShowSymbolCode == value) return;
                m_objModel.ShowSymbolCode = value;
                OnPropertyChanged("ShowSymbolCode");
            }
        }

        /// <summary>
        /// 委買總量(TotalBidVolume)
        /// </summary>
        public string ShowWrkBuys
        {
            get { return m_objModel.ShowWrkBuys; }
            set
            {
                if (m_objModel.ShowWrkBuys == value) return;
                m_objModel.ShowWrkBuys = value;
                OnPropertyChanged("ShowWrkBuys");
            }
        }

        /// <summary>
        /// 委賣總量(TotalAskVolume)
        /// </summary>
        public string ShowWrkSells
        {
            get { return m_objModel.ShowWrkSells; }
            set
            {
                if (m_objModel.ShowWrkSells == value) return;
                m_objModel.ShowWrkSells = value;
                OnPropertyChanged("ShowWrkSells");
            }
        }

        /// <summary>
        /// 外盤量，無效時顯示"0"
        /// </summary>
        public string ShowBuyCount
        {
            get { return m_objModel.ShowBuyCount; }
            set
            {
                if (m_objModel.ShowBuyCount == value) return;
                m_objModel.ShowBuyCount = value;
                OnPropertyChanged("ShowBuyCount");
            }
        }

        /// <summary>
        /// 內盤量，無效時顯示"0"
        /// </summary>
        public string ShowSellCount
        {
            get { return m_objModel.ShowSellCount; }
            set
            {
                if (m_objModel.ShowSellCount == value) return;
                m_objModel.ShowSellCount = value;
                OnPropertyChanged("ShowSellCount");
            }
        }

        /// <summary>
        /// 開市日期，內容為"-"時表示無效的BeginDate
        /// </summary>
        public string ShowBeginDate
        {
            get { return m_objModel.ShowBeginDate; }
            set
            {
                if (m_objModel.ShowBeginDate == value) return;
                m_objModel.ShowBeginDate = value;
                OnPropertyChanged("ShowBeginDate");
            }
        }

        /// <summary>
        /// 閉市日期，內容為"-"時表示無效的EndDate
        /// </summary>
        public string ShowEndDate
        {
            get { return m_objModel.ShowEndDate; }
            set
            {
                if (m_objModel.ShowEndDate == value) return;
                m_objModel.ShowEndDate = value;
                OnPropertyChanged("ShowEndDate");
            }
        }

        /// <summary>
        /// 交易所
        /// </summary>
        public string ShowExchange
        {
            get { return m_objModel.ShowExchange; }
            set
            {
                if (m_objModel.ShowExchange == value) return;
                m_objModel.ShowExchange = value;
                OnPropertyChanged("ShowExchange");
            }
        }

        /// <summary>
        /// 來源
        /// </summary>
        public string ShowQuoteSource
        {
            get { return m_objModel.ShowQuoteSource; }
            set
            {
                if (m_objModel.ShowQuoteSource == value) return;
                m_objModel.ShowQuoteSource = value;
                OnPropertyChanged("ShowQuoteSource");
            }
        }

        /// <summary>
        /// 國內動態試撮價格
        /// </summary>
        public string ShowSimPrice
        {
            get { return m_objModel.ShowSimPrice; }
            set
            {
                if (m_objModel.ShowSimPrice == value) return;
                m_objModel.ShowSimPrice = value;
                OnPropertyChanged("ShowSimPrice");
            }
        }

        /// <summary>
        /// 國內動態試撮量
        /// </summary>
        public string ShowSimVolume
        {
            get { return m_objModel.ShowSimVolume; }
            set
            {
                if (m_objModel.ShowSimVolume == value) return;
                m_objModel.ShowSimVolume = value;
                OnPropertyChanged("ShowSimVolume");
            }
        }

        /// <summary>
        /// 國內動態試撮漲跌
        /// </summary>
        public string ShowSimChange
        {
            get { return m_objModel.ShowSimChange; }
            set
            {
                if (m_objModel.ShowSimChange == value) return;
                m_objModel.ShowSimChange = value;
                OnPropertyChanged("ShowSimChange");
            }
        }

        /// <summary>
        /// 交易所顯示狀態，限國內 : 0=>"正常" 1=>"試撮" 2=>"禁刪" 3=>"收盤"
        /// </summary>
        public string ShowStatus
        {
            get { return m_objModel.ShowStatus; }
            set
            {
                if (m_objModel.ShowStatus == value) return;
                m_objModel.ShowStatus = value;
                OnPropertyChanged("ShowStatus");
            }
        }

        /// <summary>
        /// 買價
        /// </summary>
        public long LongBid
        {
            // Holds the bid actually displayed. For ".TWF." symbols this may be the value at quote
            // index 70 instead of quote.Bid. BidChangeColorOver reads it to recompute the normal
            // bid colours after a flash, so Update has to set it before the timer can tick.
            get { return m_objModel.LongBid; }
            set
            {
                if (m_objModel.LongBid == value) return;
                m_objModel.LongBid = value;
                OnPropertyChanged("LongBid");
            }
        }

        /// <summary>
        /// 賣價
        /// </summary>
        public long LongAsk
        {
            get { return m_objModel.LongAsk; }
            set
            {
                if (m_objModel.LongAsk == value) return;
                m_objModel.LongAsk = value;
                OnPropertyChanged("LongAsk");
            }
        }

        /// <summary>
        /// 成交價
        /// </summary>
        public long LongTradePrice
        {
            // Always holds the live quote.TradingPrice, even while IsSim makes ShowTradingPrice
            // display the simulated price. The restore colour after a trade-price flash is
            // therefore based on the live price.
            get { return m_objModel.LongTradePrice; }
            set
            {
                if (m_objModel.LongTradePrice == value) return;
                m_objModel.LongTradePrice = value;
                OnPropertyChanged("LongTradePrice");
            }
        }

        /// <summary>
        /// 參考價
        /// </summary>
        public long LongReferencePrice
        {
            // Holds the quote reference price, or the previous close when the reference is absent.
            // Every colour helper call in this class compares against it.
            get { return m_objModel.LongReferencePrice; }
            set
            {
                if (m_objModel.LongReferencePrice == value) return;
                m_objModel.LongReferencePrice = value;
                OnPropertyChanged("LongReferencePrice");
            }
        }

        /// <summary>
        /// 漲停價
        /// </summary>
        public long LongUpperLimitPrice
        {
            get { return m_objModel.LongUpperLimitPrice; }
            set
            {
                if (m_objModel.LongUpperLimitPrice == value) return;
                m_objModel.LongUpperLimitPrice = value;
                OnPropertyChanged("LongUpperLimitPrice");
            }
        }

        /// <summary>
        /// 跌停價
        /// </summary>
        public long LongLowerLimitPrice
        {
            get { return m_objModel.LongLowerLimitPrice; }
            set
            {
                if (m_objModel.LongLowerLimitPrice == value) return;
                m_objModel.LongLowerLimitPrice = value;
                OnPropertyChanged("LongLowerLimitPrice");
            }
        }

        /// <summary>
        /// 總成交量(指盤中成交量)
        /// </summary>
        public long LongTradeVolume
        {
            // Always taken from quote.TradeVolume. In simulated mode ShowTradeVolume shows the
            // simulated volume instead, so the text and this number can differ.
            get { return m_objModel.LongTradeVolume; }
            set
            {
                if (m_objModel.LongTradeVolume == value) return;
                m_objModel.LongTradeVolume = value;
                OnPropertyChanged("LongTradeVolume");
            }
        }

        /// <summary>
        /// 昨成交量(指昨日的總成交量)
        /// </summary>
        public long LongYTradeVolume
        {
            get { return m_objModel.LongYTradeVolume; }
            set
            {
                if (m_objModel.LongYTradeVolume == value) return;
                m_objModel.LongYTradeVolume = value;
                OnPropertyChanged("LongYTradeVolume");
            }
        }

        /// <summary>
        /// 讓程式計算得到比較精確的漲跌比率數字
        /// </summary>
        public double douChangePercent
        {
            get { return m_objModel.douChangePercent; }
            set
            {
                // Setting NaN raises a notification every time, because NaN never compares equal
                // to itself. Update produces NaN when both the change and the reference price are
                // 0.
                if (m_objModel.douChangePercent == value) return;
                m_objModel.douChangePercent = value;
                OnPropertyChanged("douChangePercent");
            }
        }

        /// <summary>
        /// 讓程式計算得到比較精確的振幅比率數字
        /// </summary>
        public double douAmplitudePercent
        {
            get { return m_objModel.douAmplitudePercent; }
            set
            {
                if (m_objModel.douAmplitudePercent == value) return;
                m_objModel.douAmplitudePercent = value;
                OnPropertyChanged("douAmplitudePercent");
            }
        }

        /// <summary>
        /// 買價與賣價之價差
        /// </summary>
        public long LongSpread
        {
            get { return m_objModel.LongSpread; }
            set
            {
                if (m_objModel.LongSpread == value) return;
                m_objModel.LongSpread = value;
                OnPropertyChanged("LongSpread");
            }
        }

        public long LongMargin
        {
            get { return m_objModel.LongMargin; }
            set
            {
                if (m_objModel.LongMargin == value) return;
                m_objModel.LongMargin = value;
                OnPropertyChanged("LongMargin");
            }
        }

        /// <summary>
        /// 漲跌
        /// </summary>
        public long LongChange
        {
            get { return m_objModel.LongChange; }
            set
            {
                if (m_objModel.LongChange == value) return;
                m_objModel.LongChange = value;
                OnPropertyChanged("LongChange");
            }
        }

        /// <summary>
        /// 更改後的Bid字體顏色
        /// </summary>
        public SolidColorBrush Bid_Foreground
        {

            get { return m_objModel.Bid_Foreground; }
            set
            {
                if (m_objModel.Bid_Foreground == value) return;
                m_objModel.Bid_Foreground = value;
                OnPropertyChanged("Bid_Foreground");
            }
        }

        /// <summary>
        /// 更改後的Bid背景顏色
        /// </summary>
        public SolidColorBrush Bid_Background
        {

            get { return m_objModel.Bid_Background; }
            set
            {
                if (m_objModel.Bid_Background == value) return;
                m_objModel.Bid_Background = value;
                OnPropertyChanged("Bid_Background");
            }
        }

        /// <summary>
        /// 更改後的Ask字體顏色
        /// </summary>
        public SolidColorBrush Ask_Foreground
        {

            get { return m_objModel.Ask_Foreground; }
            set
            {
                if (m_objModel.Ask_Foreground == value) return;
                m_objModel.Ask_Foreground = value;
                OnPropertyChanged("Ask_Foreground");
            }
        }

        /// <summary>
        /// 更改後的Ask背景顏色
        /// </summary>
        public SolidColorBrush Ask_Background
        {

            get { return m_objModel.Ask_Background; }
            set
            {
                if (m_objModel.Ask_Background == value) return;
                m_objModel.Ask_Background = value;
                OnPropertyChanged("Ask_Background");
            }
        }

        /// <summary>
        /// 更改後的成交價字體顏色
        /// </summary>
        public SolidColorBrush TradingPrice_Foreground
        {

            get { return m_objModel.TradingPrice_Foreground; }
            set
            {
                if (m_objModel.TradingPrice_Foreground == value) return;
                m_objModel.TradingPrice_Foreground = value;
                OnPropertyChanged("TradingPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的成交價背景顏色
        /// </summary>
        public SolidColorBrush TradingPrice_Background
        {

            get { return m_objModel.TradingPrice_Background; }
            set
            {
                if (m_objModel.TradingPrice_Background == value) return;
                m_objModel.TradingPrice_Background = value;
                OnPropertyChanged("TradingPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的TradeQuantity字體顏色
        /// </summary>
        public SolidColorBrush TradeQuantity_Foreground
        {

            get { return m_objModel.TradeQuantity_Foreground; }
            set
            {
                if (m_objModel.TradeQuantity_Foreground == value) return;
                m_objModel.TradeQuantity_Foreground = value;
                OnPropertyChanged("TradeQuantity_Foreground");
            }
        }

        /// <summary>
        /// 更改後的TradeQuantity背景顏色
        /// </summary>
        public SolidColorBrush TradeQuantity_Background
        {

            get { return m_objModel.TradeQuantity_Background; }
            set
            {
                if (m_objModel.TradeQuantity_Background == value) return;
                m_objModel.TradeQuantity_Background = value;
                OnPropertyChanged("TradeQuantity_Background");
            }
        }

        /// <summary>
        /// 更改後的Change字體顏色
        /// </summary>
        public SolidColorBrush Change_Foreground
        {

            get { return m_objModel.Change_Foreground; }
            set
            {
                if (m_objModel.Change_Foreground == value) return;
                m_objModel.Change_Foreground = value;
                OnPropertyChanged("Change_Foreground");
            }
        }

        /// <summary>
        /// 更改後的Change背景顏色
        /// </summary>
        public SolidColorBrush Change_Background
        {

            get { return m_objModel.Change_Background; }
            set
            {
                if (m_objModel.Change_Background == value) return;
                m_objModel.Change_Background = value;
                OnPropertyChanged("Change_Background");
            }
        }

        /// <summary>
        /// 更改後的ChangePercent字體顏色
        /// </summary>
        public SolidColorBrush ChangePercent_Foreground
        {

            get { return m_objModel.ChangePercent_Foreground; }
            set
            {
                if (m_objModel.ChangePercent_Foreground == value) return;
                m_objModel.ChangePercent_Foreground = value;
                OnPropertyChanged("ChangePercent_Foreground");
            }
        }

        /// <summary>
        /// 更改後的ChangePercent背景顏色
        /// </summary>
        public SolidColorBrush ChangePercent_Background
        {

            get { return m_objModel.ChangePercent_Background; }
            set
            {
                if (m_objModel.ChangePercent_Background == value) return;
                m_objModel.ChangePercent_Background = value;
                OnPropertyChanged("ChangePercent_Background");
            }
        }

        /// <summary>
        /// 更改後的最高價字體顏色
        /// </summary>
        public SolidColorBrush HighPrice_Foreground
        {

            get { return m_objModel.HighPrice_Foreground; }
            set
            {
                if (m_objModel.HighPrice_Foreground == value) return;
                m_objModel.HighPrice_Foreground = value;
                OnPropertyChanged("HighPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的最高價背景顏色
        /// </summary>
        public SolidColorBrush HighPrice_Background
        {

            get { return m_objModel.HighPrice_Background; }
            set
            {
                if (m_objModel.HighPrice_Background == value) return;
                m_objModel.HighPrice_Background = value;
                OnPropertyChanged("HighPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的最低價字體顏色
        /// </summary>
        public SolidColorBrush LowPrice_Foreground
        {

            get { return m_objModel.LowPrice_Foreground; }
            set
            {
                if (m_objModel.LowPrice_Foreground == value) return;
                m_objModel.LowPrice_Foreground = value;
                OnPropertyChanged("LowPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的最低價背景顏色
        /// </summary>
        public SolidColorBrush LowPrice_Background
        {

            get { return m_objModel.LowPrice_Background; }
            set
            {
                if (m_objModel.LowPrice_Background == value) return;
                m_objModel.LowPrice_Background = value;
                OnPropertyChanged("LowPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的開盤價文字顏色
        /// </summary>
        public SolidColorBrush OpeningPrice_Foreground
        {

            get { return m_objModel.OpeningPrice_Foreground; }
            set
            {
                if (m_objModel.OpeningPrice_Foreground == value) return;
                m_objModel.OpeningPrice_Foreground = value;
                OnPropertyChanged("OpeningPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的開盤價背景顏色
        /// </summary>
        public SolidColorBrush OpeningPrice_Background
        {

            get { return m_objModel.OpeningPrice_Background; }
            set
            {
                if (m_objModel.OpeningPrice_Background == value) return;
                m_objModel.OpeningPrice_Background = value;
                OnPropertyChanged("OpeningPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的漲停價背景顏色
        /// </summary>
        public SolidColorBrush UpperLimitPrice_Background
        {

            get { return m_objModel.UpperLimitPrice_Background; }
            set
            {
                if (m_objModel.UpperLimitPrice_Background == value) return;
                m_objModel.UpperLimitPrice_Background = value;
                OnPropertyChanged("UpperLimitPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的跌停價背景顏色
        /// </summary>
        public SolidColorBrush LowerLimitPrice_Background
        {

            get { return m_objModel.LowerLimitPrice_Background; }
            set
            {
                if (m_objModel.LowerLimitPrice_Background == value) return;
                m_objModel.LowerLimitPrice_Background = value;
                OnPropertyChanged("LowerLimitPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的結算價字體顏色
        /// </summary>
        public SolidColorBrush SettlementPrice_Foreground
        {

            get { return m_objModel.SettlementPrice_Foreground; }
            set
            {
                if (m_objModel.SettlementPrice_Foreground == value) return;
                m_objModel.SettlementPrice_Foreground = value;
                OnPropertyChanged("SettlementPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的結算價背景顏色
        /// </summary>
        public SolidColorBrush SettlementPrice_Background
        {

            get { return m_objModel.SettlementPrice_Background; }
            set
            {
                if (m_objModel.SettlementPrice_Background == value) return;
                m_objModel.SettlementPrice_Background = value;
                OnPropertyChanged("SettlementPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的試撮價字體顏色
        /// </summary>
        public SolidColorBrush SimPrice_Foreground
        {

            get { return m_objModel.SimPrice_Foreground; }
            set
            {
                if (m_objModel.SimPrice_Foreground == value) return;
                m_objModel.SimPrice_Foreground = value;
                OnPropertyChanged("SimPrice_Foreground");
            }
        }

        /// <summary>
        /// 更改後的試撮價背景顏色
        /// </summary>
        public SolidColorBrush SimPrice_Background
        {

            get { return m_objModel.SimPrice_Background; }
            set
            {
                if (m_objModel.SimPrice_Background == value) return;
                m_objModel.SimPrice_Background = value;
                OnPropertyChanged("SimPrice_Background");
            }
        }

        /// <summary>
        /// 更改後的試撮價漲跌字體顏色
        /// </summary>
        public SolidColorBrush SimChange_Foreground
        {

            get { return m_objModel.SimChange_Foreground; }
            set
            {
                if (m_objModel.SimChange_Foreground == value) return;
                m_objModel.SimChange_Foreground = value;
                OnPropertyChanged("SimChange_Foreground");
            }
        }

        /// <summary>
        /// 更改後的試撮價漲跌背景顏色
        /// </summary>
        public SolidColorBrush SimChange_Background
        {

            get { return m_objModel.SimChange_Background; }
            set
            {
                if (m_objModel.SimChange_Background == value) return;
                m_objModel.SimChange_Background = value;
                OnPropertyChanged("SimChange_Background");
            }
        }

        /// <summary>
        /// Bid變色時間計數器
        /// </summary>
        public DispatcherTimer ChangeBidColorTimer
        {

            // Update stops and restarts this timer, and its Tick handler stops it after one tick,
            // so it acts as a one-shot delay that restarts with every change.
            get { return m_objModel.ChangeBidColorTimer; }
            set
            {
                if (m_objModel.ChangeBidColorTimer == value) return;
                m_objModel.ChangeBidColorTimer = value;
                OnPropertyChanged("ChangeBidColorTimer");
            }
        }

        /// <summary>
        /// Ask變色時間計數器
        /// </summary>
        public DispatcherTimer ChangeAskColorTimer
        {

            get { return m_objModel.ChangeAskColorTimer; }
            set
            {
                if (m_objModel.ChangeAskColorTimer == value) return;
                m_objModel.ChangeAskColorTimer = value;
                OnPropertyChanged("ChangeAskColorTimer");
            }
        }

        /// <summary>
        /// 成交價變色時間計數器
        /// </summary>
        public DispatcherTimer ChangeTradePriceColorTimer
        {

            get { return m_objModel.ChangeTradePriceColorTimer; }
            set
            {
                if (m_objModel.ChangeTradePriceColorTimer == value) return;
                m_objModel.ChangeTradePriceColorTimer = value;
                OnPropertyChanged("ChangeTradePriceColorTimer");
            }
        }

        /// <summary>
        /// 商品基本資料模型
        /// </summary>
        private Models.QuoteData m_objModel = new Models.QuoteData();

        /// <summary>
        /// 建構函式
        /// </summary>
        public QuoteDataViewModel()
        {
            // Each DispatcherTimer attaches to the Dispatcher of the constructing thread. Build
            // the view model on the UI thread so the Tick handlers run there, next to the bindings
            // they update.
            try
            {
                ChangeBidColorTimer = new DispatcherTimer();
                // Each handler is attached before its interval is set. Nothing starts the timers
                // here; only Update starts them, when a value changes while flashing is enabled.
                ChangeBidColorTimer.Tick += new EventHandler(BidChangeColorOver);
                // This interval is how long a changed bid stays in the update colours before
                // BidChangeColorOver restores the normal colours. The ask and trade price timers
                // use the same 800 ms.
                ChangeBidColorTimer.Interval = TimeSpan.FromMilliseconds(800);
                ChangeAskColorTimer = new DispatcherTimer();
                ChangeAskColorTimer.Tick += new EventHandler(AskChangeColorOver);
                ChangeAskColorTimer.Interval = TimeSpan.FromMilliseconds(800);
                ChangeTradePriceColorTimer = new DispatcherTimer();
                ChangeTradePriceColorTimer.Tick += new EventHandler(TradePriceChangeColorOver);
                ChangeTradePriceColorTimer.Interval = TimeSpan.FromMilliseconds(800);
            }
            catch (Exception ex)
            {
                // A failure is logged as an exception and swallowed, so construction still
                // succeeds. Any timer not yet created stays null, and a later Update would throw
                // at Stop and end in its own catch.
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 更新報價資料
        /// </summary>
        public void Update(QuoteDataFuture quote)
        {
            try
            {
                // Points dataObj at this instance. A notification is raised only on the first
                // Update, because the reference never changes afterwards.
                dataObj = this;

                //【IsSim】========================================================================
                if (Symbol.Contains(".TWF."))
                {
                    // Resolves the display texts for status 1 and status 2 through
                    // Func.GetResource. ShowStatus is compared against those texts, so the match
                    // works with whatever resource text is loaded.
                    string strStatus2 = (Func.GetResource(
                        "TWStockSpread.QuoteDataGrid.Status.1", "試撮")).ToString();
                    string strStatus3 = (Func.GetResource(
                        "TWStockSpread.QuoteDataGrid.Status.2", "禁刪")).ToString();

                    // IsSim depends on ShowStatus as it already stands, not on this quote, because
                    // ShowStatus is never set in Update. A status change has to arrive before
                    // Update to affect this call, and a null ShowStatus throws here and aborts the
                    // whole update.
                    if (ShowStatus.Equals(strStatus2) || ShowStatus.Equals(strStatus3))
                    {
                        IsSim = true;
                    }
                    else
                    {
                        IsSim = false;
                    }
                }

                //【ShowBid】========================================================================
                bool bIsBidPriceChange = false;
                // The previous display text is captured before ShowBid is overwritten. The flash
                // decision below therefore compares old text with new text rather than raw prices,
                // so a change in formatting alone also counts as a change.
                string strOldShowBid = ShowBid;

                long longBid = quote.Bid;

                // For ".TWF." symbols the value at index 70 replaces the quote bid when it is
                // present and higher. For example, a quote bid of 1000 with index 70 at 1005 gives
                // longBid 1005, while index 70 at 995 keeps 1000.
                if (Symbol.Contains(".TWF.") == true && quote.GetValueFromIndex(70) != long.MinValue
                    && quote.GetValueFromIndex(70) > longBid)
                {
                    longBid = quote.GetValueFromIndex(70);
                }

                // These two magnitudes are the sentinel values mentioned in the ShowBid summary.
                // Only a ".TWF." symbol in simulated mode shows the localised market-price text;
                // any other symbol formats the sentinel like an ordinary price.
                if (longBid == 999999999000L || longBid == -999999999000L)
                {
                    if (Symbol.Contains(".TWF.") == true && IsSim == true)
                    {
                        ShowBid = (Func.GetResource(
                            "TWStockSpread.QuoteDataGrid.Market", "市價")).ToString();
                    }
                    else
                    {
                        ShowBid = (longBid == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longBid, true, DigitSize);
                    }
                }
                else
                {
                    // long.MinValue marks an absent bid and shows "-". Any other value is
                    // formatted by Util.ConvertToDisplay2 with the symbol and DigitSize.
                    ShowBid = (longBid == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longBid, true, DigitSize);
                }

                // Stored right after the display text, so LongBid and ShowBid describe the same
                // price, including the index-70 substitution.
                LongBid = longBid;

                if (!strOldShowBid.Equals('-'))
                {
                    if (ShowBid.Equals(strOldShowBid))
                    {
                        bIsBidPriceChange = false;
                    }
                    else
                    {
                        bIsBidPriceChange = true;
                    }
                }

                //【ShowAsk】========================================================================
                bool bIsAskPriceChange = false;
                string strOldShowAsk = ShowAsk;

                long longAsk = quote.Ask;

                // Mirrors the bid rule with the opposite comparison: index 72 replaces the quote
                // ask when it is present and lower. For example, an ask of 1000 with index 72 at
                // 998 gives longAsk 998.
                if (Symbol.Contains(".TWF.") == true && quote.GetValueFromIndex(72) != long.MinValue
                    && quote.GetValueFromIndex(72) < longAsk)
                {
                    longAsk = quote.GetValueFromIndex(72);
                }

                // The ask uses the same sentinel handling as the bid, so the market-price text
                // appears only for a ".TWF." symbol in simulated mode.
                if (longAsk == 999999999000L || longAsk == -999999999000L)
                {
                    if (Symbol.Contains(".TWF.") == true && IsSim == true)
                    {
                        ShowAsk = (Func.GetResource(
                            "TWStockSpread.QuoteDataGrid.Market", "市價")).ToString();
                    }
                    else
                    {
                        ShowAsk = (longAsk == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longAsk, true, DigitSize);
                    }
                }
                else
                {
                    ShowAsk = (longAsk == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longAsk, true, DigitSize);
                }

                // Kept in step with ShowAsk so that AskChangeColorOver restores colours for the
                // ask that is actually shown.
                LongAsk = longAsk;

                if (!strOldShowAsk.Equals('-'))
                {
                    if (ShowAsk.Equals(strOldShowAsk))
                    {
                        bIsAskPriceChange = false;
                    }
                    else
                    {
                        bIsAskPriceChange = true;
                    }
                }

                //【ShowTradeQuantity】========================================================================
                ShowTradeQuantity = (quote.TradeQuantity <= 0 || quote.TradeQuantity == int.MinValue) ?
                    "-" : Convert.ToString(quote.TradeQuantity);

                //【ShowReferencePrice】========================================================================
                long longReferencePrice = quote.ReferencePrice;

                // An absent reference price falls back to the previous close. That value is then
                // used for ShowReferencePrice, LongReferencePrice, the change percentage and every
                // colour comparison below.
                if (longReferencePrice == long.MinValue)
                {
                    longReferencePrice = quote.YClosedPrice;
                }

                // If both the reference price and the previous close are long.MinValue, the cell
                // shows "-". LongReferencePrice then keeps long.MinValue, which still feeds the
                // percentage and the colour helpers.
                ShowReferencePrice = (longReferencePrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longReferencePrice, true, DigitSize);
                LongReferencePrice = longReferencePrice;

                //【ShowHighPrice】========================================================================
                long longHighPrice = quote.HighPrice;

                // The high is shown as received. The candlestick step further down may raise
                // longHighPrice to the opening price, and that adjusted value, not the shown one,
                // drives the high-price colours.
                ShowHighPrice = (longHighPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longHighPrice, true, DigitSize);
                

                //【ShowLowPrice】========================================================================
                long longLowPrice = quote.LowPrice;

                ShowLowPrice = (longLowPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longLowPrice, true, DigitSize);

                //【ShowBidVolume】========================================================================
                long longBidVolume = quote.BidVolume;

                // The bid volume follows the bid chosen above. If index 70 won, its volume at
                // index 71 replaces the quote volume. If index 70 equals the quote bid, the two
                // volumes are added; for example, 5 + 3 shows 8. The first test compares against
                // the quote Bid, because longBid may already hold the index-70 value.
                if (Symbol.Contains(".TWF."))
                {
                    if (quote.GetValueFromIndex(70) != long.MinValue && quote.GetValueFromIndex(70) > quote.Bid)
                    {
                        longBidVolume = quote.GetValueFromIndex(71);
                    }
                    else if (quote.GetValueFromIndex(70) == longBid && longBid != long.MinValue)
                    {
                        longBidVolume = quote.BidVolume + quote.GetValueFromIndex(71);
                    }
                }

                // Volumes are shown as plain integers rather than through ConvertToDisplay2, so
                // DigitSize does not affect them.
                ShowBidVolume = (longBidVolume == long.MinValue) ? "-" : longBidVolume.ToString();

                //【ShowAskVolume】========================================================================
                long longAskVolume = quote.AskVolume;

                if (Symbol.Contains(".TWF."))
                {
                    // Ask volume follows the bid volume rule, using index 72 for the price and
                    // index 73 for its volume. A lower index-72 price uses only the index-73
                    // volume, and a price equal to quote.Ask adds the two, so 4 + 6 shows 10.
                    if (quote.GetValueFromIndex(72) != long.MinValue && quote.GetValueFromIndex(72) < quote.Ask)
                    {
                        longAskVolume = quote.GetValueFromIndex(73);
                    }
                    else if (quote.GetValueFromIndex(72) == longAsk && longAsk != long.MinValue)
                    {
                        longAskVolume = quote.AskVolume + quote.GetValueFromIndex(73);
                    }
                }

                ShowAskVolume = (longAskVolume == long.MinValue) ? "-" : longAskVolume.ToString();

                //【ShowOpeningPrice】========================================================================
                long longOpeningPrice = quote.OpeningPrice;

                // The opening price is shown as received. longOpeningPrice is reused later by the
                // candlestick and colour steps.
                ShowOpeningPrice = (longOpeningPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longOpeningPrice, true, DigitSize);

                //【ShowUpperLimitPrice】========================================================================
                long longUpperLimitPrice = quote.UpperLimitPrice;

                ShowUpperLimitPrice = (longUpperLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longUpperLimitPrice, true, DigitSize);
                // The limit prices are stored so the timer handlers can recompute colours later
                // without the quote.
                LongUpperLimitPrice = longUpperLimitPrice;

                //【ShowLowerLimitPrice】========================================================================
                long longLowerLimitPrice = quote.LowerLimitPrice;

                ShowLowerLimitPrice = (longLowerLimitPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longLowerLimitPrice, true, DigitSize);
                LongLowerLimitPrice = longLowerLimitPrice;

                //【ShowSettlementPrice】========================================================================
                long longSettlementPrice = quote.SettlementPrice;

                ShowSettlementPrice = (longSettlementPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longSettlementPrice, true, DigitSize);

                //【ShowYClosedPrice】========================================================================
                long longYClosedPrice = quote.YClosedPrice;

                // The previous close is hidden only when there was no volume on the previous day
                // and Month parses to a positive number. An empty or non-numeric Month reads as 0.
                ShowYClosedPrice = (quote.YTradeVolume <= 0 && Int32.TryParse(quote.Month, out int iMonth) && iMonth > 0) ?
                        "-" : Util.ConvertToDisplay2(Symbol, longYClosedPrice, true, DigitSize);

                //【ShowYTradeVolume】========================================================================
                long longYTradeVolume = quote.YTradeVolume;

                // long.MinValue shows "-" here, yet LongYTradeVolume below stores
                // quote.YTradeVolume unchanged. The numeric property can therefore hold
                // long.MinValue while the text shows "-".
                ShowYTradeVolume = (longYTradeVolume == long.MinValue) ? "-" : longYTradeVolume.ToString();

                LongYTradeVolume = quote.YTradeVolume;

                //【ShowOpenInterest】========================================================================
                long longOpenInterest = quote.OpenInterest;

                // Open interest and the previous day's open interest are printed as plain
                // integers, with "-" for long.MinValue and no DigitSize formatting.
                ShowOpenInterest = (longOpenInterest == long.MinValue) ? "-" : longOpenInterest.ToString();


                //【ShowYOpenInterest】========================================================================
                long longYOpenInterest = quote.YOpenInterest;

                ShowYOpenInterest = (longYOpenInterest == long.MinValue) ? "-" : longYOpenInterest.ToString();

                //【ShowTime】========================================================================
                string tradeDate = quote.TradeDate.ToString();
                string reqTime = null;

                // TradeDate is treated as a run of year, month and day digits. With at least eight
                // characters it is cut into four, two and two characters joined by slashes.
                // Anything shorter is left unchanged and normally fails the parse below.
                if (tradeDate.Length >= 8)
                {
                    tradeDate = tradeDate.Substring(0, 4) + "/" + tradeDate.Substring(4, 2) + "/" + tradeDate.Substring(6, 2);
                }

                // Worked example: a PreciseTime of 93015123456 becomes 93015123 after the first
                // division, which drops the last three digits, and ms = 123. The second division
                // leaves 93015, which gives hours 9, minutes 30, seconds 15 and reqTime
                // "09:30:15".
                long ms = 0;
                long temp = quote.PreciseTime;
                temp /= 1000;
                ms = temp % 1000;
                temp /= 1000;
                // Each part is reduced modulo 100 and padded to two digits. A value with more than
                // six digits left after the divisions prints only its last two hour digits.
                reqTime = string.Format("{0:00}:{1:00}:{2:00}", (temp / 10000) % 100, (temp / 100) % 100, (temp % 100));


                DateTime apiDateTimeUTC;

                // The joined date and time are treated as UTC and converted to the machine's local
                // time zone. TryParse uses the current culture, so the slash-separated date has to
                // be readable in that culture for the conversion to happen.
                if (DateTime.TryParse(tradeDate + " " + reqTime, out apiDateTimeUTC))
                {
                    // DateTime.Parse repeats the successful TryParse. SpecifyKind only labels the
                    // value as UTC without shifting it; ToLocalTime then applies the local offset,
                    // which can also move the date across midnight.
                    DateTime utcApiDateTime = DateTime.SpecifyKind(
                        DateTime.Parse(tradeDate + " " + reqTime),
                        DateTimeKind.Utc);

                    DateTime newLocalDateTime = utcApiDateTime.ToLocalTime();

                    tradeDate = newLocalDateTime.ToShortDateString();
                    reqTime = newLocalDateTime.TimeOfDay.ToString();
                    // Appends the milliseconds from PreciseTime as three digits. With a local
                    // offset of eight hours, the example above becomes "17:30:15.123".
                    reqTime = string.Format("{0}.{1:000}", reqTime, ms);
                }

                // When parsing fails, ShowTime keeps the unconverted "HH:mm:ss" text without
                // milliseconds.
                ShowTime = reqTime;

                //【ShowSymbol】========================================================================
                string strSymbolLeft = Symbol.Split('^')[0];
                // Symbol has to contain '^'. Without it, index 1 is out of range: the catch below
                // logs the exception and every later step of this update is skipped, leaving those
                // properties at their previous values.
                string strSymbolRight = Symbol.Split('^')[1];
                // For example, a Symbol of "A.B.C.D.E^F.G" gives ShowSymbol "DE^FG" and
                // ShowSymbolCode "C.D.E^F G". The left part needs at least five dot-separated
                // pieces and the right part at least two.
                ShowSymbol = strSymbolLeft.Split('.')[3] + strSymbolLeft.Split('.')[4] + "^" + strSymbolRight.Split('.')[0] + strSymbolRight.Split('.')[1];

                //【ShowSymbolCode】========================================================================
                ShowSymbolCode = strSymbolLeft.Split('.')[2] + "." + strSymbolLeft.Split('.')[3] + "." + strSymbolLeft.Split('.')[4] + "^" + strSymbolRight.Split('.')[0] + " " + strSymbolRight.Split('.')[1];

                //【ShowWrkBuys】========================================================================
                int intTotalBidVolume = quote.TotalBidVolume;

                // The total bid and ask volumes are int values shown without a "-" check, so any
                // value, including a negative one, is printed as a number.
                ShowWrkBuys = intTotalBidVolume.ToString();

                //【ShowWrkSells】========================================================================
                int intTotalAskVolume = quote.TotalAskVolume;

                ShowWrkSells = intTotalAskVolume.ToString();

                //【ShowBuyCount】========================================================================
                ShowBuyCount = (quote.GetValueFromIndex(78) == long.MinValue) ? "0" : quote.GetValueFromIndex(78).ToString();

                //【ShowSellCount】========================================================================
                ShowSellCount = (quote.GetValueFromIndex(80) == long.MinValue) ? "0 " : quote.GetValueFromIndex(80).ToString();

                //【ShowBeginDate】========================================================================
                ShowBeginDate = quote.BeginDate == 0 ? "-" : quote.BeginDate.ToString();

                //【ShowEndDate】========================================================================
                ShowEndDate = quote.EndDate == 0 ? "-" : quote.EndDate.ToString();

                //【ShowExchange】========================================================================
                ShowExchange = quote.Exchange;

                //【ShowQuoteSource】========================================================================
                ShowQuoteSource = quote.GetStringFromIndex(5);

                //【ShowSimPrice】========================================================================
                long longSimPrice = quote.GetValueFromIndex(122);
                
                // A simulated price of 0 counts as absent, like long.MinValue. The same test is
                // repeated for ShowTradingPrice in simulated mode.
                ShowSimPrice = (longSimPrice == 0 || longSimPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longSimPrice, true, DigitSize);

                //【ShowSimVolume】========================================================================
                long longSimVolume = quote.GetValueFromIndex(123);

                // Zero or negative simulated volume shows "-". longSimVolume also decides whether
                // ShowSimChange, the simulated ShowChange and the simulated ShowTradeVolume show a
                // value at all.
                ShowSimVolume = (longSimVolume <= 0 || longSimVolume == long.MinValue) ? "-" : longSimVolume.ToString();

                //【ShowSimChange】========================================================================
                long longSimChange = quote.GetValueFromIndex(124);
                string strNewShowSimChange = null;

                // When the simulated change is long.MinValue, the string stays null, so
                // ShowSimChange can become null if the simulated volume is positive.
                if (longSimChange != long.MinValue)
                {
                    if (longSimChange > 0)
                    {
                        // A positive change gets an up triangle and a negative one a down triangle
                        // before its absolute value, and a zero change shows "-". The Replace
                        // removes a "0 " directly after the arrow whenever ConvertToDisplay2
                        // output starts with one.
                        strNewShowSimChange = string.Format(
                            "▲{0}", Util.ConvertToDisplay2(Symbol, longSimChange, true, DigitSize)).Replace("▲0 ", "▲");
                    }
                    else if (longSimChange < 0)
                    {
                        strNewShowSimChange = string.Format(
                            "▼{0}", Util.ConvertToDisplay2(Symbol, Math.Abs(longSimChange), true, DigitSize)).Replace("▼0 ", "▼");
                    }
                    else
                    {
                        strNewShowSimChange = "-";
                    }
                }

                // A simulated change is shown only while there is simulated volume. With no volume
                // the cell shows "-" whatever the change value is.
                ShowSimChange = (longSimVolume > 0) ? strNewShowSimChange : "-";

                //【ShowTradingPrice】========================================================================
                bool bIsTradingPriceChange = false;
                // Captured before the trading price is rewritten, for the same text-based flash
                // test as the bid and ask.
                string strOldShowTradingPrice = ShowTradingPrice;

                long longTradingPrice = quote.TradingPrice;

                // In simulated mode the displayed trading price is the simulated price. The
                // colours and LongTradePrice below still use the live quote.TradingPrice.
                if (IsSim == true)
                {
                    ShowTradingPrice = (longSimPrice == 0 || longSimPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longSimPrice, true, DigitSize);
                }
                else
                {
                    ShowTradingPrice = (longTradingPrice == long.MinValue) ? "-" : Util.ConvertToDisplay2(Symbol, longTradingPrice, true, DigitSize);
                }

                LongTradePrice = longTradingPrice;

                if (!strOldShowTradingPrice.Equals('-'))
                {
                    if (ShowTradingPrice.Equals(strOldShowTradingPrice))
                    {
                        bIsTradingPriceChange = false;
                    }
                    else
                    {
                        bIsTradingPriceChange = true;
                    }
                }
                //【ShowChange】========================================================================
                long longChange = quote.Change;
                // Stored before formatting, including long.MinValue when the change is absent.
                LongChange = longChange;

                string strNewShowChange = null;

                // An absent change leaves strNewShowChange null. Outside simulated mode that null
                // is assigned to ShowChange, which then makes ShowChangePercent show "-".
                if (longChange != long.MinValue)
                {
                    if (longChange > 0)
                    {
                        strNewShowChange = string.Format(
                            "▲{0}", Util.ConvertToDisplay2(Symbol, longChange, true, DigitSize)).Replace("▲0 ", "▲");
                    }
                    else if (longChange < 0)
                    {
                        strNewShowChange = string.Format(
                            "▼{0}", Util.ConvertToDisplay2(Symbol, Math.Abs(longChange), true, DigitSize)).Replace("▼0 ", "▼");
                    }
                    else
                    {
                        strNewShowChange = "-";                                                                     //新值為0時，ShowChange為"-"  不受試撮邏輯影響
                    }
                }

                // In simulated mode ShowChange shows the simulated change under the same volume
                // rule as ShowSimChange, so the two cells agree.
                if (IsSim == true)
                {
                    ShowChange = (longSimVolume > 0) ? strNewShowSimChange : "-";
                }
                else
                {
                    ShowChange = strNewShowChange;
                }

                //【ShowChangePercent】========================================================================
                douChangePercent = (double)longChange / longReferencePrice * 100;
                // Blank whenever ShowChange is null or "-", which covers an absent or zero change
                // and simulated mode without volume. Otherwise a change of 50 over a reference of
                // 1000 gives "5.00%". The percentage always uses the live change, even when
                // ShowChange holds the simulated one, and a reference of 0 gives infinity through
                // double division instead of an exception.
                ShowChangePercent = (ShowChange == null || ShowChange.Equals("-")) ? "-" :
                    string.Format("{0:0.00}%", (double)longChange / longReferencePrice * 100);

                //【ShowTradeVolume】========================================================================
                if (IsSim == true)
                {
                    // Simulated mode shows the simulated volume, with the same "-" rule as
                    // ShowSimVolume.
                    ShowTradeVolume = (longSimVolume <= 0 || longSimVolume == long.MinValue) ? "-" : longSimVolume.ToString();
                }
                else
                {
                    // The live volume shows "-" for zero, negative or long.MinValue.
                    ShowTradeVolume = (quote.TradeVolume <= 0 || quote.TradeVolume == long.MinValue) ?
                    "-" : Convert.ToString(quote.TradeVolume);
                }

                LongTradeVolume = quote.TradeVolume;

                //【KBarOpen等】========================================================================

                //開盤價高於最高價時，以開盤價作為最高價
                if (longOpeningPrice > longHighPrice)
                {
                    longHighPrice = longOpeningPrice;
                }

                // After the previous step the high is at least the opening price. Replacing a low
                // that exceeds the high with the opening price therefore keeps the low from
                // sitting above the high.
                if (longLowPrice > longHighPrice)
                {
                    longLowPrice = longOpeningPrice;
                }

                double dotStartLocationY = 0;
                double dotEndLocationY = 0;

                // A flat session, where high equals low, has no range to scale by. The body is
                // drawn as a thin line in the middle of the 23-unit area, from 11.5 to 12, and the
                // casts below turn these into 11 and 12.
                if (longHighPrice - longLowPrice == 0)
                {
                    dotStartLocationY = 11.5;
                    dotEndLocationY = dotStartLocationY + 0.5;
                }
                else
                {
                    // The arithmetic inside the parentheses is done in long, so the division
                    // truncates before the result becomes double. Example: low 100, high 110, open
                    // 102 and trade 108 give a start of 23 - 184/10 = 5 and an end of 23 - 46/10 =
                    // 19. The body then spans 5 to 19, with 0 at the high.
                    dotStartLocationY = 23 - (23 * (((longOpeningPrice > longTradingPrice) ? longOpeningPrice : longTradingPrice) - longLowPrice) / (longHighPrice - longLowPrice));
                    dotEndLocationY = 23 - (23 * (((longOpeningPrice < longTradingPrice) ? longOpeningPrice : longTradingPrice) - longLowPrice) / (longHighPrice - longLowPrice));

                    // When the opening and trading price map to the same row, the body is widened
                    // to one unit so it stays visible.
                    if (dotStartLocationY.Equals(dotEndLocationY))
                    {
                        dotEndLocationY = dotStartLocationY + 1;
                    }
                }

                //設定K棒顏色
                if (longOpeningPrice.Equals(longTradingPrice))
                {
                    // The three comparisons cover every pair of long values, so each call that
                    // reaches this point assigns one of the three module colours.
                    KBarColor = TWStockSpreadModule.KBarParColor;
                }
                else if (longOpeningPrice > longTradingPrice) 
                {
                    KBarColor = TWStockSpreadModule.KBarDownColor;
                }
                else if (longOpeningPrice < longTradingPrice)
                {
                    KBarColor = TWStockSpreadModule.KBarUpColor;
                }

                // Offsets outside 0..23, which can come from absent or extreme prices, are stored
                // as 0 rather than moved to the nearest edge. Inside the range the cast truncates,
                // so 5.9 becomes 5.
                if (dotStartLocationY > 23 || dotStartLocationY < 0)
                {
                    KBarOpen = 0;
                }
                else
                {
                    KBarOpen = (long)dotStartLocationY;
                }

                if (dotEndLocationY > 23 || dotEndLocationY < 0)
                {
                    KBarClose = 0;
                }
                else
                {
                    KBarClose = (long)dotEndLocationY;
                }

                //為了長條高度固定而寫的條件式
                KBarHighPrice = 0;

                // Together with KBarHighPrice = 0, this makes the wick span the full 23 units
                // whenever there is any range. For a flat session it collapses to 0.
                if (longHighPrice == longLowPrice)
                {
                    KBarLowPrice = 0;
                }
                else
                {
                    KBarLowPrice = 23;
                }

                //============================================================
                double doubleBidVolumeSum = quote.BidVolume +quote.BidVolume1 + quote.BidVolume2
                    + quote.BidVolume3 + quote.BidVolume4 + quote.BidVolume5
                    + quote.BidVolume6 + quote.BidVolume7 + quote.BidVolume8 + quote.BidVolume9;
                // Each total adds level 0 and levels 1 to 9 as double, so ten levels per side feed
                // the bar. Both totals use the raw quote volumes, not the index-71 or index-73
                // adjusted volumes shown in the bid and ask volume cells.
                double doubleAskVolumeSum = quote.AskVolume + quote.AskVolume1 + quote.AskVolume2
                    + quote.AskVolume3 + quote.AskVolume4 + quote.AskVolume5
                    + quote.AskVolume6 + quote.AskVolume7 + quote.AskVolume8 + quote.AskVolume9;

                // Example: a bid total of 30 and an ask total of 10 give 30 / 40 = 0.75. A zero
                // combined total yields the -1 marker instead of a division by zero.
                BarChartPercent = (doubleBidVolumeSum + doubleAskVolumeSum).Equals(0) ? -1
                    : (doubleBidVolumeSum / (doubleBidVolumeSum + doubleAskVolumeSum));

                // With the example above, the widths become "0.75*" and "0.25*", so the bid part
                // takes three quarters of the bar.
                BarChartWidth1 = BarChartPercent.Equals(-1) ? "0" : string.Format("{0}*", BarChartPercent);

                BarChartWidth2 = BarChartPercent.Equals(-1) ? "0" : string.Format("{0}*", (1 - BarChartPercent));


                //============================================================

                //【各欄位塗色】========================================================================
                if (TWStockSpreadModule.m_bIsUpdateChangeColor)
                {
                    if (bIsBidPriceChange)
                    {
                        // Stopping before starting restarts the 800 ms countdown. A bid that keeps
                        // changing stays in the update colours until 800 ms after its last change.
                        ChangeBidColorTimer.Stop();
                        Bid_Foreground = TWStockSpreadModule.Foreground_Par;
                        Bid_Background = TWStockSpreadModule.Background_Update;
                        ChangeBidColorTimer.Start();
                    }
                    if (bIsAskPriceChange)
                    {
                        ChangeAskColorTimer.Stop();
                        Ask_Foreground = TWStockSpreadModule.Foreground_Par;
                        Ask_Background = TWStockSpreadModule.Background_Update;
                        ChangeAskColorTimer.Start();
                    }
                    if (bIsTradingPriceChange)
                    {
                        ChangeTradePriceColorTimer.Stop();
                        TradingPrice_Foreground = TWStockSpreadModule.Foreground_Par;
                        TradingPrice_Background = TWStockSpreadModule.Background_Update;
                        ChangeTradePriceColorTimer.Start();
                    }
                }
                else
                {
                    // With flashing disabled, the bid, ask and trading price colours are computed
                    // directly on every update, from each price compared with the reference and
                    // limit prices.
                    Bid_Foreground = TWStockSpreadModule.GetForegroundColor(1, longBid, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                    Bid_Background = TWStockSpreadModule.GetBackgroundColor(1, longBid, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                    Ask_Foreground = TWStockSpreadModule.GetForegroundColor(1, longAsk, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                    Ask_Background = TWStockSpreadModule.GetBackgroundColor(1, longAsk, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                    TradingPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                    TradingPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                }

                // The trade quantity colour comes from quote.FlagOfBuySell through mode 2 of the
                // colour helpers. The price cells use mode 1 and the change cells mode 0, and
                // every call passes the same reference and limit arguments.
                TradeQuantity_Foreground = TWStockSpreadModule.GetForegroundColor(2, quote.FlagOfBuySell, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                TradeQuantity_Background = TWStockSpreadModule.GetBackgroundColor(2, quote.FlagOfBuySell, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                // The change and change-percent colours come from the live trading price, not from
                // longChange. They also ignore the simulated price, even in simulated mode.
                Change_Foreground = TWStockSpreadModule.GetForegroundColor(0, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                Change_Background = TWStockSpreadModule.GetBackgroundColor(0, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                ChangePercent_Foreground = TWStockSpreadModule.GetForegroundColor(0, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                ChangePercent_Background = TWStockSpreadModule.GetBackgroundColor(0, longTradingPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                // These calls use the high and low as adjusted by the candlestick step, so a high
                // raised to the opening price is coloured the way the opening price would be.
                HighPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, longHighPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                HighPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longHighPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                LowPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, longLowPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                LowPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longLowPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                OpeningPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, longOpeningPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                OpeningPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longOpeningPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                SettlementPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, longSettlementPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                SettlementPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longSettlementPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                // The simulated price and change colours both use longSimPrice, even when it is 0
                // or long.MinValue and the cell shows "-".
                SimPrice_Foreground = TWStockSpreadModule.GetForegroundColor(0, longSimPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                SimPrice_Background = TWStockSpreadModule.GetBackgroundColor(0, longSimPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                SimChange_Foreground = TWStockSpreadModule.GetForegroundColor(0, longSimPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                SimChange_Background = TWStockSpreadModule.GetBackgroundColor(0, longSimPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);

                // Each limit-price cell is coloured by passing the limit itself as the price, so
                // the helper compares it against its own limit.
                UpperLimitPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longUpperLimitPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
                LowerLimitPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, longLowerLimitPrice, longReferencePrice, longUpperLimitPrice, longLowerLimitPrice);
            }
            catch (Exception ex)
            {
                // Any exception ends the update at the failing step. Properties assigned before it
                // keep their new values and the rest keep their old ones, so the row can mix two
                // quotes until the next successful Update.
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Bid變色時間計數器
        /// </summary>
        public void BidChangeColorOver(object sender, EventArgs e)
        {
            // Runs on the Dispatcher thread 800 ms after the last Start. It recomputes the bid
            // colours from the stored LongBid, LongReferencePrice and limit prices, which by then
            // describe the latest quote rather than the one that started the flash.
            try
            {
                //改回參考一般色
                Bid_Foreground = TWStockSpreadModule.GetForegroundColor(1, LongBid, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                Bid_Background = TWStockSpreadModule.GetBackgroundColor(1, LongBid, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                // Stopping inside the handler makes the timer fire once per Start; Update starts
                // it again on the next change.
                ChangeBidColorTimer.Stop();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Ask變色時間計數器
        /// </summary>
        public void AskChangeColorOver(object sender, EventArgs e)
        {
            // Restores the ask colours the same way from LongAsk. It runs even if the ask has not
            // changed since the flash began, in which case the colours simply stay normal.
            try
            {
                //改回參考一般色
                Ask_Foreground = TWStockSpreadModule.GetForegroundColor(1, LongAsk, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                Ask_Background = TWStockSpreadModule.GetBackgroundColor(1, LongAsk, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                ChangeAskColorTimer.Stop();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 成交價變色時間計數器
        /// </summary>
        public void TradePriceChangeColorOver(object sender, EventArgs e)
        {
            // Restores from LongTradePrice, the live trade price. In simulated mode the restored
            // colour therefore follows the live price, not the simulated price being displayed.
            try
            {
                //改回參考一般色
                TradingPrice_Foreground = TWStockSpreadModule.GetForegroundColor(1, LongTradePrice, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                TradingPrice_Background = TWStockSpreadModule.GetBackgroundColor(1, LongTradePrice, LongReferencePrice, LongUpperLimitPrice, LongLowerLimitPrice);
                ChangeTradePriceColorTimer.Stop();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 輸出Log
        /// </summary>
        /// <param name="strMsg">訊息</param>
        /// <param name="bIsException">是否為例外訊息</param>
        /// <param name="strCaller">呼叫方式</param>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCaller = null)
        {
            // CallerMemberName fills strCaller with the calling member's name, so a failure in
            // Update is logged with the prefix "[QuoteDataViewModel][Update]". This instance and
            // the exception flag are passed on to the module logger.
            TWStockSpreadModule.WriteLog("[QuoteDataViewModel][" + strCaller + "]" + strMsg, this, bIsException);
        }
    }
}
