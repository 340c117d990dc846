/*
 * Turns queued two-leg order and quote events into widget state. doChangeSymbolOPT2 drains
 * WidgetChangeSymbolOPT2Queue and keeps only the newest DataObject. It splits that object's
 * newline-joined leg fields and, if they pass validation, pushes symbol, strategy, month,
 * call/put, strike, side, price, volume and JSON settings into the combo boxes through sync.Send.
 * doUpdateStrategyPrice likewise collapses WidgetUpdateStrategyPriceQueue into one
 * UpdateStrategyPrice call on the application dispatcher. The quote API handlers keep two flags in
 * step: a connect error clears both isQuoteApiConnected and isOnSymbolLookupUpdate, a connect
 * success sets only the first, and a symbol lookup update sets the second once the symbol names
 * have been refreshed.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using TWConsecutive;
using I4Framework;
using static I4Framework.Define;
using System.Net.Http;
using System.Windows.Markup;
using TCoreAPI;
using Microsoft.CSharp.RuntimeBinder;

namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    /// 

    public partial class UserControl1 : UserControl, IDisposable
    {
        public void doChangeSymbolOPT2(object state)
        {
            try
            {
                // The 300 ms pause lets a burst of requests pile up in the queue, so the loop
                // below can collapse them into one UI update.
                Thread.Sleep(300);
                if (this.WidgetChangeSymbolOPT2Queue.Count > 0)
                {
                    TCoreAPI.DataObject dataObj = null;
                    TCoreAPI.DataObject temp = null;
                    // Each dequeue overwrites dataObj, so only the last queued object is applied
                    // and the earlier ones are dropped unread.
                    while (this.WidgetChangeSymbolOPT2Queue.TryDequeue(out temp))
                    {
                        dataObj = temp;
                    }

                    // Side, Symbol, CallPut and StrikePrice each carry two legs joined by '\n'. If
                    // Side has no newline, both sides become empty strings, and the length check
                    // further down then rejects the object.
                    string sSide1 = dataObj.Side.Contains('\n') ? dataObj.Side.Split('\n')[0] : "";
                    string sSide2 = dataObj.Side.Contains('\n') ? dataObj.Side.Split('\n')[1] : "";
                    string symbol1 = dataObj.Symbol.Split('\n')[0], symbol2 = dataObj.Symbol.Split('\n')[1];
                    // When the two legs have different sides and the first side is "2", the
                    // symbols are swapped so that symbol1 holds the other leg. For example, Side
                    // "2\n1" with Symbol "A\nB" gives symbol1 = B and symbol2 = A.
                    if (dataObj.Side.Contains('\n') && !(sSide1.Equals(sSide2)))
                    {
                        if (sSide1.Equals("2"))
                        {
                            symbol1 = dataObj.Symbol.Split('\n')[1];
                            symbol2 = dataObj.Symbol.Split('\n')[0];
                        }
                    }
                    string[] symboldata1 = symbol1.Split('.');
                    string[] symboldata2 = symbol2.Split('.');

                    string strCallPut1 = null, strCallPut2 = null;
                    // CallPut must have exactly two legs, otherwise nothing is applied. The code
                    // "1" maps to "C" and "2" maps to "P"; any other value is kept as-is and then
                    // fails the C/P check below.
                    if (dataObj.CallPut.Split('\n').Length == 2)
                    {
                        if (dataObj.CallPut.Split('\n')[0] == "1")
                            strCallPut1 = "C";
                        else if (dataObj.CallPut.Split('\n')[0] == "2")
                            strCallPut1 = "P";
                        else
                            strCallPut1 = dataObj.CallPut.Split('\n')[0];
                        if (dataObj.CallPut.Split('\n')[1] == "1")
                            strCallPut2 = "C";
                        else if (dataObj.CallPut.Split('\n')[1] == "2")
                            strCallPut2 = "P";
                        else
                            strCallPut2 = dataObj.CallPut.Split('\n')[1];
                    }
                    else
                        return;
                    // The normalized C/P pair is written back into dataObj, and the leg-picking
                    // logic for cbCallPut1 reads it from there later.
                    dataObj.CallPut = strCallPut1 + '\n' + strCallPut2;
                    // Rejects the object unless every field has two legs, each symbol splits on
                    // '.' into at least seven fields, and both call/put values are C or P. Indexes
                    // 3 to 6 of the symbol fields are read later without further checks.
                    if (dataObj.StrikePrice.Split('\n').Length < 2 || dataObj.CallPut.Split('\n').Length < 2 || dataObj.Side.Split('\n').Length < 2 ||symboldata1.Length < 7 || symboldata2.Length < 7 || !((dataObj.CallPut.Split('\n')[0] == "C" || dataObj.CallPut.Split('\n')[0] == "P") && (dataObj.CallPut.Split('\n')[1] == "C" || dataObj.CallPut.Split('\n')[1] == "P")))
                        return;
                    // All control access happens inside this delegate handed to sync.Send.
                    // Exceptions thrown in it are logged by the inner catch, so they do not reach
                    // the outer one.
                    sync.Send(d: _ =>
                    {
                        try
                        {
                            ComboBoxItem item = null;
                            //cbSymbol
                            item = cbSymbol.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content != null && x.Content.ToString() == dict_SymbolToGroup[symbol1]);
                            // The handler is detached while the group changes. Clearing the leg
                            // lists and calling UpdateComboBoxMonth then refill the months without
                            // CbSymbol_SelectionChanged running. It is reattached before the leg
                            // values are set.
                            cbSymbol.SelectionChanged -= CbSymbol_SelectionChanged;
                            cbSymbol.SelectedItem = item;

                            cbStrike1.Items.Clear();
                            cbStrike2.Items.Clear();
                            cbCallPut1.Items.Clear();
                            cbCallPut2.Items.Clear();
                            cbMonth1.Items.Clear();
                            cbMonth2.Items.Clear();
                            UpdateComboBoxMonth();
                            cbSymbol.SelectionChanged += CbSymbol_SelectionChanged;

                            // In a symbol, field 4 holds the month text, field 5 the call/put and
                            // field 6 the strike. These call/put values replace the ones built
                            // from dataObj.CallPut above.
                            string strMonth1 = symboldata1[4];
                            string strMonth2 = symboldata2[4];
                            strCallPut1 = symboldata1[5];
                            strCallPut2 = symboldata2[5];
                            string strStrikePrice1 = symboldata1[6], strStrikePrice2 = symboldata2[6];
                            // Field 3 adds a suffix to the month text so it matches the cbMonth
                            // entries. For example, a field 4 of "M" with field 3 "TX2" becomes
                            // "MW2". Any product code not listed leaves the month unchanged.
                            switch (symboldata1[3])
                            {
                                case "TX1":
                                    strMonth1 += "W1";
                                    break;
                                case "TX2":
                                    strMonth1 += "W2";
                                    break;
                                case "TX4":
                                    strMonth1 += "W4";
                                    break;
                                case "TX5":
                                    strMonth1 += "W5";
                                    break;
                                case "TXU":
                                    strMonth1 += "F1";
                                    break;
                                case "TXV":
                                    strMonth1 += "F2";
                                    break;
                                case "TXX":
                                    strMonth1 += "F3";
                                    break;
                                case "TXY":
                                    strMonth1 += "F4";
                                    break;
                                case "TXZ":
                                    strMonth1 += "F5";
                                    break;
                            }
                            // The second leg gets the same suffix mapping as the first, so the two
                            // month strings can be compared directly.
                            switch (symboldata2[3])
                            {
                                case "TX1":
                                    strMonth2 += "W1";
                                    break;
                                case "TX2":
                                    strMonth2 += "W2";
                                    break;
                                case "TX4":
                                    strMonth2 += "W4";
                                    break;
                                case "TX5":
                                    strMonth2 += "W5";
                                    break;
                                case "TXU":
                                    strMonth2 += "F1";
                                    break;
                                case "TXV":
                                    strMonth2 += "F2";
                                    break;
                                case "TXX":
                                    strMonth2 += "F3";
                                    break;
                                case "TXY":
                                    strMonth2 += "F4";
                                    break;
                                case "TXZ":
                                    strMonth2 += "F5";
                                    break;
                            }
                            bool isMonth1Equal = false, isSideEqual = false, isCallPutEqual = false;
                            if (strMonth1 == strMonth2)
                            {
                                isMonth1Equal = true;
                            }
                            if (strCallPut1.Equals(strCallPut2))
                            {
                                isCallPutEqual = true;
                            }
                            if (sSide1 == sSide2)
                            {
                                isSideEqual = true;
                            }

                            // Strategy index is chosen in order: months differ gives 1; same month
                            // with the same call/put gives 0; same month with opposite sides gives
                            // 4; otherwise equal strikes give 2 and different strikes give 3. In
                            // the last three cases cbBuySell1 is 0 when the first raw side is "1"
                            // and 1 otherwise.
                            if (!isMonth1Equal)
                                cbStrategy.SelectedIndex = 1;
                            else if (isCallPutEqual)
                                cbStrategy.SelectedIndex = 0;
                            else if (isMonth1Equal && !isSideEqual)
                            {
                                cbStrategy.SelectedIndex = 4;
                                cbBuySell1.SelectedIndex = dataObj.Side.Split('\n')[0] == "1" ? 0 : 1;
                            }
                            else if (isMonth1Equal && strStrikePrice1.Equals(strStrikePrice2))
                            {
                                cbStrategy.SelectedIndex = 2;
                                cbBuySell1.SelectedIndex = dataObj.Side.Split('\n')[0] == "1" ? 0 : 1;
                            }
                            else if (isMonth1Equal && !strStrikePrice1.Equals(strStrikePrice2))
                            {
                                cbStrategy.SelectedIndex = 3;
                                cbBuySell1.SelectedIndex = dataObj.Side.Split('\n')[0] == "1" ? 0 : 1;
                            }

                            // If no entry matches, FirstOrDefault returns null and the selection
                            // is cleared rather than left on a stale month.
                            item = cbMonth2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth2);
                            cbMonth2.SelectedItem = item;
                            item = cbMonth1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth1);
                            cbMonth1.SelectedItem = item;

                            // For security type "100" the first call/put box is forced to index 0.
                            // Otherwise it reads the call/put of the same leg that was picked as
                            // symbol1 (index 1 when the sides were swapped): C gives index 0 and P
                            // gives index 1.
                            if (dataObj.SecurityType.Equals("100"))
                                cbCallPut1.SelectedIndex = 0;
                            else
                                cbCallPut1.SelectedIndex = dataObj.CallPut.Split('\n')[(sSide1.Equals("2") && !sSide1.Equals(sSide2)) ? 1 : 0] == "C" ? 0 : 1;

                            item = cbStrike1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice1);
                            cbStrike1.SelectedItem = item;
                            item = cbStrike2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice2);
                            cbStrike2.SelectedItem = item;

                            // The underlying for leg 1 is reset along with the new legs.
                            m_strUnderlying1 = "";

                            // For security type "100" the strategy is switched to the item tagged
                            // "5", and month 1 and strike 1 are selected again after that switch.
                            if (dataObj.SecurityType.Equals("100"))
                            {
                                // The first leg's side decides the buy/sell choice; any other
                                // value leaves the earlier buy/sell choice in place.
                                if (sSide1 == "1")//買
                                {
                                    cbBuySell1.SelectedIndex = 0;//<買
                                }
                                else if (sSide1 == "2")//賣
                                {
                                    cbBuySell1.SelectedIndex = 1;//賣>
                                }
                                item = cbStrategy.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Tag.ToString() == "5");
                                cbStrategy.SelectedItem = item;
                                item = cbMonth1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth1);
                                cbMonth1.SelectedItem = item;
                                item = cbStrike1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice1);
                                cbStrike1.SelectedItem = item;
                            }

                            // Price is always overwritten. Volume is replaced only when Qty is
                            // non-empty, so an empty Qty keeps the current volume.
                            tBoxPrice.Text = dataObj.Price;
                            if (!string.IsNullOrEmpty(dataObj.Qty))
                                tBoxVolume.Text = dataObj.Qty;
                            if (dataObj.SecurityType.Equals("99"))
                            {
                                // For security type "99" the position effect is the item whose
                                // text equals the resource looked up under "TWConsecutive.k10",
                                // with tBlock00.Text passed along. For any other type it falls
                                // back to the first item.
                                item = cbPositionEffect.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == I4Framework.Func.GetResource("TWConsecutive.k10", tBlock00.Text).ToString());
                                cbPositionEffect.SelectedItem = item;
                            }
                            else
                                cbPositionEffect.SelectedIndex = 0;
                            //策略設定
                            if (dataObj.ObjParam != null)
                            {
                                // ObjParam is parsed as JSON into a dynamic object. Each of the
                                // three optional keys overrides its combo only when it is present
                                // and non-empty, so a present positionEffect replaces the choice
                                // made just above.
                                dynamic pmaram = JsonConvert.DeserializeObject(dataObj.ObjParam as string);
                                var outstrategyCondition = string.Empty;
                                var strategyCondition = IsExistInDynamic(pmaram, "strategyCondition", out outstrategyCondition) ? outstrategyCondition : null;
                                if (!string.IsNullOrEmpty(strategyCondition))
                                {
                                    item = cbStrategyCondition.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strategyCondition);
                                    cbStrategyCondition.SelectedItem = item;
                                }

                                var outtimeInForce = string.Empty;
                                var timeInForce = IsExistInDynamic(pmaram, "timeInForce", out outtimeInForce) ? outtimeInForce : null;
                                if (!string.IsNullOrEmpty(timeInForce))
                                {
                                    item = cbTimeInForce.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == timeInForce);
                                    cbTimeInForce.SelectedItem = item;
                                }

                                var outpositionEffect = string.Empty;
                                var positionEffect = IsExistInDynamic(pmaram, "positionEffect", out outpositionEffect) ? outpositionEffect : null;
                                if (!string.IsNullOrEmpty(positionEffect))
                                {
                                    item = cbPositionEffect.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == positionEffect);
                                    cbPositionEffect.SelectedItem = item;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures while filling the controls are logged under this method's
                            // name, and the controls keep whatever was already set before the
                            // failure.
                            WriteLog($"{ex}", true, nameof(doChangeSymbolOPT2));
                        }

                    }, state: null);
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers the queue draining, splitting and validation steps that
                // run before sync.Send.
                WriteLog($"{ex}", true, nameof(doChangeSymbolOPT2));
            }
        }

        /// <summary>
        /// Wraps TWConsecutiveModule.DoesPropertyExist and returns its result unchanged. The out
        /// value is whatever that call produces, with null assigned first.
        /// </summary>
        private bool IsExistInDynamic(dynamic dyReport, string name, out string property)
        {
            property = null;
            if (TWConsecutiveModule.DoesPropertyExist(dyReport, name, out property))
            {
                return true;
            }
            return false;
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {

            try
            {
                // Only error-type messages are handled, and only the connect-error and
                // connect-success codes change state. All other messages are ignored.
                if (MsgType == (int)LormeLinAPILib.AS_MsgType.AP_MsgError)
                {
                    switch (MsgCode)
                    {
                        //連線發生失敗
                        case (int)LormeLinAPILib.AS_PushCode.AS_ConnectError:
                            SystemLogger(LogStatus.Information, this, new string[] { $"[QuoteAPI_OnCommandMsg] QuoteAPI Disconnected" });
                            // A lost connection also clears isOnSymbolLookupUpdate, so both flags
                            // must be set again after reconnecting.
                            isQuoteApiConnected = false;
                            isOnSymbolLookupUpdate = false;
                            break;
                        //連線建立成功
                        case (int)LormeLinAPILib.AS_PushCode.AS_ConnectSuccess:
                            // The flags are logged before and after the change.
                            // isOnSymbolLookupUpdate stays as it is here and is set only by
                            // QuoteAPI_OnSymbolLookupUpdate.
                            SystemLogger(LogStatus.Information, this, new string[] { $"[QuoteAPI_OnCommandMsg] 1 isQuoteApiConnected:{isQuoteApiConnected.ToString()} isOnSymbolLookupUpdate:{isOnSymbolLookupUpdate.ToString()}" });
                            isQuoteApiConnected = true;
                            SystemLogger(LogStatus.Information, this, new string[] { $"[QuoteAPI_OnCommandMsg] 2 isQuoteApiConnected:{isQuoteApiConnected.ToString()} isOnSymbolLookupUpdate:{isOnSymbolLookupUpdate.ToString()}" });
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true, nameof(QuoteAPI_OnCommandMsg));
            }
        }

        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
        }
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            try
            {
                // The work runs on a new thread so this callback returns right away. Each update
                // starts its own thread.
                new Thread(new ThreadStart(() =>
                {
                    try
                    {
                        // Both cached symbol names are blanked before UpdateSymbolName, which
                        // rebuilds them from the fresh lookup data.
                        m_symbolName1 = "";
                        m_symbolName2 = "";
                        UpdateSymbolName();
                        SystemLogger(LogStatus.Information, this, new string[] { $"[QuoteAPI_OnSymbolLookupUpdate] 1 isQuoteApiConnected:{isQuoteApiConnected.ToString()} isOnSymbolLookupUpdate:{isOnSymbolLookupUpdate.ToString()}" });
                        // The flag is set only after UpdateSymbolName returns without throwing. If
                        // it throws, the catch below logs the error and the flag keeps its old
                        // value.
                        isOnSymbolLookupUpdate = true;
                        SystemLogger(LogStatus.Information, this, new string[] { $"[QuoteAPI_OnSymbolLookupUpdate] 2 isQuoteApiConnected:{isQuoteApiConnected.ToString()} isOnSymbolLookupUpdate:{isOnSymbolLookupUpdate.ToString()}" });
                    }
                    catch (Exception ex)
                    {
                        WriteLog($"{ex}", true, nameof(QuoteAPI_OnSymbolLookupUpdate));
                    }
                })).Start();
            }
            catch (Exception ex)
            {
                // This catch covers only creating and starting the thread; errors inside the
                // thread are caught by the inner handler.
                WriteLog($"{ex}", true, nameof(QuoteAPI_OnSymbolLookupUpdate));
            }
        }

        public void doUpdateStrategyPrice(object state)
        {
            try
            {
                // The queued strings are only a signal: their contents are never read. Draining
                // the queue turns any number of pending requests into a single refresh.
                if (this.WidgetUpdateStrategyPriceQueue.Count > 0)
                {
                    //如果多筆，只需要最後一筆，把之前的都移除
                    string temp;
                    while (this.WidgetUpdateStrategyPriceQueue.TryDequeue(out temp))
                    {
                    }

                    // Dispatcher.Invoke runs UpdateStrategyPrice on the UI thread and blocks the
                    // caller until it finishes, so refreshes never overlap.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        UpdateStrategyPrice();
                    }));
                }
            } catch (Exception ex)
            {
                // Errors from draining the queue or from UpdateStrategyPrice are logged under this
                // method's name.
                WriteLog($"{ex}", true, nameof(doUpdateStrategyPrice));
            }
        }
    }

};
