/*
 * Turns the trade API's scaled integer prices into decimals, and sends cancel and replace requests
 * through _tradeApi, skipping a repeat cancel for the same report that comes inside
 * CancelTimerWaitTime milliseconds. It builds API objects the same way in each case: read the
 * terminal's install path from the registry, load the object through LoadApi when
 * Components\ApiLoader64.dll exists there, and otherwise construct the class directly. Simulated
 * position changes are buffered per symbol in dict_setSimPosition and setSimPositionQueue, then
 * flushed by a one-shot timer about one second after the last change. Order re-queries share
 * list_ReQueryOrder and reloadTimer_queryOrder with ReloadTimeOut, which ends the reload after ten
 * seconds and triggers a report reset.
 */
namespace TCoreOrderService
{
    using System;
    using TCTradeWrapperAPILib;
    using TCTradeAdvAPILib;
    using Puzzle.Interfaces.Infrastructure;
    using System.IO;
    using Microsoft.Win32;
    using System.Diagnostics;
    using System.Runtime.InteropServices;
    using System.Runtime;
    using Puzzle.Predefine.Domains.Services.Order;
    using System.Collections.Generic;
    using Puzzle.Predefine.Interfaces;
    using System.Threading;
    using I4Framework;
    using static I4Framework.Define;
    using TCoreAPI;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using System.Xml.Linq;
    using System.Linq;
    using System.Collections.Concurrent;

    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        #region 私有實作

        /// <summary>
        /// 轉換價格
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        /// <returns></returns>
        public decimal TCoreConvertToDecimal(string symbolkey, long lng)
        {
            // Calls the three-argument overload and discards the digit count, so both overloads
            // return the same value.
            int Digit;
            return TCoreConvertToDecimal(symbolkey, lng, out Digit);
        }
        public decimal TCoreConvertToDecimal(string symbolkey, long lng, out int digit)
        {
            // The digit count stays -1 when the method returns early or when instrument info "2"
            // comes back empty, which lets a caller tell that no digit count was found.
            digit = -1;

            #region 先查詢小數點應有位數供格式化用

            try
            {

                // A null or empty symbol, long.MinValue (used here as "no value") and zero each
                // return 0 before any instrument lookup, so digit is still -1 for them.
                if (string.IsNullOrEmpty(symbolkey)) return 0;
                if (lng == long.MinValue) return 0;
                if (lng == 0) return 0;

                // The text returned for info key "2" is read as a decimal string, and the number
                // of characters after its point becomes digit. For example, "0.25" gives 2 and "1"
                // gives 0.
                string Digit = TCoreAPI.Util.GetSingleInstrumentInfo("2", symbolkey);
                if (!string.IsNullOrEmpty(Digit))
                {
                    if (Digit.Contains("."))
                    {
                        string[] lsDigit = Digit.Split('.');

                        // Only the segment after the first dot is counted. A string with several
                        // dots would count just the characters between the first and second dot.
                        digit = lsDigit[1].Length;
                    }
                    else
                    {
                        digit = 0;
                    }
                }

                #region 確認是否為貨幣轉換

                try
                {

                    // The flag is set when either quote factor parses to a value above 1. A value
                    // of exactly 1, a missing value or unparsable text leaves it false.
                    bool IsFiat = false;

                    string quoteMultiplier = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteMultiplier, symbolkey);
                    string quoteDenominator = TCoreAPI.Util.GetSingleInstrumentInfo(QuoteDenominator, symbolkey);

                    decimal d_quoteMultiplier = 0;
                    decimal d_quoteDenominator = 0;

                    if (quoteMultiplier != null)
                    {
                        // When TryParse fails, the factor is left at 0, so it neither sets the
                        // flag nor scales the value.
                        decimal.TryParse(quoteMultiplier, out d_quoteMultiplier);
                        if (d_quoteMultiplier > 1)
                        {
                            IsFiat = true;
                        }
                    }

                    if (quoteDenominator != null)
                    {
                        decimal.TryParse(quoteDenominator, out d_quoteDenominator);
                        if (d_quoteDenominator > 1)
                        {
                            IsFiat = true;
                        }
                    }

                    if (IsFiat)
                    {
                        // When either quote factor is above 1 the scaled value is also multiplied
                        // by the quote multiplier, e.g. lng 15000000000 with multiplier 100 gives
                        // 1.5 * 100 = 150. A missing multiplier counts as 1. A denominator above
                        // 1 only sets the flag; it shapes the fraction display, not the value.
                        if (d_quoteMultiplier <= 0) d_quoteMultiplier = 1;
                        return Normalize((decimal)lng * d_quoteMultiplier / (decimal)10000000000);
                    }
                    // With no quote factor above 1, the price is lng scaled down by ten to the
                    // tenth power. For example, 12345000000000 becomes 1234.5.
                    return Normalize((decimal)lng / (decimal)10000000000);
                }
                catch (Exception)
                {
                }

                #endregion

            }
            catch
            {
                // Anything thrown by the digit lookup lands here and yields 0. Failures in the
                // quote-factor block are swallowed by the inner catch and reach the final return 0
                // instead.
                return 0;
            }
            #endregion

