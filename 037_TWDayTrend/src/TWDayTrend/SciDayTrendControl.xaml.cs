/*
 * Keeps a day-trend chart control in step with the docking host and the quote feed, and tracks
 * which symbol it shows. Symbol requests come from host messages, the last-symbol reply, the saved
 * DataContext string and quote reconnects. Each request is added to m_listChangeSymbol, and
 * m_timerChangeSymbol is then started. Layout visibility messages update dictVisibleLayout and
 * queue "Visible"/"InVisible" entries. doStatus drains that queue, keeps only the newest entry,
 * and calls Widget_Visible or Widget_InVisible. Those two subscribe to or unsubscribe from quotes.
 * ExchangeClear and Widget_InVisible rebuild the chart, using the same app setting as
 * UserControl_Loaded for where volume is drawn.
 */
using I4Framework;
using static I4Framework.Define;
using SciChart.Charting;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Annotations;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.Axes.DiscontinuousAxis;
using SciChart.Charting.Visuals.PaletteProviders;
using SciChart.Charting.Visuals.RenderableSeries;
using SciChart.Core.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using TCoreAPI;
using Timer = System.Timers.Timer;
using DataObject = TCoreAPI.DataObject;

namespace TWDayTrend
{
    public partial class SciDayTrendControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds the chart after the quote API reports a product clear. m_bChangeSymbol is set
        /// before DoUnsub, so an overlapping call returns at once instead of unsubscribing and
        /// rebuilding twice. The rebuild runs through Dispatcher.Invoke, which is synchronous, so
        /// the calling thread waits until the UI work is done.
        /// </summary>
        private void ExchangeClear()
        {
            if (m_bChangeSymbol)
                return;

            WriteLog("", LogStatus.Debug);
            m_bChangeSymbol = true;
            DoUnsub();

            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    // After Init, VolumeData is bound again by the same TWDayTrend_PriceOverVolume
                    // rule that UserControl_Loaded uses. "0" puts volume on the main surface's
                    // column series. "1" puts it on the separate volume surface. Any other value
                    // leaves the bindings as Init left them.
                    Init();
                    string TWDayTrend_PriceOverVolume = Func.GetAppCommonProperty(nameof(TWDayTrend_PriceOverVolume), "1")
                        .ToString();
                    if (TWDayTrend_PriceOverVolume == "0")
                    {
                        columnSeriesDayTrend.DataSeries = VolumeData;
                    }
                    else if (TWDayTrend_PriceOverVolume == "1")
                    {
                        columnSeriesDayTrend.DataSeries = null;
                        columnSeriesDayTrendVolume.DataSeries = VolumeData;
                    }
                    UpdateSymbolName();
                    // Builds TradeDate as a yyyymmdd integer: year*10000 + month*100 + day. For
                    // example, month 3 and day 5 give a value ending in 0305.
                    TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                    // The old open time is saved first, so the overview trading time and visible
                    // range are recomputed only when UpdateOpenCloseTime moves the open time
                    // later.
                    var temp = m_openTime;
                    UpdateOpenCloseTime();
                    if (m_openTime > temp)
                    {
                        UpdateOverviewTradingTime();
                        UpdateVisibleRange();
                    }

                    // 非股票不顯示現貨走勢
                    if (string.IsNullOrEmpty(m_underlying))
                    {
                        // The backing field is assigned and the change notification is raised by
                        // hand. m_isShowSpotTrendBak is not touched, so the user's spot-trend
                        // choice comes back when a symbol with an underlying is shown.
                        CheckBoxSpotTrend.IsEnabled = false;
                        HideSpotTrend();
                        _isShowSpotTrend = false;
                        Notify(nameof(IsShowSpotTrend));
                    }
                    else
                    {
                        CheckBoxSpotTrend.IsEnabled = true;
                        if (m_isShowSpotTrendBak)
                        {
                            ShowSpotTrend();
                        }
                        else
                        {
                            HideSpotTrend();
                        }
                        // Restores the remembered spot-trend choice. The choice may come from the
                        // fifth DataContext field read in ShowDefaultSymbol.
                        _isShowSpotTrend = m_isShowSpotTrendBak;
                        Notify(nameof(IsShowSpotTrend));
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message + "\n" + ex.StackTrace);
                }

