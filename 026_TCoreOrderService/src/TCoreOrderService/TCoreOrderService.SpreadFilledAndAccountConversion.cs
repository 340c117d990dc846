/*
 * Converts raw TCore report and account objects into the application's domain objects.
 * FetchSpreadReport and FetchFilledReport turn spread-order and fill reports into SpreadReport and
 * FilledReport objects with display strings, turning UTC dates and times into local time.
 * FetchTradingAccount turns ADIAccount entries into TradingAccount objects, using
 * GetAccountDisplayType and GetSymbolTypeHashSet. It also writes the "BrokerID-Account" entries of
 * _accountsName and _accountsShowName. Both report converters read _accountsShowName under the
 * _AccountLock reader lock, so show names only appear after accounts have been loaded. Before
 * that, they fall back to raw account text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using System.Windows;
using TCTradeWrapperAPILib;
using System.Threading;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using System.Collections;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Domains.Services.Quote;
using I4Framework;
using Puzzle.Predefine.Domains.Infrastructure;
using System.Collections.Concurrent;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TCoreOrderService
{
    /// <summary>
    ///     交易服務對象
    /// </summary>
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// 轉譯交易回報為強價差回報
        /// </summary>
        /// <param name="tcoreReport">交易回報</param>
        /// <returns>SpreadReport</returns>
        protected SpreadReport FetchSpreadReport(RptSpreadOrder tcoreReport)
        {
            // Starts as null so that the catch block, which also sets null, gives the caller null
            // rather than a half-filled report when any step throws.
            SpreadReport report = null;

            // Any exception during conversion is logged and the method returns null, so callers
            // must handle a null report.
            try {
                report = new SpreadReport();

                report.ReportID = tcoreReport.SpdReportID;
                // The spread report ID serves as both ReportID and Key.
                report.Key      = tcoreReport.SpdReportID;
                report.UserKey1 = tcoreReport.UserKey1;
                report.Price    = tcoreReport.Price;

                // long.MinValue is the sentinel for "no price" and is shown as "-". Any other
                // value is fixed-point with ten implied decimals, e.g. 12345000000000 /
                // 10000000000 gives "1234.5".
                if (report.Price == long.MinValue){
                    report.PriceString = "-";
                }else{
                    report.PriceString = (System.Convert.ToDecimal(report.Price) / 10000000000m).ToString();
                }
                    

                report.Symbol   = tcoreReport.Symbol;
                report.OrderQty = tcoreReport.OrderQty;
                report.MarketQty = tcoreReport.MarketQty;

                // In this method a negative item value means the field was not supplied, so
                // LeavesQty keeps its default. The same rule guards CumQty and the other optional
                // quantities below.
                long leavesQty = tcoreReport.GetItemValue("LeavesQty");

                if (leavesQty >= 0)
                    report.LeavesQty = (int)leavesQty;

                long cumQty = tcoreReport.GetItemValue("CumQty");

                if (cumQty >= 0)
                    report.CumQty = (int)cumQty;

                report.BSType = GetBSType(tcoreReport.Side);
                report.Side   = tcoreReport.Side;

                long execType = tcoreReport.GetItemValue("ExecType");

                //若實際回傳無ExecType直接呈現空值
                if(execType >= 0){
                    report.ExecType = (int)execType;
                }

                // Unlike ExecType, RongDuan is always assigned: a negative (absent) value becomes
                // 0, so only an explicit 1 selects the alternative stop text below.
                long rongduan = tcoreReport.GetItemValue("RongDuan");

                if(rongduan < 0){
                    rongduan = 0;
                }

                report.RongDuan = (int)rongduan;

                string execTypeString = "";

                // Maps the execution code to a localized status. 3 is fully filled and 11 is in
                // progress. 5 and 8 share the stopped text, and RongDuan == 1 swaps in resource
                // key "SpreadReport.ExecType.51". Any other code, or an ExecType left at its
                // default, gives an empty Status.
                switch (report.ExecType)
                {
                    case 3: //3 Filled (全部成交)
                        execTypeString = Func.GetResource("SpreadReport.ExecType.3","全部成交").ToString();
                        break;

                    case 5:    //5 Stopped (已停止)
                    case 8:   //8 Rejected (單子失敗)
                        if(report.RongDuan == 1){   
                            execTypeString = Func.GetResource("SpreadReport.ExecType.51","熔断停止").ToString();
                        }else{
                            execTypeString = Func.GetResource("SpreadReport.ExecType.5","停止").ToString();
                        }
                        break;

                    case 11:  //11 Partially Filled (執行中)
                        execTypeString = Func.GetResource("SpreadReport.ExecType.11","执行中").ToString();
                        break;
                }

                report.Status = execTypeString;
                report.ExecTypeText = tcoreReport.GetItemString("ExecTypeText");
                // The display form is derived from the raw ExecTypeText just read, so the raw text
                // must be set first.
                report.ExecTypeTextString = Util.ExecTypeTextToErrorMessage(report.ExecTypeText, 0);
                // Pipe separators become commas for display, e.g. "a|b" becomes "a,b".
                report.TimeInForce = tcoreReport.GetItemString("TimeInForce").Replace('|', ',');

                long transferPosType = tcoreReport.GetItemValue("TransferPosType");
                string strTransferBasis = tcoreReport.GetItemString("TransferBasis");
                long maxOrdQty = tcoreReport.GetItemValue("MaxOrdQty");
                long orderInterval = tcoreReport.GetItemValue("OrderInterval");
                long takeProfit = tcoreReport.GetItemValue("TakeProfit");
                long stopLoss = tcoreReport.GetItemValue("StopLoss");

                if(transferPosType >= 0)
                    report.TransferPosType = (int)transferPosType;

                // TransferBasis arrives as text. A value that does not parse as a decimal,
                // including an empty string, is stored as 0 rather than left unset.
                decimal transferBasis;
                if (decimal.TryParse(strTransferBasis, out transferBasis))
                {
                    report.TransferBasis = transferBasis;
                }
                else
                {
                    report.TransferBasis = 0;
                }
                    
                    
                if(maxOrdQty >= 0)
                    report.MaxOrdQty = (int)maxOrdQty;

                if(orderInterval >= 0)
                    report.OrderInterval = (int)orderInterval;

                if(takeProfit >= 0)
                    report.TakeProfit = (int)takeProfit;

                if(stopLoss >= 0)
                    report.StopLoss = (int)stopLoss;
                
                long transactDate = tcoreReport.GetItemValue("TransactDate");
                long transactTime = tcoreReport.GetItemValue("TransactTime");
                string Active = tcoreReport.GetItemString("Active");
                // The localized label is always prefixed, so TouchCondition holds at least the
                // label even when the raw item is empty.
                string TouchCondition = Func.GetResource("OrderTypeDisplay.10","对方价").ToString()+ tcoreReport.GetItemString("TouchCondition");
                long over = tcoreReport.GetItemValue("Over");
                long avgPrice = tcoreReport.GetItemValue("AvgPrice");
                long Slippage = tcoreReport.GetItemValue("Slippage");
                // Negative slippage is clamped to 0, so the value stored on the report below is
                // never negative.
                if(Slippage < 0)
                {
                    Slippage = 0;
                }
                string warning = tcoreReport.GetItemString("Warning");
                long chase = tcoreReport.GetItemValue("Chase");
                string contracts = tcoreReport.GetItemString("Contracts");
                string accounts = tcoreReport.GetItemString("Accounts");
                string brokerIDA = tcoreReport.GetItemString("BrokerIDA");
                string brokerIDB = tcoreReport.GetItemString("BrokerIDB");
                string brokerIDC = tcoreReport.GetItemString("BrokerIDC");
                string brokerIDD = tcoreReport.GetItemString("BrokerIDD");
                string brokerIDE = tcoreReport.GetItemString("BrokerIDE");
                string accountA = tcoreReport.GetItemString("AccountA");
                string accountB = tcoreReport.GetItemString("AccountB");
                string accountC = tcoreReport.GetItemString("AccountC");
                string accountD = tcoreReport.GetItemString("AccountD");
                string accountE = tcoreReport.GetItemString("AccountE");
                string legsSide = tcoreReport.GetItemString("LegsSide");
                string actTime = tcoreReport.GetItemString("ActTime");
                long startTime = tcoreReport.GetItemValue("StartTime");
                
                
                // Accounts is a comma-separated list of entries, each optionally "prefix:account".
                // Only the segment after the first colon is used, so "x:B-123" yields "B-123", and
                // "a:b:c" yields "b".
                string[] tmpAccounts = accounts.Split(',');
                string tmpShowAccounts = "";

                // The reader lock guards _accountsShowName, which FetchTradingAccount fills. -1
                // waits without timeout, and the lock is released only after the whole list has
                // been mapped.
                _AccountLock.AcquireReaderLock(-1);

                foreach (string tmpAcc in tmpAccounts)
                {
                    if (!string.IsNullOrEmpty(tmpAcc))
                    {
                        string tmpAccount = tmpAcc;
                        string[] tmpAccountList = tmpAccount.Split(':');
                        if (tmpAccountList.Length > 1)
                        {
                            tmpAccount = tmpAccountList[1];
                        }

                        // A comma goes before each non-empty entry except the first, so empty
                        // entries from leading, trailing or doubled commas leave no gaps.
                        if (tmpShowAccounts.Length > 0) tmpShowAccounts += ",";

                        string tmpShowAccount = "";
                        string strAccountShowName;

                        // A known "BrokerID-Account" key gives the registered show name. Otherwise
                        // the text after the first hyphen is shown, e.g. "B-123" gives "123". A
                        // hyphen at index 0, or no hyphen at all, keeps the whole string.
                        if (_accountsShowName.TryGetValue(tmpAccount, out strAccountShowName))
                        {
                            tmpShowAccount = strAccountShowName;
                        }
                        else
                        {
                            int indexSeperator = tmpAccount.IndexOf("-");

                            if (indexSeperator > 0)
                            {
                                tmpShowAccount = tmpAccount.Substring(indexSeperator + 1, tmpAccount.Length - indexSeperator - 1);
                            }
                            else
                            {
                                tmpShowAccount = tmpAccount;
                            }
                        }
                        
                        tmpShowAccounts += tmpShowAccount;
                    }
                }

                _AccountLock.ReleaseReaderLock();

                accounts = tmpShowAccounts;


                // Each LegsSide entry is "leg:side". Side "1" shows the buy label followed by two
                // full-width spaces, and any other side shows two full-width spaces then the sell
                // label, so buys and sells line up in different columns. Once output has begun, an
                // entry without a colon still adds a comma but no text.
                string[] tmpLegSides = legsSide.Split(',');
                string tmpShowLegSides = "";

                foreach (string tmpLS in tmpLegSides)
                {
                    if (!string.IsNullOrEmpty(tmpLS))
                    {
                        if (tmpShowLegSides.Length > 0) tmpShowLegSides += ",";
                        string[] tmpLS2 = tmpLS.Split(':');
                        if (tmpLS2.Length > 1)
                        {
                            if (tmpLS2[1] == "1")
                            {
                                tmpShowLegSides += Func.GetResource("TradeReport.k30","买").ToString() + "　　";
                            }
                            else
                            {
                                tmpShowLegSides += "　　" + Func.GetResource("TradeReport.k31","卖").ToString();
                            }
                        }
                    }
                }

                legsSide = tmpShowLegSides;


                // Each Contracts entry is "leg:symbol". The symbol's name is used, and when that
                // is empty the product show name is used instead. Entries without a colon behave
                // as in the legs list.
                string[] tmpContracts = contracts.Split(',');
                string tmpShowContracts = "";

                foreach (string tmpCon in tmpContracts)
                {
                    if (!string.IsNullOrEmpty(tmpCon))
                    {
                        if (tmpShowContracts.Length > 0) tmpShowContracts += ",";
                        string[] tmpSymbol = tmpCon.Split(':');
                        if (tmpSymbol.Length > 1)
                        {
                            string symbolName = Util.GetSymbolName(tmpSymbol[1]);

                            if (symbolName.IsNullOrEmpty()) symbolName = Util.GetProductShowName(tmpSymbol[1]);

                            tmpShowContracts += symbolName;
                        }
                    }
                }
                contracts = tmpShowContracts;


                // Warnings keep only the text after each entry's first colon, joined by commas.
                string[] tmpWarnings = warning.Split(',');
                string tmpShowWarnings = "";

                foreach (string tmpWarn in tmpWarnings)
                {
                    if (!string.IsNullOrEmpty(tmpWarn))
                    {
                        if (tmpShowWarnings.Length > 0) tmpShowWarnings += ",";
                        string[] tmpWarns = tmpWarn.Split(':');
                        if (tmpWarns.Length > 1)
                        {
                            tmpShowWarnings += tmpWarns[1];
                        }
                    }
                }
                warning = tmpShowWarnings;
                
                string strTransactDate = "";
                string strTransactTime = "";
                
                // A zero date means only a time was sent. DateTime.Parse on a bare "HH:mm:ss" uses
                // the current date, so the time is treated as UTC today and both the local date
                // and time come from the converted value. For example, 13025 formats as "01:30:25"
                // before conversion.
                if (transactDate == 0)
                {
                    try
                    {
                        strTransactDate = "-";
                        strTransactTime = string.Format("{0:00}:{1:00}:{2:00}",
                                                transactTime / 10000 % 100,
                                                transactTime / 100 % 100,
                                                transactTime % 100);
                        System.DateTime tmpDate = System.DateTime.SpecifyKind(System.DateTime.Parse(strTransactTime), System.DateTimeKind.Utc);
                        System.DateTime localtime = tmpDate.ToLocalTime();

                        strTransactTime = localtime.ToString("HH:mm:ss");
                        strTransactDate = localtime.ToString("yyyy/MM/dd");
                    }
                    catch (System.Exception)
                    {
                        // If parsing fails, the time is cleared but the date keeps the "-" set
                        // above.
                        strTransactTime = "";
                    }
                }                   

                // A positive date is a yyyyMMdd number and is reformatted as yyyy/MM/dd from its
                // first eight digits. A negative date skips both branches and leaves date and time
                // empty.
                if (transactDate > 0)
                {
                    strTransactDate = transactDate.ToString();
                    
                    try
                    {
                        if (strTransactDate.Length >= 8)
                        {                            
                            strTransactDate = strTransactDate.Substring(0, 4) + "/" + strTransactDate.Substring(4, 2) + "/" + strTransactDate.Substring(6, 2);
                        }

                        strTransactTime = String.Format("{0:00}:{1:00}:{2:00}",
                                                transactTime / 10000 % 100,
                                                transactTime / 100 % 100,
                                                transactTime % 100);

                        // Only a reformatted 10-character date is combined with the time and
                        // converted from UTC to local. A shorter raw date is kept as is, with the
                        // time left unconverted.
                        if (strTransactDate.Length == 10)
                        {
                            System.DateTime tmpDateTime = System.DateTime.SpecifyKind(System.DateTime.Parse(strTransactDate + " " + strTransactTime), System.DateTimeKind.Utc);
                            System.DateTime localtime = tmpDateTime.ToLocalTime();

                            strTransactDate = localtime.ToString("yyyy/MM/dd");
                            strTransactTime = localtime.ToString("HH:mm:ss");
                        }
                    }
                    catch (System.Exception)
                    {
                        strTransactTime = "";
                    }                   
                }

                try
                {
                    report.TransactDate = strTransactDate;
                    report.TransactTime = strTransactTime;
                    DateTime tmpDateTime;
                    // The combined text is parsed again for a sortable value. If it does not
                    // parse, TransactDateTime keeps its default while the two strings are still
                    // set.
                    if (DateTime.TryParse(strTransactDate + " " + strTransactTime, out tmpDateTime))
                    {
                        report.TransactDateTime = tmpDateTime;
                    }
                }
                catch (System.Exception)
                {
                }
                
                try
                {
                    // StartTime must be exactly 14 digits, yyyyMMddHHmmss. Dividing by 1000000
                    // gives the date digits and the remainder gives HHmmss, and the result is
                    // treated as UTC and converted to local. Any other length leaves StartDateTime
                    // and StartTime unset.
                    if (startTime > 0 && startTime.ToString().Length == 14)
                    {
                        string tmpStartDate = (startTime / 1000000).ToString();
                        tmpStartDate = tmpStartDate.Substring(0, 4) + "/" + tmpStartDate.Substring(4, 2) + "/" + tmpStartDate.Substring(6, 2);
                        long tmpDateOnlytime = startTime % 1000000;
                        string tmpStartTime = string.Format("{0:00}:{1:00}:{2:00}",
                                                tmpDateOnlytime / 10000 % 100,
                                                tmpDateOnlytime / 100 % 100,
                                                tmpDateOnlytime % 100);
                        System.DateTime tmpDateTime = System.DateTime.SpecifyKind(System.DateTime.Parse(tmpStartDate + " " + tmpStartTime), System.DateTimeKind.Utc);
                        report.StartDateTime = tmpDateTime.ToLocalTime();
                        report.StartTime = report.StartDateTime.ToString("HH:mm:ss");
                    }
                }
                catch (System.Exception)
                {

                }
                // "All" maps to the localized all-at-once text. Any other non-empty value is shown
                // as the value followed by a space and the localized priority word. An empty value
                // leaves Active unset.
                if(Active == "All")
                {
                    report.Active = Func.GetResource("SpreadEditor.ExecuteOrder.All","全部同时").ToString();
                }
                else if (!string.IsNullOrEmpty(Active))
                {
                    report.Active = Active + " " + Func.GetResource("SpreadEditor.ExecuteOrder.First","优先").ToString();
                }
                
                report.TouchCondition = TouchCondition;
                report.AvgPrice = avgPrice;

                // Same fixed-point rule as Price: long.MinValue shows "-", and other values are
                // divided by 10^10.
                if (report.AvgPrice == long.MinValue){
                    report.AvgPriceString = "-";
                }else{
                    report.AvgPriceString = (System.Convert.ToDecimal(report.AvgPrice) / 10000000000m).ToString();
                }
                   

                report.Slippage = Slippage;

                if(report.Slippage == long.MinValue){
                    report.SlippageString = "-";
                }else{
                    report.SlippageString = (System.Convert.ToDecimal(report.Slippage) / 10000000000m).ToString();
                }

                report.Warning = warning;

                // Negative Over and Chase values are treated as absent and stored as 0 before the
                // int cast.
                if(over<0){
                    over = 0;
                }

                if(chase<0){
                    chase = 0;
                }

                report.Over = (int)over;
                report.Chase = (int)chase;
                report.Contracts = contracts;
                // Accounts holds the display names built above, while BrokerAccounts re-reads the
                // raw list so that the original broker-account entries stay available.
                report.Accounts = accounts;
                report.BrokerAccounts = tcoreReport.GetItemString("Accounts");
                report.BrokerIDA = brokerIDA;
                report.BrokerIDB = brokerIDB;
                report.BrokerIDC = brokerIDC;
                report.BrokerIDD = brokerIDD;
                report.BrokerIDE = brokerIDE;
                report.AccountA = accountA;
                report.AccountB = accountB;
                report.AccountC = accountC;
                report.AccountD = accountD;
                report.AccountE = accountE;
                report.LegsSide = legsSide;
                // ActTime is "start~end", each an HHmmss UTC number, shown as local "HH:mm". For
                // example "93000~150000" formats as 09:30:00 and 15:00:00 before conversion. The
                // raw text is kept unless both halves convert; a parse exception is swallowed, and
                // segments after the second "~" are ignored.
                if (!string.IsNullOrEmpty(actTime))
                {
                    try
                    {
                        string[] tmpActTimeList = actTime.Split('~');

                        if (tmpActTimeList.Length > 1)
                        {
                            string tmpActTime1 = tmpActTimeList[0];
                            string tmpActTime2 = tmpActTimeList[1];
                            string tmpActTimeDisplay1 = "";
                            string tmpActTimeDisplay2 = "";
                            long tmpActtime1;
                            if (long.TryParse(tmpActTime1, out tmpActtime1))
                            {
                                tmpActTimeDisplay1 = string.Format("{0:00}:{1:00}:{2:00}",
                                                            tmpActtime1 / 10000 % 100,
                                                            tmpActtime1 / 100 % 100,
                                                            tmpActtime1 % 100);

                                tmpActTimeDisplay1 = System.DateTime.SpecifyKind(System.DateTime.Parse(tmpActTimeDisplay1), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm");
                            }

                            long tmpActtime2;
                            if (long.TryParse(tmpActTime2, out tmpActtime2))
                            {
                                tmpActTimeDisplay2 = string.Format("{0:00}:{1:00}:{2:00}",
                                                            tmpActtime2 / 10000 % 100,
                                                            tmpActtime2 / 100 % 100,
                                                            tmpActtime2 % 100);

                                tmpActTimeDisplay2 = System.DateTime.SpecifyKind(System.DateTime.Parse(tmpActTimeDisplay2), System.DateTimeKind.Utc).ToLocalTime().ToString("HH:mm");
                            }

                            if (!string.IsNullOrEmpty(tmpActTimeDisplay1) && !string.IsNullOrEmpty(tmpActTimeDisplay2))
                            {
                                actTime = tmpActTimeDisplay1 + "~" + tmpActTimeDisplay2;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
                report.ActTime = actTime;
                
                long LegQtyA = tcoreReport.GetItemValue("LegQtyA");
                long LegQtyB = tcoreReport.GetItemValue("LegQtyB");
                long LegQtyC = tcoreReport.GetItemValue("LegQtyC");
                long LegQtyD = tcoreReport.GetItemValue("LegQtyD");
                long LegQtyE = tcoreReport.GetItemValue("LegQtyE");
                long cumQtyA = tcoreReport.GetItemValue("CumQtyA");
                long cumQtyB = tcoreReport.GetItemValue("CumQtyB");
                long cumQtyC = tcoreReport.GetItemValue("CumQtyC");
                long cumQtyD = tcoreReport.GetItemValue("CumQtyD");
                long cumQtyE = tcoreReport.GetItemValue("CumQtyE");
                long orderCopies = tcoreReport.GetItemValue("OrderCopies");
                long execCopies = tcoreReport.GetItemValue("ExecCopies");
                long executedCopies = tcoreReport.GetItemValue("ExecedCopies");
                long waitCopies = tcoreReport.GetItemValue("WaitCopies");
                long cumCopies = tcoreReport.GetItemValue("CumCopies");
                string allSpdReportID = tcoreReport.GetItemString("AllSpdReportID");

                // Each per-leg quantity and copy count below is clamped from negative (absent) to
                // 0, so every one of these properties is always assigned.
                if(LegQtyA<0){
                    LegQtyA = 0;
                }

                if(LegQtyB<0){
                    LegQtyB = 0;
                }

                if(LegQtyC<0){
                    LegQtyC = 0;
                }

                if(LegQtyD<0){
                    LegQtyD = 0;
                }

                if(LegQtyE<0){
                    LegQtyE = 0;
                }

                if(cumQtyA<0){
                    cumQtyA = 0;
                }

                if(cumQtyB<0){
                    cumQtyB = 0;
                }

                if(cumQtyC<0){
                    cumQtyC = 0;
                }

                if(cumQtyD<0){
                    cumQtyD = 0;
                }

                if(cumQtyE<0){
                    cumQtyE = 0;
                }

                if(orderCopies<0){
                    orderCopies = 0;
                }

                if(execCopies<0){
                    execCopies = 0;
                }

                if(executedCopies<0){
                    executedCopies = 0;
                }

                if(waitCopies<0){
                    waitCopies = 0;
                }

                if(cumCopies<0){
                    cumCopies = 0;
                }
                
                report.LegQtyA = (int)LegQtyA;
                report.LegQtyB = (int)LegQtyB;
                report.LegQtyC = (int)LegQtyC;
                report.LegQtyD = (int)LegQtyD;
                report.LegQtyE = (int)LegQtyE;
                report.CumQtyA = (int)cumQtyA;
                report.CumQtyB = (int)cumQtyB;
                report.CumQtyC = (int)cumQtyC;
                report.CumQtyD = (int)cumQtyD;
                report.CumQtyE = (int)cumQtyE;
                report.OrderCopies = (int)orderCopies;
                report.ExecCopies = (int)execCopies;
                report.ExecedCopies = (int)executedCopies;
                report.WaitCopies = (int)waitCopies;
                report.CumCopies = (int)cumCopies;
                // Report IDs are semicolon-separated. An empty string still yields a one-element
                // list holding an empty string.
                string[] splistArray =  allSpdReportID.Split(';');
                report.AllSpdReportID = splistArray.ToList<string>();
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreOrderService FetchExecutionReport exception {1}", _shortID, ex.ToString()));
                report = null;
            }

            return report;
        }

        /// <summary>
        /// 轉譯撮合回報
        /// </summary>
        /// <param name="tcoreReport">撮合回報</param>
        /// <returns>Filled Report</returns>
        protected FilledReport FetchFilledReport(RptFilledOrder tcoreReport)
        {
            // As in FetchSpreadReport, null is returned both when conversion throws and when the
            // match quantity is rejected below.
            FilledReport report = null;

            try
            {
                report = new FilledReport();
                report.Account = tcoreReport.Account;
                report.BrokerID = tcoreReport.BrokerID;
                // The "BrokerID-Account" key uses the same format that FetchTradingAccount writes.
                // Until that has run for this account, ShowAccount falls back to the raw account
                // number.
                string accountKey = string.Format("{0}-{1}", report.BrokerID, report.Account);

                // The read is taken under the same reader lock used by the spread-report account
                // mapping.
                _AccountLock.AcquireReaderLock(Timeout.Infinite);
                report.ShowAccount = _accountsShowName.ContainsKey(accountKey) ? _accountsShowName[accountKey] : report.Account;
                _AccountLock.ReleaseReaderLock();

                report.Exchange = tcoreReport.Exchange;
                report.ReportID = tcoreReport.ReportID;
                report.OrderID  = tcoreReport.OrderID;
                report.Key      = tcoreReport.ReportID;
                report.UserKey1 = tcoreReport.UserKey1;

                string strTransactDate = "";
                string strTransactTime = "";

                // Same date/time rules as the spread report: a zero date means a time-only UTC
                // value on the current date. Here the else branch also takes negative dates, e.g.
                // -5 stays "-5" and its time is not converted.
                if(tcoreReport.TransactDate == 0){
                    try
                    {
                        strTransactDate = "-";
                        strTransactTime = string.Format("{0:00}:{1:00}:{2:00}",
                                                tcoreReport.TransactTime / 10000 % 100,
                                                tcoreReport.TransactTime / 100 % 100,
                                                tcoreReport.TransactTime % 100);
                        System.DateTime tmpDate = System.DateTime.SpecifyKind(System.DateTime.Parse(strTransactTime), System.DateTimeKind.Utc);
                        System.DateTime localtime = tmpDate.ToLocalTime();

                        strTransactTime = localtime.ToString("HH:mm:ss");
                        strTransactDate = localtime.ToString("yyyy/MM/dd");
                    }
                    catch (System.Exception)
                    {
                        strTransactTime = "";
                    }
                }   
                else{
                    strTransactDate = tcoreReport.TransactDate.ToString();
                    
                    try
                    {
                        if (strTransactDate.Length >= 8)
                        {                            
                            strTransactDate = strTransactDate.Substring(0, 4) + "/" + strTransactDate.Substring(4, 2) + "/" + strTransactDate.Substring(6, 2);
                        }

                        strTransactTime = String.Format("{0:00}:{1:00}:{2:00}",
                                                tcoreReport.TransactTime / 10000 % 100,
                                                tcoreReport.TransactTime / 100 % 100,
                                                tcoreReport.TransactTime % 100);

                        if (strTransactDate.Length == 10)
                        {
                            System.DateTime tmpDateTime = System.DateTime.SpecifyKind(System.DateTime.Parse(strTransactDate + " " + strTransactTime), System.DateTimeKind.Utc);
                            System.DateTime localtime = tmpDateTime.ToLocalTime();

                            strTransactDate = localtime.ToString("yyyy/MM/dd");
                            strTransactTime = localtime.ToString("HH:mm:ss");
                        }
                    }
                    catch (System.Exception)
                    {
                        strTransactTime = "";
                    } 
                }

                try
                {
                    report.TransactDate = strTransactDate;
                    report.TransactTime = strTransactTime;
                    DateTime tmpDateTime;
                    if (DateTime.TryParse(strTransactDate + " " + strTransactTime, out tmpDateTime))
                    {
                        report.TransactDateTime = tmpDateTime;
                    }
                }
                catch (System.Exception)
                {
                }

                // The digit count is handed to TCoreConvertToDisplay by value, so it stays -1 in
                // this method.
                int priceDigit = -1;

                report.MatchPrice = tcoreReport.MatchedPrice;
                report.MatchPriceString = TCoreConvertToDisplay(tcoreReport.Symbol, tcoreReport.MatchedPrice, priceDigit);

                string strmatchedamount = tcoreReport.GetItemData("MatchedAmount");

                // A missing MatchedAmount is marked with long.MinValue. Text that does not parse
                // as a long becomes 0, because TryParse writes 0 on failure.
                if (string.IsNullOrEmpty(strmatchedamount))
                {
                    report.MatchAmount = long.MinValue;
                }
                else
                {
                    long tmpamout = 0;
                    long.TryParse(strmatchedamount, out tmpamout);
                    report.MatchAmount = tmpamout;
                }

                // Since priceDigit is still -1 at this point, the fallback of 2 digits is what
                // gets stored.
                report.DisplayDigit = priceDigit > 0 ? priceDigit : 2;
                report.Security = tcoreReport.Security;
                report.Symbol = tcoreReport.Symbol;
                report.TradeSymbol = tcoreReport.GetItemData("Instrument");
                report.ProductName = Util.GetSymbolName(tcoreReport.Symbol);
                if (report.ProductName.IsNullOrEmpty()) report.ProductName = Util.GetProductShowName(tcoreReport.Symbol);

                report.SymbolType = GetSymbolType(tcoreReport.SecurityType);
                report.IsMultiLegs = IsMultiLegs(tcoreReport.SecurityType);
                report.MatchQty = tcoreReport.MatchedQty;

                // A negative matched quantity is logged with its report ID and rejected by
                // returning null rather than producing a report.
                if(report.MatchQty < 0){
                    _logManager.Error(String.Format("[{0}] TCoreOrderService FetchFilledReport MatchQty < 0, ReportId[{1}]", _shortID,report.ReportID));
                    return null;
                }

                report.BSType = GetBSType(tcoreReport.Side);
                report.Side = tcoreReport.Side;

                // PositionEffect 0 or 10 means open, and 1, 2, 3 or 11 means close. Any other
                // value falls back to the side: a buy opens and anything else closes, e.g. effect
                // 4 on a sell gives Close.
                if (tcoreReport.PositionEffect == 0 ||
                    tcoreReport.PositionEffect == 10)
                {
                    report.OpenClose = OpenCloseType.Open;
                }
                else if (tcoreReport.PositionEffect == 1 ||
                         tcoreReport.PositionEffect == 2 ||
                         tcoreReport.PositionEffect == 3 ||
                         tcoreReport.PositionEffect == 11)
                {
                    report.OpenClose = OpenCloseType.Close;
                }
                else if (report.BSType.Equals(BSType.Buy))
                {
                    report.OpenClose = OpenCloseType.Open;
                }
                else
                {
                    report.OpenClose = OpenCloseType.Close;
                }

                report.PositionEffect = tcoreReport.PositionEffect;
                // The label key is built from the raw code, e.g. effect 1 uses
                // "PositionEffect.k1", with an empty string as the fallback text passed.
                report.PositionEffectString =  Func.GetResource("PositionEffect.k" + tcoreReport.PositionEffect.ToString(),"").ToString();
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreOrderService FetchFilledReport exception {1}", _shortID, ex.ToString()));
                report = null;
            }

            return report;
        }

        internal string GetAccountDisplayType(ADIAccount account)
        {
            // The regex appends a comma after every character, so "SF" becomes "S,F," and splits
            // into "S", "F" and a trailing "". The empty piece and any unknown letter hit the
            // default case and are skipped. Each known letter adds its resource text and a "/",
            // and the last "/" is trimmed, e.g. "SFO" gives "Stock/Future/Option" when the
            // defaults are used.
            string[] accountTypes = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');

            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < accountTypes.Length; i++)
            {
                switch (accountTypes[i])
                {
                    case "S":
                        sb.Append(_gobalSetting.GetResource("AccountType.S", "Stock").ToString());
                        break;

                    case "F":
                        sb.Append(_gobalSetting.GetResource("AccountType.F", "Future").ToString());
                        break;

                    case "O":
                        sb.Append(_gobalSetting.GetResource("AccountType.O", "Option").ToString());
                        break;

                    default:
                        continue;
                }

                sb.Append("/");
            }

            return sb.ToString().TrimEnd(new char[] { '/' });
        }

        internal HashSet<SymbolType> GetSymbolTypeHashSet(ADIAccount account)
        {
            // Uses the same per-character split as GetAccountDisplayType. Letters map to the
            // SymbolType values named below, and the set absorbs repeated letters, so "SS" yields
            // one entry.
            string[] accountTypes = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0,").Trim().Split(',');

            HashSet<SymbolType> hashSymbolType = new HashSet<SymbolType>();

            for (int i = 0; i < accountTypes.Length; i++)
            {
                switch (accountTypes[i])
                {
                    case "S":
                        hashSymbolType.Add(SymbolType.StockFutures);
                        break;

                    case "F":
                        hashSymbolType.Add(SymbolType.SharesFutures);
                        break;

                    case "O":
                        hashSymbolType.Add(SymbolType.OptionOptions);
                        break;

                    default:
                        continue;
                }
            }

            return hashSymbolType;
        }

        /// <summary>
        ///     轉換交易對象
        /// </summary>
        /// <param name="fromTCoreAccounts">帳戶類別</param>
        /// <returns>交易對象</returns>
        protected List<TradingAccount> FetchTradingAccount(int type, string accountMask, int count, List<ADIAccount> fromTCoreAccounts, bool bGroup = false)
        {
            // Only accounts with Status 2 are converted unless bGroup is set, in which case every
            // entry is taken and marked as a group.
            var accounts = new List<TradingAccount>();


            foreach (var account in fromTCoreAccounts)
            {
                if (account.Status == 2 || bGroup)
                {
                    // This key format, "BrokerID-Account", is what the report converters use to
                    // look up show names.
                    string tmpAccountKey = string.Format("{0}-{1}", account.BrokerID, account.Account);

                    // Puts "/" between type letters, e.g. "SF" becomes "S/F/" and then "S/F". Each
                    // letter is then replaced by its application resource text. FindResource
                    // throws if a key is absent, and this method does not catch it.
                    string tmpAccountTypeString = System.Text.RegularExpressions.Regex.Replace(account.AccountType, ".{1}", "$0/").Trim().TrimEnd(new char[] { '/' });
                    tmpAccountTypeString = tmpAccountTypeString.Replace("S", System.Windows.Application.Current.FindResource("AccountType.S").ToString());
                    tmpAccountTypeString = tmpAccountTypeString.Replace("F", System.Windows.Application.Current.FindResource("AccountType.F").ToString());
                    tmpAccountTypeString = tmpAccountTypeString.Replace("O", System.Windows.Application.Current.FindResource("AccountType.O").ToString());
                    // For GUESTSIM, compared case-insensitively, both dictionaries get the text
                    // after the last "#" in AccountName plus the type list, e.g. "x#Guest" gives
                    // "Guest (S/F)" in resolved form. Other accounts keep the raw name, and their
                    // show name is "Account (Name)(types)". Existing entries for the key are
                    // overwritten.
                    if(account.Account.ToUpper() == "GUESTSIM") {
                        _accountsName[tmpAccountKey] = account.AccountName.Split(new char[] { '#' }).Last() + " (" + tmpAccountTypeString + ")";
                        _accountsShowName[tmpAccountKey] = account.AccountName.Split(new char[]{'#'}).Last() + " (" + tmpAccountTypeString + ")";
                    }
                    else {
                        _accountsName[tmpAccountKey] = account.AccountName;
                        _accountsShowName[tmpAccountKey] = string.Format("{0} ({1})({2})", account.Account, account.AccountName, tmpAccountTypeString);
                    }

                    
                    // Splitting on an empty pattern breaks between characters, so "SF" gives "",
                    // "S", "F" and "". The empty pieces are skipped, so one TradingAccount with
                    // identical fields is added per type character.
                    var tmpaccounttypeList = Regex.Split(account.AccountType, string.Empty);
                    string agreements = account.GetStringItem("Agreements");
                    string accNeedCheckSignDoc = account.GetStringItem("AccNeedCheckSignDoc");
                    string accEnableTouchOrder = account.GetStringItem("AccEnableTouchOrder");
                    // A doubled "::" is collapsed to ":". An empty OrderExchange adds no
                    // TradingAccount, although the name dictionaries above were still updated.
                    string orderExchange = account.OrderExchange.Replace("::", ":");

                    if (!string.IsNullOrEmpty(orderExchange))
                    {
                        foreach (string tmpaccounttype in tmpaccounttypeList)
                        {
                            if (!string.IsNullOrEmpty(tmpaccounttype))
                            {
                                AccountGroupType tmpaccountgrouptype = AccountGroupType.Account;
                                if(bGroup)
                                {
                                    tmpaccountgrouptype = AccountGroupType.Group;
                                }
                                var tmpacc = new TradingAccount()
                                {
                                    AccountId = account.Account,
                                    AccountName = account.AccountName,
                                    AccountType = account.AccountType,
                                    BrokerId = account.BrokerID,
                                    BrokerName = account.BrokerName,
                                    LoginId = account.LoginID,
                                    OrderExchange = orderExchange,
                                    AccountGroupType = tmpaccountgrouptype,
                                    Agreements = agreements,
                                    AccNeedCheckSignDoc = accNeedCheckSignDoc,
                                    AccEnableTouchOrder = accEnableTouchOrder
                                };

                                // Each sub-account is "broker:account:type:qty". A quantity that
                                // is not an integer becomes 1. An entry with fewer than four parts
                                // throws IndexOutOfRangeException, which is not caught in this
                                // method.
                                if(tmpacc.AccountGroupType == AccountGroupType.Group)
                                {
                                    int tmpsubAccountCount = account.GetSubAccountCount();

                                    for(int n = 0; n < tmpsubAccountCount; n++)
                                    {
                                        
                                        string tmpSubAccountStr = account.GetSubAccountData(n);
                                        string[] tmpSubAccountStr2 = tmpSubAccountStr.Split(':');
                                        string tmpSubAccountBrokerID = tmpSubAccountStr2[0];
                                        string tmpSubAccountAccount = tmpSubAccountStr2[1];
                                        string tmpSubAccountType = tmpSubAccountStr2[2];
                                        int tmpSubAccountQty = 1;
                                        if(!int.TryParse(tmpSubAccountStr2[3], out tmpSubAccountQty))
                                        {
                                            tmpSubAccountQty = 1;
                                        }

                                        string tmpSubAccountName = tmpSubAccountAccount;
                                        TradingAccount tmpSubAccount;
                                        // The sub-account's display name comes from the already
                                        // loaded _accounts entry with the same "broker-account"
                                        // key, and otherwise is its account ID.
                                        if(_accounts.TryGetValue(tmpSubAccountBrokerID + "-" + tmpSubAccountAccount, out tmpSubAccount))
                                        {
                                            tmpSubAccountName = tmpSubAccount.AccountName;
                                        }
                                        SubAccount tmpSubAccountClass = new SubAccount() { 
                                            BrokerId = tmpSubAccountBrokerID, 
                                            AccountId = tmpSubAccountAccount, 
                                            AccountName = tmpSubAccountName, 
                                            AccountType = tmpSubAccountType, 
                                            QtyOrMultiplier = tmpSubAccountQty,
                                            GrpAcctOrdType = tmpacc.GrpAcctOrdType
                                        };

                                        tmpacc.SubAccounts.Add(tmpSubAccountClass);
                                    }

                                    // The group order type codes map to fixed values, and an empty
                                    // or unknown code falls back to Homologous.
                                    string grpAcctOrdType = account.GetStringItem("GrpAcctOrdType");
                                    switch(grpAcctOrdType)
                                    {
                                        case "10":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.Pending;
                                            break;
                                        case "11":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.Homologous;
                                            break;
                                        case "21":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.Margin;
                                            break;
                                        case "22":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.MarginB;
                                            break;
                                        case "23":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.MarginC;
                                            break;
                                        case "24":
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.MarginD;
                                            break;
                                        default:
                                            tmpacc.GrpAcctOrdType = GrpAcctOrdTypeType.Homologous;
                                            break;
                                    }
                                    // The sub-accounts above were built before the type was known.
                                    tmpacc.SubAccounts.ForEach(s => s.GrpAcctOrdType = tmpacc.GrpAcctOrdType);
                                }

                                // Each copy gets the display text and symbol types derived from
                                // the full AccountType string, not from the single character that
                                // produced it.
                                tmpacc.DisplayAccountType = GetAccountDisplayType(account);
                                tmpacc.SymbolTypeHashSet.UnionWith(GetSymbolTypeHashSet(account));
                                tmpacc.MarginStyleType = account.GetStringItem("MarginStyleType");
                                accounts.Add(tmpacc);
                            }
                        }
                    }
                    
                }

            }

            // The list may hold several entries per ADI account, one per type character, and none
            // for accounts filtered out or with no order exchange.
            return accounts;
        }
    }
}
