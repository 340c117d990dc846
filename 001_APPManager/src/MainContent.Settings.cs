using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MainContent's state the settings pages and trade-account windows share (connections,
    /// trade-account limits, trade password, query address, the settings pages the setting windows
    /// show) and the main menu's setting windows.
    /// </summary>
    public partial class MainContent : UserControl
    {
        // The settings pages their windows show (CommissionSettingWindow, MarketConvertSettingWin, SpreadStrategySettingWindow).
        public static SystemManager.CommissionSetting commissionSetting;
        public static MarketConvertSetting marketConvertSetting;
        public static SystemManager.SpreadStrategySetting spreadStraetgySetting;
        public static Window accountBindingWindow;
        public static Window win_broker;
        private static SlicedSettingWindow slicedWin;
        private static MarketConvertSettingWin marketConvertWin;
        private static SystemManager.CommissionSettingWindow commissionWin;
        private static SystemManager.SpreadStrategySettingWindow spreadStrategyWin;
        private static TradePreferenceWindow tradePreferenceWin;
        /// <summary>The trade preference page its window shows; the page is in no part, so the window opens empty.</summary>
        public static UIElement tradePreference;

        /// <summary>The UI thread's context (the settings pages post their results to it).</summary>
        public static SynchronizationContext sync;
        public static readonly object TradeCustomLockObj = new object();

        // The trade clients' connections (TradeAccount and RiskSetting wait for both).
        public static bool tradeAccountAPI_connected = false;
        public static bool tradeAdvAPI_connected = false;
        public static int tradeAccountAPI_connect_count = 0;

        // The member's trade-account limits the core hands over (total, stocks, futures, options); none until it does.
        public static int tradecc = 0;
        public static int tradecc_s = 0;
        public static int tradecc_f = 0;
        public static int tradecc_o = 0;

        // The trade password some brokers ask for after an account's login.
        public static string NeedTradePassword = "";
        public static string NeedTradePassword_BrokerAcc = "";
        public static string TradePassword = "";

        // The simulated broker's performance service: its query address once the member service gives it.
        public static string QueryAddress = "";
        public static string sim_broker = "";
        public static bool canQueryPermission => islogined;

        public static readonly List<string> list_autoCheckSettlement_account = new List<string>();
        public static readonly List<string> list_changePwd_brokerAcc = new List<string>();
        public static readonly Dictionary<string, DialogWindow_ChangePassword> dict_changePwd_win = new Dictionary<string, DialogWindow_ChangePassword>();
        /// <summary>The MultiCharts licences of the member ("product|name|code|expire|number").</summary>
        public static readonly List<string> list_mcdrm = new List<string>();

        public static string AppStore_URL => ServerURL;
        public static string region => AppRegions;
        public static string EnableEdu => Func.GetAppGlobalPermanentData("EnableEdu", "0");
        /// <summary>The browser engine's version; no engine is started here.</summary>
        public static string CEFVersion = "";
        /// <summary>The trading core's history cache folder (HistoryCachePath, else HistoryData beside the core's program).</summary>
        public static string History_DataPath = "";
        /// <summary>A member signed in with an API key rather than an id (the tray shows Common.id for them).</summary>
        public static bool IsApiUser => Common.loginType != 0;

        /// <summary>
        /// Whether one more account of the broker permission's kind (F futures, O options, S
        /// stocks) would pass the member's limit for that kind; other kinds have no limit.
        /// </summary>
        public static bool IsOverTradeccSFO(string permission)
        {
            string kind = permission.Contains("F") ? "F" : permission == "O" || permission == "S" ? permission : "";
            if (kind == "") return false;
            int limit = kind == "F" ? tradecc_f : kind == "O" ? tradecc_o : tradecc_s;
            if (limit < 0) return false;
            int count = SystemManager.ConnectionWindow.connDatas_login.Count(c =>
            {
                string p = TradeAccountAPI.GetPermission(c.SelectBrokerID != "" ? c.SelectBrokerID : c.BrokerID, "BizType");
                return kind == "F" ? p.Contains("F") : p == kind;
            });
            return count >= limit;
        }

        /// <summary>The trade password the member service keeps for the member, if any.</summary>
        public static void GetTradePassword()
        {
            object result = "";
            memberAPI?.DoSomething(3, 0, "TradePassword", ref result);
            TradePassword = result as string ?? "";
        }

        /// <summary>Asks the trade password of the account (brokerAcc "BrokerID-Account"); it is kept for this login.</summary>
        public static void ShowTradePasswordWindow(string brokerAcc, bool isModal, bool isChange)
        {
            TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
            PasswordBox box = new PasswordBox { Margin = new Thickness(0, 6, 0, 0) };
            win.txtBlock1.Text = Func.GetResource("APPM.TradePassword", "Trade password").ToString() + " " + brokerAcc;
            if (win.txtBlock1.Parent is Panel panel) panel.Children.Insert(panel.Children.IndexOf(win.txtBlock1) + 1, box);
            win.btn_ok.Click += (s, e) => TradePassword = box.Password;
            if (isModal) win.ShowDialog();
            else win.Show();
        }

        /// <summary>The open-account page (OpenAccountUrl) in the browser.</summary>
        public static void OpenTradeAccount(int type)
        {
            string url = Func.GetAppGlobalPermanentData("OpenAccountUrl", "");
            if (url != "") self.ShowWebPage(Application.Current.MainWindow, url, true, true);
        }

        /// <summary>The member's MultiCharts licences (again from the member service when reload), announced as ShowMCDRM.</summary>
        public static void GetMCDRM(bool reload)
        {
            if (reload || list_mcdrm.Count == 0)
            {
                object result = "";
                memberAPI?.DoSomething(3, 0, "MCDRM", ref result);
                list_mcdrm.Clear();
                list_mcdrm.AddRange((result as string ?? "").Split(new[] { '\n', ';' }, StringSplitOptions.RemoveEmptyEntries));
            }
            Func.SendMessage(self, Define.MessageType.MSG, null, "ShowMCDRM");
        }

        /// <summary>The settings page (page5) of the layout, as the tray's Settings and the main menu's General open it.</summary>
        private void ShowSettingsPage()
        {
            // The page indices depend on the layout mode: NewAppManager "1", then
            // "2" or postfix "4", then the rest.
            if (NewAppManager == "1")
            {
                ShowPage(3, 1);
                SystemSettingPage.self.ShowPage(3);
            }
            else if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                ShowPage(3, 3);
            }
            else
            {
                ShowPage(5, 1);
            }
        }

        /// <summary>The main menu's setting windows (Tag "window:&lt;name&gt;"), each made once and shown again; "setting" shows the settings page.</summary>
        private void OpenSettingWindow(string name)
        {
            Window win = null;
            switch (name)
            {
                case "group":
                    win = tradeAccountGroupWin ?? (tradeAccountGroupWin = new SystemManager.TradeAccountGroupWindow());
                    break;
                case "sliced":
                    if (slicedWin == null)
                    {
                        slicedWin = new SlicedSettingWindow();
                        slicedWin.border.Child = new SlicedSetting(0);
                    }
                    win = slicedWin;
                    break;
                case "risk":
                    win = riskWin ?? (riskWin = new PageHostWindow(Func.GetResource("APPM.RiskSetting", "Risk").ToString(), SystemManager.RiskSetting.self));
                    break;
                case "market":
                    win = marketConvertWin ?? (marketConvertWin = new MarketConvertSettingWin());
                    break;
                case "commission":
                    win = commissionWin ?? (commissionWin = new SystemManager.CommissionSettingWindow());
                    break;
                case "spread":
                    win = spreadStrategyWin ?? (spreadStrategyWin = new SystemManager.SpreadStrategySettingWindow());
                    break;
                case "price":
                    win = priceWin ?? (priceWin = new PageHostWindow(Func.GetResource("APPM.AdjustedPriceSetting", "Adjusted Price").ToString(), adjustedPriceSetting));
                    break;
                case "mcgo":
                    win = mcgoWin ?? (mcgoWin = new SystemManager.MCgoSettingWindow());
                    break;
                case "preference":
                    win = tradePreferenceWin ?? (tradePreferenceWin = new TradePreferenceWindow());
                    break;
                case "setting":
                    ShowSettingsPage();
                    return;
                case "update":
                    DoSystemUpdate();
                    return;
            }
            if (win == null) return;
            win.Show();
            win.Activate();
            Common.ShowWindowInCurrentScreen(win);
        }
    }
}
