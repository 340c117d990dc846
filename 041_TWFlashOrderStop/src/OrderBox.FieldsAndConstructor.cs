/*
 * Sets up a flash-order price ladder with its quote panel, order buttons and limit-price spinner.
 * The constructor does this work in order. It subscribes to the named messages and binds the data
 * contexts. It creates a 500 ms order-check timer but does not start it, and applies the optional
 * font scaling. It then loads the shared colour brushes, connects, and picks the starting ROD
 * button. ChangeSize fits the Listdata rows to the grid's height. When a centre price and symbol
 * are known, it refills prices, quantities, bid/ask volumes and colours, then saves the user
 * settings. The spinner handler moves the limit-price text by one tick.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using TCoreAPI;
using TCTradeWrapperAPILib;
using System.IO.MemoryMappedFiles;
using BraroVan;
using static System.Drawing.Imaging.ImageFormat;
using System.Windows.Markup;
using Xceed.Wpf.Toolkit;

namespace TWFlashOrderStop
{
    /// <summary>
    /// 閃電單(Dock區塊)
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : System.Windows.Controls.UserControl, IDisposable
    {
        #region Private Variable
        /// <summary>
        /// 參考價
        /// </summary>
        private long ReferencePrice = long.MinValue;
        /// <summary>
        /// 最高限價
        /// </summary>
        private long UpperLimitPrice = long.MinValue;
        /// <summary>
        /// 最低限價
        /// </summary>
        private long LowerLimitPrice = long.MinValue;
        /// <summary>
        /// 最新成交價
        /// </summary>
        private long LastPrice = long.MinValue;
        /// <summary>
        /// 昨收
        /// </summary>
        private long lYClosedPrice = long.MinValue;
        /// <summary>
        /// 上漲顏色
        /// </summary>
        private SolidColorBrush m_brushUp = System.Windows.Media.Brushes.Red;
        /// <summary>
        /// 持平顏色
        /// </summary>
        private SolidColorBrush m_brushEven = System.Windows.Media.Brushes.White;
        /// <summary>
        /// 下跌顏色
        /// </summary>
        private SolidColorBrush m_brushDn = System.Windows.Media.Brushes.Green;
        /// <summary>
        /// 閃電單所在Layout名稱
        /// </summary>
        private string m_sMyLayoutName = "";
        /// <summary>
        /// 字典，紀錄式樣可視的POPUP畫面
        /// </summary>
        private ConcurrentDictionary<string, string> dictVisibleLayout = new ConcurrentDictionary<string, string>();
        /// <summary>
        /// 處理中的ExecType
        /// </summary>
        private int[] execType_processing = new int[] { 11, 14 };
        /// <summary>
        /// 委託回報確認計時器
        /// </summary>
        private DispatcherTimer m_timerCheckOrder = new DispatcherTimer();
        /// <summary>
        /// 確認委託List
        /// </summary>
        private List<CheckOrderData> listCheckOrderData = new List<CheckOrderData>();
        /// <summary>
        /// 取消委託ListByCF
        /// </summary>
        private Dictionary<string, Dictionary<string, RPTExecutionReport>> reportMapbySymbol = new Dictionary<string, Dictionary<string, RPTExecutionReport>>();
        /// <summary>
        /// OrderType6-12
        /// </summary>
        private Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();
        /// <summary>
        /// 此視窗上單用之帳號的物件
        /// </summary>
        private AccountData SelectedAccount = new AccountData();
        /// <summary>
        /// OrderData
        /// </summary>
        private OrderData orderData = new OrderData();
        /// <summary>
        /// 五檔報價
        /// </summary>
        private ObservableCollection<QuoteData> Listdata = new ObservableCollection<QuoteData>();
        /// <summary>
        /// QuoteData2
        /// </summary>
        private QuoteData2 quoteData2 = new QuoteData2();
        /// <summary>
        /// 此視窗目前Symbol
        /// </summary>
        private string strSymbol = "";
        /// <summary>
        /// 此視窗目前Symbol類型
        /// </summary>
        private int m_nSymbolType = -1;
        /// <summary>
        /// 回報字典
        /// </summary>
        private Dictionary<string, Dictionary<string, PositionShow>> positionbyAccount = new Dictionary<string, Dictionary<string, PositionShow>>();
        /// <summary>
        /// 五檔報價價格階層字典
        /// </summary>
        private Dictionary<string, string> dic_quoteupdate = new Dictionary<string, string>();
        /// <summary>
        /// 成交價
        /// </summary>
        private string strTradePrice = "";
        /// <summary>
        /// 最高價
        /// </summary>
        private string strHighPrice = "";
        /// <summary>
        /// 最低價
        /// </summary>
        private string strLowPrice = "";
        /// <summary>
        /// 漲停價格
        /// </summary>
        private string strUpperLimitPrice = "";
        /// <summary>
        /// 跌停價格
        /// </summary>
        private string strLowerLimitPrice = "";
        /// <summary>
        /// 漲跌價格
        /// </summary>
        private string strRpWinPrice = "";
        /// <summary>
        /// 每次下單數量
        /// </summary>
        private int Qty = 1;
        /// <summary>
        /// 五檔報價Ask價格
        /// </summary>
        private long[] AskPrice = new long[] { };
        /// <summary>
        /// 五檔報價Bid價格
        /// </summary>
        private long[] BidPrice = new long[] { };
        /// <summary>
        /// Quote區塊ASKData
        /// </summary>
        private ConcurrentDictionary<long, int> AskPriceVolume = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// Quote區塊BIDData
        /// </summary>
        private ConcurrentDictionary<long, int> BidPriceVolume = new ConcurrentDictionary<long, int>();
        /// <summary>
        /// 委買價格
        /// </summary>
        public Int64 bestBid = long.MinValue;
        /// <summary>
        /// 委賣價格
        /// </summary>
        public Int64 bestAsk = long.MinValue;
        /// <summary>
        /// 未平倉價格
        /// </summary>
        private long lProfitPrice = long.MinValue;
        /// <summary>
        /// 中心價格(Center Price)
        /// </summary>
        private long nCenterPrice = long.MinValue;
        /// <summary>
        /// 成交價
        /// </summary>
        private long tradingPrice =long.MinValue;
        /// <summary>
        /// 成交價(試撮)
        /// </summary>
        private long simPrice= long.MinValue;
        /// <summary>
        /// 最高價
        /// </summary>
        private long highPrice=long.MinValue;
        /// <summary>
        /// 最低價
        /// </summary>
        private long lowPrice = long.MinValue;
        /// <summary>
        /// 開盤價
        /// </summary>
        private long openingPrice= long.MinValue;
        /// <summary>
        /// 昨收價
        /// </summary>
        private long yClosedPrice= long.MinValue;
        /// <summary>
        /// 昨最高價
        /// </summary>
        private long yHighPrice= long.MinValue;
        /// <summary>
        /// 昨最低價
        /// </summary>
        private long yLowPrice = long.MinValue;
        /// <summary>
        /// 中線價格
        /// </summary>
        private long centerLinePrice = long.MinValue;
        /// <summary>
        /// 昨日交易日
        /// </summary>
        private DateTime yesterdayDate = new DateTime(2000, 1, 1);
        /// <summary>
        /// GroupID
        /// </summary>
        public string strGroupID = "";
        /// <summary>
        /// DataGrid字體大小
        /// </summary>
        private int m_fontSize = 14;
        /// <summary>
        /// 五檔報價上下限制
        /// </summary>
        private int nGridDataCount = 50;
        /// <summary>
        /// Quote數量對照字典_Sell_新價格
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapSellMatchQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_Buy_新價格
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyMatchQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 買方委託價
        /// </summary>
        private long m_BidPrice = long.MinValue;
        /// <summary>
        /// 賣方委託價
        /// </summary>
        private long m_AskPrice = long.MinValue;
        /// <summary>
        /// 帳號商號
        /// </summary>
        private string m_account_brokerid = "";
        /// <summary>
        /// 帳號
        /// </summary>
        private string m_account = "";
        /// <summary>
        /// 商號
        /// </summary>
        private string m_brokerid = "";
        /// <summary>
        /// DataGrid單行的高度
        /// </summary>
        private int m_rowHeight = 34;
        /// <summary>
        /// QuoteChange第一筆進來
        /// </summary>
        private bool isFirstQuote = true;
        /// <summary>
        /// 第一次設定Price TB.Text
        /// </summary>
        private bool isFirstSetPrice = true;
        /// <summary>
        /// 第一次更改Combobox帳號
        /// </summary>
        private bool bFirst_ComboboxSelectedChanged = true;
        /// <summary>
        /// 判斷是否開啟高科技OrderType
        /// </summary>
        private string AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();
        /// <summary>
        /// 1:有糖果的Ask紅、Bid綠; 0無糖果的Ask紅、Bid綠;
        /// -1：無糖果的Ask紅、Bid綠
        /// </summary>
        private string MarketHighlightType = "0";
        /// <summary>
        /// 存放帳號Set
        /// </summary>
        private ConcurrentDictionary<string, AccountData> accountMap = new ConcurrentDictionary<string, AccountData>();
        /// <summary>
        /// Quote數量對照字典_Sell
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapSellQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_Buy
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyQty = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_Sell_L9
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapSellQty_L = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_Buy_L9
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyQty_L = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_ProcessingSell_L9
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapProcessingSellQty_L = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// Quote數量對照字典_ProcessingBuy_L9
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapProcessingBuyQty_L = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 取消委託ListByPrice
        /// </summary>
        private Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>> reportMapbyPrice = new Dictionary<string, Dictionary<string, Dictionary<string, RPTExecutionReport>>>();
        /// <summary>
        /// 取消委託ListByCLORDID
        /// </summary>
        private Dictionary<string, RPTExecutionReport> reportMap = new Dictionary<string, RPTExecutionReport>();
        /// <summary>
        /// 當下的Key/Value
        /// </summary>
        private Dictionary<string, string> HotKeyMap = new Dictionary<string, string>();
        /// <summary>
        /// 讀取使用者設定檔是否打開字體變化_0:關1:開
        /// </summary>
        private string EnableFontSize = "0";
        /// <summary>
        /// Initalize DockTrader邊框文字大小-大
        /// </summary>
        private string DockTraderFontsizeString = "11";
        /// <summary>
        /// Initalize DockTrader邊框文字大小-大(轉int類型)
        /// </summary>
        private int DockTraderFontsizeInt = 11;
        /// <summary>
        /// AutoCompleteBox結果顯示最大筆數
        /// </summary>
        private int listResultCount = 20;
        /// <summary>
        /// 用於限制keyup事件的發生
        /// </summary>
        private bool bKeyUp = true;
        /// <summary>
        /// 鎖定物件
        /// </summary>
        private Object locker = new Object();
        /// <summary>
        /// 科技股_ROD紅色按鈕，Quote數量對照字典_Sell
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapSellQty_RODSM = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 科技股_ROD綠色按鈕，Quote數量對照字典_Buy
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyQty_RODSM = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 科技股_ROD紅色按鈕，Quote數量對照字典_Sell
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapSellQty_RODSL = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// 科技股_ROD綠色按鈕，Quote數量對照字典_Buy
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> mapBuyQty_RODSL = new Dictionary<string, Dictionary<string, int>>();
        /// <summary>
        /// ROD提示計時器
        /// </summary>
        private DispatcherTimer m_timerRODTips = new DispatcherTimer();
        /// <summary>
        /// 交易所
        /// </summary>
        private string exchange = "";
        /// <summary>
        /// 商品交易時間(對應U.dll)
        /// </summary>
        private Dictionary<string, string> SymboltoTradeTime = new Dictionary<string, string>();
        /// <summary>
        /// 商品報價時間(對應盤中/盤後)
        /// </summary>
        private Dictionary<string, string> SymboltoQuoteStatus = new Dictionary<string, string>();
        /// <summary>
        /// 使用者設定內容
        /// </summary>
        private string userSettingFilePath = Prop.AppGlobalRootPath + "UserSetting.ini";
        /// <summary>
        /// URL進來的Symbol
        /// </summary>
        string symbolName = "";
        /// <summary>
        /// 行情連線用變數
        /// </summary>
        private bool bQutoeApiConnect = true;
        /// <summary>
        /// DockTrader QuickUpdateSymbol用
        /// </summary>
        private ConcurrentQueue<string> WidgetChangeSymbolQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// DockTrader 商理(Demo和Real)轉換帳號用
        /// </summary>
        private string TempAccount = "";
        /// <summary>
        /// DockTrader 可視狀態，Visible和Invisible用
        /// </summary>
        private ConcurrentQueue<string> WidgetVisibleStatusQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// DockTrader 預設可視是"Visible"
        /// </summary>
        private bool m_bVisibleStatus = true;
        #endregion

        /// <summary>
        /// Each step below is separately guarded. Any exception escaping the inner try blocks is
        /// logged by the outer catch, so construction never throws, but the control may then be
        /// only partly set up.
        /// </summary>
        public OrderBox()
        {
            try
            {
                // Must run first: every named control used below (myDataGrid, the buttons,
                // StopGrid and so on) is null until the XAML is loaded.
                InitializeComponent();
                //以下Message要放在InitializeComponent()之下
                Func.RegisterMessage(this, "TWFlashOrderStop.QtySettingWindow.Changed");
                // Subscribes this instance to each message name; after this, matching messages
                // from elsewhere in the application can reach this control.
                Func.RegisterMessage(this, "TWFlashOrderStop.HotKey.Changed");
                Func.RegisterMessage(this, "DockTrader_LastSymbol");
                Func.RegisterMessage(this, "DockTrader_SelectedAccount");
                Func.RegisterMessage(this, "DockTrader_ChangeAccount");
                Func.RegisterMessage(this, "I4_ChangeSymbol");
                Func.RegisterMessage(this, "ChangeSymbol_Flash");
                Func.RegisterMessage(this, "DockTrader_SetLayoutName");
                Func.RegisterMessage(this, "DockTrader_Visible");
                Func.RegisterMessage(this, "DockTrader_Invisible");
                Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin");
                Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd");
                Func.RegisterMessage(this, "DockTrader_LayoutChanging");
                Func.RegisterMessage(this, "DockTrader_OpenFindSymbolResult");
                // Points AppWindow at this instance before the rest of setup runs.
                AppWindow = this;
                // The flag is cleared right after the reset, so the TechROD common property is set
                // back to "0" only while ISAPFirstRun is still true.
                if (ISAPFirstRun)
                {
                    Func.SetAppCommonProperty("TWFlashOrderStop_TechROD", "0"); //取得/儲存AP設定檔
                    ISAPFirstRun = false;
                }
                #region DataContext
                // Inner try: a missing resource string here is logged, and the rest of the
                // constructor still runs.
                try
                {
                    // The ladder grid binds to orderData, while both quote panels share
                    // quoteData2, so updating one quoteData2 refreshes both areas.
                    myDataGrid.DataContext = orderData;
                    borderQuoteArea.DataContext = quoteData2;
                    grid_QuoteArea.DataContext = quoteData2;
                    // Both cancel buttons start disabled and show their resource labels; a
                    // starting button font size of 13 is set, which font scaling may replace
                    // below.
                    orderData.btn_CancelSellQty = Func.GetResource("TWFlashOrderStop.k003").ToString();
                    orderData.btn_CancelSellIsEnable = false;
                    orderData.btn_CancelBuyQty = Func.GetResource("TWFlashOrderStop.k001").ToString();
                    orderData.btn_CancelBuyIsEnable = false;
                    orderData.btn_Fontsize = 13;
                    orderData.L_ask = Func.GetResource("TWFlashOrderStop.k017").ToString();
                    orderData.L_bid = Func.GetResource("TWFlashOrderStop.k016").ToString();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                #endregion
                #region ListBox
                // The symbol lookup list is created empty and becomes Text_Contract's data
                // context, so results added later show without rebinding.
                symbolList = new ObservableCollection<SymbolLookupData>();
                Text_Contract.DataContext = symbolList;
                #endregion
                #region DataGrid
                // Replaces the timer made by the field initialiser. Only this instance gets the
                // 500 ms interval and the Tick handler. Start is not called here, so the timer
                // stays idle until something else starts it.
                m_timerCheckOrder = new DispatcherTimer();
                m_timerCheckOrder.Interval = TimeSpan.FromMilliseconds(500);
                m_timerCheckOrder.Tick += new EventHandler(timerCheckOrder_tick);
                // The grid shows Listdata directly; at this point it has no rows, because
                // ChangeSize is what creates them to fit the grid height.
                myDataGrid.ItemsSource = Listdata;
                // The warning icon is read as a PNG from the dictionaries folder, and a mouse-down
                // on it is routed to the left-button handler.
                WarningMsgImg.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + @"Images/MsgIcon.png", Png, true);
                WarningMsgImg.MouseDown += WarningMsgImg_MouseLeftButtonDown;
                // Applies the ROD button styles before the ROD selection at the end of the
                // constructor uses those buttons.
                RODButtonStyleInitialize();
                #endregion
                #region Initialize DataGrid Row Height And FontSize
                try
                {
                    // Overrides the field default of 34: with font scaling off, every row is 17
                    // high.
                    m_rowHeight = 17;
                    
                    // The global setting must be exactly "1" to turn font scaling on; any other
                    // value, including the "0" default, keeps the fixed 17-pixel rows and default
                    // fonts.
                    EnableFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0", false);
                    if (EnableFontSize == "1")
                    {
                        // The size choice "1", "2" or "3" reads the Small, Medium or Large key,
                        // with fallbacks of 11, 13 and 15. Any other value also reads the Large
                        // key, but with a fallback of 11.
                        var FontsizeString = Func.GetAppGlobalPermanentData("FontSize", "1", false);
                        if (FontsizeString == "1") //小
                        {
                            DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                        }
                        else if (FontsizeString == "2") //中
                        {
                            DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                        }
                        else if (FontsizeString == "3") //大
                        {
                            DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                        }
                        else
                        {
                            DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "11").ToString();
                        }
                        // On a failed parse, TryParse writes 0 into DockTraderFontsizeInt, so the
                        // check below catches it: "abc" gives 0, which becomes 11, and "-3" also
                        // becomes 11.
                        int.TryParse(DockTraderFontsizeString, out DockTraderFontsizeInt);
                        if (DockTraderFontsizeInt <= 0)
                        {
                            // 避免解析錯誤或意外
                            DockTraderFontsizeInt = 11;
                        }
                        TestAccCom.FontSize = DockTraderFontsizeInt;
                        orderData.btn_Fontsize = DockTraderFontsizeInt;
                        // Row height is the font size times 1.618, cut to an integer: 11 gives 17
                        // (17.798), 13 gives 21 (21.034), and 15 gives 24 (24.27).
                        m_rowHeight = (int)(DockTraderFontsizeInt * 1.618);
                        m_fontSize = DockTraderFontsizeInt;
                        // The four order buttons beside the grid take the same height as a grid
                        // row, so they line up with the ladder.
                        btn_BuyOne.Height = m_rowHeight;
                        btn_Buylimit.Height = m_rowHeight;
                        btn_Selllimit.Height = m_rowHeight;
                        btn_SellOne.Height = m_rowHeight;
                        // The limit-price box is one pixel shorter than a row.
                        tbk_limitprice.Height = m_rowHeight - 1;
                        myDataGrid.FontSize = DockTraderFontsizeInt;
                        btn_BuyOne.FontSize = DockTraderFontsizeInt;
                        btn_Buylimit.FontSize = DockTraderFontsizeInt;
                        tbk_limitprice.FontSize = DockTraderFontsizeInt;
                        btn_Selllimit.FontSize = DockTraderFontsizeInt;
                        btn_SellOne.FontSize = DockTraderFontsizeInt;
                        btn_1.FontSize = DockTraderFontsizeInt;
                        btn_5.FontSize = DockTraderFontsizeInt;
                        btn_10.FontSize = DockTraderFontsizeInt;
                        btn_15.FontSize = DockTraderFontsizeInt;
                        btn_20.FontSize = DockTraderFontsizeInt;
                        btn_QtySetting.FontSize = DockTraderFontsizeInt;
                        btn_Bomb.FontSize = DockTraderFontsizeInt;
                        // This later assignment leaves the limit-price box one point smaller than
                        // the other controls.
                        tbk_limitprice.FontSize = DockTraderFontsizeInt - 1;
                        btn_CancelALL.FontSize = DockTraderFontsizeInt;
                        tglbtn_daytrade.FontSize = DockTraderFontsizeInt;
                        Text_Contract.FontSize = DockTraderFontsizeInt;
                        tglbtn_daytrade.FontSize = DockTraderFontsizeInt;
                        Text_Contract.FontSize = DockTraderFontsizeInt;
                        PositionEffectCom.FontSize = DockTraderFontsizeInt;
                        ProfitText.FontSize = DockTraderFontsizeInt;
                        PositionButton.FontSize = DockTraderFontsizeInt;
                        PositionButton2.FontSize = DockTraderFontsizeInt;
                        PositionButton1.FontSize = DockTraderFontsizeInt;
                        ProfitButton.FontSize = DockTraderFontsizeInt;
                        tbDateTime.FontSize = DockTraderFontsizeInt;
                        tbDateTimeTitle.FontSize = DockTraderFontsizeInt;
                        tbPrice.FontSize = DockTraderFontsizeInt;
                        tbPriceTitle.FontSize = DockTraderFontsizeInt;
                        tbSingle.FontSize = DockTraderFontsizeInt;
                        tbSingleTitle.FontSize = DockTraderFontsizeInt;
                        tbUpDn.FontSize = DockTraderFontsizeInt;
                        tbUpDnTitle.FontSize = DockTraderFontsizeInt;
                        tbVolume.FontSize = DockTraderFontsizeInt;
                        tbVolumeTitle.FontSize = DockTraderFontsizeInt;
                        // The bid-versus-ask bar's height follows the font size rather than the
                        // row height.
                        BidVSAsk.Height = DockTraderFontsizeInt;
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                #endregion
                // Applied in both cases: either the 17-pixel default or the height scaled from the
                // font.
                myDataGrid.RowHeight = m_rowHeight;
                #region Set Grid colorful area
                // The brushes are loaded once here. ChangeSize and the colour updates later read
                // them through the converter.
                SetGridColors();
                // Runs with the account, broker ID and symbol fields still at their initial
                // values, because nothing earlier in the constructor assigns them.
                SetAccountBrokerIDSymbol(m_account, m_brokerid, strSymbol);
                #endregion
                #region 五檔BID VS ASK初始
                // Both volume labels start with a count of zero, using the same bid/ask resource
                // strings as orderData.L_bid and L_ask.
                tbBidVol.Text = Func.GetResource("TWFlashOrderStop.k016") as string + "(0)";
                tbAskVol.Text = Func.GetResource("TWFlashOrderStop.k017") as string + "(0)";
                #endregion
                #region New Logo initial
                // The lock and unlock images come from the current culture's folder under the
                // application root.
                m_imgLock = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/BWLock.png", Png, true);
                m_imgUnLock = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/BWUnLock.png", Png, true);
                #endregion
                // Read before Connect so the saved order type can pick the ROD button after
                // connecting.
                string orderType = Func.GetAppCommonProperty("TWFlashOrderStop_OrderType", "").ToString();
                // Connection starts only after binding, timers, sizing and colours are ready.
                Connect();
                #region TechROD RollOverDay
                // The ROD choice applies only when the stop area is shown. Because && binds
                // tighter than ||, the first test means orderType "2", or both the SM and SL
                // buttons hidden. Type "3" picks SL if SM is hidden, otherwise SM. Type "4" picks
                // plain ROD if SL is hidden, otherwise SL. Anything else picks plain ROD.
                if (StopGrid.Visibility == Visibility.Visible)
                {
                    if (orderType == "2" || (btnRODSM.Visibility == Visibility.Hidden) && (btnRODSL.Visibility == Visibility.Hidden))
                    {
                        BtnRODClick((int)ProdcutOrder.ROD, "ROD");
                    }
                    else if (orderType == "3")
                    {
                        if (btnRODSM.Visibility == Visibility.Hidden)
                        {
                            BtnRODClick((int)ProdcutOrder.RODSL, "RODSL");
                        }
                        else
                        {
                            BtnRODClick((int)ProdcutOrder.RODSM, "RODSM");
                        }
                    }
                    else if (orderType == "4")
                    {
                        if (btnRODSL.Visibility == Visibility.Hidden)
                        {
                            BtnRODClick((int)ProdcutOrder.ROD, "ROD");
                        }
                        else
                        {
                            BtnRODClick((int)ProdcutOrder.RODSL, "RODSL");
                        }
                    }
                    else
                    {
                        BtnRODClick((int)ProdcutOrder.ROD, "ROD");
                    }
                }
                #endregion
                // Cleared after the selection above, whether or not a ROD button was chosen.
                Global.BoolTechRODShow = false;
            }
            catch (Exception ex)
            {
                // Last-resort logging for anything the inner try blocks did not catch.
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The ladder's colours (MyColorConverter's brushes) from the application resources; 040's
        /// ladder, which draws with the same converter, loads them too.
        /// </summary>
        public static void SetGridColors()
        {
            // Each lookup uses "as", so a missing key, or a resource that is not a
            // SolidColorBrush, leaves that brush null without throwing. These are static fields,
            // so every instance sharing them sees the newly loaded values.
            strPriceBackground = Func.GetResource("Dock_FlashOrder_PriceBackgroundColor") as SolidColorBrush;
            strPriceForeground = Func.GetResource("Dock_FlashOrder_PriceForegroundColor") as SolidColorBrush;
            strPriceUpForeground = Func.GetResource("Dock_FlashOrder_PriceUpForegroundColor") as SolidColorBrush;
            strPriceDownForeground = Func.GetResource("Dock_FlashOrder_PriceDownForegroundColor") as SolidColorBrush;
            strBidForeground = Func.GetResource("Dock_FlashOrder_BidForegroundColor") as SolidColorBrush;
            strAskForeground = Func.GetResource("Dock_FlashOrder_AskForegroundColor") as SolidColorBrush;
            strBidBackground = Func.GetResource("Dock_FlashOrder_BidBackgroundColor") as SolidColorBrush;
            strAskBackground = Func.GetResource("Dock_FlashOrder_AskBackgroundColor") as SolidColorBrush;
            strBidHighlightForeground = Func.GetResource("Dock_FlashOrder_HeightLightBidForegroundColor") as SolidColorBrush;
            strAskHighlightForeground = Func.GetResource("Dock_FlashOrder_HeightLightAskForegroundColor") as SolidColorBrush;
            strBidHighlightBackground = Func.GetResource("Dock_FlashOrder_HeightLightBidBackgroundColor") as SolidColorBrush;
            strAskHighlightBackground = Func.GetResource("Dock_FlashOrder_HeightLightAskBackgroundColor") as SolidColorBrush;
            strBidOrderForeground = Func.GetResource("Dock_FlashOrder_OrderBidForegroundColor") as SolidColorBrush;
            strAskOrderForeground = Func.GetResource("Dock_FlashOrder_OrderAskForegroundColor") as SolidColorBrush;
            strBidOrderBackground = Func.GetResource("Dock_FlashOrder_OrderBidBackgroundColor") as SolidColorBrush;
            strAskOrderBackground = Func.GetResource("Dock_FlashOrder_OrderAskBackgroundColor") as SolidColorBrush;
            strProcessingOrderForeground = Func.GetResource("Dock_FlashOrder_ProcessingOrderForegroundColor") as SolidColorBrush;
            strTradeQtyForeground = Func.GetResource("Dock_FlashOrder_TradeQtyForegroundColor") as SolidColorBrush;
            strPriceNotTransBackground = Func.GetResource("Dock_FlashOrder_PriceNotTransBackgroundColor") as SolidColorBrush;
            strTradePriceBackground = Func.GetResource("Dock_FlashOrder_PriceTradePriceBackground") as SolidColorBrush;
            strHighBackground = Func.GetResource("Dock_FlashOrder_PriceHighBackground") as SolidColorBrush;
            strLowBackground = Func.GetResource("Dock_FlashOrder_PriceLowBackground") as SolidColorBrush;
        }

        /// <summary>
        /// 更改尺寸
        /// </summary>
        private void ChangeSize()
        {
            try
            {
                // Both centre indexes go back to 0 before the row count changes, so they do not
                // point past a shorter list.
                m_nCenterIndex = 0;
                m_nMinCenterIndex = 0;
                #region 調整csv內設定的高度(如果是0，就直接抓最小)
                // A non-positive height would make the modulo and division below give NaN or
                // infinity, so it falls back to the 17-pixel minimum.
                if (m_rowHeight <= 0)
                {
                    m_rowHeight = 17;
                }
                myDataGrid.RowHeight = m_rowHeight;
                #endregion
                // An exact multiple of the row height adds one row less than other heights. With
                // 17-pixel rows, 340 gives 340 % 17 = 0, then Round(330 / 17) = 19 rows. A height
                // of 350 gives a remainder of 10, so Round(340 / 17) = 20, plus 1, is 21 rows.
                if (myDataGrid.ActualHeight % m_rowHeight < float.Epsilon)
                {
                    nGridDataCount = (int)Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1 + 1;
                }
                else
                {
                    nGridDataCount = (int)Math.Round((myDataGrid.ActualHeight - 10) / m_rowHeight) - 1 + 2;
                }
                // First fill: builds nGridDataCount blank rows with hand cursors, the default
                // colour codes and the current symbol, calling ini() on each. This branch does not
                // load prices; a later resize with a centre price set does that.
                if (Listdata.Count == 0)
                {
                    QuoteData lq = null;
                    //第一次加入時新增到固定的LIST中
                    for (var i = 0; i < nGridDataCount; i++)
                    {
                        lq = new QuoteData();
                        lq.Cursor_TypeR = System.Windows.Input.Cursors.Hand;
                        lq.Cursor_TypeG = System.Windows.Input.Cursors.Hand;
                        lq.Color_Bid = 3;
                        lq.Color_Ask = 1;
                        lq.Color_TBid = 19;
                        lq.Color_TAsk = 18;
                        lq.Symbol = strSymbol;
                        lq.ini();
                        Listdata.Add(lq);
                    }
                }
                else
                {
                    // Growing inserts new blank rows at index 0 and shrinking removes from index
                    // 0, so rows are always added to or taken from the top of the list and the
                    // bottom rows stay in place.
                    if (nGridDataCount > Listdata.Count)
                    {
                        var count = Listdata.Count;
                        for (var i = 0; i < nGridDataCount - count; i++)
                        {
                            var lq = new QuoteData();
                            lq.Cursor_TypeR = System.Windows.Input.Cursors.Hand;
                            lq.Cursor_TypeG = System.Windows.Input.Cursors.Hand;
                            lq.Color_Bid = 3;
                            lq.Color_Ask = 1;
                            lq.Color_TBid = 19;
                            lq.Color_TAsk = 18;
                            lq.Symbol = strSymbol;
                            lq.ini();
                            Listdata.Insert(0, lq);
                        }
                    }
                    else if (nGridDataCount < Listdata.Count)
                    {
                        var count = Listdata.Count;
                        for (var i = 0; i < count - nGridDataCount; i++)
                        {
                            Listdata.RemoveAt(0);
                        }
                    }
                    // Resets the colour codes and font size on the rows before the refill below
                    // sets the live colours again.
                    for (int i = 0; i < Listdata.Count - 1; i++)
                    {
                        Listdata[i].Color_Bid = 3;
                        Listdata[i].Color_Price = 16;
                        Listdata[i].Color_Ask = 1;
                        Listdata[i].Color_Down = 0;
                        Listdata[i].Font_Size = m_fontSize;
                    }
                    // Refills only when a centre price has arrived (it is no longer long.MinValue)
                    // and a symbol is set. The order matters: prices are laid out around the
                    // centre first, then order quantities, then bid/ask volumes, and colours last,
                    // after every value is in place.
                    if (nCenterPrice != long.MinValue && !String.IsNullOrWhiteSpace(strSymbol))
                    {
                        UpdateListPriceUnit(nCenterPrice, strSymbol);
                        UpdateListQty();
                        UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
                        UpdateListColor();
                    }
                }
                #region 捲動時重新給予焦點(如果原本是綠色的BOADER設定重新取得焦點)
                // Compares brush references. The grid is refocused only if its border is still the
                // exact brush object from the focused-border resource, meaning it had focus before
                // the resize.
                if (myDataGrid.BorderBrush == Func.GetResource("Dock_FlashOrder_DataGridGotFocusBorderBrush") as SolidColorBrush)
                {
                    #region DataGrid取得焦點
                    myDataGrid.Focus();
                    #endregion
                }
                #endregion
                // The settings file is rewritten after every resize, including the first fill.
                WriteUserSetting();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // An empty limit-price box means there is no price to step from, so the spin is
                // ignored.
                if(tbk_limitprice.Text == "" || tbk_limitprice.Text == null)
                {
                    return;
                }
                // Increase gives +1 and anything else gives -1; this is passed to the tick lookup
                // as the number of ticks to move.
                int direction = 0;
                if (e.Direction == SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }
                // The code treats the value from ConvertToTrade as the price times 10^10. It
                // divides by 10000000000.0 here and multiplies back after the tick step, so
                // 1005000000000 becomes "100.5" and then decimal 100.5.
                long timestemp = TCoreAPI.Util.ConvertToTrade(strSymbol, tbk_limitprice.Text);
                string StrTimestemp = (timestemp / 10000000000.0).ToString();
                decimal price = decimal.MinValue;
                // If the string does not parse, nothing changes. The box keeps its text.
                if (decimal.TryParse(StrTimestemp, out price))
                {   
                    // For a positive price, the text is written only if the stepped value is still
                    // above zero, so stepping down from the lowest tick leaves the box unchanged.
                    if (price > 0)
                    {
                        timestemp = (long)(TCoreAPI.Util.GetPriceByTick(strSymbol, price, direction) * 10000000000);
                        if (timestemp > 0)
                        {
                            tbk_limitprice.Text = TCoreAPI.Util.ConvertToDisplay(strSymbol, timestemp);
                        }
                    }
                    else
                    {
                        // Non-positive prices are stepped only for symbol type 2, and other types
                        // ignore the spin. The absolute value moves one tick in the opposite
                        // direction and is then negated, so Increase on -5 gives -(5 minus one
                        // tick), which is closer to zero.
                        if (m_nSymbolType == 2)
                        {
                            timestemp = (long)(TCoreAPI.Util.GetPriceByTick(strSymbol, Math.Abs(price), direction * -1) * 10000000000);
                            tbk_limitprice.Text = TCoreAPI.Util.ConvertToDisplay(strSymbol, timestemp * -1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure in conversion or tick lookup is logged, and the box keeps its previous
                // text.
                Func.SystemLogger(this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
