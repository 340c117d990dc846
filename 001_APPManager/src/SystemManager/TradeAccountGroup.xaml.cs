/*
 * Keeps the list of trade account groups that the user manages, with add, delete, import and
 * export. Each group is a TradeAccountGroupItem row in stackPanel, and the static self lets rows
 * call back into the list. The Add, Delete and Done buttons switch the list between a browse mode
 * and a delete mode. New groups and imported groups are registered through
 * MainContent.TradeAccountAPI.AddGroupAccount. Import and export both go through the INI settings
 * file held in file: import copies the chosen file over it and then rebuilds rows from it, and
 * export rewrites it from the rows and then copies it to a path the user picks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using I4Framework;
using static I4Framework.Define;
using System.Windows.Media.Animation;
using TCoreAPI;
using System.IO;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroup.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountGroup : UserControl
    {
        /// <summary>
        /// Set by the constructor and reached by TradeAccountGroupItem rows to check the mode and
        /// remove themselves, so it always points at the most recently built instance.
        /// </summary>
        public static TradeAccountGroup self;
        /// <summary>
        /// Shared settings path, built from the same expression as the field in
        /// TradeAccountGroupItem, so import, export and each row's Export all read and write one
        /// file.
        /// </summary>
        private string file = Prop.AppGlobalRootPath + "TradeAccountGroupSetting.ini";
        public TradeAccountGroup()
        {
            InitializeComponent();
            self = this;
            // In these window modes the surrounding group box is collapsed and the scroll area's
            // margin is zeroed so the list fills its host.
            if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                groupBox.Visibility = Visibility.Collapsed;
                scrollViewer.Margin = new Thickness(0);
            }
            btn_add.Click += new RoutedEventHandler(btn_add_Click);
            btn_delete.Click += new RoutedEventHandler(btn_delete_Click);
            btn_done.Click += new RoutedEventHandler(btn_done_Click);
            Loaded += new System.Windows.RoutedEventHandler(TradeAccountGroup_Loaded);
            btn_add_s.Content = Func.GetResource("SM.k130.S", "新增证券群组").ToString();
            btn_add_f.Content = Func.GetResource("SM.k130.F", "新增期货群组").ToString();
            btn_add_o.Content = Func.GetResource("SM.k130.O", "新增期权群组").ToString();
        }
        void TradeAccountGroup_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Starts every load in browse mode, which resets the button and row visuals left over
            // from an earlier delete mode.
            btn_done_Click(null, null);
            btn_import.Content = Func.GetResource("SM.Import", "汇入").ToString();
            btn_export.Content = Func.GetResource("SM.Export", "汇出").ToString();
        }

        /// <summary>
        /// Browse mode: Add and Delete are shown and Done is hidden, and every row shows its hand
        /// cursor, highlight border and arrow, with no delete icon.
        /// </summary>
        void btn_done_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_add.Visibility = Visibility.Visible;
                btn_delete.Visibility = Visibility.Visible;
                btn_done.Visibility = Visibility.Collapsed;
                // Casting each child to TradeAccountGroupItem assumes stackPanel holds only rows;
                // any other child throws, and the exception is logged.
                foreach(TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Hand;
                    item.border_highlight.Visibility = Visibility.Visible;
                    item.image_delete.Visibility = Visibility.Collapsed;
                    item.image_arrow.Visibility = Visibility.Visible;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Delete mode: only Done is shown, and rows lose their highlight and arrow. Only rows with
        /// userAdd equal to 1 get a delete icon, so other groups cannot be removed here.
        /// </summary>
        void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                btn_add.Visibility = Visibility.Collapsed;
                btn_delete.Visibility = Visibility.Collapsed;
                btn_done.Visibility = Visibility.Visible;
                foreach (TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.grid.Cursor = System.Windows.Input.Cursors.Arrow;
                    item.border_highlight.Visibility = Visibility.Collapsed;
                    if (item.userAdd == 1)
                        item.image_delete.Visibility = Visibility.Visible;
                    item.image_arrow.Visibility = Visibility.Collapsed;
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        void btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Toggles the popup that holds the securities, futures and options add buttons, so
                // a second click closes it.
                PART_Popup_Add.IsOpen = !PART_Popup_Add.IsOpen;                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void TradeAccountAPI_OnCommandMsg(int MsgType, int MsgCode, string Msg)
        {
        }

        /// <summary>
        /// Called by a row after its group is confirmed deleted.
        /// </summary>
        public void DeleteGroupItem(TradeAccountGroupItem item)
        {
            try
            {
                stackPanel.Children.Remove(item);
                // When the last row is gone there is nothing left to delete, so the list goes back
                // to browse mode.
                if (stackPanel.Children.Count == 0)
                    btn_done_Click(null, null);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Handles the three popup add buttons. The button's Tag chooses the prefix of the group
        /// name: S, F or O. It then picks an unused numbered name, appends a row and registers the
        /// empty group with the API.
        /// </summary>
        private void btn_add_sfo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tag = (sender as Button).Tag.ToString();
                DialogWindow win = new DialogWindow(QuestionType.EditGroupAmount, true, "", "", true);
                try
                {
                    // Owner is the main window when it is loaded, and in window mode 4 it is
                    // replaced by the all-settings window if that one is loaded.
                    if (Application.Current.MainWindow.IsLoaded)
                        win.Owner = Application.Current.MainWindow;                                      
                    if (MainContent.MainWindowPostfix == "4" && MainContent.allSettingWin != null && MainContent.allSettingWin.IsLoaded)
                        win.Owner = MainContent.allSettingWin;
                }
                catch (Exception)
                {
                    // If owner setup throws, the dialog falls back to standing on its own: centred
                    // on screen, shown in the taskbar and given the app title plus a culture
                    // postfix.
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                    win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name", "").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
                }
                win.ShowDialog();
                MainContent.GrayWindow(false);
                int count = 1;
                // A Tag other than S, F or O leaves the name as just the base "Group" text, with
                // no type prefix.
                string name = Func.GetResource("SM.k132", "Group").ToString();
                switch(tag)
                {
                    case "S":
                        name = Func.GetResource("SM.k118.S", "证券").ToString() + "-" + name;
                        break;
                    case "F":
                        name = Func.GetResource("SM.k118.F", "期货").ToString() + "-" + name;
                        break;
                    case "O":
                        name = Func.GetResource("SM.k118.O", "期权").ToString() + "-" + name;
                        break;
                }
                bool exist = false;
                // Finds the first free number. For example, with rows "期货-Group1" and "期货-Group2"
                // the loop hits Group1, then Group2, and stops at count 3. The match uses
                // text1.Text, which a row only fills in its Loaded handler.
                do
                {
                    exist = false;
                    foreach (TradeAccountGroupItem itemX in stackPanel.Children)
                    {
                        if (itemX.text1.Text == name + count.ToString())
                        {
                            count++;
                            exist = true;
                            break;
                        }
                    }
                }while(exist);   
                var item = new TradeAccountGroupItem();
                item.m_account_type = tag;
                name = name + count.ToString();
                item.groupName = name;
                item.userAdd = 1;
                if (item.userAdd == 0)
                {
                    stackPanel.Children.Insert(0, item);
                }
                else
                {
                    stackPanel.Children.Add(item);
                }
                string account_type = "";
                // The API receives the group type followed by the "#@#" separator and no accounts,
                // for example "F#@#" for a new futures group.
                if (item.userAdd == 1 && !String.IsNullOrEmpty(item.m_account_type))
                    account_type = item.m_account_type + "#@#";
                MainContent.TradeAccountAPI.AddGroupAccount(item.groupName, account_type);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Imports groups from a user-chosen INI file. The file is first copied to a temporary file
        /// and checked: every section must have all five keys. Only then does it replace the
        /// settings file, and each section becomes a row and an API group.
        /// </summary>
        private void btn_import_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string tmpfile = SelectFile();
                // SelectFile returns null on cancel and an empty string if the dialog throws, and
                // both end the import.
                if (String.IsNullOrEmpty(tmpfile)) return;
                bool ErrorFormat = false;

                string tempfile = Prop.AppGlobalRootPath + "TradeAccountGroupSetting_temp.ini";
                System.IO.File.Copy(tmpfile, tempfile, true);
                tmpfile = tempfile;

                var array1 = Util.ReadSections(tmpfile);
                // A null section list counts as a bad format. An empty list passes the check, so
                // the settings file is overwritten and no rows are added.
                if (array1 != null)
                {
                    foreach (var acc in array1)
                    {
                        var keys = Util.ReadKeys(acc, tmpfile);
                        if (keys == null || keys.Contains("GroupName") == false ||
                            keys.Contains("GrpAcctOrdType") == false ||
                            keys.Contains("IsOrderByMargin") == false ||
                            keys.Contains("GroupAccountType") == false ||
                            keys.Contains("Account") == false)
                        {
                            ErrorFormat = true;break;
                        }
                    }
                }else
                    ErrorFormat = true;
                
                // On a bad format the user is told, the temporary copy is deleted and the settings
                // file is left untouched.
                if (ErrorFormat)
                {
                    new DialogWindow(QuestionType.ImportErrorFormat, true, "", "", true) { Owner = Window.GetWindow(this) }.ShowDialog();
                    File.Delete(tmpfile);
                    return;
                }
                File.Copy(tmpfile, file, true);
                foreach (var acc in array1)
                {
                    string groupName = Util.ReadString(acc, "GroupName", "", file, "utf-8");
                    string GrpAcctOrdType = Util.ReadString(acc, "GrpAcctOrdType", "", file, "utf-8");
                    string IsOrderByMargin = Util.ReadString(acc, "IsOrderByMargin", "", file, "utf-8");
                    string GroupAccountType = Util.ReadString(acc, "GroupAccountType", "", file, "utf-8");
                    string Accounts = Util.ReadString(acc, "Account", "", file, "utf-8");

                    // The rows are copied to a list before the loop so that rows can be removed
                    // while iterating. Any row with the same group name is dropped from the panel
                    // and from the API, so an import replaces the group rather than duplicating
                    // it.
                    foreach (TradeAccountGroupItem itemX in stackPanel.Children.Cast<TradeAccountGroupItem>().ToList())
                    {
                        if (itemX.groupName == groupName)
                        {
                            stackPanel.Children.Remove(itemX);
                            MainContent.TradeAccountAPI.RemoveGroupAccount(groupName);
                        }
                    }
                    var item = new TradeAccountGroupItem();
                    item.groupName = groupName;
                    item.userAdd = 1;
                    item.m_account_type = GroupAccountType;
                    stackPanel.Children.Add(item);
                    
                    Func.SystemLogger(LogStatus.Sys, this, "[btn_import_Click] groupName=" + groupName + " : UserAdd=" + 1.ToString() + " GrpAcctOrdType=" + GrpAcctOrdType + " IsOrderByMargin=" + IsOrderByMargin);
                    // Account is a '|' separated list of entries. Each entry is comma separated
                    // and is indexed up to position 7, so it needs at least eight fields; a
                    // shorter entry throws, and the catch below ends the import without deleting
                    // the temporary file.
                    var array = Accounts.Split('|').ToList();
                    string account_type = "";
                    if (item.userAdd == 1 && !String.IsNullOrEmpty(item.m_account_type))
                        account_type = item.m_account_type + "#@#";
                    foreach (var accX in array)
                    {
                        if (!String.IsNullOrEmpty(accX))
                        {
                            // The separator is added before the type filter, and the group's
                            // "type#@#" prefix already gives account_type some length. So the
                            // first entry also gets a leading '|'.
                            if (account_type.Length > 0)
                                account_type += "|";
                            string[] array2 = accX.Split(',');
                            var account = array2[0];
                            var name = array2[1];
                            var AccountType = array2[2];
                            var max = array2[3];
                            // A failed int.TryParse leaves 0, which is then raised to 1, and a
                            // failed decimal.TryParse leaves mulD at 0. For a field of "2.5", mul
                            // becomes 1 and mulD becomes 2.5.
                            int mul = 1; int.TryParse(array2[4], out mul); if (mul < 1) mul = 1;
                            decimal mulD = 1; decimal.TryParse(array2[4], out mulD);
                            var prod = array2[5];
                            var InventorID = array2[6];
                            var reserved = array2[7];
                            // Entries are kept when the group has no type or the entry's type
                            // contains the group type. A blank investor ID is filled from
                            // TradeAccount.dict_account_inventorID when that table has the
                            // account.
                            if (String.IsNullOrEmpty(item.m_account_type) || AccountType.Contains(item.m_account_type))
                            {
                                if (InventorID == "" && TradeAccount.dict_account_inventorID.ContainsKey(account))
                                    InventorID = TradeAccount.dict_account_inventorID[account];
                                string mulstr = "";
                                // Securities groups always use the integer multiplier. Other
                                // groups use the decimal one only when the MultiplierOnlyInteger
                                // setting is not "1".
                                if (item.m_account_type == "S") // 證券
                                    mulstr = mul.ToString();
                                else
                                {
                                    if (Func.GetAppGlobalPermanentData("MultiplierOnlyInteger", "1", false) == "1")
                                        mulstr = mul.ToString();
                                    else
                                        mulstr = mulD.ToString();
                                }
                                // Each kept entry becomes prod:account:type:multiplier:name, then
                                // the order type. For order type "24" the margin flag follows it;
                                // otherwise "0" and the group type follow. For example, a futures
                                // group with order type "20" and entry "A1,N,F,10,2,P,,x" yields
                                // "F#@#|P:A1:F:2:N:20:0:F".
                                account_type += prod + ":" + account + ":" + AccountType + ":" + mulstr + ":" + name;
                                if (GrpAcctOrdType == "24")
                                {
                                    account_type += ":" + GrpAcctOrdType + ":" + IsOrderByMargin;
                                }
                                else
                                {
                                    account_type += ":" + GrpAcctOrdType + ":" + "0" + ":" + item.m_account_type;
                                }
                            }
                        }
                    }
                    MainContent.TradeAccountAPI.AddGroupAccount(item.groupName, account_type);
                    Func.SystemLogger(LogStatus.Sys, this, "[btn_import_Click] TradeAccountAPI.AddGroupAccount GroupName=" + groupName + " AccountList=" + account_type);
                }
                File.Delete(tmpfile);
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Exports groups to a file the user picks. Each existing section in the settings file is
        /// first written with a null key and value. Then every row writes its own section through
        /// Export, and the settings file is copied to the chosen path.
        /// </summary>
        private void btn_export_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (File.Exists(file))
                {
                    var array1 = Util.ReadSections(file);
                    if (array1 != null)
                    {
                        foreach (var acc in array1)
                        {
                            Util.WriteString(acc, null, null, file, "utf-8");
                        }
                    }
                }
                foreach (TradeAccountGroupItem item in stackPanel.Children)
                {
                    item.Export();
                }

                // If no row wrote anything and the file did not exist before, no save dialog is
                // shown.
                if (File.Exists(file))
                {
                    var useFileDialog = new System.Windows.Forms.SaveFileDialog();
                    useFileDialog.Filter = "All files (*.*)|*.*";
                    useFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                    // The suggested name is a localized prefix plus a timestamp, such as
                    // prefix_20240101_093000.ini, which also sets the pattern of the date format.
                    useFileDialog.FileName = Func.GetResource("APPM.k3202.02", "群组帐号").ToString() + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".ini";
                    useFileDialog.Title = Func.GetResource("SM.Export", "汇出").ToString();
                    if (useFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        string filename = useFileDialog.FileName;
                        if (filename != "")
                        {
                            File.Copy(file, filename, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }
        /// <summary>
        /// Returns the chosen path, null when the dialog is cancelled, or an empty string when
        /// showing it throws.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                var dialog = new System.Windows.Forms.OpenFileDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Filter = "All files (*.*)|*.*";
                dialog.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();
                return dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dialog.FileName : null;
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
