/*
 * Drives five cascading combo boxes (exchange, product, month, group, second group) that narrow a
 * quote-service classification query until it returns option symbols, then turns those symbols
 * into strike, call, put and combined rows in globalUserControl.mCommon. Each selection handler
 * clears the boxes below it and calls GetData, which records the selections and passes them to
 * GetSymbolClassification. That method fills the first empty level and sets its selection, which
 * fires the next handler. A returned symbol list is stored in m_s, SetUnderlying resolves the
 * underlying, and SetOptionData builds rows from m_s. setUserControlhandle must run before Loaded,
 * and no query runs while Beconnect is false.
 */
using I4Framework;
using SoftwareArchitects.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using TCoreAPI;

namespace RenteTo
{
    public partial class OptionSelector : UserControl
    {
        /// <summary>
        /// Connection flag driven by MsgType 2 messages in QuoteAPI_OnCommandMsg: code 1 sets it
        /// and code 0 clears it. While it is false, both classification queries and the expiry
        /// lookup thread in SetOptionData return without doing anything.
        /// </summary>
        private bool Beconnect = false;
        /// <summary>
        /// Set at the end of a successful OptionSelector_Loaded, so later Loaded events skip the
        /// setup. WPF raises Loaded again each time the control re-enters the visual tree. If the
        /// setup throws, this stays false and the next Loaded event runs the setup again.
        /// </summary>
        private bool isLoaded;
        /// <summary>
        /// Owning container whose mCommon, QuoteAPI and child controls this class reads and writes
        /// throughout. It is null until setUserControlhandle is called, and most methods here
        /// dereference it.
        /// </summary>
        private UserControl1 globalUserControl;
        /// <summary>
        /// Last group name sent with the DockTrader_WidgetStatistics message. It lets that message
        /// go out only when the first four dot-separated parts of a newly loaded list differ from
        /// the previous one.
        /// </summary>
        private string m_WidgetStatisticsSymbol;

        /// <summary>
        /// Stores the owning container. Callers must do this before the control's Loaded event,
        /// which reads the container's Tag and strGroupComboList.
        /// </summary>
        public void setUserControlhandle(UserControl1 input)
        {
            globalUserControl = input;
        }
        /// <summary>
        /// DefaultExchange, DefaultProduct and DefaultMonth are fallback choices, read once in the
        /// constructor from application properties. Each is used only when neither the remembered
        /// selection nor the per-parent memory matches an item in the freshly filled list.
        /// DefaultKey instead comes from the container's Tag on load, and its first comma field is
        /// the root key GetData passes to every query.
        /// </summary>
        private string DefaultKey = "";
        private string DefaultExchange = "";
        private string DefaultProduct = "";
        private string DefaultMonth = "";

        /// <summary>
        /// Current selection tags per level, seeded on load from the container's group list and
        /// updated by GetData from the boxes. The fill code prefers these over everything else when
        /// picking the item to select, and that is how a refresh restores the previous path. The
        /// exchange and product handlers blank SelectProduct and SelectMonth when a user change
        /// makes them stale.
        /// </summary>
        private string SelectExchange = "";
        private string SelectProduct = "";
        private string SelectMonth = "";
        private string SelectGroup = "";
        private string SelectGroup2 = "";

        /// <summary>
        /// Gates the group-level fill in GetSymbolClassification. The month, group and second-group
        /// handlers set it to true before calling GetData.
        /// </summary>
        private bool Isfirst = true;

        /// <summary>
        /// Per-parent memory of the last child chosen: dict_exchange maps an exchange tag to a
        /// product tag, and dict_product maps a product tag to a month tag. Both are loaded from
        /// and saved to application properties as 'key:value' pairs joined by commas. dict_month
        /// and dict_group are consulted and updated the same way but are not written to the
        /// properties.
        /// </summary>
        public Dictionary<String, String> dict_exchange = new Dictionary<String, String>();
        public Dictionary<String, String> dict_product = new Dictionary<String, String>();
        public Dictionary<String, String> dict_month = new Dictionary<String, String>();
        public Dictionary<String, String> dict_group = new Dictionary<String, String>();
        /// <summary>
        /// Number of decimal places in the underlying tick size. SetOptionData recomputes it, uses
        /// it to round revised strikes, and passes it to each PriceData it creates.
        /// </summary>
        public int digit_len = 0;

        /// <summary>
        /// When true, GetSymbolClassification skips loading a new option list. The month, group and
        /// second-group handlers reset it to false after their GetData call.
        /// </summary>
        private bool GetDataING = false;

        /// <summary>
        /// Wires the selection handlers and reads the defaults and the persisted per-parent memory
        /// once, when the control is built rather than on every load. Each fill step later detaches
        /// and reattaches its own box's handler around clearing it. The combination button starts
        /// hidden.
        /// </summary>
        public OptionSelector()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(OptionSelector_Loaded);
            combobox_exchange.SelectionChanged += combobox_exchange_SelectionChanged;
            combobox_product.SelectionChanged += combobox_product_SelectionChanged;
            combobox_month.SelectionChanged += combobox_month_SelectionChanged;
            combobox_group.SelectionChanged += combobox_group_SelectionChanged;
            combobox_group2.SelectionChanged += combobox_group2_SelectionChanged;
            DefaultExchange = Func.GetAppCommonProperty("DefaultExchange", "").ToString();
            DefaultProduct = Func.GetAppCommonProperty("DefaultProduct", "").ToString();
            DefaultMonth = Func.GetAppCommonProperty("DefaultMonth", "").ToString();
            LoadSelectExchangeProducMonthtHash();
            button_complex.Visibility = System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Rebuilds dict_exchange and dict_product from two comma-separated property strings of
        /// 'key:value' pairs. For example, 'A:P1,B:P2' yields A→P1 and B→P2, and a later duplicate
        /// key overwrites the earlier one. An empty property is skipped, because splitting it would
        /// give one entry with no ':' part. An entry without ':' throws on itemhash[1]; the catch
        /// logs it, entries before it stay, and nothing after it is loaded. If that entry is in the
        /// first string, the second string is not loaded either.
        /// </summary>
        private void LoadSelectExchangeProducMonthtHash()
        {
            try
            {
                string exchangehash = Func.GetAppCommonProperty("SelectExchangeProductHash", "").ToString();
                string monthhash = Func.GetAppCommonProperty("SelectProductMonthHash", "").ToString();

                string[] exchangehashs = exchangehash.Split(',');
                string[] monthhashs = monthhash.Split(',');

                if (exchangehash != "")
                {
                    for (int i = 0; i < exchangehashs.Length; i++)
                    {
                        string[] itemhash = exchangehashs[i].Split(':');
                        dict_exchange[itemhash[0]] = itemhash[1];
                    }
                }

                if (monthhash != "")
                {
                    for (int i = 0; i < monthhashs.Length; i++)
                    {
                        string[] itemhash = monthhashs[i].Split(':');
                        dict_product[itemhash[0]] = itemhash[1];
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Receives the offset in seconds between the server clock and the local clock. It stores
        /// the offset, and when the server-adjusted date has changed since the last recalculation
        /// it recomputes the remaining-day counts of the target, future and option expiries.
        /// Repeated calls on the same day therefore only store the offset and log.
        /// </summary>
        public void OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                // Stored first and unconditionally. SetOptionData's expiry thread adds the same
                // offset to the local clock when it counts days.
                globalUserControl.mCommon.diff_servertime = TimeDiff;

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[OnServerTimeDiff] DiffTime= " + TimeDiff.ToString());

                DateTime today;
                DateTime date = System.DateTime.Now;
                date = date.AddSeconds(TimeDiff);
                // Formatting to yyyy/MM/dd and parsing back drops the time of day. That way
                // Subtract(...).Days below counts whole calendar days: an expiry ten days ahead
                // gives 10 whatever the hour.
                today = Convert.ToDateTime(date.ToString("yyyy/MM/dd"));
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "TimeDiff= " + TimeDiff.ToString() + "[today]=" + today.ToString("yyyy/MM/dd"));


                Func.SystemLogger(Define.LogStatus.DEBUG, this, "EndDate_Underlying= " + globalUserControl.mCommon.target.EndDate_Underlying);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "EndDate= " + globalUserControl.mCommon.target.EndDate);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "end_date_future= " + globalUserControl.mCommon.end_date_future);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "end_date_option= " + globalUserControl.mCommon.end_date_option);


