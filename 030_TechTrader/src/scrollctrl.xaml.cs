/*
 * Drives the horizontal scroll bar under a K-bar chart and turns arrow keys, button clicks, thumb
 * drags and framework messages into slider, zoom and cursor updates on a shared MultiMainControl.
 * User input is not applied directly: each input pushes a code into the controller's TC_KeyRL
 * queue, and a background thread started by setMainControl drains it, keeps only the last code,
 * and runs the matching update on the UI dispatcher. Framework messages resize the bar's Maximum
 * and ViewportSize, with isChangeFromMessage raised so that those programmatic Value changes do
 * not queue a redraw. Scrolling to the far end asks the controller to extend its history, and a
 * "FinishRecoverData" status message allows the next request. setMainControl must run before any
 * other member, and TC_Clear undoes its registrations and stops the worker.
 */
using System;
using System.Windows;
using I4Framework;
using System.Windows.Input;
using ValleTix.Controller;
using static ValleTix.Controller.MultiMainControl;

namespace TechTrader
{
    /// <summary>
    /// ScrollCtrl.xaml 的互動邏輯
    /// </summary>
    public partial class ScrollCtrl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by setMainControl and nulled by TC_Clear; the worker thread stops once it sees null
        /// here.
        /// </summary>
        private MultiMainControl m_mainCtrl;
        /// <summary>
        /// Visible bar count; setScroll overwrites it with the viewport size, so it never exceeds
        /// the total bar count passed there.
        /// </summary>
        public int m_views = 100;                // 顯示的K棒數 
        /// <summary>
        /// Mirror of scrollbar.Value clamped to zero or more, passed to TC_SetSlider as the slider
        /// position.
        /// </summary>
        public int m_shift;                      // 要略過的K棒數
        /// <summary>
        /// Raised around programmatic Value changes so scrollbar_ValueChanged neither queues a
        /// redraw nor requests more history.
        /// </summary>
        private bool isChangeFromMessage;
        /// <summary>
        /// Allows only one history-extension request at a time; set when a request is sent and
        /// cleared only by the "FinishRecoverData" status message.
        /// </summary>
        private bool isRecovering;               //是否取得補足的歷史資料中中
        /// <summary>
        /// Static, so the thumb styles are shared by every ScrollCtrl instance, and TC_Clear on any
        /// instance resets them for all.
        /// </summary>
        private static Style thumbNormal;
        private static Style thumbDrag;

