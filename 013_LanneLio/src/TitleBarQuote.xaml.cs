/*
 * Shows a one-line quote strip for a single selected symbol: its name, last price, the change from
 * the reference price, and the selected account's position with its profit or loss. It also keeps
 * the watch list in step between a server-side user setting and a local INI file. The constructor
 * sets fonts, brushes and a 100 ms timer, then builds the quote client on its own thread. Symbol
 * requests arrive as framework messages and are queued; the timer tick switches the subscription
 * on a worker thread. Quote callbacks filter by the shown symbol, pick the prices and marshal
 * display updates to the UI dispatcher. Watch-list data goes from server to file in
 * HandelUserConfigData and from file to server in SetUserConfig.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using GarviRex;

namespace LanneLio
{
    /// <summary>
    /// TitleBarQuote.xaml 的互動邏輯
    ///
    /// </summary>
    public partial class TitleBarQuote : UserControl
    {
        /// <summary>
        /// Prefix for the subscribe and unsubscribe log lines written in ChangeSymbol and
        /// btnClose_Click.
        /// </summary>
        private string m_ClassName = "TitleBarQuote";
        /// <summary>
        /// Assigned on the background thread in TCoreCreateThread, so it is null until that thread
        /// runs; most callers check for null first.
        /// </summary>
        private LormeLinAPIEx QuoteAPI;

        private string m_SelectSymbol = ""; //點選symbol 有新增的物件     
        private string m_ShowSymbol = ""; //訊息視窗顯示symbol 
        /// <summary>
        /// Filled from instrument info for ".HOT" symbols and used only to build the position key.
        /// m_ShowSymbolMonth, below, comes from the first futures quote and is used only in the
        /// title text.
        /// </summary>
        private string m_ShowSymbolHotMonth = ""; //訊息視窗顯示symbol HOT月份EX:201709
        private string m_ShowSymbolMonth = ""; //訊息視窗顯示symbol 月份 EX:201709
        private string m_SymbolName = ""; //商品檔名稱EX:臺指-2017/09
        /// <summary>
        /// Taken from instrument info in UpdateSymbolName; it scales the tick size and divides the
        /// position P&amp;L, and stays 1 until a name lookup succeeds.
        /// </summary>
        private int Numerator = 1; //分子
        /// <summary>
        /// Kept as text and parsed only when P&amp;L is computed; a parse failure there leaves the
        /// multiplier at 0.
        /// </summary>
        private string PointValue = "1"; //合約乘數
        /// <summary>
        /// Set while a switch thread runs, so a second timer tick cannot start another switch at
        /// the same time.
        /// </summary>
        private bool m_bChangeSymbol = false; 
        private DispatcherTimer m_timerChangeSymbol;
        /// <summary>
        /// Every requested symbol is appended here, but a switch uses only the last entry and
        /// clears the rest.
        /// </summary>
        private List<string> m_listChangeSymbol = new List<string>(); //換商品代碼清單list

        //---自選 productselector
        private string m_userConfigData = ""; 
        /// <summary>
        /// The original watch list is read as Big5 once and copied to the UTF-8 file below. Every
        /// later read and write uses the UTF-8 copy.
        /// </summary>
        string ListFilePath = I4Framework.Prop.AppUsersRootPath + "TWWatchList.ini";
        string ListFilePath_utf8 = I4Framework.Prop.AppUsersRootPath + "TWWatchList_utf8.ini";

        // 顏色
        private System.Windows.Media.Brush BrushUp;
        private System.Windows.Media.Brush BrushDn;
        private System.Windows.Media.Brush BrushPar;
        private int m_hashCode; // 使用雜湊碼來定位問題來自於哪個物件

        public TitleBarQuote()
        {
            InitializeComponent();

            m_hashCode = this.GetHashCode();
            // Font sizes change only when EnableFontSize is "1"; otherwise the XAML sizes stay.
            string fontsizeflag = Func.GetAppGlobalPermanentData("EnableFontSize", "0", false);
            if (fontsizeflag == "1")
            {
                // The stored FontSize value defaults to fontsizeflag, which is "1" here. A value
                // of "1" picks the small common property (default "11"); any other value picks the
                // medium one (default "13").
                string tempflag = Func.GetAppGlobalPermanentData("FontSize", fontsizeflag);
                string fontsizestr = "13";
                if (tempflag == "1")
                {
                    fontsizestr = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                }
                else
                {
                    fontsizestr = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                }

                double fontSize = 13;
                Double.TryParse(fontsizestr, out fontSize);
                this.FontSize = fontSize;
                tbTitle.FontSize = fontSize;
                tbQuote.FontSize = fontSize;
                tbPosition.FontSize = fontSize;
            }

            BrushUp = Func.GetResource("DockQuote_FG_Up") as System.Windows.Media.Brush;
            BrushDn = Func.GetResource("DockQuote_FG_Down") as System.Windows.Media.Brush;
            BrushPar = Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.Brush;

            // Frozen brushes are read-only and can be reused for every price update without change
            // tracking.
            if (BrushUp.CanFreeze)
            {
                BrushUp.Freeze();
            }
            if (BrushDn.CanFreeze)
            {
                BrushDn.Freeze();
            }
            if (BrushPar.CanFreeze)
            {
                BrushPar.Freeze();
            }
            //  Time (0.1秒)
            m_timerChangeSymbol = new DispatcherTimer();
            // The 100 ms delay gathers bursts of symbol requests, so only the last one in a burst
            // is subscribed.
            m_timerChangeSymbol.Interval = TimeSpan.FromMilliseconds(100);
            m_timerChangeSymbol.Tick += ChangeSymbol;
            // 驅動畫面
            this.Loaded += TitleBarQuote_Loaded;

            // The quote client is built off the UI thread so the constructor does not wait for
            // Init.
            new Thread(TCoreCreateThread).Start();

            //轉檔utf-8
            ConvertFileToUtf8();
        }

        private void TitleBarQuote_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaching keeps the message registration to the first load only, even if the control
            // is loaded again.
            this.Loaded -= TitleBarQuote_Loaded;

            // Restores the symbol persisted by the title-bar message and cleared by the close
            // button; subscription happens only in ChangeSymbol.
            m_ShowSymbol = Func.GetAppCommonProperty("LanneLio.TitleSymbol", "").ToString();

            // Messages arrive in OnFrameworkMessageEx, which acts only on DockTrader_TitleBarQuote
            // and DockTrader_UpdateWatchList.
            Func.RegisterMessage(this, "DockTrader_Position_RefreshData");
            Func.RegisterMessage(this, "I4_ChangeSymbol");
            Func.RegisterMessage(this, "DockTrader_LastSymbol");
            Func.RegisterMessage(this, "DockTrader_TitleBarQuote");
            Func.RegisterMessage(this, "DockTrader_UpdateWatchList");
        }

        /// <summary>
        /// The quote client of the strip: quotes, reconnects and the watch-list user settings,
        /// connected to the trading core. It is kept before it connects, as its handlers use it.
        /// </summary>
        private void TCoreCreateThread()
        {
            try
            {
                LormeLinAPIEx api = new LormeLinAPIEx();
                // The config handler is attached before Init, so it is already in place when Init
                // runs.
                api.OnUserConfigUpdate += QuoteAPI_OnUserConfigUpdate;
                QuoteAPI = api;
                TCoreAPI.Quote.Init(api, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
            }
            catch (Exception ex)
            {
                // If the client constructor throws, QuoteAPI stays null and every null-checked
                // path stays idle.
                WriteLog(String.Format("{0}", ex), LogStatus.Error);
            }
        }

        /// <summary>
        /// Only MsgType 2 with MsgCode 0 leads to a connect; all other command messages are
        /// ignored. The connect runs on a new thread so the callback returns at once.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
            {
                if (MsgCode == 0)
                {
                    if (QuoteAPI != null)
                    {
                        new Thread(() =>
                        {
                            try
                            {
                                TCoreAPI.Quote.Connect(QuoteAPI);
                            }
                            catch (Exception ex)
                            {
                                WriteLog(String.Format("{0}", ex), LogStatus.Error);
                            }
                        }).Start();
                    }
                }
            }
        }

        #region 顯示報價、商品名稱
        /// <summary>
        /// Rebuilds the title on the UI dispatcher from the symbol's name and instrument info. For
        /// a ".HOT" symbol whose futures month is known, "HOT" in the name is replaced by that
        /// month and " *：" is appended. For example, the name "X-HOT" with month "201709" becomes
        /// "X-201709 *："; without a month it is "X-HOT：".
        /// </summary>
        private void UpdateSymbolName()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Shows the raw symbol first, so the code stays visible if the name lookup
                    // below throws.
                    tbTitle.Text = m_ShowSymbol;
                    m_SymbolName = TCoreAPI.Util.GetSymbolName(m_ShowSymbol);
                    var ins = Util.GetInstrumentInfo(m_ShowSymbol);
                    // A non-numeric Numerator throws and is caught below, leaving Numerator and
                    // PointValue at their earlier values.
                    Numerator = Convert.ToInt32(ins.Numerator);
                    PointValue = ins.PointValue;
                    if (m_ShowSymbol.EndsWith(".HOT"))
                    {
                        m_ShowSymbolHotMonth = ins.HotMonth;
                    }

                    if (!String.IsNullOrWhiteSpace(m_ShowSymbolMonth))
                    {
                        tbTitle.Text = String.Format("{0} *：", m_SymbolName.Replace("HOT", m_ShowSymbolMonth));
                    }
                    else
                    {
                        tbTitle.Text = m_SymbolName + "：";
                    }
                    // Quote and position text are cleared, and the next UpdateTradePrice call
                    // fills them again.
                    tbQuote.Text = "";
                    tbPosition.Text = "";
                }
                catch (Exception ex)
                {
                    WriteLog(String.Format("{0}", ex), LogStatus.Error);
                }
            });
        }

        /// <summary>
        /// Matches only when a prefix starts at index 0, so "TC.F.TWF.X" matches but "A.TC.F.TWF.X"
        /// does not. The result selects the FUT_CALPRICE path in QuoteAPI_OnQuoteData.
        /// </summary>
        private bool IsTWFSymbol(string symbol)
        {
            if ((symbol.IndexOf("TC.F.TWF.") == 0) || (symbol.IndexOf("TC.O.TWF.") == 0) || (symbol.IndexOf("TC.F2.TWF.") == 0))
                return true;
            return false;
        }

        /// <summary>
        /// Takes raw integer prices, where long.MinValue marks a missing value. It formats them
        /// with Util.ConvertToDisplay on the UI dispatcher. ReferencePrice and TradingPrice give
        /// the day change; CalPrice is the price used for position P&amp;L.
        /// </summary>
        private void UpdateTradePrice(long ReferencePrice, long TradingPrice, long CalPrice)
        {
            if (QuoteAPI != null)
            {
                // 至今漲跌
                Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    try
                    {
                        tbQuote.Text = "";
                        // If either price is missing, the quote and position lines both stay
                        // empty.
                        if ((ReferencePrice != long.MinValue) && (TradingPrice != long.MinValue))
                        {
                            // For example, reference 10000 and trade 10050 give a change of 50 and
                            // 50 / 10000 * 100 = 0.50%. The ratio does not depend on the raw price
                            // scale.
                            long ChangePrice = TradingPrice - ReferencePrice;
                            if (ChangePrice > 0)
                            {
                                tbQuote.Foreground = BrushUp;
                                tbQuote.Text = String.Format("市{0} ▲{1}({2:0.00}%)",
                                    // 成交價
                                    Util.ConvertToDisplay(m_ShowSymbol, TradingPrice),
                                    // 漲跌價
                                    Util.ConvertToDisplay(m_ShowSymbol, ChangePrice),
                                    // 百分比
                                    ((double)ChangePrice / Math.Abs(ReferencePrice) * 100));
                            }
                            else if (ChangePrice < 0)
                            {
                                tbQuote.Foreground = BrushDn;
                                // The arrow shows the absolute change, but the percentage keeps
                                // its sign, so a drop of 50 from 10000 reads "▼… (-0.50%)".
                                tbQuote.Text = String.Format("市{0} ▼{1}({2:0.00}%)",
                                    Util.ConvertToDisplay(m_ShowSymbol, TradingPrice),
                                    Util.ConvertToDisplay(m_ShowSymbol, Math.Abs(ChangePrice)),
                                    ((double)ChangePrice / Math.Abs(ReferencePrice) * 100));
                            }
                            else
                            {
                                tbQuote.Foreground = BrushPar;
                                tbQuote.Text = String.Format("市{0} 0(0.00%)",
                                    Util.ConvertToDisplay(m_ShowSymbol, TradingPrice));
                            }
                            tbPosition.Text = "";
                            // The position line is filled only when an account is selected and the
                            // account manager holds data for the key.
                            if (AccountManager.selectedAccount != null)
                            {
                                string strPositionKey = "";
                                // The key is "BrokerID-Account-symbol". For ".HOT" symbols the hot
                                // month from instrument info replaces the symbol, so the position
                                // of the concrete contract is found.
                                if (m_ShowSymbol.EndsWith(".HOT"))
                                {
                                    strPositionKey = AccountManager.selectedAccount.BrokerID + "-" + AccountManager.selectedAccount.Account + "-" + m_ShowSymbolHotMonth;
                                }
                                else
                                {
                                    strPositionKey = AccountManager.selectedAccount.BrokerID + "-" + AccountManager.selectedAccount.Account + "-" + m_ShowSymbol;
                                }
                                string strPosition = AccountManager.GetPositionData(strPositionKey);
                                if (!String.IsNullOrWhiteSpace(strPosition))
                                {
                                    // Position text is "quantity@price". For example, "-2@100"
                                    // gives nPos -2 and nPrice 100. Malformed numbers throw in
                                    // Parse and are caught below, leaving the position line empty.
                                    string[] str = strPosition.Split('@');
                                    if (str.Length > 1)
                                    {
                                        if (!String.IsNullOrWhiteSpace(str[0]) && !String.IsNullOrWhiteSpace(str[1]))
                                        {
                                            long nPos = long.Parse(str[0]);
                                            decimal nPrice = decimal.Parse(str[1]);
                                            string strCalPrice = Util.ConvertToDisplay(m_ShowSymbol, CalPrice);
                                            // The number of price decimals comes from tick size
                                            // times Numerator. "0.05" has its dot at index 1 in 4
                                            // characters, so nDotCount is 3; a value with no dot
                                            // gives 1.
                                            decimal MarginingPrice = Util.GetPriceTickSize(m_ShowSymbol, nPrice) * Numerator;
                                            string strMarPrice = MarginingPrice.ToString();
                                            int dotIndex = strMarPrice.IndexOf('.');
                                            int nDotCount = dotIndex >= 0 ? strMarPrice.Length - dotIndex : 1;
                                            string strPrice = Util.ConvertToDisplay2(m_ShowSymbol, (long)nPrice, true, nDotCount);

                                            double nChgPrice = 0.0;
                                            if (nPos > 0)
                                            {
                                                // When the display text contains '/', it is not
                                                // parsed; the raw value is divided by 10000000000
                                                // instead. The same rule applies to the cost below.
                                                if (strCalPrice.Contains('/'))
                                                {
                                                    nChgPrice = (double)CalPrice / 10000000000;
                                                }
                                                else
                                                {
                                                    Double.TryParse(strCalPrice, out nChgPrice);
                                                }
                                                double nCost = 0.0;
                                                if (strPrice.Contains('/'))
                                                {
                                                    nCost = (Double)nPrice / 10000000000;
                                                }
                                                else
                                                {
                                                    Double.TryParse(strPrice, out nCost);
                                                }
                                                // For a long position the per-unit change is current
                                                // minus cost: cost 100 and price 105 give +5. The
                                                // short branch below uses cost minus current, so a
                                                // short at 100 with price 95 also gives +5.
                                                nChgPrice = nChgPrice - nCost;
                                            }
                                            else
                                            {
                                                if (strCalPrice.Contains('/'))
                                                {
                                                    nChgPrice = (double)CalPrice / 10000000000;
                                                }
                                                else
                                                {
                                                    Double.TryParse(strCalPrice, out nChgPrice);
                                                }
                                                double nCost = 0.0;
                                                if (strPrice.Contains('/'))
                                                {
                                                    nCost = (Double)nPrice / 10000000000;
                                                }
                                                else
                                                {
                                                    Double.TryParse(strPrice, out nCost);
                                                }
                                                nChgPrice = nCost - nChgPrice;
                                            }
                                            // The color follows the sign of the per-unit gain, not
                                            // the sign of the position.
                                            if (nChgPrice > 0)
                                            {
                                                tbPosition.Foreground = BrushUp;
                                            }
                                            else if (nChgPrice < 0)
                                            {
                                                tbPosition.Foreground = BrushDn;
                                            }
                                            else
                                            {
                                                tbPosition.Foreground = BrushPar;
                                            }
                                            double nPointValue = 1;
                                            Double.TryParse(PointValue, out nPointValue);
                                            // P&L = gain × point value × |quantity| / Numerator.
                                            // For a short of 2 at 100, price 95, point value 200
                                            // and Numerator 1: 5 × 200 × 2 / 1 = 2000, shown as
                                            // "-2@100(2000.00)".
                                            double nTodayPL = nChgPrice * nPointValue * Math.Abs(nPos) / Numerator;
                                            // A zero quantity sets no text, so the line stays
                                            // blank.
                                            if (nPos > 0)
                                            {
                                                tbPosition.Text = ("+" + nPos.ToString()) + "@" + strPrice + String.Format("({0:0.00})", nTodayPL);
                                            }
                                            else if (nPos < 0)
                                            {
                                                tbPosition.Text = nPos.ToString() + "@" + strPrice + String.Format("({0:0.00})", nTodayPL);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(String.Format("{0}", ex), LogStatus.Error);
                    }
                });
            }
        }

        /// <summary>
        /// Only DataType 1 is handled. Each branch drops quotes for other symbols and looks up the
        /// name on the first quote. It then picks a reference price for the change and a base price
        /// for P&amp;L, and hands both to UpdateTradePrice.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            if (DataType == 1) // 訂閱
            {
                switch (SecurityType) //  [1:證券, 2:期貨, 3:選擇權]
                {
                    case 1: //Stock
                        var Stock = (QuoteDataStock)QuoteData;
                        {
                            if (Stock == null)
                                return;
                            if (Stock.Symbol != m_ShowSymbol)
                                return; // 應該不會發生
                            if (String.IsNullOrWhiteSpace(m_SymbolName))
                            {
                                UpdateSymbolName();
                            }
                            long TempBaseSymbol = 0;
                            if (Stock.ReferencePrice == long.MinValue)
                            {
                                TempBaseSymbol = Stock.YClosedPrice;
                            }
                            // For stocks the trading price is also the P&L base, so a missing
                            // trade leaves both lines blank.
                            UpdateTradePrice(Stock.ReferencePrice, Stock.TradingPrice, Stock.TradingPrice);
                        }
                        break;
                    case 0: //Business
                    case 2: //Future
                        var Future = (QuoteDataFuture)QuoteData;
                        {
                            if (Future == null)
                                return;
                            if (Future.Symbol != m_ShowSymbol)
                                return; // 應該不會發生
                            if (String.IsNullOrWhiteSpace(m_SymbolName))
                            {
                                UpdateSymbolName();
                            }
                            // The month of a ".HOT" future is taken from the first quote after a
                            // switch, and the title is rebuilt once; ChangeSymbol clears it again
                            // on the next switch.
                            if (m_ShowSymbol.EndsWith(".HOT") && String.IsNullOrWhiteSpace(m_ShowSymbolMonth))
                            {
                                m_ShowSymbolMonth = Future.Month;
                                UpdateSymbolName();
                            }
                            long TempBaseSymbol = 0;
                            // Taiwan futures use the FUT_CALPRICE field as the P&L base. When
                            // FUT_DATE is 10 or 11, or the field is missing, the base falls back
                            // to the trading price and then the reference price. For example,
                            // FUT_DATE 5 with a field value of 10020 uses 10020, but FUT_DATE 10
                            // uses the trading price whatever the field holds. Other symbols go
                            // straight to trading then reference.
                            if (IsTWFSymbol(m_ShowSymbol))
                            {
                                long Date = Future.GetValueFromIndex((int)QuoteDataFut.FUT_DATE);
                                TempBaseSymbol = Future.GetValueFromIndex((int)QuoteDataFut.FUT_CALPRICE);
                                if (Date != 10 && Date != 11 && TempBaseSymbol == long.MinValue)
                                {
                                    TempBaseSymbol = Future.TradingPrice;
                                    if (TempBaseSymbol == long.MinValue)
                                    {
                                        TempBaseSymbol = Future.ReferencePrice;
                                    }
                                }
                                else if (Date == 10 || Date == 11)
                                {
                                    TempBaseSymbol = Future.TradingPrice;
                                    if (TempBaseSymbol == long.MinValue)
                                    {
                                        TempBaseSymbol = Future.ReferencePrice;
                                    }
                                }
                            }
                            else
                            {
                                TempBaseSymbol = Future.TradingPrice;
                                if (TempBaseSymbol == long.MinValue)
                                {
                                    TempBaseSymbol = Future.ReferencePrice;
                                }
                            }
                            // The change is measured from ReferencePrice, or from YClosedPrice
                            // when the reference is missing.
                            long YClosePrice = Future.ReferencePrice;
                            if (YClosePrice == long.MinValue)
                            {
                                YClosePrice = Future.YClosedPrice;
                            }
                            UpdateTradePrice(YClosePrice, Future.TradingPrice, TempBaseSymbol);
                        }
                        break;
                    case 3: //Option
                        var Option = (QuoteDataOption)QuoteData;
                        {
                            if (Option == null)
                                return;
                            if (Option.Symbol != m_ShowSymbol)
                                return; // 應該不會發生
                            if (String.IsNullOrWhiteSpace(m_SymbolName))
                            {
                                UpdateSymbolName();
                            }
                            long TempBaseSymbol = 0;
                            if (IsTWFSymbol(m_ShowSymbol))
                            {
                                long Date = Option.GetValueFromIndex((int)QuoteDataFut.FUT_DATE);
                                TempBaseSymbol = Option.GetValueFromIndex((int)QuoteDataFut.FUT_CALPRICE);
                                // For options the field is replaced when it is zero or negative,
                                // which also covers long.MinValue, not only when it is missing.
                                if (Date != 10 && Date != 11 && TempBaseSymbol <= 0)
                                {
                                    TempBaseSymbol = Option.TradingPrice;
                                    if (TempBaseSymbol == long.MinValue)
                                    {
                                        TempBaseSymbol = Option.ReferencePrice;
                                    }
                                }
                                else if (Date == 10 || Date == 11)
                                {
                                    TempBaseSymbol = Option.TradingPrice;
                                    if (TempBaseSymbol == long.MinValue)
                                    {
                                        TempBaseSymbol = Option.ReferencePrice;
                                    }
                                }
                            }
                            else
                            {
                                TempBaseSymbol = Option.TradingPrice;
                                if (TempBaseSymbol == long.MinValue)
                                {
                                    TempBaseSymbol = Option.ReferencePrice;
                                }
                            }
                            long YClosePrice = Option.ReferencePrice;
                            if (YClosePrice == long.MinValue)
                            {
                                YClosePrice = Option.YClosedPrice;
                            }
                            UpdateTradePrice(YClosePrice, Option.TradingPrice, TempBaseSymbol);
                        }
                        break;
                }
            }
        }
        #endregion

        #region 自選
        /// <summary>
        /// Copies the Big5 watch list to a UTF-8 file without a byte order mark. Any error, such as
        /// a missing source file, is only written to the console. No UTF-8 copy is then created, so
        /// the next construction tries again.
        /// </summary>
        private void ConvertFileToUtf8()
        {
            string sourceFilePath = ListFilePath;
            string destinationFilePath = ListFilePath_utf8;

            try
            {
                // 若檔案存在，直接返回
                if (File.Exists(ListFilePath_utf8))
                    return;

                // 讀取原始檔案
                string fileContents;
                using (StreamReader reader = new StreamReader(sourceFilePath, Encoding.GetEncoding("big5")))
                {
                    fileContents = reader.ReadToEnd();
                }

                // 將檔案內容以 UTF-8 編碼寫入新檔
                using (StreamWriter writer = new StreamWriter(destinationFilePath, false, new UTF8Encoding(false)))
                {
                    writer.Write(fileContents);
                }
                Console.WriteLine("轉換完成！");
            }
            catch (Exception ex)
            {
                Console.WriteLine("轉換時發生錯誤：" + ex.Message);
            }
        }

        /// <summary>
        /// Rewrites the UTF-8 watch-list file from server JSON shaped as an array of {"label":
        /// group, "param": [symbols]}. Each group becomes a section ending in "." and each symbol a
        /// key with value "1". For example, [{"label":"A","param":["X","Y"]}] gives section "A."
        /// with X=1 and Y=1. JSON that is not an array leaves the file untouched.
        /// </summary>
        private void HandelUserConfigData(string data)
        {
            JArray itemArray = JsonConvert.DeserializeObject(data) as JArray;
            if (itemArray != null)
            {
                if (File.Exists(ListFilePath_utf8))   // 若檔案存在
                    File.Delete(ListFilePath_utf8);   // 刪除檔案
                Util.WriteString("test", null,null, ListFilePath_utf8);

                List<string> ListFlag = new List<string>();
                Dictionary<string, JArray> ListMap = new Dictionary<string, JArray>();
                // A repeated label is listed twice in ListFlag but maps to its last param array,
                // so that section is written twice with the same symbols.
                foreach (JObject group in itemArray) // 組別，群組
                {
                    string strGroup = (string)group["label"];  // 組別
                    ListFlag.Add(strGroup);
                    JArray param = (JArray)group["param"];
                    ListMap[strGroup] = param;
                }

              
                // Iterating ListFlag keeps the server's group order; the dictionary serves only
                // for lookup.
                foreach (string section in ListFlag)
                {
                    var data1 = ListMap[section];

                    if (data1 != null)
                    {
                        if (data1.Count > 0)
                        {

                            foreach (JToken key in data1)  // 項目
                            {
                                string symbol = key.ToString();  // JArray轉string
                                string section1 = section;
                                // The trailing dot added here is what SetUserConfig trims off when
                                // it reads the sections back.
                                if (!section1.EndsWith(".")) { section1 += "."; }
                                Util.WriteString(section1, symbol, "1", ListFilePath_utf8); //以防万一
                            }
                        }
                        else
                        {
                            // Empty groups are not skipped; their section is still written through
                            // two calls with empty keys.
                            string section1 = section;
                            if (!section1.EndsWith(".")) { section1 += "."; }
                            Util.WriteString(section1, "", "", ListFilePath_utf8); //以防万一
                            Util.WriteString(section1, "", null, ListFilePath_utf8); //以防万一
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the reverse of HandelUserConfigData: each section becomes a group with its
        /// trailing dots trimmed, and each key becomes a symbol. Keys with a comma after the first
        /// character are split. For example, section "A." with keys "X" and "Y,Z" gives
        /// {"label":"A","param":["X","Y","Z"]}. The compact JSON is sent to the server under
        /// "myselect" 7.
        /// </summary>
        private void SetUserConfig()
        {
            JArray arrGroups = new JArray();

            string[] sections = Util.ReadSections(ListFilePath_utf8); //分組

            if (sections != null)
            {
                foreach (string section in sections)
                {
                    // TrimEnd removes every trailing dot, so both "A." and "A.." become "A".
                    string strSectionName = section.TrimEnd('.');
                    JObject group = new JObject();
                    group["label"] = strSectionName;
                    JArray arrSymbol = new JArray();
                    string[] keys = Util.ReadKeys(section, ListFilePath_utf8);
                    if (keys != null)
                    {
                        foreach (string key in keys)
                        {
                            // A comma at index 0 does not count as a separator, so such a key is
                            // added whole.
                            if (key.IndexOf(',') > 0)
                            {
                                string[] symbols = key.Split(',');
                                foreach (string symbol in symbols)
                                {
                                    arrSymbol.Add(symbol);
                                }
                            }
                            else
                            {
                                arrSymbol.Add(key);
                            }

                        }
                    }
                    group["param"] = arrSymbol;
                    arrGroups.Add(group);
                }
            }

            string data = arrGroups.ToString(Newtonsoft.Json.Formatting.None);
            Logger.Debug(this, "[SetUserConfig] myselect 7 " + data);
            QuoteAPI.SetUserConfig("myselect", 7, data);
        }

        #endregion 自選

        /// <summary>
        /// Dispatches the registered framework messages by their group name; every other group
        /// falls through with no effect.
        /// </summary>
        public void OnFrameworkMessageEx(Object sender, MessageType MsgType,
                                       Object MsgData,
                                       Object Group)
        {
            string strGroup = Group.ToString();
            switch (strGroup)
            {
                case "DockTrader_TitleBarQuote":
                    if (MsgData != null)
                    {
                        TCoreAPI.DataObject dataobject = MsgData as TCoreAPI.DataObject;
                        WriteLog("DockTrader_TitleBarQuote " + dataobject.Symbol, LogStatus.Debug);
                        // The symbol is persisted for the next load, queued, and the timer is
                        // started, so ChangeSymbol runs within about 100 ms.
                        m_SelectSymbol = dataobject.Symbol;
                        if (!string.IsNullOrWhiteSpace(dataobject.Symbol))
                        {
                            Func.SetAppCommonProperty("LanneLio.TitleSymbol", dataobject.Symbol);
                            m_listChangeSymbol.Add(dataobject.Symbol);
                            m_timerChangeSymbol.Start();
                        }
                    }
                    break;
                case "DockTrader_UpdateWatchList":
                    // Its own notice follows a server update already written to the file.
                    if (sender == this) break;
                    //更新歸檔
                    SetUserConfig();
                    break;
            }
        }

        /// <summary>
        /// Stops the timer so each burst is handled once. On a worker thread it takes the last
        /// queued symbol, unsubscribes the old one and resets the cached name and months, so the
        /// next quote rebuilds the title. It then subscribes the new symbol, announces it and shows
        /// the control.
        /// </summary>
        private void ChangeSymbol(object sender, EventArgs e)
        {
            m_timerChangeSymbol.Stop();
            if ((QuoteAPI != null) && (m_listChangeSymbol.Count > 0) && (!m_bChangeSymbol))
            {
                m_bChangeSymbol = true;
                new Thread(() =>
                {
                    try
                    {
                        // Requests queued before this point are all dropped except the last one.
                        string strSelectSymbol = m_listChangeSymbol.Last();
                        m_listChangeSymbol.Clear();
                        if (!String.IsNullOrWhiteSpace(m_ShowSymbol))
                        {
                            WriteLog(m_ClassName + " 取消即時訂閱 " + m_ShowSymbol, LogStatus.Debug);
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_ShowSymbol);
                        }
                        m_ShowSymbol = strSelectSymbol;
                        m_ShowSymbolHotMonth = "";
                        m_ShowSymbolMonth = "";
                        m_SymbolName = "";
                        if (!String.IsNullOrWhiteSpace(m_ShowSymbol))
                        {
                            WriteLog(m_ClassName + " 即時訂閱 " + m_ShowSymbol, LogStatus.Debug);
                            TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, m_ShowSymbol);
                            // The product-add notice is sent only when the new symbol is not
                            // empty.
                            Func.SendMessage(this, MessageType.Add, 1, "DockTrader_TitleBarProductAdd");
                            Application.Current.Dispatcher.InvokeAsync(() =>
                            {
                                this.Visibility = System.Windows.Visibility.Visible; //顯示即時報價視窗	
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(String.Format("{0}", ex), LogStatus.Error);
                    }

                    // Requests that arrive during the switch leave the list non-empty, so the
                    // timer is started again to handle them.
                    m_bChangeSymbol = false;
                    if (m_listChangeSymbol.Count > 0)
                    {
                        m_timerChangeSymbol.Start();
                    }
                }).Start();
            }
        }

        /// <summary>
        /// Unsubscribes and clears the persisted symbol, so a later load does not restore it.
        /// m_ShowSymbol itself keeps its value while the control is hidden.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            if (!String.IsNullOrWhiteSpace(m_ShowSymbol))
            {
                WriteLog(m_ClassName + " 取消即時訂閱 " + m_ShowSymbol, LogStatus.Debug);
                TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_ShowSymbol);

                Func.SetAppCommonProperty("LanneLio.TitleSymbol", "");
            }
            this.Visibility = System.Windows.Visibility.Hidden; //隱藏即時報價視窗	
        }

        public void WriteLog(string msg = "", LogStatus status = LogStatus.Debug, [CallerMemberName] string caller = "")
        {
            // Each line is tagged with the instance hash and the calling member, e.g. "[12345678]
            // ChangeSymbol() …", so logs from several strips can be told apart.
            Func.SystemLogger(status, this, String.Format("[{0}] {1}() {2}", m_hashCode, caller, msg));
        }

        /// <summary>
        /// Handles three kinds of notice. A login status of "OK" subscribes to and then queries
        /// user setting "myselect" 7. A "DCORE.DATAUPDATE" for that setting queries it again. The
        /// query reply itself is applied to the file.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
            {
                Logger.Debug(this,"[QuoteAPI_OnUserConfigUpdate] strQueryNam=" + strQueryName + " strData=" + strData);
                QuoteAPI.SubUserConfig("myselect", 7);
                Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] SubUserConfig myselect 7");
                QuoteAPI.QueryUserConfig("myselect", 7);
                Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig myselect 7...1");
            }
            else if (strQueryName == "DCORE.DATAUPDATE")
            {
                Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] strQueryNam=" + strQueryName + " strData=" + strData);
                // An update text such as "myselect|7" splits into ["myselect", "7"], which
                // triggers a new query; other settings are ignored.
                string[] parts = strData.Split('|');
                if (parts.Length > 1 && parts[0] == "myselect" && parts[1] == "7")
                {
                    QuoteAPI.QueryUserConfig("myselect", 7);
                    Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] QueryUserConfig myselect 7...2");
                }
            }
            else if (strQueryName == "myselect")
            {
                Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] strQueryNam=" + strQueryName + " strData=" + strData);
                // Only replies that start with "7" are applied.
                if (strData.StartsWith("7"))
                {
                    // "||" is collapsed first so the payload is always parts[1]. For example,
                    // "7||[…]" becomes "7|[…]" and then yields "[…]".
                    string[] parts = strData.Replace("||","|").Split('|');
                    string data = parts[1];

                    if (m_userConfigData != data)
                    {
                        m_userConfigData = data;
                        Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] m_userConfigData is changed!! --> HandelUserConfigData");
                        HandelUserConfigData(data);
                        Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] m_userConfigData is changed!! --> ReadWatchListFile");
                        // Listeners reread the watch-list file after this message. The file is
                        // already rewritten, so they see the server's groups. This control skips
                        // its own notice, so the server's list is not sent back to it.
                        Func.SendMessage(this, MessageType.Add, null, "DockTrader_UpdateWatchList"); //讀檔，通知監聽者 Service UI更新
                    }
                    else
                    {
                        Logger.Debug(this, "[QuoteAPI_OnUserConfigUpdate] m_userConfigData NOT changed!!!");
                    }
                }
            }
        }
    }
}
