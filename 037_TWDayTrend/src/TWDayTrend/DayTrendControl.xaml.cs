/*
 * Drives the quote panel of a day-trend control. It routes framework messages about symbol
 * changes, dock layout visibility and popups, reacts to quote-connection events, and paints price,
 * change, volume and time into text blocks. Symbol changes from messages and reconnects are not
 * applied directly: they are appended to m_listChangeSymbol and m_timerChangeSymbol is started.
 * Subscription follows layout visibility. m_sMyLayoutName ties this control to one dock layout,
 * dictVisibleLayout records which layouts are visible, and DoSub or DoUnsub runs as the control's
 * own layout shows or hides. Both UpdateQuote overloads share the same colouring rules and the
 * same price-marker placement on myCanvas, and getColorType maps a value to a colour code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using System.Threading;
using I4Framework;
using I4Framework.Define;
using System.ComponentModel;
namespace TWDayTrend
{
    /// <summary>
    /// DayTrendControl.xaml 的互動邏輯
    /// </summary>
    public partial class DayTrendControl : UserControl
    {
        /// <summary>
        /// Entry point for framework messages. Group names the message and MsgData carries its
        /// payload, whose type depends on the group. Any exception inside a case is caught and
        /// logged, so a malformed payload does not propagate back to the sender.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                switch (Group as string)
                {
                    case "I4_ChangeSymbol":
                        {
                            TCoreAPI.DataObject Obj = MsgData as TCoreAPI.DataObject;
                            // Symbols that are blank or contain a newline or a space are rejected,
                            // so only single-token symbols reach the change queue.
                            if (Obj == null || string.IsNullOrWhiteSpace(Obj.Symbol) || Obj.Symbol.Contains('\n') || Obj.Symbol.Contains(' '))
                                return;
                            // While the lock toggle is checked, the control keeps its current
                            // symbol. A null IsChecked does not count as locked here.
                            if (btn_Lock.IsChecked == true)
                                return;
                            SystemLogger(LogStatus.Trace, this, "ChangeSymbol-Param :" + Obj.Symbol);
                            // The symbol is queued and the timer started instead of switching at
                            // once, so several rapid changes accumulate in m_listChangeSymbol.
                            m_listChangeSymbol.Add(Obj.Symbol);
                            m_timerChangeSymbol.Start();
                        }
                        break;
                    case "DockTrader_SetLayoutName":
                        {
                            // The layout name is bound only once. After m_sMyLayoutName is set, or
                            // while the control has no parent, later messages are ignored.
                            if (!string.IsNullOrWhiteSpace(m_sMyLayoutName) || this.Parent == null || MsgData == null || !(MsgData is string))
                                return;
                            // The payload has the form "layoutName,hashCode". A message whose
                            // second field equals this control's GetHashCode() as text binds its
                            // first field as this control's layout. Messages carrying another
                            // control's hash are skipped.
                            string[] sLayoutData = (MsgData as string).Split(',');
                            if (sLayoutData.Length <= 1)
                                return;
                            if (!sLayoutData[1].Equals(this.GetHashCode().ToString()))
                                return;
                            m_sMyLayoutName = sLayoutData[0];
                            SystemLogger(LogStatus.Trace, this, "DockTrader_SetLayoutName " + MsgData.ToString());
                            // Once bound, the subscription is brought in line with the layout
                            // state. The control subscribes if it is loaded, its layout is already
                            // recorded as visible and nothing is subscribed yet; otherwise it
                            // unsubscribes.
                            if (IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                            {
                                if (listSub.Count < 1)
                                    DoSub();
                            }
                            else
                            {
                                DoUnsub();
                            }
                        }
                        break;
                    case "DockTrader_Visible":
                        {
                            // Until the layout name is known, a GetCache request for it is sent.
                            // Processing continues either way, so dictVisibleLayout is still
                            // updated.
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.GetCache, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData == null || !(MsgData is string))
                                return;
                            string sLayoutName = MsgData as string;
                            bool isNeedDoSub = true;
                            // dictVisibleLayout is updated for every layout, not just this one, so
                            // visibility recorded before the name is bound is honoured later by
                            // the SetLayoutName case. A repeated Visible message for an already
                            // recorded layout clears isNeedDoSub, so it does not trigger a second
                            // subscribe.
                            if (!string.IsNullOrWhiteSpace(sLayoutName))
                            {
                                if (dictVisibleLayout.ContainsKey(sLayoutName))
                                    isNeedDoSub = false;
                                else
                                    dictVisibleLayout[sLayoutName] = sLayoutName;
                            }
                            // Only the control's own layout, once loaded and parented, goes on to
                            // the subscribe step.
                            if (!IsLoadedRun || this.Parent == null || !sLayoutName.Equals(m_sMyLayoutName))
                                return;
                            SystemLogger(LogStatus.Trace, this, "DockTrader_Visible " + m_sMyLayoutName);
                            if (isNeedDoSub && IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                            {
                                // An empty listSub guards against subscribing twice.
                                if (listSub.Count < 1)
                                    DoSub();
                            }
                        }
                        break;
                    case "DockTrader_Invisible":
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.GetCache, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData == null || !(MsgData is string))
                                return;
                            string sLayoutName = MsgData as string;
                            // The removal happens for any layout name, before the own-layout
                            // filter, which keeps dictVisibleLayout accurate for all layouts.
                            if (!string.IsNullOrWhiteSpace(sLayoutName))
                            {
                                dictVisibleLayout.Remove(sLayoutName);
                            }
                            if (!IsLoadedRun || this.Parent == null || !sLayoutName.Equals(m_sMyLayoutName))
                                return;
                            SystemLogger(LogStatus.Trace, this, "DockTrader_Invisible " + m_sMyLayoutName);
                            // The draw timer is stopped before unsubscribing, so no redraw runs
                            // for a hidden layout.
                            m_timerUpdateDraw.Stop();
                            DoUnsub();
                        }
                        break;
                    case "DockTrader_PopupLayoutBegin":
                        {
                            if (MsgData == null || !(MsgData is string))
                                return;
                            string sLayoutName = MsgData as string;
                            // Popup begin and end affect this control only when the payload names
                            // its own layout. Begin sets IsPopup to true and end sets it to false.
                            if (string.IsNullOrWhiteSpace(sLayoutName) || !sLayoutName.Equals(m_sMyLayoutName))
                                return;
                            IsPopup = true;
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        {
                            if (MsgData == null || !(MsgData is string))
                                return;
                            string sLayoutName = MsgData as string;
                            if (string.IsNullOrWhiteSpace(sLayoutName) || !sLayoutName.Equals(m_sMyLayoutName))
                                return;
                            IsPopup = false;
                        }
                        break;
                    case "DockTrader_LayoutChanging":
                        {
                            // The flag is only set here; nothing in this handler clears it.
                            IsDockLayoutChanging = true;
                        }
                        break;
                    case "DockTrader_LastSymbol":
                        {
                            // The handler unregisters itself first, so only the first LastSymbol
                            // message after registration is acted on, even if its payload is then
                            // rejected.
                            Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                            TCoreAPI.DataObject Obj = MsgData as TCoreAPI.DataObject;
                            if (Obj != null && !string.IsNullOrWhiteSpace(Obj.Symbol) && !Obj.Symbol.Contains('\n') && !Obj.Symbol.Contains(' '))
                            {
                                // Unlike the ChangeSymbol case, this requires IsChecked to be
                                // exactly false, so an indeterminate lock state also blocks the
                                // symbol.
                                if (btn_Lock.IsChecked == false)
                                {
                                    SystemLogger(LogStatus.Trace, this, "DockTrader_LastSymbol " + Obj.Symbol);
                                    m_listChangeSymbol.Add(Obj.Symbol);
                                    m_timerChangeSymbol.Start();
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged, not the exception message.
                SystemLogger(LogStatus.Error, this, ex.StackTrace);
            }
        }
        /// <summary>
        /// Quote connection callback; only type 2 messages are handled. Connection and symbol
        /// lookup can arrive in either order. This handler and QuoteAPI_OnSymbolLookupUpdate each
        /// check the other's flag, so a pending symbol is reloaded on connect only after lookup has
        /// completed.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)//MSG_TYPE_TC
            {
                switch (MsgCode)
                {
                    case 1://TC_CONNECTED
                        isQuoteApiConnected = true;
                        // isQuoteApiConnected was just set, so in effect this tests only whether
                        // symbol lookup has already completed.
                        if (isQuoteApiConnected && isOnSymbolLookupUpdate)
                        {
                            SystemLogger(LogStatus.Trace, this, "OnCommandMsg isQuoteApiConnected:" + isQuoteApiConnected + " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate);
                            // The current symbol is saved and m_symbol is emptied, then the saved
                            // value goes back through the same queue a user change uses. With no
                            // prior symbol, the default symbol is shown instead.
                            String sTmp = m_symbol;
                            m_symbol = "";
                            if (String.IsNullOrWhiteSpace(sTmp))
                            {
                                ShowDefaultSymbol();
                            }
                            else
                            {
                                m_listChangeSymbol.Add(sTmp);
                                m_timerChangeSymbol.Start();
                            }
                        }
                        break;
                    case 0://TC_DISCONNECTED
                        SystemLogger(LogStatus.Trace, this, "OnCommandMsg QuoteAPI Disconnected");
                        // Both flags are reset, so after a reconnect the symbol is reloaded only
                        // when lookup completes again and a connect message follows it.
                        isQuoteApiConnected = false;
                        isOnSymbolLookupUpdate = false;
                        break;
                    case 5:
                        SystemLogger(LogStatus.Trace, this, "PRODUCT Clear:" + MsgString);
                        String sPRODUCT = MsgString;
                        // MsgString is treated as a symbol prefix, and IndexOf(...) == 0 tests
                        // whether m_symbol starts with it. ExchangeClear also runs, whatever
                        // MsgString holds, when the current symbol starts with both "TC.O." and
                        // m_sOptUnderlying.
                        if ((!String.IsNullOrWhiteSpace(sPRODUCT) && m_symbol.IndexOf(sPRODUCT) == 0)
                            ||
                            (m_symbol.IndexOf("TC.O.") == 0 && m_symbol.IndexOf(m_sOptUnderlying) == 0)
                            )
                            ExchangeClear();
                        break;
                }
            }
        }
        /// <summary>
        /// Topic notifications are received but ignored.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
        }
        /// <summary>
        /// Runs when symbol lookup data is refreshed. m_symbolName is blanked before
        /// UpdateSymbolName, so the name is rebuilt from the new lookup. If the quote API is
        /// already connected, nothing is subscribed and no symbol is chosen, the default symbol is
        /// shown. The completion flag is set last, which lets a later TC_CONNECTED reload the saved
        /// symbol.
        /// </summary>
        void QuoteAPI_OnSymbolLookupUpdate()
        {
            m_symbolName = "";
            UpdateSymbolName();
            if (isQuoteApiConnected && listSub.Count < 1)
            {
                SystemLogger(LogStatus.Trace, this, "OnSymbolLookupUpdate isQuoteApiConnected:" + isQuoteApiConnected + " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate);
                if (String.IsNullOrWhiteSpace(m_symbol))
                {
                    ShowDefaultSymbol();
                }
            }
            isOnSymbolLookupUpdate = true;
        }
        /// <summary>
        /// Converts packed UTC integers to local time. idate is read as year*10000 + month*100 +
        /// day and itime as hour*10000 + minute*100 + second; for example, itime 93015 gives
        /// 9:30:15. Out-of-range components make the DateTime constructor throw. The error and
        /// inputs are logged and default(DateTime), year 1, is returned.
        /// </summary>
        private static DateTime UtcToLocal(int idate, int itime)
        {
            DateTime localDateTime = new DateTime();
            try
            {
                DateTime utcDateTime = new DateTime(idate / 10000, (idate % 10000) / 100, (idate % 100), itime / 10000, (itime % 10000) / 100, itime % 100);
                localDateTime = utcDateTime.ToLocalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "MainControl", ex.StackTrace);
                Func.SystemLogger(LogStatus.Error, "UtcToLocal:", idate.ToString() + "Time:" + itime.ToString());
            }
            return localDateTime;
        }
        void UpdateQuote(int utcDate, int utcTime, long YClosedPrice, long Quantity, long Volume)
        {
            if (QuoteAPI != null)
            {
                // The work is queued on the UI dispatcher at ContextIdle priority, so the caller
                // does not wait and the controls are touched only on the UI thread. The parameters
                // are captured when the work is queued. LastPrice, ReferencePrice, the limits and
                // the scale are read from fields when the queued work runs.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    #region MediaElement End
                    // The first quote update removes GifMedia from myCanvas's parent grid and
                    // detaches its end handler. Setting the field to null makes this a one-time
                    // step.
                    if (GifMedia != null)
                    {
                        GifMedia.MediaEnded -= gifMedia_MediaEnded;
                        (myCanvas.Parent as Grid).Children.Remove(GifMedia);
                        GifMedia = null;
                    }
                    #endregion
                    try
                    {
                        DateTime DT;
                        // A date below 1 or a time outside 0..320000 is treated as missing, and
                        // the local clock is shown instead.
                        if (utcDate < 1 || utcTime < 0 || utcTime > 320000)
                        {
                            DT = DateTime.Now;
                        }
                        else
                        {
                            DT = UtcToLocal(utcDate, utcTime);
                        }
                        tbDateTime.Text = String.Format("{0:yyyy/MM/dd HH:mm:ss}", DT);
                        tbSingle.Text = Quantity.ToString();
                        // Int64.MinValue marks a missing value throughout, and the volume text
                        // shows "0" for it.
                        tbVolume.Text = (Volume == Int64.MinValue) ? "0" : Volume.ToString();
                        // Price colouring needs both a reference price and a last price. Otherwise
                        // the price, change and marker fields keep their previous content.
                        if (ReferencePrice != Int64.MinValue && LastPrice != Int64.MinValue)
                        {
                            long diff = LastPrice - ReferencePrice;
                            // The limit checks come before the sign of diff, so a price at the
                            // upper or lower limit gets the limit colours rather than plain up or
                            // down. The percentage is diff divided by |ReferencePrice|. Example:
                            // ReferencePrice 10000 and LastPrice 10250 give diff 250 and "2.50%".
                            if (LastPrice == UpperLimitPrice)
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;
                                tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                tbUpDn.Text = String.Format("▲{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), (double)diff / Math.Abs(ReferencePrice) * 100);
                                tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            }
                            else if (LastPrice == LowerLimitPrice)
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;
                                tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                // Down cases take Math.Abs(diff) for the percentage, so the arrow
                                // alone carries the direction, while the amount shown still comes
                                // from the signed diff.
                                tbUpDn.Text = String.Format("▼{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                                tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            }
                            else if (diff > 0)
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_Up") as SolidColorBrush;
                                tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                                tbUpDn.Text = String.Format("▲{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), (double)diff / Math.Abs(ReferencePrice) * 100);
                                tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            }
                            else if (diff < 0)
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_Down") as SolidColorBrush;
                                tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                                tbUpDn.Text = String.Format("▼{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                                tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            }
                            else
                            {
                                tbPrice.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                tbPrice.Background = Func.GetResource("DockQuote_BG_Par") as SolidColorBrush;
                                tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                                tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                                tbUpDn.Text = String.Format("- (0.00%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                                tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            }
                            // The quote marker mirrors the brushes just chosen for the main price,
                            // so both always show the same state.
                            tbQuotePrice.Foreground = tbPrice.Foreground;
                            tbQuotePrice.Background = tbPrice.Background;
                            borderQuotePrice.Background = tbPrice.Background;
                            // The marker is placed linearly between the scale bounds. Example:
                            // ActualHeight 220 gives bar_height 200 and bar_h 190. With ScaleMin
                            // 800, ScaleMax 1000 and LastPrice 900, pos_y = 200 - 5 - 190*100/200
                            // = 100. The maximum price maps to 5 and the minimum to 195.
                            if (ScaleMaxPrice != Int64.MinValue && ScaleMinPrice != Int64.MinValue)
                            {
                                double bar_height = myCanvas.ActualHeight - 20;
                                double bar_h = bar_height - 10;
                                long bar_delta = ScaleMaxPrice - ScaleMinPrice;
                                long pos_delta = LastPrice - ScaleMinPrice;
                                double pos_y = bar_height - 5 - (bar_h * pos_delta / bar_delta);
                                Canvas.SetTop(borderQuotePrice, pos_y);
                                borderQuotePrice.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
        }
        /// <summary>
        /// Same display logic as the parameterised overload, but it reads the stored trade fields
        /// and runs on the calling thread, so it must be called from the UI thread. It also
        /// refreshes the high and low fields.
        /// </summary>
        void UpdateQuote()
        {
            if (QuoteAPI != null)
            {
                try
                {
                    #region MediaElement End
                    if (GifMedia != null)
                    {
                        GifMedia.MediaEnded -= gifMedia_MediaEnded;
                        (myCanvas.Parent as Grid).Children.Remove(GifMedia);
                        GifMedia = null;
                    }
                    #endregion
                    DateTime DT;
                    // The same missing-time rule as above applies to m_nTradeDate and iFilledTime.
                    if (m_nTradeDate < 1 || iFilledTime < 0 || iFilledTime > 320000)
                    {
                        DT = DateTime.Now;
                    }
                    else
                    {
                        DT = UtcToLocal(m_nTradeDate, iFilledTime);
                    }
                    // When volume has traded but there is no last price, the time of the last
                    // TrendDataList point is shown. An empty list makes Last() throw; the catch
                    // logs the error and the rest of the update is skipped.
                    if (lTradeVolume != 0 && LastPrice == Int64.MinValue)
                    {
                        DT = UtcToLocal(m_nTradeDate, TrendDataList.Last().Time);
                    }
                    // With neither volume nor a last price, only the date is shown.
                    if (lTradeVolume == 0 && LastPrice == Int64.MinValue)
                    {
                        tbDateTime.Text = String.Format("{0:yyyy/MM/dd}", DT);
                    }
                    else
                    {
                        tbDateTime.Text = String.Format("{0:yyyy/MM/dd HH:mm:ss}", DT);
                    }
                    // High and low are rewritten only when flagged and a valid index exists. Both
                    // flags are cleared afterwards, so each flag causes one refresh.
                    if (bUpdateHigh && HighPriceIdx >= 0)
                    {
                        tbHigh.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, HighPrice));
                        tbHigh.Visibility = Visibility.Visible;
                    }
                    if (bUpdateLow && LowPriceIdx >= 0)
                    {
                        tbLow.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LowPrice));
                        tbLow.Visibility = Visibility.Visible;
                    }
                    bUpdateHigh = false;
                    bUpdateLow = false;
                    tbSingle.Text = iTradeQuantity.ToString();
                    tbVolume.Text = (lTradeVolume == Int64.MinValue) ? "0" : lTradeVolume.ToString();
                    // The colour selection and percentage rules match the parameterised overload,
                    // including limit checks taking priority over the sign of diff.
                    if (ReferencePrice != Int64.MinValue && LastPrice != Int64.MinValue)
                    {
                        long diff = LastPrice - ReferencePrice;
                        if (LastPrice == UpperLimitPrice)
                        {
                            tbPrice.Foreground = Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                            tbPrice.Background = Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;
                            tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                            tbUpDn.Text = String.Format("▲{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), (double)diff / Math.Abs(ReferencePrice) * 100);
                            tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                        }
                        else if (LastPrice == LowerLimitPrice)
                        {
                            tbPrice.Foreground = Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                            tbPrice.Background = Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;
                            tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                            tbUpDn.Text = String.Format("▼{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                            tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                        }
                        else if (diff > 0)
                        {
                            tbPrice.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                            tbPrice.Background = Func.GetResource("DockQuote_BG_Up") as SolidColorBrush;
                            tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                            tbUpDn.Text = String.Format("▲{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), (double)diff / Math.Abs(ReferencePrice) * 100);
                            tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                        }
                        else if (diff < 0)
                        {
                            tbPrice.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                            tbPrice.Background = Func.GetResource("DockQuote_BG_Down") as SolidColorBrush;
                            tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                            tbUpDn.Text = String.Format("▼{0}({1:0.00}%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                            tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                        }
                        else
                        {
                            tbPrice.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                            tbPrice.Background = Func.GetResource("DockQuote_BG_Par") as SolidColorBrush;
                            tbPrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                            tbUpDn.Foreground = Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                            tbUpDn.Text = String.Format("- (0.00%)", TCoreAPI.Util.ConvertToDisplay(m_symbol, diff), ((double)Math.Abs(diff) / Math.Abs(ReferencePrice)) * 100);
                            tbQuotePrice.Text = String.Format("{0}", TCoreAPI.Util.ConvertToDisplay(m_symbol, LastPrice));
                        }
                        tbQuotePrice.Foreground = tbPrice.Foreground;
                        tbQuotePrice.Background = tbPrice.Background;
                        borderQuotePrice.Background = tbPrice.Background;
                        // The marker position uses the same linear mapping, with a 5-pixel inset
                        // inside a bar 20 pixels shorter than the canvas.
                        if (ScaleMaxPrice != Int64.MinValue && ScaleMinPrice != Int64.MinValue)
                        {
                            double bar_height = myCanvas.ActualHeight - 20;
                            double bar_h = bar_height - 10;
                            long bar_delta = ScaleMaxPrice - ScaleMinPrice;
                            long pos_delta = LastPrice - ScaleMinPrice;
                            double pos_y = bar_height - 5 - (bar_h * pos_delta / bar_delta);
                            Canvas.SetTop(borderQuotePrice, pos_y);
                            borderQuotePrice.Visibility = Visibility.Visible;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
        }
        /// <summary>
        /// 取得類別型態
        /// </summary>
        /// <param name="type">0一般 1滿跌停</param>
        /// <param name="value">金額</param>
        /// <param name="reference">參考價</param>
        /// <param name="upper">漲停價</param>
        /// <param name="lower">跌停價</param>
        /// <returns>1紅 2綠 3紫 4黃 0灰</returns>
        private int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // A missing value yields 0 whatever the type.
            if (value == Int64.MinValue)
                return 0;

            bool limit = false;
            // If either limit price is missing, the limit flag forces the plain reference
            // comparison below, even for type 1 or 2.
            if (upper == Int64.MinValue || lower == Int64.MinValue)
                limit = true;
            
            if (type == 0 || limit)
            {
                if (reference == Int64.MinValue) 
                    return 0;//特殊商品 顯示灰色

                if (value == reference) 
                    return 0;
                if (value > reference) 
                    return 1;
                return 2;
            }
            else if (type == 1) 
            {
                if (reference == Int64.MinValue) 
                    return 0;//特殊商品 顯示灰色

                // Equality with the reference is tested before the limits. Example: reference 100,
                // upper 110 and lower 90 give 0 for 100, 3 for 110, 4 for 90, 1 for 105 and 2 for
                // 95.
                if (value == reference) 
                    return 0;
                if (value >= upper) 
                    return 3;
                if (value <= lower) 
                    return 4;
                if (value > reference) 
                    return 1;
                return 2;
            }
            else if (type == 2) 
            {
                // Type 2 ignores value and reference: only lower decides, with 2 giving 1 and 1
                // giving 2. Any other lower, and any type other than 0, 1 or 2 with both limits
                // present, ends at return 0.
                if (lower == 2) 
                    return 1;
                else if (lower == 1) 
                    return 2;
            }
            return 0;
        }
    }
}
