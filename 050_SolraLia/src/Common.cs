/*
 * Holds the shared state of one option quote view and the helpers that work on it. This state
 * covers the strike ladder, per-strike call, put and combination rows with their bound display
 * collections, the chosen target symbols, the Greek tables and the simulation lists. The
 * constructor takes the owning UserControl1 and its TargetData, works out the number of days in
 * the current year and reads the font size and chart label from app-wide settings. Before a new
 * contract loads, ClearData resets the quote state and the future-status fields to their empty
 * markers. SetPrices then picks five strikes around the at-the-money price, and CalcTime turns
 * days left into a fraction of a year. The static helpers classify price colours, convert session
 * times and open order or chart windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;
using TCoreAPI;

namespace RenteTo
{
    /// <summary>
    /// One instance belongs to each UserControl1, and that control reaches it as mCommon. Its
    /// fields are public so the other controls of the view can read and change them directly. The
    /// static members are shared by every instance.
    /// </summary>
    public class Common
    {
        /// <summary>
        /// Number of decimal places shown for each Greek and for IV. These are static, so every
        /// view formats with the same digits.
        /// </summary>
        public static int frac_Delta = 4;
        public static int frac_Gamma = 4;
        public static int frac_Theta = 4;
        public static int frac_Vega = 4;
        public static int frac_Rho = 4;
        public static int frac_IV = 2;
        public static int prob_digit = 2;
        public static double price_text_length = 33.0;

        //2020.01.30 add ver1.1.9.4 開發時間不足 design stable.
        private static string strTechAppID = "";
        /// <summary>
        /// A localized label that ShowTechWindow puts first in its broadcast. It is static because
        /// that method is static. It is only set by the constructor, so at least one Common must be
        /// built before the label is filled.
        /// </summary>
        public static string strTVChart;

        /// <summary>
        /// 变化波动率的区间，实际值为变化区间的5倍 show range = delta_interval * 5
        ///ETF預設0.5元 (期交所的ETF賣權最大履約價是45元，最小是15元)
        ///期貨:期交所指數100點一檔，為了與波動率區間相配合，因此求200倍區間(100+100)
        /// </summary>
        public double delta_interval = 10;
        /// <summary>
        /// ClearData resets this to 0.
        /// </summary>
        public double defalut_hv = 0;
        public double defalut_iv = 0.07;
        public int S_count = 100;//列表上的筆數共幾欄,只跟外層for次數有關，與圖表折線改變無關。
        public int maxPainChartTimerPeriod = 30000;//最大損失圖表 更新循環時間(30秒)
        public int ivChartTimerPeriod = 2000;//ATM波動度圖表 更新循環，2秒，要大於1.5連線量測結果。
        /// <summary>
        /// CalcTime reads only element 0 for trading hours. When the list is empty, CalcTime
        /// returns 0.
        /// </summary>
        public List<string> list_sub_symbols = new List<string>();//已訂閱的symbol
        /// <summary>
        /// Pairs of a string and an int. No code in this class reads or writes them.
        /// </summary>
        public List<Tuple<string, int>> oldOrderType = new List<Tuple<string, int>>();
        public string TCSystemName = "";//儲存商品名稱之前，要先判斷有沒有特定的charset，為避免對影響整體造成不便，另外建立儲存起來的變數
        public TCTradeWrapperAPILib.ADIAccount m_trade_account;
        //存顯示中的BankNo的ADIMargin列表
        public Dictionary<string, TCTradeWrapperAPILib.ADIMargin> dict_accountMargin = new Dictionary<string, TCTradeWrapperAPILib.ADIMargin>();

        /// <summary>
        /// Set once by the constructor from its second argument.
        /// </summary>
        public TargetData target;
        //選擇權PriceLevel起始地方
        public List<decimal> list_price = new List<decimal>();
        //履約價格對app上顯示的 map 如123450 <-> 12,345.0。
        public Dictionary<decimal, string> strike_strikePrice_map = new Dictionary<decimal, string>();
        //選擇權Price顯示文字map(client的wpf,兩個select用)
        public Dictionary<string, string> dict_symbolName = new Dictionary<string, string>();

        public bool isScrollIntoView = false;
        public double max_barValue = 0;
        //選擇權Price顯示結構
        public decimal price_LL = 0;
        public decimal price_L = 0;
        public decimal price_S = 0;
        public decimal price_H = 0;
        public decimal price_HH = 0;
        public int newOrderType;
        public decimal target_reference_underlying = 0;
        public decimal target_price = 0;
        public decimal target_price_underlying = 0;
        public decimal target_price_future = 0;
        /// <summary>
        /// Reset to 0 by ClearData together with the other target prices.
        /// </summary>
        public decimal target_tick_underlying = 0;//標的參考價一檔大小
        public int tick_size_len_underlying = 0;//標的參考價tick_size的小數點位數
        public double target_vix = 0;//ET991開發時使用的變數
        public bool futureMonthShift = false;//近遠月價差不為0時，true
        //選擇權報價結構
        public Dictionary<decimal, PriceData> dict_priceDatas = new Dictionary<decimal, PriceData>();
        public Dictionary<decimal, OptionData> dict_optionDatas_call = new Dictionary<decimal, OptionData>();
        public Dictionary<decimal, OptionData> dict_optionDatas_put = new Dictionary<decimal, OptionData>();
        //報價更新時，保留之前的PriceData及OptionData
        public Dictionary<decimal, OptionData> dict_optionDatas_call_tempkeep = new Dictionary<decimal, OptionData>();
        public Dictionary<decimal, OptionData> dict_optionDatas_put_tempkeep = new Dictionary<decimal, OptionData>();
        // 組合(合成期貨)列: the combination grid's rows by strike, live and buffered like the call and put rows.
        public Dictionary<decimal, CombineData> dict_optionDatas_com = new Dictionary<decimal, CombineData>();
        public Dictionary<decimal, CombineData> dict_optionDatas_com_tempkeep = new Dictionary<decimal, CombineData>();
        //報價更新，指心回報
        public Dictionary<decimal, String> dict_optionDatas_call_UpdateQuote = new Dictionary<decimal, String>();
        public Dictionary<decimal, String> dict_optionDatas_put_UpdateQuote = new Dictionary<decimal, String>();

        //選擇權Price顯示文字
        public ObservableCollection<PriceData> priceDatas = new ObservableCollection<PriceData>();
        public ObservableCollection<OptionData> optionDatasCall = new ObservableCollection<OptionData>();
        public ObservableCollection<OptionData> optionDatasPut = new ObservableCollection<OptionData>();
        public ObservableCollection<CombineData> optionDatasCom = new ObservableCollection<CombineData>();
        public bool IsSSE = false;//上交所(SSE)的商品: the column settings show call/put titles instead of the net-position ones
        // Cell colour codes beside getColorType's 0-4 (the converters' 1 up, 2 down, 5 just-updated highlight).
        public enum Price_Status { RED = 1, GREEN = 2, SKYBLUE = 5 }
        /// <summary>
        /// Not touched by any method here.
        /// </summary>
        public ObservableCollection<OrderData> orderDatas = new ObservableCollection<OrderData>();
        public EndDateData enddata = new EndDateData();
        //選擇權IV、Risk、希臘字母計算的一些變數
        public double atm_iv;
        public double market_rate;
        public decimal atm_price;
        public decimal atm_price_close;
        public decimal atm_price_prime1;
        public decimal atm_price_prime2;
        public long order_uid;
        /// <summary>
        /// Seconds added to DateTime.Now to approximate server time, used in CalcTime. It is still
        /// 0 when the constructor reads it, so YearDays comes from the local clock.
        /// </summary>
        public int diff_servertime;
        /// <summary>
        /// ClearData zeros the three left_day values only when the selector asks for order data to
        /// be cleared.
        /// </summary>
        public int left_day;
        public int left_day_future;
        public int left_day_option;
        public int select_left_day;
        /// <summary>
        /// Only read or written outside this class.
        /// </summary>
        public int analysis_type;// 策略試算式 1:蒙地卡羅
        public int sigma_type;//// 策略試算式 1:蒙地卡羅 sigmaType 1:bsm S固定(以當月結算日及剩餘合約時間反推波動率) 2:PartTerm 3:Constant_Volatility
        /// <summary>
        /// Zeroed by ClearData under the same needClearOrderDatas condition as the end dates.
        /// </summary>
        public decimal point_value;//合約乘數
        public decimal target_point_value;//標地商品乘數

        /// <summary>
        /// ClearData reloads this from the ATMPriceType property. A value that does not parse
        /// leaves 0, because int.TryParse writes 0 on failure.
        /// </summary>
        public int ATMPriceType = 0;
        // 5種希臘字母
        public Dictionary<decimal, decimal> Delta_dict_data;
        public Dictionary<decimal, decimal> Gamma_dict_data;
        public Dictionary<decimal, decimal> Theta_dict_data;
        public Dictionary<decimal, decimal> Vega_dict_data;
        //順勢加碼。保留最後一次下單單量
        public int pre_plchart_ordercount;
        //IV Chart 保留已刪除單
        public bool IsDeteleOrder;
        public List<decimal> list_N = new List<decimal>(); // 操作K線的價格，判斷條件全用此List比對
        public List<decimal> list_S = new List<decimal>(); // S 模擬到期時點標的物可能的結算價
        public List<double> list_PDF = new List<double>();// 機率密度函數
        public List<decimal> list_bep_price = new List<decimal>();// 損益平衡點，在Payoff使用
        /// <summary>
        /// Used only in the constructor, as the moment whose year sets YearDays.
        /// </summary>
        DateTime dt;
        DateTime startYear, endYear;
        /// <summary>
        /// Either 365 or 366. CalcTime divides by YearDays * 1440 minutes; for example, a 365-day
        /// year gives 525600.
        /// </summary>
        public int YearDays;

        /// <summary>
        /// ClearData sets this to true when MainPagePostfix is "4". Otherwise it keeps its current
        /// value.
        /// </summary>
        public bool is_ETF_Ver = false;//是ETF(LSY)
        public bool enableSubUDQuote = false;//訂閱的標的物報價是否為報價伺服器的才算

        public string server_date = "";
        public string end_date = "";
        public string end_date_future = "";
        public string end_date_option = "";
        public int left_day_max = 30;
        public bool isreload = false;
        public int undate_type = -1;
        public string option_style = "";
        /// <summary>
        /// ClearData replaces both brushes with semi-transparent red and green. The alpha byte in
        /// the ARGB strings is 0x55.
        /// </summary>
        public SolidColorBrush brush_red = new SolidColorBrush();
        public SolidColorBrush brush_green = new SolidColorBrush();
        public bool flag_RendSendOrder = true;
        public int hide_show_status = 1;
        public UserControl1 globalUserControl;//service裡要引用UI image的話不能是static
        public int fontSize;

        public string BarValuePropertyName = "";
        public string BarValueShowHide = "1";
        public string UpdateChangeColor = "0";
        public int scenarioType = 1;
        public string scenarioSelect = "";
        public string Underlying = "";
        public string Future = "";
        public string Hot = "";
        public string HotMonth = "";
        public string SetPRIADJ = "";
        public string target_symbol_hot = "";//當月商品，ex:臺指期當月
        public string target_symbol_hotMonth = "";//近月商品，ex:臺指期近月
        public string target_symbol_underlying = ""; //標地物商品，ex:臺指標地物商品
        public string target_symbol_future = "";//監控商品。選擇權4個select的指數商品，ex:臺指週選
        public string target_symbol_future_current = "";//監控商品監控商品，為了下單當時所以需保存，ex;臺指期WTXR1

        /// <summary>
        /// Status fields use -1 to mean unset. ClearData puts the group and future statuses back to
        /// -1.
        /// </summary>
        public int currentContractStatus = 0;
        public int currentGroupStatus = 0;
        public int currentFutureContractStatus = -1;
        public int currentFutureGroupStatus = -1;

        //2017.10.04 add 標的物參考報價
        public double market_rate1 = 0.015;
        public double market_rate2 = 0.00388;


        public int currentFutureStatus = -1;
        /// <summary>
        /// Int64.MinValue marks a price not yet received. getColorType returns 0 when the value or
        /// the reference holds this marker, and ClearData restores the marker.
        /// </summary>
        public long currentFutureSimPrice = Int64.MinValue;
        public long currentFutureSimVolume = 0;
        public long currentFutureSimChange = Int64.MinValue;
        public long currentFutureReferencePrice = Int64.MinValue;
        public long currentFutureUpperLimitPrice = Int64.MinValue;
        public long currentFutureLowerLimitPrice = Int64.MinValue;

        public string currentSymbol = ""; // 當前的視窗的symbol

        /// <summary>
        ///  共用屬性
        /// </summary>
        /// <param name="input">使用此物件之UserControl</param>
        public Common(UserControl1 input, TargetData inputTargetData)
        {
            // Both references are stored before anything else, because ClearData and the order-box
            // helpers reach the view through globalUserControl.
            globalUserControl = input;
            target = inputTargetData;
            //計算當年天數
            dt = DateTime.Now.AddSeconds(diff_servertime);
            startYear = new DateTime(dt.Year, 1, 1);
            endYear = new DateTime(dt.Year, 12, 31);
            YearDays = endYear.Subtract(startYear).Days + 1;

            //字體大小 由全部個人化參數決定
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableFontSize", "0", false).ToString() == "1")
            {
                // Font size is read only when EnableFontSize is "1". The stored index 1, 2 or 3
                // picks the Small, Medium or Large common property. Any other index leaves
                // strFontSize empty, so fontSize keeps its default of 0.
                String strFontSizeIndex = "";
                strFontSizeIndex = I4Framework.Func.GetAppGlobalPermanentData("FontSize", "1", false).ToString();

                String strFontSize = "";
                if (strFontSizeIndex == "1")
                {
                    strFontSize = I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Small", "1").ToString();
                }
                else if (strFontSizeIndex == "2")
                {
                    strFontSize = I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "1").ToString();
                }
                else if (strFontSizeIndex == "3")
                {
                    strFontSize = I4Framework.Func.GetAppCommonProperty("DockTrader.FontSize.Large", "1").ToString();
                }
                if (strFontSize != "")
                {
                    fontSize = Int32.Parse(strFontSize);
                }
            }

            //2020.01.30 add ver1.1.9.4 開發時間不足 design stable.
            strTechAppID = I4Framework.Func.GetAppGlobalPermanentData("TechAppID", "A00007", false).ToString();
            // The second argument is the fallback text used when the resource key is absent.
            strTVChart = I4Framework.Func.GetResource("LanneLio.Component.DockWebCef.TVChart", "技術分析").ToString();
        }

        /// <summary>
        /// 對選擇權取出標的物
        /// </summary>
        /// <param name="symbol"></param>
        public string GetUnderlying(string symbol)
        {

            // The underlying comes from the instrument info of the symbol. Any exception in that
            // lookup is logged and an empty string is returned.
            string strRtn = "";



            try
            {

                TCoreAPI.Util.InstrumentInfo tmpInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
                return tmpInstrumentInfo.Underlying;
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);


            }
            return strRtn;

        }

        /// <summary>
        /// TradableTime holds sessions such as "01:00~05:00;06:00~10:00". Each endpoint is built on
        /// a fixed date of 2000-12-01 with unspecified kind. ToLocalTime treats an unspecified kind
        /// as UTC, so each clock moves to local time. For example, "01:00~05:00" becomes
        /// "09:00~13:00" at UTC+8. The object is changed in place and also returned.
        /// </summary>
        public static TCoreAPI.Util.InstrumentInfo UTCToLocal(TCoreAPI.Util.InstrumentInfo Info)
        {
            if (!string.IsNullOrWhiteSpace(Info.TradableTime))
            {
                string st_strLocalTime = "";
                string[] return_arr_tradtime = Info.TradableTime.Split(';');
                foreach (string arrt in return_arr_tradtime)
                {
                    string[] return_pa = arrt.Split('~');
                    // A segment with no '~' adds no times, although it can still receive a ';'
                    // separator below.
                    if (return_pa.Length > 1)
                    {
                        int idx = return_pa[0].IndexOf(":");
                        int pbh = System.Convert.ToInt32(return_pa[0].Substring(0, return_pa[0].IndexOf(":")));
                        int pbmin = System.Convert.ToInt32(return_pa[0].Substring(return_pa[0].IndexOf(":") + 1));
                        DateTime pbdatetime = new DateTime(2000, 12, 1, pbh, pbmin, 0);
                        pbdatetime = pbdatetime.ToLocalTime();
                        st_strLocalTime += pbdatetime.ToString("HH:mm") + "~";
                        int pah = System.Convert.ToInt32(return_pa[1].Substring(0, return_pa[1].IndexOf(":")));
                        int pamin = System.Convert.ToInt32(return_pa[1].Substring(return_pa[1].IndexOf(":") + 1));
                        DateTime padatetime = new DateTime(2000, 12, 1, pah, pamin, 0);
                        padatetime = padatetime.ToLocalTime();
                        st_strLocalTime += padatetime.ToString("HH:mm");
                    }
                    // A separator is written after every segment whose text differs from the last
                    // segment, so the joined string has no trailing ';'.
                    if (arrt != return_arr_tradtime[return_arr_tradtime.Length - 1])
                    {
                        st_strLocalTime += ";";
                    }
                }

                Info.TradableTime = st_strLocalTime;
            }
            // SettlementTime is only normalized to HH:mm here, for example "8:5" becomes "08:05".
            // CalcTime applies the UTC-to-local step for this value itself.
            if (!string.IsNullOrWhiteSpace(Info.SettlementTime))
            {
                int sh = System.Convert.ToInt32(Info.SettlementTime.Substring(0, Info.SettlementTime.IndexOf(":")));
                int smin = System.Convert.ToInt32(Info.SettlementTime.Substring(Info.SettlementTime.IndexOf(":") + 1));
                DateTime sdatetime = new DateTime(2000, 12, 1, sh, smin, 0);
                Info.SettlementTime = sdatetime.ToString("HH:mm");
            }
            return Info;
        }

        /// <summary>
        /// Maps a price to a colour code: 0 neutral, 1 above reference, 2 below, 3 at or over the
        /// upper limit, 4 at or under the lower limit. Type 0 compares only against the reference.
        /// Type 1 checks the limits first. Any other type returns 0. Example with type 1, reference
        /// 100, limits 90 and 110: a value of 105 gives 1, and 110 gives 3.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            int ret = type;
            if (value == Int64.MinValue)
            {
                return 0;
            }

            if (reference == Int64.MinValue)
            {
                return 0;
            }
            //UpperLim、UpperLim或LowerLim為0時預設為以參考價格為基礎
            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                ret = 0;
            }

            //以參考價格為基礎
            if (ret == 0)
            {
                // A value of 0 means no trade yet, so it is shown as neutral rather than below the
                // reference.
                if (value == 0)
                {
                    return 0;
                }
                else
                {
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value > reference)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
                //以漲跌停為基礎
            else if (ret == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else
                {
                    // The limit tests come before the reference tests, so a price sitting exactly
                    // on a limit reports 3 or 4 instead of 1 or 2.
                    if (value >= upper)
                    {
                        return 3;
                    }
                    else if (value <= lower)
                    {
                        return 4;
                    }
                    else
                    {
                        if (value == reference)
                        {
                            return 0;
                        }
                        else if (value > reference)
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }
                    }
                }
            }
            return 0;

        }

        /// <summary>
        /// The decimal overload uses the same mapping as the long one. Only the value is screened
        /// for the Int64.MinValue marker before the comparisons.
        /// </summary>
        public static int getColorType(int type, decimal value, decimal reference, decimal upper, decimal lower)
        {
            int ret = type;
            if (value == Int64.MinValue)
            {
                return 0;
            }
            //UpperLim、UpperLim或LowerLim為0時預設為以參考價格為基礎

            if (upper == 0 || lower == 0 || upper == Int64.MinValue || lower == Int64.MinValue)
            {
                ret = 0;
            }
            //以參考價格為基礎
            if (ret == 0)
            {
                if (value == 0)
                {
                    return 0;
                }
                else
                {
                    if (value == reference)
                    {
                        return 0;
                    }
                    else if (value > reference)
                    {
                        return 1;
                    }
                    else
                    {
                        return 2;
                    }
                }
            }
                //以漲跌停為基礎
            else if (ret == 1)
            {
                if (value == 0)
                {
                    return 0;
                }
                else
                {
                    if (value >= upper)
                    {
                        return 3;
                    }
                    else if (value <= lower)
                    {
                        return 4;
                    }
                    else
                    {
                        if (value == reference)
                        {
                            return 0;
                        }
                        else if (value > reference)
                        {
                            return 1;
                        }
                        else
                        {
                            return 2;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// The chart request goes out as a broadcast "DockTrader_NewComponent" message. Its
        /// comma-separated payload holds the localized label, a fixed chart address with the symbol
        /// appended and, when given, the layout name. The name and showTop parameters do not enter
        /// the message.
        /// </summary>
        public static void ShowTechWindow(string symbol, string name, bool showTop, string layoutName)
        {
            try
            {
                {
                    if (string.IsNullOrEmpty(layoutName))
                    {
                        //[文字型態(strTVChart:技術分析的多國語系)],[網址],[商品代碼]
                        //2020.01.30 add ver1.1.9.4 開發時間不足 design stable.
                        I4Framework.Func.SendMessage(System.Windows.Application.Current, I4Framework.Define.MessageType.Broadcasting, strTVChart + ",https://tvchart.example/ss2.tvc/ " + symbol, "DockTrader_NewComponent");
                    }
                    else
                    {
                        //[文字型態(strTVChart:技術分析的多國語系)],[網址],[商品代碼],[技術分析佈局代碼]
                        //2020.01.30 add ver1.1.9.4 開發時間不足 design stable.
                        I4Framework.Func.SendMessage(System.Windows.Application.Current, I4Framework.Define.MessageType.Broadcasting, strTVChart + ",https://tvchart.example/ss2.tvc/ " + symbol + "," + layoutName, "DockTrader_NewComponent");
                    }
                }
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        //根據選擇權履約價字串尋找傳回原先履約價值
        public decimal GetStrikePrice(string p_string)
        {
            // Scans the whole map and returns the first key whose display text equals p_string, in
            // dictionary enumeration order. If nothing matches, or the scan throws, it returns 0.
            // The map is read through the control's mCommon rather than through this instance.
            decimal tmpDec = 0;
            try
            {
                foreach (decimal key in globalUserControl.mCommon.strike_strikePrice_map.Keys)
                {
                    if (globalUserControl.mCommon.strike_strikePrice_map[key] == p_string)
                    {
                        tmpDec = key;
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return tmpDec;
        }

        public void ChangeScenarioType(int type)
        {
            try
            {
                // Each control is looked up by name on the main page. A control that is missing is
                // skipped, and the rest of the switch still runs.
                System.Windows.Controls.Button btn = I4Framework.Prop.MainPage.FindName("btn_hide_show") as System.Windows.Controls.Button;
                System.Windows.Controls.UserControl userControl = I4Framework.Prop.MainPage.FindName("scenarioSelector") as System.Windows.Controls.UserControl;
                //K線及設定標籤切換
                System.Windows.Controls.TabControl tc = I4Framework.Prop.MainPage.FindName("myTabControl") as System.Windows.Controls.TabControl;
                // Type 1 shows the strategy selector with the hide button and selects tab 0. Type
                // 2 collapses it, shows the show button and selects tab 1. Any other type changes
                // nothing here but still persists the status and sends both broadcasts.
                if (type == 1)
                {
                    scenarioType = type;
                    hide_show_status = 1;
                    if (btn != null)
                    {
                        btn.Style = I4Framework.Func.GetResource("HideButton") as System.Windows.Style;
                        btn.ToolTip = I4Framework.Func.GetResource("OptionTQuote.k0425", "Hide Strategys").ToString();
                    }
                    if (userControl != null)
                        userControl.Visibility = System.Windows.Visibility.Visible;
                    if (tc != null)
                        tc.SelectedIndex = 0;
                }
                else if (type == 2)
                {
                    scenarioType = type;
                    hide_show_status = 0;
                    if (btn != null)
                    {
                        btn.Style = I4Framework.Func.GetResource("ShowButton") as System.Windows.Style;
                        btn.ToolTip = I4Framework.Func.GetResource("OptionTQuote.k0426", "Show Strategys").ToString();
                    }
                    if (userControl != null)
                        userControl.Visibility = System.Windows.Visibility.Collapsed;
                    if (tc != null)
                        tc.SelectedIndex = 1;
                }
                // The current visibility is stored as "1" or "0" in ShowStrategys, so it carries
                // over to later sessions.
                I4Framework.Func.SetAppCommonProperty("ShowStrategys", hide_show_status.ToString());

                I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.Broadcasting, null, "OptionTrader_ChangeScenarioType");
                // Every scenario switch also broadcasts a request to delete all strategies.
                I4Framework.Func.SendMessage(null, I4Framework.Define.MessageType.Broadcasting, null, "OptionTrader_DeleteAllStrategy");
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Turns t, the days left to expiry, into years as minutes remaining divided by YearDays *
        /// 1440. The end-of-day clock is the instrument's settlement time. If that is blank, it is
        /// the end of the last trading session after UTCToLocal, or 23:59 when there are no
        /// sessions. Any parse failure is logged and returns 0.
        /// </summary>
        public double CalcTime(int t)
        {
            double result;
            try
            {
                if (list_sub_symbols.Count == 0)
                {//2020.08.11 SR2008110005
                    result = 0;
                    return result;
                }
                TCoreAPI.Util.InstrumentInfo tmpInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(list_sub_symbols[0]);
                UTCToLocal(tmpInstrumentInfo);


                string endTime = tmpInstrumentInfo.SettlementTime;
                bool endTimeIsLocal = false;
                if (endTime == null || endTime == "")
                {
                    endTimeIsLocal = true;
                    if (tmpInstrumentInfo.TradableTime == null || tmpInstrumentInfo.TradableTime == "")
                    {
                        endTime = "23:59";
                    }
                    else
                    {
                        string[] times = tmpInstrumentInfo.TradableTime.Split(';');
                        // The last session's closing time becomes the end time. If that session
                        // has no '~', endTime stays blank, ParseExact later throws, and the result
                        // is 0.
                        string[] startTimes = times[times.Length - 1].Split('~');
                        if (startTimes.Length > 1)
                        {
                            endTime = startTimes[1];
                        }
                    }
                }
                double accumulation = 0;


                if (t == 0)
                {//當日到期
                    result = 0;
                }
                else
                {
                    if (t == 1)
                    {//結算日當天
                        // The settlement clock is read as UTC and moved to local time; an end time
                        // taken from the sessions or the 23:59 default is already local.
                        DateTime dateTime = endTimeIsLocal ? DateTime.Parse(System.DateTime.Now.AddSeconds(diff_servertime).ToString("yyyy/MM/dd") + " " + endTime) : DateTime.SpecifyKind(DateTime.Parse(System.DateTime.Now.AddSeconds(diff_servertime).ToString("yyyy/MM/dd") + " " + endTime), DateTimeKind.Utc).ToLocalTime();

                        // ParseExact on a time alone fills in today's date, so d and dateTime
                        // share a date and compare only by clock.
                        DateTime d = DateTime.ParseExact((System.DateTime.Now.AddSeconds(diff_servertime).ToString("HH:mm")), "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        if (dateTime > d)
                        {
                            accumulation += (dateTime - d).TotalMinutes;
                        }
                        else
                        {
                            accumulation = 0;
                        }
                    }
                    else if (t == 2)
                    {//結算日為隔天
                        // For t == 2, the minutes left until midnight are added to the minutes
                        // from midnight to endTime. This branch and the later one parse endTime as
                        // it stands, without the UTC conversion used for t == 1.
                        DateTime now = DateTime.Now;

                        DateTime DT = now.AddSeconds(diff_servertime);

                        DateTime dateTime = DT.AddDays(1);

                        dateTime = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);//隔日00:00

                        TimeSpan ts = dateTime - DT;
                        accumulation += ts.TotalMinutes;

                        DateTime d = DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                        TimeSpan r = DateTime.ParseExact(endTime, "HH:mm", System.Globalization.CultureInfo.InvariantCulture) - d;
                        accumulation += r.TotalMinutes;

                    }
                    else
                    {//結算日隔天以後
                        //中間還要再加入多少天。
                        DateTime now = DateTime.Now;

                        DateTime d = DateTime.ParseExact(now.AddSeconds(diff_servertime).ToString("HH:mm"), "HH:mm", System.Globalization.CultureInfo.InvariantCulture);//當地時間

                        // (t-2)*1440 的意思為，假設隔4天結算(t==4)，(4-2)*1440=2880=當日加上隔2天*每天總分鐘數(1440)
                        DateTime dateTime = DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture);//今天00:00

                        accumulation += dateTime.AddDays(1).Subtract(d).TotalMinutes;//當天還剩幾分鐘
                        accumulation = accumulation + DateTime.ParseExact(endTime, "HH:mm", System.Globalization.CultureInfo.InvariantCulture).Subtract(DateTime.ParseExact("00:00", "HH:mm", System.Globalization.CultureInfo.InvariantCulture)).TotalMinutes;
                        // Example for t == 4 at 22:00 with endTime 13:30: 120 minutes to midnight,
                        // plus 810, plus 2880, gives 3810 minutes, or about 0.00725 of a 365-day
                        // year.
                        accumulation += 1440 * (t - 2);//還剩幾天併入時間的計算
                    }
                    // Integer multiplication gives the minutes in the year, and the double
                    // accumulation keeps the division fractional.
                    result = accumulation / (YearDays * 1440);
                }


            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
                result = 0;
            }

            return result;
        }

        public void ShowOrderBox3(int type, string symbol, string symbolName, int qty, int side, string strPrice = "", System.Windows.Controls.UserControl userControl = null)
        {

            try
            {
                //當要下的單量為0時，將單量設為1
                if (qty == 0)
                {
                    // The order box is never opened with 0 lots. A zero request becomes 1, while
                    // other values pass through unchanged.
                    qty = 1;
                }
                // The view's layout name is passed along, along with the caller's optional control
                // as the owner.
                BraroVan.MainOrderBoxControl.ShowOrderBox(type, symbol, symbolName, qty, side, strPrice, "", userControl, globalUserControl.m_sMyLayoutName);
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }
        /// <summary>
        /// The order box for a symbol and side when "UseLastFiveOrderBox" is "1": a limit order of
        /// one lot with no price filled in.
        /// </summary>
        public static void ShowOrderBox2(string symbol, int side)
        {
            try
            {
                // The first argument 2 and the quantity 1 are fixed, and the price is left empty.
                BraroVan.MainOrderBoxControl.ShowOrderBox(2, symbol, "", 1, side, "", "");
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// The two-leg option box for a combination row: leg 1 the strike's call, leg 2 its put
        /// (the row's symbol with its call/put field set to C and P), each with its own side.
        /// </summary>
        public void ShowOrderBox4(int type, string group, string symbol, int side1, int side2, string month, string strike, string price, string callPut1, string callPut2, System.Windows.Controls.UserControl userControl = null)
        {
            try
            {
                // The symbol must have at least seven dot-separated fields. Fields 0 to 4 and
                // field 6 are kept, and field 5 is replaced by C or P. Example: "A.B.C.D.E.X.F"
                // gives "A.B.C.D.E.C.F" and "A.B.C.D.E.P.F". Fewer fields throw, and the error is
                // logged.
                string[] s = symbol.Split('.');
                string call = string.Join(".", s, 0, 5) + ".C." + s[6];
                string put = string.Join(".", s, 0, 5) + ".P." + s[6];
                // Both legs share the month and the strike, and the combined quantity is 1.
                BraroVan.MainOrderBoxControl.ShowOrderBoxOPT2(type, group, "", "", call, put, side1, side2, month, month, strike, strike, callPut1, callPut2, 1, price, userControl, globalUserControl.m_sMyLayoutName);
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// 清除畫面使用的上個合約編號或日期。
        /// </summary>
        public void ClearData()
        {
            try
            {
                //取得ATM Price的選定欄位
                ATMPriceType = 0;
                // Settings are reloaded on every reset, so changes to properties take effect when
                // the next contract loads.
                var iniATMPriceType = I4Framework.Func.GetAppCommonProperty("ATMPriceType", "0").ToString();
                int.TryParse(iniATMPriceType, out ATMPriceType);
                //2020.12.15 fix: TCSystemName儲存商品名稱之前，要先判斷有沒有特定的charset，為避免對影響整體造成不便，另外建立儲存起來的變數
                TCSystemName = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
                //2020.12.16 add:ETF選擇權顯示大小數點不同的處理
                if (I4Framework.Func.GetAppCommonProperty("MainPagePostfix", "").ToString() == "4")
                {
                    is_ETF_Ver = true;
                }
                brush_red = (SolidColorBrush)new BrushConverter().ConvertFromString("#55FF0000");
                brush_green = (SolidColorBrush)new BrushConverter().ConvertFromString("#55008000");
                // Resetting old_target_price to -1 and stopping grid updates comes before the
                // dictionaries are cleared. A later price is then never equal to the stored one,
                // which makes the grid reload.
                globalUserControl.TQuoteControl.old_target_price = -1;


                globalUserControl.TQuoteControl.bUpdateGrid = false;

                list_price.Clear();

                dict_priceDatas.Clear();
                dict_optionDatas_call.Clear();
                dict_optionDatas_put.Clear();

                dict_optionDatas_call_tempkeep.Clear();
                dict_optionDatas_put_tempkeep.Clear();
                dict_optionDatas_call_UpdateQuote.Clear();
                dict_optionDatas_put_UpdateQuote.Clear();

                // These fields are written through the control's mCommon reference and return to
                // their unset markers: -1 for statuses and Int64.MinValue for prices.
                globalUserControl.mCommon.currentGroupStatus = -1;
                globalUserControl.mCommon.currentFutureContractStatus = -1;
                globalUserControl.mCommon.currentFutureGroupStatus = -1;
                globalUserControl.mCommon.currentFutureStatus = -1;
                globalUserControl.mCommon.currentFutureSimPrice = Int64.MinValue;
                globalUserControl.mCommon.currentFutureSimVolume = 0;
                globalUserControl.mCommon.currentFutureSimChange = Int64.MinValue;
                globalUserControl.mCommon.currentFutureReferencePrice = Int64.MinValue;
                globalUserControl.mCommon.currentFutureUpperLimitPrice = Int64.MinValue;
                globalUserControl.mCommon.currentFutureLowerLimitPrice = Int64.MinValue;

                priceDatas.Clear();
                optionDatasCall.Clear();
                optionDatasPut.Clear();

                delta_interval = 10;

                isScrollIntoView = false;
                max_barValue = 0;
                price_LL = 0;
                price_L = 0;
                price_S = 0;
                price_H = 0;
                price_HH = 0;
                target_price = 0;
                target_price_underlying = 0;
                target_price_future = 0;
                target_reference_underlying = 0;
                target_tick_underlying = 0;
                futureMonthShift = false;

                // Contract-level data (expiry dates, multipliers, the ATM price and the simulation
                // lists) is cleared only when the selector asks for it. Otherwise a plain reload
                // keeps it.
                if (globalUserControl.OptionSelectorControl.needClearOrderDatas)
                {
                    atm_price = 0;
                    option_style = "";//APP固定自己使用
                    point_value = 0;//DB合約乘數
                    target_point_value = 0;////DB標的商品乘數
                    end_date = "";
                    end_date_future = "";
                    end_date_option = "";
                    left_day = 0;
                    left_day_future = 0;
                    left_day_option = 0;


                    list_S.Clear();
                    list_PDF.Clear();
                    list_bep_price.Clear();
                }

                // The header update is queued at ContextIdle, so it runs after the current UI
                // work. It reads left_day_option at that later moment. Its own try block is needed
                // because an exception thrown on the dispatcher would not reach the outer catch.
                globalUserControl.TQuoteControl.dataGrid_Price.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        globalUserControl.TQuoteControl.dataGrid_Price.Columns[3].Header = left_day_option.ToString() + I4Framework.Func.GetResource("OptionTQuote.k0247", "Day").ToString();
                    }
                    catch (Exception ee)
                    {
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
                    }
                }));

                Underlying = "";
                Future = "";
                Hot = "";
                HotMonth = "";
                defalut_hv = 0;
                target_vix = 0;
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

        /// <summary>
        /// Chooses the five strikes around price from the sorted list_price ladder and stores them
        /// in price_LL through price_HH. A field that is not reassigned keeps its old value, which
        /// ClearData sets to 0. An empty ladder leaves every field unchanged.
        /// </summary>
        public void SetPrices(decimal price)
        {
            try
            {
                //開盤前，報價還未出來
                if (price <= 0)
                {
                    // Before the open there is no price, so the ladder's middle is used. Example:
                    // with 10 strikes, i is 5, giving S = list[5], H = list[6], HH = list[7], L =
                    // list[4] and LL = list[3].
                    int i = list_price.Count / 2;
                    if (i > 0)
                    {
                        price_HH = list_price[i + 2];
                        price_H = list_price[i + 1];
                        price_S = list_price[i];
                        if (i > 0)
                        {
                            price_L = list_price[i - 1];
                        }
                        if (i > 1)
                        {
                            price_LL = list_price[i - 2];
                        }
                    }
                }
                else
                {
                    // An exact match at index 0 also goes to the nearest-strike search below,
                    // because only an index above 0 takes this branch.
                    int index = list_price.IndexOf(price);
                    if (index > 0)
                    {
                        price_HH = list_price[index + 2];
                        price_H = list_price[index + 1];
                        price_S = price;
                        if (index > 0)
                        {
                            price_L = list_price[index - 1];
                        }
                        if (index > 1)
                        {
                            price_LL = list_price[index - 2];
                        }
                    }
                    else //2015/10/20 修正：當price(ATM)找不到，選則最接近的來對應
                    {
                        // diff starts at -1 so the first strike always becomes the candidate. A
                        // strictly smaller distance replaces it, which means a tie keeps the
                        // lower, earlier strike.
                        decimal diff = -1;
                        foreach (decimal value in list_price)
                        {
                            if (diff < 0)
                            {
                                diff = Math.Abs(value - price);
                                index = list_price.IndexOf(value);
                            }
                            else
                            {
                                if (Math.Abs(value - price) < diff)
                                {
                                    diff = Math.Abs(value - price);
                                    index = list_price.IndexOf(value);
                                }
                            }
                        }
                        if (index >= 0)
                        {
                            price_S = list_price[index];
                            // Price falls between two strikes, and L and H are set to bracket it.
                            // Example with ladder [100, 105, 110, 115]: a price of 107 picks 105
                            // (index 1) and takes the else branch, giving LL 100, L 105, H 110 and
                            // HH 115. A price of 109 picks 110 and gives the same four values,
                            // with S equal to the nearest strike.
                            if (price_S > price)
                            {
                                if (list_price.Count > index + 1)
                                {
                                    price_HH = list_price[index + 1];
                                    price_H = list_price[index];
                                    if (index > 0)
                                    {
                                        price_L = list_price[index - 1];
                                    }
                                    if (index > 1)
                                    {
                                        price_LL = list_price[index - 2];
                                    }
                                }
                            }
                            else
                            {
                                // When the nearest strike is at or below price, it becomes L.
                                // Three strikes must exist from that index up to HH, otherwise
                                // only price_S changes.
                                if (list_price.Count > index + 2)
                                {
                                    price_HH = list_price[index + 2];
                                    price_H = list_price[index + 1];
                                    price_L = list_price[index];
                                    if (index > 0)
                                    {
                                        price_LL = list_price[index - 1];
                                    }
                                }
                            }
                        }
                    }
                    //當找不到，選則最接近的來對應end
                }
            }
            catch (Exception ee)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

    }




}
