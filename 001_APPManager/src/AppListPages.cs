/*
 * Holds the WPF containers that the layouts fill with app rows, tiles and details. AppList,
 * AppList2, AppList3, AppManagement and AppManagement2 each keep the most recently built instance
 * in a static self, and each puts its panels in an auto-scrolling ScrollViewer. AppTileList and
 * the management panels add and remove items by instance or app id, taking care over WPF's
 * single-parent rule. AppInfoPage and AppInfoPage2 show one app from fields the caller sets before
 * LoadAppInfo runs; their buttons start the app through MainContent or install it through the
 * matching AppListItemSmall.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The app list of the classic layout: installed apps (stackPanel1) and the store's other apps
    /// (stackPanel2), each under its category header.
    /// </summary>
    public class AppList : UserControl
    {
        /// <summary>A queued app's download: a new install, or the download of an installed app's update.</summary>
        public enum UpdateAppOption { INSTALL_DOWNLOAD = 0, ONLY_DOWNLOAD = 1 }

        /// <summary>
        /// Set in the constructor, so a newer AppList replaces an earlier one here.
        /// </summary>
        public static AppList self;
        /// <summary>
        /// stackPanel1 sits above stackPanel2 in one scroll area.
        /// </summary>
        public readonly StackPanel stackPanel1 = new StackPanel(), stackPanel2 = new StackPanel();

        public AppList()
        {
            self = this;
            StackPanel both = new StackPanel();
            both.Children.Add(stackPanel1);
            both.Children.Add(stackPanel2);
            Content = new ScrollViewer { Content = both, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }
    }

    /// <summary>A category header in the classic app list (its code in cate, its name in text).</summary>
    public class AppListCategoryItem : UserControl
    {
        public string cate = "";
        public readonly TextBlock text = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(5, 8, 5, 2) };

        public AppListCategoryItem()
        {
            Content = text;
        }
    }

    /// <summary>Tiles of the store's apps (wrapPanel) in the NewAppManager "1" (AppList2) and "2"/floating (AppList3) layouts.</summary>
    public class AppTileList : UserControl
    {
        public readonly WrapPanel wrapPanel = new WrapPanel();

        public AppTileList()
        {
            Content = new ScrollViewer { Content = wrapPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddAppListItem(UserControl item)
        {
            // An element can have only one logical parent, so a tile still in another Panel is
            // taken out first; a parent that is not a Panel is left alone.
            if (item.Parent is Panel parent) parent.Children.Remove(item);
            wrapPanel.Children.Add(item);
        }

        public void RemoveAppListItem(string appId)
        {
            // ToList copies the children so removing inside the loop does not change the
            // collection being walked. Every AppListItemBig or AppListItemBig2 with the id goes;
            // other tiles stay.
            foreach (UserControl tile in wrapPanel.Children.Cast<UserControl>().ToList())
            {
                if ((tile as AppListItemBig)?.appId == appId || (tile as AppListItemBig2)?.appId == appId) wrapPanel.Children.Remove(tile);
            }
        }
    }

    public class AppList2 : AppTileList
    {
        public static AppList2 self;

        public AppList2()
        {
            self = this;
        }
    }

    public class AppList3 : AppTileList
    {
        public static AppList3 self;

        public AppList3()
        {
            self = this;
        }

        /// <summary>A store link (a category's page) in the AppManager's web page window.</summary>
        public void OpenLink(string url)
        {
            // Falls back to the main window when this control is not in a window.
            MainContent.self.ShowWebPage(Window.GetWindow(this) ?? Application.Current.MainWindow, url, false, false);
        }
    }

    /// <summary>The installed apps (stackPanel) of the NewAppManager "1", "2" and floating layouts.</summary>
    public class AppManagement : UserControl
    {
        public static AppManagement self;
        public readonly StackPanel stackPanel = new StackPanel();

        public AppManagement()
        {
            self = this;
            Content = new ScrollViewer { Content = stackPanel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        public void AddItem(AppListItemSmall item)
        {
            // The check keeps a row from being added twice to this panel.
            if (!stackPanel.Children.Contains(item)) stackPanel.Children.Add(item);
        }

        public void RemoveItem(AppListItemSmall item) => stackPanel.Children.Remove(item);
    }

    /// <summary>The floating layout's favourite apps: rows (stackPanel), or tiles (wrapPanel) for TC4.</summary>
    public class AppManagement2 : UserControl
    {
        public static AppManagement2 self;
        public readonly StackPanel stackPanel = new StackPanel();
        public readonly WrapPanel wrapPanel = new WrapPanel();

        public AppManagement2()
        {
            self = this;
            StackPanel both = new StackPanel();
            both.Children.Add(stackPanel);
            both.Children.Add(wrapPanel);
            Content = new ScrollViewer { Content = both, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
        }

        /// <summary>
        /// Picked at each call, so AddItem and RemoveItem use whichever panel Common.IsTC4 selects
        /// at that moment; the other panel stays empty.
        /// </summary>
        private Panel Items => Common.IsTC4 ? (Panel)wrapPanel : stackPanel;

        public void AddItem(string appId)
        {
            // The row must already be in MainContent.self.list_appListItemSmall2; an unknown id,
            // or a row already shown, changes nothing.
            AppListItemSmall2 item = MainContent.self.list_appListItemSmall2.FirstOrDefault(i => i.appId == appId);
            if (item != null && !Items.Children.Contains(item)) Items.Children.Add(item);
        }

        public void RemoveItem(string appId)
        {
            // Every row with the id is removed, from a copied list for the same reason as in
            // RemoveAppListItem.
            foreach (AppListItemSmall2 item in Items.Children.OfType<AppListItemSmall2>().Where(i => i.appId == appId).ToList()) Items.Children.Remove(item);
        }
    }

    /// <summary>An app's details in the classic layout: icon, name, installed and store versions, and its start button.</summary>
    public class AppInfoPage : UserControl
    {
        public static AppInfoPage self;
        /// <summary>
        /// The caller fills these before LoadAppInfo runs; exeFileName, statusCode and TSR are not
        /// read here.
        /// </summary>
        public string appId, appName, appVersion, appNewVersion, exeFileName, statusCode;
        public bool TSR;
        public readonly Image image = new Image { Width = 64, Height = 64, HorizontalAlignment = HorizontalAlignment.Left };
        protected readonly TextBlock text_name = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold }, text_version = new TextBlock();
        protected readonly StackPanel panel = new StackPanel { Margin = new Thickness(10) };
        public readonly Button btn_execute = new Button { Content = Func.GetResource("APPM.k1807", "Open").ToString(), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 80 };

        public AppInfoPage()
        {
            panel.Children.Add(image);
            panel.Children.Add(text_name);
            panel.Children.Add(text_version);
            panel.Children.Add(btn_execute);
            // appId is read at click time, so the button starts whichever app the page shows then.
            btn_execute.Click += (s, e) => MainContent.self.ExecRunAsApp(appId, "", true);
            Content = panel;
        }

        public void LoadAppInfo()
        {
            text_name.Text = appName;
            // "1.2" with a store version "1.3" shows "1.2 → 1.3"; an equal or empty store version
            // shows just "1.2".
            text_version.Text = appVersion == appNewVersion || string.IsNullOrEmpty(appNewVersion) ? appVersion : appVersion + " → " + appNewVersion;
        }
    }

    /// <summary>An app's details in the NewAppManager "2" layout: the tile's category, audience, tags (image_tag0-9, text_tag0-9) and its install and start buttons.</summary>
    public class AppInfoPage2 : AppInfoPage
    {
        /// <summary>
        /// new hides AppInfoPage.self; the two are separate fields.
        /// </summary>
        public static new AppInfoPage2 self;
        public readonly TextBlock text_category = new TextBlock(), text_targetAudience = new TextBlock();
        public readonly Button btn_install = new Button { Content = Func.GetResource("APPM.k1803", "Install").ToString(), HorizontalAlignment = HorizontalAlignment.Left, MinWidth = 80 };

        public AppInfoPage2()
        {
            // A NameScope of its own lets RegisterName below work, so FindName on this page finds
            // image_tag0 to image_tag9 and text_tag0 to text_tag9.
            NameScope.SetNameScope(this, new NameScope());
            panel.Children.Add(text_category);
            panel.Children.Add(text_targetAudience);
            panel.Children.Add(btn_install);
            WrapPanel tags = new WrapPanel();
            // Ten slots, 0 to 9 inclusive, each an icon followed by its text.
            for (int i = 0; i <= 9; i++)
            {
                Image tagImage = new Image { Width = 16, Height = 16 };
                TextBlock tagText = new TextBlock { Margin = new Thickness(2, 0, 8, 0) };
                RegisterName("image_tag" + i, tagImage);
                RegisterName("text_tag" + i, tagText);
                tags.Children.Add(tagImage);
                tags.Children.Add(tagText);
            }
            panel.Children.Add(tags);
            // Finds the row in MainContent.list_appListItemSmall by appId and installs with no
            // cancel button; when no row has the id nothing happens.
            btn_install.Click += (s, e) => MainContent.list_appListItemSmall.FirstOrDefault(i => i.appId == appId)?.DoUpdate(null, (int)AppList.UpdateAppOption.INSTALL_DOWNLOAD, false, false, false, true);
            // Runs on each Loaded, so fields set before the page is shown appear.
            Loaded += (s, e) => LoadAppInfo();
        }
    }
}
