/*
 * A pop-up WPF window that shows two optional resource texts, a highlight and a body, each in its
 * own grid row. The constructor fills the text blocks or collapses the row of an empty text.
 * OnApplyTemplate wires the template's close button and title bar for closing and dragging.
 * Closing is intercepted so the window is hidden instead of destroyed and can be shown again.
 * Exceptions in handlers are caught and passed to WriteLog.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static I4Framework.Define;
using System.Windows.Controls;

namespace TWAlertOrder
{
    /// <summary>
    /// AlertInfoView.xaml 的互動邏輯
    /// </summary>
    public partial class AlertInfoView : Window
    {
        public TWAlertOrderControl parent;

        public AlertInfoView(TWAlertOrderControl parent)
        {
            InitializeComponent();

            this.parent = parent;
            Icon = Application.Current.MainWindow.Icon;

            this.Closing += AlertInfoView_Closing;

            // An empty highlight collapses row 0 and gives row 1 all the space; the content check
            // below runs afterwards and can override this.
            string HighlightContent = Func.GetResource("TWAlertOrder.Dialog.AlertInfo.Highlight", "").ToString();
            if (string.IsNullOrEmpty(HighlightContent))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    myDataGrid.RowDefinitions[0].Height = new GridLength(0);
                    myDataGrid.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                }));
            }
            else
            {
                string[] contentCollect = HighlightContent.Split('\u3000');
                TextBlock_Highlight.Inlines.Add(contentCollect[0]);
                for (int i = 1; i < contentCollect.Length; i++)
                {
                    TextBlock_Highlight.Inlines.Add(new LineBreak());
                    TextBlock_Highlight.Inlines.Add(contentCollect[i]);
                }
            }

            string content = Func.GetResource("TWAlertOrder.Dialog.AlertInfo.Content", "").ToString();
            // If both texts are empty, this block runs last, so row 0 ends up with the star height
            // and row 1 with zero.
            if (string.IsNullOrEmpty(content))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    myDataGrid.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                    myDataGrid.RowDefinitions[1].Height = new GridLength(0);
                }));
            }
            else
            {
                string[] contentCollect = content.Split('\u3000');
                TextBlock_Content.Inlines.Add(contentCollect[0]);
                for (int i = 1; i < contentCollect.Length; i++)
                {
                    TextBlock_Content.Inlines.Add(new LineBreak());
                    TextBlock_Content.Inlines.Add(contentCollect[i]);
                }
            }

        }

        public override void OnApplyTemplate()
        {
            try
            {
                // Template parts exist only once the template is applied, which is why the
                // handlers are attached here rather than in the constructor.
                if (this.GetTemplateChild("PART_Close") is System.Windows.Controls.Button closeButton)
                {
                    closeButton.Click += Button_Close_Click;
                }

                if (this.GetTemplateChild("PART_TITLEBAR") is System.Windows.Controls.Border moveBorder)
                {
                    moveBorder.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Close raises Closing, which AlertInfoView_Closing cancels, so this only hides
                // the window.
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove moves the window while the left mouse button is held down; any
                // exception it throws is caught and logged.
                this.DragMove();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void AlertInfoView_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Cancelling the close keeps the instance alive for reuse; if Hide throws, Cancel
                // is never set and the close goes ahead.
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 將log輸出
        /// </summary>
        /// <param name="strMsg">log字串</param>
        /// <param name="bIsException">是否為例外錯誤</param>
        /// <param name="strCaller">誰呼叫的(如果不帶則為WriteLog)，如果需指定帶值則為<c>nameof(MethodName)</c></param>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            if (bIsException)
                Func.SystemLogger(LogStatus.ERROR, this, $"[AlertInfoView][{strCaller}]" + strMsg);
            else
                Func.SystemLogger(LogStatus.NORMAL, this, $"[AlertInfoView][{strCaller}]" + strMsg);
        }
    }
}