            // Reached only after the inner try threw. digit keeps whatever value the digit lookup
            // already set, so a caller can get a digit count together with a zero price.
            return 0;
        }
        decimal Normalize(decimal value)
        {
            // Dividing a decimal by one written with 28 fractional zeros keeps its value but drops
            // trailing zeros from its scale. For example, 1234.5000000000 comes back as 1234.5, so
            // later formatting shows no padding.
            return value / 1.0000000000000000000000000000m;
        }
        #region COM APIS

        /// <summary>
        /// 根據回傳報表的代碼來取消報價
        /// </summary>
        /// <param name="reportID"></param>
        /// <param name="param">InetAddr，查詢目標 IP 和 Port，格式：目標IP:IP Port，或是留空</param>
        public void CancelOrder(string reportID, string param = "")
        {
            try
            {
                // param is passed unchanged to the trade API. The documented form is target IP and
                // port separated by a colon, or empty.
                _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param);
                int ret = 0;
                bool cancel = false;
                DateTime cancelTime;
                // dict_reportID_cancelTime holds the time of the last cancel sent for each report.
                // A request within CancelTimerWaitTime milliseconds of that time is dropped; an
                // older entry is removed and the cancel goes ahead.
                if (dict_reportID_cancelTime.TryGetValue(reportID, out cancelTime))
                {
                    DateTime now = DateTime.Now;
                    if (now.Subtract(cancelTime).TotalMilliseconds <= CancelTimerWaitTime)
                    {
                        cancel = true;
                    }
                    else
                    {
                        // TryRemove writes the removed time into now, and that value is not used
                        // afterwards.
                        dict_reportID_cancelTime.TryRemove(reportID, out now);
                    }
                }
                if (cancel)
                {
                    _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param + " --> already doing CancelOrder");
                    return;
                }
                // The timestamp is stored after the call whatever ret is, so a cancel that returns
                // an error code still blocks repeats for the wait window. A call that throws
                // stores no timestamp.
                ret = _tradeApi.CancelOrder(reportID, param);
                dict_reportID_cancelTime[reportID] = DateTime.Now;
                _logManager.Debug(this, "[CancelOrder] reportID=" + reportID + " param=" + param + " --> return=" + ret);
            }
            catch (Exception e)
            {
                // Exceptions are written only to Trace, not to _logManager, so they do not appear
                // in the service log.
                Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Passes straight through with no duplicate window. The debug line is written after the
        /// call, so it appears only when the call did not throw.
        /// </summary>
        public void CancelSpreadOrder(string reportID)
        {
            try
            {
                _tradeApi.CancelSpreadOrder(reportID);
                _logManager.Debug(this, "[CancelSpreadOrder] reportID=" + reportID);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// 改單
        /// </summary>
        /// <param name="replaceExecType">
        ///  ReplaceExecType 改單方式，可以為下列的值：
        ///  0 - 改變 Price。
        ///  1 - 改變 OrderQty(Qty)。
        ///  2 - 同時改變 Price 和 OrderQty。
        ///  3 - 取消剩餘 Leaves 的量。
        ///  5 - 改變 OrderQty 以符合 Leaves 成交情況。
        ///  8 - 將停止單轉換為限價單(StopLimit轉為Limit)。
        ///  9 - 將限價單轉換為停止單(limit轉為Stop)。
        /// </param>
        /// <param name="report_id"></param>
        /// <param name="qty"></param>
        /// <param name="symbol"></param>
        /// <param name="price"></param>
        /// <param name="stop_price"></param>
        /// <param name="time_in_force">
        ///TimeInForce
        ///委託書的有效時間型態，可以為下列的值，如果為 -1 則會使用原始的有效時間型態：
        ///0 – Day，當日有效。
        ///1 – GTC。
        ///2 – OPG。
        ///3 – IOC。
        ///4 – FOK。
        ///5 – GTX。
        ///6 – GTD。
        ///注意：請格 TradingTime 資料項目。
        /// </param>
        public void ReplaceOrder(int replaceExecType, string report_id, int qty, string symbol,
            decimal price, decimal stop_price, int time_in_force = -1)
        {
            try
            {
                _logManager.Debug(this, "[ReplaceOrder] replaceExecType=" + replaceExecType + " report_id=" + report_id + " qty=" + qty + " symbol=" + symbol + " price=" + price + " stop_price=" + stop_price);
                // The request is filled according to replaceExecType. Fields not set below keep
                // the defaults of a freshly built NOPReplaceOrder.
                NOPReplaceOrder NOP = new NOPReplaceOrder();
                NOP.ReplaceExecType = replaceExecType;
                NOP.ReportID = report_id;
                // The quantity is sent only when the exec type changes quantity (1 or 2). For
                // other types, the qty argument is ignored.
                if (replaceExecType == 1 || replaceExecType == 2)
                    NOP.OrderQty = qty;
                if (replaceExecType == 0 || replaceExecType == 2)
                {
                    // long.MinValue means "no price". For types 0 and 2, the price is turned into
                    // the API's integer form by ConvertToTrade, which takes the symbol and the
                    // price text.
                    if (price != long.MinValue)
                        NOP.Price = TCoreAPI.Util.ConvertToTrade(symbol, price.ToString());
                }
                if (replaceExecType == 8 || replaceExecType == 9)
                {
                    // For types 8 and 9, the price is cast to long directly, with no symbol
                    // conversion, so any fraction is cut off. For example, 12.7 is sent as 12.
                    if (price != long.MinValue)
                        NOP.Price = (long)price;
                }
                // A stop price is sent for any exec type, unless it is 0 or long.MinValue.
                if (stop_price != 0 && stop_price != long.MinValue)
                    NOP.StopPrice = TCoreAPI.Util.ConvertToTrade(symbol, stop_price.ToString());
                // Only values of 1 or more are set. The default -1 leaves the field unset, and so
                // does 0 (Day), so the order's own time in force applies.
                if (time_in_force >= 1)
                {
                    NOP.TimeInForce = time_in_force;
                }
                int ret = _tradeApi.ReplaceOrder(NOP);
                _logManager.Debug(this, "[ReplaceOrder] ReportID=" + NOP.ReportID + " ReplaceExecType=" + NOP.ReplaceExecType + " OrderQty=" + NOP.OrderQty + " Price=" + NOP.Price + " StopPrice=" + NOP.StopPrice + " TimeInForce=" + NOP.TimeInForce + " ret=" + ret);
                // A negative return is an error code. It is turned into text, written to the
                // system log, then shown in a modal dialog on the UI thread. BeginInvoke queues
                // the dialog, so this method returns without waiting for the user.
                if (ret < 0)
                {
                    string errMsg = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                    Func.SystemLogger(LogStatus.Err, this, "[ReplaceOrder] error message = " + errMsg + " ReportID = " + NOP.ReportID);
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                    {
                        // The dialog is built with the error text, with the "no" button hidden and
                        // the "ok" button's margin cleared, leaving one acknowledgement button.
                        System.Windows.Window dialog = new DialogWindow(false)
                        {
                            Owner = System.Windows.Application.Current.MainWindow,
                            txtBlock1 = { Text = errMsg },
                            btn_no = { Visibility = System.Windows.Visibility.Collapsed },
                            btn_ok = { Margin = new System.Windows.Thickness(0) }
                        };
                        dialog.ShowDialog();
                    }));
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged through _logManager and no dialog is shown.
                _logManager.Error(this, e);
            }
        }

        #endregion


        /// <summary>
        /// Loads the advanced trade API from the terminal's install folder through the ApiLoader.
        /// If that fails or the loader is not present, it falls back to creating the client class
        /// itself.
        /// </summary>
        private TradeAdvAPI GetTradeAdvAPI()
        {
            TradeAdvAPI TradeAdvAPI = null;
            // The load runs on a new thread that is joined at once, so the caller blocks until it
            // finishes. The result comes back through the captured local.
            Thread t = new Thread(new ThreadStart(() =>
            {
                try
                {
                    #region 取得TCore.exe的傳輸函式庫

                    // Registry.GetValue returns null only when the key is missing. If the key
                    // exists but has no "TCore" value, the "" default comes back, the WOW6432Node
                    // path is not tried, and File.Exists("") fails.
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (value != null)
                    {
                        TCorePath = value.ToString();
                    }
                    else
                    {
                        value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                    }
                    // The registry value is the path of the terminal executable. The loader is
                    // expected in the Components folder beside it.
                    if (File.Exists(TCorePath))
                    {
                        FileInfo WorkFolder = new FileInfo(TCorePath);
                        if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            // SetDllDirectory changes the DLL search path for the whole process,
                            // so later native loads also look in Components.
                            SetDllDirectory(WorkFolder.DirectoryName + @"\Components");
                            // LoadApi is given the install folder and a DLL file name here. If the
                            // returned object cannot be cast, an InvalidCastException is caught
                            // below and the result stays null.
                            var x = LoadApi(WorkFolder.DirectoryName, "TCTradeAdvAPI.dll");
                            TradeAdvAPI = (TradeAdvAPI)x;

                            _logManager.Debug(string.Format("[{0}] GetTradeAdvAPI use ApiLoader.dll", this._shortID));
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    _logManager.Error(this, e);
                }
            }));
            t.Start();
            t.Join();

            // Any failure above (missing key, file or loader, or an exception) leaves the result
            // null, and the client class is then created itself.
            if (TradeAdvAPI == null)
            {
                TradeAdvAPI = new TradeAdvAPI();
                _logManager.Debug(string.Format("[{0}] GetTradeAdvAPI use new api", this._shortID));
            }

            return TradeAdvAPI;
        }

        #region 系統全域變數及物件宣告

        /// <summary>
        /// Same load-or-fallback pattern as GetTradeAdvAPI, but the loader is only tried when
        /// ApiLoader_is_ready is set; otherwise the class is created directly.
        /// </summary>
        static RPTExecutionReport GetReportItem()
        {
            RPTExecutionReport report = null;
            // ApiLoader_is_ready gates the loader attempt. When it is false, the worker thread is
            // never started and a new RPTExecutionReport is returned.
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        #region 取得TCore.exe的傳輸函式庫

                        object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                        string TCorePath = "";
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                        else
                        {
                            value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                            if (value != null)
                            {
                                TCorePath = value.ToString();
                            }
                        }
                        if (File.Exists(TCorePath))
                        {
                            FileInfo WorkFolder = new FileInfo(TCorePath);
                            if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                SetDllDirectory(WorkFolder.DirectoryName + @"\Components");

                                // The item is requested by the identifier
                                // "TCore.TradeRptExecutionReportItem.1" rather than by a DLL file
                                // name.
                                var x = LoadApi(WorkFolder.DirectoryName, "TCore.TradeRptExecutionReportItem.1");

                                report = (RPTExecutionReport)x;
                            }
                        }
                        #endregion
                    }
                    catch (Exception e)
                    {
                        // Failures are written as warnings under "Common", because this static
                        // method has no instance to log against.
                        Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
                t.Start();
                t.Join();
            }

            if (report == null)
                report = new RPTExecutionReport();

            return report;
        }

        /// <summary>
        /// Creates a position item the same way: the loader first when ApiLoader_is_ready is set,
        /// then the class itself.
        /// </summary>
        ADIPosition GetPositionItem()
        {
            ADIPosition position = null;
            // Same gate and worker thread as GetReportItem, with the position item identifier.
            if (ApiLoader_is_ready)
            {
                Thread t = new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        #region 取得TCore.exe的傳輸函式庫

                        object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                        string TCorePath = "";
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                        else
                        {
                            value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                            if (value != null)
                            {
                                TCorePath = value.ToString();
                            }
                        }
                        if (File.Exists(TCorePath))
                        {
                            FileInfo WorkFolder = new FileInfo(TCorePath);
                            if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                SetDllDirectory(WorkFolder.DirectoryName + @"\Components");

                                var x = LoadApi(WorkFolder.DirectoryName, "TCore.TradeDataPositionItem.1");

                                position = (ADIPosition)x;
                            }
                        }
                        #endregion
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                    }
                }));
                t.Start();
                t.Join();
            }
            if (position == null)
                position = new ADIPosition();
            return position;
        }

        /// <summary>
        /// Unlike the report and position getters, this one runs the registry lookup and load on
        /// the calling thread, without a separate thread.
        /// </summary>
        ADIMargin GetMarginItem()
        {
            ADIMargin Margin = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    #region 取得TCore.exe的傳輸函式庫
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (value != null)
                    {
                        TCorePath = value.ToString();
                    }
                    else
                    {
                        value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                    }
                    if (File.Exists(TCorePath))
                    {
                        FileInfo WorkFolder = new FileInfo(TCorePath);
                        if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(WorkFolder.DirectoryName + @"\Components");

                            // The cast is inline, so a load that returns the wrong type throws
                            // here and ends in the catch, leaving the fallback to construct the
                            // item.
                            Margin = (ADIMargin)LoadApi(WorkFolder.DirectoryName, "TCore.TradeDataMarginItem.1");
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            if (Margin == null)
                Margin = new ADIMargin();
            return Margin;
        }
        /// <summary>
        /// Same calling-thread pattern as GetMarginItem, with the account identifier.
        /// </summary>
        ADIAccount GetAccountItem()
        {
            ADIAccount Account = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    #region 取得TCore.exe的傳輸函式庫
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (value != null)
                    {
                        TCorePath = value.ToString();
                    }
                    else
                    {
                        value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                    }
                    if (File.Exists(TCorePath))
                    {
                        FileInfo WorkFolder = new FileInfo(TCorePath);
                        if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(WorkFolder.DirectoryName + @"\Components");

                            Account = (ADIAccount)LoadApi(WorkFolder.DirectoryName, "TCore.TradeDataAccount.1");
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            if (Account == null)
                Account = new ADIAccount();
            return Account;
        }

        /// <summary>
        /// This getter is not gated by ApiLoader_is_ready: it always tries the loader on a joined
        /// worker thread before falling back.
        /// </summary>
        adiPositionTracker GetPositionTrackerItem()
        {
            adiPositionTracker positionTracker = null;
            Thread t = new Thread(new ThreadStart(() =>
           {
               try
               {
                    #region 取得TCore.exe的傳輸函式庫

                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                   string TCorePath = "";
                   if (value != null)
                   {
                       TCorePath = value.ToString();
                   }
                   else
                   {
                       value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                       if (value != null)
                       {
                           TCorePath = value.ToString();
                       }
                   }
                   if (File.Exists(TCorePath))
                   {
                       FileInfo WorkFolder = new FileInfo(TCorePath);
                       if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                       {
                           SetDllDirectory(WorkFolder.DirectoryName + @"\Components");

                           // The identifier passed here is "PositionTracker", with no numeric
                           // suffix as in the other identifiers.
                           var x = LoadApi(WorkFolder.DirectoryName, "PositionTracker");

                           positionTracker = (adiPositionTracker)x;
                       }
                   }
                    #endregion
                }
               catch (Exception e)
               {
                   Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
               }
           }));
            t.Start();
            t.Join();
            if (positionTracker == null)
                positionTracker = new adiPositionTracker();
            return positionTracker;
        }

        /// <summary>
        /// Gated by ApiLoader_is_ready and run on the calling thread. Unlike the position and
        /// account getters, it logs when it falls back to direct construction.
        /// </summary>
        NOPFutOpt GetNOPFutOptItem()
        {
            NOPFutOpt nOPFutOpt = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    #region 取得TCore.exe的傳輸函式庫
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (value != null)
                    {
                        TCorePath = value.ToString();
                    }
                    else
                    {
                        value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                    }
                    if (File.Exists(TCorePath))
                    {
                        FileInfo WorkFolder = new FileInfo(TCorePath);
                        if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(WorkFolder.DirectoryName + @"\Components");
                            // The futures and options new-order parameter object is loaded by its
                            // identifier. A wrong type throws here and is logged as a warning.
                            nOPFutOpt = (NOPFutOpt)LoadApi(WorkFolder.DirectoryName, "TCore.TradeNewOrderParametersFutOpt.1");
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            if (nOPFutOpt == null)
            {
                nOPFutOpt = new NOPFutOpt();
                _logManager.Debug(string.Format("[{0}] GetNOPFutOptItem use new api", this._shortID));
            }
            return nOPFutOpt;
        }

        /// <summary>
        /// Same as GetNOPFutOptItem, but for the stock new-order parameter object.
        /// </summary>
        NOPStock GetNOPStockItem()
        {
            NOPStock nOPStock = null;
            if (ApiLoader_is_ready)
            {
                try
                {
                    #region 取得TCore.exe的傳輸函式庫
                    object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + _systemName_, "TCore", "");
                    string TCorePath = "";
                    if (value != null)
                    {
                        TCorePath = value.ToString();
                    }
                    else
                    {
                        value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + _systemName_, "TCore", "");
                        if (value != null)
                        {
                            TCorePath = value.ToString();
                        }
                    }
                    if (File.Exists(TCorePath))
                    {
                        FileInfo WorkFolder = new FileInfo(TCorePath);
                        if (File.Exists(WorkFolder.DirectoryName + @"\Components\ApiLoader64.dll"))
                        {
                            SetDllDirectory(WorkFolder.DirectoryName + @"\Components");
                            nOPStock = (NOPStock)LoadApi(WorkFolder.DirectoryName, "TCore.TradeNewOrderParametersStock.1");
                        }
                    }
                    #endregion
                }
                catch (Exception e)
                {
                    Func.SystemLogger(LogStatus.Warn, "Common", e.Message + Environment.NewLine + e.StackTrace);
                }
            }
            if (nOPStock == null)
            {
                nOPStock = new NOPStock();
                _logManager.Debug(string.Format("[{0}] GetNOPStockItem use new api", this._shortID));
            }
            return nOPStock;
        }
        #endregion

        /// <summary>
        /// Passes straight through to _tradeApi. obj is passed by ref, so the trade API can replace
        /// the caller's object.
        /// </summary>
        public void DoSomething(int funcType, int param1, string param2, ref object obj)
        {
            _tradeApi.DoSomething(funcType, param1, param2, ref obj);
        }

        /// <summary>
        /// strData is not read. The whole simulated position list is fetched again by index from
        /// _tradeAdvAPI each time.
        /// </summary>
        private void TradeAdvAPI_OnSimPositionUpdate(string strData)
        {
            int count = _tradeAdvAPI.GetSimPositionCount();
            for (int i = 0; i < count; i++)
            {
                string symbol = "";
                // The symbol comes back through the ref argument and the quantity as the return
                // value.
                int qty = _tradeAdvAPI.GetSimPosition(i, ref symbol);
                SimPosition sp = new SimPosition();
                sp.Symbol = symbol;
                sp.Quantity = qty;
                // Each entry replaces the stored position for its symbol, so _simPositions keeps
                // one latest entry per symbol.
                lock (_simPositions)
                {
                    _simPositions[symbol] = sp;
                }
                bool last = false;
                // last is true only for the final index, so a listener can act once per batch.
                // With a count of 0, no event is raised.
                if (i == count - 1)
                    last = true;
                if (OnSimPosition != null)
                    OnSimPosition(sp, last);
            }
        }
        /// <summary>
        /// Param is not used. When _tradeAdvAPI is null, the request is dropped silently.
        /// </summary>
        public void SetSimPosition(string Symbol, int Qty, string Param)
        {
            if (_tradeAdvAPI == null)
                return;

            AddSetSimPositionQueue(Symbol, Qty);
        }
        private void AddSetSimPositionQueue(string Symbol, int Qty)
        {
            if (string.IsNullOrEmpty(Symbol))
                return;

            // The latest quantity per symbol wins. For example, setting a symbol to 5 and then to
            // 7 within the delay sends only 7.
            lock (dict_setSimPosition)
            {
                dict_setSimPosition[Symbol] = Qty;
            }
            // The queue holds each pending symbol at most once. The quantity itself lives in
            // dict_setSimPosition.
            if (!setSimPositionQueue.Contains(Symbol))
            {
                setSimPositionQueue.Enqueue(Symbol);
            }

            // A one-shot timer fires 1000 ms after it is armed. Each new request pushes that time
            // back by calling Change, so a burst of requests is flushed once, one second after the
            // last request.
            if (setSimPositionTimer == null)
                setSimPositionTimer = new Timer(new TimerCallback(DoSetSimPosition), null, 1000, 0);
            else
                setSimPositionTimer.Change(1000, 0);
        }
        /// <summary>
        /// Runs on a timer callback thread and drains the queue, sending each symbol's latest
        /// quantity.
        /// </summary>
        void DoSetSimPosition(object state)
        {
            while (setSimPositionQueue.Count > 0)
            {
                string Symbol = setSimPositionQueue.Dequeue();
                int Qty = 0;
                lock (dict_setSimPosition)
                {
                    // The quantity is taken and removed under the lock. If a dequeued symbol has
                    // no stored quantity, the loop stops, and any symbols still queued wait until
                    // the timer fires again.
                    if (dict_setSimPosition.ContainsKey(Symbol))
                    {
                        Qty = dict_setSimPosition[Symbol];
                        dict_setSimPosition.Remove(Symbol);
                    }
                    else
                        break;
                }
                // null is passed as the API's parameter argument.
                _tradeAdvAPI.SetSimPosition(Symbol, Qty, null);
                _logManager.Debug(string.Format("[{0}] SetSimPosition {1} {2}", _shortID, Symbol, Qty));
            }
        }

        public void QuerySimPosition()
        {
            if (OnQuerySimPosition != null)
            {
                // A snapshot list is handed to the handler while the lock is still held, so
                // position updates wait until the handler returns. Nothing is built when no one is
                // subscribed.
                lock (_simPositions)
                {
                    List<SimPosition> values = _simPositions.Values.ToList();
                    OnQuerySimPosition(values);
                }
            }
        }

        public void GeneralQuery(int index, string queryName, string queryParam, int lContentEncodeType, string acctMask)
        {
            _logManager.Debug(this, "[GeneralQuery] index=" + index + " queryName=" + queryName + " queryParam=" + queryParam + " acctMask=" + acctMask);
            // Logs the request and passes it straight to the trade API.
            _tradeApi.GeneralQuery(index, queryName, queryParam, lContentEncodeType, acctMask);
        }

        public void ReQueryOrder()
        {
            _logManager.Debug(this, "[ReQueryOrder]");

            // A non-null reloadTimer_queryOrder means a reload is under way. Later calls do
            // nothing until ReloadTimeOut clears it, ten seconds after the first call.
            if (reloadTimer_queryOrder == null)
            {
                reloadTimer_queryOrder = new Timer(ReloadTimeOut, null, 10000, 0);

                string funcName = "ReQueryOrder";

                // Every query in this reload uses index 1 and the function name "ReQueryOrder".
                int funcIndex = 1;

                foreach (TradingAccount trading1 in this.GetTradingAccount(false))
                {
                    if (trading1.AccountGroupType == AccountGroupType.GeneralGroup)
                    {
                        // Every general-group account is recorded in list_ReQueryOrder, including
                        // those whose ids start with "1999_" or "1998_". No query is sent for
                        // those two prefixes.
                        list_ReQueryOrder.Add(trading1);

                        if (!(trading1.AccountId.StartsWith("1999_") || trading1.AccountId.StartsWith("1998_")))
                        {
                            // The account mask has the form BrokerId-AccountId, and the content
                            // encode type is 1.
                            GeneralQuery(funcIndex, funcName, "", 1, trading1.BrokerId + "-" + trading1.AccountId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fires ten seconds after ReQueryOrder started, whether or not replies arrived. Clearing
        /// the timer lets the next ReQueryOrder run again.
        /// </summary>
        private void ReloadTimeOut(object state)
        {
            _logManager.Debug(this, "[ReloadTimeOut]");
            try
            {
                if (reloadTimer_queryOrder != null)
                {
                    reloadTimer_queryOrder.Dispose();
                    reloadTimer_queryOrder = null;
                }

                list_ReQueryOrder.Clear();

                // The report reset runs on its own thread so the timer callback returns at once.
                // Exceptions on that thread are discarded.
                new Thread(() =>
                {
                    try
                    {
                        TradeAPI_OnReportReset();
                    }
                    catch (Exception ex) { }
                }).Start();
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Warn, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        /// <summary>
        /// Ends a combined-report reload. It clears the same list_ReQueryOrder that ReloadTimeOut
        /// uses.
        /// </summary>
        private void ReloadTimeOut2(object state)
        {
            _logManager.Debug(this, "[ReloadTimeOut2]");
            try
            {
                if (reloadTimer_queryCombReport != null)
                {
                    reloadTimer_queryCombReport.Dispose();
                    reloadTimer_queryCombReport = null;
                }

                list_ReQueryOrder.Clear();

                // The timer state carries the query parameter. A null state throws here and is
                // logged as a warning by the catch.
                string _param = state.ToString();

                // Requests the combined report data with empty first and second arguments, the
                // parameter from the timer state, and false.
                QueryCombReportData(string.Empty, string.Empty, _param, false);
            }
            catch (Exception e)
            {
                Func.SystemLogger(LogStatus.Warn, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion


    }
}
