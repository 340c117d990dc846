/*
 * Lets the user cancel working orders from the price ladder, recolors the ladder rows, and folds
 * account and position updates from the trade API into the control's shared state. A left click on
 * a report cell reads the price from the element's Tag and gathers the matching report IDs from
 * reportMapbyPrice. It can ask for a confirmation per order, then hands each ID to CancelReport,
 * which calls TradeAPI.CancelOrder and shows a localized error on a negative result.
 * UpdateListColor gives each Listdata row numeric color codes by comparing its price with the
 * limit, reference, high, low and last trade prices. TradeAPI_OnAccountUpdate rebuilds accountMap
 * and positionbyAccount and refreshes the SelectedAccount totals for the current symbol, while the
 * cancel, color and update methods catch and only log their own exceptions.
 */
using I4Framework;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using TWFlashOrderStop;
using TCoreAPI;
using DialogWindow = TCoreAPI.DialogWindow;


namespace TWFlashOrder
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl, IDisposable
    {
        #region 取消委託單

        /// <summary>
        /// Cancels the working orders behind a clicked report cell. The clicked price selects one
        /// price level of reportMapbyPrice for the selected account and symbol, or every level when
        /// it is the two-space marker. A side of 0 takes reports of both sides, and any other value
        /// only reports whose Side equals it. Reports whose SlicedType is positive go to the front
        /// of the list so they are cancelled first, and each order can be confirmed on its own when
        /// the user setting asks for it.
        /// </summary>
        private void MouseLeftButtonDown_Report(object sender, MouseButtonEventArgs e, int side)
        {
            try
            {
                // The price key comes from the Tag of the clicked element: a Grid when the sender
                // is one, otherwise the sender is taken as a DataGridCell. Any other sender leaves
                // dataGridCell null, so the exception that follows is caught and logged at the end
                // and nothing is cancelled.
                string price = "";
                if ((sender as Grid) == null)
                {
                    var dataGridCell = sender as DataGridCell;
                    if (dataGridCell.Tag != null)
                    {
                        price = dataGridCell.Tag.ToString();
                    }
                }
                else
                {
                    if ((sender as Grid).Tag != null)
                    {
                        price = (sender as Grid).Tag.ToString();
                    }
                }

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[MouseLeftButtonDown_Report] Price = " + price.ToString());
                List<string> accountList = new List<string>();
                // The lookup key is "Account,BrokerID,Symbol" for the selected account and the
                // current symbol; TradeAPI_OnAccountUpdate removes quantity-map keys starting with
                // the same "Account,BrokerID" prefix.
                accountList.Add(SelectedAccount.Account + "," + SelectedAccount.BrokerID + "," + strSymbol);

                Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> mapByPrice_temp = null;

                Dictionary<string, Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport>> reportMapbyPrice_temp = null;

                // Collects the report IDs to cancel, in cancel order; the Contains checks below
                // keep each ID at most once even when the same report turns up under more than one
                // price level.
                List<string> list = new List<string>();

                foreach (string key_temp in accountList)
                {
                    // The result of this lookup feeds only the all-prices branch; the else-if
                    // repeats it, so the single-price branch also needs the account key to exist
                    // before it looks up the price.
                    reportMapbyPrice.TryGetValue(key_temp, out reportMapbyPrice_temp);

                    // A price of exactly two spaces takes this branch: it collects the reports of
                    // every price level of the account for the cancel loop below.
                    if ((reportMapbyPrice_temp != null) && (price == "  "))
                    {
                        // Values are copied with ToList, so the loops walk a fixed snapshot of the
                        // report maps rather than the live dictionaries.
                        foreach (Dictionary<string, TCTradeWrapperAPILib.RPTExecutionReport> mapByPrice_temp2 in reportMapbyPrice_temp.Values.ToList())
                        {
                            DataGrid Grid = sender as DataGrid;
                            System.Windows.Point p = e.GetPosition(Grid);

                            foreach (TCTradeWrapperAPILib.RPTExecutionReport report_temp in mapByPrice_temp2.Values.ToList())
                            {
                                if (!list.Contains(report_temp.ReportID))
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[MouseLeftButtonDown_Report] ReportID=" + report_temp.ReportID + " Group=" + report_temp.Group);
                                    // With side 2, a report with Side 1 is skipped and one with
                                    // Side 2 is kept; with side 0 both are kept.
                                    if (side == 0 || report_temp.Side == side)
                                    {
                                        int temp_SlicedType = 0;
                                        int.TryParse(report_temp.GetItemData("SlicedType"), out temp_SlicedType);
                                        // SlicedType is read from the report's item data; a
                                        // missing or non-numeric value parses to 0 and the report
                                        // is appended. A positive value is inserted at index 0, so
                                        // with list [A] a sliced report B gives [B, A] and B is
                                        // cancelled first.
                                        if (temp_SlicedType > 0)
                                        {
                                            list.Insert(0, report_temp.ReportID);
                                        }
                                        else
                                        {
                                            list.Add(report_temp.ReportID);
                                        }

                                    }
                                }
                            }
                        }
                    }
                    else if (reportMapbyPrice.TryGetValue(key_temp, out reportMapbyPrice_temp) && reportMapbyPrice_temp.TryGetValue(price, out mapByPrice_temp))
                    {
                        // Only the reports stored under the exact clicked price string are
                        // considered here; the Tag text must match the price key character for
                        // character.
                        foreach (TCTradeWrapperAPILib.RPTExecutionReport report_temp in mapByPrice_temp.Values.ToList())
                        {
                            if (!list.Contains(report_temp.ReportID))
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[MouseRightButtonDown_Report] ReportID=" + report_temp.ReportID + " Group=" + report_temp.Group);
                                if (side == 0 || report_temp.Side == side)
                                {
                                    // In this single-price branch, reports whose ExecType is in
                                    // execType_processing are left out of the list.
                                    if (!this.execType_processing.Contains(report_temp.ExecType))
                                    {
                                        int temp_SlicedType = 0;
                                        int.TryParse(report_temp.GetItemData("SlicedType"), out temp_SlicedType);
                                        if (temp_SlicedType > 0)
                                        {
                                            list.Insert(0, report_temp.ReportID);
                                        }
                                        else
                                        {
                                            list.Add(report_temp.ReportID);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                StringBuilder temp = new StringBuilder(16);

                string ShowChangeDeleteOrderMessage = "";

                // The INI setting is read only when there is something to cancel; a missing or
                // empty value defaults to "1", which turns the confirmation dialog on, and any
                // other value, such as "0", cancels without asking.
                if (list.Count > 0)
                {
                    // GetPrivateProfileString reads the Common section of userSettingFilePath into
                    // a 16-character buffer; only a value of exactly "1" enables confirmation.
                    GetPrivateProfileString("Common", "ShowChangeDeleteOrderMessage", "", temp, 16, userSettingFilePath);
                    if (temp.Length == 0)
                        temp.Append("1");
                    ShowChangeDeleteOrderMessage = temp.ToString();
                }

                // Each ID is handled on its own: declining its dialog skips only that order and
                // the loop goes on, so a click on the all-prices marker can show one dialog per
                // order.
                foreach (string report_id in list)
                {
                    //判斷是否要有視窗確認取消訂單
                    if (ShowChangeDeleteOrderMessage == "1" && reportMap.ContainsKey(report_id))
                    {
                        // Only reached when confirmation is on and reportMap holds the ID; an ID
                        // missing from reportMap gets no dialog and goes straight to CancelReport.
                        TCTradeWrapperAPILib.RPTExecutionReport report_temp = new TCTradeWrapperAPILib.RPTExecutionReport();
                        reportMap.TryGetValue(report_id, out report_temp);

                        // style_BuyOrSell is the value style for the side-dependent rows and side_
                        // the code passed as strBtnBS; a Side other than 1 or 2 keeps "Data", "N"
                        // and an empty side label.
                        String style_BuyOrSell = "Data";
                        String side_ = "N";
                        String sideStr = "";
                        // The displayed price starts as the clicked price text rather than a price
                        // taken from the report; the market and MWP cases below replace it with a
                        // label.
                        String priceStr = price;
                        if (report_temp.Side == 1)
                        {
                            style_BuyOrSell = "Buy";
                            side_ = "B";
                            sideStr = Func.GetResource("TWFlashOrder.s081", "Buy").ToString();
                        }
                        else if (report_temp.Side == 2)
                        {
                            style_BuyOrSell = "Sell";
                            side_ = "S";
                            sideStr = Func.GetResource("TWFlashOrder.s082", "Sell").ToString();
                        }

                        String openClose = "";
                        // PositionEffect 0, 1 and 4 map to the open, close and auto labels; any
                        // other value leaves that row empty.
                        if (report_temp.PositionEffect == 0) //0:Open 開倉
                        {
                            openClose = Func.GetResource("TWFlashOrder.k028", "Open Position").ToString();
                        }
                        else if (report_temp.PositionEffect == 1) //1:Close 平倉
                        {
                            openClose = Func.GetResource("TWFlashOrder.k029", "Close Position").ToString();
                        }
                        else if (report_temp.PositionEffect == 4) //4:Auto 平倉開倉判斷
                        {
                            openClose = Func.GetResource("TWFlashOrder.k030", "Auto").ToString();
                        }

                        String punitStr = "";
                        // OrderType 1, 20 and 22 show as market, with the price replaced by the
                        // market label, 2 as limit and 25 as MWP; any other code leaves the type
                        // label empty.
                        if (report_temp.OrderType == 1 || report_temp.OrderType == 20 || report_temp.OrderType == 22)//Market,MKT with Protection
                        {
                            punitStr = Func.GetResource("TWFlashOrder.s17", "Market Order").ToString();
                            priceStr = Func.GetResource("TWFlashOrder.s17", "Market").ToString();
                        }
                        else if (report_temp.OrderType == 2) //Limit
                            punitStr = Func.GetResource("TWFlashOrder.s18", "Limit Order").ToString();
                        else if (report_temp.OrderType == 25) //MWP
                        {
                            punitStr = Func.GetResource("TWFlashOrder.s19", "MWP").ToString();
                            priceStr = Func.GetResource("TWFlashOrder.s19", "MWP").ToString();
                        }

                        // TimeInForce 1, 2 and 3 map to ROD, IOC and FOK, and any other value
                        // shows "none". The Type row joins both labels, so with the default texts
                        // a limit ROD order reads "Limit Order / ROD".
                        String timeStr = "none";
                        if (report_temp.TimeInForce == 1)
                            timeStr = Func.GetResource("TWFlashOrder.s20", "ROD").ToString();
                        else if (report_temp.TimeInForce == 2)
                            timeStr = Func.GetResource("TWFlashOrder.s21", "IOC").ToString();
                        else if (report_temp.TimeInForce == 3)
                            timeStr = Func.GetResource("TWFlashOrder.s22", "FOK").ToString();

                        String orderQty = report_temp.OrderQty.ToString();

                        //放入確認視窗
                        OrderConfirmWindow orderConfimWindow = new OrderConfirmWindow();
                        orderConfimWindow.SubTitle = Func.GetResource("TWFlashOrder.s25", "Cancel Order").ToString();
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s04", "Contracts").ToString(), symbolName, "Header", "Header", "Data", "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s05", "Account").ToString(), report_temp.Account, "Header", "Header", "Data", "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s06", "Broker").ToString(), SelectedAccount.BrokerName, "Header", "Header", "Data", "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s07", "Exchange").ToString(), report_temp.Exchange, "Header", "Header", "Data", "Data");
                        // The side, open/close and type rows pass style_BuyOrSell where the other
                        // rows pass "Data", so their values follow the order side.
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s08", "BuySell").ToString(), sideStr, "Header", "Header", style_BuyOrSell, "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s09", "OpenClose").ToString(), openClose, "Header", "Header", style_BuyOrSell, "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s10", "Type").ToString(), punitStr + " / " + timeStr, "Header", "Header", style_BuyOrSell, "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s11", "Price").ToString(), priceStr, "Header", "Header", "Data", "Data");
                        orderConfimWindow.AddData(Func.GetResource("TWFlashOrder.s13", "Qty").ToString(), orderQty, "Header", "Header", "Data", "Data");
                        orderConfimWindow.strBtnBS = side_;

                        double botton_FontSize;
                        // The font size comes from the app property ButtonFontSize with default
                        // "24"; a value that does not parse as a double leaves 0.
                        double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out botton_FontSize);
                        orderConfimWindow.dbBtnFontsize = botton_FontSize;

                        orderConfimWindow.SetButtonText(Func.GetResource("TWFlashOrder.s26", "CancelOrder").ToString(), Func.GetResource("TWFlashOrder.s27", "Cancel").ToString());
                        orderConfimWindow.RecalculateLayout();
                        // ShowDialog returns a nullable bool, and both false and null, as from
                        // closing the window, skip this order.
                        if (orderConfimWindow.ShowDialog() != true)
                        {
                            continue;
                        }

                    }

                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CancelOrder] do CancelReport reportID=" + report_id);

                    CancelReport(report_id);
                }


            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends one cancel request through TradeAPI and reports a failure to the user. res stays 0
        /// when TradeAPI is null, so no request is sent and no dialog appears.
        /// </summary>
        public void CancelReport(string reportID)
        {
            try
            {
                int res = 0;

                if (TradeAPI != null)
                {
                    res = TradeAPI.CancelOrder(reportID, "");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CancelReport] reportID=" + reportID + " return=" + res);
                }

                if (res < 0)
                {
                    // A negative return builds the resource key from the number, so -3 looks up
                    // "OrderError.k-3"; a key with no text yields an empty string and no dialog is
                    // shown.
                    var Content_str = Func.GetResource("OrderError.k" + res, "").ToString();

                    if (Content_str != "")
                    {
                        // The error dialog is modal over the main window and shows only the text
                        // with a centered OK button; the checkbox and the No button are collapsed.
                        DialogWindow dialog = new DialogWindow(false)
                        {
                            Owner = Application.Current.MainWindow,
                            txtBlock1 = { Text = Content_str },
                            checkBox = { Visibility = Visibility.Collapsed },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness(0, -15, 0, 0), HorizontalAlignment = HorizontalAlignment.Center },
                        };
                        dialog.ShowDialog();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion 取消委託單

        /// <summary>
        /// Right-clicks on the buy and sell report columns and on the price column all just call
        /// ToLastPrice.
        /// </summary>
        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }

        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }

        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Marking the release as handled stops it from being routed on to parent elements.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
        }

        private void Grid_MouseRightButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            ToLastPrice();
        }

        //=========================================================================

        public void UpdateListColor(Boolean needReset = false)
        {
            // Each visited row gets Color_TTradeQuantity 20, a Color_TPrice from one precedence
            // chain and a Color_Price from another. The loop runs while numLoop < Listdata.Count()
            // - 1, so the last row is not visited, and an empty list gives no iterations.
            try
            {
                for (int numLoop = 0; numLoop < Listdata.Count() - 1; numLoop++)
                {
                    #region 買賣量數的顏色們

                    //掛單量數底色
                    Listdata[numLoop].Color_TTradeQuantity = 20;

                    // A PriceLong of long.MinValue marks a row without a price: it gets
                    // Color_Price 21 and the loop moves on, leaving its Color_TPrice as it was.
                    if (Listdata[numLoop].PriceLong == long.MinValue)
                    {
                        Listdata[numLoop].Color_Price = 21;
                        continue;
                    }

                    // A blank Price text sets 13 first, but the chain below still compares
                    // PriceLong and may replace it.
                    if (String.IsNullOrWhiteSpace(Listdata[numLoop].Price))
                    {
                        Listdata[numLoop].Color_TPrice = 13;
                    }

                    // The order of the checks decides ties: the upper limit comes first, then a
                    // trade at the day's high gives 80 and at the day's low 81, then high or low
                    // alone give 5, then the lower limit 85. A row equal to both the low and the
                    // lower limit therefore gets 5, not 85. Remaining rows compare with
                    // ReferencePrice: equal gives 13, above 80, below 81.
                    if (Listdata[numLoop].PriceLong == UpperLimitPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 84; //漲停
                    }
                    else if (Listdata[numLoop].PriceLong == tradingPrice && Listdata[numLoop].PriceLong == highPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 80;
                    }
                    else if (Listdata[numLoop].PriceLong == tradingPrice && Listdata[numLoop].PriceLong == lowPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 81;
                    }
                    else if (Listdata[numLoop].PriceLong == highPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 5;
                    }
                    else if (Listdata[numLoop].PriceLong == lowPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 5;
                    }
                    else if (Listdata[numLoop].PriceLong == LowerLimitPrice)
                    {
                        Listdata[numLoop].Color_TPrice = 85; //跌停
                    }
                    else if (Listdata[numLoop].PriceLong == ReferencePrice)
                    {
                        Listdata[numLoop].Color_TPrice = 13;
                    }
                    else if (Listdata[numLoop].PriceLong > ReferencePrice)
                    {
                        Listdata[numLoop].Color_TPrice = 80;
                    }
                    else if (Listdata[numLoop].PriceLong < ReferencePrice)
                    {
                        Listdata[numLoop].Color_TPrice = 81;
                    }

                    // Color_Price has its own chain: blank text gives 21, the upper limit 86, the
                    // lower limit 87, the last trade 22, the high 23 and the low 24.
                    if (String.IsNullOrWhiteSpace(Listdata[numLoop].Price))
                    {
                        Listdata[numLoop].Color_Price = 21;
                    }
                    else if (Listdata[numLoop].PriceLong == UpperLimitPrice)
                    {
                        Listdata[numLoop].Color_Price = 86; //漲停
                    }
                    else if (Listdata[numLoop].PriceLong == LowerLimitPrice)
                    {
                        Listdata[numLoop].Color_Price = 87; //跌停
                    }
                    else if (Listdata[numLoop].PriceLong == tradingPrice)
                    {
                        Listdata[numLoop].Color_Price = 22;
                    }
                    else if (Listdata[numLoop].PriceLong == highPrice)
                    {
                        Listdata[numLoop].Color_Price = 23;
                    }
                    else if (Listdata[numLoop].PriceLong == lowPrice)
                    {
                        Listdata[numLoop].Color_Price = 24;
                    }
                    else if (Listdata[numLoop].PriceLong > lowPrice && Listdata[numLoop].PriceLong < highPrice)
                    {
                        // Strictly between the day's low and high gives 16, anything else 21; with
                        // low 100 and high 110, a row at 105 that is not the last trade gets 16
                        // and a row at 115 gets 21.
                        Listdata[numLoop].Color_Price = 16;
                    }
                    else
                    {
                        Listdata[numLoop].Color_Price = 21;
                    }

                    //掛單量數底色
                    Listdata[numLoop].Color_TTradeQuantity = 20;

                    #endregion 買賣量數的顏色們
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles account callbacks from the trade API: dataType selects the kind of data,
        /// itemCount is how many items to fetch by index through GetAccountData, and accMask is
        /// compared with "BrokerID-Account" of the selected account. Nothing happens once end is
        /// set, and data types other than account and position match no case.
        /// </summary>
        private void TradeAPI_OnAccountUpdate(int dataType, string accMask, int itemCount)
        {
            try
            {
                if (end)
                    return;

                switch (dataType)
                {
                    case (int)TCTradeWrapperAPILib.RequestType.ACCOUNT_DATA_TYPE_ACCOUNT:
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AcctMask=" + accMask);

                        #region 帳戶資訊

                        // Every account callback rebuilds the list from scratch: accountMap is
                        // emptied under its lock and then refilled with entries keyed
                        // "BrokerID-Account".
                        if (accountMap != null)
                        {
                            lock (accountMap)
                            {
                                accountMap.Clear();
                            }
                        }
                        List<AccountData> lstAccount = new List<AccountData>();
                        for (int numLoop = 0; numLoop < itemCount; numLoop++)
                        {
                            TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();
                            // If TradeAPI becomes null during the loop the handler returns at
                            // once, so accountMap keeps only the accounts added so far.
                            if (TradeAPI == null)
                            {
                                return;
                            }
                            // GetAccountData fills the passed object and this code treats a return
                            // of 1 as success; any other return skips the item, and only accounts
                            // whose Status is 2 are added.
                            if (TradeAPI.GetAccountData(dataType, numLoop, "", (TCTradeWrapperAPILib.ADIData)account) == 1)
                            {
                                if (account.Status == 2)
                                {
                                    AccountData accountData = new AccountData(account.Account, account.AccountName, account.BrokerID, account.BrokerName, account.AccountType, account.OrderExchange, account.GetStringItem("Region"));
                                    accountData.ServerKeyForIceCream = account.GetStringItem("ServerKeyForIceCream");
                                    accountMap[account.BrokerID + "-" + account.Account] = accountData;

                                    lstAccount.Add(accountData);

                                    // For each added account, entries of the four quantity maps
                                    // whose key starts with "Account,BrokerID" are removed; the
                                    // keys are copied with ToList so the maps can change inside
                                    // the loops.
                                    foreach (string key in mapBuyQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(account.Account + "," + account.BrokerID))
                                        {
                                            mapBuyQty.Remove(key);
                                        }
                                    }

                                    foreach (string key in mapSellQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(account.Account + "," + account.BrokerID))
                                        {
                                            mapSellQty.Remove(key);
                                        }
                                    }

                                    foreach (string key in mapBuyMatchQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(account.Account + "," + account.BrokerID))
                                        {
                                            mapBuyMatchQty.Remove(key);
                                        }
                                    }

                                    foreach (string key in mapSellMatchQty.Keys.ToList())
                                    {
                                        if (key.StartsWith(account.Account + "," + account.BrokerID))
                                        {
                                            mapSellMatchQty.Remove(key);
                                        }
                                    }
                                }
                            }
                        }
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, ".............ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount + " AcctMask=" + accMask + "for end");
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                                                    {
                                                                                        return;
                                                                                    }));

                        break;

                        #endregion 帳戶資訊

                    // positionbyAccount maps accMask to a per-symbol dictionary of PositionShow,
                    // created on first use and updated in place afterwards.
                    case (int)TCTradeWrapperAPILib.RequestType.ACCOUNT_DATA_TYPE_POSITION:
                        #region 部位

                        {
                            // observ records every symbol kept in this callback; after the loop,
                            // symbols in the dictionary that were not seen are removed.
                            ObservableCollection<string> observ = new ObservableCollection<string>();

                            Dictionary<String, PositionShow> pos_dic = null;
                            if (!positionbyAccount.ContainsKey(accMask))
                            {
                                pos_dic = new Dictionary<string, PositionShow>();
                                positionbyAccount[accMask] = pos_dic;
                            }
                            else
                            {
                                pos_dic = positionbyAccount[accMask];
                            }

                            for (int numLoop = 0; numLoop < itemCount; numLoop++)
                            {
                                // An empty accMask skips every item, though the empty dictionary
                                // for it has already been stored above.
                                if (accMask == "")
                                {
                                    continue;
                                }

                                TCTradeWrapperAPILib.ADIPosition position = new TCTradeWrapperAPILib.ADIPosition();
                                if (TradeAPI == null)
                                {
                                    return;
                                }
                                if (TradeAPI.GetAccountData(dataType, numLoop, accMask, (TCTradeWrapperAPILib.ADIData)position) != 1)
                                {
                                    continue;
                                }
                                // A position whose Quantity, SumLongQty and SumShortQty are all 0
                                // is skipped; since it never reaches observ, an existing entry for
                                // it is removed when stale symbols are dropped.
                                if (position.Quantity == 0 && position.SumLongQty == 0 && position.SumShortQty == 0)
                                {
                                    continue;
                                }

                                PositionShow pos = null;

                                // Existing entries are updated in place and new ones filled with
                                // the same field mapping, so holders of a PositionShow reference
                                // see the new values.
                                if (pos_dic.ContainsKey(position.Symbol))
                                {
                                    pos = pos_dic[position.Symbol];
                                    pos.Account = position.Account;
                                    pos.Symbol = position.Symbol;
                                    pos.Side = position.Side;
                                    pos.Qty = (int)position.Quantity;
                                    if (TradeAPI == null)
                                    {
                                        return;
                                    }
                                    pos.Currency = TradeAPI.GetProductCurrency(position.Symbol); //項目單位、因為對照表順序不同
                                    // Raw prices carry ten implied decimal places: an OpenPrice of
                                    // 1234500000000 gives an AvgPrice of 123.45, while the _Long
                                    // fields keep the raw values.
                                    pos.AvgPrice = ((decimal)position.OpenPrice) / 10000000000m;
                                    pos.BuyAvgPrice = ((decimal)position.LongAvgPrice) / 10000000000m;
                                    pos.SellAvgPrice = ((decimal)position.ShortAvgPrice) / 10000000000m;
                                    pos.BuyAvgPrice_Long = (position.LongAvgPrice);
                                    pos.SellAvgPrice_Long = (position.ShortAvgPrice);
                                    // A quantity of long.MinValue (unset) is kept as is, as for new
                                    // entries. Any other short quantity is negated, so for example
                                    // 3 becomes -3.
                                    pos.ShortQty = ((decimal)position.SumShortQty == (decimal)long.MinValue ? (decimal)long.MinValue : -1 * (decimal)position.SumShortQty);
                                    pos.LongQty = ((decimal)position.SumLongQty == (decimal)long.MinValue ? (decimal)long.MinValue : (decimal)position.SumLongQty);
                                    // When OpenPrice is long.MinValue both side prices become
                                    // long.MinValue; otherwise they keep the raw, unscaled short
                                    // and long average prices.
                                    pos.ShortAvgPrice = (decimal)(position.OpenPrice == long.MinValue ? long.MinValue : position.ShortAvgPrice);
                                    pos.LongAvgPrice = (decimal)(position.OpenPrice == long.MinValue ? long.MinValue : position.LongAvgPrice);
                                    decimal temp_n;
                                    // FloatProfitByTrade arrives as text and is scaled by the same
                                    // divisor; text that does not parse gives zero.
                                    pos.FloatProfitByTrade = decimal.TryParse(position.GetItemData("FloatProfitByTrade"), out temp_n) ? temp_n / 10000000000m : decimal.Zero;

                                    positionbyAccount[accMask] = pos_dic;
                                }
                                else
                                {
                                    pos = new PositionShow();
                                    pos_dic[position.Symbol] = pos;
                                    pos.Account = position.Account;
                                    pos.Symbol = position.Symbol;
                                    pos.Side = position.Side;
                                    pos.Qty = (int)position.Quantity;
                                    if (TradeAPI == null)
                                    {
                                        return;
                                    }
                                    pos.Currency = TradeAPI.GetProductCurrency(position.Symbol); //項目單位、因為對照表順序不同
                                    pos.AvgPrice = ((decimal)position.OpenPrice) / 10000000000m;
                                    pos.BuyAvgPrice = ((decimal)position.LongAvgPrice) / 10000000000m;
                                    pos.SellAvgPrice = ((decimal)position.ShortAvgPrice) / 10000000000m;
                                    pos.BuyAvgPrice_Long = position.LongAvgPrice;
                                    pos.SellAvgPrice_Long = position.ShortAvgPrice;
                                    pos.ShortQty = (decimal)position.SumShortQty == (decimal)long.MinValue ? (decimal)long.MinValue : -1 * ((decimal)position.SumShortQty);
                                    pos.LongQty = ((decimal)position.SumLongQty == (decimal)long.MinValue ? (decimal)long.MinValue : (decimal)position.SumLongQty);
                                    pos.ShortAvgPrice = (decimal)(position.OpenPrice == long.MinValue ? long.MinValue : position.ShortAvgPrice);
                                    pos.LongAvgPrice = (decimal)(position.OpenPrice == long.MinValue ? long.MinValue : position.LongAvgPrice);
                                    decimal temp_n;
                                    pos.FloatProfitByTrade = decimal.TryParse(position.GetItemData("FloatProfitByTrade"), out temp_n) ? temp_n / 10000000000m : decimal.Zero;
                                    positionbyAccount[accMask] = pos_dic;
                                }

                                observ.Add(position.Symbol);
                            }

                            // Iterates over a copy of the values so entries can be removed;
                            // pos_dic is the same dictionary as positionbyAccount[accMask], so
                            // removing under the lock drops the symbol from both.
                            foreach (PositionShow pos in pos_dic.Values.ToList())
                            {
                                if (!observ.Contains(pos.Symbol))
                                {
                                    lock (positionbyAccount)
                                    {
                                        positionbyAccount[accMask].Remove(pos.Symbol);
                                    }
                                }
                            }

                            #endregion 部位

                            #region 帳戶損益計算

                            // The SelectedAccount totals are refreshed only when this callback is
                            // for the selected account, matched in the same "BrokerID-Account"
                            // form used as the accountMap key.
                            if (SelectedAccount.BrokerID + "-" + SelectedAccount.Account == accMask)
                            {
                                if (positionbyAccount[accMask].ContainsKey(strSymbol))
                                {
                                    SelectedAccount.ShortAvgPrice = positionbyAccount[accMask][strSymbol].ShortAvgPrice;
                                    SelectedAccount.LongAvgPrice = positionbyAccount[accMask][strSymbol].LongAvgPrice;

                                    SelectedAccount.ShortQty = positionbyAccount[accMask][strSymbol].ShortQty;
                                    SelectedAccount.LongQty = positionbyAccount[accMask][strSymbol].LongQty;

                                    // ShortQty is negative here, so a short-only position of 3
                                    // gives SumQty -3 with the short average price, and both sides
                                    // zero gives SumQty 0 and a long.MinValue price. When LongQty
                                    // and ShortQty are both non-zero none of the branches runs,
                                    // and SumQty and SumAvgPrice keep their earlier values.
                                    if (SelectedAccount.LongQty == decimal.Zero && SelectedAccount.ShortQty == decimal.Zero)
                                    {
                                        SelectedAccount.SumQty = decimal.Zero;
                                        SelectedAccount.SumAvgPrice = long.MinValue;
                                    }
                                    else if (SelectedAccount.LongQty == decimal.Zero)
                                    {
                                        SelectedAccount.SumQty = SelectedAccount.ShortQty;
                                        SelectedAccount.SumAvgPrice = SelectedAccount.ShortAvgPrice;
                                    }
                                    else if (SelectedAccount.ShortQty == decimal.Zero)
                                    {
                                        SelectedAccount.SumQty = SelectedAccount.LongQty;
                                        SelectedAccount.SumAvgPrice = SelectedAccount.LongAvgPrice;
                                    }

                                    SelectedAccount.FloatProfitByTrade = positionbyAccount[accMask][strSymbol].FloatProfitByTrade;
                                }
                                else
                                {
                                    // The current symbol has no entry for this account, either
                                    // never reported or dropped with all quantities zero, so both
                                    // sides and the sum go to zero quantity and a long.MinValue
                                    // price.
                                    SelectedAccount.LongQty = decimal.Zero;
                                    SelectedAccount.ShortQty = decimal.Zero;

                                    SelectedAccount.LongAvgPrice = long.MinValue;
                                    SelectedAccount.ShortAvgPrice = long.MinValue;

                                    SelectedAccount.SumQty = decimal.Zero;
                                    SelectedAccount.SumAvgPrice = long.MinValue;
                                }
                            }

                            break;
                        }
                        #endregion 帳戶損益計算
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
