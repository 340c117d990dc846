/*
 * Keeps the app menus in step with the set of apps. Each menu entry carries its app id in its Tag,
 * and that id is used to find, remove and open it. RemoveAppMenuItem deletes a matching entry from
 * menu_apps, or from menu_apps2 for the TW version type. AddAppMenuItem refuses an id already
 * present in either menu, copies an icon from list_appListItemSmall2 and inserts the entry in the
 * position set by AppItemOrder. item_Click, wired to every entry that AddAppMenuItem builds, opens
 * an installed app through its list item or otherwise shows a page and, under certain settings,
 * the app's info page.
 */
using CefSharp;
using CefSharp.Wpf;
using I4Framework;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>
        /// Removes only the first entry whose Tag text equals appid. A match in menu_apps returns
        /// at once, so menu_apps2 is searched only when menu_apps has no match. A MenuItem with a
        /// null Tag makes ToString throw, which ends the search and is logged by the catch below.
        /// </summary>
        public void RemoveAppMenuItem(string appid)
        {
            try
            {
                // The loop walks a snapshot array of the items, so removing from Items during the
                // loop does not disturb the enumeration.
                foreach (var item in menu_apps.Items.Cast<Object>().ToArray())
                {
                    if (item is MenuItem _menuItem)
                    {
                        if (_menuItem.Tag.ToString() == appid)
                        {
                            menu_apps.Items.Remove(_menuItem);
                            return;
                        }
                    }
                }

                // menu_apps2 is searched only for the TW version type; for other types an entry
                // held only there is left in place.
                if (Common.version_type == Common.VersionType.TW)
                {
                    foreach (var item in menu_apps2.Items.Cast<Object>().ToArray())
                    {
                        if (item is MenuItem _menuItem)
                        {
                            if (_menuItem.Tag.ToString() == appid)
                            {
                                menu_apps2.Items.Remove(_menuItem);
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged together with json_appIdList to show which app list was loaded
                // when removal failed.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace + " app list data = " + json_appIdList);
            }

        }

        /// <summary>
        /// Adds one entry per app id. Both menus are checked for a duplicate whatever the version
        /// type, so an id already present in either menu makes the call do nothing.
        /// </summary>
        public void AddAppMenuItem(string appid, string appname)
        {
            try
            {
                foreach (var item in menu_apps.Items.Cast<Object>().ToArray())
                {
                    if (item is MenuItem _menuItem)
                    {
                        if (_menuItem.Tag.ToString() == appid)
                        {
                            return;
                        }
                    }
                }

                foreach (var item in menu_apps2.Items.Cast<Object>().ToArray())
                {
                    if (item is MenuItem _menuItem)
                    {
                        if (_menuItem.Tag.ToString() == appid)
                        {
                            return;
                        }
                    }
                }

                // Tag holds the app id that RemoveAppMenuItem, the duplicate checks and item_Click
                // compare against.
                MenuItem menuItem = new MenuItem();
                menuItem.Header = appname;
                menuItem.Tag = appid;
                menuItem.Click += item_Click;

                // The icon comes from the first small list item with the same appId, shown at 16
                // by 16 with the same image Source. If no list item matches, the entry has no
                // icon.
                foreach (var item in list_appListItemSmall2)
                {
                    if (item.appId == appid)
                    {
                        Image appimage = new Image();
                        appimage.Source = item.image.Source;
                        appimage.Height = 16;
                        appimage.Width = 16;
                        menuItem.Icon = appimage;
                        break;
                    }
                }
                

                // For TW the entry goes into menu_apps2, otherwise into menu_apps. With an empty
                // AppItemOrder, or an empty menu, the entry is simply appended.
                if (Common.version_type == Common.VersionType.TW)
                {
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps2.Items.Count == 0)
                        {
                            menu_apps2.Items.Add(menuItem);
                        }
                        else
                        {
                            // The walk inserts the new entry before the first existing item that
                            // is not a MenuItem or has no Tag, or whose id is missing from
                            // AppItemOrder while the new id is listed, or whose id ranks after the
                            // new one. Example: AppItemOrder is [a, b, c] and the menu holds a, c.
                            // Adding b, a ranks 0, which is not after 1, so the walk moves on. c
                            // ranks 2, so b goes in front of c, giving a, b, c.
                            bool foundit = false;
                            foreach (var item in menu_apps2.Items.Cast<Object>().ToArray())
                            {
                                // The App Store entry is kept first, so no entry goes in front of it.
                                if (item == menu_appstore)
                                    continue;
                                MenuItem _menuItem = item as MenuItem;
                                // An item without a MenuItem type or Tag stops the walk, and the
                                // new entry goes directly in front of it whatever its rank.
                                if (_menuItem == null || _menuItem.Tag == null)
                                {
                                    // IndexOf is taken on the live collection. A missing item
                                    // (index -1) falls back to appending.
                                    int index = menu_apps2.Items.IndexOf(item);
                                    if (index >= 0)
                                    {
                                        menu_apps2.Items.Insert(index, menuItem);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(menuItem);
                                    }
                                    foundit = true;
                                    break;
                                }

                                int order1 = AppItemOrder.IndexOf(menuItem.Tag.ToString());
                                int order2 = AppItemOrder.IndexOf(_menuItem.Tag.ToString());
                                // Ranked apps go before unranked ones. If the new id is not in
                                // AppItemOrder, order1 is -1 and neither rank test can match, so
                                // only a Tag-less item stops the walk.
                                if (order2 < 0 && order1 >= 0)
                                {
                                    int index = menu_apps2.Items.IndexOf(_menuItem);
                                    if (index >= 0)
                                    {
                                        menu_apps2.Items.Insert(index, menuItem);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(menuItem);
                                    }
                                    foundit = true;
                                    break;
                                }
                                else if (order1 >= 0 && order2 >= 0 && order1 < order2)
                                {
                                    int index = menu_apps2.Items.IndexOf(_menuItem);
                                    if (index >= 0)
                                    {
                                        menu_apps2.Items.Insert(index, menuItem);
                                    }
                                    else
                                    {
                                        menu_apps2.Items.Add(menuItem);
                                    }
                                    foundit = true;
                                    break;
                                }
                            }
                            // No insertion point was found, for example when every existing entry
                            // ranks before the new one, so the entry goes to the end.
                            if (!foundit)
                            {
                                menu_apps2.Items.Add(menuItem);
                            }
                        }
                    }
                    else
                    {
                        menu_apps2.Items.Add(menuItem);
                    }
                }
                else
                {
                    // Same ordering rule for menu_apps, but no entry is skipped and IndexOf is not
                    // checked. This is safe only because each item comes from a snapshot taken
                    // just before any change.
                    if (AppItemOrder.Count > 0)
                    {
                        if (menu_apps.Items.Count == 0)
                        {
                            menu_apps.Items.Add(menuItem);
                        }
                        else
                        {
                            bool foundit = false;
                            foreach (var item in menu_apps.Items.Cast<Object>().ToArray())
                            {
                                MenuItem _menuItem = item as MenuItem;
                                if (_menuItem == null || _menuItem.Tag == null)
                                {
                                    int index = menu_apps.Items.IndexOf(item);
                                    menu_apps.Items.Insert(index, menuItem);
                                    foundit = true;
                                    break;
                                }

                                int order1 = AppItemOrder.IndexOf(menuItem.Tag.ToString());
                                int order2 = AppItemOrder.IndexOf(_menuItem.Tag.ToString());
                                if (order2 < 0 && order1 >= 0)
                                {
                                    int index = menu_apps.Items.IndexOf(_menuItem);
                                    menu_apps.Items.Insert(index, menuItem);
                                    foundit = true;
                                    break;
                                }
                                else if (order1 >= 0 && order2 >= 0 && order1 < order2)
                                {
                                    int index = menu_apps.Items.IndexOf(_menuItem);
                                    menu_apps.Items.Insert(index, menuItem);
                                    foundit = true;
                                    break;
                                }
                            }
                            if (!foundit)
                            {
                                menu_apps.Items.Add(menuItem);
                            }
                        }
                    }
                    else
                    {
                        menu_apps.Items.Add(menuItem);
                    }


                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles clicks on the entries built by AddAppMenuItem. A sender that is not a MenuItem
        /// causes a NullReferenceException, which the catch logs. An entry with a null Tag is
        /// ignored.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem senderControl = sender as MenuItem;
                if (senderControl.Tag == null)
                {
                    return;
                }
                string _appId = senderControl.Tag.ToString();
                // An app counts as installed when AppInfo.xml exists under AppFilesPath followed
                // by its id, so AppFilesPath must end with a separator.
                if (File.Exists(AppFilesPath + _appId + "\\AppInfo.xml") == true)
                {
                    foreach (var item in list_appListItemSmall2)
                    {
                        if (item.appId == _appId)
                        {
                            // Opening an installed app reuses the small list item's own mouse-up
                            // handler on its image. The event args are passed as null, so that
                            // handler must not read them.
                            item.image_MouseLeftButtonUp(item.image, null);
                            break;
                        }
                    }
                }
                else
                {
                    ShowPage(1, 1, "", "", true);
                    // ShowPage runs for every app that is not installed. The app's info page is
                    // opened only when AppListURL is unset, the version type is EvviViaOEM, and
                    // IsM2 is false.
                    if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("AppListURL", "", false)) && Common.version_type == Common.VersionType.EvviViaOEM && !Common.IsM2)
                    {
                        // Only the first AppListItem in AppList.self.stackPanel2 with the same
                        // appId is opened. Children of any other type are skipped.
                        foreach (var item in AppList.self.stackPanel2.Children)
                        {
                            if (item is AppListItem appListItem2)
                            {
                                if (appListItem2.appId == _appId)
                                {
                                    appListItem2.GoInfoPage();
                                    break;
                                }
                            }
                        }
                    }
                 }
              }
            catch (Exception ex)
            {
                // Any failure in the click path, including a missing AppList.self, is logged
                // instead of being raised to the menu.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
