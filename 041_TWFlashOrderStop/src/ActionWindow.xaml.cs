/*
 * Hosts a dialog window whose title bar and close button come from its template, lets callers set
 * the font size and a message-mode title, grows its height to fit its content, and opens a modal
 * TechROD window when the warning image is clicked. Callers set the mode and font, then call
 * RecalculateLayout after the content changes.
 */
using static I4Framework.Define;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using I4Framework;
using TWOptionCompositeOffset;

namespace TWFlashOrderStop
{
    /// <summary>
    /// ActionWinodw.xaml 的互動邏輯
    /// </summary>
    public partial class ActionWinodw : Window
    {
        ActionDialogType DisplayType;
        public ActionWinodw()
        {
            InitializeComponent();
            // Attached to MouseDown, so the handler runs for any mouse button, not only the left
            // one.
            WarningMsgImg.MouseDown += WarningMsgImg_MouseLeftButtonDown;

        }
        

        public void SetFont(double dbFontsize)
        {
            this.FontSize = dbFontsize;
        }


        public void SetMode(ActionDialogType TypeMode)
        {
            DisplayType = TypeMode;
            // Only message mode changes the title, which is loaded from a localized resource;
            // other modes keep the existing title.
            if (TypeMode == ActionDialogType.MsgMode)
            {
                Title = Func.GetResource("TWFlashOrderStop.ActionWindow.k01", null).ToString();
            }
           
        }



        public override void OnApplyTemplate()
        {

            // The template parts are optional: if the template lacks them, close or drag is simply
            // not wired, and nothing is thrown.
            var btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_close_Click;
            }

            var bdrTitle = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitle != null)
            {
                bdrTitle.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }



        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        }

        public void RecalculateLayout()
        {
            // Queued at Loaded priority so that MainGrid has been measured before its ActualHeight
            // is read.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // Adds 50 beyond the grid and only ever grows the window; for example, a grid
                    // 300 high gives 350, which is applied only when the current height is below
                    // it.
                    double Height = MainGrid.ActualHeight + 50;
                    if (this.ActualHeight < Height)
                    {
                        this.Height = Height;
                    }

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.LOG_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

            }));
        }

        private void WarningMsgImg_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Window owner = Window.GetWindow(this);
            TechROD techROD = new TechROD()
            {
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
                Owner = owner
            };

            techROD.ShowDialog();
        }



    }
}