        public ScrollCtrl()
        {
            InitializeComponent();
            // PreviewKeyDown catches the arrow keys before the ScrollBar handles them itself, so
            // they move the chart cursor rather than scroll by a line.
            scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);
            this.SizeChanged += ScrollCtrl_SizeChanged;
        }

        /// <summary>
        /// Keeps the thumb large enough to grab: when the visible bar count is under one fortieth
        /// of Maximum, the track viewport is raised to Maximum/40, e.g. Maximum 8000 with 100 views
        /// gives a viewport of 200.
        /// </summary>
        private void ScrollCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (m_views < this.scrollbar.Maximum / 40)
                this.scrollbar.Track.ViewportSize = (double)(this.scrollbar.Maximum / 40.0);
        }

        private void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                // Left queues 1 and Right queues -1; setting Handled stops the ScrollBar's default
                // step.
                this.m_mainCtrl.TC_KeyRL.Add(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                this.m_mainCtrl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }

        public void setMainControl(Object mainCtrl)
        {
            try
            {
                // If the argument is not a MultiMainControl, m_mainCtrl becomes null and the next
                // call throws, which the catch below only logs.
                m_mainCtrl = mainCtrl as ValleTix.Controller.MultiMainControl;
                //background color
                m_mainCtrl.TC_SetGlobalBinding(this, System.Windows.Controls.Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground, null);
                m_mainCtrl.TC_SetGlobalBinding(btn_left, System.Windows.Controls.Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground, null);
                m_mainCtrl.TC_SetGlobalBinding(scrollbar, System.Windows.Controls.Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground, null);
                m_views = m_mainCtrl.TC_defaultViews;

                // The four topics registered here are the ones OnFrameworkMessageEx handles and
                // TC_Clear unregisters.
                Func.RegisterMessage(this, m_mainCtrl.TC_ChangeSlider, false);
                Func.RegisterMessage(this, m_mainCtrl.TC_ZoomIn, false);
                Func.RegisterMessage(this, m_mainCtrl.TC_StatusChange, false);
                Func.RegisterMessage(this, "TopicForKBarSetting", false);
                // The thumb style comes from the "styleTrackThumb" resource unless the track
                // already exists, in which case its current thumb style is used; the static field
                // keeps the first style found.
                Style newStyle = Func.GetResource("styleTrackThumb") as Style;
                if (scrollbar.Track != null)
                    newStyle = scrollbar.Track.Thumb.Style;
                if (thumbNormal == null)
                    thumbNormal = newStyle;
                if (thumbDrag == null)
                    thumbNormal = newStyle;
                btn_first.Visibility = System.Windows.Visibility.Hidden;

                // One background worker per control runs changeScrollView for the control's
                // lifetime; IsBackground keeps it from holding the process open.
                System.Threading.Thread thread = new System.Threading.Thread(changeScrollView);
                thread.IsBackground = true;
                thread.Start();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
            }
        }

        /// <summary>
        /// Undoes setMainControl: unregisters the four topics, detaches the handlers and clears the
        /// controller, which also ends the worker loop after its current batch.
        /// </summary>
        public void TC_Clear()
        {
            Func.UnRegisterMessage(this, m_mainCtrl.TC_ChangeSlider);
            Func.UnRegisterMessage(this, m_mainCtrl.TC_ZoomIn);
            Func.UnRegisterMessage(this, m_mainCtrl.TC_StatusChange);
            Func.UnRegisterMessage(this, "TopicForKBarSetting");


            scrollbar.PreviewKeyDown -= new KeyEventHandler(scrollbar_PreviewKeyDown);
            scrollbar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(scrollbar_ValueChanged);
            m_mainCtrl = null;
            thumbNormal = null;
            thumbDrag = null;

        }

        /// <summary>
        /// 依按鍵佇列改變顯示: 0.捲動, 1.左, -1.右, 其他.縮放
        /// </summary>
        private void changeScrollView()
        {
            // Each pass drains the queue and acts only on the last code taken, so a burst of keys
            // is merged, e.g. queued 1, 1, -1 gives a single -1 step.
            while (true)
            {

                int value = 0;
                try
                {
                    do
                    {
                        value = m_mainCtrl.TC_KeyRL.Take();
                        // 一次運算要把堆疊的東西處理完
                    } while (m_mainCtrl.TC_KeyRL.Count > 0);
                }
                catch (Exception e)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                }
                // After TC_Clear the Take call on the null controller fails and is logged, and the
                // thread exits here.
                if (m_mainCtrl == null)
                    break;

                // The update runs on the UI thread and Wait blocks the worker until it finishes,
                // so batches never overlap; the ContextIdle items queued inside run later and are
                // not waited for.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new System.Threading.ThreadStart(() => {
                    try
                    {
                        if (value == 0) // 左右表示滑動 SliderBar 時
                        {
                            drawTech();                            
                        }
                        else if (value == 1)
                        {
                            //根據KeyBoard Left
                            //若DrawLineType != -1，光標移動只有動態數字變化，chartCtrl 不需重劃
                            //若DrawLineType == -1，光標移動會造成圖形變動，chartCtrl 需重劃
                            if ((m_mainCtrl.TC_DrawLineType == -1) && (m_mainCtrl.TC_DataList_All.Count > 0))
                            {
                                // Moves the info cursor one bar to the left, never below index 0,
                                // and raises scrollbar.Value by one; isChangeFromMessage is not
                                // raised, so scrollbar_ValueChanged also queues a 0 and may
                                // request more history.
                                m_mainCtrl.ShowIdx--;
                                if (m_mainCtrl.ShowIdx < 0)
                                    m_mainCtrl.ShowIdx = 0;
                                m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx);
                                scrollbar.Value += value;
                                drawTech();
                                m_mainCtrl.UpdateCrossH();
                            }
                        }
                        else if (value == -1)
                        {
                            //根據KeyBoard Right
                            if ((m_mainCtrl.TC_DrawLineType == -1) && (m_mainCtrl.TC_DataList_All.Count > 0))
                            {
                                // The scroll bar steps back toward 0 only while it is above 0,
                                // under isChangeFromMessage so no extra redraw is queued.
                                isChangeFromMessage = true;
                                int TotalCount = this.m_mainCtrl.TC_DataList_All.Count - 1;
                                if (scrollbar.Value > 0)
                                    scrollbar.Value += value;
                                isChangeFromMessage = false;

                                // The post-increment shows info for the current index and then
                                // advances it, stopping at the last bar.
                                if (m_mainCtrl.ShowIdx < TotalCount)
                                    m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx++);
                                else
                                    m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx);
                                drawTech();
                                m_mainCtrl.UpdateCrossH();
                            }
                        }
                        else
                        {
                            // Any other code is a zoom delta added to the current view count, e.g.
                            // 100 views with +20 gives 120, and -95 gives 5, raised to the floor
                            // of 10.
                            int newViews = (m_views + value);
                            // When the controller's view count exceeds the bars it shows, the
                            // delta is applied to TC_ViewsCount instead of m_views.
                            if (m_mainCtrl.TC_ViewsCount > m_mainCtrl.TC_ViewBarCount)
                                newViews = (m_mainCtrl.TC_ViewsCount + value);
                            if (newViews <= 10)
                                newViews = 10;
                            // Zooms out to 601 bars or more are ignored entirely.
                            if (newViews < 601)
                            {
                                int iOldState = 0;
                                int TotalCount = this.m_mainCtrl.TC_DataList_All.Count - 1;
                                int ShowIdx = this.m_mainCtrl.ShowIdx;
                                int ViewBarLast = this.m_mainCtrl.TC_ViewBarIndex + this.m_mainCtrl.TC_ViewBarCount - 1;
                                // Records where the cursor sat before the zoom: 1 on the last bar,
                                // 2 when the visible window runs past the last bar, 3 otherwise.
                                if (ShowIdx >= TotalCount)
                                    iOldState = 1;
                                else if (ViewBarLast > TotalCount)
                                    iOldState = 2;
                                else
                                    iOldState = 3;
                                changeView(newViews);
                                int TotalCount2 = this.m_mainCtrl.TC_DataList_All.Count - 1;
                                // State 1 keeps the cursor on the last bar; state 3 shifts it by
                                // the change in bar count when changeView shrinks the data; state
                                // 2 keeps the index as it was.
                                switch (iOldState)
                                {
                                    case 1: 
                                        this.m_mainCtrl.ShowIdx = this.m_mainCtrl.TC_DataList_All.Count - 1;
                                        break;
                                    case 3:
                                        if (TotalCount > TotalCount2)
                                            this.m_mainCtrl.ShowIdx = this.m_mainCtrl.TC_ViewBarIndex + this.m_mainCtrl.TC_ViewBarCount + (TotalCount2 - TotalCount);
                                        break;
                                }
                                // Whatever the state, the cursor is then clamped into the visible
                                // window from TC_ViewBarIndex to TC_ViewBarIndex + TC_ViewBarCount
                                // - 1.
                                if (this.m_mainCtrl.ShowIdx < this.m_mainCtrl.TC_ViewBarIndex)
                                    this.m_mainCtrl.ShowIdx = this.m_mainCtrl.TC_ViewBarIndex;
                                else if (this.m_mainCtrl.ShowIdx > this.m_mainCtrl.TC_ViewBarIndex + this.m_mainCtrl.TC_ViewBarCount - 1)
                                    this.m_mainCtrl.ShowIdx = this.m_mainCtrl.TC_ViewBarIndex + this.m_mainCtrl.TC_ViewBarCount - 1;
                                // bDoLeft is false only when the cursor sits on the last visible
                                // bar, so in that case the follow-up KeyLeft is skipped.
                                bool bDoLeft = true;
                                if (this.m_mainCtrl.ShowIdx >= 0)
                                {
                                    if (this.m_mainCtrl.ShowIdx >= this.m_mainCtrl.TC_ViewBarIndex + this.m_mainCtrl.TC_ViewBarCount - 1)
                                        bDoLeft = false;
                                }
                                this.m_mainCtrl.TC_ShowInfo(this.m_mainCtrl.ShowIdx);
                                this.m_mainCtrl.UpdateCrossH();
                                // KeyRight and then KeyLeft are queued at ContextIdle, after the
                                // zoom has been laid out, with KeyLeft queued from inside the
                                // KeyRight item so it runs after it.
                                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                                    try
                                    {
                                        this.m_mainCtrl.KeyRight();
                                        if (bDoLeft == true)
                                        {
                                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                                                try
                                                {
                                                    this.m_mainCtrl.KeyLeft();
                                                }
                                                catch (Exception e)
                                                {
                                                    Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                                                }
                                            }));
                                        }

                                    }
                                    catch (Exception e)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                                    }
                                }));
                            }
                        }                        
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                    }
                })).Wait();

                // Waits 33 ms between batches so further input can build up in the queue and be
                // merged.
                System.Threading.Thread.Sleep(33);
            }
        }

        /// <summary>
        /// 改變顯示區間
        /// </summary>
        /// <param name="views"></param>
        public void changeView(int views)
        {
            // The total includes TC_KbarOffset, so the scroll range covers the offset bars as well
            // as the loaded ones.
            int itotal = m_mainCtrl.TC_DataList_All.Count + m_mainCtrl.TC_KbarOffset;
            setScroll(views, itotal);
            if (m_shift < 0)
                m_shift = 0;
            // Restores the previous position, since setScroll resets Value to 0 whenever the
            // viewport size changes; isChangeFromMessage is not raised, so this can queue a
            // redraw.
            scrollbar.Value = m_shift;
            // The slider gets the requested count only when the controller shows fewer bars than
            // its view count; otherwise it gets m_views as capped by setScroll.
            if (m_mainCtrl.TC_ViewsCount > m_mainCtrl.TC_ViewBarCount)
                m_mainCtrl.TC_SetSlider(m_shift, views);
            else
                m_mainCtrl.TC_SetSlider(m_shift, m_views);
        }

        /// <summary>
        /// resetValue
        /// </summary>
        public void resetValue()
        {
            // Returns to position 0 without queuing a redraw and restores the controller's default
            // view count.
            m_shift = 0;
            isChangeFromMessage = true;
            scrollbar.Value = 0;
            isChangeFromMessage = false;
            m_views = m_mainCtrl.TC_defaultViews;
        }

        /// <summary>
        /// Handles the topics registered in setMainControl, matched by comparing Group with the
        /// controller's topic names; errors are logged, not rethrown.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, object Group)
        {
            string group = Group as string;
            try
            {
                if (group == m_mainCtrl.TC_ZoomIn)
                {
                    // Data messages have the form "DataCount:<total>:<views>"; any other part
                    // count is ignored.
                    string str = MsgData.ToString();
                    if (str.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        string[] temp = str.Split(':');
                        if (temp.Length != 3)
                            return;
                        int itotal = Int32.Parse(temp[1]);
                        m_views = Int32.Parse(temp[2]);
                        if (itotal == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        // The range uses the loaded bar count without TC_KbarOffset, e.g. 450 bars
                        // with 100 views gives Maximum 350.
                        int icount = m_mainCtrl.TC_DataList_All.Count;
                        if (icount > m_views)
                        {
                            scrollbar.Maximum = icount - m_views;
                            scrollbar.ViewportSize = m_views;
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                            scrollbar.ViewportSize = icount;
                        }
                        if (m_views < this.scrollbar.Maximum / 40)
                            this.scrollbar.Track.ViewportSize = (double)(this.scrollbar.Maximum / 40.0);
                        // The ScrollBar coerces Value into its range, so a total of 500 with 100
                        // views asks for 400 and gets 350 in the example above; m_shift takes the
                        // coerced value.
                        scrollbar.Value = itotal - m_views;
                        m_shift = (int)scrollbar.Value;
                        if (m_shift < 0)
                            m_shift = 0;
                        isChangeFromMessage = false;
                        drawTech();
                    }
                }

                else if (group == m_mainCtrl.TC_ChangeSlider)
                {
                    string str = MsgData.ToString();
                    if (str.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        string[] temp = str.Split(':');
                        // Here TC_KbarOffset is added to the total before setScroll, and a total
                        // of zero leaves the bar unchanged.
                        int itotal = Int32.Parse(temp[1]) + m_mainCtrl.TC_KbarOffset;
                        int views = Int32.Parse(temp[2]);
                        if (itotal == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        setScroll(views, itotal);
                        isChangeFromMessage = false;
                    }
                }
                else if (group == m_mainCtrl.TC_StatusChange)
                {
                    string str = MsgData.ToString();
                    if (str.StartsWith("Command"))
                    {
                        resetValue();
                    }
                    else if (str.StartsWith("ChangMins"))
                    {
                        m_shift = 0;
                        isChangeFromMessage = true;
                        scrollbar.Value = 0;
                        isChangeFromMessage = false;
                    }
                    else if (str.StartsWith("FinishRecoverData"))
                    {
                        // The finished recovery frees the guard, and the end-of-query command is
                        // sent to the controller's group.
                        isRecovering = false;
                        //補齊完再進行補完更前面資料的動作
                        Func.SendMessage(this, Define.MessageType.COMMAND, m_mainCtrl.TC_EndQueryKData, m_mainCtrl.TC_GroupName);
                        Func.SystemLogger(Define.LogStatus.INFO, this, "FinishRecoverData");
                    }
                }
                else if (group == "TopicForKBarSetting")
                {
                    // Recomputes only Maximum, from the current bar count plus offset and m_views,
                    // and leaves Value and ViewportSize as they are.
                    int itotal = m_mainCtrl.TC_DataList_All.Count + m_mainCtrl.TC_KbarOffset;
                    if (scrollbar.Maximum != itotal - m_views)
                    {
                        if (itotal > m_views)
                            scrollbar.Maximum = itotal - m_views;
                        else
                            scrollbar.Maximum = 0;
                        
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
            }
        }

        /// <summary>
        /// 設定Max, Min 
        /// </summary>
        /// <param name="views"></param>
        /// <param name="itotal"></param>
        private void setScroll(int views, int itotal)
        {
            
            // The viewport is min(views, total), and a viewport change resets Value to 0, e.g. 100
            // views over 60 bars gives a viewport of 60 and Maximum 0.
            if (scrollbar.ViewportSize != views)
            {
                if (itotal > views)
                    scrollbar.ViewportSize = views;
                else
                    scrollbar.ViewportSize = itotal;
                scrollbar.Value = 0;
            }
            if (scrollbar.Maximum != itotal - views)
            {
                // With more bars than views, Maximum is total minus views, e.g. 1000 and 100 give
                // 900, and the cursor is moved up to at least the first visible bar.
                if (itotal > views)
                {
                    scrollbar.Maximum = itotal - views;
                    if (m_mainCtrl.ShowIdx < m_mainCtrl.TC_ViewBarIndex)
                        m_mainCtrl.ShowIdx = m_mainCtrl.TC_ViewBarIndex;
                }
                else
                {
                    scrollbar.Maximum = 0;
                }
                
            }
            m_views = (int)scrollbar.ViewportSize;
            // The thumb-size floor from the size handler is applied only while the control is
            // visible.
            if (!this.IsVisible)
                return;

            if(m_views < this.scrollbar.Maximum / 40)
                this.scrollbar.Track.ViewportSize = (double)(this.scrollbar.Maximum / 40.0);
        }

        /// <summary>
        /// 移動 ScrollBar 設定顯示視窗
        /// </summary>
        private void drawTech()
        {
            // Turns the scroll position into the slider offset and redraws; the info panel follows
            // the mouse column unless TC_DrawLineType is above 0.
            m_shift = (int)scrollbar.Value;
            if (m_shift < 0)
                m_shift = 0;
            m_mainCtrl.TC_SetSlider(m_shift, m_mainCtrl.TC_ViewsCount);
            if (m_mainCtrl.TC_DrawLineType <= 0)
                m_mainCtrl.TC_ShowInfo(m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_MouseIndex - 1);
        }

        private void scrollbar_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Cursors.None marks a drag in progress, which scrollbar_ValueChanged checks before
            // updating btn_first.
            this.Cursor = Cursors.None;
            scrollbar.Track.Thumb.Style = thumbDrag;
        }

        private void scrollbar_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            scrollbar.Track.Thumb.Style = thumbNormal;
            // btn_first is shown only when the bar is away from position 0, updated once the drag
            // ends.
            if (scrollbar.Value == 0)
                btn_first.Visibility = System.Windows.Visibility.Hidden;
            else
                btn_first.Visibility = System.Windows.Visibility.Visible;
        }

        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.Cursor != Cursors.None)
            {
                if (e.NewValue == 0)
                    btn_first.Visibility = System.Windows.Visibility.Hidden;
                else
                    btn_first.Visibility = System.Windows.Visibility.Visible;
            }

            // Only user-driven changes queue a redraw code 0 and may request more history.
            if (!isChangeFromMessage)
            {
                m_mainCtrl.TC_KeyRL.Add(0);

                // A request is sent when the visible window reaches the end of the range, e.g.
                // Maximum 900 with 100 views triggers at 800, and only when no request is pending,
                // TC_TimeType is below 5 and data exists.
                if (!isRecovering && scrollbar.Maximum > 0 && !m_mainCtrl.TC_IsExtendDataRecovering && m_mainCtrl.TC_TimeType < 5 && e.NewValue + m_views >= scrollbar.Maximum && m_mainCtrl.TC_DataList_All.Count > 0)
                {
                    isRecovering = true;                    
                    Func.SendMessage(this, Define.MessageType.COMMAND, m_mainCtrl.TC_StartQueryKData, m_mainCtrl.TC_GroupName);
                    // The start date comes from a clone of the first bar, used only when its date
                    // and time pass the range checks, converted by the statically imported
                    // UtcToLocal and back to UTC, and capped at m_dtLastFirst.
                    ValleTix.Controller.KData d = m_mainCtrl.TC_DataList_All[0].Clone();
                    if (d.utcDate > 19110101 && d.utcDate < 21001231 && d.utcTime >= 0 && d.utcTime < 240000)
                    {
                        DateTime firstDate = UtcToLocal(d.utcDate, d.utcTime);
                        firstDate = firstDate.ToUniversalTime();

                        if (firstDate > m_mainCtrl.m_dtLastFirst)
                        {
                            firstDate = m_mainCtrl.m_dtLastFirst;
                        }
                        // TC_TimeType 4 passes 5 to ExtendRecoverData and the other accepted types
                        // pass 365.
                        if (m_mainCtrl.TC_TimeType == 4) //如果5FQuery結束
                        {                            
                            m_mainCtrl.ExtendRecoverData(firstDate, 5);
                        }
                        else
                        {
                            m_mainCtrl.ExtendRecoverData(firstDate, 365);
                        }
                    }
                }
            }
        }

        private void btn_left_Click(object sender, RoutedEventArgs e)
        {
            // While the bar can still move left, the click behaves like the Left key; at the end
            // of the range it does nothing unless Maximum is 0.
            if (scrollbar.Maximum > scrollbar.Value)
            {
                m_mainCtrl.TC_KeyRL.Add(1);
            }
            else
            {
                // With Maximum 0 all bars fit and the scroll bar cannot move, so the click itself
                // is what requests more history, with the same checks and date capping as
                // scrollbar_ValueChanged.
                if (!isRecovering && scrollbar.Maximum == 0 && !m_mainCtrl.TC_IsExtendDataRecovering && m_mainCtrl.TC_TimeType < 5 && m_mainCtrl.TC_DataList_All.Count > 0)
                {
                    isRecovering = true;
                    Func.SendMessage(this, Define.MessageType.COMMAND, m_mainCtrl.TC_StartQueryKData, m_mainCtrl.TC_GroupName);
                    ValleTix.Controller.KData d = m_mainCtrl.TC_DataList_All[0].Clone();
                    if (d.utcDate > 19110101 && d.utcDate < 21001231 && d.utcTime >= 0 && d.utcTime < 240000)
                    {
                        DateTime firstDate = UtcToLocal(d.utcDate, d.utcTime);
                        firstDate = firstDate.ToUniversalTime();

                        if (firstDate > m_mainCtrl.m_dtLastFirst)
                        {
                            firstDate = m_mainCtrl.m_dtLastFirst;
                        }
                        if (m_mainCtrl.TC_TimeType == 4) //如果5FQuery結束
                        {
                            m_mainCtrl.ExtendRecoverData(firstDate, 5);
                        }
                        else
                        {
                            m_mainCtrl.ExtendRecoverData(firstDate, 365);
                        }
                    }
                }
            }
        }

        private void btn_right_Click(object sender, RoutedEventArgs e)
        {
            // Queues a right step only while the bar is above position 0.
            if (scrollbar.Value > 0)
            {
                m_mainCtrl.TC_KeyRL.Add(-1);
            }
        }

        private void btn_first_Click(object sender, RoutedEventArgs e)
        {
            // Jumps to position 0 as a user change, so scrollbar_ValueChanged queues a redraw and
            // hides this button.
            scrollbar.Value = 0;
        }
    }
}
