/*
 * Implements a chart pane whose left-button behaviour depends on the active line command. In zoom
 * mode the user drags a translucent rectangle to zoom into a range of bars; in drawing mode a left
 * click registers the pane with the line-drawing controller. TC_LineCommand switches between three
 * handler sets, tracked by itype, adding and removing mouse subscriptions so each mode has its own
 * handlers attached. A zoom drag starts on left button down and redraws viewRect on each move. It
 * finishes either on button up or when the framework delivers the change-range message, and both
 * paths turn pixel X positions into bar indices for TC_ZoomView.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

using I4Framework;
using static I4Framework.Define;


namespace ValleTix.Components.Base
{
    public class Foundation : BaseControl
    {
        /// <summary>
        /// Which handler set is attached: 0 none yet, 1 zoom drag, 2 no left-button handling, 3
        /// drawing. TC_LineCommand returns early when asked for the set already in place, which
        /// keeps += from attaching a handler twice.
        /// </summary>
        private int itype = 0;
        
        /// <summary>
        /// True while the drawing handlers (Foundation_MouseLeftButtonDown and
        /// Foundation_MouseMove) are attached, so TC_LineCommand knows which set to detach.
        /// </summary>
        private bool isDraw = false;

        //for draw mouse rectangle catch
        private Rectangle viewRect;
        /// <summary>
        /// Drag anchor and latest pointer position, relative to this control; their X values
        /// divided by BarWidth give the bar indices sent to TC_ZoomView.
        /// </summary>
        private Point startPoint;
        private Point endPoint;

        public Foundation()
            : base()
        {
            // The view range starts inverted, with max at the smallest double and min at the
            // largest, matching the empty-range values TC_ClearView writes into the scale.
            TC_viewMax = Double.MinValue;
            TC_viewMin = Double.MaxValue;

            viewRect = new Rectangle();
            viewRect.Stroke = Brushes.Silver;
            viewRect.Fill = Brushes.Gray;
            viewRect.Opacity = 0.6;
            viewRect.StrokeThickness = 1;
        }

        public override void TC_SetTechData(bool refreshData)
        {
        }

        public override void TC_DrawTech()
        {
            // Only a canvas with both dimensions zero is skipped.
            if ((Tech_Canvas.Width == 0) && (Tech_Canvas.Height == 0))
            {
                return;
            }

            // The clip starts ShiftBottom above the canvas origin and is ShiftHeader minus 18
            // taller than the control; ActualHeight 300, ShiftHeader 30 and ShiftBottom 20 give a
            // clip from y -20 with height 312.
            Size size = new Size(ActualWidth, ActualHeight);
            size.Height += TC_mainCtrl.TC_ShiftHeader - 18;

            RectangleGeometry rg = new RectangleGeometry(new Rect(new Point(0, -TC_mainCtrl.TC_ShiftBottom), size));
            Tech_Canvas.Clip = rg;
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            if (TC_drawCtrl == null || TC_mainCtrl == null)
            {
                return;
            }

            // A change-range message closes a zoom drag that is still open, using the endPoint
            // from the last mouse move, and zooms only when start and end fall in different bars.
            if (Group as string == TC_drawCtrl.TC_changeRangeMsgID)
            {
                if (isDragging)
                {
                    isDragging = false;

                    if (TC_drawCtrl.TC_DrawLineType == 0)
                    {
                        MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
                        Tech_Canvas.Children.Remove(viewRect);
                        viewRect.Visibility = Visibility.Hidden;

                        int sIndex = (int)(startPoint.X / BarWidth);
                        int eIndex = (int)(endPoint.X / BarWidth);

                        //If size is 0, it doesn't update mouse line
                        if (sIndex != eIndex)
                        {
                            TC_mainCtrl.TC_ZoomView(sIndex.ToString() + "," + eIndex.ToString());
                        }
                    }
                }
            }
        }

        public override void TC_LineCommand(int lineType)
        {
            // Removing before adding leaves one subscription however often line commands arrive,
            // since delegates to the same method on the same instance compare equal.
            MouseRightButtonUp -= new MouseButtonEventHandler(Foundation_MouseClick);
            MouseRightButtonUp += new MouseButtonEventHandler(Foundation_MouseClick);

            if (lineType != m_DrawLineType)
            {
                m_DrawLineType = TC_drawCtrl.TC_DrawLineType;

                // Zoom mode is lineType 0, or any negative type in normal mode. Drawing handlers
                // are detached (a no-op if absent), zoom handlers attached, and the message
                // registration lets a change-range message finish an open drag.
                if (lineType == 0 || (TC_mainCtrl.TC_isNormalType && lineType < 0))
                {
                    if (itype == 1)
                        return;

                    MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
                    MouseMove -= new MouseEventHandler(Foundation_MouseMove);

                    MouseLeftButtonDown += new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
                    MouseLeftButtonUp += new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);

                    Func.RegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID, false);

                    isDraw = false;
                    itype = 1;
                }
                else if (lineType < 0)
                {
                    if (itype == 2)
                        return;

                    if (isDraw)
                    {
                        MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
                        MouseMove -= new MouseEventHandler(Foundation_MouseMove);

                        isDraw = false;
                        itype = 2;
                    }
                    else
                    {
                        MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
                        MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);

                        if (isDragging)
                        {
                            isDragging = false;

                            MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
                            viewRect.Visibility = Visibility.Hidden;
                            Tech_Canvas.Children.Remove(viewRect);
                        }

                        Func.UnRegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID);
                        itype = 2;
                    }
                }
                else
                {
                    if (itype == 3)
                        return;

                    if (!isDraw)
                    {
                        MouseLeftButtonDown -= new MouseButtonEventHandler(Foundation_MouseLeftButtonDown2);
                        MouseLeftButtonUp -= new MouseButtonEventHandler(Foundation_MouseLeftButtonUp2);
                        MouseMove -= new MouseEventHandler(Foundation_MouseMove2);

                        MouseLeftButtonDown += new MouseButtonEventHandler(Foundation_MouseLeftButtonDown);
                        MouseMove += new MouseEventHandler(Foundation_MouseMove);

                        isDraw = true;
                        itype = 3;
                    }
                }
            }
        }

        private void Foundation_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }

            // A clip is set here only if TC_DrawTech has not set one, and this one uses the full
            // ShiftHeader without subtracting 18.
            if (Tech_Canvas.Clip == null)
            {
                Size size = RenderSize;
                size.Height += TC_mainCtrl.TC_ShiftHeader;

                RectangleGeometry rg = new RectangleGeometry(new Rect(new Point(0, -TC_mainCtrl.TC_ShiftBottom), size));
                Tech_Canvas.Clip = rg;
            }

            // The anchor is taken only when no drag is already running.
            TC_drawCtrl.TC_DrawLineControl = this;

            if (!isDragging)
            {
                startPoint = e.GetPosition(this);
            }
        }

        private void Foundation_MouseClick(object sender, MouseButtonEventArgs e)
        {
            int count = e.ClickCount;
        }

        private void Foundation_MouseLeftButtonDown2(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount > 1)
            {
                return;
            }

            // A drag starts only when none is running, no order drag is in progress and
            // isFoundation is set; the move handler stays attached just for the drag.
            if (!isDragging && !isOrderDrag && isFoundation)
            {
                isDragging = true;

                MouseMove += new MouseEventHandler(Foundation_MouseMove2);

                TC_drawCtrl.TC_DrawLineComponent = this;
                startPoint = e.GetPosition(this);
                Tech_Canvas.Children.Add(viewRect);
            }
        }

        private void Foundation_MouseLeftButtonUp2(object sender, MouseButtonEventArgs e)
        {
            if (isDragging)
            {
                isDragging = false;

                MouseMove -= new MouseEventHandler(Foundation_MouseMove2);
                viewRect.Visibility = Visibility.Hidden;
                Tech_Canvas.Children.Remove(viewRect);

                endPoint = e.GetPosition(this);

                // BarWidth 8 with start X 20 and end X 85 gives indices 2 and 10 and
                // TC_ZoomView("2,10"). A leftward drag inside one bar, such as 35 to 31 with
                // BarWidth 10, still sends "3,3", while a rightward one within a bar sends
                // nothing.
                if (BarWidth > 0)
                {
                    int sIndex = (int)(startPoint.X / BarWidth);
                    int eIndex = (int)(endPoint.X / BarWidth);

                    //If size is 0, it doesn't update mouse line
                    if (sIndex != eIndex || endPoint.X < startPoint.X)
                    {
                        TC_mainCtrl.TC_ZoomView(sIndex.ToString() + "," + eIndex.ToString());
                    }
                }
            }
        }

        private void Foundation_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                endPoint = e.GetPosition(this);
            }
        }

        private void Foundation_MouseMove2(object sender, MouseEventArgs e)
        {
            if (isDragging)
            {
                endPoint = e.GetPosition(this);

                // The box is hidden while resized and shown again after. Its corner takes the
                // smaller of each coordinate pair: start (50,40) and end (20,90) give left 20, top
                // 40, width 30, height 50.
                viewRect.Visibility = Visibility.Hidden;
                viewRect.Width = Math.Abs(endPoint.X - startPoint.X);
                viewRect.Height = Math.Abs(endPoint.Y - startPoint.Y);

                if (endPoint.X >= startPoint.X)
                {
                    Canvas.SetLeft(viewRect, startPoint.X);
                }
                else
                {
                    Canvas.SetLeft(viewRect, endPoint.X);
                }

                if (endPoint.Y >= startPoint.Y)
                {
                    Canvas.SetTop(viewRect, startPoint.Y);
                }
                else
                {
                    Canvas.SetTop(viewRect, endPoint.Y);
                }

                viewRect.Visibility = Visibility.Visible;
            }
        }

        public override void TC_ClearView(bool IscboMins = false)
        {
            // The argument is ignored and false passed on. The row's scale bounds go back to the
            // inverted empty-range values, and clearing the canvas also drops any selection box.
            base.TC_ClearView(false);

            TC_mainCtrl.TC_SetScaleMax(TC_row, Double.MinValue);
            TC_mainCtrl.TC_SetScaleMin(TC_row, Double.MaxValue);

            if (Tech_Canvas != null)
            {
                Tech_Canvas.Children.Clear();
            }
        }

        public override void TC_Close()
        {
            // Both message groups are unregistered before the base closes; viewRect is released
            // last, so no zoom handler may run after this.
            Func.UnRegisterMessage(this, TC_drawCtrl.TC_changeRangeMsgID);
            Func.UnRegisterMessage(this, TC_mainCtrl.TC_GroupName);

            base.TC_Close();

            viewRect = null;
        }
    }
}
