/*
 * Runs a touch-alert panel that either registers a plain quote alert or sends a contingent futures
 * or option order when a trigger symbol meets a price condition, and it restores saved alert
 * reports for the current trading session. The button handlers validate the form with CheckOrder
 * and then call AddAlert, which reads the trigger symbol, field, condition and value. With the
 * order box checked, AddAlert builds one NOPFutOpt request and sends it once for each linked
 * account; otherwise it sends a JSON command through TradeAdvAPI.SetQuoteAlert. The quote
 * callbacks work through two per-symbol dictionaries of reports: they stamp trade dates and write
 * them to the profile file, keep saved reports whose dates match the quote, delete the rest and
 * then unsubscribe the symbol. AddGroupList builds SymbolGroup trees from dotted group paths.
 */
using I4Framework;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using GarviRex;
using TCTradeAdvAPILib;
using TCTradeWrapperAPILib;

namespace TWAlertOrder
{
    public partial class TWAlertOrderControl : UserControl, IDisposable
    {
        /// <summary>
        /// Inserts one dotted group path into the SymbolGroup tree by recursion: it splits at the
        /// first dot, finds or creates the child for the left part, then recurses with the rest.
        /// When the path is used up, the current node takes strGroupName. Example: "A.B" under the
        /// root creates or reuses root→A→B and sets B.strGroupName. Any exception is logged and the
        /// insert is abandoned part way.
        /// </summary>
        private void AddGroupList(SymbolGroup pGroup, string strGroup, string strGroupName)
        {
            try
            {
                // An empty remainder means this node is the leaf for the path, so it only receives
                // the display name and the recursion stops here.
                if (strGroup == "")
                {
                    pGroup.strGroupName = strGroupName;
                    return;
                }
                string strGroupLeft = "";
                string strGroupRight = "";
                // Only the first dot splits the path, and the right part keeps any later dots for
                // the next level, e.g. "A.B.C" gives left "A" and right "B.C". A dot at index 0 is
                // not a split point, so ".B" becomes a single key.
                int nIndex = strGroup.IndexOf('.');
                if (nIndex > 0)
                {
                    strGroupLeft = strGroup.Substring(0, nIndex);
                    strGroupRight = strGroup.Substring(nIndex + 1, strGroup.Length - nIndex - 1);
                }
                else
                {
                    strGroupLeft = strGroup;
                }

                // dict_NextLevel gives the lookup and list_NextLevel keeps the order in which
                // children were first added. Both are updated together so that they hold the same
                // keys.
                SymbolGroup pNext = null;
                if (!pGroup.dict_NextLevel.TryGetValue(strGroupLeft, out pNext))
                {
                    pNext = new SymbolGroup();
                    pGroup.dict_NextLevel[strGroupLeft] = pNext;
                    pGroup.list_NextLevel.Add(strGroupLeft);
                    // The count is stored on the parent each time a child is created, taken from
                    // the full group name, so every new child under the same parent writes it
                    // again.
                    pGroup.nPointCount = GetDecimalPoint(strGroupName);
                }

                // An existing child is reused, so paths that share a prefix share nodes; a
                // duplicate path only renames the leaf with the latest strGroupName.
                AddGroupList(pNext, strGroupRight, strGroupName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the number of dot-separated parts, not the digits after a point: "A.B.C" gives
        /// 3, and a text with no dot, including an empty one, gives 1.
        /// </summary>
        private int GetDecimalPoint(string strText)
        {
            string[] strDecimal = strText.Split('.');
            return strDecimal.Length;
        }

        /// <summary>
        /// Handles a quote snapshot for a trigger symbol that was subscribed to learn its trade
        /// dates. The futures and option cases run the same steps with their own field-index enums:
        /// stamp dates on listed reports and persist them, keep or drop saved reports by comparing
        /// dates, then unsubscribe. Other data types and security types fall through with no
        /// effect.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)Define.SK_EVENT_DATA_TYPE.E_SK_DATA_QUOTE)
                {
                    switch (SecurityType)
                    {
                        case (int)Define.SK_SECURITY_TYPE.E_SK_FUTURE:
                            QuoteDataFuture qdf = (QuoteDataFuture)QuoteData;
                            // 檢查策略中是否存在觸發策略中的觸發商品，如果有的話就決定此日期是否要存檔
                            if (dict_TouchSymbol2ReportId.ContainsKey(qdf.Symbol))
                            {
                                // Each report ID listed here must exist in dict_reportData. A
                                // missing ID throws, the outer catch logs it, and the rest of this
                                // quote's work, including the unsubscribe, is skipped.
                                List<string> list_reportId = dict_TouchSymbol2ReportId[qdf.Symbol];
                                foreach (string strReportID in list_reportId)
                                {
                                    AlertReportData alertReportData = dict_reportData[strReportID];
                                    alertReportData.TradeDate = qdf.TradeDate.ToString();
                                    // The two extra dates are taken only when 牌價日期 is positive;
                                    // otherwise PreTradeDate and NextTradeDate keep whatever
                                    // values they already had.
                                    if (qdf.GetValueFromIndex(SinFutQuoteFieldIndex.牌價日期) > 0)
                                    {
                                        alertReportData.PreTradeDate = qdf.GetValueFromIndex(SinFutQuoteFieldIndex.本日交易日).ToString();
                                        alertReportData.NextTradeDate = qdf.GetValueFromIndex(SinFutQuoteFieldIndex.牌價日期).ToString();
                                    }
                                    // A report without a Section has no entry in the profile file,
                                    // so its new dates stay in memory only.
                                    if (!string.IsNullOrEmpty(alertReportData.Section))
                                    {
                                        WritePrivateProfileString(alertReportData.Section, "tradedate", alertReportData.TradeDate, AlertDataFilePath);
                                        WritePrivateProfileString(alertReportData.Section, "pretradedate", alertReportData.PreTradeDate, AlertDataFilePath);
                                        WritePrivateProfileString(alertReportData.Section, "nexttradedate", alertReportData.NextTradeDate, AlertDataFilePath);
                                    }
                                }
                                // The symbol's entry is emptied and removed once handled, so a
                                // later quote for the same symbol does not stamp these reports
                                // again.
                                list_reportId.Clear();
                                dict_TouchSymbol2ReportId.Remove(qdf.Symbol);
                            }

                            if (dict_TouchSymbol2SaveReportData.ContainsKey(qdf.Symbol))
                            {
                                List<AlertReportData> list_alertReportData = dict_TouchSymbol2SaveReportData[qdf.Symbol];
                                foreach (AlertReportData item in list_alertReportData)
                                {
                                    bool bCanSave = false;
                                    // Symbols starting with "TC.F.TWF." that carry a positive 牌價日期
                                    // must match both 本日交易日 and 牌價日期 against the stored
                                    // PreTradeDate and NextTradeDate. All other cases compare only
                                    // TradeDate. The comparison is by string, so the stored text
                                    // must equal the long's ToString form exactly.
                                    if (qdf.Symbol.IndexOf("TC.F.TWF.") == 0 && qdf.GetValueFromIndex(SinFutQuoteFieldIndex.牌價日期) > 0)
                                    {
                                        long nPreTradeDate = qdf.GetValueFromIndex(SinFutQuoteFieldIndex.本日交易日);
                                        if (nPreTradeDate.ToString() == item.PreTradeDate)
                                        {
                                            long nNextTradeDate = qdf.GetValueFromIndex(SinFutQuoteFieldIndex.牌價日期);
                                            if (nNextTradeDate.ToString() == item.NextTradeDate) bCanSave = true;
                                        }
                                    }
                                    else
                                    {
                                        // This is the fallback comparison; a stored TradeDate that
                                        // is empty or formatted differently from the quote's
                                        // ToString never matches, and the report is removed below.
                                        if (item.TradeDate == qdf.TradeDate.ToString()) bCanSave = true;
                                    }
                                    if (bCanSave)
                                    {
                                        // dict_SaveData is keyed by ReportID, so a report seen
                                        // again replaces its earlier entry rather than adding a
                                        // second one.
                                        dict_SaveData[item.ReportID] = item;
                                        // The two display collections are changed through the
                                        // control's Dispatcher. The Contains checks keep an item
                                        // from being added twice if it is queued more than once.
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                if (!AlertReportDatas.Contains(item)) AlertReportDatas.Add(item);
                                                if (!AlertReportTriggeredDatas.Contains(item)) AlertReportTriggeredDatas.Add(item);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        // A saved report whose dates differ from the current quote
                                        // is logged with both sets of dates, and its stored entry
                                        // is then removed by RemoveAlertReportFile.
                                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                                            "[警示濾掉非當盤存檔策略]" +
                                            " ●ReportID=" + item.ReportID +
                                            " ●TouchSymbol=" + item.ContingentSymbol +
                                            " ●OrderSymbol=" + item.Symbol +
                                            " ●TradeDate=" + item.TradeDate +
                                            " ●PreTradeDate=" + item.PreTradeDate +
                                            " ●NextTradeDate=" + item.NextTradeDate +
                                            " ●QuoteTradeDate=" + qdf.TradeDate +
                                            " ●QuotePreTradeDate=" + qdf.GetValueFromIndex(SinFutQuoteFieldIndex.本日交易日) +
                                            " ●QuoteNextTradeDate=" + qdf.GetValueFromIndex(SinFutQuoteFieldIndex.牌價日期)
                                        });
                                        RemoveAlertReportFile(item);
                                    }
                                }
                                // The list is emptied and the key removed after the pass, so each
                                // saved report is judged against only the first quote of its
                                // symbol.
                                list_alertReportData.Clear();
                                dict_TouchSymbol2SaveReportData.Remove(qdf.Symbol);
                            }
                            // The symbol is unsubscribed after one quote because the dates are all
                            // this handler needs from it.
                            DoUnSubSymbol(qdf.Symbol);
                            break;
                        case (int)Define.SK_SECURITY_TYPE.E_SK_OPTION:
                            // The same steps as the futures case, reading fields through
                            // OptQuoteFieldIndex instead of SinFutQuoteFieldIndex.
                            QuoteDataOption qdo = (QuoteDataOption)QuoteData;
                            // 檢查策略中是否存在觸發策略中的觸發商品，如果有的話就決定此日期是否要存檔
                            if (dict_TouchSymbol2ReportId.ContainsKey(qdo.Symbol))
                            {
                                List<string> list_reportId = dict_TouchSymbol2ReportId[qdo.Symbol];
                                foreach (string strReportID in list_reportId)
                                {
                                    AlertReportData alertReportData = dict_reportData[strReportID];
                                    alertReportData.TradeDate = qdo.TradeDate.ToString();
                                    if (qdo.GetValueFromIndex(OptQuoteFieldIndex.牌價日期) > 0)
                                    {
                                        alertReportData.PreTradeDate = qdo.GetValueFromIndex(OptQuoteFieldIndex.本日交易日).ToString();
                                        alertReportData.NextTradeDate = qdo.GetValueFromIndex(OptQuoteFieldIndex.牌價日期).ToString();
                                    }
                                    if (!string.IsNullOrEmpty(alertReportData.Section))
                                    {
                                        WritePrivateProfileString(alertReportData.Section, "tradedate", alertReportData.TradeDate, AlertDataFilePath);
                                        WritePrivateProfileString(alertReportData.Section, "pretradedate", alertReportData.PreTradeDate, AlertDataFilePath);
                                        WritePrivateProfileString(alertReportData.Section, "nexttradedate", alertReportData.NextTradeDate, AlertDataFilePath);
                                    }
                                }
                                list_reportId.Clear();
                                dict_TouchSymbol2ReportId.Remove(qdo.Symbol);
                            }

                            if (dict_TouchSymbol2SaveReportData.ContainsKey(qdo.Symbol))
                            {
                                List<AlertReportData> list_alertReportData = dict_TouchSymbol2SaveReportData[qdo.Symbol];
                                foreach (AlertReportData item in list_alertReportData)
                                {
                                    bool bCanSave = false;
                                    // The "TC.F.TWF." prefix test is applied to the option quote's
                                    // symbol too; when it does not match, only TradeDate is
                                    // compared.
                                    if (qdo.Symbol.IndexOf("TC.F.TWF.") == 0 && qdo.GetValueFromIndex(OptQuoteFieldIndex.牌價日期) > 0)
                                    {
                                        long nPreTradeDate = qdo.GetValueFromIndex(OptQuoteFieldIndex.本日交易日);
                                        if (nPreTradeDate.ToString() == item.PreTradeDate)
                                        {
                                            long nNextTradeDate = qdo.GetValueFromIndex(OptQuoteFieldIndex.牌價日期);
                                            if (nNextTradeDate.ToString() == item.NextTradeDate) bCanSave = true;
                                        }
                                    }
                                    else
                                    {
                                        if (item.TradeDate == qdo.TradeDate.ToString()) bCanSave = true;
                                    }
                                    if (bCanSave)
                                    {
                                        dict_SaveData[item.ReportID] = item;
                                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                                        {
                                            try
                                            {
                                                if (!AlertReportDatas.Contains(item)) AlertReportDatas.Add(item);
                                                if (!AlertReportTriggeredDatas.Contains(item)) AlertReportTriggeredDatas.Add(item);
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
                                            }
                                        }));
                                    }
                                    else
                                    {
                                        Func.SystemLogger(Define.LogStatus.Debug, this, new string[] {
                                            "[警示濾掉非當盤存檔策略]" +
                                            " ●ReportID=" + item.ReportID +
                                            " ●TouchSymbol=" + item.ContingentSymbol +
                                            " ●OrderSymbol=" + item.Symbol +
                                            " ●TradeDate=" + item.TradeDate +
                                            " ●PreTradeDate=" + item.PreTradeDate +
                                            " ●NextTradeDate=" + item.NextTradeDate +
                                            " ●QuoteTradeDate=" + qdo.TradeDate +
                                            " ●QuotePreTradeDate=" + qdo.GetValueFromIndex(OptQuoteFieldIndex.本日交易日) +
                                            " ●QuoteNextTradeDate=" + qdo.GetValueFromIndex(OptQuoteFieldIndex.牌價日期)
                                        });
                                        RemoveAlertReportFile(item);
                                    }
                                }
                                list_alertReportData.Clear();
                                dict_TouchSymbol2SaveReportData.Remove(qdo.Symbol);
                            }
                            DoUnSubSymbol(qdo.Symbol);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reacts to a quote-alert update from TradeAdvAPI: the exact reply "OK" reloads the alert
        /// data through SetAlertData, and any other text only goes to the debug log. Exceptions
        /// raised here are caught and dropped without a log entry.
        /// </summary>
        private void TradeAdvAPI_OnQuoteAlertUpdate(string strData)
        {
            try
            {
                if (strData == "OK")
                {
                    SetAlertData();
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Debug, this, "[TradeAdvAPI_OnQuoteAlertUpdate Fail] Data = " + strData);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The command message is sent before validation, so it is recorded even when CheckOrder
        /// then fails; AddAlert runs only when CheckOrder passes.
        /// </summary>
        private void btn_Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SendMessage(this, Define.MessageType.Cmd, "AddButton", "DockTrader_WidgetStatistics");
                if (!CheckOrder())
                {
                    return;
                }
                AddAlert();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the form and creates one alert. The trigger field and condition are the combo
        /// indices plus one, so the first entry of each is 1. With the order box checked, it sends
        /// a contingent order for each account through TradeAPI.NewOrder2; otherwise it registers a
        /// plain quote alert through TradeAdvAPI.SetQuoteAlert. Errors are logged, and a failed
        /// NewOrder2 call shows a dialog for that account.
        /// </summary>
        private void AddAlert()
        {
            try
            {
                // 0. 符號
                string strSymbol = FSelectorCtrl1.SelectSymbol;

                // 1. 觸價條件
                int condition = ComboBoxCondition.SelectedIndex + 1;

                // 2. 觸價欄位
                int field = ComboBoxField.SelectedIndex + 1;

                // 3. 觸價數值
                string txt_Value;
                string strValue;
                // Fields above 3 are sent as the typed text unchanged. Fields 1 to 3 are prices
                // and go through Util.ConvertToTrade using the trigger symbol's rules.
                if (field > 3)
                {
                    txt_Value = TextBoxValue.Text;
                    strValue = TextBoxValue.Text;
                }
                else
                {
                    // The check compares against this control's own Visibility, so the fraction
                    // boxes count as shown when their visibility equals the control's. In that
                    // case the text is the whole part, a space, and then the fraction and
                    // denominator texts joined together.
                    if (TextBoxValueFraction.Visibility == Visibility)
                    {
                        txt_Value = TextBoxValue.Text + " " + TextBoxValueFraction.Text + TextBoxValueDeno.Text;
                    }
                    else
                    {
                        txt_Value = TextBoxValue.Text;
                    }
                    // The minus sign is stripped before conversion and applied after it, e.g. "-5"
                    // converts "5" and then negates the result.
                    long nTouchPrice = Util.ConvertToTrade(strSymbol, txt_Value.Replace("-",""));
                    if (txt_Value.Contains("-"))
                    {
                        nTouchPrice = nTouchPrice * -1;
                    }
                    strValue = nTouchPrice.ToString();
                }

                // 解析下單欄位
                if (CheckBoxOrder.IsChecked == true)
                {
                    // 11.	line11	TimeInForce int	委託條件(TimeInForce)：1:ROD，2:IOC，3:FOK      
                    int tif = 0;
                    // Item text other than ROD, IOC or FOK leaves tif at 0, and then no
                    // time-in-force text is added to the order description.
                    switch (ComboBoxOrderType.SelectedItem.ToString())
                    {
                        case "ROD": tif = 1; break;
                        case "IOC": tif = 2; break;
                        case "FOK": tif = 3; break;
                    }

                    // 14.	line14	PositionEffect（開平倉）	int	下單類別(PositionEffect)：0：開倉 1：平倉
                    int nPositionEffect = 4;
                    // nPositionEffect stays 4 for index 0 or any other index; index 1 gives 0 and
                    // index 2 gives 1.
                    if (ComboBoxOpenClose.SelectedIndex == 1)
                    {
                        nPositionEffect = 0;
                    }
                    else if (ComboBoxOpenClose.SelectedIndex == 2)
                    {
                        nPositionEffect = 1;
                    }


                    // The order symbol and account come from the second selector and
                    // selectedAccount, and CheckOrder has already required both of them.
                    string strOrderSymbol = FSelectorCtrl2.SelectSymbol;
                    string strAccount = selectedAccount.Account;
                    string strBrokerID = selectedAccount.BrokerID;
                    string strBrokerName = selectedAccount.BrokerName;

                    // Only futures or option order symbols (TC.F. / TC.O.) are sent. CheckOrder
                    // has already refused any other symbol with a message.
                    if (strOrderSymbol.StartsWith("TC.F.") || strOrderSymbol.StartsWith("TC.O."))
                    {
                        // .Value is read directly because CheckOrder has already rejected a null
                        // or non-positive quantity.
                        int ordQty = intUpDown_Qty.Value.Value;
                        NOPFutOpt request = new NOPFutOpt();
                        request.Symbol = strOrderSymbol;                                         // 留

                        string txt_PriceTmp = "";
                        // Price types 1 and 2 send price "0" with OrderType 7, and type 2 differs
                        // only by its ExtCommands entry. Any other index is a priced order with
                        // OrderType 8.
                        if (ComboBoxPriceType.SelectedIndex == 1)
                        {
                            txt_PriceTmp = " " + Func.GetResource("TWAlertOrder.OrderType.k2", "市價");
                            request.OrderType = 7;
                            request.Price = "0";
                        }
                        else if (ComboBoxPriceType.SelectedIndex == 2)
                        {
                            txt_PriceTmp = " " + Func.GetResource("TWAlertOrder.OrderType.k3", "一定範圍市價");
                            request.OrderType = 7;
                            request.ExtCommands = "SyntheticOrderType=25";
                            request.Price = "0";
                        }
                        else
                        {
                            if (CheckBoxChase.IsChecked == true)
                            {
                                txt_PriceTmp = " " + Func.GetResource("TWAlertOrder.k22", "行情成交價追") + intUpDown_Tick.Value.ToString() + Func.GetResource("TWAlertOrder.k23", "檔下單");
                                request.OrderType = 8;
                                // 1. 取得商品資訊
                                Util.InstrumentInfo oInstrumentInfo = Util.GetInstrumentInfo(strOrderSymbol);
                                decimal ticksize;
                                bool success = decimal.TryParse(oInstrumentInfo.TickSize, out ticksize);
                                // 2. price=(LAST+( TickSize * 10000000000 * n))
                                long llChase = (long)(ticksize * 10000000000) * intUpDown_Tick.Value.Value;
                                if (BtnBuy.IsChecked == true)
                                    request.Price = "LAST+" + llChase.ToString();
                                else
                                    request.Price = "LAST-" + llChase.ToString();
                            }
                            else
                            {
                                string txt_Price;
                                // The price text is joined the same way as the trigger value, and
                                // this fraction check also uses TextBoxValueFraction rather than
                                // the price boxes.
                                if (TextBoxValueFraction.Visibility == Visibility)
                                {
                                    txt_Price = Text_Price.Text + " " + Text_PriceFraction.Text + TextBoxPriceDeno.Text;
                                }
                                else
                                {
                                    txt_Price = Text_Price.Text;
                                }

                                txt_PriceTmp = " " + Func.GetResource("TWAlertOrder.k21", "價格") + txt_Price;
                                request.OrderType = 8;
                                // Uses the same sign handling as the trigger value, but the
                                // conversion follows the order symbol's rules.
                                long nOrderPrice = Util.ConvertToTrade(strOrderSymbol, txt_Price.Replace("-", ""));
                                if (txt_Price.Contains("-"))
                                {
                                    nOrderPrice = nOrderPrice * -1;
                                }
                                request.Price = nOrderPrice.ToString();
                            }
                        }
                        // BtnBuy not being checked is taken as a sell; CheckOrder has already
                        // required one of the two buttons.
                        request.Side = BtnBuy.IsChecked == true ? (int)SIDE.SIDE_BUY : (int)SIDE.SIDE_SELL;
                        request.TimeInForce = tif;
                        request.ContingentSymbol = strSymbol;                                    // 留 觸發商品代碼
                        request.TouchPrice = strValue;                                           // 留
                        request.TouchField = field;                                              // 留
                        request.TouchCondition = condition;                                      // 留
                        request.OrderQty = ordQty;
                        request.PositionEffect = nPositionEffect;
                        request.DayTrade = CheckBoxDayTrade.IsChecked == true ? 1 : 0;          // 當沖單
                        request.Synthetic = 1;
                        
                        // These text pieces feed UserKey2, a readable summary rebuilt for each
                        // account below.
                        string txt_DayTraceTmp = request.DayTrade == 1 ? Func.GetResource("TWAlertOrder.k19", "當沖") + " " : "";
                        string txt_SideTmp = (BtnBuy.IsChecked == true ? Func.GetResource("TWAlertOrder.k01", "買") : Func.GetResource("TWAlertOrder.k02", "賣")) + " ";
                        string txt_SymbolNameTmp = Util.GetSymbolName(strOrderSymbol);
                        string txt_PositionEffect = "";
                        if (nPositionEffect >= 0)
                        {
                            // The resource key follows nPositionEffect, e.g. index 1 uses
                            // "TWAlertOrder.PositionEffect.k0" and index 0 uses
                            // "TWAlertOrder.PositionEffect.k4", with the number also passed to
                            // GetResource.
                            txt_PositionEffect = Func.GetResource("TWAlertOrder.PositionEffect.k" + nPositionEffect.ToString(), nPositionEffect);
                        }
                        string txt_TifTmp = "";
                        if (tif > 0)
                        {
                            txt_TifTmp = Func.GetResource("TWAlertOrder.TimeInForceText.k" + tif.ToString(), tif);
                        }
                        string txt_OrderType = ComboBoxField.Text + " " + ComboBoxCondition.Text + " " + txt_Value;

                        // UserKey1 carries the member ID, and UserKey3 and Strategy both tag the
                        // order with "TWAlertOrder".
                        request.UserKey1 = Member.MemberID;
                        request.UserKey3 = "TWAlertOrder";
                        request.Strategy = "TWAlertOrder";
                        // 看是否有 subaccount
                        List<string> list_BrokerID = new List<string>();
                        List<string> list_Account = new List<string>();
                        List<int> list_Multiplier = new List<int>();
                        // accountGroupDetail is keyed by "BrokerID-Account". Each entry is
                        // colon-separated text: the first part is the broker, the second the
                        // account and the fourth the quantity multiplier. An entry with fewer than
                        // four parts throws, and the outer catch then stops the whole add.
                        if (accountGroupDetail.ContainsKey(strBrokerID + "-"+strAccount))
                        {
                            // update the contract number
                            List<string> accountDetail = accountGroupDetail[strBrokerID + "-" + strAccount];
                            foreach (string accInfo in accountDetail)
                            {
                                string[] tmp_accInfo = accInfo.Split(':');
                                string accBrokerID = tmp_accInfo[0];
                                string accAccount = tmp_accInfo[1];
                                int accMultiplier = 1;
                                int.TryParse(tmp_accInfo[3], out accMultiplier);
                                list_BrokerID.Add(accBrokerID);
                                list_Account.Add(accAccount);
                                list_Multiplier.Add(accMultiplier);
                            }
                        }
                        else
                        {
                            // no subaccount
                            list_BrokerID.Add(strBrokerID);
                            list_Account.Add(strAccount);
                            list_Multiplier.Add(1);
                        }

                        // One request object is reused: BrokerID, Account, OrderQty and UserKey2
                        // are overwritten on each pass before NewOrder2 is called. Example: a
                        // quantity of 2 with multipliers 1 and 3 sends 2 lots and then 6 lots.
                        for (int ni = 0; ni < list_BrokerID.Count; ni++)
                        {
                            request.BrokerID = list_BrokerID[ni];
                            request.Account = list_Account[ni];
                            request.OrderQty = ordQty * list_Multiplier[ni];
                            // UserKey2 ends with the account, the trigger symbol and the condition
                            // text, joined by "@".
                            request.UserKey2 = "TWAlertOrder PlaceOrder "
                                + txt_DayTraceTmp
                                + txt_SideTmp
                                + txt_SymbolNameTmp 
                                + " " + txt_PositionEffect
                                + txt_TifTmp
                                + txt_PriceTmp
                                + Func.GetResource("TWAlertOrder.k30", "(") + request.OrderQty.ToString() + Func.GetResource("TWAlertOrder.k31", "口) 下到帳號 ")
                                + list_Account[ni] + "@" + strSymbol + "@" + txt_OrderType;
                            int nRet = TradeAPI.NewOrder2((int)TCTradeOrderCategoryEnum.tcocGeneral, request);
                            Func.SystemLogger(Define.LogStatus.Debug, "", "[TWAlertOrder NewOrder] "
                                + "ret=" + nRet.ToString() + " "
                                + "●[BrokerID]" + request.BrokerID.ToString()
                                + " ●[Symbol]" + request.Symbol.ToString()
                                + " ●[Account]" + request.Account.ToString()
                                + " ●[OrderQty]" + request.OrderQty.ToString()
                                + " ●[UserKey1]" + request.UserKey1.ToString()
                                + " ●[UserKey3]" + request.UserKey3.ToString()
                                + " ●[Side]" + request.Side.ToString()
                                + " ●[OrderType]" + request.OrderType.ToString()
                                + " ●[PositionEffect]" + request.PositionEffect.ToString()
                                + " ●[TimeInForce]" + request.TimeInForce.ToString()
                                + " ●[Price]" + request.Price.ToString()
                                + " ●[TouchPrice]" + request.TouchPrice.ToString()
                                + " ●[TouchField]" + request.TouchField.ToString()
                                + " ●[TouchCondition]" + request.TouchCondition.ToString()
                                + " ●[Synthetic]" + request.Synthetic.ToString()
                                + " ●[ContingentSymbol]" + request.ContingentSymbol.ToString()
                                + " ●[DayTrade]" + request.DayTrade.ToString());

                            // A negative return counts as failure. The message is logged and shown
                            // in a modal dialog that blocks until it is closed, and the loop then
                            // moves on to the next account.
                            if (nRet < 0)
                            {
                                string strErrorMsg = Util.GetNewOrderErrorMsg(nRet);
                                Func.SystemLogger(Define.LogStatus.Debug, "", "[TWAlertOrder NewOrder] ret=" + nRet.ToString() + " error message=" + strErrorMsg);
                                PopErrorMsg(strErrorMsg);
                            }
                        }
                    }
                }
                else
                {
                    // 如果是選擇權與期權，且有第五層商品，則欄位需加10
                    if (strSymbol.StartsWith("TC.F") && strSymbol.Split('.').Length > 4)
                    {
                        // The "TC.F" prefix has no trailing dot, so it also matches "TC.F2."
                        // symbols. Example: "TC.F.TWF.WTX.202011" splits into 5 parts, so a HighP,
                        // LowP or ClosP field is raised by 10 before sending; other fields pass
                        // unchanged.
                        switch (field)
                        {
                            case ((int)SK_FUT_QUOTE.HighP):
                            case ((int)SK_FUT_QUOTE.LowP):
                            case ((int)SK_FUT_QUOTE.ClosP):
                                field = field + 10;
                                break;
                        }
                    }
                    // ex : "{\"Command\":\"Add\",\"Symbol\":\"TC.F.TWF.WTX.202011\",\"TouchField\":\"5\",\"TouchCondition\":\"2\",\"TouchValue\":\" 12500\",\"Status\":\"1\"}";
                    string strJson = new JObject()
                    {
                        ["Command"] = "Add",
                        ["Symbol"] = strSymbol,
                        ["TouchField"] = field.ToString(),
                        ["TouchCondition"] = condition.ToString(),
                        ["TouchValue"] = strValue,
                        ["Status"] = "1"
                    }.ToString(Newtonsoft.Json.Formatting.None);
                    // The command is compact JSON with every value sent as a string.
                    // TradeAdvAPI_OnQuoteAlertUpdate reloads the alert data when an "OK" update
                    // arrives.
                    TradeAdvAPI.SetQuoteAlert(strJson);
                    Logger.Debug(this, "[AddAlert] SetQuoteAlert " + strJson);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows Msg in a modal DialogWindow owned by the window that holds this control, with the
        /// second button hidden, and returns only after the user closes it.
        /// </summary>
        private void PopErrorMsg(string Msg)
        {
            DialogWindow dialog = new DialogWindow(false)
            {
                Owner = Window.GetWindow(this),
            };
            dialog.txtBlock1.Text = Msg;
            dialog.btn_no.Visibility = Visibility.Collapsed;
            dialog.ShowDialog();
        }

        /// <summary>
        /// Checks the form in a fixed order and stops at the first problem, showing its message and
        /// returning false; true means all checks ran without a refusal. The order checks run only
        /// when the order box is checked.
        /// </summary>
        private bool CheckOrder()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(FSelectorCtrl1.SelectSymbol))
                {
                    PopErrorMsg(Func.GetResource("TWAlertOrder.k32", "請選擇觸發商品"));
                    return false;
                }

                decimal decTmp = 0;
                if (string.IsNullOrWhiteSpace(TextBoxValue.Text))
                {
                    PopErrorMsg(Func.GetResource("TWAlertOrder.k51", "請輸入數值"));
                    return false;
                }
                
                // Text that cannot be parsed leaves decTmp at 0, so it is refused like zero unless
                // the trigger symbol starts with "TC.F." or "TC.F2.", which may use zero or
                // negative values.
                decimal.TryParse(TextBoxValue.Text, out decTmp);
                if (decTmp <= 0 && !FSelectorCtrl1.SelectSymbol.StartsWith("TC.F.") && !FSelectorCtrl1.SelectSymbol.StartsWith("TC.F2."))
                {
                    PopErrorMsg(Func.GetResource("TWAlertOrder.k33", "觸發價格不可小於零"));
                    return false;
                }

                if (CheckBoxOrder.IsChecked == true)
                {
                    if (selectedAccount == null)
                    {
                        PopErrorMsg(Func.GetResource("TWAlertOrder.k34", "請選擇帳號"));
                        return false;
                    }
                    string strCheckOrderSymbol = FSelectorCtrl2.SelectSymbol;
                    // Only symbols starting with "TC.F." or "TC.O." pass, which matches what
                    // AddAlert is able to send.
                    if (string.IsNullOrWhiteSpace(strCheckOrderSymbol) || !(strCheckOrderSymbol.StartsWith("TC.F.") || strCheckOrderSymbol.StartsWith("TC.O.")))
                    {
                        PopErrorMsg(Func.GetResource("TWAlertOrder.SelectOrderSymbol", "請選擇下單商品"));
                        return false;
                    }
                    if (BtnBuy.IsChecked == false && BtnSell.IsChecked == false)
                    {
                        PopErrorMsg(Func.GetResource("TWAlertOrder.k35", "請選擇買賣別"));
                        return false;
                    }
                    if (intUpDown_Qty.Value == null || intUpDown_Qty.Value <= 0)
                    {
                        PopErrorMsg(Func.GetResource("TWAlertOrder.k36", "請輸入委託數量"));
                        return false;
                    }
                    // Chase orders need a positive tick count and skip the price check. Without
                    // chase, only price type 0 needs a typed price.
                    if (CheckBoxChase.IsChecked == true)
                    {
                        if (intUpDown_Tick.Value == null || intUpDown_Tick.Value <= 0)
                        {
                            PopErrorMsg(Func.GetResource("TWAlertOrder.k37", "請輸入追價檔數"));
                            return false;
                        }
                    }
                    else
                    {
                        if (ComboBoxPriceType.SelectedIndex == 0)
                        {
                            decimal decPrice = 0;
                            if (string.IsNullOrWhiteSpace(Text_Price.Text))
                            {
                                PopErrorMsg(Func.GetResource("TWAlertOrder.k52", "請輸入價格"));
                                return false;
                            }
                            decimal.TryParse(Text_Price.Text, out decPrice);
                            // The sign exemption here is decided by the trigger symbol in
                            // FSelectorCtrl1, not by the order symbol.
                            if (decPrice <= 0 && !FSelectorCtrl1.SelectSymbol.StartsWith("TC.F.") && !FSelectorCtrl1.SelectSymbol.StartsWith("TC.F2."))
                            {
                                PopErrorMsg(Func.GetResource("TWAlertOrder.k38", "下單價格不可小於零"));
                                return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return true;
        }

        /// <summary>
        /// Modifies the selected alert by cancelling it and then adding a new one. It needs a
        /// selected row, a passing CheckOrder and a row whose AlertActiveBtnEnable is true.
        /// AddAlert runs only if CancelReport returns true for the old ReportID.
        /// </summary>
        private void btn_Modify_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A row index alone is not enough: SelectedItem must also be an AlertReportData,
                // and both failures show the same message.
                if (dataGridAlert.SelectedIndex >= 0)
                {
                    if (!CheckOrder())
                    {
                        return;
                    }
                    AlertReportData objRow = dataGridAlert.SelectedItem as AlertReportData;
                    if (objRow != null)
                    {
                        if (objRow.AlertActiveBtnEnable)
                        {
                            // The old report is cancelled before the new one is created, so if
                            // AddAlert then fails inside its own catch, the old alert is already
                            // gone.
                            if (CancelReport(objRow.ReportID, true))
                            {
                                AddAlert();
                            }
                        }
                        else
                        {
                            PopErrorMsg(Func.GetResource("TWAlertOrder.k10", "已觸發策略不支援修改請改用新增策略"));
                            return;
                        }
                    }
                    else
                    {
                        PopErrorMsg(Func.GetResource("TWAlertOrder.k39", "請選擇要修改的警示條件"));
                        return;
                    }
                }
                else
                {
                    PopErrorMsg(Func.GetResource("TWAlertOrder.k39", "請選擇要修改的警示條件"));
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Critical, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
