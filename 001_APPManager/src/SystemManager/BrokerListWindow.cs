/*
 * Hosts the broker list control in a window that can be hidden and shown again, and really closes
 * only from its close button or Escape. The constructor sets the title, owner, icon and dark
 * style, then attaches handlers to the template's close button and title bar. A real close clears
 * the static BrokerList dictionaries and the list's controls, removes the hide-on-close handler,
 * closes, drops MainContent.win_broker, and shows again whichever window should follow.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// BrokerListWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BrokerListWindow
    {
        /// <summary>
        /// Type 1 swaps in the title from resource "SM.k121.1". Type 0, when MainWindowPostfix is
        /// "4", makes closing return to the connection window.
        /// </summary>
        public int m_type = 0;

        public BrokerListWindow(int type)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            m_type = type;
            if (m_type == 1)
            {
                Title = Func.GetResource("SM.k121.1", "绑定报价连线").ToString();
            }
           
            // Owner and icon come from the main window only once it has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                Owner = Prop.MainWindow;
            }
            if (Prop.MainWindow.IsLoaded)
            {
                Icon =  Prop.MainWindow.Icon;
            }
            
            // Gives the embedded list a reference back to this window.
            brokerList.parent_win = this;
            Closing += BrokerListWindow_Closing;

            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called here so that the close button and drag handlers are attached once the
            // template parts exist.
            OnApplyTemplate();
        }

        private void BrokerListWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window only hidden, so the instance can be shown
            // again; the close button and Escape detach this handler first and really close it.
            Hide();
            e.Cancel = true;
        }
        #region Action
        public override void OnApplyTemplate()
        {
            // 綁定 Button 事件
            Button btn_close = GetTemplateChild("PART_Close") as Button;
            if (btn_close != null)
            {
                btn_close.Click += btn_close_Click;
            }
            // 用來拖曳
            Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed, so failures are logged,
                // not raised.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            
            try
            {
                brokerList.textBox_search.Text = "";
                // These dictionaries are static on BrokerList, so clearing them empties shared
                // state for the next window.
                BrokerList.dict_category.Clear();
                BrokerList.dict_broker.Clear();
                BrokerList.dict_cate_broker.Clear();
                BrokerList.dict_permission.Clear();
                brokerList.comboBox_type.Items.Clear();
                brokerList.wrapPanel.Children.Clear();

                // Must come before Close(), or the Closing handler would cancel the close and only
                // hide the window.
                Closing -= BrokerListWindow_Closing;
                Close();
                // Dropped after Close() so the next request builds a new BrokerListWindow.
                MainContent.win_broker = null;
                // With postfix "4", type 0 returns to a loaded connection window; otherwise a
                // loaded quote window is shown. If neither is loaded, no window is reactivated.
                if (MainContent.MainWindowPostfix == "4")
                {
                        if (m_type == 0 && MainContent.connWin != null && MainContent.connWin.IsLoaded) //open connection list
                        {
                                MainContent.connWin.Show();
                                MainContent.connWin.Activate();
                        }
                        else if (MainContent.quoteWin != null && MainContent.quoteWin.IsLoaded)
                        {
                                MainContent.quoteWin.Show();
                                MainContent.quoteWin.Activate();
                        }
                }
                else
                {
                    // Any other postfix returns to the application's main window.
                    Application.Current.MainWindow.Show();
                    Application.Current.MainWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.SYSTEM, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
        //讓按下 ESC 可關閉 Window
        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                // Both arguments are null, which the close handler never reads.
                btn_close_Click(null, null);
            }
        }
    }
}
