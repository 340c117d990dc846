/*
 * Drives a chart's horizontal scrollbar and routes its keys, buttons and value changes through the
 * controller's TC_KeyRL queue as integer commands. setMainControl binds colors, registers the
 * message groups that OnFrameworkMessageEx handles, and starts a worker thread running
 * changeScrollView. That thread takes commands, keeps only the last one of a burst and runs it on
 * the UI thread: 0 redraws from the scrollbar position, 1 and -1 step the shown bar left or right,
 * and any other value changes how many bars are in view. Controller messages reset the scroll
 * range and position, and isChangeFromMessage keeps those programmatic changes from queueing
 * redraws. TC_Clear unregisters everything and ends the worker.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace MelneTec
{
    /// <summary>
    /// ScrollCtrl.xaml 的互動邏輯
    /// </summary>
    public partial class ScrollCtrl : UserControl
    {
        /// <summary>
        /// Set by setMainControl and cleared by TC_Clear; the worker loop runs only while it is not
        /// null.
        /// </summary>
        ValleTix.Controller.MultiMainControl m_mainCtrl;
        /// <summary>
        /// Number of bars in view. It is replaced by the controller default in setMainControl and
        /// resetValue, and by the scrollbar viewport in setScroll.
        /// </summary>
        public int m_views = 100;
        /// <summary>
        /// The scroll offset last passed to TC_SetSlider, taken from the scrollbar value and never
        /// negative.
        /// </summary>
        public int m_shift = 0;
        /// <summary>
        /// Set around Value changes made by this code so that scrollbar_ValueChanged does not queue
        /// another redraw for them.
        /// </summary>
        bool isChangeFromMessage = false;
        bool isRecovering = false;
        /// <summary>
        /// Static, so shared by every ScrollCtrl. The first setMainControl copies the thumb's
        /// current style into both, and TC_Clear resets them to null.
        /// </summary>
        static Style thumbNormal = null;
        static Style thumbDrag = null;

        public ScrollCtrl()
        {
            InitializeComponent();
            this.scrollbar.PreviewKeyDown += new KeyEventHandler(scrollbar_PreviewKeyDown);            
            this.SizeChanged += new SizeChangedEventHandler(ScrollCtrl_SizeChanged);
        }

        private void ScrollCtrl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Keeps the track's viewport at no less than one fortieth of the scroll range so the
            // thumb stays large enough to grab. For example, Maximum 8000 with 100 views sets a
            // Track viewport of 200.
            if (m_views < this.scrollbar.Maximum / 40)
            {
                this.scrollbar.Track.ViewportSize = this.scrollbar.Maximum / 40;
            }
        }

        void scrollbar_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                // Left queues 1 and Right queues -1, and marking the key handled stops the
                // scrollbar from scrolling on its own.
                m_mainCtrl.TC_KeyRL.Add(1);
                e.Handled = true;
            }
            else if (e.Key == Key.Right)
            {
                m_mainCtrl.TC_KeyRL.Add(-1);
                e.Handled = true;
            }
        }

        private void SystemLogger(I4Framework.Define.LogStatus status, object owner, params string[] args)
        {
            // Joins the parts with no separator before logging.
            I4Framework.Func.SystemLogger(status, owner, string.Join("", args));
        }

        public void setMainControl(object mainCtrl)
        {
            try
            {                
                // If the object is not a MultiMainControl, the cast yields null and the next line
                // throws. The exception is then logged and no worker thread is started.
                m_mainCtrl = mainCtrl as ValleTix.Controller.MultiMainControl;
                m_mainCtrl.TC_SetGlobalBinding(this, Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground);
                m_mainCtrl.TC_SetGlobalBinding(btn_left, Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground);
                m_mainCtrl.TC_SetGlobalBinding(scrollbar, Control.BackgroundProperty, ValleTix.Components.GlobalSettingKey.ChartBackground);

                m_views = m_mainCtrl.TC_defaultViews;
                // These four groups are exactly the ones that OnFrameworkMessageEx branches on.
                I4Framework.Func.RegisterMessage(this, m_mainCtrl.TC_ChangeSlider);
                I4Framework.Func.RegisterMessage(this, m_mainCtrl.TC_ZoomIn);
                I4Framework.Func.RegisterMessage(this, m_mainCtrl.TC_StatusChange);
                I4Framework.Func.RegisterMessage(this, "TopicForKBarSetting");

                if (thumbNormal == null)
                {
                    thumbNormal = scrollbar.Track.Thumb.Style;
                }
                if (thumbDrag == null)
                {
                    thumbDrag = scrollbar.Track.Thumb.Style;
                }

                // The first-bar button starts hidden and is shown once the scrollbar moves off 0.
                btn_first.Visibility = Visibility.Collapsed;
                // This background thread consumes the key queue until TC_Clear releases the controller.
                Thread t1 = new Thread(new ThreadStart(changeScrollView)) { IsBackground = true };
                t1.Start();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        public void TC_Clear()
        {
            // Clearing m_mainCtrl makes the worker loop stop at its next null check, and the
            // static thumb styles are reset for the next setup.
            I4Framework.Func.UnRegisterMessage(this, m_mainCtrl.TC_ChangeSlider);
            I4Framework.Func.UnRegisterMessage(this, m_mainCtrl.TC_ZoomIn);
            I4Framework.Func.UnRegisterMessage(this, m_mainCtrl.TC_StatusChange);
            I4Framework.Func.UnRegisterMessage(this, "TopicForKBarSetting");
            this.scrollbar.PreviewKeyDown -= new KeyEventHandler(scrollbar_PreviewKeyDown);
            this.scrollbar.ValueChanged -= new RoutedPropertyChangedEventHandler<double>(scrollbar_ValueChanged);            
            m_mainCtrl = null;
            thumbNormal = null;
            thumbDrag = null;
        }

        private void changeScrollView()
        {
            while (m_mainCtrl != null)
            {
                int value = 0;
                try
                {
                    // The do-while drains the queue and keeps only the last value taken, so a
                    // burst of events collapses into one action; for example, a queue of 1, 1, 0
                    // runs just 0.
                    do
                    {
                        value = m_mainCtrl.TC_KeyRL.Take();
                    }
                    while (m_mainCtrl.TC_KeyRL.Count > 0);
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
                }
                // TC_Clear may have run on the UI thread while this thread was taking commands, so
                // the controller is checked again before touching the UI.
                if (m_mainCtrl == null)
                    break;
                // The action runs on the UI thread at Send priority, and Wait blocks the worker
                // until it finishes. Actions therefore never overlap, and the captured value stays
                // fixed.
                this.Dispatcher.BeginInvoke(
                    System.Windows.Threading.DispatcherPriority.Send,
                    new ThreadStart(
                    delegate()
                    {
                        try
                        {
                            #region 移動
                            if (value == 0)
                            {
                                drawTech();
                            }
                            else if (value == 1)//left
                            {
                                // Stepping happens only when TC_DrawLineType equals -1 and there
                                // is data.
                                if ((int)m_mainCtrl.TC_DrawLineType == -1)
                                {
                                    if (m_mainCtrl.TC_DataList_All.Count > 0)
                                    {
                                        // Left moves the shown bar one back, floored at 0, and
                                        // raises the scrollbar value by one. That change is not
                                        // flagged, so scrollbar_ValueChanged queues a 0 and a
                                        // later redraw follows.
                                        m_mainCtrl.ShowIdx -= 1;
                                        if (m_mainCtrl.ShowIdx < 0)
                                        {
                                            m_mainCtrl.ShowIdx = 0;
                                        }                                        
                                        m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx);
                                        scrollbar.Value += value;
                                        drawTech();
                                        m_mainCtrl.UpdateCrossH();
                                    }
                                }
                            }
                            else if (value == -1)//right
                            {
                                if ((int)m_mainCtrl.TC_DrawLineType == -1)
                                {
                                    if (m_mainCtrl.TC_DataList_All.Count > 0)
                                    {
                                        // Right lowers the scrollbar value only while it is above
                                        // 0 and flags the change so no extra redraw is queued. It
                                        // then advances the shown bar, up to the last index, Count
                                        // - 1.
                                        isChangeFromMessage = true;
                                        int max = m_mainCtrl.TC_DataList_All.Count - 1;
                                        if (scrollbar.Value > 0)
                                        {
                                            scrollbar.Value += value;
                                        }
                                        isChangeFromMessage = false;
                                        if (m_mainCtrl.ShowIdx < max)
                                        {
                                            // The pre-increment shows info for the index after
                                            // it is advanced.
                                            m_mainCtrl.TC_ShowInfo(++m_mainCtrl.ShowIdx);
                                        }
                                        else
                                        {
                                            m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx);
                                        }                                        
                                        drawTech();
                                        m_mainCtrl.UpdateCrossH();                                        
                                    }
                                }
                            }
                            else
                            {
                                // Other values change the view count, starting from TC_ViewsCount
                                // when it exceeds TC_ViewBarCount. The result is floored at 20 and
                                // applied only below 601. For example, 100 views plus 30 gives
                                // 130, 100 minus 90 gives 20, and 100 plus 550 is ignored.
                                int newViews = m_views + value;
                                if (m_mainCtrl.TC_ViewsCount > m_mainCtrl.TC_ViewBarCount)
                                {
                                    newViews = m_mainCtrl.TC_ViewsCount + value;
                                }
                                if (newViews <= 20)
                                {
                                    newViews = 20;
                                }
                                if (newViews < 601)
                                {
                                    int mode = 0, oldMax = m_mainCtrl.TC_DataList_All.Count - 1, oldShow = m_mainCtrl.ShowIdx, oldEnd = m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_ViewBarCount;
                                    // The shown bar's position is recorded before changeView: mode
                                    // 1 when it is on or past the last bar, mode 2 when the
                                    // visible range runs past the last bar, and mode 3 otherwise.
                                    if (oldShow >= oldMax)
                                    {
                                        mode = 1;
                                    }
                                    else if (oldEnd > oldMax)
                                    {
                                        mode = 2;
                                    }
                                    else
                                    {
                                        mode = 3;
                                    }
                                    changeView(newViews);
                                    int newMax = m_mainCtrl.TC_DataList_All.Count - 1;
                                    // Mode 1 keeps the last bar shown. Mode 3 moves the shown bar
                                    // to the visible end, shifted back by however many items the
                                    // list lost. Mode 2 leaves it as it is.
                                    switch (mode)
                                    {
                                        case 1:
                                            m_mainCtrl.ShowIdx = m_mainCtrl.TC_DataList_All.Count - 1;
                                            break;
                                        case 3:
                                            if (oldMax > newMax)
                                            {
                                                m_mainCtrl.ShowIdx = (m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_ViewBarCount) + (newMax - oldMax);
                                            }
                                            break;
                                    }
                                    // The shown bar is then clamped into the visible range. For
                                    // example, TC_ViewBarIndex 50 and TC_ViewBarCount 100 allow 50
                                    // to 149, so 160 becomes 149.
                                    if (m_mainCtrl.ShowIdx < m_mainCtrl.TC_ViewBarIndex)
                                    {
                                        m_mainCtrl.ShowIdx = m_mainCtrl.TC_ViewBarIndex;
                                    }
                                    else if (m_mainCtrl.ShowIdx > (m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_ViewBarCount - 1))
                                    {
                                        m_mainCtrl.ShowIdx = (m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_ViewBarCount - 1);
                                    }
                                    m_mainCtrl.TC_ShowInfo(m_mainCtrl.ShowIdx);
                                    m_mainCtrl.UpdateCrossH();
                                }
                            }
                            #endregion
                        }
                        catch (Exception ex1)
                        {
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex1.StackTrace);
                        }
                    }
                )).Wait();
                // Sleeping 33 ms after each action holds the worker to at most about thirty
                // actions a second.
                Thread.Sleep(33);
            }
        }

        public void changeView(int views)
        {
            // The scroll range counts the data list plus TC_KbarOffset.
            int allc = m_mainCtrl.TC_DataList_All.Count + m_mainCtrl.TC_KbarOffset;            
            setScroll(views, allc);

            if (m_shift < 0)
            {
                m_shift = 0; 
            }
            // setScroll may have reset the value to 0, so the previous offset is restored here. If
            // this changes the value, the change is not flagged, so scrollbar_ValueChanged queues
            // a redraw.
            scrollbar.Value = m_shift;
            // When TC_ViewsCount exceeds TC_ViewBarCount, the requested count goes to the slider.
            // Otherwise m_views goes, which setScroll has already set to the viewport size.
            if (m_mainCtrl.TC_ViewsCount > m_mainCtrl.TC_ViewBarCount)
            {
                m_mainCtrl.TC_SetSlider(m_shift, views);
            }
            else
            {
                m_mainCtrl.TC_SetSlider(m_shift, m_views);
            }
        }

        public void resetValue()
        {
            m_shift = 0;
            // The flag keeps this reset from queueing a redraw.
            isChangeFromMessage = true;
            scrollbar.Value = 0;
            isChangeFromMessage = false;
            m_views = m_mainCtrl.TC_defaultViews;
        }

        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            string group = Group as string;
            try
            {
                if (group == m_mainCtrl.TC_ZoomIn)
                {
                    string msg = MsgData.ToString();
                    // Zoom messages have the form DataCount, colon, a count, colon, a view count,
                    // and any other number of parts is ignored. For example, with 1000 bars,
                    // DataCount:700:100 sets Maximum 900, viewport 100 and value 600, then
                    // redraws.
                    if (msg.StartsWith("DataCount"))//放大
                    {
                        isChangeFromMessage = true;
                        string[] arr = msg.Split(':');
                        if (arr.Length != 3)
                        {
                            return;
                        }
                        int allc = int.Parse(arr[1]);
                        m_views = int.Parse(arr[2]);
                        if (allc == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        // The range here comes from the data list alone, without TC_KbarOffset. A
                        // list no longer than the view count gets Maximum 0 and a viewport
                        // covering the whole list.
                        int totalc = m_mainCtrl.TC_DataList_All.Count;                        
                        if (totalc > m_views)
                        {
                            scrollbar.Maximum = totalc - m_views;
                            scrollbar.ViewportSize = m_views;                            
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                            scrollbar.ViewportSize = totalc;
                        }
                        if (m_views < scrollbar.Maximum / 40)
                        {
                            scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
                        }
                        // WPF coerces Value into the Minimum to Maximum range, and m_shift copies
                        // the result, floored at 0.
                        scrollbar.Value = allc - m_views;
                        m_shift = (int)scrollbar.Value;
                        if (m_shift < 0)
                        {
                            m_shift = 0;
                        }
                        isChangeFromMessage = false;
                        drawTech();
                    }
                }
                else if (group == m_mainCtrl.TC_ChangeSlider)
                {
                    string msg = MsgData.ToString();
                    if (msg.StartsWith("DataCount"))
                    {
                        isChangeFromMessage = true;
                        string[] arr = msg.Split(':');
                        // Slider messages use the same DataCount format, with TC_KbarOffset added
                        // to the count before setScroll; a total of 0 leaves the scrollbar alone.
                        int allc = int.Parse(arr[1]) + m_mainCtrl.TC_KbarOffset;
                        int cviews = int.Parse(arr[2]);
                        if (allc == 0)
                        {
                            isChangeFromMessage = false;
                            return;
                        }
                        setScroll(cviews, allc);
                        isChangeFromMessage = false;
                    }
                }
                else if (group == m_mainCtrl.TC_StatusChange)
                {
                    string msg = MsgData.ToString();
                    // Command restores the default view through resetValue, while ChangMins only
                    // returns the offset and value to 0 and keeps m_views.
                    if (msg.StartsWith("Command"))
                    {
                        resetValue();
                    }
                    else if (msg.StartsWith("ChangMins"))
                    {
                        m_shift = 0;
                        isChangeFromMessage = true;
                        scrollbar.Value = 0;
                        isChangeFromMessage = false;                        
                    }
                    else if (msg.StartsWith("FinishRecoverData"))
                    {
                        // FinishRecoverData clears the recovering flag, sends TC_EndQueryKData as
                        // a command to the controller's TC_GroupName group and logs the event.
                        isRecovering = false;
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, m_mainCtrl.TC_EndQueryKData, m_mainCtrl.TC_GroupName);
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Comm, this, "FinishRecoverData");
                    }
                }
                else if (group == "TopicForKBarSetting")
                {
                    // The KBar setting topic only updates Maximum from the list plus TC_KbarOffset
                    // and leaves the value and viewport as they are.
                    int kc = m_mainCtrl.TC_DataList_All.Count + m_mainCtrl.TC_KbarOffset;
                    if (scrollbar.Maximum != (kc - m_views))
                    {
                        if (kc > m_views)
                        {
                            scrollbar.Maximum = kc - m_views;
                        }
                        else
                        {
                            scrollbar.Maximum = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.StackTrace);
            }
        }

        private void setScroll(int views, int itotal)
        {            
            // A different view count sets the viewport to the smaller of views and the total, and
            // returns the value to 0.
            if (scrollbar.ViewportSize != views)
            {                
                if (itotal > views)
                {
                    scrollbar.ViewportSize = views;
                }
                else
                {
                    scrollbar.ViewportSize = itotal;
                }
                scrollbar.Value = 0;
            }

            // A changed range sets Maximum to the total minus views, or to 0 when everything fits,
            // and pulls a shown bar that sits before TC_ViewBarIndex up to it. For example, views
            // 130 and total 80 give viewport 80, Maximum 0 and m_views 80.
            if (scrollbar.Maximum != (itotal - views))
            {
                if (itotal > views)
                {
                    scrollbar.Maximum = itotal - views;
                    if (m_mainCtrl.ShowIdx < m_mainCtrl.TC_ViewBarIndex)
                    {
                        m_mainCtrl.ShowIdx = m_mainCtrl.TC_ViewBarIndex;
                    }
                }
                else
                {
                    scrollbar.Maximum = 0;
                }
            }
            m_views = (int)scrollbar.ViewportSize;

            // While the control is hidden, the thumb-size floor is skipped and left to
            // ScrollCtrl_SizeChanged or a later call.
            if (this.IsVisible == false)
            {
                return;
            }

            if (m_views < scrollbar.Maximum / 40)
            {
                scrollbar.Track.ViewportSize = scrollbar.Maximum / 40;
            }
        }

        private void drawTech()
        {
            // The offset is the scrollbar value truncated to an int and floored at 0, and the
            // slider is set with the controller's current view count.
            m_shift = (int)scrollbar.Value;
            if (m_shift < 0)
            {
                m_shift = 0;
            }
            m_mainCtrl.TC_SetSlider(m_shift, m_mainCtrl.TC_ViewsCount);
            // When TC_DrawLineType is 0 or below, info is shown for the bar under TC_MouseIndex,
            // counted from TC_ViewBarIndex with one subtracted.
            if ((int)m_mainCtrl.TC_DrawLineType <= 0)
            {                
                m_mainCtrl.TC_ShowInfo(m_mainCtrl.TC_ViewBarIndex + m_mainCtrl.TC_MouseIndex - 1);
            }
        }

        private void scrollbar_DragStarted(object sender, DragStartedEventArgs e)
        {
            // A drag hides the cursor, and scrollbar_ValueChanged reads that as a drag in
            // progress.
            this.Cursor = Cursors.None;
            scrollbar.Track.Thumb.Style = thumbDrag;
        }

        private void scrollbar_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            this.Cursor = Cursors.Arrow;
            scrollbar.Track.Thumb.Style = thumbNormal;
            // btn_first visibility is settled once at the end of a drag: hidden at 0 and shown
            // anywhere else.
            if (scrollbar.Value == 0)
            {
                btn_first.Visibility = Visibility.Collapsed;
            }
            else
            {
                btn_first.Visibility = Visibility.Visible;
            }
        }

        private void scrollbar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Outside drags, the first-bar button follows the new value right away, and every
            // unflagged change queues a 0 so the worker redraws.
            if (this.Cursor != Cursors.None)
            {
                if (e.NewValue == 0)
                {
                    btn_first.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btn_first.Visibility = Visibility.Visible;
                }
            }
            if (isChangeFromMessage == false)
            {
                m_mainCtrl.TC_KeyRL.Add(0);
            }            
        }

        private void btn_left_Click(object sender, RoutedEventArgs e)
        {
            // Left is queued only while the value is below Maximum, and right only while it is
            // above 0, so the buttons do nothing at the ends.
            if (scrollbar.Maximum > scrollbar.Value)
            {
                m_mainCtrl.TC_KeyRL.Add(1);
            }
        }

        private void btn_right_Click(object sender, RoutedEventArgs e)
        {
            if (scrollbar.Value > 0)
            {
                m_mainCtrl.TC_KeyRL.Add(-1);
            }
        }

        private void btn_first_Click(object sender, RoutedEventArgs e)
        {
            // Moving to 0 goes through scrollbar_ValueChanged, which hides this button and queues
            // a redraw.
            scrollbar.Value = 0;
        }        
    }
}
