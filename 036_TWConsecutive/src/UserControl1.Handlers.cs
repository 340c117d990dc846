using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;
using static I4Framework.Define;

namespace TWConsecutive
{
    /// <summary>The strategies of cbStrategy, in its item order.</summary>
    public enum StrategyTag { Strangle, StraddleOrStrip, CoveredOrCollar, SpreadOrRatioOrSynthetic, Custom }

    public partial class UserControl1
    {
        /// <summary>
        /// Unsubscribes an underlying future after its first quote has placed the strikes
        /// (UpdateComboBoxStrike1 subscribes it only for that).
        /// </summary>
        private class FutureQuoteHandler
        {
            public UserControl1 Owner;
            public GarviRex.QuoteDataFuture quote;

            public void UnsubscribeQuote()
            {
                try
                {
                    Quote.UnSubSymbol(Owner.QuoteAPI, 1, quote.Symbol);
                }
                catch (Exception ex)
                {
                    Owner.WriteLog(string.Format("{0}", ex), true);
                }
            }
        }

        /// <summary>
        /// 建立報價與交易連線: run on its own thread by the constructor. The strategies are kept and
        /// sent through the trade client, so it is connected here too, and its report book is read
        /// once at connect.
        /// </summary>
        private void ConnectQuoteApi()
        {
            try
            {
                QuoteAPI = new GarviRex.LormeLinAPIEx();
                QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;
                QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                QuoteAPI.OnSetTopic += QuoteAPI_OnSetTopic;
                Quote.Connect(QuoteAPI);

                TradeAPI = new CTCTradeAPIEx();
                TradeAPI.OnCommandMsg += TradeAPI_OnCommandMsg;
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                TradeAPI.OnExecutionReport += TradeAPI_OnExecutionReport;
                TradeAPI.OnReportReset += TradeAPI_OnReportReset;
                // The core sends a report reset once connected: the report book is read then.
                TradeAPI.Connect(".", m_strTCSystemName, Util.RSADecrypt(Prop.AppServiceKey), 0);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 釋放連線: run on its own thread once the panel has left its host; the strategies go on
        /// running at the core.
        /// </summary>
        private void ReleaseConnections()
        {
            try
            {
                widget_UpdateStrategyPrice?.Stop();
                widget_CheckUnSub?.Stop();
                widget_ChangeSymbolOPT2?.Stop();
                worker_LoadStrategy?.Stop();
                worker_ExecutionReport?.Stop();
                WiddgetColumnSizeChange?.Stop();
                if (TradeAPI != null)
                {
                    TradeAPI.OnCommandMsg -= TradeAPI_OnCommandMsg;
                    TradeAPI.OnAccountUpdate -= TradeAPI_OnAccountUpdate;
                    TradeAPI.OnExecutionReport -= TradeAPI_OnExecutionReport;
                    TradeAPI.OnReportReset -= TradeAPI_OnReportReset;
                    TradeAPI.Disconnect();
                    TradeAPI = null;
                }
                if (QuoteAPI != null)
                {
                    QuoteAPI.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
                    QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                    QuoteAPI.OnSetTopic -= QuoteAPI_OnSetTopic;
                    QuoteAPI = Quote.UnInit(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void ShowMessageBox(string messageBoxText)
        {
            new InfoDialog { tbMsg = { Text = messageBoxText } }.ShowDialog();
        }

        /// <summary>
        /// Hands the host the panel's setting, read back by UserControl_DataContextChanged:
        /// "lock,account,leg1^leg2^side1^side2^qty^layout" (lock "True" when the account is locked;
        /// sides 1 buy, 2 sell).
        /// </summary>
        private void WriteUserSetting()
        {
            try
            {
                if (!m_isInit)
                {
                    return;
                }
                string strLegs = m_symbol1 + "^" + m_symbol2 + "^" + (cbBuySell1.SelectedIndex + 1) + "^" + (cbBuySell2.SelectedIndex + 1) + "^" + tBoxVolume.Text + "^" + m_sMyLayoutName;
                string strSetting = (AccountSelector.IsEnabled ? "False" : "True") + "," + m_strSelectedAccMask + "," + strLegs;
                Func.SendMessage(this, MessageType.WriteUserSetting, strSetting, "DockTrader_WriteUserSetting");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Keeps the strategy list's columns as "visible|order|width" (comma lists, one entry a
        /// column) in TWConsecutive_ColumnSetting.
        /// </summary>
        internal void SaveColumnSetting()
        {
            Dispatcher.Invoke(() =>
            {
                try
                {
                    var cols = dataGrid1.Columns;
                    m_strColumnVisible = string.Join(",", cols.Select(c => c.Visibility == Visibility.Visible ? "1" : "0"));
                    m_strColumnOrder = string.Join(",", cols.Select(c => c.DisplayIndex));
                    m_strColumnWidth = string.Join(",", cols.Select(c => (int)c.ActualWidth));
                    Func.SetAppCommonProperty("TWConsecutive_ColumnSetting", m_strColumnVisible + "|" + m_strColumnOrder + "|" + m_strColumnWidth);
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true);
                }
            });
        }

        /// <summary>
        /// Applies the column setting the layout gave (m_strColumnVisible/Order/Width) or else the
        /// saved one; entries that do not fit the columns are left alone.
        /// </summary>
        private void RestoreColumnSetting()
        {
            try
            {
                string[] saved = Func.GetAppCommonProperty("TWConsecutive_ColumnSetting", "").Split('|');
                Func<string, int, string[]> part = (given, i) => (string.IsNullOrEmpty(given) ? (saved.Length > i ? saved[i] : "") : given).Split(',');
                string[] visible = part(m_strColumnVisible, 0), order = part(m_strColumnOrder, 1), width = part(m_strColumnWidth, 2);
                var cols = dataGrid1.Columns;
                for (int i = 0; i < cols.Count; i++)
                {
                    if (i < visible.Length && (visible[i] == "0" || visible[i] == "1"))
                    {
                        cols[i].Visibility = visible[i] == "1" ? Visibility.Visible : Visibility.Collapsed;
                    }
                    if (i < width.Length && double.TryParse(width[i], out double w) && w > 0)
                    {
                        cols[i].Width = w;
                    }
                }
                int[] index = order.Select(o => int.TryParse(o, out int n) ? n : -1).ToArray();
                if (index.Length == cols.Count && index.OrderBy(n => n).SequenceEqual(Enumerable.Range(0, cols.Count)))
                {
                    for (int d = 0; d < cols.Count; d++)
                    {
                        cols[Array.IndexOf(index, d)].DisplayIndex = d;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Sends a stopped strategy again with what is left of it: the order kept in NewOrder2,
        /// under the next start count ("&lt;key&gt;_&lt;n&gt;"), so its reports join the same row.
        /// </summary>
        private void StartStrategy(ConditionRowData row)
        {
            try
            {
                string[] f = row.NewOrder2.Split(',');
                if (row.StartStatus || !row.ChkEnable || TradeAPI == null || row.LeaveQty <= 0 || f.Length < 17)
                {
                    return;
                }
                row.startTimes++;
                NOPFutOpt order = new NOPFutOpt
                {
                    BrokerID = f[0], Account = f[1], SymbolA = f[2], SymbolB = f[3], Price = f[4], Side1 = int.Parse(f[5]), Side2 = int.Parse(f[6]),
                    TimeInForce = int.Parse(f[7]), OrderType = int.Parse(f[8]), TouchPrice = f[9], TouchField = int.Parse(f[10]), TouchCondition = int.Parse(f[11]),
                    OrderQty = row.LeaveQty, PositionEffect = int.Parse(f[13]), Synthetic = int.Parse(f[14]), Consecutive = int.Parse(f[15]), Strategy = f[16],
                    NumberOfRetries = m_iRetriesTime - 1, UserKey1 = row.UserKey1 + "_" + row.startTimes,
                };
                int ret = TradeAPI.NewOrder2(5, order);
                SystemLogger(LogStatus.DEBUG, this, "[StartStrategy][NewOrder2] ret=" + ret + " ●[UserKey1]" + order.UserKey1 + " ●[OrderQty]" + order.OrderQty);
                row.UserStop = false;
                row.StartStatus = ret >= 0;
                if (ret < 0)
                {
                    row.Memo = Util.GetNewOrderErrorMsg(ret) + "(" + ret + ")";
                }
                string iniPath = Prop.AppUsersRootPath + "TWConsecutive_" + row.LoginID + ".ini";
                IniFileHelper.WriteValue(row.Section, "StartTimes", row.startTimes.ToString(), iniPath);
                IniFileHelper.WriteValue(row.Section, "StartStatus", row.StartStatus.ToString(), iniPath);
                IniFileHelper.WriteValue(row.Section, "UserStop", row.UserStop.ToString(), iniPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>Stops a running strategy: its working order is cancelled at the core.</summary>
        private void StopStrategy(ConditionRowData row)
        {
            try
            {
                if (!row.StartStatus)
                {
                    return;
                }
                if (TradeAPI != null && !string.IsNullOrEmpty(row.ReportID))
                {
                    int ret = TradeAPI.CancelOrder(row.ReportID, "");
                    SystemLogger(LogStatus.DEBUG, this, "[StopStrategy][CancelOrder] ret=" + ret + " ●[ReportID]" + row.ReportID);
                }
                row.UserStop = true;
                row.StartStatus = false;
                row.Memo = DateTime.Now.ToString("HH:mm:ss") + " " + memo_string_user_stop;
                string iniPath = Prop.AppUsersRootPath + "TWConsecutive_" + row.LoginID + ".ini";
                IniFileHelper.WriteValue(row.Section, "StartStatus", row.StartStatus.ToString(), iniPath);
                IniFileHelper.WriteValue(row.Section, "UserStop", row.UserStop.ToString(), iniPath);
                IniFileHelper.WriteValue(row.Section, "Memo", row.Memo, iniPath);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Asks before deleting unless the warning was turned off (TWConsecutive_ShowDelWarning,
        /// kept by ConfirmWindow).
        /// </summary>
        private bool ConfirmDelete()
        {
            if (Func.GetAppCommonProperty("TWConsecutive_ShowDelWarning", "0").ToString() == "1")
            {
                return true;
            }
            ConfirmWindow confirm = new ConfirmWindow(this) { Owner = Window.GetWindow(this) };
            confirm.tbMsg.Text = Func.GetResource("TWConsecutive.DelWarning", "是否刪除策略").ToString();
            confirm.tbChkbox.Text = Func.GetResource("TWConsecutive.MsgBox.k18", "下次不再提示").ToString();
            return confirm.ShowDialog() == true;
        }

        /// <summary>Stops the strategy, takes its row off the list and its section out of the strategy file.</summary>
        private void DeleteStrategy(ConditionRowData row)
        {
            StopStrategy(row);
            ConditionList1.Remove(row);
            list_strategy_symbol.Remove(row.SymbolID1);
            list_strategy_symbol.Remove(row.SymbolID2);
            IniFileHelper.WriteValue(row.Section, null, null, Prop.AppUsersRootPath + "TWConsecutive_" + row.LoginID + ".ini");
            WidgetCheckUnSubQueue.Enqueue("UnSub");
            if (widget_CheckUnSub == null)
            {
                widget_CheckUnSub = new Widget_CheckUnSub(this);
                widget_CheckUnSub.Start();
            }
            else
            {
                widget_CheckUnSub.Resume();
            }
        }

        /// <summary>The row of a row's own control, else the selected row.</summary>
        private ConditionRowData RowOf(object sender) =>
            (sender as FrameworkElement)?.DataContext as ConditionRowData ?? dataGrid1.SelectedItem as ConditionRowData;

        private void BtnStart_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItem is ConditionRowData row) StartStrategy(row);
        }

        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {
            if (dataGrid1.SelectedItem is ConditionRowData row) StopStrategy(row);
        }

        private void BtnStartAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ConditionRowData row in ConditionList1.ToList()) StartStrategy(row);
        }

        private void BtnStopAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (ConditionRowData row in ConditionList1.ToList()) StopStrategy(row);
        }

        private void BtnDelStrategy_Click(object sender, RoutedEventArgs e)
        {
            ConditionRowData row = RowOf(sender);
            if (row != null && ConfirmDelete()) DeleteStrategy(row);
        }

        private void BtnDelAllStrategy_Click(object sender, RoutedEventArgs e)
        {
            if (ConditionList1.Count > 0 && ConfirmDelete())
            {
                foreach (ConditionRowData row in ConditionList1.ToList()) DeleteStrategy(row);
            }
        }

        /// <summary>The row's box starts or stops its strategy, and then shows whether it runs.</summary>
        private void DataGrid1CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox box = sender as CheckBox;
            ConditionRowData row = RowOf(sender);
            if (box == null || row == null) return;
            if (box.IsChecked == true) StartStrategy(row); else StopStrategy(row);
            box.SetCurrentValue(CheckBox.IsCheckedProperty, row.StartStatus);
        }

        /// <summary>Start, stop and delete act on the strategy list, so they are off on the other tabs.</summary>
        private void Tab1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.OriginalSource != tab1) return;
            bool bStrategyList = tab1.SelectedItem == tabItem1;
            strategyButtonPanel.IsEnabled = bStrategyList;
            btnDelStrategy.IsEnabled = bStrategyList;
            btnDelAllStrategy.IsEnabled = bStrategyList;
        }

        /// <summary>The setting row wraps within the panel's width, also where the host gives it unbounded room.</summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            gridSetting.MaxWidth = e.NewSize.Width;
        }
    }
}
