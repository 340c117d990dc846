/*
 * Shows a reusable night-session margin query dialog for a parent UserControl1, fills its two text
 * blocks from resource strings, and centers itself over the parent's window each time it becomes
 * visible. Closing is intercepted and turned into a hide, so the same instance survives the Close
 * calls from the template close button, OK and Cancel. OK sets the parent's flag and asks the
 * parent to run its query before hiding. Handler exceptions are routed through WriteLog to the
 * module logger.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using TCoreAPI;

namespace TWQueryMargin
{
    /// <summary>
    /// NightQueryMarginView.xaml
    /// </summary>
    public partial class NightQueryMarginView : Window
    {
        /// <summary>
        /// Kept so the dialog can find the owning window for centering and call back into the
        /// parent on OK.
        /// </summary>
        public UserControl1 parent;

        public NightQueryMarginView(UserControl1 parent)
        {
            this.InitializeComponent();
            this.parent = parent;

            this.Icon = Application.Current.MainWindow.Icon;

            this.IsVisibleChanged += NightQueryMargin_IsVisibleChanged;
            this.Closing += NightQueryMargin_Closing;

            string[] arrHighlight = I4Framework.Func.GetResource("TWQueryMargin.Dialog.NightQuery.Highlight", "").ToString().Split('　');
            this.TextBlock_Highlight.Inlines.Add(arrHighlight[0]);
            for (int i = 1; i < arrHighlight.Length; i++)
            {
                this.TextBlock_Highlight.Inlines.Add(new LineBreak());
                this.TextBlock_Highlight.Inlines.Add(arrHighlight[i]);
            }

            string[] arrContent = I4Framework.Func.GetResource("TWQueryMargin.Dialog.NightQuery.Content", "").ToString().Split('　');
            this.TextBlock_Content.Inlines.Add(arrContent[0]);
            for (int i = 1; i < arrContent.Length; i++)
            {
                this.TextBlock_Content.Inlines.Add(new LineBreak());
                this.TextBlock_Content.Inlines.Add(arrContent[i]);
            }
        }

        /// <summary>
        /// Template children exist only once the template is applied, so the close button and title
        /// bar handlers are attached here. A missing part is skipped rather than failing.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                // 關閉視窗
                Button btn = GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                {
                    btn.Click += Button_Close_Click;
                }
                // 拖曳視窗
                Border border = GetTemplateChild("PART_TITLEBAR") as Border;
                if (border != null)
                {
                    border.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception e)
            {
                WriteLog($"{e}", true);
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                this.DragMove();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void NightQueryMargin_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // IsVisibleChanged fires on both show and hide, and only the show case
                // repositions.
                if (this.Visibility == Visibility.Visible)
                {
                    Window NQMWindow = Window.GetWindow(parent);
                    if (NQMWindow.WindowState == WindowState.Maximized)
                    {
                        TCoreAPI.Util.ShowWindowInCurrentScreen(this);
                    }
                    else
                    {
                        // Centers the dialog on the parent window: a parent Left of 100 and Width
                        // of 800 with a dialog Width of 400 gives 100 + 400 - 200 = 300.
                        this.Left = NQMWindow.Left + (NQMWindow.Width / 2) - (this.Width / 2);
                        this.Top = NQMWindow.Top + (NQMWindow.Height / 2) - (this.Height / 2);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this window alive so it can be shown
        /// again, and every Close() in this class ends up here.
        /// </summary>
        private void NightQueryMargin_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
            }
        }

        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is set before NightQueryMargin is called, so it is already true while
                // the parent runs the query.
                parent.m_bIsButtonOKClick = true;
                parent.NightQueryMargin();
                this.Close();
            }
            catch (Exception ex)
            {
                WriteLog($"{ex}", true);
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
                WriteLog($"{ex}", true);
            }
        }

        #region Private Method
        /// <summary>
        /// CallerMemberName fills strCaller with the calling method's name, so a failure in
        /// Button_Ok_Click logs as [NightQueryMarginWindow][Button_Ok_Click] followed by the
        /// exception text.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWQueryMarginModule.WriteLog($"[NightQueryMarginWindow][{strCaller}]{strMsg}", this, bIsException);
        }
        #endregion
    }
}
