/*
 * Timer callback that turns the newest report-count snapshot into per-account order and fill
 * counts and totals. Older queued snapshots are discarded. Each snapshot is a string of
 * "key:order,fill" entries separated by semicolons. Each key is relabelled as broker name plus
 * account, and each pair of counts is stored in two dictionaries. The two totals go to the
 * floating-mode display data. Any exception is logged and swallowed, so the callback never throws
 * back into the timer.
 */
using CefSharp;
using CefSharp.Wpf;
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.IO.Path;
using Timer = System.Threading.Timer;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        #region 下單量、群下量計算
        private void PopReportCount(object state)
        {
            try
            {
                // The timer is disposed and cleared on entry, so each scheduling fires this
                // callback only once.
                if (PopReportCountTimer != null)
                {
                    PopReportCountTimer.Dispose();
                    PopReportCountTimer = null;
                }
                if (reportCount_stack.Count > 0)
                {
                    // Pop takes the most recently pushed snapshot, and Clear drops every older
                    // one, so only the latest state is parsed.
                    string text = reportCount_stack.Pop();
                    reportCount_stack.Clear();
                    // The dictionaries are rebuilt from scratch, so accounts absent from the
                    // newest snapshot disappear.
                    dict_orderCount.Clear();
                    dict_fillCount.Clear();
                    int orderSum = 0;
                    int fillSum = 0;
                    // For "B1-123:12,5;B2-456:x,3;", the trailing empty entry is skipped. Parsing
                    // gives order counts 12 and 0 and fill counts 5 and 3, with orderSum 12 and
                    // fillSum 8.
                    string[] reportCount_array = text.Trim().Split(';');
                    foreach (string reportCount in reportCount_array)
                    {
                        if (reportCount.Trim().Length > 0)
                        {
                            // Entries without a colon are ignored, and any text after a second
                            // colon is dropped.
                            string[] reportCount_key_value = reportCount.Split(':');
                            if (reportCount_key_value.Length > 1)
                            {
                                string key = reportCount_key_value[0];
                                string value = reportCount_key_value[1];

                                //轉換BrokerID為BrokerName
                                string BrokerID = "";
                                string BrokerName = "";
                                string Account = "";
                                // The first dash-separated part is the broker ID and the last is
                                // the account; middle parts are ignored. A key without a dash
                                // keeps its raw form.
                                string[] account_array = key.Split('-');
                                if (account_array.Length > 1)
                                {
                                    BrokerID = account_array[0];
                                    if (SystemManager.TradeAccount.dict_broker_name.ContainsKey(BrokerID))
                                    {
                                        BrokerName = SystemManager.TradeAccount.dict_broker_name[BrokerID];
                                    }
                                    else
                                    {
                                        BrokerName = BrokerID;
                                    }
                                    Account = account_array[account_array.Length - 1];
                                }
                                // The key is replaced only when both parts are non-empty, so "B1-"
                                // stays "B1-".
                                if (BrokerName != "" && Account != "")
                                {
                                    key = BrokerName + " " + Account;
                                }

                                string[] value_array = value.Split(',');
                                // Entries with fewer than two comma-separated counts are left out
                                // of both dictionaries.
                                if (value_array.Length > 1)
                                {
                                    int reportCount_Sub = 0;
                                    int fill_Sub = 0;
                                    if (int.TryParse(value_array[0], out reportCount_Sub))
                                    {
                                        orderSum += reportCount_Sub;
                                        // A duplicate key overwrites the earlier dictionary value,
                                        // but both entries still add to the sums.
                                        dict_orderCount[key] = reportCount_Sub;
                                    }
                                    else
                                    {
                                        // An unparseable count is recorded as zero and adds
                                        // nothing to the total.
                                        dict_orderCount[key] = 0;
                                    }
                                    if (int.TryParse(value_array[1], out fill_Sub))
                                    {
                                        fillSum += fill_Sub;
                                        dict_fillCount[key] = fill_Sub;
                                    }
                                    else
                                    {
                                        dict_fillCount[key] = 0;
                                    }
                                }
                            }
                        }
                    }
                    // The dictionaries are updated even when no floating-mode data exists; only
                    // the totals are skipped.
                    if (FloatingModeUserControl.floatingModeData != null)
                    {
                        FloatingModeUserControl.floatingModeData.OrderCount = orderSum;
                        FloatingModeUserControl.floatingModeData.FillCount = fillSum;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, Application.Current, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

    }
}
