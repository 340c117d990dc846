/*
 * A single row in the group list, holding the group's name, its type letter and the userAdd flag
 * that marks groups the user can delete and export. It shows the name once loaded. Clicking the
 * row hands the group to the shared TradeAccountGroupModify page in whichever host the window mode
 * uses. The delete icon asks for confirmation, removes the group from the API and from the
 * TradeAccount tables, and then asks the list through TradeAccountGroup.self to remove the row.
 * Export writes the group's section to the shared settings file that the list copies out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using static I4Framework.Define;
using I4Framework;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroupItem.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountGroupItem : UserControl
    {
        /// <summary>
        /// 1 marks a group created or imported in this list, and only such rows get a delete icon
        /// and are exported.
        /// </summary>
        public int userAdd = 0;
        private string file = Prop.AppGlobalRootPath + "TradeAccountGroupSetting.ini";
        public string groupName = "";
        /// <summary>
        /// Group type letter such as S, F or O, matched against account types during import and
        /// prefixed to the API account string.
        /// </summary>
        public string m_account_type = "";

        public TradeAccountGroupItem()
        {
            InitializeComponent();
            image_delete.MouseLeftButtonUp += new MouseButtonEventHandler(image_delete_MouseLeftButtonUp);
            grid.MouseLeftButtonDown += new MouseButtonEventHandler(Grid_MouseLeftButtonDown);
            Loaded += new RoutedEventHandler(TradeAccountGroupItem_Loaded);
        }

        private void image_delete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DialogWindow win = new DialogWindow(QuestionType.DeleteGroup, true, "", "", true);                
                // In window mode 4 the dialog is owned by the all-settings window if it is loaded;
                // otherwise it is owned by the main window when that is loaded.
                if (MainContent.MainWindowPostfix == "4" )
                {
                    if (MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        win.Owner = MainContent.allSettingWin;
                }
                else if (Application.Current.MainWindow.IsLoaded)
                    win.Owner = Application.Current.MainWindow;
                win.ShowDialog();
                // Nothing is removed unless the dialog closed with a true result; cancelling only
                // clears the grey overlay.
                if (win.DialogResult.HasValue && win.DialogResult.Value)
                {
                    MainContent.TradeAccountAPI.RemoveGroupAccount(groupName);
                    Func.SystemLogger(LogStatus.Sys, this, "TradeAccountAPI.RemoveGroupAccount GroupName=" + groupName);
                    // For a group already present in the shared tables, the table entries are
                    // removed here along with the row in the list. A group missing from the tables
                    // has its row removed right away.
                    if (TradeAccount.hash_trade_group.ContainsKey(groupName))
                    {
                        TradeAccount.hash_trade_group.Remove(groupName);
                        TradeAccount.hash_GrpAcctOrdType.Remove(groupName);
                        TradeAccount.hash_IsOrderByMargin.Remove(groupName);
                        TradeAccount.hash_GroupAccountType.Remove(groupName);
                        TradeAccountGroup.self.DeleteGroupItem(this);
                    }
                    else
                        TradeAccountGroup.self.DeleteGroupItem(this);
                }
                MainContent.GrayWindow(false);
                // Marks the click handled so it does not travel on to the row's grid, which would
                // open the edit page for a group that was just deleted.
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void TradeAccountGroupItem_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The name is copied to the label only on Loaded, so setting groupName after the
                // row has loaded does not change what is shown.
                text1.Text = groupName;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Done being visible means the list is in delete mode, where clicking a row does
                // nothing.
                if (TradeAccountGroup.self.btn_done.Visibility == Visibility.Visible)
                    return;
                // One edit page is shared by all rows: it is created on the first click and
                // refreshed with UpdateAccountInfo on later clicks, before this row's name, flag
                // and reference are handed to it.
                if (TradeAccountGroupModify.self == null)
                    TradeAccountGroupModify.self = new TradeAccountGroupModify();
                else
                    TradeAccountGroupModify.self.UpdateAccountInfo();
                TradeAccountGroupModify.self.textBox_name.Text = groupName;
                TradeAccountGroupModify.userAdd = userAdd;
                TradeAccountGroupModify.self.groupItem = this;
                // The host for the page is the all-settings window or the group window in mode 4,
                // the settings page in the new manager modes, and the main content area otherwise.
                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.allSettingWin != null)
                        MainContent.allSettingWin.Context.Content = TradeAccountGroupModify.self;
                    else if (MainContent.tradeAccountGroupWin != null)
                        MainContent.tradeAccountGroupWin.border.Child = TradeAccountGroupModify.self;
                }
                else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
                    SystemSettingPage.self.Context.Content = TradeAccountGroupModify.self;
                else
                    MainContent.self.Context.Content = TradeAccountGroupModify.self;                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
       

        public void Export()
        {
            // Only user-added groups that have an entry in TradeAccount.hash_trade_group are
            // written. The other three tables are indexed directly, so they must hold the same
            // group name.
            if (userAdd == 1 && TradeAccount.hash_trade_group.ContainsKey(groupName))
            {
                List<string> list = (List<string>)TradeAccount.hash_trade_group[groupName];
                // Accounts are joined with '|', the same separator the import splits on, and each
                // group is written as its own section named by the group.
                string Accounts = string.Join("|", list);
                TCoreAPI.Util.WriteString(groupName, "GroupName", groupName, file, "utf-8");
                TCoreAPI.Util.WriteString(groupName, "GrpAcctOrdType", TradeAccount.hash_GrpAcctOrdType[groupName].ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(groupName, "IsOrderByMargin", TradeAccount.hash_IsOrderByMargin[groupName].ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(groupName, "GroupAccountType", TradeAccount.hash_GroupAccountType[groupName].ToString(), file, "utf-8");
                TCoreAPI.Util.WriteString(groupName, "Account", Accounts, file, "utf-8");
            }
        }
    }
}
