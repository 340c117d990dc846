/*
 * Switches the main view of the host window between app, setting and account pages, and sets up
 * that window once when the control first loads. ShowPage picks a layout by checking the strings
 * NewAppManager, MainWindowPostfix and ShowApps in a fixed order: embedded pages with styled menu
 * buttons, separate tool windows for postfix "4", or a plain page switch. UserControl_Loaded
 * adjusts the TW layout and the postfix "4" menus from permanent-data flags, finds title-bar
 * elements by name and attaches handlers, shows the first page, and fills the app list with
 * category headers. The close and exit handlers choose between hiding, logging out and
 * CloseSystem, with a held Ctrl key forcing CloseSystem. Fields such as btn_back, connWin,
 * quoteWin, settingWin and allSettingWin persist between calls, so windows are reused while they
 * stay loaded.
 */
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using System.Windows.Controls;
using APPManager.SystemManager;
using System.Runtime.CompilerServices;
using System.Windows.Shell;

namespace APPManager
{
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// p1 picks the section, p2 picks the sub-page inside section 3, brokerName and account
        /// name a trade account to open after section 3 appears, and centerWindow matters only for
        /// sections 1 and 2 under postfix "4". A p1 with no case leaves the current content
        /// unchanged. Every exception is logged and not rethrown, so callers get no error back.
        /// Example: ShowPage(3, 2, "AB", "123") in mode "1" shows sub-page 2 of page3_2, then opens
        /// the first account whose broker name contains "AB" and whose account is exactly "123".
        /// </summary>
        public void ShowPage(int p1 = 1, int p2 = 1, string brokerName = "", string account = "", bool centerWindow = true)
        {
            try
            {
                // Mode "1" wins over every other setting. All three buttons are reset to their
                // plain style first, so only the button for the chosen section ends up with a
                // _Selected style. If p1 is not 1 to 3, all three stay plain.
                if (NewAppManager == "1")
                {
                    MenuBar.btn1.Style = I4Framework.Func.GetResource("APPM.MenuItem1") as Style;
                    MenuBar.btn2.Style = I4Framework.Func.GetResource("APPM.MenuItem2") as Style;
                    MenuBar.btn3.Style = I4Framework.Func.GetResource("APPM.MenuItem3") as Style;

                    switch (p1)
                    {
                        case 1:
                            Context.Content = page1_2;
                            MenuBar.btn1.Style = I4Framework.Func.GetResource("APPM.MenuItem1_Selected") as Style;
                            break;

                        case 2:
                            Context.Content = page2_2;
                            MenuBar.btn2.Style = I4Framework.Func.GetResource("APPM.MenuItem2_Selected") as Style;
                            break;

                        case 3:
                            // The sub-page is chosen before page3_2 becomes the content, so the
                            // old sub-page is not shown for a moment.
                            page3_2.ShowPage(p2);
                            Context.Content = page3_2;

                            // The account lookup is queued at ContextIdle. It runs after the
                            // dispatcher has finished higher-priority work, such as layout and
                            // rendering of the page that was just set. ShowPage returns before the
                            // lookup runs.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                            {
                                try
                                {
                                    // Both values must be non-empty. The broker name is a
                                    // substring match and the account must match exactly, so "AB"
                                    // matches a broker named "XAB Co" only when the account string
                                    // is identical.
                                    if (brokerName != "" && account != "")
                                    {
                                        // foreach casts every child to AccountListItem. A child of
                                        // any other type throws InvalidCastException, which the
                                        // catch below logs, and that ends the lookup.
                                        foreach (AccountListItem item in TradeAccount.self.stackPanel1.Children)
                                        {
                                            if (item.brokerName.Contains(brokerName) && item.account == account)
                                            {
                                                item.JumpIntoAccountInfoPage();
                                                break;
                                            }
                                        }

                                        // The second panel is searched even after a match in the
                                        // first, because break only leaves the first loop. A
                                        // matching item in each panel means
                                        // JumpIntoAccountInfoPage runs twice.
                                        foreach (AccountListItem item in TradeAccount.self.stackPanel2.Children)
                                        {
                                            if (item.brokerName.Contains(brokerName) && item.account == account)
                                            {
                                                item.JumpIntoAccountInfoPage();
                                                break;
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    // The outer try has already returned when this delegate runs,
                                    // so the delegate needs its own handler to log failures.
                                    Func.SystemLogger(LogStatus.FAIL, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                }
                            }));

                            // The button style is set right away, before the queued lookup runs.
                            MenuBar.btn3.Style = I4Framework.Func.GetResource("APPM.MenuItem3_Selected") as Style;
                            break;
                    }
                }
                else if (NewAppManager == "2" || MainWindowPostfix == "4")
                {
                    // This branch runs only when MenuBar2.self exists. Without it, no page
                    // changes, but the back button is still disabled below. Each call first shows
                    // the "_2" buttons and hides btn1 and btn2. Sections 1 and 2 then swap their
                    // own pair back, and section 3 leaves both "_2" buttons visible.
                    if (MenuBar2.self != null)
                    {
                        MenuBar2.self.btn1_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn2_2.Visibility = Visibility.Visible;
                        MenuBar2.self.btn1.Visibility = Visibility.Collapsed;
                        MenuBar2.self.btn2.Visibility = Visibility.Collapsed;

                        switch (p1)
                        {
                            case 1:
                                // Under postfix "4", pages go into the separate appStoreWin
                                // instead of this control's Context.
                                if (MainWindowPostfix == "4")
                                {
                                    // page1 is used only when AppListURL is empty, the version is
                                    // EvviViaOEM and Common.IsM2 is false. Every other combination
                                    // gets page1_3.
                                    if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                                    {
                                        appStoreWin.Context.Content = page1;
                                    }
                                    else
                                    {
                                        appStoreWin.Context.Content = page1_3;
                                    }

                                    // Setting Topmost to true and then back to false brings the
                                    // window in front of others without keeping it always on top.
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;

                                    // When centerWindow is false, the window keeps its current
                                    // place on screen.
                                    if (centerWindow)
                                    {
                                        Common.ShowWindowInCurrentScreen(appStoreWin);
                                    }
                                }
                                else
                                {
                                    Context.Content = page1_3;
                                }

                                // The chosen section's button is shown and its "_2" counterpart
                                // hidden, so the menu marks the open section.
                                MenuBar2.self.btn1.Visibility = Visibility.Visible;
                                MenuBar2.self.btn1_2.Visibility = Visibility.Collapsed;
                                break;

                            case 2:
                                if (MainWindowPostfix == "4")
                                {
                                    appStoreWin.Context.Content = page2_2;
                                    appStoreWin.Topmost = true;
                                    appStoreWin.Show();
                                    appStoreWin.Activate();
                                    appStoreWin.Topmost = false;

                                    if (centerWindow)
                                    {
                                        Common.ShowWindowInCurrentScreen(appStoreWin);
                                    }
                                }
                                else
                                {
                                    Context.Content = page2_2;
                                }

                                MenuBar2.self.btn2.Visibility = Visibility.Visible;
                                MenuBar2.self.btn2_2.Visibility = Visibility.Collapsed;
                                break;

                            case 3:
                                // Under postfix "4", section 3 opens a separate window picked by
                                // p2. Those windows are always moved with
                                // ShowWindowInCurrentScreen, whatever centerWindow says.
                                if (MainWindowPostfix == "4")
                                {
                                    if (p2 == 1)
                                    {
                                        // A window is reused only while IsLoaded is true. A closed
                                        // WPF window cannot be shown again, so a window that was
                                        // closed, or never loaded, is replaced by a new instance.
                                        if (connWin == null || !connWin.IsLoaded)
                                        {
                                            connWin = new ConnectionWindow();
                                        }

                                        connWin.Topmost = true;
                                        connWin.Show();
                                        connWin.Activate();
                                        connWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(connWin);
                                    }
                                    else if (p2 == 2)
                                    {
                                        // Same reuse rule as the connection window: a new
                                        // QuoteAccountWindow is made only when none exists or the
                                        // old one is no longer loaded.
                                        if (quoteWin == null || !quoteWin.IsLoaded)
                                        {
                                            quoteWin = new QuoteAccountWindow();
                                        }

                                        quoteWin.Topmost = true;
                                        quoteWin.Show();
                                        quoteWin.Activate();
                                        quoteWin.Topmost = false;

                                        Common.ShowWindowInCurrentScreen(quoteWin);
                                    }
                                    else
                                    {
                                        // Any p2 other than 1 or 2 opens a settings window.
                                        // SettingWindow is used when DoNotShowMainWindow is "1" or
                                        // the JALRELOR checks hold; otherwise AllSettingWindow is
                                        // used, on section 2. Settings windows are shown without
                                        // the Topmost toggle.
                                        if (Common.version_type == Common.VersionType.TW)
                                        {
                                            // Under TW the JALRELOR test further down is never
                                            // reached. For TW, only DoNotShowMainWindow decides
                                            // between SettingWindow and AllSettingWindow.
                                            if (DoNotShowMainWindow == "1")
                                            {
                                                if (settingWin == null || !settingWin.IsLoaded)
                                                {
                                                    settingWin = new SettingWindow();
                                                }

                                                settingWin.Show();
                                                settingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(settingWin);
                                            }
                                            else
                                            {
                                                if (allSettingWin == null || !allSettingWin.IsLoaded)
                                                {
                                                    allSettingWin = new AllSettingWindow();
                                                }

                                                // The section is set on every open, including a
                                                // reused window, so an AllSettingWindow left on
                                                // another section comes back on section 2.
                                                allSettingWin.ChangeSettingSection(2);
                                                allSettingWin.Show();
                                                allSettingWin.Activate();
                                                Common.ShowWindowInCurrentScreen(allSettingWin);
                                            }
                                        }
                                        else if (DoNotShowMainWindow == "1")
                                        {
                                            if (settingWin == null || !settingWin.IsLoaded)
                                            {
                                                settingWin = new SettingWindow();
                                            }

                                            settingWin.Show();
                                            settingWin.Activate();
                                            Common.ShowWindowInCurrentScreen(settingWin);
                                        }
                                        else if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                                        {
                                            if (settingWin == null || !settingWin.IsLoaded)
                                            {
                                                settingWin = new SettingWindow();
                                            }

                                            settingWin.Show();
                                            settingWin.Activate();
                                            Common.ShowWindowInCurrentScreen(settingWin);
                                        }
                                        else
                                        {
                                            if (allSettingWin == null || !allSettingWin.IsLoaded)
                                            {
                                                allSettingWin = new AllSettingWindow();
                                            }

                                            allSettingWin.ChangeSettingSection(2);
                                            allSettingWin.Show();
                                            allSettingWin.Activate();
                                            Common.ShowWindowInCurrentScreen(allSettingWin);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without postfix "4", section 3 behaves as in mode "1": the
                                    // sub-page is chosen, then the account lookup is queued. No
                                    // button style is changed here.
                                    page3_2.ShowPage(p2);
                                    Context.Content = page3_2;

                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                                    {
                                        try
                                        {
                                            if (brokerName != "" && account != "")
                                            {
                                                foreach (AccountListItem item in TradeAccount.self.stackPanel1.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }

                                                foreach (AccountListItem item in TradeAccount.self.stackPanel2.Children)
                                                {
                                                    if (item.brokerName.Contains(brokerName) && item.account == account)
                                                    {
                                                        item.JumpIntoAccountInfoPage();
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception exception)
                                        {
                                            Func.SystemLogger(LogStatus.FAIL, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                        }
                                    }));
                                }
                                break;
                        }
                    }

                    // Every call in this branch disables the back button, including calls where
                    // MenuBar2.self was null and nothing changed.
                    EnableBackButton(false);
                }
                else
                {
                    // In the fallback layout, p1 = 2 has no case and leaves the content as it is.
                    // Section 1 shows page3 instead of page1 when ShowApps is "0".
                    switch (p1)
                    {
                        case 1:
                            if (ShowApps == "0")
                            {
                                Context.Content = page3;
                            }
                            else
                            {
                                Context.Content = page1;
                            }
                            break;

                        case 3:
                            Context.Content = page3;
                            break;

                        case 4:
                            Context.Content = page4;
                            break;

                        case 5:
                            Context.Content = page5;
                            break;

                        case 6:
                            // page6 is not set directly; PageHostWindow.TakePage receives it, and
                            // whatever it returns becomes the content.
                            Context.Content = PageHostWindow.TakePage(page6);
                            break;

                        case 7:
                            Context.Content = page7;
                            break;

                        case 8:
                            Context.Content = page8;
                            break;

                        case 9:
                            Context.Content = page9;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Finds the app item whose appId equals appid and opens its info page. Mode "2" or postfix
        /// "4" searches list_appListItemBig2. Mode "1" does nothing. Any other mode searches both
        /// AppList panels. When nothing matches, nothing happens.
        /// </summary>
        public void ShowAppInfoPage(string appid)
        {
            if (NewAppManager == "2" || MainWindowPostfix == "4")
            {
                foreach (var item in list_appListItemBig2)
                {
                    if (item.appId == appid)
                    {
                        item.GoToInfoPage();
                        break;
                    }
                }
            }
            else if (NewAppManager != "1")
            {
                // The "as" cast skips children that are not AppListItem, such as the
                // AppListCategoryItem headers that UserControl_Loaded adds to these same panels,
                // so headers cause no exception.
                foreach (var item in AppList.self.stackPanel1.Children)
                {
                    var item2 = item as AppListItem;
                    if (item2 != null)
                    {
                        if (item2.appId == appid)
                        {
                            item2.GoInfoPage();
                            // return, not break, so a match in the first panel stops the second
                            // panel from being searched.
                            return;
                        }
                    }
                }

                foreach (var item in AppList.self.stackPanel2.Children)
                {
                    var item2 = item as AppListItem;
                    if (item2 != null)
                    {
                        if (item2.appId == appid)
                        {
                            item2.GoInfoPage();
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// WPF can raise Loaded more than once, each time the control re-enters the visual tree.
        /// isLoaded makes the setup run once. It is set before any work, so a setup that fails
        /// partway is not tried again. Any exception skips the rest of the setup and is only
        /// logged.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isLoaded)
                {
                    isLoaded = true;

                    // The TW layout hides rows 2 and 3 of main_grid by giving them zero height,
                    // collapses the bottom and status borders, and moves StatusBar.self into
                    // myGrid2. The row indexes need at least four rows. With fewer, the exception
                    // aborts the rest of this setup.
                    if (Common.version_type == Common.VersionType.TW)
                    {
                        Application.Current.MainWindow.MinWidth = 510;

                        Grid main_grid = I4Framework.Prop.MainWindow.FindName("main_grid") as Grid;
                        if (main_grid != null)
                        {
                            main_grid.RowDefinitions[2].Height = new GridLength(0);
                            main_grid.RowDefinitions[2].MinHeight = 0;
                            main_grid.RowDefinitions[3].Height = new GridLength(0);
                            main_grid.RowDefinitions[3].MinHeight = 0;
                        }

                        Frame main_frame = I4Framework.Prop.MainWindow.FindName("main_frame") as Frame;
                        if (main_frame != null)
                        {
                            main_frame.Margin = new Thickness(-2, 0, -2, -2);
                        }

                        Border border_bottom = I4Framework.Prop.MainWindow.FindName("border_bottom") as Border;
                        if (border_bottom != null)
                        {
                            border_bottom.Visibility = Visibility.Collapsed;
                        }

                        Border border_status = I4Framework.Prop.MainWindow.FindName("border_status") as Border;
                        if (border_status != null)
                        {
                            border_status.Visibility = Visibility.Collapsed;
                            // Clearing the border's child releases whatever element it held. If
                            // that element is StatusBar.self, it must be released first, because a
                            // WPF element can have only one parent and adding it to myGrid2 while
                            // still parented would throw.
                            border_status.Child = null;

                            if (StatusBar.self != null)
                            {
                                StatusBar.self.Margin = new Thickness(0, 0, 0, 0);
                                // The status bar is placed at column 0 and spans three columns of
                                // myGrid2.
                                Grid.SetColumn(StatusBar.self, 0);
                                Grid.SetColumnSpan(StatusBar.self, 3);
                                myGrid2.Children.Add(StatusBar.self);
                            }
                        }

                        if (MainWindowExpander.self != null)
                        {
                            MainWindowExpander.self.Visibility = Visibility.Visible;
                        }
                    }

                    if (MainWindowPostfix == "4")
                    {
                        // Window size is restored before position.
                        RestoreWindowSize();
                        RestoreWindowPosition();

                        // The mcgo setting item also needs EnableMCgoSetting to be "1". The
                        // separator, alert-topic and change-hot items need only the MC version or
                        // the MC permission.
                        if (Common.version_type == Common.VersionType.MCTrader || Common.hasMCPermission)
                        {
                            if(Func.GetAppGlobalPermanentData("EnableMCgoSetting", "0", false) == "1")
                            {
                                menuItem_mcgo_setting.Visibility = Visibility.Visible;
                            }

                            separator_mc_command.Visibility = Visibility.Visible;
                            menuItem_mc_alertTopic.Visibility = Visibility.Visible;
                            menuItem_mc_changeHot.Visibility = Visibility.Visible;
                        }

                        if(Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                        }

                        // menu_systemSetting is taken out of main_menu before it is added under
                        // menu_setting, because a menu item can belong to only one parent. The
                        // isLoaded guard keeps this move from running twice.
                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;

                            main_menu.Items.Remove(menu_systemSetting);
                            menu_setting.Items.Add(menu_systemSetting);
                        }

                        // Each flag shows its items only when it is the exact string "1"; any
                        // other value collapses them. The second argument passed differs by key:
                        // "1" for risk, sliced, invest, market-convert, general, trade-preference
                        // and account-group, and "0" for layout, chasing, commission and
                        // adjusted-price.
                        if (Func.GetAppGlobalPermanentData("EnableLayout", "0", false) == "1")
                        {
                            menu_layout.Visibility = Visibility.Visible;
                            ImportLayouts();
                        }
                        else
                        {
                            menu_layout.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableRiskSetting", "1", false) == "1")
                        {
                            menuItem_risk_setting.Visibility = Visibility.Visible;
                            menuItem_risk_setting2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting2.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableChasingSetting", "0", false) == "1")
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_chasing_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableCommissionSetting", "0", false) == "1")
                        {
                            menuItem_commission_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_commission_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableSlicedSetting", "1", false) == "1")
                        {
                            menu_sliced.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menu_sliced.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("InvestGroupSetting", "1", false) == "1")
                        {
                            menuItem_invest_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_invest_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableAdjustedPriceSetting", "0", false) == "1")
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Visible;
                            // AdjustedPriceSetting is created here only when its flag is "1".
                            // Otherwise this method does not assign the field.
                            adjustedPriceSetting = new AdjustedPriceSetting();
                        }
                        else
                        {
                            menuItem_adjusted_price_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableMarketConvertSetting", "1", false) == "1")
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Visible;
                            menuItem_market_convert_setting2.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_market_convert_setting.Visibility = Visibility.Collapsed;
                            menuItem_market_convert_setting2.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableGeneralSetting", "1", false) == "1")
                        {
                            menuItem_general_setting.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_general_setting.Visibility = Visibility.Collapsed;
                        }

                        if (Func.GetAppGlobalPermanentData("EnableTradePreference", "1", false) == "1")
                        {
                            menuItem_trade_preference.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuItem_trade_preference.Visibility = Visibility.Collapsed;
                        }

                        // The overrides from here on must stay after the flag checks above. They
                        // collapse items that earlier steps may have shown: MCTraderSYTAVO hides
                        // connections, account group, risk and the MC items, and JALRELOR hides
                        // the MC items again.
                        if (TCSystemName.StartsWith("MCTraderSYTAVO"))
                        {
                            menu_connections.Visibility = Visibility.Collapsed;
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menuItem_risk_setting.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        if (TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                        {
                            separator_mc_command.Visibility = Visibility.Collapsed;
                            menuItem_mc_alertTopic.Visibility = Visibility.Collapsed;
                            menuItem_mc_changeHot.Visibility = Visibility.Collapsed;
                        }

                        if (Common.version_type == Common.VersionType.TW)
                        {
                            // Under TW, system update moves from main_menu to main_menu2, and the
                            // app store entry becomes the first item of menu_apps2.
                            main_menu.Items.Remove(menu_systemUpdate);
                            main_menu2.Items.Add(menu_systemUpdate);

                            menu_apps.Items.Remove(menu_appstore);
                            if (menu_apps2.Items.Count == 0)
                                menu_apps2.Items.Add(menu_appstore);
                            else
                                menu_apps2.Items.Insert(0, menu_appstore);
                        }

                        // This check runs last, so a value other than "1" collapses both
                        // account-group menus even where earlier steps left them visible.
                        if (Func.GetAppGlobalPermanentData("EnableTradeAccountGroup", "1", false) != "1")
                        {
                            menu_account_group.Visibility = Visibility.Collapsed;
                            menu_account_group_tc.Visibility = Visibility.Collapsed;
                        }

                        // The test menu depends only on DebugMode.txt existing. The path is joined
                        // by plain concatenation, so AppRootPath must end with a separator.
                        if (System.IO.File.Exists(Prop.AppRootPath + "DebugMode.txt"))
                            menu_test.Visibility = Visibility.Visible;
                    }

                    // Each handler is attached only when the named element exists in the main
                    // window, and a missing element is skipped without logging. btn_back,
                    // btn_unlock and passwordBox_unlock are kept in fields for later calls. The
                    // title-bar buttons wired here are shown, as the resize thumbs are where they
                    // are wired.
                    Image image_logo = I4Framework.Prop.MainWindow.FindName("image_logo") as Image;
                    if (image_logo != null)
                    {
                        image_logo.MouseLeftButtonUp += new MouseButtonEventHandler(image_logo_MouseLeftButtonUp);
                    }

                    Button btn_close = I4Framework.Prop.MainWindow.FindName("TCM_MainWindowClose") as Button;
                    if (btn_close != null)
                    {
                        btn_close.Click += new RoutedEventHandler(btn_close_Click);
                        btn_close.Visibility = Visibility.Visible;
                    }

                    // btn_back is kept in a field for EnableBackButton. If no element has that
                    // name, the field stays null and EnableBackButton does nothing.
                    btn_back = I4Framework.Prop.MainWindow.FindName("btn_back") as Button;
                    if (btn_back != null)
                    {
                        btn_back.Click += new RoutedEventHandler(btn_back_Click);
                        btn_back.Visibility = Visibility.Visible;
                    }

                    btn_unlock = I4Framework.Prop.MainWindow.FindName("TCM_btn_unlock") as Button;
                    if (btn_unlock != null)
                    {
                        btn_unlock.Click += new RoutedEventHandler(btn_unlock_Click);
                    }

                    // Enter in the unlock password box calls the same handler as the unlock
                    // button, through passwordBox_lock_KeyDown.
                    passwordBox_unlock = I4Framework.Prop.MainWindow.FindName("text_password") as PasswordBox;
                    if (passwordBox_unlock != null)
                    {
                        passwordBox_unlock.KeyDown += new KeyEventHandler(passwordBox_lock_KeyDown);
                    }

                    Button btn_exit = I4Framework.Prop.MainWindow.FindName("btn_logout") as Button;
                    if (btn_exit != null)
                    {
                        btn_exit.Click += new RoutedEventHandler(btn_exit_Click);
                        btn_exit.Visibility = Visibility.Visible;
                    }

                    Image image_feedback = I4Framework.Prop.MainWindow.FindName("image_feedback") as Image;
                    if (image_feedback != null)
                    {
                        image_feedback.MouseLeftButtonUp += new MouseButtonEventHandler(image_feedback_MouseLeftButtonUp);
                    }

                    TextBlock text_feedback = I4Framework.Prop.MainWindow.FindName("text_feedback") as TextBlock;
                    if (text_feedback != null)
                    {
                        text_feedback.MouseLeftButtonUp += new MouseButtonEventHandler(text_feedback_MouseLeftButtonUp);
                    }

                    // The first page shown: ShowApps "0" always goes to section 3. Otherwise
                    // ShowPage(1) runs only without postfix "4", where section 1 would open
                    // appStoreWin at startup. Under mode "2" or postfix "4" with MenuBar2.self
                    // set, ShowPage(3) opens the connection window, since p2 defaults to 1.
                    if (ShowApps == "0")
                    {
                        ShowPage(3);
                    }
                    else if (MainWindowPostfix != "4")
                    {
                        ShowPage(1);
                    }

                    // AppCategoryOrder is a comma-separated list of integers. Each value above
                    // zero adds a collapsed header with that text to both panels, and zero or
                    // negative values are skipped. Example: "2,0,5" adds headers "2" and "5" to
                    // each panel. An empty or non-numeric entry, as in "2,,5", makes int.Parse
                    // throw. The outer catch logs it and skips the rest of this setup.
                    if (AppList.self != null && AppCategoryOrder != "")
                    {
                        string[] split = AppCategoryOrder.Split(',');
                        for (int i = 0; i < split.Length; i++)
                        {
                            AppListCategoryItem item1 = new AppListCategoryItem();
                            AppListCategoryItem item2 = new AppListCategoryItem();
                            if (int.Parse(split[i]) > 0)
                            {
                                item1.cate = split[i];
                                item2.cate = split[i];
                                item1.text.Text = split[i];
                                item2.text.Text = split[i];
                                item1.Visibility = Visibility.Collapsed;
                                item2.Visibility = Visibility.Collapsed;
                                AppList.self.stackPanel1.Children.Add(item1);
                                AppList.self.stackPanel2.Children.Add(item2);
                            }
                        }
                    }

                    try
                    {
                        // These reads replace the fields after the earlier steps of this method
                        // have already used them. Only the title-bar and close-system wiring below
                        // sees the newly read MainWindowPostfix.
                        MainWindowPostfix = Func.GetAppCommonProperty("MainWindowPostfix", "").ToString();
                        AppExtendedResources = Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

                        if (MainWindowPostfix == "4")
                        {
                            FrameworkElement titleBar = I4Framework.Prop.MainWindow.FindName("I4F_MainWindowTitleBar") as FrameworkElement;
                            if (titleBar != null)
                            {
                                // Pressing the left button on the title bar calls
                                // borderGrid_MouseLeftButtonDown.
                                titleBar.MouseLeftButtonDown += borderGrid_MouseLeftButtonDown;
                            }

                            Button btn_closeSystem = I4Framework.Prop.MainWindow.FindName("btn_closeSystem") as Button;
                            if (btn_closeSystem != null)
                            {
                                btn_closeSystem.Click += btn_closeSystem_Click;
                                btn_closeSystem.Visibility = Visibility.Visible;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// For postfix "4" or "5", holding only Ctrl closes the system at once; Ctrl+Shift does not
        /// match. Otherwise the CloseOption from user_setting_file decides the action, and
        /// Common.IsTC4 forces "1". Other postfix values close with no prompt.
        /// </summary>
        private void btn_closeSystem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindowPostfix == "4" || MainWindowPostfix == "5")
                {
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                    {
                        I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, 
                            new string[] { "CloseSystem from btn_closeSystem_Click 1" });

                        bool closeFromUI = true;
                        CloseSystem(closeFromUI);
                    }
                    else
                    {
                        string closeOption = TCoreAPI.Util.ReadString("AppManager", "CloseOption", "",
                            user_setting_file, "utf-8");

                        if (Common.IsTC4)
                        {
                            closeOption = "1";
                        }

                        // With no stored option, the user is asked in a modal dialog, and the main
                        // window is grayed while it is open. The dialog is owned by the main
                        // window only when that window is shown.
                        if (closeOption == "")
                        {
                            GrayWindow(true);

                            CloseOptionWindow window = new CloseOptionWindow();
                            if (DoNotShowMainWindow != "1")
                            {
                                window.Owner = Application.Current.MainWindow;
                            }

                            if (MainWindowPostfix == "4" || MainWindowPostfix == "5")
                            {
                                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }

                            window.ShowDialog();

                            GrayWindow(false);

                            // A false DialogResult cancels the action. With true, "hide" maps to
                            // "1" and "close" to "2". The choice is saved and SETTING_CHANGED is
                            // sent only when do-not-show-again is checked; otherwise the dialog
                            // appears again next time. With no result, or no radio button checked,
                            // closeOption stays empty and neither branch below runs.
                            if (window.DialogResult.HasValue)
                            {
                                if (window.DialogResult.Value)
                                {
                                    if (window.radioBtn_hide.IsChecked == true)
                                    {
                                        closeOption = "1";
                                    }
                                    else if (window.radioBtn_close.IsChecked == true)
                                    {
                                        closeOption = "2";
                                    }

                                    if (window.checkBox_doNotShowAgain.IsChecked == true)
                                    {
                                        TCoreAPI.Util.WriteString("AppManager", "CloseOption", closeOption, user_setting_file, "utf-8");

                                        Func.SendMessage(this, MessageType.SETTING_CHANGED, null, "AppManager_ChangeCloseOption");
                                    }
                                }
                                else
                                {
                                    return;
                                }
                            }
                        }


                        // "1" hides only the main window and "2" calls CloseSystem. Any other
                        // stored value does nothing.
                        if (closeOption == "1")
                        {
                            Application.Current.MainWindow.Hide();
                        }
                        else if (closeOption == "2")
                        {
                            I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, 
                                new string[] { "CloseSystem from btn_closeSystem_Click 2" });

                            bool closeFromUI = true;
                            CloseSystem(closeFromUI);
                        }
                    }
                }
                else
                {
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, 
                        new string[] { "CloseSystem from btn_closeSystem_Click 3" });

                    bool closeFromUI = true;
                    CloseSystem(closeFromUI);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void text_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The feedback text and the feedback image open the same FeedbackUrl in a page shown
            // over the main window.
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false, false);
        }

        private void image_feedback_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            self.ShowWebPage(Application.Current.MainWindow, Func.GetAppGlobalPermanentData("FeedbackUrl", "", false), false, false);
        }

        /// <summary>
        /// HelpSite1 is looked up with the WebSite app property passed as the second argument. A
        /// non-empty value is started as a shell target. If anything fails, the error is logged and
        /// the same lookup is repeated to start iexplore with the URL as its argument.
        /// </summary>
        private void image_logo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string helpSite = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();
                if (helpSite != "")
                {
                    System.Diagnostics.Process.Start(new ProcessStartInfo(helpSite));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });

                string helpSite = Func.GetAppGlobalPermanentData("HelpSite1", Func.GetAppProperty("WebSite", "").ToString(), false).ToString();

                if (helpSite != "")
                {
                    System.Diagnostics.Process.Start("iexplore", helpSite);
                }
            }
        }

        /// <summary>
        /// From the app info page, Back returns to section 1. Otherwise the setting page goes back
        /// to page3 or page4, depending on which button has the selected style. That test compares
        /// Style objects by reference.
        /// </summary>
        private void btn_back_Click(object sender, RoutedEventArgs e)
        {
            if (Context.Content == AppInfoPage2.self)    // App詳細資訊
            {
                ShowPage(1);
            }
            else
            {
                Style style_select_setting = I4Framework.Func.GetResource("APPM.SystemSettingItem_Selected") as Style;
                if (SystemSettingPage.self.btn_trade.Style == style_select_setting)
                {
                    SystemSettingPage.self.Context.Content = page3;
                }
                else
                {
                    SystemSettingPage.self.Context.Content = page4;
                }

                EnableBackButton(false);
            }
        }

        /// <summary>
        /// Safe to call before UserControl_Loaded has found btn_back: a null field is skipped.
        /// </summary>
        public void EnableBackButton(bool isEnabled)
        {
            try
            {
                if (btn_back != null)
                {
                    btn_back.IsEnabled = isEnabled;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Every window other than the main one is hidden first, on both paths. Holding only Ctrl
        /// closes the system. Otherwise, in modes "1", "2" or postfix "4", each small app item with
        /// a visible and enabled cancel button is cancelled by calling its handler with null
        /// arguments. TCLogInOut(true) is called after that.
        /// </summary>
        public void btn_exit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[btn_exit_Click] start" });

                foreach (Window window in Application.Current.Windows)
                {
                    if (window != Application.Current.MainWindow)
                    {
                        window.Hide();
                    }
                }

                if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control)
                {
                    I4Framework.Func.SystemLogger(LogStatus.DEBUG, this,
                        new string[] { "CloseSystem from btn_exit_Click" });

                    bool closeFromUI = true;
                    CloseSystem(closeFromUI);
                }
                else
                {
                    // [Avoid] 回到登出頁面, btnCancel 卻依然存在
                    if (NewAppManager == "1" || NewAppManager == "2" ||
                        MainWindowPostfix == "4")
                    {
                        foreach (AppListItemSmall item in list_appListItemSmall)
                        {
                            if (item.btn_cancel.Visibility == Visibility.Visible &&
                                item.btn_cancel.IsEnabled)
                            {
                                item.btn_cancel_Click(null, null);
                            }
                        }
                    }

                    Func.SystemLogger(LogStatus.DEBUG, this, new string[] { "[btn_exit_Click] call TCLogInOut" });

                    TCLogInOut(true);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Key.Return and Key.Enter share one value in WPF, so either test matches the Enter key.
        /// Unlock then runs as if the button had been clicked.
        /// </summary>
        private void passwordBox_lock_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return ||
                    e.Key == Key.Enter)
                {
                    btn_unlock_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.FAIL, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
