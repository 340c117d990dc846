/*
 * Drives a five-level cascade of combo boxes (exchange, product, month, group, sub-group) from the
 * quote API's classification lookup, and turns a leaf list of option symbols into strike-price,
 * call and put rows in the host's shared mCommon state. Each selection handler clears the levels
 * below it and calls GetData. GetData reads every current selection, remembers it and passes it to
 * GetSymbolClassification, which fills the next empty level. Setting that level's SelectedIndex
 * raises its handler synchronously, so one change walks down the whole chain. A leaf result is
 * stored in m_sClass; SetUnderlying resolves its underlying in the background, and the public
 * SetOptionData builds the grid rows from it. The host must be attached through
 * setUserControlhandle before the control loads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Threading;
using System.Windows.Threading;

using I4Framework;


using I4Framework.Define;

using System.Diagnostics;

using System.Threading.Tasks;



namespace SolraLia
{
    /// <summary>
    /// OptionSelector.xaml 的互動邏輯
    /// </summary>
    public partial class OptionSelector : UserControl
    {

        /// <summary>
        /// Comma-separated key taken from the host control's Tag when the control loads. Its first
        /// field is the root argument of every classification lookup, and its second field, "0" or
        /// "1", hides or shows the complex-order button. While it is empty,
        /// QuoteAPI_OnSymbolClassificationsUpdate does nothing.
        /// </summary>
        string DefaultKey = "";
        /// <summary>
        /// Fallback picks, read once from the shared app properties in the constructor. They are
        /// used only when neither the restored selection nor the remembered per-parent choice
        /// matches an item in a freshly filled list.
        /// </summary>
        string DefaultExchange = "";
        string DefaultProduct = "";
        string DefaultMonth = "";
        /// <summary>
        /// Remembered child choice per parent: dict_exchange maps an exchange tag to a product tag,
        /// and dict_product maps a product tag to a month tag. Both are refreshed by GetData,
        /// written back by SaveSelectExchangeProductMonthHash and reloaded at load time. dict_month
        /// and dict_group record group and sub-group in the same way but are kept only in memory.
        /// </summary>
        public Dictionary<string, string> dict_exchange = new Dictionary<string, string>();
        public Dictionary<string, string> dict_product = new Dictionary<string, string>();
        public Dictionary<string, string> dict_month = new Dictionary<string, string>();
        public Dictionary<string, string> dict_group = new Dictionary<string, string>();

        /// <summary>
        /// Set and cleared by command messages from the quote API. While it is false,
        /// GetSymbolClassification returns before querying, and the expiry-date thread in
        /// SetOptionData returns early.
        /// </summary>
        private bool IsQuoteAPIConnected = false;

        /// <summary>
        /// Last leaf classification result, a '|'-separated list of "symbol,description" entries.
        /// GetSymbolClassification compares each new result against it to detect a change, and
        /// SetUnderlying and SetOptionData both split it again.
        /// </summary>
        private string m_sClass = "";//目前分類表內容


        /// <summary>
        /// Becomes "CALL" or "PUT" when a leaf classification is stored. SetOptionData starts the
        /// expiry-date thread only for "CALL".
        /// </summary>
        private string m_param5 = "";//目前選的option call,put
        private bool isLoaded = false;

        /// <summary>
        /// Current or restored selection per level, seeded from the five comma-separated fields of
        /// m_UserSetting on load, updated by GetData and written back by UpdateUserSetting in the
        /// same field order. While a refill runs, a non-empty value wins over the remembered and
        /// default choices.
        /// </summary>
        private string SelectExchange = "";
        private string SelectProduct = "";
        private string SelectMonth = "";
        private string SelectGroup = "";
        private string SelectGroup2 = "";
        /// <summary>
        /// Public flag that the reload paths set to false while they run. It goes back to true
        /// afterwards and again at the end of SetOptionData.
        /// </summary>
        public bool needClearOrderDatas = true;


        /// <summary>
        /// Number of decimal places in the underlying tick size. SetOptionData recomputes it and
        /// uses it to round adjusted strikes and to build PriceData rows.
        /// </summary>
        public int digit_len = 0;

        /// <summary>
        /// Stays false until the first classification update has rebuilt the cascade. Because
        /// UpdateUserSetting checks it, the selection handlers fired by that first restore do not
        /// write m_UserSetting back.
        /// </summary>
        private bool IsRestoreUserSetting = false;

        /// <summary>
        /// Host control that supplies the shared mCommon state, the quote API handle and the
        /// sibling quote controls. It is set through setUserControlhandle and used by nearly every
        /// method, so it must be set before Loaded fires.
        /// </summary>
        UserControl1 globalUserControl;


        /// <summary>
        /// Wires the Loaded event and the five selection handlers once. The handlers are later
        /// detached and re-attached around every programmatic refill, so they fire only for
        /// selections that should cascade.
        /// </summary>
        public OptionSelector()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(OptionSelector_Loaded);

            combobox_level1.SelectionChanged += new SelectionChangedEventHandler(combobox_level1_SelectionChanged);
            combobox_level2.SelectionChanged += new SelectionChangedEventHandler(combobox_level2_SelectionChanged);
            combobox_level3.SelectionChanged += new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
            combobox_level4.SelectionChanged += new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
            combobox_level5.SelectionChanged += new SelectionChangedEventHandler(combobox_level5_SelectionChanged);

            // Defaults are read here, before Loaded, so they are available to the first refill.
            // Each lookup falls back to an empty string when the property is absent.
            DefaultExchange = Func.GetAppCommonProperty("DefaultExchange", "").ToString();
            DefaultProduct = Func.GetAppCommonProperty("DefaultProduct", "").ToString();
            DefaultMonth = Func.GetAppCommonProperty("DefaultMonth", "").ToString();

            btn_test.Visibility = Visibility.Collapsed;


        }

        /// <summary>
        /// One-time setup: restores the saved selection, captures DefaultKey, applies the font size
        /// and layout options, hides levels two to five, and loads the remembered per-parent
        /// choices. Any exception, for example from a missing host, is logged and skips the rest of
        /// the setup.
        /// </summary>
        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // WPF can raise Loaded more than once, for example when the control is
                // re-parented. The guard keeps a later Loaded from re-applying the saved setting
                // over a newer user choice.
                if (isLoaded)
                    return;
                isLoaded = true;


                // The saved setting must hold at least five comma-separated fields: exchange,
                // product, month, group and sub-group. With fewer fields the array index throws,
                // the catch logs it, and DefaultKey and the remaining setup are skipped.
                if (!String.IsNullOrWhiteSpace(globalUserControl.m_UserSetting))
                {
                    string[] arrSetting = globalUserControl.m_UserSetting.Split(',');
                    SelectExchange = arrSetting[0];
                    SelectProduct = arrSetting[1];
                    SelectMonth = arrSetting[2];
                    SelectGroup = arrSetting[3];
                    SelectGroup2 = arrSetting[4];
                }


                // If the host's Tag is null, this call throws and DefaultKey stays empty, so
                // QuoteAPI_OnSymbolClassificationsUpdate never refills the boxes.
                DefaultKey = globalUserControl.Tag.ToString();

                // A zero font size leaves the sizes from the XAML in place.
                if (globalUserControl.mCommon.fontSize != 0)
                {
                    combobox_level1.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_level2.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_level3.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_level4.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_level5.FontSize = globalUserControl.mCommon.fontSize;
                    button_complex.FontSize = globalUserControl.mCommon.fontSize;
                    btn_Height.FontSize = globalUserControl.mCommon.fontSize;
                }

                combobox_level1.Visibility = System.Windows.Visibility.Visible;



                // With the app property set to "v", the product and month boxes get a one-pixel
                // gap, heights of 21 and 20, equal minimum widths and a 13-point font, which
                // overrides the shared font size applied above. Any other value, including the
                // default "h", keeps the XAML layout.
                if (Func.GetAppCommonProperty("ProductMonthOrder", "h").ToString() == "v")
                {
                    combobox_level2.Margin = new Thickness(0, 0, 0, 1);
                    combobox_level3.Margin = new Thickness(0, 1, 0, 0);
                    combobox_level2.Height = 21;
                    combobox_level3.Height = 20;
                    combobox_level3.MinWidth = combobox_level2.MinWidth;
                    combobox_level2.FontSize = 13;
                    combobox_level3.FontSize = 13;
                }


                // Only the exchange level is visible at first. GetSymbolClassification shows each
                // lower level once it has items.
                combobox_level2.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level3.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level4.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                // A Tag of "0" on this control gives the first three levels a right margin of 2
                // and a minimum width of 100.
                if (this.Tag != null && this.Tag.ToString() == "0")
                {

                    combobox_level1.Margin = new Thickness(0, 0, 2, 0);
                    combobox_level2.Margin = new Thickness(0, 0, 2, 0);
                    combobox_level3.Margin = new Thickness(0, 0, 2, 0);

                    combobox_level1.MinWidth = 100;
                    combobox_level2.MinWidth = 100;
                    combobox_level3.MinWidth = 100;
                }


                // Loads dict_exchange and dict_product before any classification arrives, so the
                // first cascade can use them.
                LoadSelectExchangeProducMonthtHash();

            }

            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Must be called before the control loads, because Loaded and almost every handler
        /// dereference the stored host.
        /// </summary>
        public void setUserControlhandle(UserControl1 uc1) { globalUserControl = uc1; }


        /// <summary>
        /// Parses the two app properties written by SaveSelectExchangeProductMonthHash, each made
        /// of "key:value" pairs joined by commas; for example, "A:P1,B:P2" yields
        /// dict_exchange[A]=P1 and dict_exchange[B]=P2. A later pair overwrites an earlier one with
        /// the same key. A pair without ':' throws on arr[1], and the catch stops all parsing, so
        /// later pairs are not loaded; if the fault is in the first property, the second property
        /// is not loaded either.
        /// </summary>
        private void LoadSelectExchangeProducMonthtHash()
        {
            try
            {

                string s1 = Func.GetAppCommonProperty("SelectExchangeProductHash", "").ToString();
                string s2 = Func.GetAppCommonProperty("SelectProductMonthHash", "").ToString();

                string[] arrSelectExchangeProducts = s1.Split(',');//交易所,商品
                string[] arrselectProductMonths = s2.Split(',');//商品,月份

                // Splitting an empty string gives one empty element, so an empty property is
                // skipped explicitly instead of being parsed.
                if (s1 != "")
                {
                    for (int i = 0; i < arrSelectExchangeProducts.Length; i++)
                    {
                        string[] arr = arrSelectExchangeProducts[i].Split(':');
                        dict_exchange[arr[0]] = arr[1];
                    }
                }

                if (s2 != "")
                {
                    for (int i = 0; i < arrselectProductMonths.Length; i++)
                    {
                        string[] arr = arrselectProductMonths[i].Split(':');
                        dict_product[arr[0]] = arr[1];
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }



        //============================================================================


        /// <summary>
        /// 紀錄伺服器時間差
        /// </summary>
        /// <param name="TimeDiff">時間差(秒)</param>
        public void OnServerTimeDiff(int TimeDiff)
        {
            // Stores the server-minus-local offset in seconds. When the server-adjusted calendar
            // date differs from the last one seen, it recomputes every days-to-expiry value in
            // mCommon. Expiry strings must be at least eight characters in yy/MM/dd form, and "20"
            // is prefixed to build a four-digit year before parsing.
            try
            {
                globalUserControl.mCommon.diff_servertime = TimeDiff;

                Func.SystemLogger(LogStatus.Debug, this, "[OnServerTimeDiff] DiffTime= " + TimeDiff.ToString());

                DateTime local;
                DateTime dtnow = DateTime.Now;
                dtnow = dtnow.AddSeconds(TimeDiff);
                // Formatting and then reparsing the date drops the time of day, so local is
                // midnight of the server-adjusted day and each Days difference is a whole-day
                // count. For example, with a 3600-second offset at 23:30 local time, the next day
                // is used.
                local = Convert.ToDateTime(dtnow.ToString("yyyy/MM/dd"));
                Func.SystemLogger(LogStatus.Debug, this, "TimeDiff= " + TimeDiff.ToString() + "[today]=" + local.ToString("yyyy/MM/dd"));
                Func.SystemLogger(LogStatus.Debug, this, "EndDate_Underlying= " + globalUserControl.mCommon.target.EndDate_Underlying);
                Func.SystemLogger(LogStatus.Debug, this, "EndDate= " + globalUserControl.mCommon.target.EndDate);
                Func.SystemLogger(LogStatus.Debug, this, "end_date_future= " + globalUserControl.mCommon.end_date_future);
                Func.SystemLogger(LogStatus.Debug, this, "end_date_option= " + globalUserControl.mCommon.end_date_option);


                // Only a date change triggers the recomputation, so repeated calls within the same
                // day only log.
                if (globalUserControl.mCommon.server_date != local.ToString("yyyy/MM/dd"))
                {
                    globalUserControl.mCommon.server_date = local.ToString("yyyy/MM/dd");
                    if (!String.IsNullOrWhiteSpace(globalUserControl.mCommon.target.EndDate_Underlying) && globalUserControl.mCommon.target.EndDate_Underlying.Length >= 8)
                    {
                        // For example, an expiry ten days after local yields "10", and an expiry
                        // before local gives a negative count.
                        DateTime End = Convert.ToDateTime("20" + globalUserControl.mCommon.target.EndDate_Underlying);
                        globalUserControl.mCommon.target.LeftDay_Underlying = End.Subtract(local).Days.ToString();
                    }
                    if (!String.IsNullOrWhiteSpace(globalUserControl.mCommon.target.EndDate) && globalUserControl.mCommon.target.EndDate.Length >= 8)
                    {
                        DateTime End = Convert.ToDateTime("20" + globalUserControl.mCommon.target.EndDate);
                        globalUserControl.mCommon.target.LeftDay = End.Subtract(local).Days.ToString();

                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            globalUserControl.mCommon.target.LeftDay = End.Subtract(local).Days.ToString();
                        }
                    }
                    if (!String.IsNullOrWhiteSpace(globalUserControl.mCommon.end_date_future) && globalUserControl.mCommon.end_date_future.Length >= 8)
                    {
                        DateTime End = Convert.ToDateTime("20" + globalUserControl.mCommon.end_date_future);
                        // left_day takes the value that left_day_future had before this update.
                        // After the next line, left_day holds the previous figure and
                        // left_day_future the current one.
                        if (globalUserControl.mCommon.left_day != globalUserControl.mCommon.left_day_future)
                        {
                            globalUserControl.mCommon.left_day = globalUserControl.mCommon.left_day_future;
                        }
                        globalUserControl.mCommon.left_day_future = End.Subtract(local).Days;

                        // For underlyings whose symbol starts with "TC.S." or "TC.F.", LeftDay is
                        // overwritten with the futures expiry count, which replaces the value set
                        // from EndDate above.
                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F."))
                        {
                            globalUserControl.mCommon.target.LeftDay = End.Subtract(local).Days.ToString();
                        }
                    }

                    if (!String.IsNullOrWhiteSpace(globalUserControl.mCommon.end_date_option) && globalUserControl.mCommon.end_date_option.Length >= 8)
                    {
                        DateTime End = Convert.ToDateTime("20" + globalUserControl.mCommon.end_date_option);
                        globalUserControl.mCommon.left_day_option = End.Subtract(local).Days;
                        // The header receives the yy/MM/dd expiry string, not the day count.
                        Func.SendMessage(this, MessageType.Message, globalUserControl.mCommon.end_date_option, "OptionTrader_ChangeHeaderEndDate");
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 接收QuoteAPI訊息
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only message type 2 is handled. Codes 1 and 0 set and clear the connection flag, and
            // code 4 carries a comma-separated list of exchange codes to reset. Other types and
            // codes are ignored.
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:
                            IsQuoteAPIConnected = true;
                            break;
                        case 0:
                            IsQuoteAPIConnected = false;
                            break;
                        case 4:
                            Func.SystemLogger(LogStatus.Debug, this, "CONNECTION_STATUS_EXCHANGE_CLEAR " + MsgString);
                            string[] arr = MsgString.Split(',');
                            bool isNeedClear = false;


                            // A reset happens only when some subscribed symbol contains one of the
                            // codes as a whole dotted segment; for example, code "XX" matches
                            // "A.O.XX.B" but not "A.O.XXY.B". With no subscriptions, nothing is
                            // reset.
                            if (globalUserControl.mCommon.list_sub_symbols != null && globalUserControl.mCommon.list_sub_symbols.Count > 0)
                            {
                                //try to find list_sub_symbols first word is must clean
                                foreach (var str in arr)
                                {
                                    foreach (var sub in globalUserControl.mCommon.list_sub_symbols)
                                    {
                                        if (sub.Contains("." + str + "."))
                                        {
                                            isNeedClear = true;
                                            break;
                                        }
                                    }
                                    if (isNeedClear)
                                        break;

                                }
                                if (isNeedClear)
                                {



                                    // The reset touches combo boxes, so it is queued on the
                                    // dispatcher at Background priority. Only the first three
                                    // levels are cleared here. GetData then finds no exchange
                                    // selected and refills the exchange list, and the selection
                                    // cascade reloads everything below it.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            // Removing a freshly created delegate works because C#
                                            // delegates compare equal by target and method. Each
                                            // handler is detached before its items are cleared, so
                                            // the clear cannot start a cascade.
                                            combobox_level1.SelectionChanged -= new SelectionChangedEventHandler(combobox_level1_SelectionChanged);
                                            combobox_level1.Items.Clear();
                                            combobox_level2.SelectionChanged -= new SelectionChangedEventHandler(combobox_level2_SelectionChanged);
                                            combobox_level2.Items.Clear();
                                            combobox_level3.SelectionChanged -= new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                                            combobox_level3.Items.Clear();

                                            Func.SystemLogger(LogStatus.Debug, this, "CLEAR EXCHANGE " + SelectExchange);
                                            Func.SystemLogger(LogStatus.Debug, this, "OptionTWDefaultKey = " + DefaultKey);
                                            Func.SystemLogger(LogStatus.Debug, this, "DefaultExchange = " + DefaultExchange);
                                            Func.SystemLogger(LogStatus.Debug, this, "DefaultProduct = " + DefaultProduct);
                                            Func.SystemLogger(LogStatus.Debug, this, "DefaultMonth = " + DefaultMonth);
                                            Func.SystemLogger(LogStatus.Debug, this, "SelectExchange = " + SelectExchange);
                                            Func.SystemLogger(LogStatus.Debug, this, "SelectProduct = " + SelectProduct);
                                            Func.SystemLogger(LogStatus.Debug, this, "SelectMonth = " + SelectMonth);

                                            //如果目前選的交易所有在清除交易所表中，則需清空資料，然後進入分類表
                                            needClearOrderDatas = false;
                                            // The framework message goes out at ContextIdle
                                            // priority before the synchronous GetData reload, and
                                            // needClearOrderDatas stays false until that reload
                                            // returns.
                                            Func.SendMessage(this, MessageType.Message, null, DispatcherPriority.ContextIdle, "OptionTrader_TQuoteClassificationsUpdate");

                                            GetData();
                                            needClearOrderDatas = true;
                                        }

                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                        return;
                                    }));

                                }


                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //=============================================================================


        private void UpdateUserSetting(string from)
        {
            // Writes the current selection to the host's m_UserSetting and notifies the host, but
            // only after the first full restore has set IsRestoreUserSetting. Before that point,
            // the cascade that the restore triggers would save partial picks over the stored
            // setting. The from argument only labels the log entry.
            if (IsRestoreUserSetting)
            {
                string str_setting_product = SelectProduct;
                // Commas separate the saved fields, and an ASCII '&' in the product is stored as
                // the full-width '＆'; for example, product "A&B" is saved as "A＆B".
                if (SelectProduct.Contains("&"))
                {
                    str_setting_product = str_setting_product.Replace("&", "＆");
                }
                // The field order matches the parse in OptionSelector_Loaded: exchange, product,
                // month, group, sub-group.
                globalUserControl.m_UserSetting = SelectExchange + "," + str_setting_product + "," + SelectMonth + "," + SelectGroup + "," + SelectGroup2;
                Func.SystemLogger(LogStatus.Debug, this, string.Format("[{0}][UpdateUserSetting] UserSetting = {1}", from, globalUserControl.m_UserSetting));
                Func.SendMessage(globalUserControl, MessageType.Message, globalUserControl.m_UserSetting, "DockTrader_WriteUserSetting");
            }
        }

        /// <summary>
        /// 交易所改變：
        /// 重置產品月份選單、標題報價
        /// 發送交易所改變，產品月份改變
        /// 顯示產品月份選單
        /// </summary>
        void combobox_level1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Detaches and clears the product level first, so its handler cannot fire while the
            // list empties. It then notifies listeners, resets the lower levels and asks GetData
            // to fill the product list for the newly chosen exchange.
            try
            {
                combobox_level2.SelectionChanged -= new SelectionChangedEventHandler(combobox_level2_SelectionChanged);
                combobox_level2.Items.Clear();


                // These three framework messages carry no data and are sent before the month and
                // group levels are cleared.
                Func.SendMessage(this, MessageType.Message, null, "OptionTrader_ChangeTrageQuoteTitleString");
                Func.SendMessage(this, MessageType.Message, null, "OptionTrader_TargetQuteChangeExange");
                Func.SendMessage(this, MessageType.Message, null, "OptionTrader_ChangeExchange");
                // level3 still holds items only if a month list was built under the previous
                // exchange. In that case the restored product and month belong to that exchange
                // and are dropped, so the refill falls back to the dict_exchange choice. On the
                // first cascade level3 is empty, so the restored values survive.
                if (combobox_level3.Items.Count > 0)
                {
                    SelectProduct = "";
                    SelectMonth = "";
                }
                combobox_level3.SelectionChanged -= new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                combobox_level3.Items.Clear();
                combobox_level4.SelectionChanged -= new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                combobox_level4.Items.Clear();
                combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                combobox_level5.Items.Clear();

                combobox_level2.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level3.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level4.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                // GetData reads the new exchange from combobox_level1 and, with no product
                // selected, fills combobox_level2. Assigning that box's SelectedIndex raises the
                // product handler in turn.
                GetData();



            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 產品改變：
        /// 重置月份選單
        /// 顯示月份選單
        /// </summary>

        void combobox_level2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same reset as the exchange handler, one level lower. The restored product and month
            // are dropped only if a month list already existed; then the lower levels are emptied
            // and GetData fills the month list for the new product.
            try
            {
                if (combobox_level3.Items.Count > 0)
                {
                    //清空SelectProduct及SelectMonth
                    SelectProduct = "";
                    SelectMonth = "";
                }

                combobox_level3.SelectionChanged -= new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                combobox_level3.Items.Clear();
                combobox_level4.SelectionChanged -= new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                combobox_level4.Items.Clear();
                combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                combobox_level5.Items.Clear();

                combobox_level3.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level4.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                GetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 月份改變。
        /// 開始載入選擇權
        /// </summary>
        void combobox_level3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clears the group levels and refills them through GetData for the chosen month, then
            // saves the setting. GetData can cascade through levels four and five synchronously,
            // so this save runs after theirs and records the final state.
            try
            {
                combobox_level4.SelectionChanged -= new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                combobox_level4.Items.Clear();
                combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                combobox_level5.Items.Clear();

                combobox_level4.Visibility = System.Windows.Visibility.Collapsed;
                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                IsNeedCheckCallPut = true;
                IsReset = true;
                GetData();
                IsReset = false;

                UpdateUserSetting("combobox_level3_SelectionChanged");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Gates the group-list refill in GetSymbolClassification. Every handler from the month
        /// level down sets it to true before calling GetData.
        /// </summary>
        bool IsNeedCheckCallPut = true;

        /// <summary>
        /// Group changed: only the sub-group level is reset. GetData then asks for the group's
        /// contents, which either fills combobox_level5 or, when the result is a symbol list, loads
        /// it as the leaf class.
        /// </summary>
        void combobox_level4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                combobox_level5.Items.Clear();
                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                IsNeedCheckCallPut = true;

                GetData();

                UpdateUserSetting("combobox_level4_SelectionChanged");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sub-group changed: GetData passes group and sub-group joined by '.', so the lookup
        /// returns either the leaf symbol list for that pair or a CALL/PUT list that
        /// GetSymbolClassification follows one level deeper. Nothing below this level needs
        /// clearing.
        /// </summary>
        void combobox_level5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                IsNeedCheckCallPut = true;
                GetData();
                UpdateUserSetting("combobox_level5_SelectionChanged");

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// 決定下一個要執行的動作：
        /// 選方式1 選方式2 ：
        /// 有選方式資料：重置方式2選單，填入方式2選單
        /// 無選方式資料：填入方式1選單
        /// 選方式2 選方式3：
        /// 有選方式資料：重置方式3選單，填入方式3選單
        /// 無選方式資料：填入方式2選單
        /// 選方式3：填入方式3選單
        /// 依照使用者選擇橫式轉類別代號
        /// 類別代號：重置商品分類，向server要求該類別的Symbol資料
        /// </summary>
        private void GetData()
        {
            // Collects each level's current selection into the lookup arguments, records it in the
            // Select fields, the shared app properties and the remembered-choice dictionaries,
            // saves those dictionaries and calls GetSymbolClassification. An argument stays empty
            // when its box has no selection. Because the handlers clear lower boxes before calling
            // here, the first empty argument marks the level that GetSymbolClassification must
            // fill.
            try
            {
                string selectKey = DefaultKey;
                string[] arrKey = selectKey.Split(',');


                string param1 = "";
                string param2 = "";
                string param3 = "";
                string param4 = "";
                string strGroup = "";
                string strGroup2 = "";

                // Split always returns at least one element, so param1 is set even when DefaultKey
                // has no comma.
                if (arrKey.Length >= 1)
                {
                    param1 = arrKey[0];
                }

                // A second field other than "0" or "1" leaves the button's visibility unchanged.
                if (arrKey.Length >= 2)
                {
                    if (arrKey[1] == "0")
                    {
                        button_complex.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    else if (arrKey[1] == "1")
                    {
                        button_complex.Visibility = System.Windows.Visibility.Visible;
                    }
                }


                // param2 to param4 and both group strings start empty, so each of these checks
                // only asks whether the matching box has a selection.
                if (param2 == "")
                {
                    if (combobox_level1.SelectedIndex >= 0)
                    {
                        param2 = ((ComboBoxItem)combobox_level1.SelectedItem).Tag.ToString();
                        SelectExchange = param2;
                        Func.SetAppCommonProperty("SelectExchange", param2);                        
                    }
                }
                if (param3 == "")
                {
                    if (combobox_level2.SelectedIndex >= 0)
                    {
                        param3 = ((ComboBoxItem)combobox_level2.SelectedItem).Tag.ToString();
                        SelectProduct = param3;
                        Func.SetAppCommonProperty("SelectProduct", param3);
                        // Remembers the product chosen under the current exchange, so coming back
                        // to that exchange later preselects it.
                        dict_exchange[param2] = param3;
                    }
                }
                if (param4 == "")
                {
                    if (combobox_level3.SelectedIndex >= 0)
                    {
                        param4 = ((ComboBoxItem)combobox_level3.SelectedItem).Tag.ToString();
                        SelectMonth = param4;
                        Func.SetAppCommonProperty("SelectMonth", param4);
                        // Remembers the month chosen under the current product, which the month
                        // refill in GetSymbolClassification uses.
                        dict_product[param3] = param4;
                    }
                }

                if (strGroup == "")
                {
                    if (combobox_level4.SelectedIndex >= 0)
                    {
                        strGroup = ((ComboBoxItem)combobox_level4.SelectedItem).Tag.ToString();
                        SelectGroup = strGroup;
                        Func.SetAppCommonProperty("SelectGroup", strGroup);
                        // Remembered group per month, used when the group list is refilled. It is
                        // not saved to the app properties.
                        dict_month[param4] = strGroup;
                    }
                }
                if (strGroup2 == "")
                {
                    if (combobox_level5.SelectedIndex >= 0)
                    {
                        strGroup2 = ((ComboBoxItem)combobox_level5.SelectedItem).Tag.ToString();
                        SelectGroup2 = strGroup2;
                        Func.SetAppCommonProperty("SelectGroup2", strGroup2);
                        dict_group[strGroup] = strGroup2;
                    }
                }

                //20140305
                SaveSelectExchangeProductMonthHash();



                // The group argument carries both lower levels: the group alone, or
                // "group.subgroup" when a sub-group is selected. For example, group "G" with
                // sub-group "S" gives "G.S", which GetSymbolClassification recognises by its two
                // dot-separated parts.
                string param5 = strGroup;

                if (strGroup2.Length > 0)
                {
                    param5 = strGroup + "." + strGroup2;
                }
                GetSymbolClassification(param1, param2, param3, param4, param5);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Serializes dict_exchange and dict_product into "key:value" pairs joined by commas, the
        /// format LoadSelectExchangeProducMonthtHash parses; for example, {A:P1, B:P2} becomes
        /// "A:P1,B:P2". GetData calls this, so both properties are rewritten on every GetData call
        /// that reaches this step.
        /// </summary>
        private void SaveSelectExchangeProductMonthHash()
        {
            try
            {
                string strSelectExchangeProduct = "";
                foreach (string key in dict_exchange.Keys)
                {
                    if (strSelectExchangeProduct.Length > 0)
                        strSelectExchangeProduct += ",";
                    strSelectExchangeProduct += key + ":" + dict_exchange[key];
                }
                Func.SetAppCommonProperty("SelectExchangeProductHash", strSelectExchangeProduct);


                string strSelectProductMonth = "";
                foreach (string key in dict_product.Keys)
                {
                    if (strSelectProductMonth.Length > 0)
                        strSelectProductMonth += ",";
                    strSelectProductMonth += key + ":" + dict_product[key];
                }
                Func.SetAppCommonProperty("SelectProductMonthHash", strSelectProductMonth);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Resolves the underlying instrument for the stored leaf list on a new background thread,
        /// so the caller returns at once. The first entry sets the market rate, and entries are
        /// then tried in order until mCommon.Underlying is non-empty. When a new underlying is
        /// found, it updates the target, subscribes the underlying and, when mCommon.Future is set,
        /// the future, and refreshes the quote title.
        /// </summary>
        private void SetUnderlying()
        {
            string[] ss;
            try
            {
                // The split happens on the calling thread, so the worker uses this snapshot even
                // if m_sClass is replaced before it runs.
                ss = m_sClass.Split('|');

                new Thread(() =>
                {
                    try
                    {
                        //找標的物期貨
                        for (int i = 0; i < ss.Length; i++)
                        {

                            string symbol = ss[i].Split(',')[0];
                            // The market-rate choice for the first entry comes before the early
                            // exit below, so it runs even when an underlying is already set. A
                            // first symbol containing ".TXO." selects market_rate2, and any other
                            // symbol selects market_rate1.
                            if (i == 0)
                            {
                                if (symbol.Contains(".TXO."))
                                {
                                    globalUserControl.mCommon.market_rate = globalUserControl.mCommon.market_rate2;
                                }
                                else
                                {
                                    globalUserControl.mCommon.market_rate = globalUserControl.mCommon.market_rate1;
                                }

                            }
                            // Once an underlying is known, whether from an earlier call or an
                            // earlier entry, the remaining entries are skipped.
                            if (globalUserControl.mCommon.Underlying != "")
                                break;

                            string underlyingsymbol = globalUserControl.mCommon.GetUnderlying(symbol);
                            // An empty result means this entry gives no underlying, so the next
                            // entry is tried.
                            if (underlyingsymbol != "")
                            {
                                //20140324
                                if (globalUserControl.mCommon.Underlying != underlyingsymbol)
                                {
                                    globalUserControl.mCommon.Underlying = underlyingsymbol;

                                    globalUserControl.mCommon.target.Symbol_Underlying = globalUserControl.mCommon.Underlying;
                                    globalUserControl.TargetQuoteControl.needSetTQuoteData = true;
                                    globalUserControl.TargetQuoteControl.SubUnderlying(globalUserControl.mCommon.Underlying);

                                    globalUserControl.TargetQuoteControl.StartSetOptionTimer();

                                    Func.SendMessage(this, MessageType.Message, null, "OptionTrader_ChangeTrageQuoteTitleString");


                                    // The future is subscribed only after the underlying and only
                                    // when mCommon.Future is non-empty; it also becomes the target
                                    // symbol.
                                    if (globalUserControl.mCommon.Future != "")
                                    {
                                        globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                        globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;
                                    }
                                }


                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                })
                .Start();

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 設定報價資料
        /// </summary>
        public void SetOptionData()
        {
            // Builds the grid rows from m_sClass on the UI thread at ContextIdle priority. It
            // derives the price precision, works out price-adjusted strikes, and creates a
            // PriceData and call and put OptionData per strike in mCommon. It then subscribes
            // quotes when needed, aligns the shared row lists with the sorted strikes, optionally
            // fills expiry dates in the background, and finally rebinds and scrolls the grids.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    string[] ss = m_sClass.Split('|');
                    Dictionary<decimal, PriceData> strikeprice_pricedata = new Dictionary<decimal, PriceData>();
                    Dictionary<decimal, OptionData> strikeprice_optiondatacall = new Dictionary<decimal, OptionData>();
                    Dictionary<decimal, OptionData> strikeprice_optiondataput = new Dictionary<decimal, OptionData>();


                    // Cleared so the shared value reflects only this list. It is set again below
                    // when the first entry carries an adjustment marker.
                    globalUserControl.mCommon.SetPRIADJ = "";

                    // The tick size is looked up only when it is not yet known; a failed parse
                    // leaves it at zero.
                    if (globalUserControl.mCommon.target_tick_underlying <= 0M)
                    {
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(globalUserControl.mCommon.Underlying).TickSize, out globalUserControl.mCommon.target_tick_underlying);
                    }

                    //===========================================
                    //取小數位數
                    digit_len = 0;
                    // digit_len counts the characters after the decimal point in the tick's string
                    // form: a tick of 0.05 gives "05" and digit_len 2, while a whole-number tick
                    // gives 0. Trailing zeros kept by decimal, as in 0.050, count too.
                    string str_underlying_tick = globalUserControl.mCommon.target_tick_underlying.ToString();
                    if (str_underlying_tick.IndexOf('.') > 0)
                    {
                        str_underlying_tick = str_underlying_tick.Substring(str_underlying_tick.IndexOf('.') + 1);
                        digit_len = str_underlying_tick.Length;
                    }
                    //===========================================


                    //第一筆
                    int i = 0;
                    // Skips leading blank entries to find the first real symbol. If every entry is
                    // blank, the index runs past the end, throws, and the outer catch abandons the
                    // whole build.
                    while (String.IsNullOrWhiteSpace(ss[i]))
                        i++;

                    string symbol = "";
                    string strPRIADJ = "";
                    decimal PointValue_Normal = 0m, PointValue_Adj = 0m;
                    string TickSize_Underlying = "";
                    try
                    {
                        // Only the first entry supplies the adjustment marker and point value;
                        // every later entry is handled with the same values.
                        symbol = ss[i].Split(',')[0];
                        string description = ss[i].Split(',')[1];
                        string[] arr = symbol.Split('.');
                        // The strike is the last dotted segment of the symbol. A symbol with more
                        // than seven segments has a decimal strike split over segments 6 and 7, so
                        // "A.B.C.D.E.F.12.5" gives 12.5.
                        decimal strikeprice1 = Decimal.Parse(arr[arr.Length - 1]);
                        if (arr.Length > 7)
                        {
                            strikeprice1 = Decimal.Parse(arr[6] + "." + arr[7]);
                        }

                        strPRIADJ = TCoreAPI.Util.GetInstrumentInfo(symbol).SetPRIADJ;
                        if (strPRIADJ != "")
                        {
                            globalUserControl.mCommon.SetPRIADJ = strPRIADJ;
                        }

                        string strpointvalue = TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue;
                        // The point value goes into the normal or the adjusted slot, depending on
                        // whether the first symbol has an adjustment marker.
                        if (strPRIADJ == "")
                        {
                            Decimal.TryParse(strpointvalue, out PointValue_Normal);
                        }
                        else
                        {
                            Decimal.TryParse(strpointvalue, out PointValue_Adj);
                        }
                        TickSize_Underlying = TCoreAPI.Util.GetInstrumentInfo(globalUserControl.mCommon.Underlying).TickSize;

                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }

                    // Each entry becomes one strike row. Failures are caught per entry, so a
                    // malformed entry is logged and skipped while the rest still load.
                    for (i = 0; i < ss.Length; i++)
                    {
                        try
                        {

                            symbol = ss[i].Split(',')[0];
                            string description = ss[i].Split(',')[1];

                            string[] arr = symbol.Split('.');
                            decimal strikeprice1 = Decimal.Parse(arr[arr.Length - 1]);
                            if (arr.Length > 7)
                            {
                                strikeprice1 = Decimal.Parse(arr[6] + "." + arr[7]);
                            }

                            // An entry counts as price-adjusted only when its strike equals the
                            // next or previous entry's strike and the first entry carried an
                            // adjustment marker. Equal neighbouring strikes without a marker stay
                            // unadjusted and share one key.
                            bool IsPRIADJ = false;
                            //考慮小數點
                            if (i < ss.Length - 1)
                            {
                                string[] arr2 = ss[i + 1].Split(',')[0].Split('.');
                                decimal strikeprice_next = Decimal.Parse(arr2[arr2.Length - 1]);
                                if (arr2.Length > 7)
                                {
                                    strikeprice_next = Decimal.Parse(arr2[6] + "." + arr2[7]);
                                }
                                if (strikeprice1 == strikeprice_next)
                                {
                                    if (strPRIADJ != "")
                                    {
                                        IsPRIADJ = true;
                                    }
                                    else
                                    {
                                        IsPRIADJ = false;
                                    }
                                }
                            }
                            if (i > 0)
                            {
                                string[] arr2 = ss[i - 1].Split(',')[0].Split('.');
                                decimal strikeprice_pre = Decimal.Parse(arr2[arr2.Length - 1]);
                                if (arr2.Length > 7)
                                {
                                    strikeprice_pre = Decimal.Parse(arr2[6] + "." + arr2[7]);
                                }
                                if (strikeprice1 == strikeprice_pre)
                                {
                                    if (strPRIADJ != "")
                                    {
                                        IsPRIADJ = true;
                                    }
                                    else
                                    {
                                        IsPRIADJ = false;
                                    }
                                }
                            }

                            // An adjusted strike gets its own key, so it does not collide with the
                            // plain strike of the same value.
                            if (IsPRIADJ)
                            {
                                decimal strikeprice2 = strikeprice1;
                                //依 PointValue 及 PointValue_Adj 調整 strikeprice
                                if (PointValue_Normal > 0 && PointValue_Adj > 0)
                                {
                                    // Scales the strike by the point-value ratio, rounds it and
                                    // scales it back. For example, strike 100 with normal 1000,
                                    // adjusted 1010 and digit_len 0 gives round(101) × 1000 / 1010
                                    // ≈ 99.0099, a key distinct from 100.
                                    strikeprice2 = Math.Round(strikeprice1 * PointValue_Adj / PointValue_Normal, digit_len, MidpointRounding.AwayFromZero) * PointValue_Normal / PointValue_Adj;
                                }
                                else
                                {
                                    // Without both point values, the key is nudged up by a
                                    // twentieth of the underlying tick, so 100 with a tick of 0.5
                                    // becomes 100.025. When the tick cannot be parsed, the nudge
                                    // is 0.00005.
                                    decimal dUnderlying = 0;
                                    if (Decimal.TryParse(TickSize_Underlying, out dUnderlying))
                                    {
                                        strikeprice2 = strikeprice1 + dUnderlying / 20;
                                    }
                                    else
                                    {
                                        strikeprice2 = strikeprice1 + 0.00005M;
                                    }

                                }
                                // The map keeps the display text: the nudged key points back to
                                // the original strike followed by the adjustment marker.
                                globalUserControl.mCommon.strike_strikePrice_map[strikeprice2] = strikeprice1 + strPRIADJ;
                                strikeprice1 = strikeprice2;
                            }
                            else if (strPRIADJ != "")
                            {
                                globalUserControl.mCommon.strike_strikePrice_map[strikeprice1] = strikeprice1 + strPRIADJ;
                            }
                            else
                            {
                                globalUserControl.mCommon.strike_strikePrice_map[strikeprice1] = strikeprice1.ToString();

                            }

                            // list_price receives every strike key, including repeats from entries
                            // that share a key. The dictionaries below keep one object per key,
                            // and for PriceData that is the last one created.
                            globalUserControl.mCommon.list_price.Add(strikeprice1);
                            PriceData pricedata = new PriceData(strikeprice1, globalUserControl.TQuoteControl.fontsize, digit_len, globalUserControl);
                            pricedata.Symbol = symbol;
                            strikeprice_pricedata[strikeprice1] = pricedata;
                            globalUserControl.mCommon.dict_priceDatas[strikeprice1] = pricedata;
                            //======
                            if (!globalUserControl.mCommon.dict_optionDatas_call.ContainsKey(strikeprice1))
                            {
                                // Call and put objects are created only for strikes not already in
                                // mCommon, so existing objects keep their state across a repeated
                                // build. Only the newly created ones go into the local maps used
                                // to place rows below, and a second, separate OptionData per
                                // strike goes into the tempkeep dictionary. Replacing ".P." with
                                // ".C." turns a put symbol into its call and leaves a call symbol
                                // unchanged.
                                string call_symbol = symbol.Replace(".P.", ".C.");
                                OptionData optiondata = new OptionData(call_symbol, strikeprice1, globalUserControl);
                                OptionData optiondata_tempkeep = new OptionData(call_symbol, strikeprice1, globalUserControl);
                                globalUserControl.mCommon.dict_optionDatas_call[strikeprice1] = optiondata;
                                globalUserControl.mCommon.dict_optionDatas_call_tempkeep[strikeprice1] = optiondata_tempkeep;
                                strikeprice_optiondatacall[strikeprice1] = optiondata;
                            }
                            //======
                            if (!globalUserControl.mCommon.dict_optionDatas_put.ContainsKey(strikeprice1))
                            {
                                // The reverse replacement gives the put symbol for either side.
                                string put_symbol = symbol.Replace(".C.", ".P.");
                                OptionData optiondata = new OptionData(put_symbol, strikeprice1, globalUserControl);
                                OptionData optiondata_tempkeep = new OptionData(put_symbol, strikeprice1, globalUserControl);
                                globalUserControl.mCommon.dict_optionDatas_put[strikeprice1] = optiondata;
                                globalUserControl.mCommon.dict_optionDatas_put_tempkeep[strikeprice1] = optiondata_tempkeep;
                                strikeprice_optiondataput[strikeprice1] = optiondata;
                            }

                            // Each symbol not yet listed adds its put and call forms plus the
                            // futures symbol built from segments 0, 2 and 3. For example,
                            // "A.O.B.TX1.M.C.100" adds "A.F.B.TXO", because TX1, TX2, TX4 and TX5
                            // map to TXO. currentSymbol follows the last futures symbol added.
                            if (!globalUserControl.mCommon.list_sub_symbols.Contains(symbol))
                            {
                                string sub_symbol_put = symbol.Replace(".C.", ".P.");
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(sub_symbol_put))
                                {
                                    globalUserControl.mCommon.list_sub_symbols.Add(sub_symbol_put);
                                }
                                string sub_symbol_call = symbol.Replace(".P.", ".C.");
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(sub_symbol_call))
                                {
                                    globalUserControl.mCommon.list_sub_symbols.Add(sub_symbol_call);
                                }
                                string[] arr1 = symbol.Split('.');
                                if (arr1[3] == "TX1" || arr1[3] == "TX2" || arr1[3] == "TX4" || arr1[3] == "TX5")
                                {
                                    arr1[3] = "TXO";
                                }
                                string sub_symbol_underlying = arr1[0] + ".F." + arr1[2] + "." + arr1[3];
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(sub_symbol_underlying))//TC.O.TW.TXO.201307.C.8550
                                {
                                    globalUserControl.mCommon.currentSymbol = sub_symbol_underlying;
                                    globalUserControl.mCommon.list_sub_symbols.Add(sub_symbol_underlying);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                    }

                    Func.SystemLogger(LogStatus.Debug, this, "[SetOptionData]......... " + globalUserControl.bFirstSubSymbol.ToString() + " " + globalUserControl.bSubbedSymbol.ToString());
                    //============
                    //訂閱商品，如果沒訂閱過
                    if ((globalUserControl.bFirstSubSymbol && !globalUserControl.bSubbedSymbol) || globalUserControl.bNewOpen || bChangeClass)
                    {
                        // Quotes are subscribed on the host's first subscription, on a fresh open,
                        // or after a classification change. When a change arrives after the host's
                        // unload timer has reached its limit, symbols are only recorded in the
                        // host's list and not subscribed.
                        bool bNeedSub = true;
                        if (bChangeClass && globalUserControl.bUnloadTimerReachTimeLimit)
                        {
                            bNeedSub = false;
                        }


                        // Cleared before the thread starts, so the next build for the same class
                        // does not force another subscription.
                        bChangeClass = false; 

                        Thread t = new Thread(new ThreadStart(() =>
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "[SetOptionData] SubSymbol globalUserControl.mCommon.list_sub_symbols.Count=" + globalUserControl.mCommon.list_sub_symbols.Count.ToString());
                            // Iterates a copy, so the shared list can change while subscription
                            // runs on the background thread.
                            foreach (string str_sub in globalUserControl.mCommon.list_sub_symbols.ToList())//訂閱標的物
                            {
                                if (!globalUserControl.list_sub_symbols.Contains(str_sub))
                                {
                                    globalUserControl.list_sub_symbols.Add(str_sub);
                                }
                                if (bNeedSub)
                                {
                                    TCoreAPI.Quote.SubSymbol(globalUserControl.QuoteAPI, 1, str_sub);
                                    TCoreAPI.Quote.SubGreeks(globalUserControl.QuoteAPI, str_sub, "");
                                }
                             }
                         }));
                        t.Start();
                    }

                    // Sorted before the row lists are aligned, so a position in list_price matches
                    // the row position in each shared list.
                    globalUserControl.mCommon.list_price.Sort();//讓行使價依序排列

                    //移除多餘的資料
                    if (globalUserControl.mCommon.list_price.Count > 0 && globalUserControl.mCommon.priceDatas.Count > globalUserControl.mCommon.list_price.Count)
                    {
                        // When the shared row lists are longer than the new strike list, the
                        // surplus is removed from the front of all three lists in step, and the
                        // removed options' timers are disposed. For example, 12 rows and 10
                        // strikes remove the first 2 of each list.
                        int removeCount = globalUserControl.mCommon.priceDatas.Count - globalUserControl.mCommon.list_price.Count;
                        for (int ii = 0; ii < removeCount; ii++)
                        {
                            globalUserControl.mCommon.priceDatas.RemoveAt(0);
                            globalUserControl.mCommon.optionDatasCall[0].DisposeAllTimer();
                            globalUserControl.mCommon.optionDatasCall.RemoveAt(0);
                            globalUserControl.mCommon.optionDatasPut[0].DisposeAllTimer();
                            globalUserControl.mCommon.optionDatasPut.RemoveAt(0);
                        }
                    }

                    PriceData pricedata_isScrollIntoView = null;//為了設定中心指標使用

                    // For each strike, the row at the same index in each shared list is replaced
                    // or appended. The first strike that equals or brackets the underlying price
                    // becomes the scroll target: for strikes 100, 105 and 110 and a price of 107,
                    // 105 is picked and isScrollIntoView is set, while a price of 105 picks 105
                    // without setting the flag. The last strike is never picked.
                    foreach (decimal strikeprice in globalUserControl.mCommon.list_price)
                    {
                        int index = globalUserControl.mCommon.list_price.IndexOf(strikeprice);
                        if ((index < globalUserControl.mCommon.list_price.Count - 1) && pricedata_isScrollIntoView == null)
                        {

                            decimal variable1 = globalUserControl.mCommon.list_price[index];
                            decimal variable2 = globalUserControl.mCommon.list_price[index + 1];
                            if (variable1 == globalUserControl.mCommon.target_price_underlying)
                            {
                                pricedata_isScrollIntoView = globalUserControl.mCommon.dict_priceDatas[variable1];
                            }
                            else if (variable1 < globalUserControl.mCommon.target_price_underlying && variable2 > globalUserControl.mCommon.target_price_underlying)
                            {
                                pricedata_isScrollIntoView = globalUserControl.mCommon.dict_priceDatas[variable1];
                                globalUserControl.mCommon.isScrollIntoView = true;
                            }
                        }
                        PriceData data = null;
                        // A PriceData is placed only if it was made in this run and no row with
                        // the same price text exists. A row beyond the end of the list is
                        // appended; otherwise it overwrites the row at that index.
                        if (strikeprice_pricedata.TryGetValue(strikeprice, out data) && !globalUserControl.mCommon.priceDatas.Any(x => x.PriceString == data.PriceString))
                        {
                            if ((globalUserControl.mCommon.priceDatas.Count - 1) < index)
                            {
                                globalUserControl.mCommon.priceDatas.Add(data);
                            }
                            else
                            {
                                globalUserControl.mCommon.priceDatas[index] = data;
                            }
                        }
                        //====
                        OptionData optiondata_call = null;
                        // Only options created in this run are placed; options already in the
                        // shared list keep their position.
                        if (strikeprice_optiondatacall.TryGetValue(strikeprice, out optiondata_call))
                        {
                            if (!globalUserControl.mCommon.optionDatasCall.Contains(optiondata_call))
                            {
                                if ((globalUserControl.mCommon.optionDatasCall.Count - 1) < index)
                                {
                                    globalUserControl.mCommon.optionDatasCall.Add(optiondata_call);
                                }
                                else
                                {
                                    globalUserControl.mCommon.optionDatasCall[index] = optiondata_call;
                                }
                            }
                        }
                        //====
                        OptionData optiondata_put = null;
                        if (strikeprice_optiondataput.TryGetValue(strikeprice, out optiondata_put))
                        {
                            if (!globalUserControl.mCommon.optionDatasPut.Contains(optiondata_put))
                            {
                                if ((globalUserControl.mCommon.optionDatasPut.Count - 1) < index)
                                {
                                    globalUserControl.mCommon.optionDatasPut.Add(optiondata_put);
                                }
                                else
                                {
                                    globalUserControl.mCommon.optionDatasPut[index] = optiondata_put;
                                }
                            }
                        }
                    }

                    // Hides the loading overlay that GetSymbolClassification shows when the class
                    // changes.
                    globalUserControl.TQuoteControl.border_loading.Visibility = Visibility.Collapsed;
                    //設定PriceType
                    globalUserControl.TQuoteControl.SetATM();


                    Func.SendMessage(this, MessageType.Message, globalUserControl.mCommon.list_price, "OptionTrader_ChangeStrikePrices");

                    //伺服器時間

                    if (m_param5.ToUpper() == "CALL")
                    {
                        // Expiry dates are filled only for call-side classes, from a snapshot of
                        // the subscription list, on a background thread that returns at once while
                        // the quote API is disconnected.
                        List<string> list_symbol = globalUserControl.mCommon.list_sub_symbols.ToList();

                        if (list_symbol.Count > 0)
                        {
                            new Thread(() =>
                            {
                                try
                                {

                                    if (!IsQuoteAPIConnected)
                                        return;
                                    #region 取契約月份

                                    string EndDate = "";
                                    // The middle symbol's expiry stands for the whole class; with
                                    // nine symbols, index 4 is used. An eight-character yyyyMMdd
                                    // result becomes yy/MM/dd from characters 2 to 7, and only a
                                    // changed value updates mCommon, the day count and the header.
                                    string end_date_option = TCoreAPI.Util.GetExpirationDate(list_symbol[list_symbol.Count / 2]);
                                    DateTime local;
                                    DateTime End;
                                    DateTime dtnow = DateTime.Now;
                                    try
                                    {
                                        if (end_date_option.Length >= 8)
                                        {
                                            EndDate = end_date_option.Substring(2, 2) + "/" + end_date_option.Substring(4, 2) + "/" + end_date_option.Substring(6, 2);
                                            if (globalUserControl.mCommon.end_date_option != EndDate)
                                            {
                                                globalUserControl.mCommon.end_date_option = EndDate;
                                                dtnow = dtnow.AddSeconds(globalUserControl.mCommon.diff_servertime);
                                                local = Convert.ToDateTime(dtnow.ToString("yyyy/MM/dd"));
                                                End = Convert.ToDateTime("20" + EndDate);
                                                // The same whole-day count as in OnServerTimeDiff,
                                                // using the stored server offset.
                                                globalUserControl.mCommon.left_day_option = End.Subtract(local).Days;
                                                Func.SendMessage(this, MessageType.Message, EndDate, "OptionTrader_ChangeHeaderEndDate");
                                            }
                                        }
                                        else
                                        {
                                            // A shorter result is kept as it is. The Substring
                                            // calls below then throw, and the outer catch ends the
                                            // thread before any row is touched.
                                            EndDate = end_date_option;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A parse failure resets the stored expiry and day count
                                        // to empty and zero, and still sends the current text to
                                        // the header.
                                        globalUserControl.mCommon.end_date_option = "";
                                        globalUserControl.mCommon.left_day_option = 0;
                                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        Func.SystemLogger(LogStatus.Error, this, "Symbol=" + list_symbol[0] + " EndDate=" + end_date_option);
                                        Func.SendMessage(this, MessageType.Message, EndDate, "OptionTrader_ChangeHeaderEndDate");
                                    }
                                    #endregion

                                    #region 設定剩餘天數
                                    string endDate = end_date_option;


                                    string enddatestring = "";
                                    EndDate = endDate.Substring(2, 2) + "/" + endDate.Substring(4, 2) + "/" + endDate.Substring(6, 2);
                                    dtnow = DateTime.Now;
                                    dtnow = dtnow.AddSeconds(globalUserControl.mCommon.diff_servertime);
                                    // Recomputed for the row text, which appends the localized day
                                    // unit to the count.
                                    local = Convert.ToDateTime(dtnow.ToString("yyyy/MM/dd"));
                                    End = Convert.ToDateTime("20" + EndDate);
                                    enddatestring = End.Subtract(local).Days.ToString() + Func.GetResource("OptionTrader.OptionTQuote", "Day").ToString();

                                    // Rows are updated in parallel. Each symbol is looked up first
                                    // in the put list and then in the call list, and symbols
                                    // without a row, such as the futures symbol, are skipped.
                                    System.Threading.Tasks.Parallel.ForEach(list_symbol, symbol =>
                                    {
                                        try
                                        {
                                            #region 設定選擇權到期日


                                            try
                                            {
                                                if (endDate.Length >= 8)
                                                {
                                                    OptionData optiondata = globalUserControl.mCommon.optionDatasPut.FirstOrDefault(x => x.Symbol == symbol);
                                                    if (optiondata == null)
                                                        optiondata = globalUserControl.mCommon.optionDatasCall.FirstOrDefault(x => x.Symbol == symbol);
                                                    if (optiondata != null)
                                                    {
                                                        optiondata.EndDate = EndDate;
                                                        optiondata.EndDateString = enddatestring;
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                globalUserControl.mCommon.end_date_option = "";
                                                globalUserControl.mCommon.left_day_option = 0;
                                                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                                Func.SystemLogger(LogStatus.Error, this, "Symbol=" + symbol + " EndDate=" + endDate);
                                            }
                                            #endregion

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    });
                                    #endregion
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            })
                            .Start();
                        }
                    }

                    // Sorted again after the background thread has started, and then the three
                    // grids are rebound to the host's views; GetSymbolClassification set their
                    // sources to null when the class changed.
                    globalUserControl.mCommon.list_price.Sort();//讓行使價依序排列

                    //更新畫面
                    globalUserControl.TQuoteControl.dataGrid_Price.ItemsSource = globalUserControl.TQuoteControl.view1;
                    globalUserControl.TQuoteControl.dataGrid_Call.ItemsSource = globalUserControl.TQuoteControl.view2;
                    globalUserControl.TQuoteControl.dataGrid_Put.ItemsSource = globalUserControl.TQuoteControl.view3;




                    // The sort type comes from a separate app property in isOBOPTIONS mode, and
                    // both properties default to "1".
                    if (globalUserControl.isOBOPTIONS)
                    {
                        globalUserControl.TQuoteControl.ChangeStrikePriceSort((Func.GetAppCommonProperty("StrikePriceSortType_OB", "1").ToString()));
                    }
                    else
                    {
                        globalUserControl.TQuoteControl.ChangeStrikePriceSort((Func.GetAppCommonProperty("StrikePriceSortType", "1").ToString()));
                    }



                    if (pricedata_isScrollIntoView != null)
                    {
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(pricedata_isScrollIntoView);
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(pricedata_isScrollIntoView);
                    }
                    else
                    {
                        // With no strike near the underlying price, the middle strike is centred
                        // instead, for example index 2 of 5. An empty strike list throws here, and
                        // the catch skips the high/low update and the flag reset that follow.
                        decimal variable1 = globalUserControl.mCommon.list_price[globalUserControl.mCommon.list_price.Count / 2];
                        pricedata_isScrollIntoView = globalUserControl.mCommon.dict_priceDatas[variable1];
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(pricedata_isScrollIntoView);
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(pricedata_isScrollIntoView);
                    }
                    globalUserControl.TQuoteControl.SetHighLowPrice(globalUserControl.TargetQuoteControl.m_high, globalUserControl.TargetQuoteControl.m_low);


                    // Ends the reload window opened by QuoteAPI_OnSymbolClassificationsUpdate or
                    // by the exchange-reset path.
                    if (!needClearOrderDatas)
                    {
                        needClearOrderDatas = true;
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                return;
            }));
        }

        #region FrameworkMessage

        /// <summary>
        /// 開啟複式單視窗
        /// </summary>
        void ComplexButton_Click(object sender, RoutedEventArgs e)
        {
            // Builds a dotted text from the displayed text of the five combo boxes on the host's
            // OptionSelectorControl, not from their tags. The fourth and fifth parts are added
            // only when non-empty, and the complex-order box is opened with this text for the
            // host's layout.
            try
            {
                string symbol = globalUserControl.OptionSelectorControl.combobox_level1.Text + "." + globalUserControl.OptionSelectorControl.combobox_level2.Text + "." + globalUserControl.OptionSelectorControl.combobox_level3.Text;
                if (globalUserControl.OptionSelectorControl.combobox_level4.Text != "")
                {
                    symbol += "." + globalUserControl.OptionSelectorControl.combobox_level4.Text;
                }
                if (globalUserControl.OptionSelectorControl.combobox_level5.Text != "")
                {
                    symbol += "." + globalUserControl.OptionSelectorControl.combobox_level5.Text;
                }

                BraroVan.MainOrderBoxControl.ShowOrderBoxOPT2(0, symbol, "", "", "", "", 0, 0, "", "", "", "", "", "", 1, "", this.globalUserControl, globalUserControl.m_sMyLayoutName);
                 
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// First four dotted segments of the last leaf result; the statistics message is sent only
        /// when this value changes.
        /// </summary>
        string m_WidgetStatisticsSymbol = "";

        /// <summary>
        /// 分類表更動時
        /// </summary>
        public void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // Rebuilds the whole cascade after the classification table changes. The work is
            // queued on the dispatcher at Background priority, so callers on any thread can use
            // it. It does nothing until Loaded has set DefaultKey.
            Func.SystemLogger(LogStatus.Debug, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    if (DefaultKey != "")
                    {
                        // All five levels are detached and emptied, so GetData starts again from
                        // the exchange level, and the restored Select values steer each refill
                        // down the chain.
                        needClearOrderDatas = false;


                        combobox_level1.SelectionChanged -= new SelectionChangedEventHandler(combobox_level1_SelectionChanged);
                        combobox_level1.Items.Clear();
                        combobox_level2.SelectionChanged -= new SelectionChangedEventHandler(combobox_level2_SelectionChanged);
                        combobox_level2.Items.Clear();
                        combobox_level3.SelectionChanged -= new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                        combobox_level3.Items.Clear();
                        combobox_level4.SelectionChanged -= new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                        combobox_level4.Items.Clear();
                        combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                        combobox_level5.Items.Clear();

                        Func.SystemLogger(LogStatus.Debug, this, "OptionTWDefaultKey = " + DefaultKey);
                        Func.SystemLogger(LogStatus.Debug, this, "DefaultExchange = " + DefaultExchange);
                        Func.SystemLogger(LogStatus.Debug, this, "DefaultProduct = " + DefaultProduct);
                        Func.SystemLogger(LogStatus.Debug, this, "DefaultMonth = " + DefaultMonth);
                        Func.SystemLogger(LogStatus.Debug, this, "SelectExchange = " + SelectExchange);
                        Func.SystemLogger(LogStatus.Debug, this, "SelectProduct = " + SelectProduct);
                        Func.SystemLogger(LogStatus.Debug, this, "SelectMonth = " + SelectMonth);

                        // GetData returns only after the cascade it triggers has finished, because
                        // each SelectedIndex assignment raises the next handler synchronously.
                        // Setting IsRestoreUserSetting afterwards keeps the first restore from
                        // being saved back, while every later choice is saved.
                        GetData();
                        needClearOrderDatas = true;
                        IsRestoreUserSetting = true;
                    }

                }

                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
                return;
            }));
        }


        /// <summary>
        /// Set when a new leaf result replaces an earlier one; SetOptionData uses it to force a
        /// resubscription and then clears it.
        /// </summary>
        bool bChangeClass = false;

        /// <summary>
        /// Queries the classification for the given path and acts on the result. With a group
        /// argument, a result starting with "TC.O." is treated as a leaf symbol list and replaces
        /// the loaded class; any other result fills the sub-group box or recurses into CALL/PUT
        /// entries. Without a group argument, the first empty argument among exchange, product and
        /// month decides which box to fill, and otherwise the group box is filled. Each fill
        /// re-attaches the handler and sets SelectedIndex, which continues the cascade.
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                // A group argument of exactly "PUT" ends the lookup, so the group-level recursion
                // below loads only the "CALL" branch.
                if (param5.ToUpper() == "PUT") 
                    return;
                
                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] Begin " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5);

                if (!IsQuoteAPIConnected)
                    return;

                string result = globalUserControl.QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);

                if (string.IsNullOrWhiteSpace(result))
                {
                    Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result is empty");
                    return;
                }

                // Entries are '|'-separated, each in "tag,description" form. When a box is filled,
                // an entry without a comma throws on index 1 and ends this call through the catch.
                string[] arr = result.Split('|');

                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " count=" + arr.Length.ToString() + " result=" + result);

                //20140324
                if (!String.IsNullOrWhiteSpace(param5))
                {
                    if (result.StartsWith("TC.O."))
                    {
                        // An identical result leaves everything as it is, so repeated lookups of
                        // the same leaf do not reset the grid.
                        if (m_sClass != result)
                        {
                            if (!String.IsNullOrEmpty(m_sClass))
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] 分類表有變更");
                                bChangeClass = true;
                            }
                            else
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] 第一次取分類表");
                            }

                            //20140323新增
                            //當切換時，清空資料，包含取消訂閱新舊商品行情，顯示中間loading的畫面
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                try
                                {
                                    // The overlay is shown through the dispatcher at Normal
                                    // priority, while the reset below runs without waiting for it.
                                    globalUserControl.TQuoteControl.border_loading.Visibility = Visibility.Visible;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                                return;
                            }));

                            // Unsubscribes a copy of the current subscription list, then clears
                            // both the host's list and mCommon's list, so SetOptionData rebuilds
                            // the subscriptions from scratch for the new class.
                            List<string> list_unsub = globalUserControl.mCommon.list_sub_symbols.ToList();
                            globalUserControl.TQuoteControl.UnSubQuote(list_unsub);
                            Func.SystemLogger(LogStatus.Debug, this, "[GetData] UnSubQuote list_unsub.Count=" + list_unsub.Count.ToString());
                            globalUserControl.TargetQuoteControl.UnSubFuture();
                            globalUserControl.TargetQuoteControl.UnSubUnderlying();
                            //=========
                            //取消訂閱新舊商品行情

                            globalUserControl.mCommon.target.LookUpName = "";
                            globalUserControl.mCommon.target.LookUpName_Future = "";
                            globalUserControl.mCommon.target.LookUpName_Underlying = "";
                            globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Collapsed;

                            globalUserControl.list_sub_symbols.Clear();
                            globalUserControl.mCommon.list_sub_symbols.Clear();
                            globalUserControl.mCommon.currentSymbol = "";
                            globalUserControl.mCommon.currentGroupStatus = -1;
                            globalUserControl.mCommon.ClearData();

                            globalUserControl.TQuoteControl.dataGrid_Price.ItemsSource = null;
                            globalUserControl.TQuoteControl.dataGrid_Call.ItemsSource = null;
                            globalUserControl.TQuoteControl.dataGrid_Put.ItemsSource = null;


                            // For example, a result beginning "A.O.B.C.M.C.100" gives "A.O.B.C". A
                            // result with fewer than four dotted segments throws here.
                            string str_WidgetStatisticsSymbol = string.Format("{0}.{1}.{2}.{3}",
                                    result.Split('.')[0],
                                    result.Split('.')[1],
                                    result.Split('.')[2],
                                    result.Split('.')[3]);

                            if (String.IsNullOrEmpty(m_WidgetStatisticsSymbol) || !m_WidgetStatisticsSymbol.Equals(str_WidgetStatisticsSymbol))
                            {
                                m_WidgetStatisticsSymbol = str_WidgetStatisticsSymbol;
                                Func.SystemLogger(LogStatus.Info, this, "[DockTrader_WidgetStatistics]" + str_WidgetStatisticsSymbol);
                                Func.SendMessage(this, MessageType.Message, str_WidgetStatisticsSymbol, "DockTrader_WidgetStatistics");
                            }

                            m_sClass = result;

                            //選擇權
                            if (param5.ToUpper().Contains("CALL"))
                            {
                                // The side is taken from the group argument with Contains, so
                                // "G.CALL" also counts as a call class.
                                m_param5 = "CALL";
                            }
                            else if (param5.ToUpper().Contains("PUT"))
                            {
                                m_param5 = "PUT";
                            }

                            // Only the underlying is resolved here, in the background; building
                            // rows from m_sClass is left to SetOptionData.
                            SetUnderlying();

                        }
                        else
                        {
                            Func.SystemLogger(LogStatus.Debug, this, "[GetSymbolClassification] 分類表沒有變更");
                        }
                    }
                    else
                    {
                        // A one-part group such as "G" yields the sub-group list. A two-part group
                        // such as "G.S" yields a CALL/PUT list that is walked entry by entry.
                        string[] arr1 = param5.Split('.');
                        if (arr1.Count() == 1)
                        {
                            combobox_level5.SelectionChanged -= new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                            combobox_level5.Items.Clear();
                            int index = -1;
                            bool isCallPut = false;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();

                                string str = arr[i].ToUpper();
                                // When the list contains call or put entries, the sub-group box
                                // stays hidden, but it is still filled and a selection is still
                                // made, which raises the level-five handler.
                                if (str.ToUpper().Contains("CALL") || str.ToUpper().Contains("PUT"))
                                    isCallPut = true;

                                item.Tag = arr[i].Split(',')[0];
                                item.Content = arr[i].Split(',')[1];
                                combobox_level5.Items.Add(item);
                                if (index < 0 && SelectGroup2 != "")
                                {
                                    if (item.Tag.ToString() == SelectGroup2)
                                        index = i;
                                }
                            }

                            // Showing level five narrows levels three to five to one grid column
                            // each.
                            if (combobox_level5.Items.Count > 0 && !isCallPut)
                            {
                                combobox_level3.SetValue(Grid.ColumnSpanProperty, 1);
                                combobox_level4.SetValue(Grid.ColumnSpanProperty, 1);
                                combobox_level5.SetValue(Grid.ColumnSpanProperty, 1);

                                combobox_level5.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                                combobox_level5.Visibility = System.Windows.Visibility.Collapsed;

                            combobox_level5.SelectionChanged += new SelectionChangedEventHandler(combobox_level5_SelectionChanged);
                            if (combobox_level5.Items.Count > 0)
                            {
                                if (index >= 0)
                                    combobox_level5.SelectedIndex = index;
                                else
                                    combobox_level5.SelectedIndex = 0;
                            }
                        }
                        else if (arr1.Count() == 2)
                        {
                            // Only leading CALL or PUT entries are followed, and the loop stops at
                            // the first other entry. Each recursion passes a three-part path such
                            // as "G.S.CALL".
                            for (int i = 0; i < arr.Length; i++)
                            {
                                string str = arr[i].Split(',')[0];
                                if (!(str.ToUpper() == "CALL" || str.ToUpper() == "PUT"))
                                    break;
                                string param51 = param5 + "." + str;
                                GetSymbolClassification(param1, param2, param3, param4, param51);
                            }
                        }

                    }

                }
                else
                {
                    // A leaf list arriving without a group argument is ignored.
                    if (!result.StartsWith("TC.O."))
                    {
                        // The exchange list is filled when no exchange is selected. The restored
                        // SelectExchange wins, then DefaultExchange, then the first item.
                        if (string.IsNullOrWhiteSpace(param2))//交易所
                        {
                            combobox_level1.SelectionChanged -= new SelectionChangedEventHandler(combobox_level1_SelectionChanged);
                            combobox_level1.Items.Clear();
                            int index = -1;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = arr[i].Split(',')[0];
                                item.Content = arr[i].Split(',')[1];
                                combobox_level1.Items.Add(item);
                                if (index < 0 && SelectExchange != "")
                                {
                                    if (item.Tag.ToString() == SelectExchange)
                                        index = i;
                                }

                            }
                            // Falling back to the default exchange also drops the restored product
                            // and month, since they belong to an exchange that is not in the list.
                            if (index < 0 && DefaultExchange != "")
                            {
                                SelectExchange = "";
                                SelectProduct = "";
                                SelectMonth = "";

                                foreach (ComboBoxItem item in combobox_level1.Items)
                                {
                                    if (item.Tag.ToString() == DefaultExchange)
                                    {
                                        index = combobox_level1.Items.IndexOf(item);
                                        break;
                                    }
                                }


                            }
                            combobox_level1.SelectionChanged += new SelectionChangedEventHandler(combobox_level1_SelectionChanged);
                            if (combobox_level1.Items.Count > 0)
                            {
                                if (index >= 0)
                                    combobox_level1.SelectedIndex = index;
                                else
                                    combobox_level1.SelectedIndex = 0;
                            }
                        }
                        else if (string.IsNullOrWhiteSpace(param3))//產品
                        {
                            // Product refill: the restored SelectProduct wins; otherwise the
                            // product remembered in dict_exchange for the selected exchange is
                            // used, then DefaultProduct, then the first item. For example, with
                            // SelectProduct empty and dict_exchange[A]=P1, exchange A preselects
                            // P1.
                            combobox_level2.Items.Clear();
                            int index = -1;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = arr[i].Split(',')[0];
                                item.Content = arr[i].Split(',')[1];
                                combobox_level2.Items.Add(item);
                                if (index < 0)
                                {
                                    if (SelectProduct != "")
                                    {
                                        if (item.Tag.ToString() == SelectProduct)
                                            index = i;
                                    }
                                    else
                                    {
                                        // The selected exchange item is needed here; the cascade
                                        // provides it, because GetData supplied it as param2.
                                        ComboBoxItem item1 = combobox_level1.SelectedItem as ComboBoxItem;
                                        if (dict_exchange.ContainsKey(item1.Tag.ToString()))
                                        {
                                            string param2_1 = item1.Tag.ToString();
                                            if (item.Tag.ToString() == dict_exchange[param2_1])
                                            {
                                                index = i;
                                            }
                                        }
                                    }
                                }


                            }

                            if (index < 0 && DefaultProduct != "")
                            {
                                SelectProduct = "";
                                SelectMonth = "";

                                foreach (ComboBoxItem item in combobox_level2.Items)
                                {
                                    if (item.Tag.ToString() == DefaultProduct)
                                    {
                                        index = combobox_level2.Items.IndexOf(item);
                                        break;
                                    }
                                }
                            }

                            combobox_level2.SelectionChanged += new SelectionChangedEventHandler(combobox_level2_SelectionChanged);
                            if (combobox_level2.Items.Count > 0)
                            {
                                if (index >= 0)
                                    combobox_level2.SelectedIndex = index;
                                else
                                    combobox_level2.SelectedIndex = 0;

                                combobox_level2.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                                combobox_level2.Visibility = System.Windows.Visibility.Collapsed;

                        }
                        else if (string.IsNullOrWhiteSpace(param4))//月份
                        {
                            // The month refill mirrors the product refill, using dict_product
                            // keyed by the selected product and DefaultMonth as the fallback.
                            combobox_level3.SelectionChanged -= new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                            combobox_level3.Items.Clear();
                            int index = -1;
                            for (int i = 0; i < arr.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = arr[i].Split(',')[0];
                                item.Content = arr[i].Split(',')[1];
                                combobox_level3.Items.Add(item);
                                ComboBoxItem item1 = new ComboBoxItem();
                                item1.Tag = arr[i].Split(',')[0];
                                item1.Content = arr[i].Split(',')[1];
                                if (index < 0)
                                {
                                    if (SelectMonth != "")
                                    {
                                        if (item.Tag.ToString() == SelectMonth)
                                            index = i;
                                    }
                                    else
                                    {
                                        ComboBoxItem item2 = combobox_level2.SelectedItem as ComboBoxItem;
                                        if (dict_product.ContainsKey(item2.Tag.ToString()))
                                        {
                                            string param3_1 = item2.Tag.ToString();
                                            if (item.Tag.ToString() == dict_product[param3_1])
                                            {
                                                index = i;
                                            }
                                        }
                                    }
                                }

                            }
                            if (index < 0 && DefaultMonth != "")
                            {
                                SelectMonth = "";
                                foreach (ComboBoxItem item in combobox_level3.Items)
                                {
                                    if (item.Tag.ToString() == DefaultMonth)
                                    {
                                        index = combobox_level3.Items.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                            if (combobox_level3.Items.Count > 0)
                            {
                                // A filled month box spans three grid columns until a group list
                                // appears and narrows it again.
                                combobox_level3.SetValue(Grid.ColumnSpanProperty, 3);
                            }
                            combobox_level3.SelectionChanged += new SelectionChangedEventHandler(combobox_level3_SelectionChanged);
                            if (combobox_level3.Items.Count > 0)
                            {
                                if (index >= 0)
                                    combobox_level3.SelectedIndex = index;
                                else
                                    combobox_level3.SelectedIndex = 0;

                                combobox_level3.Visibility = System.Windows.Visibility.Visible;

                            }
                            else
                                combobox_level3.Visibility = System.Windows.Visibility.Collapsed;


                        }



                        else if (string.IsNullOrWhiteSpace(param5)) // Call Put
                        {
                            // Group refill: entries named CALL or PUT are not shown but trigger a
                            // lookup with that name as the group, and the "PUT" lookup returns at
                            // once. Every other entry becomes a level-four item, preselected from
                            // SelectGroup, then from dict_month for the selected month, otherwise
                            // the first item.
                            if (IsNeedCheckCallPut)
                            {
                                combobox_level4.SelectionChanged -= new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                                combobox_level4.Items.Clear();
                                int index = -1;
                                for (int i = 0; i < arr.Length; i++)
                                {
                                    string str = arr[i].Split(',')[0];
                                    if (str.ToUpper() == "CALL" || str.ToUpper() == "PUT")
                                    {
                                        // CALL/PUT entries never become items, so a group list
                                        // made only of them leaves this box empty and hidden while
                                        // the recursive lookup loads the call leaf.
                                        GetSymbolClassification(param1, param2, param3, param4, str);
                                    }

                                    else
                                    {
                                        ComboBoxItem item = new ComboBoxItem();
                                        item.Tag = arr[i].Split(',')[0];
                                        item.Content = arr[i].Split(',')[1];
                                        combobox_level4.Items.Add(item);

                                        ComboBoxItem item1 = new ComboBoxItem();
                                        item1.Tag = arr[i].Split(',')[0];
                                        item1.Content = arr[i].Split(',')[1];
                                        if (index < 0)
                                        {
                                            if (SelectGroup != "")
                                            {
                                                if (item.Tag.ToString() == SelectGroup)
                                                    index = i;
                                            }
                                            else
                                            {
                                                ComboBoxItem item2 = combobox_level3.SelectedItem as ComboBoxItem;
                                                if (dict_month.ContainsKey(item2.Tag.ToString()))
                                                {
                                                    string param4_1 = item2.Tag.ToString();
                                                    if (item.Tag.ToString() == dict_month[param4_1])
                                                    {
                                                        index = i;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // With groups present, the month box takes one column and the
                                // group box two.
                                if (combobox_level4.Items.Count > 0)
                                {
                                    combobox_level3.SetValue(Grid.ColumnSpanProperty, 1);
                                    combobox_level4.SetValue(Grid.ColumnSpanProperty, 2);
                                }
                                combobox_level4.SelectionChanged += new SelectionChangedEventHandler(combobox_level4_SelectionChanged);
                                if (combobox_level4.Items.Count > 0)
                                {
                                    if (index >= 0)
                                        combobox_level4.SelectedIndex = index;
                                    else
                                        combobox_level4.SelectedIndex = 0;

                                    combobox_level4.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                    combobox_level4.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else if (!string.IsNullOrWhiteSpace(param5))
                        {
                            IsNeedCheckCallPut = true;


                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        bool IsReset = false;

        /// <summary>
        /// Behind the collapsed test button: posts the classification rebuild from a worker thread,
        /// which works because the rebuild marshals itself to the dispatcher. It also sends a
        /// framework message that OnFrameworkMessageEx answers by requesting the same rebuild.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            new Thread(() =>
            {
                QuoteAPI_OnSymbolClassificationsUpdate();
                return;
            })
            .Start();

            Func.SendMessage(this, MessageType.Message, "", "Test_OnSymbolClassificationsUpdate");
        }



        #region IFrameworkMessageBox_Ex members
        /// <summary>
        /// Framework 訊息
        /// </summary>
        /// <param name="MsgType">訊息型態</param>
        /// <param name="MsgData">訊息資料</param>
        /// <param name="Group">訊息傳送識別</param>
        /// 
        public void OnFrameworkMessageEx(Object sender, I4Framework.Define.MessageType MsgType, Object MsgData, Object Group)
        {
            // Only the test group is handled and any other group is ignored; Group.ToString()
            // throws if Group is null.
            switch (Group.ToString())
            {
                case "Test_OnSymbolClassificationsUpdate":
                    QuoteAPI_OnSymbolClassificationsUpdate();
                    break;

            }
        }
        #endregion
    }
}
