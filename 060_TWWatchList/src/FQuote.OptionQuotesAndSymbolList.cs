/*
 * Turns option and futures quote pushes into watch-list rows, and manages which symbols the list
 * subscribes to. optionDataUpdate checks each quote, converts its trade time to local time, works
 * out change, percentage and a bid/ask volume ratio, then writes display strings into the row kept
 * in Dic_symbol for that symbol, holding a lock on Dic_symbol. addSymboltoList must run first: it
 * creates that row and the symbol-to-spot link, registers the spot symbol's status record in
 * Dict_SpotStatus, and subscribes. optionDataUpdate reads those records to pick a status text, and
 * removeSymbolFromList tears them down in reverse. ExchangeClear clears and unsubscribes every
 * symbol matching an exchange key, then resubscribes them on a worker thread through
 * list_ClearSymbol. The symbol-search handlers run lookups off the UI thread and hand results back
 * through the Dispatcher.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using GarviRex;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Schema;
using System.Resources;
using System.IO.IsolatedStorage;
using Microsoft.Win32;

namespace TWWatchList
{
    public partial class FQuote : UserControl
    {
        #region QuoteAPI報價事件


        /// <summary>
        /// Int64.MinValue stands for a missing value in every price and volume test below. The row
        /// is written only if Dic_symbol already holds the symbol. Any exception from any step ends
        /// the update and is logged with the symbol.
        /// </summary>
        private void optionDataUpdate(QuoteDataOption quote)
        {
            // Holds the symbol for the final catch log. It stays empty when a failure happens
            // before the symbol is read.
            string t = "";

            try
            {
                
                if (quote == null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode().ToString() + "][optionDataUpdate] quote is null");
                    return;
                }

                // dictFirstTimeUpdateQuote only marks symbols already seen, so the INFO log
                // appears once per symbol and later updates skip it.
                if (!dictFirstTimeUpdateQuote.ContainsKey(quote.Symbol))
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "][optionDataUpdate] first update " + quote.Symbol);
                    dictFirstTimeUpdateQuote[quote.Symbol] = quote.Symbol;
                }

                // A quote with an empty Exchange or Security is dropped before any row field is
                // touched.
                if (quote.Exchange == "" || quote.Security == "")
                {
                    Func.SystemLogger(Define.LogStatus.INFO, this, "[" + this.GetHashCode().ToString() + "][optionDataUpdate] data error Symbol=" + quote.Symbol + "," + quote.Exchange + "," + quote.Security);
                    return;
                }

                #region 試撮時間轉換
                string strDate = quote.TradeDate.ToString();
                string strTime = "";
                try
                {
                    // An eight-digit yyyymmdd value becomes yyyy/mm/dd. A shorter string is left
                    // as it is and reaches the parse below unchanged.
                    if (strDate.Length>=8)
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);

                    long nMicroSecond = 0;
                    bool bHasMicroSecond = false;

                    // Symbols containing "TC.O.TWF" take their time from PreciseTime and keep a
                    // sub-second part. All other symbols split FilledTime, an HHMMSS number, into
                    // hours, minutes and seconds the same way.
                    if(quote.Symbol.Contains("TC.O.TWF"))
                    {
                        bHasMicroSecond = true;
                        long total = quote.PreciseTime;

                        // PreciseTime is scaled in two steps: the first division drops the lowest
                        // three digits, the next remainder keeps the sub-second part, and the
                        // second division leaves HHMMSS. For example, 93015123456 becomes
                        // 93015123, then 123 is the sub-second part, and 93015123 / 1000 gives
                        // 93015, shown as 09:30:15.
                        total = total / 1000;
                        nMicroSecond = total % 1000;
                        total = total / 1000;

                        strTime=string.Format("{0:00}:{1:00}:{2:00}",
                            (total / 10000) % 100, 
                            (total / 100) % 100,
                            total % 100);

                        string strTimeA=string.Format("{0:00}:{1:00}:{2:00}",
                            (quote.FilledTime / 10000) % 100,
                            (quote.FilledTime / 100) % 100,
                            quote.FilledTime % 100);
                        
                    }
                    else
                        strTime=string.Format("{0:00}:{1:00}:{2:00}",
                            (quote.FilledTime / 10000) % 100,
                            (quote.FilledTime / 100) % 100,
                            quote.FilledTime % 100);

                    DateTime dt;
                    // The date and time are read as UTC and converted to the machine's local zone.
                    // On a UTC+8 machine, 01:30:15 becomes 09:30:15, and strDate is replaced with
                    // the local short date, so the date can also roll over. If parsing fails, the
                    // method logs and returns without updating the row.
                    if (DateTime.TryParse(strDate + " " + strTime, out dt))
                    {
                        DateTime dtUTC = DateTime.SpecifyKind((DateTime.Parse(strDate + " " + strTime)), DateTimeKind.Utc);
                        DateTime dtLocal = dtUTC.ToLocalTime();

                        strDate = dtLocal.ToShortDateString();
                        // TimeOfDay.ToString gives hh:mm:ss here because the value has no
                        // fractional seconds.
                        strTime = dtLocal.TimeOfDay.ToString();

                        if (bHasMicroSecond)
                        {
                            // The sub-second digits are added only after the conversion, because
                            // TimeOfDay carries no fraction here. The result looks like
                            // 09:30:15.123.
                            strTime=string.Format("{0}.{1:000}",strTime,nMicroSecond);
                        }
                    }
                    else
                    {
                        string strError = string.Format("symbol=[{0}] ,date=[{1}], time=[{2}]", quote.Symbol, strDate, strTime);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[optionDataUpdate] TradeDate error " + strError);
                        return;
                    }
                }
                catch(Exception e)
                {
                    // If conversion throws, the time column is shown empty and the update goes on
                    // instead of returning. strDate may then hold either the reformatted text or
                    // the original digits.
                    strTime="";
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
                }
                #endregion

                // 商品代碼
                string da = quote.Symbol;
                string symbol = da;
                t = symbol;

                // 參考價, 若Reference沒值則使用昨收價,
                long Reference = quote.ReferencePrice;
                // If the reference price is missing, the previous close is used. That value may be
                // Int64.MinValue too, and the tests below check for this.
                if (Reference == Int64.MinValue)
                    Reference = quote.YClosedPrice;

                // 成交價
                long newPrice = quote.TradingPrice;

                bool month = false;
                Int32 mon = 0;
                // A Month that is not numeric parses to 0. Only values strictly between 202008 and
                // 212008 set month.
                Int32.TryParse(quote.Month, out mon);
                if (mon > 202008 && mon < 212008)
                {
                    month = true;
                }

                bool show = false;
                // If month is set, show needs TradeVolume above zero. Otherwise show is always
                // true. When show is false, the change stays the feed's own Change value, the
                // percentage stays "-", and open, high and low are displayed as "-".
                if ((month && quote.TradeVolume > 0) || !month)
                {
                    show = true;
                }

                string strChange = "";

                // When prices are known, the change is recomputed from price and reference. For
                // example, a price of 10250 against a reference of 10000 gives 250.
                long nChange = quote.Change;
                if (show && newPrice != Int64.MinValue && Reference != Int64.MinValue)
                    nChange = newPrice - Reference;

                // A positive change gets ▲ and a negative one gets ▼ with its absolute value.
                // Replace removes a "0 " directly after the arrow. Zero shows "-", and a missing
                // change leaves the string empty.
                if (nChange != Int64.MinValue)
                {
                    if (nChange > 0)
                        strChange = string.Format("▲{0}", Util.ConvertToDisplay(symbol, nChange)).Replace("▲0 ", "▲");
                    else if (nChange < 0)
                        strChange = string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(nChange))).Replace("▼0 ", "▼");
                    else
                        strChange = "-";
                }


                // 漲幅%
                string str_percentage = "-";
                // A zero reference is excluded to avoid dividing by zero. With the 250 and 10000
                // example, the result is "2.50%".
                if (show && nChange != Int64.MinValue && Reference != Int64.MinValue && Reference != 0)
                {
                    str_percentage = string.Format("{0:0.00}%", (double)nChange / (double)Reference * 100f);
                }

                // 委賣相減計算內外盤比率
                double outside = quote.BidVolume + quote.BidVolume1 + quote.BidVolume2 + quote.BidVolume3 + quote.BidVolume4 + quote.BidVolume5 +
                    quote.BidVolume6 + quote.BidVolume7 + quote.BidVolume8 + quote.BidVolume9;
                // outside sums the ten bid volume levels and inside sums the ten ask volume
                // levels.
                double inside = quote.AskVolume + quote.AskVolume1 + quote.AskVolume2 + quote.AskVolume3 + quote.AskVolume4 + quote.AskVolume5 +
                    quote.AskVolume6 + quote.AskVolume7 + quote.AskVolume8 + quote.AskVolume9;
                // c10 is the bid share of total depth volume, from 0 to 1, or -1 when both sides
                // are zero. For example, 30 bid and 70 ask give 0.3.
                double c10 = (outside + inside).Equals(0) ? -1 : (outside / (outside + inside));

                // Every row write below, and the UpdateQuoteData call, happen under this lock.
                // UpdateQuoteData runs even when the symbol has no row.
                lock (Dic_symbol)
                {
                    if (Dic_symbol.ContainsKey(symbol))
                    {
                        long bid = quote.Bid;
                        long ask = quote.Ask;
                        long bidVol = quote.BidVolume;
                        long askVol = quote.AskVolume;

                        // Two raw status values are read by field index and stored on the row
                        // before the status text is resolved.
                        Dic_symbol[symbol].SymbolStaus = (int)quote.GetValueFromIndex(121);
                        Dic_symbol[symbol].GroupStaus = (int)quote.GetValueFromIndex(125);

                        // Only symbols linked to a spot symbol by addSymboltoList get a status
                        // text. The link is read from Dict_SymboltoSpotid and the record from
                        // Dict_SpotStatus.
                        if (Dict_SymboltoSpotid.ContainsKey(symbol))
                        {
                            string strSpotSymbol = Dict_SymboltoSpotid[symbol];
                            SymbolStatus symbolStatus = Dict_SpotStatus[strSpotSymbol];
                            int nGroup = Dic_symbol[symbol].GroupStaus;
                            // nGroup is a 1-based position in strGroupStatus. A value of 0, or a
                            // position past the end of the string, leaves Status as it was. After
                            // ExchangeClear empties the string, Status stays unchanged until new
                            // spot data fills it.
                            if (nGroup > 0 && symbolStatus.strGroupStatus.Length >= nGroup)
                            {
                                int nTempStatus = 0;
                                // For example, strGroupStatus "0140" with nGroup 3 gives digit 4.
                                // A character that is not a digit parses as 0.
                                int.TryParse(symbolStatus.strGroupStatus.Substring(nGroup - 1, 1), out nTempStatus);

                                // A group digit of 4 always wins. Any other digit is replaced by
                                // the row's own status if that is above 0, otherwise by the spot's
                                // nStatus if that is above 0.
                                if (nTempStatus != 4)
                                {
                                    if (Dic_symbol[symbol].SymbolStaus > 0)
                                        nTempStatus = Dic_symbol[symbol].SymbolStaus;
                                    else if (symbolStatus.nStatus > 0)
                                        nTempStatus = symbolStatus.nStatus;
                                }

                                string strDisplayStatus = DisplayStatus(nTempStatus);

                                // Status is assigned only when the text differs, so an unchanged
                                // status does not rewrite the property.
                                if (Dic_symbol[symbol].Status != strDisplayStatus)
                                    Dic_symbol[symbol].Status = strDisplayStatus;
                            }
                        }

                        bool bSimMode = false;
                        int nBestAskVol = 0;
                        int nBestBidVol = 0;

                        // Only ".TWF." symbols can switch to sim mode or use the best bid/ask
                        // fields. Sim mode depends on the Status text resolved above.
                        if (quote.Symbol.Contains(".TWF."))
                        {
                            if (Dic_symbol[symbol].Status == strSimStatus1 || Dic_symbol[symbol].Status == strSimStatus2)
                                bSimMode = true;

                            // A best bid higher than Bid replaces both price and volume. An equal
                            // best bid adds its volume: Bid 100 with volume 5 and BestBid 100 with
                            // volume 2 show 100 with volume 7. The ask side below mirrors this,
                            // using a lower best ask.
                            if (quote.BestBid != long.MinValue && quote.BestBid > quote.Bid)
                            {
                                bid = quote.BestBid;
                                bidVol = quote.BestBidVolume;
                            }
                            else if (quote.BestBid == quote.Bid)
                                bidVol = quote.BidVolume + quote.BestBidVolume;

                            if (quote.BestAsk != long.MinValue && quote.BestAsk < quote.Ask)
                            {
                                ask = quote.BestAsk;
                                askVol = quote.BestAskVolume;
                            }
                            else if (quote.BestAsk == quote.Ask)
                                askVol = quote.AskVolume + quote.BestAskVolume;
                        }



                        long limitH = quote.UpperLimitPrice;
                        long limitL = quote.LowerLimitPrice;
                        long O = quote.OpeningPrice;
                        long H = quote.HighPrice;
                        long L = quote.LowPrice;
                                           
                        Dic_symbol[symbol].ReferencePrice = Util.ConvertToDisplay(symbol, quote.ReferencePrice);
                        Dic_symbol[symbol].UpperLimitPrice = Util.ConvertToDisplay(symbol, limitH);
                        Dic_symbol[symbol].LowerLimitPrice = Util.ConvertToDisplay(symbol, limitL);
                        // A bid price is displayed only when its volume is positive. Otherwise the
                        // column shows "-". C3 follows the same rule on the ask side.
                        if (nBestBidVol != 0)
                            Dic_symbol[symbol].C2 = I4Framework.Func.GetResource("TWWatchList.k70", "市價").ToString();
                        else
                            Dic_symbol[symbol].C2 = bidVol > 0 ? Util.ConvertToDisplay(symbol, bid) : "-";
                        if (nBestAskVol != 0)
                            Dic_symbol[symbol].C3 = I4Framework.Func.GetResource("TWWatchList.k70", "市價").ToString();
                        else
                            Dic_symbol[symbol].C3 = askVol > 0 ? Util.ConvertToDisplay(symbol, ask) : "-";

                        // Three further values are read by field index, for sim price, sim volume
                        // and sim change.
                        long lSimPrice = quote.GetValueFromIndex(122);
                        long lSimVol = quote.GetValueFromIndex(123);
                        long lSimChange = quote.GetValueFromIndex(124);

                        string strSimChange = "";

                        // Uses the same arrow formatting as the trade change above: ▲ or ▼, "-"
                        // for zero, empty when missing.
                        if (lSimChange != Int64.MinValue)
                        {
                            if (lSimChange > 0)
                                strSimChange = string.Format("▲{0}", Util.ConvertToDisplay(symbol, lSimChange)).Replace("▲0 ", "▲");
                            else if (lSimChange < 0)
                                strSimChange = string.Format("▼{0}", Util.ConvertToDisplay(symbol, Math.Abs(lSimChange))).Replace("▼0 ", "▼");
                            else
                                strSimChange = "-";
                        }

                        // Zero or missing values display as "-". The sim change is shown only
                        // while the sim volume is positive.
                        Dic_symbol[symbol].SimPrice = lSimPrice == 0 || lSimPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, lSimPrice);
                        Dic_symbol[symbol].SimVolume = lSimVol <= 0 || lSimVol == Int64.MinValue ? "-" : lSimVol.ToString();
                        Dic_symbol[symbol].SimChange = lSimVol > 0 ? strSimChange : "-";

                        // In sim mode, C4, C5 and C8 show the sim price, change and volume instead
                        // of the trade values.
                        if (bSimMode)
                        {
                            Dic_symbol[symbol].C4 = lSimPrice == 0 || lSimPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, lSimPrice);
                            Dic_symbol[symbol].C5 = strSimChange;
                            Dic_symbol[symbol].C8 = lSimVol <= 0 || lSimVol == Int64.MinValue ? "-" : lSimVol.ToString();
                        }
                        else
                        {
                            Dic_symbol[symbol].C4 = newPrice == 0 || newPrice == Int64.MinValue ? "-" : Util.ConvertToDisplay(symbol, newPrice);
                            Dic_symbol[symbol].C5 = strChange;
                            Dic_symbol[symbol].C8 = quote.TradeVolume <= 0 || quote.TradeVolume == Int64.MinValue ? "-" : quote.TradeVolume.ToString();
                        }

                        // A change of exactly zero shows "-" rather than "0.00%".
                        Dic_symbol[symbol].C6 = nChange == 0 ? "-" : str_percentage;
                        Dic_symbol[symbol].C7 = quote.TradeQuantity <= 0 || quote.TradeQuantity == int.MinValue ? "-" : quote.TradeQuantity.ToString();
                        Dic_symbol[symbol].C9 = strTime;

                        Dic_symbol[symbol].C10 = c10;

                        Dic_symbol[symbol].SymbolCode = GetCopyString(quote.Symbol);
                        Dic_symbol[symbol].BeginDate = quote.BeginDate == 0 ? "-" : quote.BeginDate.ToString();
                        Dic_symbol[symbol].EndDate = quote.EndDate == 0 ? "-" : quote.EndDate.ToString();

                        // K gets the four values comma-separated, for example "100,105,98,102".
                        // When any of them is zero or missing, K keeps its previous value.
                        if (O != 0 && H != 0 && L != 0 && newPrice != 0
                            && O != Int64.MinValue && H != Int64.MinValue && L != Int64.MinValue && newPrice != Int64.MinValue)
                            Dic_symbol[symbol].K = string.Format("{0},{1},{2},{3}", O, H, L, newPrice);

                        #region 小字色
                        // A ratio below 0.5 passes 1 as the last argument, otherwise 2. The -1
                        // produced when there is no depth volume falls in the first branch.
                        if (c10 < 0.5)
                        {
                            Dic_symbol[symbol].Color_TradeQuantity = getColorType(2, newPrice, Reference, limitH, 1);
                        }
                        else
                        {
                            Dic_symbol[symbol].Color_TradeQuantity = getColorType(2, newPrice, Reference, limitH, 2);
                        }
                        #endregion

                        #region 大字色
                        Dic_symbol[symbol].Color_Change = getColorType(0, newPrice, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_Change = getColorType(0, newPrice, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_SimTrade = getColorType(0, lSimPrice, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_SimChange = getColorType(0, lSimPrice, Reference, limitH, limitL);
                        #endregion


                        Dic_symbol[symbol].Security_Type = quote.SecurityType;
                        Dic_symbol[symbol].Security = quote.Security;
                        Dic_symbol[symbol].Month = quote.Month;
                        Dic_symbol[symbol].Exchange = quote.Exchange;
                        Dic_symbol[symbol].Symbol = quote.Symbol;

                        Dic_symbol[symbol].BidVolume = bidVol.ToString();
                        Dic_symbol[symbol].AskVolume = askVol.ToString();
                        Dic_symbol[symbol].WrkBuys = quote.TotalBidVolume.ToString();
                        Dic_symbol[symbol].WrkSells = quote.TotalAskVolume.ToString();
                        Dic_symbol[symbol].BuyCount = quote.TotalBidCount.ToString();
                        Dic_symbol[symbol].SellCount = quote.TotalAskCount.ToString();

                        // Open, high and low show "-" whenever show is false, and their colours
                        // drop to 0 below.
                        Dic_symbol[symbol].OpeningPrice = show ? Util.ConvertToDisplay(symbol, O) : "-";
                        Dic_symbol[symbol].HighPrice =  show ? Util.ConvertToDisplay(symbol, H) : "-";
                        Dic_symbol[symbol].LowPrice = show ? Util.ConvertToDisplay(symbol, L) : "-";
                        Dic_symbol[symbol].SettlementPrice = Util.ConvertToDisplay(symbol, quote.SettlementPrice);
                        // A Month that is not numeric is read as 0 by the TryParse above.
                        Dic_symbol[symbol].YClosedPrice = quote.YTradeVolume>0 || mon<=0? Util.ConvertToDisplay(symbol, quote.YClosedPrice):"-";
                        Dic_symbol[symbol].YTradeVolume = quote.YTradeVolume>0 ? quote.YTradeVolume.ToString() : "-";
                        Dic_symbol[symbol].OpenInterest = quote.OpenInterest > 0 ? quote.OpenInterest.ToString() : "-";
                        Dic_symbol[symbol].YOpenInterest = quote.YOpenInterest > 0 ? quote.YOpenInterest.ToString() : "-";

                        Dic_symbol[symbol].Color_OpeningPrice = show ? getColorType(1, O, Reference, limitH, limitL) : 0;
                        Dic_symbol[symbol].Color_HighPrice = show ? getColorType(1, H, Reference, limitH, limitL) : 0;
                        Dic_symbol[symbol].Color_LowPrice = show ? getColorType(1, L, Reference, limitH, limitL) : 0;
                        Dic_symbol[symbol].Color_UpperLimitPrice = getColorType(1, limitH, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_LowerLimitPrice = getColorType(1, limitL, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_SettlementPrice = getColorType(1, quote.SettlementPrice, Reference, limitH, limitL);
                        Dic_symbol[symbol].Color_YClosedPrice = 0;

                    }

                    // Runs for every symbol that reaches this point, so any follow-up work sees
                    // the row after all the fields above were set.
                    UpdateQuoteData(symbol);
                }
            }
            catch (Exception e)
            {
                // t adds the symbol to the log when it was already read.
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace + "[optionDataUpdate]"+t);
            }
        }

        /// <summary>
        /// Status codes 1 to 4 map to resource strings, each with a built-in fallback text. Code 0
        /// and any unknown code give an empty string, which clears the row's status text.
        /// </summary>
        private string DisplayStatus(int nStatus)
        {
            switch (nStatus)
            {
                case 0:
                    return "";
                case 1:
                    return I4Framework.Func.GetResource("TWWatchList.k65", "試撮").ToString();
                case 2:
                    return I4Framework.Func.GetResource("TWWatchList.k66", "暫停").ToString();
                case 3:
                    return I4Framework.Func.GetResource("TWWatchList.k67", "禁刪").ToString();
                case 4:
                    return I4Framework.Func.GetResource("TWWatchList.k68", "收盤").ToString();
                default:
                    return "";
            }
        }

        /// <summary>
        /// Type is matched as a substring of symbols, so every symbol containing it is affected. A
        /// Type containing a comma is ignored.
        /// </summary>
        private void ExchangeClear(string Type)
        {
            try
            {
                lock (list_ClearSymbol)
                {
                    if (Type.Contains(","))
                        return;

                    // First pass: rows whose own symbol contains Type are cleared, unsubscribed
                    // and queued for resubscription.
                    for (int i = 0; i < quoteDatas.Count; i++)
                    {
                        string key = quoteDatas[i].Symbol;

                        if (key.Contains(Type))
                        {
                            quoteDatas[i].ExClear();
                            DoUnSubSymbol(key);
                            list_ClearSymbol.Add(key);
                        }
                    }

                    // Second pass: "TC.O." rows whose linked spot symbol contains Type get the
                    // same treatment. A symbol that matched in the first pass can be queued again
                    // here, and each queued entry is subscribed again.
                    foreach (string str in Dict_SymboltoSpotid.Keys)
                    {
                        if (str.Contains("TC.O.") && Dict_SymboltoSpotid[str].Contains(Type))
                        {
                            for (int i = 0; i < quoteDatas.Count; i++)
                            {
                                string key = quoteDatas[i].Symbol;

                                if (str == key)
                                {
                                    quoteDatas[i].ExClear();
                                    DoUnSubSymbol(key);
                                    list_ClearSymbol.Add(key);
                                }
                            }

                        }
                    }

                    if (Dict_SpotStatus.Count > 0)
                    {
                        var list = Dict_SpotStatus.Keys;
                        // Third pass: matching spot symbols are unsubscribed and queued. Their
                        // status is reset, so status resolution in optionDataUpdate leaves rows
                        // unchanged until fresh spot data arrives.
                        foreach (string strSpot in Dict_SpotStatus.Keys)
                        {
                            if (strSpot.Contains(Type))
                            {
                                DoUnSubSymbol(strSpot);
                                list_ClearSymbol.Add(strSpot);
                                Dict_SpotStatus[strSpot].nStatus = 0;
                                Dict_SpotStatus[strSpot].strGroupStatus = "";
                            }
                        }
                    }

                    // The worker thread waits for this lock until the method returns.
                    // Resubscribing therefore starts only after all three passes finish.
                    if (list_ClearSymbol.Count > 0)
                    {
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[ExchangeClear] 重新訂閱 Type=" + Type);
                        // Re-subscription runs on a new thread. That thread reads and clears
                        // list_ClearSymbol while holding its lock.
                        new Thread(delegate ()
                        {
                            try
                            {
                                lock (list_ClearSymbol)
                                {
                                    foreach (string strSymbol in list_ClearSymbol)
                                        DoSubSymbol(strSymbol);
                                
                                    list_ClearSymbol.Clear();
                                }
                            }
                            catch (Exception e)
                            {
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
                            }
                        }).Start();
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }
        #endregion

        #region 程式宣告-商品搜尋送出
        /// <summary>
        /// Stores the chosen item's ID in m_FindSymbolID, which the add buttons read later. Closing
        /// the list with nothing selected leaves the previous ID in place.
        /// </summary>
        private void Text_Contract_DropDownClosing(object sender, RoutedPropertyChangingEventArgs<bool> e)
        {
            if (Text_Contract.SelectedItem == null) return;

            SymbolLookupData selectSymbol = Text_Contract.SelectedItem as SymbolLookupData;
            m_FindSymbolID = selectSymbol.ID;
        }

        /// <summary>
        /// Each text change in the search box starts a new lookup for the current text.
        /// </summary>
        private void Text_Contract_Populating(object sender, PopulatingEventArgs e)
        {
            DoSymbolLookup(Text_Contract.Text);
        }

        /// <summary>
        /// Each lookup runs on its own thread, and lockObj lets only one run at a time. The lock is
        /// released once the UI update is queued, not when it has run.
        /// </summary>
        private void DoSymbolLookup(string symbol)
        {
            new Thread(delegate ()
            {
                lock (lockObj)
                {
                    try
                    {
                        List<string> strList = null;
                        if (symbol != "") 
                            strList = Quote.SymbolLookup(QuoteAPI, 0, symbol);

                        // Taiwan is written with either of two character forms. The other form is
                        // also searched, and its results are appended to the first list.
                        if (symbol.IndexOf("台") >= 0)
                        {
                            strList.AddRange(Quote.SymbolLookup(QuoteAPI, 0, symbol.Replace("台", "臺")));
                        }
                        else if (symbol.IndexOf("臺") >= 0)
                        {
                            strList.AddRange(Quote.SymbolLookup(QuoteAPI, 0, symbol.Replace("臺", "台")));
                        }

                        // No results, or a first entry containing "(null)", clears the suggestion
                        // list and closes the drop-down on the UI thread.
                        if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    this.symbolList.Clear();
                                    this.Text_Contract.IsDropDownOpen = false;
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }));
                        }
                        else
                        {
                            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    // At most listResultCount entries are shown. Each entry is
                                    // split at commas into an ID and a name, and entries with no
                                    // comma are skipped.
                                    this.symbolList.Clear();

                                    for (int i = 0; i < strList.Count; i++)
                                    {
                                        if (i >= listResultCount)
                                            break;

                                        string[] strlSyb = strList[i].Split(',');
                                        if (strlSyb.Length > 1)
                                        {
                                            SymbolLookupData dat = new SymbolLookupData(strlSyb[0], strlSyb[1]);
                                            symbolList.Add(dat);
                                        }
                                    }

                                    // The drop-down is opened only when closed, so repeated
                                    // lookups do not toggle it.
                                    if (!this.Text_Contract.IsDropDownOpen)
                                        this.Text_Contract.IsDropDownOpen = true;
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }));
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }
            }).Start();

        }
        #endregion

        #region 程式宣告-商品搜尋新增
        private void btnAddTitleBar_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent until a search result has been chosen.
            if (m_FindSymbolID != "")
            {
                TCoreAPI.DataObject da = new TCoreAPI.DataObject();
                da.Symbol = m_FindSymbolID;

                Func.SendMessage(this, Define.MessageType.Communicate, da, "DockTrader_TitleBarQuote");
            }
        }

        private void btnAddWatchList_Click(object sender, RoutedEventArgs e)
        {
            string SelectGroup = Group_combo.SelectedItem as string;
            // Adding needs both a chosen symbol and a selected group that is not the resource w01
            // entry.
            if (m_FindSymbolID != "" && SelectGroup != I4Framework.Func.GetResource("TWWatchList.w01", null).ToString())
            {
                string name = SelectGroup;
                // Group keys are stored with a trailing dot, the same form removeSymbolFromList
                // writes under.
                if (!name.EndsWith("."))
                {
                    name += ".";
                }

                Util.WriteString(name, m_FindSymbolID, "1", ListFilePath_utf8, "utf-8");


                addSymboltoList(m_FindSymbolID);
                // The chosen ID and the search text are cleared only after a successful add. The
                // watch list and user config are saved whether or not anything was added.
                m_FindSymbolID = "";
                Text_Contract.Text = "";
            }
            StoreWatchList();
            SetUserConfig();
        }

        /// <summary>
        /// 進入商品搜尋
        /// </summary>
        private void btnFind_Click(object sender, RoutedEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.Communicate, m_sMyLayoutName, "DockTrader_OpenFindSymbol");
        }

        /// <summary>
        /// An ID already in Dic_symbol is ignored, so a symbol is added only once.
        /// </summary>
        private void addSymboltoList(string SelectSymbolID)
        {
            try
            {
                if (Dic_symbol.ContainsKey(SelectSymbolID)) return;

                List<string> strList = null;
                strList = Quote.SymbolLookup(QuoteAPI, 0, SelectSymbolID);
                string symbol = "";
                // With several lookup results, the name comes from the entry whose first field
                // equals the ID. It stays empty if none matches. One result gives its second
                // field, and no result falls back to the ID itself.
                if (strList.Count() > 1)
                {
                    for (int i = 0; i < strList.Count(); i++)
                    {
                        string[] strlSyb = strList[i].Split(',');
                        if (SelectSymbolID.Equals(strlSyb[0]))
                        {
                            symbol = strlSyb[1];
                            break;
                        }
                    }
                }
                else if (strList.Count() == 1)
                {
                    symbol = strList[0].Split(',')[1];
                }
                else
                {
                    symbol = SelectSymbolID;
                }
                // Two separate row objects are built. data goes into Dic_symbol and receives quote
                // updates. bg_data goes into quoteDatas and background_data.
                QuoteData data = new QuoteData(SelectSymbolID, symbol, "", "", "", "", "", "", "", "", -1, "", "", "", EnableOrderBox, Visibility.Hidden, null);
                QuoteData bg_data = new QuoteData(SelectSymbolID, symbol, "", "", "", "", "", "", "", "", -1, "", "", "", EnableOrderBox, Visibility.Hidden, null);

                // IDs ending in ".HOT" get " *" in C11 on both rows.
                if (SelectSymbolID.Substring(SelectSymbolID.Length - 4).Equals(".HOT"))
                {
                    data.C11 = " *";
                    bg_data.C11 = " *";
                }

                // The spot symbol is built from the dot-separated parts. "TC.O.TWF.ABC.X" gives
                // "TC.F.TWF.ABC", unless Dict_Spotid maps ABC to another key.
                if (SelectSymbolID.Contains("TC.F.TWF.") || SelectSymbolID.Contains("TC.O.TWF.") || SelectSymbolID.Contains("TC.F2.TWF."))
                {
                    string[] strArr = SelectSymbolID.Split('.');
                    if (strArr.Length > 3)
                    {
                        string strSpotMonth = strArr[3];
                        //續月對應的近月
                        if(Dict_Spotid.ContainsKey(strArr[3]))
                            strSpotMonth = Dict_Spotid[strArr[3]];

                        if (strSpotMonth.Length > 0)
                        {
                            string strSpotSymbol = string.Format("{0}.F.{1}.{2}", strArr[0], strArr[2], strSpotMonth);
                            SymbolStatus symbolStatus = null;
                            Dict_SymboltoSpotid[SelectSymbolID] = strSpotSymbol;

                            // The first symbol linked to a spot symbol creates its status record
                            // and subscribes the spot symbol. Later symbols join the existing
                            // record's ListSymbol.
                            if (Dict_SpotStatus.ContainsKey(strSpotSymbol))
                            {
                                symbolStatus = Dict_SpotStatus[strSpotSymbol];

                                if (symbolStatus.ListSymbol.FirstOrDefault(t => t == SelectSymbolID) != "")
                                    symbolStatus.ListSymbol.Add(SelectSymbolID);
                            }
                            else
                            {
                                symbolStatus = new SymbolStatus();
                                symbolStatus.nStatus = 0;
                                symbolStatus.strGroupStatus = "";
                                symbolStatus.ListSymbol.Add(SelectSymbolID);

                                Dict_SpotStatus.Add(strSpotSymbol, symbolStatus);
                                DoSubSymbol(strSpotSymbol);
                            }

                        }

                    }
                }
              
                // Non-tradeable symbols hide the ask and bid on the background row only.
                if (!IsTradeableFuture(SelectSymbolID))
                {
                    bg_data.Ask_Visible = Visibility.Hidden;
                    bg_data.Bid_Visible = Visibility.Hidden;
                }

                // Each row holds a reference to itself in dataobj.
                data.dataobj = data;
				data.Symbol = SelectSymbolID;
                bg_data.dataobj = bg_data;
                bg_data.Symbol = SelectSymbolID;

                    // The row is stored before the subscription below, so the first quote update
                    // finds it in Dic_symbol.
                    Dic_symbol[SelectSymbolID] = data;
                    m_subSymbolList.Add(SelectSymbolID);

                    quoteDatas.Add(bg_data);
                    background_data.Add(bg_data);

                string strDigitSize = QuoteAPI.GetInstrumentInfo("TickSize", SelectSymbolID);
                if (string.IsNullOrEmpty(strDigitSize))
                {
                    Dic_symbol[SelectSymbolID].DigitSize = 0;
                }
                else
                {
                    // Decimal places come from the first ';'-separated TickSize part. "0.05" gives
                    // 2. Text with no dot, or an empty answer, gives 0.
                    string[] TickInfo = strDigitSize.Split(new char[] { ';' });
                    if (TickInfo[0].IndexOf('.') != -1)
                        Dic_symbol[SelectSymbolID].DigitSize = TickInfo[0].Length - TickInfo[0].IndexOf('.') - 1;
                    else
                        Dic_symbol[SelectSymbolID].DigitSize = 0;
                }

                dict_PositonSymbol.Add(SelectSymbolID, symbol);
                // Subscribing is the last step, after all the maps and lists hold the symbol.
                DoSubSymbol(SelectSymbolID);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
            }

        }

        /// <summary>
        /// The row, its map entries and its subscription are removed only when Dic_symbol holds the
        /// symbol. The spot bookkeeping below runs either way.
        /// </summary>
        private void removeSymbolFromList(string SymbolID)
        {
            try
            {
                if (Dic_symbol.ContainsKey(SymbolID))
                {

                    string SelectGroup = Group_combo.SelectedItem.ToString();
                    if (!SelectGroup.EndsWith("."))
                    {
                        SelectGroup += ".";
                    }
                    // Passing null for the value, under the same dotted group key used when
                    // adding, updates the symbol's entry in the list file.
                    Util.WriteString(SelectGroup, SymbolID, null, ListFilePath_utf8, "utf-8");

                    dict_PositonSymbol.Remove(SymbolID);

                    QuoteData data;
                    Dic_symbol.TryRemove(SymbolID, out data);

                    m_subSymbolList.Remove(SymbolID);

                    QuoteData quoteData = quoteDatas.FirstOrDefault(s => s.Symbol == SymbolID);
                    if (quoteData != null)
                        quoteDatas.Remove(quoteData);

                    QuoteData backgroundData = background_data.FirstOrDefault(s => s.Symbol == SymbolID);
                    if (backgroundData != null)
                        background_data.Remove(backgroundData);


                    DoUnSubSymbol(SymbolID);

                }

                if (Dict_SymboltoSpotid.ContainsKey(SymbolID))
                {
                    if (Dict_SpotStatus.ContainsKey(Dict_SymboltoSpotid[SymbolID]))
                    {
                        SymbolStatus symbolStatus = Dict_SpotStatus[Dict_SymboltoSpotid[SymbolID]];
                        if (symbolStatus.ListSymbol.Contains(SymbolID))
                            symbolStatus.ListSymbol.Remove(SymbolID);

                        // The spot symbol is unsubscribed and its status record dropped only when
                        // no watched symbol still links to it.
                        if (symbolStatus.ListSymbol.Count <= 0)
                        {
                            DoUnSubSymbol(Dict_SymboltoSpotid[SymbolID]);
                            Dict_SpotStatus.Remove(Dict_SymboltoSpotid[SymbolID]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void item13_Click(object sender, RoutedEventArgs e)
        {
            // BeginInvoke only queues the removal on the UI thread, so the two saves below on this
            // thread are not ordered after it.
            new Thread(delegate ()
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    if (myDataGrid.SelectedItem != null)
                    {
                        QuoteData SelectData = myDataGrid.SelectedItem as QuoteData;
                        removeSymbolFromList(SelectData.Symbol);
                    }
                }));
                StoreWatchList();
                SetUserConfig();
            }).Start();
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // Only the message with type 2 and code 0 clears dict_position. All other messages are
            // ignored.
            if (MsgType == 2 && MsgCode==0)
            {
                dict_position.Clear();
            }
        }

        #endregion
    }

}
