/*
 * Builds a compact menu control whose items are shown or hidden by global app settings read once
 * in the constructor. Its page submenu is filled from files in the application's Pages folder each
 * time the control loads. Page items and the help item forward their clicks to handlers on
 * WidgetsContainerControl.self, so that shared instance has to be set before the menu is loaded or
 * clicked. The remaining button handlers only open the context menu attached to the clicked
 * button.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using I4Framework;
using WidgetsContainer.Views;

namespace WidgetsContainer
{
    /// <summary>
    /// MiniModeMenu.xaml 的交互逻辑
    /// </summary>
    public partial class MiniModeMenu : UserControl
    {
        public MiniModeMenu()
        {
            InitializeComponent();

            // Page items are added on Loaded rather than here. Loaded can fire again when the
            // control is re-added to the visual tree, which is why the handler skips pages already
            // listed.
            this.Loaded += MiniModeMenu_Loaded;

            // The setting must be exactly the string "1" to show the button; any other value hides
            // it. The assignment near the end of the constructor sets this button collapsed
            // regardless.
            if (Func.GetAppGlobalPermanentData("Master2_MiniModeWidget", "0", false) == "1")
                btn_widget.Visibility = Visibility.Visible;
            else
                btn_widget.Visibility = Visibility.Collapsed;
            //API文档
            if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("APIDocumentUrl", "", false)))
                menuItem_APIDocument.Visibility = Visibility.Collapsed;
            else
                menuItem_APIDocument.Visibility = Visibility.Visible;

            //官网
            if (Func.GetAppGlobalPermanentData("DisableWebSite", "", false) == "1")
                menuItem_WebSite.Visibility = Visibility.Collapsed;
            else
                menuItem_WebSite.Visibility = Visibility.Visible;

            //使用手册
            if (Func.GetAppGlobalPermanentData("DisableManual", "", false) == "1")
                menuItem_Manual.Visibility = Visibility.Collapsed;
            else
                menuItem_Manual.Visibility = Visibility.Visible;

            //学院
            if (Func.GetAppGlobalPermanentData("DisableSchool", "", false) == "1")
                menuItem_School.Visibility = Visibility.Collapsed;
            else
                menuItem_School.Visibility = Visibility.Visible;

            //在线客服
            if (string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("OnlineServiceUrl", "", false)))
                menuItem_OnlineService.Visibility = Visibility.Collapsed;
            else
                menuItem_OnlineService.Visibility = Visibility.Visible;

            // The first help separator is hidden only when all four of these items are hidden. The
            // online service item does not take part in this check.
            if (menuItem_APIDocument.Visibility == Visibility.Collapsed &&
                menuItem_WebSite.Visibility == Visibility.Collapsed &&
                menuItem_Manual.Visibility == Visibility.Collapsed &&
                menuItem_School.Visibility == Visibility.Collapsed)
            {
                separator_help1.Visibility = Visibility.Collapsed;
            }

            //N5.1.0.6 隐藏按钮
            btn_newPage.Visibility = Visibility.Collapsed;
            btn_setting.Visibility = Visibility.Collapsed;
            btn_widget.Visibility = Visibility.Collapsed;
            // These assignments run after every setting above. The new page, setting and widget
            // buttons therefore end up collapsed and the lite panel visible, whatever the settings
            // say.
            stackPanel_lite_widget.Visibility = Visibility.Visible;
        }

        private void MiniModeMenu_Loaded(object sender, RoutedEventArgs e)
        {
            // The root path is joined with no separator, so Prop.AppRootPath has to end with one
            // for the folder to be found.
            string folderPath = Prop.AppRootPath + "Pages";
            if (Directory.Exists(folderPath))
            {
                var files = Directory.GetFiles(folderPath);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        FileInfo fi = new FileInfo(file);
                        string name = fi.Name;
                        if (name.StartsWith("page_"))
                        {
                            // Replace removes every occurrence, not just the prefix, and the
                            // extension is kept: "page_main.xml" becomes "main.xml", and
                            // "page_a_page_b" becomes "a_b".
                            name = name.Replace("page_", "");
                        }

                        bool existPage = false;
                        foreach (var item in menu_newPage.Items)
                        {
                            if (item is MenuItem mi)
                            {
                                // A file counts as already listed when an item has the same
                                // display name or holds the same full path in its Tag. Two files
                                // whose stripped names match therefore yield only one item.
                                if (mi.Header.ToString() == name || mi.Tag.ToString() == fi.FullName)
                                {
                                    existPage = true;
                                    break;
                                }
                            }
                        }

                        if (!existPage)
                        {
                            MenuItem menuItem = new MenuItem();
                            menuItem.FontSize = 13;
                            menuItem.Header = name;
                            // The full path stored in Tag is what the duplicate check above
                            // compares against on the next load.
                            menuItem.Tag = fi.FullName;
                            menuItem.Click += WidgetsContainerControl.self.MenuItem_page_Click;

                            menu_newPage.Items.Add(menuItem);
                        }
                    }
                }
            }
        }

        private void btn_newPage_Click(object sender, RoutedEventArgs e)
        {
            menu_newPage.IsOpen = true;
        }

        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            if (btn_setting.ContextMenu != null)
            {
                btn_setting.ContextMenu.IsOpen = true;
            }
        }

        private void btn_widget_Click(object sender, RoutedEventArgs e)
        {
            if (btn_widget.ContextMenu != null)
            {
                btn_widget.ContextMenu.IsOpen = true;
            }
        }

        private void MenuItem_Help_Click(object sender, RoutedEventArgs e)
        {
            WidgetsContainerControl.self.MenuItem_Help_Click(sender, e);
        }

        private void btn_lite_Click(object sender, RoutedEventArgs e)
        {
            // Uses whichever button raised the event, so this handler can open the context menu of
            // any button it is attached to. A button without a context menu does nothing.
            Button btn = sender as Button;
            if (btn.ContextMenu != null)
            {
                btn.ContextMenu.IsOpen = true;
            }
        }
    }
}
