/*
 * Hosts a single UserControl in a custom-templated window that acts either as a fixed-size dialog
 * or as a resizable pop-up, depending on m_isDialog. OnApplyTemplate looks up named template
 * parts, restyles the close button, hides minimize and maximize, and hooks the title bar for
 * dragging. Only for non-dialogs does it show the eight resize thumbs and route them all to
 * Thumb_DragDelta. Resizing changes the hosted control's size, so changeContent must have supplied
 * that control first. m_isDialog is read when the template is applied, so it must be set before
 * that point to take effect.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace MelneTec
{
    /// <summary>
    /// MyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class myWindow : Window
    {
        private UserControl contentUCtrl;
        
        private Thumb thumb_L;
        private Thumb thumb_T;
        private Thumb thumb_B;
        private Thumb thumb_R;
        private Thumb thumb_TL;
        private Thumb thumb_TR;
        private Thumb thumb_BL;
        private Thumb thumb_BR;

        /// <summary>
        /// Dialog mode hides the window on close and keeps it at a fixed size; false makes it a
        /// resizable pop-up that closes outright.
        /// </summary>
        public bool m_isDialog = true;
        
        public myWindow()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Template parts are looked up by name and each one is optional; a missing part is
            // simply left unhooked.
            Button btn_close = this.Template.FindName("I4F_MainWindowClose", this) as Button;
            if (btn_close != null)
            {
                btn_close.Click += new RoutedEventHandler(btn_Exit_Click);
                btn_close.Style = I4Framework.Func.GetResource("RedButton", null) as Style;
                btn_close.Width = 25;
                btn_close.Height = 26;
                btn_close.Content = "X";
                btn_close.FontSize = 12;
                btn_close.FontWeight = FontWeights.Bold;
                btn_close.Margin = new Thickness(0, 0, 0, 0);
            }
            Border bor_title = this.Template.FindName("PART_TITLEBAR", this) as Border;
            if (bor_title != null)
            {
                bor_title.MouseLeftButtonDown += new MouseButtonEventHandler(bor_title_MouseLeftButtonDown);
            }
            Button btn_min = this.GetTemplateChild("I4F_MainWindowMinimize") as Button;
            if (btn_min != null)
            {
                btn_min.Visibility = Visibility.Collapsed;
            }
            Button btn_max = this.GetTemplateChild("I4F_MainWindowMaximize") as Button;
            if (btn_max != null)
            {
                btn_max.Visibility = Visibility.Collapsed;
            }
            // Only non-dialog windows get a minimum size of 512 by 360 and visible resize thumbs.
            // All the thumbs share Thumb_DragDelta, which reads each thumb's Tag to know which
            // edges move.
            if (m_isDialog == false)
            {
                this.MinHeight = 360;
                this.MinWidth = 512;
                thumb_L = this.GetTemplateChild("ResizeLeft") as Thumb;
                thumb_T = this.GetTemplateChild("ResizeTop") as Thumb;
                thumb_R = this.GetTemplateChild("ResizeRight") as Thumb;
                thumb_B = this.GetTemplateChild("ResizeBottom") as Thumb;
                thumb_TL = this.GetTemplateChild("ResizeTopLeft") as Thumb;
                thumb_TR = this.GetTemplateChild("ResizeTopRight") as Thumb;
                thumb_BR = this.GetTemplateChild("ResizeBottomRight") as Thumb;
                thumb_BL = this.GetTemplateChild("ResizeBottomLeft") as Thumb;
                if (thumb_L != null)
                {
                    thumb_L.Visibility = Visibility.Visible;
                    thumb_L.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_T != null)
                {
                    thumb_T.Visibility = Visibility.Visible;
                    thumb_T.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_R != null)
                {
                    thumb_R.Visibility = Visibility.Visible;
                    thumb_R.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_B != null)
                {
                    thumb_B.Visibility = Visibility.Visible;
                    thumb_B.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_TL != null)
                {
                    thumb_TL.Visibility = Visibility.Visible;
                    thumb_TL.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_TR != null)
                {
                    thumb_TR.Visibility = Visibility.Visible;
                    thumb_TR.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_BR != null)
                {
                    thumb_BR.Visibility = Visibility.Visible;
                    thumb_BR.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }
                if (thumb_BL != null)
                {
                    thumb_BL.Visibility = Visibility.Visible;
                    thumb_BL.DragDelta += new DragDeltaEventHandler(Thumb_DragDelta);
                }                
            }
        }

        void bor_title_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single press starts a window drag; a double click closes the window only when it
            // is not a dialog and is ignored otherwise.
            if (e.ClickCount == 1)
            {
                this.DragMove();                
            }
            else
            {
                if (!m_isDialog) 
                {
                    this.Close();                
                }
            }
        }

        void btn_Exit_Click(object sender, RoutedEventArgs e)
        {            
            if (m_isDialog)
            {
                // A dialog is only hidden, so the same window object can be shown again with its
                // content intact.
                this.Visibility = Visibility.Hidden;
            }
            else
            {                
                // Holding Ctrl while closing a pop-up logs and broadcasts a CloseAll command on
                // the pop-up window topic instead of closing just this window.
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
                {
                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Comm, this, "Close All PopWindows");
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.Command, "CloseAll", "TopicForPopWindow");
                }
                else
                {
                    this.Close();
                }
            }
        }

        public void changeContent(UIElement uc)
        {
            // Replaces whatever the grid held. The element must be a UserControl or the cast below
            // throws, and it becomes the target of every later resize.
            main_grid.Children.Clear();
            main_grid.Children.Add(uc);
            contentUCtrl = (UserControl)uc;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // The Tag is read as a set of edge letters, and each letter it contains runs its
                // own branch. A tag with both T and L therefore moves the top and left edges in
                // one drag.
                string direction = (string)((Thumb)sender).Tag;
                if (direction.Contains("T"))
                {
                    // Top and left drags resize the content and shift the window by the size
                    // difference, so the opposite edge stays put. For example, height 400 dragged
                    // up by 30 gives VerticalChange -30, a new height of 430 and Top moved up 30.
                    // Height 380 dragged down 50 clamps to MinHeight 360, so Top moves down only
                    // 20.
                    double oldHeight = contentUCtrl.ActualHeight, newHeight = Math.Min(Math.Max(MinHeight, contentUCtrl.ActualHeight - e.VerticalChange), MaxHeight);
                    Top += oldHeight - newHeight;
                    contentUCtrl.Height = newHeight;
                }

                if (direction.Contains("L"))
                {
                    double oldWidth = contentUCtrl.ActualWidth, newWidth = Math.Min(Math.Max(MinWidth, contentUCtrl.ActualWidth - e.HorizontalChange), MaxWidth);
                    Left += oldWidth - newWidth;
                    contentUCtrl.Width = newWidth;
                }

                if (direction.Contains("B"))
                {
                    // Bottom and right drags only grow or shrink the content, clamped between the
                    // window's minimum and maximum sizes, without moving the window.
                    contentUCtrl.Height = Math.Min(Math.Max(MinHeight, contentUCtrl.ActualHeight + e.VerticalChange), MaxHeight);
                }

                if (direction.Contains("R"))
                {
                    contentUCtrl.Width = Math.Min(Math.Max(MinWidth, contentUCtrl.ActualWidth + e.HorizontalChange), MaxWidth);
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Failures, such as a missing Tag or no content set through changeContent, are
                // logged instead of propagating out of the drag.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }            
        }
    }
}