                // Comparing the date text against server_date makes the block below run once per
                // change of the server-adjusted calendar date, and the new date is stored before
                // any count is computed.
                if (globalUserControl.mCommon.server_date != today.ToString("yyyy/MM/dd"))
                {
                    globalUserControl.mCommon.server_date = today.ToString("yyyy/MM/dd");
                    if (!string.IsNullOrWhiteSpace(globalUserControl.mCommon.target.EndDate_Underlying) && globalUserControl.mCommon.target.EndDate_Underlying.Length >= 8)
                    {
                        // The stored end dates carry a two-digit year and must have at least eight
                        // characters, such as the 'YY/MM/DD' form SetOptionData builds for
                        // end_date_option. Prefixing '20' gives a four-digit year before parsing.
                        // An expiry already past gives a negative count.
                        System.DateTime enddate = Convert.ToDateTime("20" + globalUserControl.mCommon.target.EndDate_Underlying);
                        globalUserControl.mCommon.target.LeftDay_Underlying = enddate.Subtract(today).Days.ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(globalUserControl.mCommon.target.EndDate) && globalUserControl.mCommon.target.EndDate.Length >= 8)
                    {
                        System.DateTime enddate = Convert.ToDateTime("20" + globalUserControl.mCommon.target.EndDate);
                        globalUserControl.mCommon.target.LeftDay = enddate.Subtract(today).Days.ToString();

                        // For underlyings whose symbol starts with 'TC.S.' or 'TC.F.TWF.', LeftDay
                        // is set from EndDate here. If a future end date exists, LeftDay is
                        // overwritten from it further down, so the future's count is what remains.
                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            globalUserControl.mCommon.target.LeftDay = enddate.Subtract(today).Days.ToString();
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(globalUserControl.mCommon.end_date_future) && globalUserControl.mCommon.end_date_future.Length >= 8)
                    {

                        System.DateTime enddate = Convert.ToDateTime("20" + globalUserControl.mCommon.end_date_future);

                        // left_day takes the previous left_day_future before that value is
                        // recomputed. After a date change it therefore holds the count from the
                        // prior change; for example, it keeps 6 when the new future count becomes
                        // 5.
                        if (globalUserControl.mCommon.left_day != globalUserControl.mCommon.left_day_future)
                        {
                            globalUserControl.mCommon.left_day = globalUserControl.mCommon.left_day_future;
                        }
                        globalUserControl.mCommon.left_day_future = enddate.Subtract(today).Days;

                        if (globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.S.") || globalUserControl.mCommon.target_symbol_underlying.StartsWith("TC.F.TWF."))
                        {
                            globalUserControl.mCommon.target.LeftDay = enddate.Subtract(today).Days.ToString();
                        }
                    }
                    // Only the option expiry sends OptionTrader_ChangeHeaderEndDate here, carrying
                    // the stored end_date_option text.
                    if (!string.IsNullOrWhiteSpace(globalUserControl.mCommon.end_date_option) && globalUserControl.mCommon.end_date_option.Length >= 8)
                    {

                        System.DateTime enddate = Convert.ToDateTime("20" + globalUserControl.mCommon.end_date_option);
                        globalUserControl.mCommon.left_day_option = enddate.Subtract(today).Days;

                        Func.SendMessage(this, Define.MessageType.UI, globalUserControl.mCommon.end_date_option, "OptionTrader_ChangeHeaderEndDate");
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Applies layout settings once and restores the saved selection path. Any exception is
        /// logged and leaves isLoaded false, so the next Loaded event runs this setup again.
        /// </summary>
        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isLoaded)
                {
                    return;
                }

                if (globalUserControl != null)
                {
                    // DefaultKey is the container's Tag text. GetData and the classifications
                    // refresh both use it as the root of their queries, and the refresh does
                    // nothing while it is empty.
                    DefaultKey = globalUserControl.Tag.ToString();
                }
                Guard.NotNull(globalUserControl, "globalUserControl");
                //如果layoutTag預設有值就讀取
                if (globalUserControl.strGroupComboList != "" && !isLoaded)
                {
                    // strGroupComboList holds five comma-separated tags in the order exchange,
                    // product, month, group, second group. GetSymbolClassification builds the same
                    // shape for SetGroupText; for example, 'E,P,M,G,' leaves SelectGroup2 empty.
                    // Fewer than five fields throws on the index, and the catch stops the rest of
                    // the setup.
                    string[] gtList = globalUserControl.strGroupComboList.Split(',');
                    SelectExchange = gtList[0];
                    SelectProduct = gtList[1];
                    SelectMonth = gtList[2];
                    SelectGroup = gtList[3];
                    SelectGroup2 = gtList[4];
                }

                // A configured font size of zero means none is set, so the XAML sizes stay.
                if (globalUserControl.mCommon.fontSize != 0)
                {
                    combobox_exchange.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_product.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_month.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_group.FontSize = globalUserControl.mCommon.fontSize;
                    combobox_group2.FontSize = globalUserControl.mCommon.fontSize;
                    button_complex.FontSize = globalUserControl.mCommon.fontSize;
                    btn_Height.FontSize = globalUserControl.mCommon.fontSize;
                }
                if (Func.GetAppCommonProperty("ShowExchange", "0").ToString().Equals("1"))
                {
                    combobox_exchange.Visibility = System.Windows.Visibility.Visible;
                }

                //產月排欄位方向 vertical/horizontal
                if (Func.GetAppCommonProperty("ProductMonthOrder", "h").ToString().Equals("v"))
                {
                    // The vertical arrangement runs after the font step above, so its size of 13
                    // replaces any configured size for the product and month boxes.
                    combobox_product.Margin = new Thickness(0, 0, 0, 1);
                    combobox_month.Margin = new Thickness(0, 1, 0, 0);
                    combobox_product.Height = 21;
                    combobox_month.Height = 20;
                    combobox_month.MinWidth = combobox_product.MinWidth;
                    combobox_product.FontSize = 13;
                    combobox_month.FontSize = 13;
                }


                // The lower levels start collapsed, and GetSymbolClassification shows each one
                // only after filling it with items. The exchange box keeps its XAML visibility
                // unless ShowExchange is '1'.
                combobox_product.Visibility = System.Windows.Visibility.Collapsed;
                combobox_month.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group2.Visibility = System.Windows.Visibility.Collapsed;

                // A Tag of '0' on this control selects a compact layout: a 2-pixel right gap and a
                // minimum width of 100 for the first three boxes.
                if (this.Tag != null && this.Tag.ToString().Equals("0"))
                {
                    combobox_exchange.Margin = new Thickness(0, 0, 2, 0);
                    combobox_product.Margin = new Thickness(0, 0, 2, 0);
                    combobox_month.Margin = new Thickness(0, 0, 2, 0);
                    combobox_exchange.MinWidth = 100;
                    combobox_product.MinWidth = 100;
                    combobox_month.MinWidth = 100;
                }


                isLoaded = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Handles quote-service command messages and acts on MsgType 2 only. Codes 1 and 0 track
        /// the connection. Code 4 carries a comma-separated list of exchanges whose data was
        /// cleared, and it triggers a rebuild of the selection chain when any subscribed symbol
        /// belongs to one of them.
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == 2)
                {
                    switch (MsgCode)
                    {
                        case 1:

                            Beconnect = true;
                            break;
                        case 0:

                            Beconnect = false;
                            break;
                        case 4:
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "CONNECTION_STATUS_EXCHANGE_CLEAR " + MsgString);
                            string[] exchanges = MsgString.Split(',');

                            bool bfind = false;
                            // With no subscribed symbols, a code 4 message is only logged.
                            if (globalUserControl.mCommon.list_sub_symbols != null && globalUserControl.mCommon.list_sub_symbols.Count > 0)
                            {
                                foreach (string exchange in exchanges)
                                {
                                    foreach (string sym in globalUserControl.mCommon.list_sub_symbols)
                                    {
                                        // A subscribed symbol belongs to a listed exchange when
                                        // the exchange appears as a whole dot-delimited segment.
                                        // For example, exchange 'X' matches 'A.B.X.C' but not
                                        // 'A.B.XY.C'. The first match ends both loops.
                                        if (sym.Contains("." + exchange + "."))
                                        {
                                            bfind = true;
                                            break;
                                        }
                                    }
                                    if (bfind)
                                    {
                                        break;
                                    }
                                }
                                if (bfind)
                                {
                                    // BeginInvoke queues the rebuild on the UI thread at
                                    // Background priority, below input and rendering work. Each
                                    // handler is detached before its box is cleared, so emptying
                                    // the selection does not start a query on a half-cleared
                                    // chain.
                                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                    {
                                        try
                                        {
                                            combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                                            combobox_exchange.Items.Clear();
                                            combobox_product.SelectionChanged -= combobox_product_SelectionChanged;
                                            combobox_product.Items.Clear();
                                            combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                                            combobox_month.Items.Clear();

                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "CLEAR EXCHANGE " + SelectExchange);

                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "OptionTWDefaultKey = " + DefaultKey);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultExchange = " + DefaultExchange);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultProduct = " + DefaultProduct);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultMonth = " + DefaultMonth);

                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectExchange = " + SelectExchange);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectProduct = " + SelectProduct);
                                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectMonth = " + SelectMonth);

                                            // needClearOrderDatas is held false while this rebuild
                                            // runs. SetOptionData also sets it back to true when
                                            // it finishes.
                                            needClearOrderDatas = false;

                                            Func.SendMessage(this, Define.MessageType.UI, null, DispatcherPriority.ContextIdle, "OptionTrader_TQuoteClassificationsUpdate");
                                            // GetData then queries from the emptied boxes.
                                            // QuoteAPI_OnSymbolClassificationsUpdate uses the same
                                            // pattern with all five boxes cleared.
                                            GetData();

                                            needClearOrderDatas = true;

                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }
                                    }));
                                }
                            }

                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }



        /// <summary>
        /// Runs whenever the exchange selection changes, whether the user picks it or the fill code
        /// sets SelectedIndex. It records whether the exchange tag contains 'SSE' and notifies the
        /// other panels. It then empties every lower level with its handler detached, so the
        /// clearing starts no queries, and calls GetData to fetch the products for the new
        /// exchange.
        /// </summary>
        private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_product.SelectionChanged -= combobox_product_SelectionChanged;
                combobox_product.Items.Clear();

                if ((combobox_exchange.SelectedItem as ComboBoxItem).Tag.ToString().Contains("SSE"))
                {
                    globalUserControl.mCommon.IsSSE = true;
                }
                else
                {
                    globalUserControl.mCommon.IsSSE = false;
                }

                Func.SendMessage(this, Define.MessageType.UI, null, "OptionTrader_ChangeTrageQuoteTitleString");
                Func.SendMessage(this, Define.MessageType.UI, null, "OptionTrader_TargetQuteChangeExange");

                Func.SendMessage(this, Define.MessageType.UI, null, "OptionTrader_ChangeExchange");

                // If the month box still has items, a complete chain was already built, so the
                // remembered product and month belong to the old exchange and are dropped. The
                // product fill then falls back to dict_exchange or DefaultProduct. During a
                // classifications refresh the month box is already empty, so the remembered path
                // survives.
                if (combobox_month.Items.Count > 0)
                {
                    SelectProduct = "";
                    SelectMonth = "";
                }
                combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                combobox_month.Items.Clear();

                combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                combobox_group.Items.Clear();
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_product.Visibility = System.Windows.Visibility.Collapsed;
                combobox_month.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group2.Visibility = System.Windows.Visibility.Collapsed;
                GetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Same pattern one level down. It clears the month and group levels and keeps
        /// SelectProduct and SelectMonth only when the month box was already empty. It then asks
        /// GetData for the months of the new product.
        /// </summary>
        private void combobox_product_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (combobox_month.Items.Count > 0)
                {
                    SelectProduct = "";
                    SelectMonth = "";
                }
                combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                combobox_month.Items.Clear();
                combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                combobox_group.Items.Clear();
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_month.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group2.Visibility = System.Windows.Visibility.Collapsed;

                GetData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears both group levels, re-enables the group fill through Isfirst, and asks GetData
        /// for the groups. If the month's entries are CALL or PUT, the group fill queries them as
        /// option lists directly.
        /// </summary>
        private void combobox_month_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                
                Isfirst = true;
                combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                combobox_group.Items.Clear();
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                combobox_group2.Visibility = System.Windows.Visibility.Collapsed;

                GetData();

                // Reset after the call so that a later option list is not skipped.
                GetDataING = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Clears the second group, then asks GetData to query with this group tag as the last
        /// argument; the sub-entries returned fill the second-group box.
        /// </summary>
        private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_group2.Visibility = System.Windows.Visibility.Collapsed;
                Isfirst = true;
                GetData();

                GetDataING = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A second-group choice completes the last argument as 'group.group2'. GetData sends it,
        /// and a result starting with 'TC.O.' is loaded as the option list.
        /// </summary>
        private void combobox_group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                Isfirst = true;
                GetData();

                GetDataING = false;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the selection of each box from top to bottom and records each one in the Select
        /// fields, the application properties and the per-parent memory. It then saves that memory
        /// and queries the next level. The level follows from the first empty argument: with an
        /// exchange selected but no product, the product argument is empty, so
        /// GetSymbolClassification fills the product box.
        /// </summary>
        private void GetData(bool reflashtqute = true)
        {
            try
            {
                // Only the first comma field of DefaultKey is the root key. Split always returns
                // at least one element, so key is assigned even when DefaultKey is empty.
                string[] gtList = DefaultKey.Split(',');
                string key = "";

                string selectExchange = "";
                string selectProduct = "";
                string selectMonth = "";
                string selectGroup = "";
                string selectGroup2 = "";

                if (gtList.Length > 0)
                {
                    key = gtList[0];
                }

                // The locals start empty, so each test reduces to whether that box has a
                // selection. A box with SelectedIndex -1 leaves its argument empty and all stored
                // state for that level unchanged.
                if (selectExchange == "" && combobox_exchange.SelectedIndex >= 0)
                {
                    selectExchange = (combobox_exchange.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectExchange = selectExchange;
                    Func.SetAppCommonProperty("SelectExchange", selectExchange, false, null);
                }


                if (selectProduct == "" && combobox_product.SelectedIndex >= 0)
                {
                    selectProduct = (combobox_product.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectProduct = selectProduct;
                    Func.SetAppCommonProperty("SelectProduct", selectProduct, false, null);
                    // Remembers this product as the last choice for the selected exchange, adding
                    // the exchange if it is new.
                    dict_exchange[selectExchange] = selectProduct;
                }


                if (selectMonth == "" && combobox_month.SelectedIndex >= 0)
                {
                    selectMonth = (combobox_month.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectMonth = selectMonth;
                    Func.SetAppCommonProperty("SelectMonth", selectMonth, false, null);
                    // dict_product here, and dict_month and dict_group below, change only for keys
                    // already present, unlike dict_exchange above, which also gains new keys.
                    if (dict_product.ContainsKey(selectProduct))
                    {
                        dict_product[selectProduct] = selectMonth;
                    }
                }

                if (selectGroup == "" && combobox_group.SelectedIndex >= 0)
                {
                    selectGroup = (combobox_group.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectGroup = selectGroup;
                    Func.SetAppCommonProperty("SelectGroup", selectGroup, false, null);
                    if (dict_month.ContainsKey(selectMonth))
                    {
                        dict_month[selectMonth] = selectGroup;
                    }
                }

                if (selectGroup2 == "" && combobox_group2.SelectedIndex >= 0)
                {
                    selectGroup2 = (combobox_group2.SelectedItem as ComboBoxItem).Tag.ToString();
                    SelectGroup2 = selectGroup2;
                    Func.SetAppCommonProperty("SelectGroup2", selectGroup2, false, null);
                    if (dict_group.ContainsKey(selectGroup))
                    {
                        dict_group[selectGroup] = selectGroup2;
                    }
                }
                // Saved on every GetData call, so the per-parent memory survives a restart even if
                // no list is loaded afterwards.
                SaveSelectExchangeProductMonthHash();

                // Builds the last query argument. Group 'G' with second group 'H' gives 'G.H',
                // group alone gives 'G', and neither gives an empty text, which
                // GetSymbolClassification treats as a request for the level below the month.
                string OptionGroup = selectGroup;
                if (selectGroup2.Length > 0)
                {
                    OptionGroup += "." + selectGroup2;
                }

                GetSymbolClassification(key, selectExchange, selectProduct, selectMonth, OptionGroup);
            }

            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Writes dict_exchange and dict_product back in the 'key:value,key:value' form that
        /// LoadSelectExchangeProducMonthtHash reads. An empty dictionary writes an empty text,
        /// which the loader skips.
        /// </summary>
        private void SaveSelectExchangeProductMonthHash()
        {
            try
            {
                string exchangehash = "";
                foreach (string exchange in dict_exchange.Keys)
                {
                    if (exchangehash.Length > 0)
                    {
                        exchangehash += ",";
                    }
                    exchangehash += exchange + ":" + dict_exchange[exchange];
                }
                Func.SetAppCommonProperty("SelectExchangeProductHash", exchangehash, false, null);

                string monthhash = "";
                foreach (string product in dict_product.Keys)
                {
                    if (monthhash.Length > 0)
                    {
                        monthhash += ",";
                    }
                    monthhash += product + ":" + dict_product[product];
                }
                Func.SetAppCommonProperty("SelectProductMonthHash", monthhash, false, null);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }


        /// <summary>
        /// Works from the entries of m_s ('symbol,label' items separated by '|'). On a new
        /// background thread it sets mCommon.market_rate and mPLCommon.b from the first entry. It
        /// then asks mCommon for the underlying of each entry until one resolves, and subscribes to
        /// that underlying and to the future. Because this runs off the UI thread, its changes to
        /// mCommon and the target quote control happen alongside dispatcher work.
        /// </summary>
        private void SetUnderlying()
        {
            string[] ss = null;
            try
            {
                // ss is split before the thread starts, so a later change to m_s does not affect
                // this run.
                ss = m_s.Split('|');
                var th = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        for (int i = 0; i < ss.Length; i++)
                        {
                            string item = ss[i].Split(',')[0];
                            // The rate choice uses the first entry only: a symbol containing
                            // '.TXO.' takes market_rate2, and any other symbol takes market_rate1.
                            if (i == 0)
                            {
                                if (item.Contains(".TXO."))
                                {
                                    globalUserControl.mCommon.market_rate = globalUserControl.mCommon.market_rate2;
                                }
                                else
                                {
                                    globalUserControl.mCommon.market_rate = globalUserControl.mCommon.market_rate1;
                                }

                                // The 'PLCommon.b' property either holds 'r' in any case, which
                                // reuses the market rate just chosen, or a number. Text that does
                                // not parse gives 0.
                                string blabel = Func.GetAppCommonProperty("PLCommon.b", "0").ToString();
                                if (blabel.ToLower() == "r")
                                {
                                    globalUserControl.mPLCommon.b = globalUserControl.mCommon.market_rate;
                                }
                                else
                                {
                                    double b = 0;
                                    double.TryParse(blabel, out b);
                                    globalUserControl.mPLCommon.b = b;
                                }
                            }

                            // The loop ends once an underlying is known, so only entries up to the
                            // first one that resolves are looked up. If Underlying was already set
                            // before the call, no lookup runs, although the rate step for the
                            // first entry still does.
                            if (globalUserControl.mCommon.Underlying != "") break;
                            string u = globalUserControl.mCommon.GetUnderlying(item);
                            // On a new underlying, the target symbol is updated and the target
                            // quote control is told to reload, subscribe and start its option
                            // timer. The SSE flag follows from '.SSE.' in the entry, matching the
                            // check in the exchange handler.
                            if (u != "" && globalUserControl.mCommon.Underlying != u)
                            {
                                globalUserControl.mCommon.Underlying = u;

                                globalUserControl.mCommon.target.Symbol_Underlying = globalUserControl.mCommon.Underlying;
                                globalUserControl.TargetQuoteControl.needSetTQuoteData = true;
                                globalUserControl.TargetQuoteControl.SubUnderlying(globalUserControl.mCommon.Underlying);
                                globalUserControl.TargetQuoteControl.StartSetOptionTimer();

                                if (item.Contains(".SSE."))
                                {
                                    globalUserControl.mCommon.IsSSE = true;
                                }
                                else
                                {
                                    globalUserControl.mCommon.IsSSE = false;
                                }
                                Func.SendMessage(this, Define.MessageType.UI, null, "OptionTrader_ChangeTrageQuoteTitleString");

                                // When mCommon has a future symbol, it is subscribed too and
                                // becomes target.Symbol.
                                if (globalUserControl.mCommon.Future != "")
                                {
                                    globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                    globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;
                                }
                                continue;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
                th.Start();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }



        /// <summary>
        /// Builds the strike ladder from m_s. It sets the decimal places, resolves strikes and
        /// shifts those that clash, and creates call, put and combined rows per strike. It then
        /// subscribes their symbols, places everything in the sorted shared collections the grids
        /// show, and scrolls to the strike nearest the underlying price. It relies on m_s and
        /// m_param5 being set by the list-loading step of GetSymbolClassification.
        /// </summary>
        public void SetOptionData()
        {
            // Everything runs as one ContextIdle dispatcher item, after pending layout and input,
            // because it replaces grid sources and the row collections bound to them.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    decimal num = 0;
                    string[] ss = m_s.Split('|');
                    Dictionary<decimal, PriceData> dict_priceDatas = new Dictionary<decimal, PriceData>();
                    Dictionary<decimal, OptionData> dict_optionDatas_call = new Dictionary<decimal, OptionData>();
                    Dictionary<decimal, OptionData> dict_optionDatas_put = new Dictionary<decimal, OptionData>();
                    Dictionary<decimal, CombineData> dict_optionDatas_com = new Dictionary<decimal, CombineData>();

                    globalUserControl.mCommon.SetPRIADJ = "";

                    //SetPRIADJ
                    if (globalUserControl.mCommon.target_tick_underlying <= 0)
                    {
                        // A tick size not yet known (zero or below) is read from the underlying's
                        // instrument info. Text that does not parse leaves it at zero.
                        decimal.TryParse(Util.GetInstrumentInfo(globalUserControl.mCommon.Underlying).TickSize, out globalUserControl.mCommon.target_tick_underlying);
                    }
                    // digit_len counts the digits after the decimal point in the tick's text: 0.05
                    // gives 2 and 1 gives 0. A decimal keeps the trailing zeros it was parsed
                    // with, so a tick parsed from '0.050' gives 3.
                    digit_len = 0;
                    string temp = globalUserControl.mCommon.target_tick_underlying.ToString();
                    if (temp.IndexOf('.') > 0)
                    {
                        temp = temp.Substring(temp.IndexOf('.') + 1);
                        digit_len = temp.Length;
                    }

                    // The first pass records the adjustment suffix. mCommon.SetPRIADJ ends up as
                    // the last non-empty SetPRIADJ among the entries, or stays empty if no entry
                    // has one.
                    for (int i1 = 0; i1 < ss.Length; i1++)
                    {
                        try
                        {
                            if (ss[i1] == "")
                            {
                                continue;
                            }
                            string symbol = ss[i1].Split(',')[0];
                            string label = ss[i1].Split(',')[1];
                            string[] tt = symbol.Split('.');
                            decimal.TryParse(tt[tt.Length - 1], out num);

                            if (tt.Length > 7)
                            {
                                decimal.TryParse(tt[6] + "." + tt[7], out num);
                            }
                            string SetPRIADJ = "";
                            SetPRIADJ = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            if (SetPRIADJ != "")
                            {
                                globalUserControl.mCommon.SetPRIADJ = SetPRIADJ;
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // The second pass finds two point values and stops once both are positive.
                    // target_tick_undlierlying_real comes from a symbol without an adjustment
                    // suffix, and real_target_tick from one with a suffix. Until then, later
                    // entries overwrite earlier ones of the same kind. Either value stays zero
                    // when no entry of its kind exists.
                    decimal target_tick_undlierlying_real = 0;
                    decimal real_target_tick = 0;
                    for (int i1 = 0; i1 < ss.Length; i1++)
                    {
                        if (ss[i1] != "")
                        {
                            if (target_tick_undlierlying_real > 0 && real_target_tick > 0)
                            {
                                break;
                            }
                            string symbol = ss[i1].Split(',')[0];

                            string SetPRIADJ = "";
                            SetPRIADJ = Util.GetInstrumentInfo(symbol).SetPRIADJ;
                            string tick = Util.GetInstrumentInfo(symbol).PointValue;
                            if (SetPRIADJ == "")
                            {
                                decimal.TryParse(tick, out target_tick_undlierlying_real);
                            }
                            else
                            {
                                decimal.TryParse(tick, out real_target_tick);
                            }
                        }
                    }
                    // The third pass builds one row set per non-empty entry, in the order the
                    // service returned them. Only direct neighbours are compared, so equal strikes
                    // are told apart only when they are adjacent.
                    for (int i1 = 0; i1 < ss.Length; i1++)
                    {
                        try
                        {
                            if (ss[i1] != "")
                            {
                                string symbol = ss[i1].Split(',')[0];
                                string label = ss[i1].Split(',')[1];
                                string[] tt = symbol.Split('.');
                                decimal.TryParse(tt[tt.Length - 1], out num);

                                // The strike comes from the symbol's dot segments: normally the
                                // last segment, but with more than seven segments the seventh and
                                // eighth are joined as the integer and fractional parts. For
                                // example, 'A.B.C.D.E.F.12.5' gives 12.5. Text that does not parse
                                // gives 0.
                                decimal strikePriceTemp = num;
                                if (tt.Length > 7)
                                {
                                    decimal.TryParse(tt[6] + "." + tt[7], out num);
                                    strikePriceTemp = num;
                                }

                                string SetPRIADJ = "";
                                SetPRIADJ = Util.GetInstrumentInfo(symbol).SetPRIADJ;

                                // An entry whose strike equals a neighbour's is shifted only if it
                                // carries an adjustment suffix. Of two equal strikes, the plain
                                // one therefore keeps the exact value and the suffixed one moves.
                                bool bneedRevise = false;
                                if (i1 < ss.Length - 1) //不是最後一個
                                {
                                    string next_symbol = ss[i1 + 1].Split(',')[0];
                                    string[] next_tt = next_symbol.Split('.');
                                    decimal.TryParse(next_tt[next_tt.Length - 1], out num);
                                    decimal next_strikePriceTemp = num;
                                    if (next_tt.Length > 7)
                                    {
                                        decimal.TryParse(next_tt[6] + "." + next_tt[7], out num);
                                        next_strikePriceTemp = num;
                                    }
                                    if (strikePriceTemp == next_strikePriceTemp)
                                    {
                                        if (SetPRIADJ != "")
                                        {
                                            bneedRevise = true;
                                        }
                                        else
                                        {
                                            bneedRevise = false;
                                        }
                                    }
                                }
                                if (i1 > 0) //也不是第一個
                                {
                                    string before_symbol = ss[i1 - 1].Split(',')[0];
                                    string[] before_tt = before_symbol.Split('.');
                                    decimal.TryParse(before_tt[before_tt.Length - 1], out num);
                                    decimal before_strikePriceTemp = num;
                                    if (before_tt.Length > 7)
                                    {
                                        decimal.TryParse(before_tt[6] + "." + before_tt[7], out num);
                                        before_strikePriceTemp = num;
                                    }
                                    if (strikePriceTemp == before_strikePriceTemp)
                                    {
                                        if (SetPRIADJ != "")
                                        {
                                            bneedRevise = true;
                                        }
                                        else
                                        {
                                            bneedRevise = false;
                                        }
                                    }
                                }
                                // When both point values are known, the strike is scaled by their
                                // ratio, rounded to digit_len places and scaled back. For example,
                                // strike 10.123 with real_target_tick 1,
                                // target_tick_undlierlying_real 10 and digit_len 2 gives 10.123 ×
                                // 1 / 10 = 1.0123, which rounds to 1.01; multiplying by 10 gives
                                // 10.1.
                                if (bneedRevise)
                                {
                                    decimal newstrikePriceTemp = strikePriceTemp;
                                    if (target_tick_undlierlying_real > 0 && real_target_tick > 0)
                                    {
                                        newstrikePriceTemp = Math.Round(strikePriceTemp * real_target_tick / target_tick_undlierlying_real, digit_len, MidpointRounding.AwayFromZero) * target_tick_undlierlying_real / real_target_tick;
                                    }
                                    else
                                    {
                                        // Without both point values, the strike is raised by a
                                        // twentieth of the underlying tick: 100 with a tick of 0.5
                                        // becomes 100.025. When the tick size does not parse, it
                                        // is raised by 0.00005 instead. Either way the suffixed
                                        // row gets its own key next to the plain row's.
                                        string temp_TickSize = Util.GetInstrumentInfo(globalUserControl.mCommon.Underlying).TickSize;
                                        decimal dec_TickSize = 0;
                                        if (decimal.TryParse(temp_TickSize, out dec_TickSize))
                                        {
                                            newstrikePriceTemp = newstrikePriceTemp + (dec_TickSize / 20);
                                        }
                                        else
                                        {
                                            newstrikePriceTemp = newstrikePriceTemp + 0.00005M;
                                        }
                                    }
                                    // strike_strikePrice_map turns a row key back into display
                                    // text. Revised or suffixed strikes map to the original strike
                                    // plus the suffix, and plain strikes map to their own text. A
                                    // later entry with the same key overwrites an earlier one.
                                    globalUserControl.mCommon.strike_strikePrice_map[newstrikePriceTemp] = strikePriceTemp.ToString() + SetPRIADJ;
                                    strikePriceTemp = newstrikePriceTemp;
                                }
                                else
                                {
                                    if (SetPRIADJ != "")
                                    {
                                        globalUserControl.mCommon.strike_strikePrice_map[strikePriceTemp] = strikePriceTemp + SetPRIADJ;
                                    }
                                    else
                                    {
                                        globalUserControl.mCommon.strike_strikePrice_map[strikePriceTemp] = strikePriceTemp.ToString();
                                    }
                                }

                                // Every entry appends its key, so a key produced by more than one
                                // entry appears more than once. IndexOf further down always finds
                                // the first copy.
                                globalUserControl.mCommon.list_price.Add(strikePriceTemp);

                                // A PriceData is created for every entry and replaces any earlier
                                // one for the same key, both in this call's dictionary and in
                                // mCommon.dict_priceDatas.
                                PriceData pd = new PriceData(strikePriceTemp, globalUserControl.TQuoteControl.fontsize, digit_len, globalUserControl);
                                dict_priceDatas[strikePriceTemp] = pd;
                                globalUserControl.mCommon.dict_priceDatas[strikePriceTemp] = pd;

                                // Call, put and combined rows are created only once per key. A
                                // strike already present in mCommon's dictionaries keeps its
                                // existing rows and is absent from this call's local dictionaries,
                                // so the placement loop leaves it where it is. Each side gets a
                                // second, separate instance in its tempkeep dictionary. The call
                                // symbol is derived by swapping '.P.' for '.C.' and the put symbol
                                // by the reverse swap, so an entry of either side yields both.
                                if (!globalUserControl.mCommon.dict_optionDatas_call.ContainsKey(strikePriceTemp))
                                {
                                    string Symbol_Call = symbol.Replace(".P.", ".C.");

                                    OptionData od1 = new OptionData(Symbol_Call, strikePriceTemp, globalUserControl);
                                    OptionData od1_1 = new OptionData(Symbol_Call, strikePriceTemp, globalUserControl);
                                    globalUserControl.mCommon.dict_optionDatas_call[strikePriceTemp] = od1;
                                    globalUserControl.mCommon.dict_optionDatas_call_tempkeep[strikePriceTemp] = od1_1;
                                    dict_optionDatas_call[strikePriceTemp] = od1;
                                }
                                if (!globalUserControl.mCommon.dict_optionDatas_put.ContainsKey(strikePriceTemp))
                                {
                                    string Symbol_put = symbol.Replace(".C.", ".P.");

                                    OptionData od2 = new OptionData(Symbol_put, strikePriceTemp, globalUserControl);
                                    OptionData od2_1 = new OptionData(Symbol_put, strikePriceTemp, globalUserControl);
                                    globalUserControl.mCommon.dict_optionDatas_put[strikePriceTemp] = od2;
                                    globalUserControl.mCommon.dict_optionDatas_put_tempkeep[strikePriceTemp] = od2_1;
                                    dict_optionDatas_put[strikePriceTemp] = od2;
                                }
                                if (!globalUserControl.mCommon.dict_optionDatas_com.ContainsKey(strikePriceTemp))
                                {
                                    string Symbol_C = symbol;

                                    CombineData od3 = new CombineData(Symbol_C, strikePriceTemp, globalUserControl, globalUserControl.TQuoteControl.fontsize);
                                    CombineData od4 = new CombineData(Symbol_C, strikePriceTemp, globalUserControl, globalUserControl.TQuoteControl.fontsize);
                                    globalUserControl.mCommon.dict_optionDatas_com[strikePriceTemp] = od3;
                                    globalUserControl.mCommon.dict_optionDatas_com_tempkeep[strikePriceTemp] = od4;
                                    dict_optionDatas_com[strikePriceTemp] = od3;
                                }
                                // When the entry's own symbol is not yet subscribed, its put form,
                                // its call form and its future are added, skipping any already
                                // present. The future is built from segments 0, 2 and 3 with 'F'
                                // in place of segment 1, and TX1, TX2, TX4 or TX5 in segment 3
                                // become TXO; for example, 'A.O.B.TX4.x' gives 'A.F.B.TXO'.
                                // currentSymbol is set to each future that gets added.
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(symbol))
                                {
                                    string symbol_call = symbol.Replace(".C.", ".P.");
                                    if (!globalUserControl.mCommon.list_sub_symbols.Contains(symbol_call))
                                    {
                                        globalUserControl.mCommon.list_sub_symbols.Add(symbol_call);
                                    }
                                    string symbol_put = symbol.Replace(".P.", ".C.");
                                    if (!globalUserControl.mCommon.list_sub_symbols.Contains(symbol_put))
                                    {
                                        globalUserControl.mCommon.list_sub_symbols.Add(symbol_put);
                                    }
                                    string[] vars = symbol.Split('.');
                                    if (vars[3].Equals("TX1") || vars[3].Equals("TX2") || vars[3].Equals("TX4") || vars[3].Equals("TX5"))
                                    {
                                        vars[3] = "TXO";
                                    }
                                    string symbol_future = vars[0] + ".F." + vars[2] + "." + vars[3];
                                    if (!globalUserControl.mCommon.list_sub_symbols.Contains(symbol_future))
                                    {
                                        globalUserControl.mCommon.currentSymbol = symbol_future;
                                        globalUserControl.mCommon.list_sub_symbols.Add(symbol_future);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }

                    // A visible control subscribes to quotes and greeks for every listed symbol,
                    // starting one new thread per symbol from a parallel loop. A hidden control
                    // only appends the symbols to the container's list_UnLoadSymbol.
                    if (IsVisible)
                    {
                        Parallel.ForEach(globalUserControl.mCommon.list_sub_symbols, symbol =>
                        {
                            var th = new Thread(new ThreadStart(() =>
                             {
                                 Quote.SubSymbol(globalUserControl.QuoteAPI, 1, symbol);
                                 Quote.SubGreeks(globalUserControl.QuoteAPI, symbol, "");
                             }));
                            th.Start();
                        });
                    }
                    else
                    {
                        foreach (string symbol in globalUserControl.mCommon.list_sub_symbols)
                        {
                            globalUserControl.list_UnLoadSymbol.Add(symbol);
                        }
                    }
                    // Sorting puts the strike keys in ascending order, which fixes the row index
                    // each strike takes in the shared collections below.
                    globalUserControl.mCommon.list_price.Sort();



                    // When the shared collections hold more rows than there are keys now, the
                    // surplus is removed from the front. For example, 30 price rows against 25
                    // keys removes the first 5 price, call and put rows, and disposes the timers
                    // of each removed call and put row.
                    if (globalUserControl.mCommon.list_price.Count > 0 && globalUserControl.mCommon.priceDatas.Count > globalUserControl.mCommon.list_price.Count)
                    {
                        int num2 = globalUserControl.mCommon.priceDatas.Count - globalUserControl.mCommon.list_price.Count;
                        for (int n = 0; n < num2; n++)
                        {
                            globalUserControl.mCommon.priceDatas.RemoveAt(0);
                            globalUserControl.mCommon.optionDatasCall[0].DisposeAllTimer();
                            globalUserControl.mCommon.optionDatasCall.RemoveAt(0);
                            globalUserControl.mCommon.optionDatasPut[0].DisposeAllTimer();
                            globalUserControl.mCommon.optionDatasPut.RemoveAt(0);
                        }
                    }


                    // priceData_union becomes the row to centre on: the first key equal to the
                    // underlying price, or else the lower key of the first pair that brackets it.
                    // With keys 90, 95, 100, 105 and a price of 97, it is the 95 row, and
                    // isScrollIntoView is set. The last key is never checked as a candidate.
                    PriceData priceData_union = null;
                    foreach (decimal temp1 in globalUserControl.mCommon.list_price)
                    {
                        // IndexOf gives the row position. For a key present more than once, it
                        // returns the first position on every pass.
                        int index = globalUserControl.mCommon.list_price.IndexOf(temp1);

                        if (index < globalUserControl.mCommon.list_price.Count - 1 && priceData_union == null)
                        {
                            decimal p1 = globalUserControl.mCommon.list_price[index];
                            decimal p2 = globalUserControl.mCommon.list_price[index + 1];
                            if (p1 == globalUserControl.mCommon.target_price_underlying)
                            {
                                priceData_union = globalUserControl.mCommon.dict_priceDatas[p1];
                            }
                            else if (p1 < globalUserControl.mCommon.target_price_underlying && p2 > globalUserControl.mCommon.target_price_underlying)
                            {
                                priceData_union = globalUserControl.mCommon.dict_priceDatas[p1];
                                globalUserControl.mCommon.isScrollIntoView = true; //setoptiondata執行完後需捲動到priceData_union的位置已置中
                            }
                        }

                        PriceData data = null;
                        if (dict_priceDatas.TryGetValue(temp1, out data))
                        {
                            // A price row is placed only when no row with the same PriceString
                            // exists yet. It is appended when the index is past the end and
                            // otherwise written over the row at that index. Call, put and combined
                            // rows follow the same rule but check with Contains on the row itself
                            // rather than on the price text.
                            if (!globalUserControl.mCommon.priceDatas.Any(x => x.PriceString == data.PriceString))
                            {
                                if (globalUserControl.mCommon.priceDatas.Count - 1 < index)
                                {
                                    globalUserControl.mCommon.priceDatas.Add(data);
                                }
                                else
                                {
                                    globalUserControl.mCommon.priceDatas[index] = data;
                                }
                            }
                        }

                        OptionData data1 = null;
                        if (dict_optionDatas_call.TryGetValue(temp1, out data1))
                        {
                            if (!globalUserControl.mCommon.optionDatasCall.Contains(data1))
                            {
                                if (globalUserControl.mCommon.optionDatasCall.Count - 1 < index)
                                {
                                    globalUserControl.mCommon.optionDatasCall.Add(data1);
                                }
                                else
                                {
                                    globalUserControl.mCommon.optionDatasCall[index] = data1;
                                }
                            }
                        }

                        OptionData data2 = null;
                        if (dict_optionDatas_put.TryGetValue(temp1, out data2))
                        {
                            if (!globalUserControl.mCommon.optionDatasPut.Contains(data2))
                            {
                                if (globalUserControl.mCommon.optionDatasPut.Count - 1 < index)
                                {
                                    globalUserControl.mCommon.optionDatasPut.Add(data2);
                                }
                                else
                                {
                                    globalUserControl.mCommon.optionDatasPut[index] = data2;
                                }
                            }
                        }

                        CombineData data3 = null;
                        if (dict_optionDatas_com.TryGetValue(temp1, out data3))
                        {
                            if (!globalUserControl.mCommon.optionDatasCom.Contains(data3))
                            {
                                if (globalUserControl.mCommon.optionDatasCom.Count - 1 < index)
                                {
                                    globalUserControl.mCommon.optionDatasCom.Add(data3);
                                }
                                else
                                {
                                    globalUserControl.mCommon.optionDatasCom[index] = data3;
                                }
                            }
                        }
                    }

                    // The loading overlay that GetSymbolClassification showed is hidden once the
                    // rows are placed, before the at-the-money marking and the strike list
                    // message.
                    globalUserControl.TQuoteControl.border_loading.Visibility = System.Windows.Visibility.Collapsed;

                    globalUserControl.TQuoteControl.SetATM();

                    Func.SendMessage(this, Define.MessageType.UI, globalUserControl.mCommon.list_price, "OptionTrader_ChangeStrikePrices");

                    // Expiry dates are looked up only for a call list (m_param5 'CALL'). The
                    // lookup runs on a new thread, works from a copy of the subscription list, and
                    // stops at once when not connected.
                    if (m_param5.ToUpper().Equals("CALL"))
                    {
                        List<string> list_symbol = globalUserControl.mCommon.list_sub_symbols.ToList();
                        if (list_symbol.Count > 0)
                        {
                            var th = new Thread(new ThreadStart(() =>
                            {
                                try
                                {
                                    if (!Beconnect) return;
                                    string EndDate = "";
                                    string EndDate_RawData = Util.GetExpirationDate(list_symbol[list_symbol.Count / 2]);
                                    try
                                    {
                                        if (EndDate_RawData.Length >= 8)
                                        {
                                            // Characters 2–3, 4–5 and 6–7 of the raw text are
                                            // joined with '/', taken from the middle symbol of the
                                            // copy. For an eight-digit year-month-day text this
                                            // drops the century, which the '20' prefix below
                                            // restores. Shorter raw text is kept as it is, and no
                                            // header update is sent.
                                            EndDate = EndDate_RawData.Substring(2, 2) + "/" + EndDate_RawData.Substring(4, 2) + "/" + EndDate_RawData.Substring(6, 2);

                                            // Only a changed expiry updates end_date_option and
                                            // its day count and sends
                                            // OptionTrader_ChangeHeaderEndDate. The count uses the
                                            // same server-adjusted date as OnServerTimeDiff.
                                            if (globalUserControl.mCommon.end_date_option != EndDate)
                                            {
                                                globalUserControl.mCommon.end_date_option = EndDate;

                                                DateTime today;
                                                DateTime date = System.DateTime.Now;
                                                date = date.AddSeconds(globalUserControl.mCommon.diff_servertime);
                                                today = Convert.ToDateTime(date.ToString("yyyy/MM/dd"));
                                                System.DateTime enddate = Convert.ToDateTime("20" + EndDate);
                                                globalUserControl.mCommon.left_day_option = enddate.Subtract(today).Days;

                                                Func.SendMessage(this, Define.MessageType.UI, EndDate, "OptionTrader_ChangeHeaderEndDate");
                                            }
                                        }
                                        else
                                        {
                                            EndDate = EndDate_RawData;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // If parsing fails, the option expiry is blanked and its
                                        // count set to zero. The header still receives whatever
                                        // EndDate was built before the failure.
                                        globalUserControl.mCommon.end_date_option = "";
                                        globalUserControl.mCommon.left_day_option = 0;
                                        Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                                        Func.SystemLogger(Define.LogStatus.FAIL, this, "Symbol=" + list_symbol[0] + " EndDate=" + EndDate_RawData);
                                        Func.SendMessage(this, Define.MessageType.UI, EndDate, "OptionTrader_ChangeHeaderEndDate");
                                    }
                                    // Next, each symbol's own expiry is written to its put row, or
                                    // to its call row when no put row matches. It is stored in the
                                    // same shortened form and as a day count followed by the
                                    // localized 'Day' text. A failure for one symbol blanks the
                                    // shared option expiry but does not stop the others.
                                    Parallel.ForEach(list_symbol, symbol =>
                                    {
                                        try
                                        {
                                            string symbol_EndDate_RawData = Util.GetExpirationDate(symbol);
                                            string diff_day = "";
                                            try
                                            {
                                                if (symbol_EndDate_RawData.Length >= 8)
                                                {
                                                    string symbol_EndDate = symbol_EndDate_RawData.Substring(2, 2) + "/" + symbol_EndDate_RawData.Substring(4, 2) + "/" + symbol_EndDate_RawData.Substring(6, 2);

                                                    DateTime today;
                                                    DateTime date = System.DateTime.Now;
                                                    date = date.AddSeconds(globalUserControl.mCommon.diff_servertime);
                                                    today = Convert.ToDateTime(date.ToString("yyyy/MM/dd"));
                                                    System.DateTime enddate = Convert.ToDateTime("20" + symbol_EndDate);
                                                    diff_day = enddate.Subtract(today).Days.ToString() + Func.GetResource(@"OptionTrader.OptionTQuote", @"Day").ToString();

                                                    OptionData od = globalUserControl.mCommon.optionDatasPut.FirstOrDefault(x => x.Symbol == symbol);
                                                    if (od == null)
                                                    {
                                                        od = globalUserControl.mCommon.optionDatasCall.FirstOrDefault(x => x.Symbol == symbol);
                                                    }

                                                    if (od != null)
                                                    {
                                                        od.EndDate = symbol_EndDate;
                                                        od.EndDateString = diff_day;
                                                    }
                                                }
                                            }
                                            catch (Exception e)
                                            {
                                                globalUserControl.mCommon.end_date_option = "";
                                                globalUserControl.mCommon.left_day_option = 0;
                                                Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                                                Func.SystemLogger(Define.LogStatus.FAIL, this, "Symbol=" + symbol + " EndDate=" + symbol_EndDate_RawData);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                                        }
                                    });
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }));
                            th.Start();
                        }
                    }


                    globalUserControl.mCommon.list_price.Sort();

                    // The grids were detached in GetSymbolClassification and are bound again to
                    // the container's views only after the rows are in place.
                    globalUserControl.TQuoteControl.dataGrid_Price.ItemsSource = globalUserControl.TQuoteControl.view1;
                    globalUserControl.TQuoteControl.dataGrid_Call.ItemsSource = globalUserControl.TQuoteControl.view2;
                    globalUserControl.TQuoteControl.dataGrid_Put.ItemsSource = globalUserControl.TQuoteControl.view3;
                    globalUserControl.TQuoteControl.dataGrid_Com.ItemsSource = globalUserControl.TQuoteControl.view4;

                    if (priceData_union != null)
                    {
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(priceData_union);
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(priceData_union);
                    }
                    else
                    {
                        // With no bracketing row, the middle key is used; with four keys it is the
                        // one at index 2. An empty key list makes this lookup throw, which the
                        // outer catch logs, and the steps after it are skipped.
                        decimal tempatm = globalUserControl.mCommon.list_price[globalUserControl.mCommon.list_price.Count / 2];
                        priceData_union = globalUserControl.mCommon.dict_priceDatas[tempatm];
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(priceData_union);
                        globalUserControl.TQuoteControl.dataGrid_Price.ScrollToCenterOfView(priceData_union);
                    }
                    // The high and low prices come from the values stored in the target quote
                    // control. OrderManager_UpdatePosition is then sent at ContextIdle priority.
                    globalUserControl.TQuoteControl.SetHighLowPrice(globalUserControl.TargetQuoteControl.m_high, globalUserControl.TargetQuoteControl.m_low);

                    Func.SendMessage(this, Define.MessageType.UI, null, DispatcherPriority.ContextIdle, "OrderManager_UpdatePosition");

                    // Raises needClearOrderDatas again after a refresh held it false.
                    if (needClearOrderDatas == false)
                    {
                        needClearOrderDatas = true;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        /// <summary>
        /// m_s holds the last option list loaded, as 'symbol,label' entries separated by '|'.
        /// GetSymbolClassification compares new results against it to skip reloading an identical
        /// list, and SetUnderlying and SetOptionData read it.
        /// </summary>
        private string m_s = "";
        /// <summary>
        /// m_param5 holds 'CALL' or 'PUT', taken from the last argument of the query that loaded
        /// the current list. SetOptionData looks up expiries only when it is 'CALL'.
        /// </summary>
        private string m_param5 = "";
        /// <summary>
        /// Builds a label from the displayed texts, not the tags, of the exchange, product and
        /// month boxes. Group and second group are added only when they have text, giving for
        /// example 'E.P.M.G'. The order box is then opened with that label. The button is hidden in
        /// the constructor.
        /// </summary>
        private void ComplexButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string OptionGroupLable = globalUserControl.OptionSelectorControl.combobox_exchange.Text + "." + globalUserControl.OptionSelectorControl.combobox_product.Text + "." + globalUserControl.OptionSelectorControl.combobox_month.Text;
                if (globalUserControl.OptionSelectorControl.combobox_group.Text != "")
                {
                    OptionGroupLable += "." + globalUserControl.OptionSelectorControl.combobox_group.Text;
                }
                if (globalUserControl.OptionSelectorControl.combobox_group2.Text != "")
                {
                    OptionGroupLable += "." + globalUserControl.OptionSelectorControl.combobox_group2.Text;
                }
                BraroVan.MainOrderBoxControl.ShowOrderBoxOPT2(0, OptionGroupLable, "", "", "", "", 0, 0, "", "", "", "", "", "", 1, "", globalUserControl, globalUserControl.m_sMyLayoutName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the same classification query as GetSymbolClassification, with the same logging but
        /// no UI or state changes. It returns the result text only when the last argument is 'CALL'
        /// in any case. It returns null for 'PUT', an empty last argument, any other value, no
        /// connection, or an exception.
        /// </summary>
        private string OnlyGetSymbolClassification(string param1, string param2, string param3, string param4, string param5)
        {
            try
            {
                if(param5.ToUpper().Equals("PUT"))
                {
                    return null; 
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] start");
                if (!Beconnect) return null;
                string s1 = globalUserControl.QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                if (param5 == "")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s1);
                }
                else
                {
                    if (s1 != "")
                    {
                        string[] ss = s1.Split('|');
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " count=" + ss.Length);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s1);
                    }
                }

                if (param5 != "")
                {
                    if (param5.ToUpper().Equals("CALL"))
                    {
                        return s1;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Central query step. The first empty argument picks the level: an empty exchange fills
        /// the exchange box, an empty product the product box, an empty month the month box, and an
        /// empty last argument the group box. A non-empty last argument returns either an option
        /// list, recognised by a 'TC.O.' prefix, which replaces the loaded chain, or sub-entries,
        /// which are handled according to how many dot segments the argument has.
        /// </summary>
        private void GetSymbolClassification(string param1, string param2, string param3, string param4, string param5, bool reflashtquote = true)
        {
            try
            {
                // Only an exact 'PUT' in any case is skipped here. A grouped argument such as
                // 'G.PUT' still runs.
                if (param5.ToUpper().Equals("PUT"))
                {
                    return;
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] start");
                // Nothing is queried while the connection flag is false.
                if (!Beconnect) return;
                string s1 = globalUserControl.QuoteAPI.GetSymbolClassifications(param1, param2, param3, param4, param5);
                if (param5 == "")
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s1);
                }
                else
                {
                    if (s1 != "")
                    {
                        string[] ss = s1.Split('|');
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " count=" + ss.Length);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] " + param1 + "," + param2 + "," + param3 + "," + param4 + "," + param5 + " result=" + s1);
                    }
                }

                if (param5 != "")
                {
                    if (s1.StartsWith("TC.O."))
                    {
                        // An identical list, or GetDataING being set, ends the step without
                        // touching the current rows or subscriptions. A refresh that returns the
                        // same list therefore leaves the display as it is.
                        if (m_s.Equals(s1) || GetDataING)
                        {
                            return;
                        }
                        else
                        {
                            // Showing the loading overlay is queued on the dispatcher, and
                            // SetOptionData hides it again once the rows are in place.
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                            {
                                try
                                {
                                    globalUserControl.TQuoteControl.border_loading.Visibility = System.Windows.Visibility.Visible;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));

                            // The old subscription list is copied before it is cleared below, so
                            // the background unsubscribe still sees every symbol.
                            List<string> list_unsub = globalUserControl.mCommon.list_sub_symbols.ToList();

                            globalUserControl.TargetQuoteControl.UnSubFuture();
                            globalUserControl.TargetQuoteControl.UnSubUnderlying();
                            globalUserControl.mCommon.target.LookUpName = "";
                            globalUserControl.mCommon.target.LookUpName_Future = "";
                            globalUserControl.mCommon.target.LookUpName_Underlying = "";
                            globalUserControl.mCommon.target.BidAskVisibility_Underlying = Visibility.Collapsed;

                            var th = new Thread(new ThreadStart(() =>
                                {
                                    try
                                    {
                                        globalUserControl.TQuoteControl.UnSubQuote(list_unsub);
                                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetData] UnSubQuote list_unsub.Count=" + list_unsub.Count);
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                }));
                            th.Start();

                            // Shared state is reset before the new list is stored: subscriptions,
                            // currentSymbol, the group status and mCommon's data. The four grids
                            // stay detached until SetOptionData binds them again.
                            globalUserControl.mCommon.list_sub_symbols.Clear();
                            globalUserControl.mCommon.currentSymbol = "";
                            globalUserControl.mCommon.currentGroupStatus = -1;

                            globalUserControl.mCommon.ClearData();

                            globalUserControl.TQuoteControl.dataGrid_Price.ItemsSource = null;
                            globalUserControl.TQuoteControl.dataGrid_Call.ItemsSource = null;
                            globalUserControl.TQuoteControl.dataGrid_Put.ItemsSource = null;
                            globalUserControl.TQuoteControl.dataGrid_Com.ItemsSource = null;

                            // The statistics group name is the first four dot segments of the
                            // result; for example, 'TC.O.X.Y.rest' gives 'TC.O.X.Y'.
                            string gname = s1.Split('.')[0] + "." + s1.Split('.')[1] + "." + s1.Split('.')[2] + "." + s1.Split('.')[3];
                            if (string.IsNullOrEmpty(m_WidgetStatisticsSymbol) || !m_WidgetStatisticsSymbol.Equals(gname))
                            {
                                m_WidgetStatisticsSymbol = gname;
                                Func.SystemLogger(Define.LogStatus.OPERATION, this, "[DockTrader_WidgetStatistics]" + gname);
                                Func.SendMessage(this, Define.MessageType.UI, gname, "DockTrader_WidgetStatistics");
                            }


                            // Storing the list here, before SetUnderlying, makes it the list that
                            // both the underlying thread and SetOptionData read.
                            m_s = s1;

                            // The five remembered tags are handed to the container as
                            // 'exchange,product,month,group,group2', the form
                            // OptionSelector_Loaded splits back into the Select fields.
                            string xx = SelectExchange + "," + SelectProduct + "," + SelectMonth + "," + SelectGroup + "," + SelectGroup2;
                            globalUserControl.SetGroupText(xx);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetSymbolClassification] strGrouptext=" + xx);

                            // m_param5 is set by substring match, so 'G.CALL' also counts as
                            // 'CALL'. An argument containing neither word leaves the previous
                            // value.
                            if (param5.ToUpper().Contains("CALL"))
                            {
                                m_param5 = "CALL";
                            }
                            else if (param5.ToUpper().Contains("PUT"))
                            {
                                m_param5 = "PUT";
                            }

                            SetUnderlying();
                        }
                    }
                    else
                    {
                        // A result without the 'TC.O.' prefix is a list of sub-entries, and the
                        // number of dot segments in the argument gives the level. One segment
                        // means a group whose entries fill the second-group box. Two segments mean
                        // 'group.group2', whose CALL and PUT entries are queried in turn.
                        string[] vars = param5.Split('.');

                        //商品代碼
                        if (vars.Count() == 1)
                        {
                            combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                            combobox_group2.Items.Clear();
                            {
                                string[] ss = s1.Split('|');
                                int selected1 = -1;
                                bool iscp = false;
                                for (int i = 0; i < ss.Length; i++)
                                {
                                    ComboBoxItem item = new ComboBoxItem();
                                    ss[i].ToUpper();
                                    ss[i].ToUpper().Contains("CALL");
                                    // An entry mentioning CALL or PUT keeps the second-group box
                                    // collapsed, even though it is still filled. Setting its
                                    // selection below still fires the second-group handler, so the
                                    // 'group.item' query runs without the user seeing the box.
                                    if (ss[i].ToUpper().Contains("CALL") || ss[i].ToUpper().Contains("PUT"))
                                    {
                                        iscp = true;
                                    }
                                    item.Tag = ss[i].Split(',')[0];
                                    item.Content = ss[i].Split(',')[1];
                                    combobox_group2.Items.Add(item);
                                    if (selected1 < 0 && SelectGroup2 != "" && item.Tag.ToString().Equals(SelectGroup2))
                                    {
                                        selected1 = i;
                                    }
                                }
                                // A visible second group makes the month, group and second-group
                                // boxes share the row with a column span of 1 each.
                                if (combobox_group2.Items.Count > 0 && !iscp)
                                {
                                    combobox_month.SetValue(Grid.ColumnSpanProperty, 1);
                                    combobox_group.SetValue(Grid.ColumnSpanProperty, 1);
                                    combobox_group2.SetValue(Grid.ColumnSpanProperty, 1);
                                    combobox_group2.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    combobox_group2.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                // The handler is attached before the selection is set, so setting
                                // it fires the handler and continues the cascade. The remembered
                                // SelectGroup2 is preferred; otherwise the first item is selected.
                                combobox_group2.SelectionChanged += combobox_group2_SelectionChanged;
                                if (combobox_group2.Items.Count > 0)
                                {
                                    if (selected1 >= 0)
                                    {
                                        combobox_group2.SelectedIndex = selected1;
                                    }
                                    else
                                    {
                                        combobox_group2.SelectedIndex = 0;
                                    }
                                }
                            }
                        }
                        else if (vars.Count() == 2)
                        {
                            string[] ss = s1.Split('|');
                            foreach (var temps in ss)
                            {
                                string temps2 = temps.Split(',')[0];
                                // Entries are taken in order until the first one that is neither
                                // CALL nor PUT. Each CALL or PUT entry becomes a deeper query such
                                // as 'G.H.CALL' or 'G.H.PUT'; the PUT form passes the exact-'PUT'
                                // check and is queried as well.
                                if (!temps2.ToUpper().Equals("CALL") && !temps2.ToUpper().Equals("PUT"))
                                {
                                    break;
                                }
                                string st_temp = param5 + "." + temps2;
                                GetSymbolClassification(param1, param2, param3, param4, st_temp, reflashtquote);
                            }
                        }
                    }
                }
                else if (param5 == "")
                {
                    // An empty last argument with a non-empty result that is not an option list
                    // fills exactly one box, chosen by the first empty argument.
                    if (s1 != "" && !s1.StartsWith("TC.O."))
                    {
                        if (param2 == "")
                        {

                            // Exchange level. The handler is detached while the box is cleared and
                            // filled and attached again just before the selection is set, so only
                            // the final selection cascades. Each entry is 'tag,label': the tag
                            // goes into Tag and the label is shown.
                            combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                            combobox_exchange.Items.Clear();



                            string[] ss = s1.Split('|');
                            int selected = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = ss[i].Split(',')[0];
                                item.Content = ss[i].Split(',')[1];
                                combobox_exchange.Items.Add(item);

                                if (selected < 0 && SelectExchange != "" && item.Tag.ToString().Equals(SelectExchange))
                                {
                                    selected = i;
                                }
                            }

                            // Selection priority: the remembered SelectExchange, then
                            // DefaultExchange, then the first item. When the remembered exchange
                            // is missing and a default is configured, the remembered exchange,
                            // product and month are cleared first, whether or not the default is
                            // found. For example, with 'X' remembered but absent and default 'Y'
                            // present, 'Y' is selected and product and month start fresh.
                            if (selected < 0 && DefaultExchange != "")
                            {
                                SelectExchange = "";
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach (ComboBoxItem item in combobox_exchange.Items)
                                {
                                    if (item.Tag.ToString().Equals(DefaultExchange))
                                    {
                                        selected = combobox_exchange.Items.IndexOf(item);
                                        break;
                                    }
                                }
                            }

                            combobox_exchange.SelectionChanged += combobox_exchange_SelectionChanged;
                            if (combobox_exchange.Items.Count > 0)
                            {
                                if (selected >= 0)
                                {
                                    combobox_exchange.SelectedIndex = selected;
                                }
                                else
                                {
                                    combobox_exchange.SelectedIndex = 0;
                                }
                            }
                        }
                        else if (param3 == "")
                        {
                            // Product level, filled like the exchange level but with one more
                            // step. The order is the remembered SelectProduct, then the product
                            // dict_exchange holds for the selected exchange, then DefaultProduct,
                            // then the first item.
                            combobox_product.Items.Clear();
                            string[] ss = s1.Split('|');
                            int selected = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = ss[i].Split(',')[0];
                                item.Content = ss[i].Split(',')[1];
                                combobox_product.Items.Add(item);
                                // A remembered SelectProduct that is not in the list does not fall
                                // back to dict_exchange; it goes straight to DefaultProduct or the
                                // first item. The dict_exchange step reads the exchange box's
                                // selected item, which the cascade set before products were
                                // requested.
                                if (selected < 0)
                                {
                                    if (SelectProduct != "")
                                    {
                                        if (item.Tag.ToString().Equals(SelectProduct))
                                        {
                                            selected = i;
                                        }
                                    }
                                    else
                                    {
                                        ComboBoxItem selectedExchange = combobox_exchange.SelectedItem as ComboBoxItem;
                                        if (dict_exchange.ContainsKey(selectedExchange.Tag.ToString()))
                                        {
                                            string temp = selectedExchange.Tag.ToString();
                                            if (item.Tag.ToString().Equals(dict_exchange[temp]))
                                            {
                                                selected = i;
                                            }
                                        }
                                    }
                                }
                            }
                            // Falling back to DefaultProduct clears the remembered product and
                            // month, so the month level then uses dict_product or DefaultMonth.
                            if (selected < 0 && DefaultProduct != "")
                            {
                                SelectProduct = "";
                                SelectMonth = "";
                                foreach (ComboBoxItem item in combobox_product.Items)
                                {
                                    if (item.Tag.ToString().Equals(DefaultProduct))
                                    {
                                        selected = combobox_product.Items.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                            combobox_product.SelectionChanged += combobox_product_SelectionChanged;
                            if (combobox_product.Items.Count > 0)
                            {
                                if (selected >= 0)
                                {
                                    combobox_product.SelectedIndex = selected;
                                }
                                else
                                {
                                    combobox_product.SelectedIndex = 0;
                                }
                                combobox_product.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                combobox_product.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else if (param4 == "")
                        {
                            // Month level, using the same preference order with dict_product keyed
                            // by the selected product and DefaultMonth. When months exist, the
                            // month box spans three columns until group levels narrow it.
                            combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                            combobox_month.Items.Clear();
                            string[] ss = s1.Split('|');
                            int selected = -1;
                            for (int i = 0; i < ss.Length; i++)
                            {
                                ComboBoxItem item = new ComboBoxItem();
                                item.Tag = ss[i].Split(',')[0];
                                item.Content = ss[i].Split(',')[1];
                                combobox_month.Items.Add(item);

                                ComboBoxItem months = new ComboBoxItem();
                                months.Tag = ss[i].Split(',')[0];
                                months.Content = ss[i].Split(',')[1];
                                if (selected < 0)
                                {
                                    if (SelectMonth != "")
                                    {
                                        if (item.Tag.ToString().Equals(SelectMonth))
                                        {
                                            selected = i;
                                        }
                                    }
                                    else
                                    {
                                        ComboBoxItem selectedProduct = combobox_product.SelectedItem as ComboBoxItem;
                                        if (dict_product.ContainsKey(selectedProduct.Tag.ToString()))
                                        {
                                            string temp = selectedProduct.Tag.ToString();
                                            if (item.Tag.ToString().Equals(dict_product[temp]))
                                            {
                                                selected = i;
                                            }
                                        }
                                    }
                                }
                            }
                            if (selected < 0 && DefaultMonth != "")
                            {
                                SelectMonth = "";
                                foreach (ComboBoxItem item in combobox_month.Items)
                                {
                                    if (item.Tag.ToString().Equals(DefaultMonth))
                                    {
                                        selected = combobox_month.Items.IndexOf(item);
                                        break;
                                    }
                                }
                            }
                            if (combobox_month.Items.Count > 0)
                            {
                                combobox_month.SetValue(Grid.ColumnSpanProperty, 3);
                            }
                            combobox_month.SelectionChanged += combobox_month_SelectionChanged;
                            if (combobox_month.Items.Count > 0)
                            {
                                if (selected >= 0)
                                {
                                    combobox_month.SelectedIndex = selected;
                                }
                                else
                                {
                                    combobox_month.SelectedIndex = 0;
                                }
                                combobox_month.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                combobox_month.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else if (param5 == "")
                        {
                            // Group level, filled only while Isfirst is true. Entries tagged CALL
                            // or PUT are not shown; each is queried at once as the last argument.
                            // A month without groups therefore loads its option list straight from
                            // here, while the PUT query returns immediately.
                            if (Isfirst)
                            {
                                combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                                combobox_group.Items.Clear();
                                int selected = -1;

                                string[] ss = s1.Split('|');
                                for (int i = 0; i < ss.Length; i++)
                                {
                                    string temp = ss[i].Split(',')[0];
                                    if (temp.ToUpper().Equals("CALL") || temp.ToUpper().Equals("PUT"))
                                    {
                                        GetSymbolClassification(param1, param2, param3, param4, temp, reflashtquote);
                                        continue;
                                    }

                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Tag = ss[i].Split(',')[0];
                                    item.Content = ss[i].Split(',')[1];
                                    combobox_group.Items.Add(item);
                                    ComboBoxItem months = new ComboBoxItem();
                                    months.Tag = ss[i].Split(',')[0];
                                    months.Content = ss[i].Split(',')[1];

                                    // Group preference: the remembered SelectGroup, then the value
                                    // dict_month holds for the selected month, then the first
                                    // item. There is no configured default group.
                                    if (selected < 0)
                                    {
                                        if (SelectGroup != "")
                                        {
                                            if (item.Tag.ToString().Equals(SelectGroup))
                                            {
                                                selected = i;
                                            }
                                        }
                                        else
                                        {
                                            ComboBoxItem selectedMonth = combobox_month.SelectedItem as ComboBoxItem;
                                            if (dict_month.ContainsKey(selectedMonth.Tag.ToString()))
                                            {
                                                string temp2 = selectedMonth.Tag.ToString();
                                                if (item.Tag.ToString().Equals(dict_month[temp2]))
                                                {
                                                    selected = i;
                                                }
                                            }
                                        }
                                    }
                                }

                                // When groups are present, the month box spans one column and the
                                // group box two. A visible second group later narrows all three to
                                // one.
                                if (combobox_group.Items.Count > 0)
                                {
                                    combobox_month.SetValue(Grid.ColumnSpanProperty, 1);
                                    combobox_group.SetValue(Grid.ColumnSpanProperty, 2);
                                }
                                combobox_group.SelectionChanged += combobox_group_SelectionChanged;
                                if (combobox_group.Items.Count > 0)
                                {
                                    if (selected >= 0)
                                    {
                                        combobox_group.SelectedIndex = selected;
                                    }
                                    else
                                    {
                                        combobox_group.SelectedIndex = 0;
                                    }
                                    combobox_group.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    combobox_group.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        else if (param5 != "")
                        {
                            Isfirst = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Public flag, lowered to false while the refresh handlers rebuild the chain. It is raised
        /// again after their GetData call returns and at the end of SetOptionData.
        /// </summary>
        public bool needClearOrderDatas = true;

        /// <summary>
        /// Reacts to a change in the service's classifications. It clears the container's unload
        /// lists at once. Then, on the dispatcher at Background priority and only when DefaultKey
        /// is set, it empties all five boxes with their handlers detached and calls GetData. With
        /// every box empty, GetData queries the root key alone, so the exchange list is refilled
        /// and the remembered Select fields steer the cascade back down the same path. If the final
        /// list is unchanged, the current rows stay.
        /// </summary>
        public void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate]");

            // These lists are cleared on the calling thread, before the dispatcher item runs.
            globalUserControl.list_UnLoadSymbol.Clear();
            globalUserControl.list_UnLoadSymbol2.Clear();

            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    if (DefaultKey != "")
                    {
                        needClearOrderDatas = false;
                        combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                        combobox_exchange.Items.Clear();
                        combobox_product.SelectionChanged -= combobox_product_SelectionChanged;
                        combobox_product.Items.Clear();
                        combobox_month.SelectionChanged -= combobox_month_SelectionChanged;
                        combobox_month.Items.Clear();
                        combobox_group.SelectionChanged -= combobox_group_SelectionChanged;
                        combobox_group.Items.Clear();
                        combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                        combobox_group2.Items.Clear();


                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "OptionTWDefaultKey = " + DefaultKey);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultExchange = " + DefaultExchange);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultProduct = " + DefaultProduct);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "DefaultMonth = " + DefaultMonth);

                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectExchange = " + SelectExchange);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectProduct = " + SelectProduct);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "SelectMonth = " + SelectMonth);


                        // The result is written to the log beside m_s. The log thus shows the call
                        // list the remembered path returns now next to the list currently loaded.
                        string nextm_s = OnlyGetSymbolClassification(DefaultKey, SelectExchange, SelectProduct, SelectMonth, "Call");
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnSymbolClassificationsUpdate] GetData() nextm_s=" + nextm_s + " m_s=" + m_s);

                        GetData();
                        needClearOrderDatas = true;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
    }
}
