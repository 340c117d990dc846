/*
 * Manages the order box's quote side and its defaults for order entry. Connect either starts
 * ConnectQuote on a background thread or, with a connection already present, subscribes the topic
 * and calls subsymbol; it then refreshes the order-type matrix. subsymbol subscribes each symbol
 * once and works out how many days the contract has until expiry. It stores the result in
 * m_end_date and m_left_day. OnServerTimeDiff stores the clock offset that subsymbol reads, and it
 * recomputes the days left when the server date rolls over. The quote callbacks merge user-config
 * replies into the BreakRefMultiple, BreakRefPercent and TASPriceLimit dictionaries, and they
 * refresh the sliced and iceberg UI on the dispatcher.
 */
#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using Newtonsoft.Json;
using System.Collections.Generic;
using TCoreAPI;
using GarviRex;
using static I4Framework.Define;
using System.Threading;
using System.Linq;
using System;
using System.Diagnostics;
using System.Windows.Controls.Primitives;

#endregion

#pragma warning disable SYSLIB0014

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Decides whether the "Iceberg" entry of combobox_TimeInForce and its panels can be seen.
        /// When NewOrderBox_Jalrelor is "1", nothing is changed. When the global
        /// EnableSlicedSetting flag is "0", the entry and both panels are collapsed. Otherwise the
        /// Iceberg item stays visible only while orderData.RODVisibility is Visible and
        /// now_iceberg_enable is non-zero.
        /// </summary>
        private void ShowHideIceberg()
        {
            try
            {
                // 停用整個 Sliced 區塊
                if (NewOrderBox_Jalrelor != "1")
                {
                    // The default "1" means the sliced block stays enabled unless the stored value
                    // is exactly "0".
                    if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") == "0")
                    {
                        foreach (ComboBoxItem item in combobox_TimeInForce.Items)
                        {
                            if (item.Tag.ToString() == "Iceberg")
                            {
                                stackPanel_Variance.Visibility = Visibility.Collapsed;
                                item.Visibility = Visibility.Collapsed;
                                if (combobox_TimeInForce.SelectedItem == item)
                                {
                                    // If the hidden Iceberg item was the current selection, the
                                    // combo moves to index 0, so it never keeps a selection the
                                    // user cannot see.
                                    combobox_TimeInForce.SelectedIndex = 0;
                                }
                            }
                        }
                        stackPanel_iceberg.Visibility = Visibility.Collapsed;
                        stackPanel_Variance.Visibility = Visibility.Collapsed;
                        return;
                    }
                    // This branch only ever shows stackPanel_iceberg. If nowenable is not 1, the
                    // panel keeps whatever visibility it already had.
                    if (nowenable == 1)
                    {
                        stackPanel_iceberg.Visibility = Visibility.Visible;
                    }

                    // The Iceberg time-in-force is offered only while the ROD option is visible.
                    // When it is not, the else-branch below collapses it in the same way as the
                    // disabled case.
                    if (this.orderData.RODVisibility == Visibility.Visible)
                    {
                        if (now_iceberg_enable == 0)
                        {
                            foreach (ComboBoxItem item in this.combobox_TimeInForce.Items)
                            {
                                if (item.Tag.ToString() == "Iceberg")
                                {
                                    stackPanel_Variance.Visibility = Visibility.Collapsed;
                                    item.Visibility = Visibility.Collapsed;
                                    if (this.combobox_TimeInForce.SelectedItem == item)
                                    {
                                        this.combobox_TimeInForce.SelectedIndex = 0;
                                    }
                                }
                            }
                        }
                        else
                        {
                            foreach (ComboBoxItem item in this.combobox_TimeInForce.Items)
                            {
                                if (item.Tag.ToString() == "Iceberg")
                                {
                                    // Showing the item does not reveal stackPanel_Variance.
                                    // QuoteAPI_OnSetTopic shows that panel only once Iceberg is
                                    // actually selected.
                                    item.Visibility = Visibility.Visible;
                                }

                            }
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem item in this.combobox_TimeInForce.Items)
                        {
                            if (item.Tag.ToString() == "Iceberg")
                            {
                                stackPanel_Variance.Visibility = Visibility.Collapsed;
                                item.Visibility = Visibility.Collapsed;
                                if (this.combobox_TimeInForce.SelectedItem == item)
                                {
                                    this.combobox_TimeInForce.SelectedIndex = 0;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception, for example from calling ToString on a null Tag, is logged and
                // swallowed. Any visibility changes made before it stay in place.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Chooses default selections for combobox_PositionEffect and combobox_OrderType;
        /// time-in-force is not touched here. m_type 1 is the stock path and m_type 2 the coverage
        /// path, and any other m_type changes nothing. In both paths the order-type tag is derived
        /// from m_OrderTypeSelect and the keys of dict_orderTypeMatrix. The chosen tag is then
        /// picked only if its item is visible.
        /// </summary>
        private void SetOrderTypeAndTimeInForce()
        {
            try
            {
                Func.SystemLogger(LogStatus.Debug, this, "[SetOrderTypeAndTimeInForce] m_type=" + m_type + " m_covered=" + m_covered);

                if (m_type == 1)
                {
                    // Items[0] and Items[2] are read by fixed position, so the combo must hold at
                    // least three items. With fewer, the indexer throws, and the catch at the end
                    // logs the error and leaves the selection as it was.
                    ComboBoxItem item3 = this.combobox_PositionEffect.Items[2] as ComboBoxItem;
                    ComboBoxItem item1 = this.combobox_PositionEffect.Items[0] as ComboBoxItem;

                    if (item1.Visibility == Visibility.Visible)
                    {
                        this.combobox_PositionEffect.SelectedItem = item1;
                    }
                    else if (item3.Visibility == Visibility.Visible)
                    {
                        this.combobox_PositionEffect.SelectedItem = item3;
                    }
                    else
                    {
                        // 嘗試從可選的 PositionEffect 專案中選一個第一個可見的。
                        foreach (ComboBoxItem item in this.combobox_PositionEffect.Items)
                        {
                            if (item.Visibility == Visibility.Visible)
                            {
                                this.combobox_PositionEffect.SelectedItem = item;
                                break;
                            }
                        }
                    }

                    // The order-type selection is cleared first, so no stale choice survives if no
                    // item matches below.
                    this.combobox_OrderType.SelectedIndex = -1;
                    if (this.combobox_OrderType.Items.Count > 0)
                    {
                        // Maps m_OrderTypeSelect to an item Tag. 0 gives "2". 1 or 25 gives "11"
                        // when the matrix has a "JOIN" key, else "599". 2 gives "10" when it has
                        // "HIT", else "499". 3 gives "699". Any other value keeps "0". For
                        // example, a value of 2 with no "HIT" key gives "499".
                        string strTag = "0";
                        switch (m_OrderTypeSelect)
                        {
                            case 0:
                                strTag = "2"; break;
                            case 1:
                            case 25:
                                if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                {
                                    strTag = "599";
                                }
                                else
                                {
                                    strTag = "11";
                                }
                                break;
                            case 2:
                                if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                {
                                    strTag = "499";
                                }
                                else
                                {
                                    strTag = "10";
                                }
                                break;
                            case 3:
                                strTag = "699"; break;
                        }
                        Func.SystemLogger(LogStatus.Debug, this, "[SetOrderTypeAndTimeInForce] 0 strtag=" + strTag);

                        bool hasVisibleValue = false;
                        // An item is picked only when both its Tag and its visibility match. The
                        // ToList snapshot is iterated rather than the live ItemCollection.
                        foreach (ComboBoxItem tmp in this.combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (tmp.Tag.ToString() == strTag && tmp.Visibility == Visibility.Visible)
                            {
                                this.combobox_OrderType.SelectedItem = tmp; // 匹配的 index 可爲空
                                hasVisibleValue = true;
                                break;
                            }
                        }

                        // When nothing matches, this path falls back to index 0 even if that item
                        // is hidden. The m_type 2 path below searches for the first visible item
                        // instead.
                        if (!hasVisibleValue)
                        {
                            this.combobox_OrderType.SelectedIndex = 0;
                        }
                    }

                }
                else if (m_type == 2)
                {
                    // With coverage disabled, the method returns before touching either combo, so
                    // both keep their previous selections.
                    if (Func.GetAppGlobalPermanentData("EnableCoverage", "1") != "1")
                    {
                        return;
                    }

                    if (m_covered > 0)//庫存
                    {
                        // Fixed index 4 requires at least five items; the trailing comment notes
                        // this option is shown only when m_covered > 0. If the item is hidden, the
                        // position effect is left unchanged.
                        if ((this.combobox_PositionEffect.Items[4] as ComboBoxItem).Visibility == Visibility.Visible)
                        {
                            this.combobox_PositionEffect.SelectedIndex = 4; //期貨平倉(STF) ,選項顯示條件是m_covered > 0
                        }
                    }
                    else
                    {
                        if ((this.combobox_PositionEffect.Items[3] as ComboBoxItem).Visibility == Visibility.Visible)
                        {
                            this.combobox_PositionEffect.SelectedIndex = 3; //期貨開倉(OPF)
                        }
                    }

                    this.combobox_OrderType.SelectedIndex = -1;
                    if (this.combobox_OrderType.Items.Count > 0)
                    {
                        // The default here is "2", not the "0" used in the m_type 1 path, so an
                        // unmapped m_OrderTypeSelect aims at tag "2".
                        string strTag = "2";
                        switch (m_OrderTypeSelect)
                        {
                            case 0:
                                strTag = "2"; break;
                            case 1:
                            case 25:
                                if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                {
                                    strTag = "599";
                                }
                                else
                                {
                                    strTag = "11";
                                }
                                break;
                            case 2:
                                if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                {
                                    strTag = "499";
                                }
                                else
                                {
                                    strTag = "10";
                                }
                                break;
                            case 3:
                                strTag = "699"; break;
                        }
                        Func.SystemLogger(LogStatus.Debug, this, "[SetOrderTypeAndTimeInForce] 1 strtag=" + strTag);

                        bool hasVisibleValue = false;
                        foreach (ComboBoxItem tmp in this.combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                        {
                            if (tmp.Tag.ToString() == strTag && tmp.Visibility == Visibility.Visible)
                            {
                                this.combobox_OrderType.SelectedItem = tmp; // 匹配的 index 可爲空
                                hasVisibleValue = true;
                                break;
                            }
                        }

                        // 如果沒有找到可見的 OrderType，則嘗試從可選的 OrderType 專案中選一個第一個可見的。
                        if (!hasVisibleValue)
                        {
                            // If no item is visible at all, the selection stays at -1, as set
                            // above.
                            foreach (ComboBoxItem tmp in this.combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                            {
                                if (tmp.Visibility == Visibility.Visible)
                                {
                                    this.combobox_OrderType.SelectedItem = tmp; // 選一個可見的
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Drops the four message registrations so the control stops receiving those broadcasts
        /// once it is unloaded. Quote topic and symbol subscriptions are not released here.
        /// </summary>
        private void OrderBox_Unloaded(object sender, RoutedEventArgs e)
        {
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeSymbol");
            Func.UnRegisterMessage(this, "NewOrderBox_ChangeAccount");
            Func.UnRegisterMessage(this, "NewOrderBox_OnAccountUpdate");
            Func.UnRegisterMessage(this, "NewOrderBox_CheckTradeCostResult");
        }

        /// <summary>
        /// Runs only when orderData exists and Bconn is true. It subscribes the order symbol (quote
        /// and greeks) and the underlying, using m_list_subSymbol so each name is subscribed once.
        /// For futures ("TC.F.") and options ("TC.O.") it then reads the expiry date and refreshes
        /// the near-expiry banner. It does this on every call, even when no new subscription was
        /// made.
        /// </summary>
        private void subsymbol()
        {
            try
            {
                if (this.orderData != null && this.Bconn)
                {
                    // issub is set as soon as the preconditions hold, whether or not any new
                    // symbol ends up being subscribed.
                    issub = true;

                    #region 订阅行情

                    if (orderData.Symbol != "")
                    {
                        if (Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0") == "1")
                        {
                            // The prefix test is "TC.O" with no trailing dot. The visibility is
                            // changed only when EnableCheckTradeCost is "1"; otherwise it keeps
                            // its previous value.
                            if (orderData.Symbol.StartsWith("TC.O"))
                            {
                                orderData.CheckTradeCostVisibility = Visibility.Visible;
                            }
                            else
                            {
                                orderData.CheckTradeCostVisibility = Visibility.Collapsed;
                            }
                        }

                        // The symbol is recorded before the subscription call is made. A call that
                        // returns an error is therefore not retried on later calls for the same
                        // symbol.
                        if (!m_list_subSymbol.Contains(orderData.Symbol))
                        {
                            m_list_subSymbol.Add(orderData.Symbol);

                            // The thread is started and then joined right away, so the caller
                            // blocks until SubSymbol and SubGreeks both return. Only the thread
                            // that runs the calls changes.
                            Thread thread = new Thread(() =>
                            {
                                Func.SystemLogger(LogStatus.Debug, this, "SubSymbol:" + orderData.Symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "SubGreeks:" + orderData.Symbol);
                                string ret = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, orderData.Symbol);
                                Func.SystemLogger(LogStatus.Debug, this, "SubSymbol ret=" + ret);
                                string ret2 = TCoreAPI.Quote.SubGreeks(QuoteAPI, orderData.Symbol, "");
                                Func.SystemLogger(LogStatus.Debug, this, "SubGreeks ret=" + ret2);
                            });
                            thread.Start();
                            thread.Join();
                        }
                    }

                    // An empty underlying is skipped. The underlying shares the same
                    // de-duplication list as the main symbol, so a name that appears in both roles
                    // is subscribed once.
                    if (this.symbol_underlying != "" && !m_list_subSymbol.Contains(symbol_underlying))
                    {
                        m_list_subSymbol.Add(symbol_underlying);

                        Thread thread = new Thread(() =>
                        {
                            #region //订阅标的物symbol

                            Func.SystemLogger(LogStatus.Debug, this, "SubSymbolUnderlying:" + symbol_underlying);

                            {
                                string ret = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol_underlying); //底层symbol
                                Func.SystemLogger(LogStatus.Debug, this, "SubSymbol Underlying ret=" + ret);
                            }

                            #endregion
                        });
                        thread.Start();
                        thread.Join();
                    }

                    #endregion


                    #region 订阅合约显示失效日期
                    // An empty orderData.Symbol matches neither prefix, so no expiry lookup
                    // happens for it.
                    if (this.orderData.Symbol.StartsWith("TC.F.") || this.orderData.Symbol.StartsWith("TC.O."))
                    {

                        string strEndDate = QuoteAPI.GetExpirationDate(this.orderData.Symbol);
                        Func.SystemLogger(LogStatus.Debug, this, "Symbol = " + orderData.Symbol + " EndDate = " + strEndDate);
                        string strEndDate_Tips = "";

                        try
                        {
                            // Expects a yyyyMMdd-style value. Characters 2–3, 4–5 and 6–7 form
                            // "yy/MM/dd", for example "yyyyMMdd" becomes "yy/MM/dd". A shorter
                            // value leaves m_end_date and m_left_day untouched.
                            if (strEndDate.Length >= 8)
                            {
                                strEndDate_Tips = strEndDate.Substring(2, 2) + "/" + strEndDate.Substring(4, 2) + "/" + strEndDate.Substring(6, 2);

                                // Days-left and the banner are recomputed only when the expiry
                                // changes. For the same symbol, the daily refresh relies on
                                // OnServerTimeDiff.
                                if (m_end_date != strEndDate_Tips)
                                {
                                    m_end_date = strEndDate_Tips;
                                    DateTime dateEndDate;
                                    DateTime dateNow;
                                    // diff_servertime is the offset in seconds stored by
                                    // OnServerTimeDiff, so "today" follows the server clock.
                                    // Formatting to yyyy/MM/dd and parsing it back drops the time
                                    // of day.
                                    DateTime nowServerTime = DateTime.Now;
                                    nowServerTime = nowServerTime.AddSeconds(diff_servertime);

                                    dateNow = Convert.ToDateTime(nowServerTime.ToString("yyyy/MM/dd"));
                                    // Prefixing "20" restores a four-digit year before
                                    // Convert.ToDateTime parses it with the current culture.
                                    dateEndDate = Convert.ToDateTime("20" + strEndDate_Tips);
                                    // TimeSpan.Days counts whole days. An expiry three days after
                                    // the server date gives 3, the expiry day itself gives 0, and
                                    // a past expiry gives a negative number.
                                    m_left_day = dateEndDate.Subtract(dateNow).Days;
                                    symbolData.LeftDay = m_left_day;

                                    // Negative counts also satisfy this test, so an already
                                    // expired contract shows the warning too.
                                    if (m_left_day <= min_left_day)
                                    {
                                        // The banner changes are posted with BeginInvoke at
                                        // ContextIdle, so this code can run from any thread. The
                                        // UI updates after idle-priority work, not right away.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            grid_msg.Visibility = Visibility.Visible;
                                            stackPanel_msg1.Visibility = Visibility.Visible;
                                            text_endDate.Text = m_end_date;

                                            // The wording is chosen from the m_symbol prefix:
                                            // "TC.F." selects the futures text and "TC.O." the
                                            // options text.
                                            if (m_symbol.StartsWith("TC.F."))
                                            {
                                                this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
                                            }
                                            else if (m_symbol.StartsWith("TC.O."))
                                            {
                                                this.text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();
                                            }

                                            text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                                            Func.SystemLogger(LogStatus.Debug, this, "m_left_day <= mIn_left_day Symbol = " + orderData.Symbol + " EndDate = " + text_leftday.Text);
                                        }));
                                    }
                                    else
                                    {
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                        {
                                            // grid_msg also hosts stackPanel_msg2, so it is
                                            // collapsed only when that second message is hidden as
                                            // well. Otherwise hiding msg1 would also hide msg2's
                                            // text.
                                            if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                            {
                                                grid_msg.Visibility = Visibility.Collapsed;
                                            }

                                            stackPanel_msg1.Visibility = Visibility.Collapsed;
                                        }));
                                    }
                                }
                            }
                            else
                            {
                                strEndDate_Tips = strEndDate;
                            }
                        }
                        catch (Exception ex)
                        {
                            // On a parse failure, m_end_date becomes "" and m_left_day becomes -1.
                            // The empty end date makes OnServerTimeDiff return early until a valid
                            // expiry is read again.
                            m_end_date = "";
                            m_left_day = -1;
                            symbolData.LeftDay = m_left_day;

                            Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            Func.SystemLogger(LogStatus.Exception, this, "quote.Symbol=" + orderData.Symbol + " quote.EndDate=" + strEndDate);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                {
                                    grid_msg.Visibility = Visibility.Collapsed;
                                }

                                stackPanel_msg1.Visibility = Visibility.Collapsed;
                            }));
                        }
                    }

                    #endregion
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores the server offset for subsymbol to use. The days-left value is recomputed only
        /// when the server-adjusted date differs from the cached server_date, so at most once per
        /// day change.
        /// </summary>
        private void OnServerTimeDiff(int TimeDiff)
        {
            try
            {
                diff_servertime = TimeDiff;
                Trace.WriteLine("[memberAPI_OnServerTimeDiff] " + TimeDiff);
                DateTime dateNow;

                DateTime nowServerTime = DateTime.Now;
                nowServerTime = nowServerTime.AddSeconds(TimeDiff);
                dateNow = Convert.ToDateTime(nowServerTime.ToString("yyyy/MM/dd"));

                if (server_date != dateNow.ToString("yyyy/MM/dd"))
                {
                    // server_date is updated before the early return below, so a missing expiry
                    // still consumes this date change.
                    server_date = dateNow.ToString("yyyy/MM/dd");

                    // A valid m_end_date in "yy/MM/dd" form is eight characters long. Anything
                    // shorter, including "" after a parse failure, means there is no expiry to
                    // count toward.
                    if (m_end_date.Length < 6)
                    {
                        return;
                    }

                    if (m_symbol.StartsWith("TC.F.") || m_symbol.StartsWith("TC.O."))
                    {
                        DateTime dateEndDate;
                        dateEndDate = Convert.ToDateTime("20" + m_end_date);
                        // Same whole-day count as in subsymbol. It uses the date just computed
                        // from TimeDiff, not a value recomputed from diff_servertime.
                        m_left_day = dateEndDate.Subtract(dateNow).Days;
                        symbolData.LeftDay = m_left_day;

                        if (m_left_day <= min_left_day)
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                grid_msg.Visibility = Visibility.Visible;
                                stackPanel_msg1.Visibility = Visibility.Visible;
                                this.text_endDate.Text = m_end_date;
                                if (m_symbol.StartsWith("TC.F."))
                                {
                                    this.text_context.Text = Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
                                }
                                else if (m_symbol.StartsWith("TC.O."))
                                {
                                    this.text_context.Text = Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();
                                }

                                this.text_leftday.Text = "(" + m_left_day + Func.GetResource("NewOrderBox.k40", "day to end").ToString() + ")";
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                if (stackPanel_msg2.Visibility == Visibility.Collapsed)
                                {
                                    grid_msg.Visibility = Visibility.Collapsed;
                                }

                                stackPanel_msg1.Visibility = Visibility.Collapsed;
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// With no QuoteAPI, ConnectQuote is started on a thread that is never joined. Otherwise
        /// the topic and symbols are subscribed immediately on the calling thread.
        /// </summary>
        private void Connect()
        {
            try
            {
                if (this.QuoteAPI == null)
                {
                    Thread funcThread = new Thread(() =>
                    {
                        // With no quote connection yet, the connection object is built on a
                        // background thread without waiting for it; ConnectQuote subscribes once
                        // it is logged in.
                        ConnectQuote();
                    });
                    funcThread.Start();
                }
                else
                {
                    this.QuoteAPI.TopicSub(topic);
                    this.subsymbol();
                }
                // GetOrderTypeMatrix runs in both branches. When the connection is still being
                // built, it runs without waiting for ConnectQuote to finish.
                GetOrderTypeMatrix();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles user-config traffic. A successful "DCORE.LOGIN.STATUS" subscribes to and queries
        /// three config names, all with argument 2. Their replies come back through this same
        /// handler under those names and are merged into the matching dictionaries.
        /// </summary>
        private void QuoteAPI_OnUserConfigUpdate(string strQueryName, string strData)
        {
            if (strQueryName == "DCORE.LOGIN.STATUS" && strData == "OK")
            {
                QuoteAPI.SubUserConfig("BreakRefMultiple", 2);
                QuoteAPI.QueryUserConfig("BreakRefMultiple", 2);
                QuoteAPI.SubUserConfig("BreakRefPercent", 2);
                QuoteAPI.QueryUserConfig("BreakRefPercent", 2);
                QuoteAPI.SubUserConfig("TASPriceLimit", 2);
                QuoteAPI.QueryUserConfig("TASPriceLimit", 2);
            }
            else if (strQueryName == "BreakRefMultiple")
            {
                // Only replies starting with "2" are parsed. "||" is collapsed to "|", and the
                // second field is read as JSON. For example, "2||{\"A\":3}" gives the field
                // "{\"A\":3}", so BreakRefMultiple["A"] becomes 3. This branch has no try block,
                // so malformed text throws to the caller.
                if (strData.StartsWith("2"))
                {
                    var result = JsonConvert.DeserializeObject<Dictionary<string, int>>(strData.Replace("||", "|").Split('|')[1]);
                    if (result != null)
                    {
                        foreach (var key in result.Keys)
                        {
                            // Entries are merged. Keys in the reply overwrite existing values,
                            // keys absent from the reply keep their old values, and nothing is
                            // removed.
                            BreakRefMultiple[key] = result[key];
                        }
                    }
                }
            }
            else if (strQueryName == "BreakRefPercent")
            {
                if (strData.StartsWith("2"))
                {
                    // Same parsing as BreakRefMultiple, but the values are read as decimal
                    // percentages.
                    var result = JsonConvert.DeserializeObject<Dictionary<string, decimal>>(strData.Replace("||", "|").Split('|')[1]);
                    if (result != null)
                    {
                        foreach (var key in result.Keys)
                        {
                            BreakRefPercent[key] = result[key];
                        }
                    }
                }
            }
            else if (strQueryName == "TASPriceLimit")
            {
                if (strData.StartsWith("2"))
                {
                    var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(strData.Replace("||", "|").Split('|')[1]);
                    if (result != null)
                    {
                        foreach (var key in result.Keys)
                        {
                            // Each key has its own try block, so one bad entry does not stop the
                            // rest from being processed.
                            try
                            {
                                // Each value is "max,min". For example, "105.5,98" gives _max
                                // 105.5 and _min 98. If either part fails to parse, or there is no
                                // comma, the key is skipped.
                                var data = result[key].Split(',');
                                if (data.Length > 1 && decimal.TryParse(data[0],out decimal _max) && decimal.TryParse(data[1], out decimal _min))
                                {
                                    // The list for a key is created on its first valid pair.
                                    // Values are added max first, then min.
                                    if (!TASPriceLimit.ContainsKey(key))
                                    {
                                        TASPriceLimit[key] = new List<decimal>();
                                    }
                                    TASPriceLimit[key].Add(_max);
                                    TASPriceLimit[key].Add(_min);
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                    }
                }
            }
        }

        private void TradeAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
        }

        /// <summary>
        ///     行情服务器数据刷新事件
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="lParam"></param>
        /// <param name="strParam"></param>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            try
            {
                // Updates for this control's own topic refresh the sliced and iceberg UI on the
                // dispatcher. "App_MarketConvertUpdate" refreshes the order-type matrix directly
                // on the callback thread.
                if (strTopic == this.topic)
                {
                    // With sliced settings disabled, nothing is refreshed; ShowHideIceberg already
                    // keeps the Iceberg controls hidden in that state.
                    if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1") == "0")
                    {
                        return;
                    }
                    // Posted at Background priority. BrokerID, Account and m_symbol are read when
                    // the delegate runs, not when the topic update arrives.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        SlicedSetting(this.orderData.BrokerID, this.orderData.Account, this.m_symbol);

                        IcebergSetting(this.orderData.BrokerID, this.orderData.Account, this.m_symbol);

                        ShowHideIceberg();

                        // If Iceberg is still the selected, visible time-in-force after the
                        // refresh, its editors are enabled and filled from now_iceberg_qty and
                        // now_iceberg_type. checkBox_iceberg is hidden while Iceberg is chosen
                        // this way.
                        ComboBoxItem selectedTIFTag = this.combobox_TimeInForce.SelectedItem as ComboBoxItem;
                        if (selectedTIFTag != null && selectedTIFTag.Tag.ToString() == "Iceberg" && selectedTIFTag.Visibility == Visibility.Visible)
                        {
                            this.checkBox_iceberg.Visibility = Visibility.Collapsed;
                            this.intUpDown_disclose.IsEnabled = true;

                            this.ComboBox_slice.IsEnabled = true;

                            this.stackPanel_Variance.Visibility = Visibility.Visible;
                            this.stackPanel_iceberg.Visibility = Visibility.Visible;

                            this.intUpDown_disclose.Value = now_iceberg_qty;
                            // now_iceberg_type is used directly as an index into ComboBox_slice,
                            // so it must stay within that combo's item range.
                            this.ComboBox_slice.SelectedIndex = now_iceberg_type;
                        }
                    }));
                }
                else
                {
                    if (strTopic == "App_MarketConvertUpdate")
                    {
                        // This call runs on the topic callback thread, not through the dispatcher
                        // like the branch above.
                        GetOrderTypeMatrix();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void OrderBox_Loaded(object sender, RoutedEventArgs e)
        {

        }

    }
}