                // These two lines sit after the catch, so the guard flag is cleared and
                // m_timerSubSymbol restarts even when the rebuild throws.
                m_bChangeSymbol = false;
                m_timerSubSymbol?.Start();
            });
        }

        /// <summary>
        /// WPF can raise Loaded each time the control re-enters the visual tree, for example after
        /// a dock move. Setup that must happen once is guarded by isRunInit. Later loads only
        /// resubscribe and refresh the price range. The axis, label and volume-layout setup below
        /// runs on every load.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                WriteLog("", LogStatus.Debug);
                IsLoadedRun = true;

                if (!isRunInit)
                {
                    isRunInit = true;
                    // Each border gets its own menu instance from a separate CreateContentMenu
                    // call.
                    HeaderBorder.ContextMenu = CreateContentMenu();
                    ContentBorder.ContextMenu = CreateContentMenu();

                    RestoreColumnSetting();
                }
                else
                {
                    // On a reload, quotes are resubscribed only under four conditions: the control
                    // is not popped out, its layout is in dictVisibleLayout, the dock layout is
                    // not mid-change (m_nDockLayoutChanging != 1), and no subscriptions exist yet.
                    // The last check avoids subscribing twice.
                    if (!IsPopup && !string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        if (dictVisibleLayout.ContainsKey(m_sMyLayoutName)
                            && m_nDockLayoutChanging != 1
                            && listSub.Count < 1)
                        {
                            DoSub();
                        }
                        UpdateTrendPriceVisibleRange();
                    }
                }

                //加入SciChart手势修改
                if (!TrendGroup.ChildModifiers.OfType<CustomMouseWheelModifier>().Any())
                TrendGroup.ChildModifiers.Add(new CustomMouseWheelModifier
                {
                    XyDirection = XyDirection.XDirection,
                });

                // A new DiscontinuousLabelProvider is created on each load and shared by all three
                // time axes, so they format their labels the same way.
                LP = new DiscontinuousLabelProvider();
                SpotTimeAxis.LabelProvider = LP;
                TrendTimeAxis.LabelProvider = LP;
                VolumeTimeAxis.LabelProvider = LP;
                // The setting defaults to "1" when it is missing. Under "0", the separate volume
                // surface is collapsed and its row shrinks to auto height, and volume is drawn on
                // the main surface.
                string TWDayTrend_PriceOverVolume = Func.GetAppCommonProperty(nameof(TWDayTrend_PriceOverVolume), "1")
                    .ToString();
                if (TWDayTrend_PriceOverVolume == "0")
                {
                    sciChartSurfaceVolume.Visibility = Visibility.Collapsed;
                    RowSciVolume.Height = GridLength.Auto;
                    columnSeriesDayTrend.DataSeries = VolumeData;
                }
                else if (TWDayTrend_PriceOverVolume == "1")
                {
                    // Under "1", volume moves to its own surface. The main and spread surfaces
                    // hide their X axes, and the trend price axis moves to the right. The main
                    // surface's volume axis is collapsed and set to zero width so it takes no
                    // space. The main column series is unbound, hidden and disabled.
                    sciChartSurfaceVolume.Visibility = Visibility.Visible;
                    sciChartSurface.XAxis.Visibility = Visibility.Collapsed;
                    sciChartSurfaceSpread.XAxis.Visibility = Visibility.Collapsed;
                    sciChartSurface.YAxes.GetAxisById("TrendAxis").AxisAlignment = AxisAlignment.Right;
                    sciChartSurface.YAxes.GetAxisById("VolumeAxis").Visibility = Visibility.Collapsed;
                    sciChartSurface.YAxes.GetAxisById("VolumeAxis").Width = 0;
                    columnSeriesDayTrend.DataSeries = null;
                    columnSeriesDayTrend.Visibility = Visibility.Collapsed;
                    columnSeriesDayTrend.IsEnabled = false;
                    columnSeriesDayTrendVolume.DataSeries = VolumeData;
                }
                // Resource lookup with a built-in fallback, used as the volume series name.
                VolumeData.SeriesName = Func.GetResource("TWDayTrend.k034", "成交量").ToString();

                // Any layout-change state from the host is cleared once the control has finished
                // loading.
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;

                // The layout name is first read from the tag chain: parent Grid, then its parent
                // Control, then that control's Tag Grid, then that grid's Tag string. If the chain
                // gives no name, the host is asked by message, and the DockTrader_SetLayoutName
                // case stores the reply.
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    if (((this.Parent as Grid)?.Parent as Control)?.Tag is Grid layoutGrid && layoutGrid.Tag is string layoutName)
                    {
                        m_sMyLayoutName = layoutName;
                    }
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        Func.SendMessage(this, MessageType.TxUI, null, "DockTrader_GetLayoutName");
                    }
                }
                // doStatus checks this flag; until it is set, doStatus only resumes the worker and
                // returns.
                m_bIsLoadedOver = true;

                ArrangeSymbolName();
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Moves tbSymbolName after layout so it does not run into stk1 on its right or into
        /// ComboBoxTrendTime or the control's edge on its left. The method returns early whenever
        /// any bounds lookup gives no rectangle.
        /// </summary>
        private void ArrangeSymbolName()
        {
            var rectRelativeTo = stk1.GetBoundsRelativeTo(tbSymbolNameContainer);
            if (rectRelativeTo == null)
            {
                return;
            }
            // Finds the gap between the name container's right edge and stk1, keeping a 5px
            // margin. For example, stk1 at X=100 with a 120px container gives 100-120-5 = -25, so
            // the name is arranged 25px to the left.
            double tbSymbolNameContainerX = rectRelativeTo.Value.X - tbSymbolNameContainer.ActualWidth - 5;
            double paddingright = 0;

            if (tbSymbolNameContainerX < 0)
            {
                paddingright = tbSymbolNameContainerX;
            }
            Rect finalRect = new Rect(paddingright, 0, tbSymbolNameContainer.ActualWidth, tbSymbolNameContainer.ActualHeight);
            tbSymbolName.Arrange(finalRect);
            double X1000rangeX;
            // The left limit is the combo box when it is visible, and otherwise the control
            // itself. A negative X1000rangeX means the name starts before that limit plus the 5px
            // margin.
            if (ComboBoxTrendTime.Visibility == Visibility.Visible)
            {
                var rectRelativeTo2 = tbSymbolName.GetBoundsRelativeTo(
                ComboBoxTrendTime);
                if (rectRelativeTo2 == null)
                {
                    return;
                }
                X1000rangeX = rectRelativeTo2.Value.X - 5 - ComboBoxTrendTime.ActualWidth;
            }
            else
            {
                var rectRelativeTo2 = tbSymbolName.GetBoundsRelativeTo(
                this);
                if (rectRelativeTo2 == null)
                {
                    return;
                }
                X1000rangeX = rectRelativeTo2.Value.X - 5;
            }
            // The name is pushed right and narrowed by the overlap, but only if its width stays
            // non-negative. For example, X1000rangeX = -10 with width 120 gives X += 10 and width
            // 110.
            if (X1000rangeX < 0 && finalRect.Width + X1000rangeX >= 0)
            {
                finalRect.X += -X1000rangeX;
                finalRect.Width += X1000rangeX;
                tbSymbolName.Arrange(finalRect);
            }
        }

        // 显示最后记录的商品
        private void ShowDefaultSymbol()
        {
            // Runs at ContextIdle, so it waits until the dispatcher has finished its pending
            // layout and input work.
            this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    WriteLog("ShowDefaultSymbol " + m_symbol);
                    
                    // The current symbol is copied and both symbol fields are cleared before the
                    // copy is queued again through m_listChangeSymbol and m_timerChangeSymbol.
                    string symbol = m_symbol;
                    m_symbol = "";
                    m_pureSymbol = "";
                    if (!string.IsNullOrWhiteSpace(symbol))
                    {
                        m_listChangeSymbol.Add(symbol);
                        m_timerChangeSymbol?.Start();
                    }
                    else if (this.Parent != null && this.Parent is Grid && (this.Parent as Grid).DataContext != null)
                    {
                        // The parent Grid's DataContext is read as a comma list: symbol, lock
                        // flag, price-scale index, trend-time index and spot-trend flag. For
                        // example, "S,True,1,0,False" gives symbol S, lock on, price scale 1,
                        // trend time 0 and spot trend off. Indexes other than "0" or "1" are
                        // ignored. A DataContext that is not a string makes Split throw, and the
                        // catch below logs it.
                        string[] vars = ((this.Parent as Grid).DataContext as string).Split(',');
                        if (vars.Length > 0)
                        {
                            symbol = vars[0];
                        }
                        if (vars.Length > 1 && vars[1] == bool.TrueString)
                        {
                            btn_Lock.IsChecked = true;
                        }
                        if (vars.Length > 2)
                        {    // 自動調整間隔
                            if (vars[2] == "0" || vars[2] == "1")
                            {
                                ComboBoxPriceScale.SelectedIndex = int.Parse(vars[2]);
                            }
                        }
                        if (vars.Length > 3)
                        {
                            if (vars[3] == "0" || vars[3] == "1")
                            {
                                ComboBoxTrendTime.SelectedIndex = int.Parse(vars[3]);
                            }
                        }
                        if (vars.Length > 4)
                        {    // 現貨走勢
                            m_isShowSpotTrendBak = vars[4] == bool.TrueString;
                        }
                        // With no saved symbol, the control registers for one
                        // DockTrader_LastSymbol reply and asks the host for it. The reply handler
                        // unregisters again.
                        if (string.IsNullOrWhiteSpace(symbol))
                        {
                            Func.RegisterMessage(this, "DockTrader_LastSymbol", false);
                            Func.SendMessage(this, MessageType.TxUI, null, "DockTrader_RequestLastSymbol");
                        }
                        else
                        {
                            m_listChangeSymbol.Add(symbol);
                            m_timerChangeSymbol?.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(ex.Message + "\n" + ex.StackTrace);
                }
            }));
        }

        // ChartTrader事件传输
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Acts on messages by their Group string and ignores any other group. All exceptions
            // are logged, so a bad message never reaches the framework caller.
            try
            {
                switch (Group as string)
                {
                    case "I4_ChangeSymbol":
                        DataObject d = MsgData as DataObject;
                        // A symbol change is accepted only when it targets this control's layout
                        // (StrParam equals m_sMyLayoutName) and the symbol is non-blank with no
                        // newline or space.
                        if (d == null || d.StrParam != m_sMyLayoutName || string.IsNullOrWhiteSpace(d.Symbol) || d.Symbol.Contains("\n") || d.Symbol.Contains(" "))
                            break;

                        // While the lock button is checked, outside symbol changes are dropped.
                        if (btn_Lock.IsChecked.Value)
                            break;

                        WriteLog("ChangeSymbol-Param :" + d.Symbol, LogStatus.Debug);
                        m_listChangeSymbol.Add(d.Symbol);
                        m_timerChangeSymbol?.Start();
                        break;

                    case "DockTrader_SetLayoutName":
                        // Only a control with no layout name yet takes this message. MsgData must
                        // be "name,hash", and the hash must equal this control's GetHashCode().
                        // For example, "L1,12345" is taken only by the control whose hash is
                        // 12345.
                        if (!string.IsNullOrWhiteSpace(m_sMyLayoutName) ||
                            this.Parent == null || MsgData == null || !(MsgData is string))
                            break;

                        String[] layouts = (MsgData as string).Split(',');
                        if (layouts.Length <= 1 || layouts[1] != this.GetHashCode().ToString()) break;

                        m_sMyLayoutName = layouts[0];
                        WriteLog("DockTrader_SetLayoutName " + MsgData.ToString(), LogStatus.Debug);
                        // Once named, the control subscribes if it is loaded, its layout is
                        // visible and it has no subscriptions. Otherwise it unsubscribes.
                        if (IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                        {
                            if (listSub.Count < 1)
                            {
                                DoSub();
                            }
                        }
                        else
                        {
                            DoUnsub();
                        }
                        break;

                    case "DockTrader_Visible":
                        // Resolves the layout name the same way as UserControl_Loaded before the
                        // visibility check below needs it.
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            if (((this.Parent as Grid)?.Parent as Control)?.Tag is Grid visibleLayoutGrid && visibleLayoutGrid.Tag is string visibleLayoutName)
                            {
                                m_sMyLayoutName = visibleLayoutName;
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.TxUI, null, "DockTrader_GetLayoutName");
                            }
                        }

                        if ((MsgData == null) || !(MsgData is string))
                            break;

                        String strMsg = MsgData as string;
                        // m_strVisibleLayout always records the latest message. bChange is false
                        // when the layout is already in dictVisibleLayout, so a repeated "visible"
                        // for a layout that is already visible queues nothing.
                        m_strVisibleLayout = strMsg;
                        bool bChange = true;
                        if (!string.IsNullOrWhiteSpace(strMsg))
                        {
                            if (dictVisibleLayout.ContainsKey(strMsg))
                            {
                                bChange = false;
                            }
                            else
                            {
                                dictVisibleLayout[strMsg] = strMsg;
                            }
                        }

                        if ((IsLoadedRun) && (this.Parent != null) && (strMsg == m_sMyLayoutName))
                        {
                            WriteLog("DockTrader_Visible " + m_sMyLayoutName, LogStatus.Debug);
                            // The layout was added to dictVisibleLayout above, so in effect
                            // bChange decides whether to queue.
                            if (bChange && IsLoadedRun && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                            {
                                // 队列加入进去，visible
                                WidgetVisibleStatusQueue.Enqueue("Visible");
                                // The status worker is created and started on first use. Later
                                // events only resume it.
                                if (widget_VisibleStatus == null)
                                {
                                    widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    widget_VisibleStatus.Resume();
                                }
                            }
                        }
                        break;

                    case "DockTrader_Invisible":
                        if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                        {
                            if (((this.Parent as Grid)?.Parent as Control)?.Tag is Grid invisibleLayoutGrid && invisibleLayoutGrid.Tag is string invisibleLayoutName)
                            {
                                m_sMyLayoutName = invisibleLayoutName;
                            }
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.TxUI, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if ((MsgData == null) || !(MsgData is string))
                            break;

                        // Unlike the visible case, every "invisible" message for this layout is
                        // queued, even when the layout was already absent from the dictionary.
                        String strMsgInvisible = MsgData as string;
                        if (!string.IsNullOrWhiteSpace(strMsgInvisible))
                        {
                            dictVisibleLayout.Remove(strMsgInvisible);
                        }

                        if ((IsLoadedRun) && (this.Parent != null) && (strMsgInvisible == m_sMyLayoutName))
                        {
                            // 队列加入进去，invisible
                            WidgetVisibleStatusQueue.Enqueue("InVisible");
                            if (widget_VisibleStatus == null)
                            {
                                widget_VisibleStatus = new Widget_VisibleStatus(this);
                                widget_VisibleStatus.Start();
                            }
                            else
                            {
                                widget_VisibleStatus.Resume();
                            }
                        }
                        break;

                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData == null || !(MsgData is string))
                            break;

                        string bMsg = MsgData as string;
                        if (string.IsNullOrWhiteSpace(bMsg) || bMsg != m_sMyLayoutName)
                            break;
                        // While IsPopup is true, UserControl_Loaded skips its resubscribe step.
                        IsPopup = true;
                        break;

                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData == null || !(MsgData is string))
                            break;

                        string eMsg = MsgData as string;
                        if (string.IsNullOrWhiteSpace(eMsg) || eMsg != m_sMyLayoutName)
                            break;
                        IsPopup = false;
                        break;

                    case "DockTrader_LayoutChanging":
                        // Unlike the visibility cases, the layout name is refreshed from the tag
                        // chain and re-requested from the host every time, even when a name is
                        // already known.
                        IsDockLayoutChanging = true;
                        if (((this.Parent as Grid)?.Parent as Control)?.Tag is Grid changingLayoutGrid && changingLayoutGrid.Tag is string changingLayoutName)
                        {
                            m_sMyLayoutName = changingLayoutName;
                        }
                        Func.SendMessage(this, MessageType.TxUI, null, "DockTrader_GetLayoutName");
                        break;

                    case "DockTrader_LastSymbol":
                        // Unregisters first, so only the first reply to ShowDefaultSymbol's
                        // request is handled.
                        Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        DataObject dCommodity = MsgData as DataObject;
                        if (dCommodity != null && !string.IsNullOrWhiteSpace(dCommodity.Symbol) &&
                            !dCommodity.Symbol.Contains("\n") && !dCommodity.Symbol.Contains(" "))
                        {
                            if (!btn_Lock.IsChecked.Value)
                            {
                                WriteLog("DockTrader_LastSymbol " + dCommodity.Symbol, LogStatus.Debug);
                                m_listChangeSymbol.Add(dCommodity.Symbol);
                                m_timerChangeSymbol?.Start();
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles queued visibility changes. Until loading has finished, it resumes the worker and
        /// returns, leaving the queue as it is for a later pass.
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                if (!m_bIsLoadedOver)
                {
                    widget_VisibleStatus.Resume();
                    return;
                }
                string strStatus = null;
                WriteLog($"WidgetVisibleStatusQueue：{WidgetVisibleStatusQueue.Count}", LogStatus.Debug);
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    // Drains the whole queue and keeps only the newest entry. For example, a queue
                    // of Visible, InVisible, Visible yields Visible.
                    while (WidgetVisibleStatusQueue.TryDequeue(out var content))
                    {
                        strStatus = content;
                    }
                    // Blocks the calling thread for one second. The dictVisibleLayout checks after
                    // the wait then drop a status that a later message has overturned.
                    Thread.Sleep(1000);
                    // m_bVisibleStatus stops repeat transitions: "Visible" acts only when the
                    // control is currently hidden, and "InVisible" acts only when it is currently
                    // shown.
                    if (!m_bVisibleStatus && !string.IsNullOrWhiteSpace(strStatus) && strStatus.Equals("Visible") && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus && !string.IsNullOrWhiteSpace(strStatus) && strStatus.Equals("InVisible") && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the control shown, refreshes TradeDate and the open time the same way as
        /// ExchangeClear, and subscribes when nothing is subscribed. It runs on the calling thread,
        /// not through the dispatcher.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                WriteLog("", LogStatus.Debug);
                m_bVisibleStatus = true;
                TradeDate = DateTime.Now.Year * 10000 + DateTime.Now.Month * 100 + DateTime.Now.Day;
                var temp = m_openTime;
                UpdateOpenCloseTime();
                if (m_openTime > temp)
                {
                    UpdateOverviewTradingTime();
                    UpdateVisibleRange();
                }

                if (listSub.Count < 1)
                {
                    DoSub();
                }
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the control hidden and unsubscribes at once. The chart reset is queued at
        /// Background priority and runs later. Unlike ExchangeClear, it does not refresh TradeDate
        /// or the open time, and it does not touch m_bChangeSymbol.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                WriteLog("", LogStatus.Debug);
                m_bVisibleStatus = false;
                DoUnsub();

                this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
                {
                    Init();
                    string TWDayTrend_PriceOverVolume = Func.GetAppCommonProperty(nameof(TWDayTrend_PriceOverVolume), "1")
                        .ToString();
                    if (TWDayTrend_PriceOverVolume == "0")
                    {
                        columnSeriesDayTrend.DataSeries = VolumeData;
                    }
                    else if (TWDayTrend_PriceOverVolume == "1")
                    {
                        columnSeriesDayTrend.DataSeries = null;
                        columnSeriesDayTrendVolume.DataSeries = VolumeData;
                    }
                    UpdateSymbolName();

                    // 非股票不顯示現貨走勢
                    if (string.IsNullOrEmpty(m_underlying))
                    {
                        CheckBoxSpotTrend.IsEnabled = false;
                        HideSpotTrend();
                        _isShowSpotTrend = false;
                        Notify(nameof(IsShowSpotTrend));
                    }
                    else
                    {
                        CheckBoxSpotTrend.IsEnabled = true;
                        if (m_isShowSpotTrendBak)
                        {
                            ShowSpotTrend();
                        }
                        else
                        {
                            HideSpotTrend();
                        }
                        _isShowSpotTrend = m_isShowSpotTrendBak;
                        Notify(nameof(IsShowSpotTrend));
                    }
                }));
            }
            catch (Exception ex)
            {
                WriteLog(ex.Message + "\n" + ex.StackTrace);
            }
        }
        
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            // 2: user changed
            if (MsgType == 2)
            {
                // 1: connect
                if (MsgCode == 1)
                {
                    // A connect alone does not restore the symbol; a symbol lookup update must
                    // also have arrived. QuoteAPI_OnSymbolLookupUpdate also checks the connection,
                    // so whichever of the two events comes second starts the restore.
                    isQuoteAPIConnected = true;
                    if (isQuoteAPIConnected && isOnSymbolLookupUpdate)
                    {
                        WriteLog("OnCommandMsg isQuoteApiConnected:" + isQuoteAPIConnected.ToString() +
                                 " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate.ToString(), LogStatus.Debug);
                        // The symbol is cleared and queued again the same way as in
                        // ShowDefaultSymbol. With no symbol, the default-symbol path runs.
                        string symbol = m_symbol;
                        m_symbol = "";
                        m_pureSymbol = "";
                        if (string.IsNullOrWhiteSpace(symbol))
                        {
                            ShowDefaultSymbol();
                        }
                        else
                        {
                            m_listChangeSymbol.Add(symbol);
                            m_timerChangeSymbol?.Start();
                        }
                    }
                }
                // 0: disconnect
                else if (MsgCode == 0)
                {
                    WriteLog("OnCommandMsg QuoteAPI Disconnected", LogStatus.Debug);
                    // Both flags are reset, so after reconnecting, the connect and a fresh lookup
                    // update must both happen before the symbol is restored.
                    isQuoteAPIConnected = false;
                    isOnSymbolLookupUpdate = false;
                }
                // 5, 7: product info clear
                else if (MsgCode == 5 ||
                         MsgCode == 7)
                {
                    WriteLog($"PRODUCT Clear({MsgCode}):" + MsgString, LogStatus.Debug);
                    string product = MsgString;
                    // && binds tighter than ||. The test passes either when the product is
                    // non-blank and m_symbol starts with it, or when m_symbol starts with both
                    // "TC.O." and m_sOptUnderlying. For example, product "P" with m_symbol "P.1"
                    // resets the chart.
                    if (!string.IsNullOrWhiteSpace(product) && m_symbol.IndexOf(product) == 0 ||
                        m_symbol.IndexOf("TC.O.") == 0 && m_symbol.IndexOf(m_sOptUnderlying) == 0)
                    {
                        ExchangeClear();
                    }
                }
            }
        }

        /// <summary>
        /// Receives topic notifications and takes no action.
        /// </summary>
        private void QuoteAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {

        }

        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            // The cached name is cleared so UpdateSymbolName does not keep showing the earlier
            // value.
            m_symbolName = "";
            UpdateSymbolName();

            if (isQuoteAPIConnected && listSub.Count < 1)
            {
                WriteLog("OnSymbolLookupUpdate isQuoteApiConnected:" + isQuoteAPIConnected.ToString() + " isOnSymbolLookupUpdate:" + isOnSymbolLookupUpdate.ToString(), LogStatus.Debug);
                if (string.IsNullOrWhiteSpace(m_symbol))
                {
                    ShowDefaultSymbol();
                }
            }

            // Set after the check above, so the first lookup update before any connect only marks
            // readiness, and a later connect then restores the symbol.
            isOnSymbolLookupUpdate = true;
        }

        /// <summary>
        /// Converts idate in yyyymmdd and itime in hhmmss to local time. For example, itime 93005
        /// becomes 09:30:05. The built DateTime has Unspecified kind, and ToLocalTime treats that
        /// as UTC. An idate of 0, or parts the DateTime constructor rejects such as month 13,
        /// return default(DateTime); the rejected case is logged first.
        /// </summary>
        public static DateTime UtcToLocal(int idate, int itime)
        {
            if (idate == 0)
                return new DateTime();

            DateTime oDateTime = new DateTime();
            try
            {
                DateTime dt = new DateTime(idate / 10000, (idate % 10000) / 100, idate % 100,
                    itime / 10000, (itime % 10000) / 100, itime % 100);
                oDateTime = dt.ToLocalTime();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Failed, "MainControl", ex.StackTrace);
                Func.SystemLogger(LogStatus.Failed, "UtcToLocal:", idate.ToString() + "Time:" + itime.ToString());
            }

            return oDateTime;               
        }

        // type 2 降漲
        //		0	平盘			上虛線、下虛線	價格=平盤價
        //		1	張跌幅	負	價格=平盤價
        //		2	張跌		價格=平盤價
        //		3	張幅	負	上標(0.1%)
        //		4	跌幅	負	下標(0.1%)
        //		5	跌點	負	上標基本點
        //		6	張點		下標基本點
        //      0:漲跌 1:升降
        private int getColorType(int type, long value, long reference, long upper, long lower)
        {
            // This check comes first, so a missing value gives 0 for every type.
            if (value == long.MinValue)   // 淨值出空白
                return 0;

            bool bLimit = false;
            if (upper == long.MinValue || lower == long.MinValue)
                bLimit = true;

            if (type == 0 || bLimit)
            {
                if (reference == long.MinValue)
                    return 0;

                if (value == reference)
                    return 0;

                if (value > reference)
                    return 1;   //漲
                else
                    return 2;   //跌
            }
            else if (type == 1)
            {
                if (reference == long.MinValue)
                    return 0;

                // Equality is tested before the limits, so a value equal to reference returns 0
                // even when it also equals upper. For example, with reference 100, upper 110 and
                // lower 90: 110 gives 3, 90 gives 4, 105 gives 1 and 95 gives 2.
                if (value == reference)
                    return 0;
                else if (value >= upper)
                    return 3;   //tick漲点
                else if (value <= lower)
                    return 4;   //tick跌点
                else if (value > reference)// 點漲
                    return 1;
                else
                    return 2;//點跌
            }
            else if (type == 2)
            {
                // Type 2 ignores value and reference and reads the flag passed in lower: 2 gives
                // 1, 1 gives 2, and anything else gives 0. This branch is reached only when both
                // upper and lower are present.
                if (lower == 2)   //O開盤高
                    return 1;
                else if (lower == 1)    // O開盤低
                    return 2;
                else
                    return 0;
            }

            return 0;

        }

    }
}
