using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCTradeAdvAPILib;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Setting's constructor, the option handlers its rows call, and the order-security items it
    /// keeps for the advanced trade client.
    /// </summary>
    public partial class Setting : UserControl
    {
        /// <summary>The TickDownloader the cache move stopped, started again after the move.</summary>
        private string tick_downloader_exe_path = "";

        [DllImport("kernel32.dll")]
        private static extern EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE esFlags);

        public Setting()
        {
            InitializeComponent();
            self = this;
            checkBox_noScreenSaver.IsChecked = Option("NoScreenSaver", "0");
            checkBox_noSuspend.IsChecked = Option("NoSuspend", "0");
            int timeout;
            int.TryParse(Func.GetAppCommonProperty("SystemTrayMessageTimeout", "10000").ToString(), out timeout);
            intUpDown_messageDuration.Value = Math.Max(1, timeout / 1000);
            checkBox2.IsChecked = Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0";
            checkBox21.IsChecked = Option("SystemUpdateAlertMessage", "1");
            checkBox11.IsChecked = Option("AppUpdateAlertMessage", "1");
            checkBox_saveid.IsChecked = Option("RememberID", "0");
            checkBox_savepwd.IsChecked = Option("RememberPwd", "0");
            checkBox_forceLogin.DataContext = Common.loginData;
            checkBox_autoRunMC.IsChecked = Option("AutoRunMC", "0");
            checkBox_autologin.IsChecked = Option("AutoLogin", "0");
            checkBox_autoTimeRevise.IsChecked = Option("AutoTimeRevise", "0");
            text_cachePath.Text = MainContent.History_DataPath;
            intUpDown_messageDuration.ValueChanged += intUpDown_messageDuration_ValueChanged;
        }

        private static bool Option(string key, string defaultValue) => Func.GetAppCommonProperty(key, defaultValue).ToString() == "1";

        private static void SetOption(string key, CheckBox checkBox) => Func.SetAppCommonProperty(key, checkBox.IsChecked == true ? "1" : "0");

        /// <summary>Keeps the display awake (NoScreenSaver "1") and the system from sleeping (NoSuspend "1"), as the options say.</summary>
        public static void SetNoSystemSuspend()
        {
            EXECUTION_STATE state = EXECUTION_STATE.ES_CONTINUOUS;
            if (Option("NoScreenSaver", "0"))
                state |= EXECUTION_STATE.ES_DISPLAY_REQUIRED;
            if (Option("NoSuspend", "0"))
                state |= EXECUTION_STATE.ES_SYSTEM_REQUIRED;
            SetThreadExecutionState(state);
        }

        /// <summary>Lets the display and the system sleep again (after logout).</summary>
        public static void DisableNoSystemSuspend() => SetThreadExecutionState(EXECUTION_STATE.ES_CONTINUOUS);

        /// <summary>Beta updates: the update checks take beta builds when OnlyRelease is "0".</summary>
        private void checkBox2_Click(object sender, RoutedEventArgs e) => Func.SetAppCommonProperty("OnlyRelease", checkBox2.IsChecked == true ? "0" : "1");

        private void checkBox21_Click(object sender, RoutedEventArgs e) => SetOption("SystemUpdateAlertMessage", checkBox21);

        private void checkBox11_Click(object sender, RoutedEventArgs e) => SetOption("AppUpdateAlertMessage", checkBox11);

        /// <summary>Remember ID and remember password are saved together.</summary>
        private void checkBox_savepwd_Click(object sender, RoutedEventArgs e)
        {
            SetOption("RememberID", checkBox_saveid);
            SetOption("RememberPwd", checkBox_savepwd);
        }

        private void checkBox_autologin_Click(object sender, RoutedEventArgs e) => SetOption("AutoLogin", checkBox_autologin);

        private void CheckBox_autoRunMC_Click(object sender, RoutedEventArgs e) => SetOption("AutoRunMC", checkBox_autoRunMC);

        private void CheckBox_autoTimeRevise_Click(object sender, RoutedEventArgs e) => SetOption("AutoTimeRevise", checkBox_autoTimeRevise);

        /// <summary>Asks before clearing; true when the user agreed.</summary>
        private bool ConfirmClear(string what)
        {
            DialogWindow win = new DialogWindow(34, true, what, "", true);
            win.text3.Text = "Clear " + what + "?";
            Window owner = Window.GetWindow(this);
            if (owner != null && owner.IsLoaded)
                win.Owner = owner;
            win.ShowDialog();
            return win.DialogResult == true;
        }

        /// <summary>Resets the MCgo monitor settings kept by the advanced trade client.</summary>
        private void btn_clearMC_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.TradeAdvAPI != null && ConfirmClear("MCgo"))
                MainContent.TradeAdvAPI.SetMCGORTMonitorSetting(Common.Get_TCTradeAdvAPILib_MCGORTMonitorSettingItem());
        }

        /// <summary>Deletes this user's settings file (UserSetting.ini of the user's folder).</summary>
        private void btn_clearUserData_Click(object sender, RoutedEventArgs e)
        {
            if (ConfirmClear("UserSetting.ini") && File.Exists(Prop.AppRootPath + "UserSetting.ini"))
                File.Delete(Prop.AppRootPath + "UserSetting.ini");
        }

        /// <summary>Empties the history cache, with TickDownloader stopped meanwhile.</summary>
        private void btn_clearData_Click(object sender, RoutedEventArgs e)
        {
            if (!Directory.Exists(MainContent.History_DataPath) || !ConfirmClear(MainContent.History_DataPath))
                return;
            KillTickDownloader();
            DirFileMover.DeleteFolderContents(MainContent.History_DataPath);
            StartTickDownloader();
        }

        /// <summary>A blank order-security rule of the account and product (product "" is all products).</summary>
        public static OrderSecurityItem NewOrderSecurityItem(string broker_acc, string symbol)
        {
            OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
            item.Account = broker_acc;
            item.Symbol = symbol;
            item.Action = 0;
            item.Status = 0;
            return item;
        }

        /// <summary>Reads the order-security rules again, once TradeAccount's trade alerts are read (else later, from there).</summary>
        public static void GetOrderSecurity()
        {
            if (!TradeAccount.tradeAlertItemReady)
            {
                waiting_get_orderSecurity = true;
                return;
            }
            waiting_get_orderSecurity = false;
            GetOrderSecuritySettingFromTCore();
        }

        /// <summary>
        /// Reads the advanced client's order-security rules of every alert account and product
        /// into dict_orderSecurityItem (and TradeAccount.dict_orderSecurityID); deleted ones
        /// (Action 3) are left out.
        /// </summary>
        public static void GetOrderSecuritySettingFromTCore()
        {
            if (MainContent.TradeAdvAPI == null)
                return;
            lock (dict_orderSecurityItem)
            {
                dict_orderSecurityItem.Clear();
                List<string> accounts = new List<string>(TradeAccount.list_tradeAlertAccount);
                foreach (string account in accounts)
                {
                    List<string> symbols = new List<string> { "", "FUTURE", "OPTION", "STOCK" };
                    if (TradeAccount.dict_tradeAlertSymbolList.ContainsKey(account))
                        symbols.AddRange(TradeAccount.dict_tradeAlertSymbolList[account]);
                    foreach (string symbol in new HashSet<string>(symbols))
                    {
                        int count = MainContent.TradeAdvAPI.GetSecurityItemCount(account, symbol);
                        for (int i = 0; i < count; i++)
                        {
                            OrderSecurityItem item = Common.Get_TCTradeAdvAPILib_OrderSecurityItem();
                            MainContent.TradeAdvAPI.GetOrderSecurity(account, symbol, i, item);
                            if (item.Action == 3)
                                continue;
                            TradeAccount.dict_orderSecurityID[item.AlertID] = item;
                            if (!dict_orderSecurityItem.ContainsKey(account))
                                dict_orderSecurityItem[account] = new List<OrderSecurityItem>();
                            dict_orderSecurityItem[account].Add(item);
                        }
                    }
                }
            }
        }
    }
}
