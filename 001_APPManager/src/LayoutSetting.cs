/*
 * Lists the saved layout files, launches a layout's apps and saves the running apps as a layout.
 * The list is refilled from AppLayout_*.txt each time the page is loaded, and both buttons act on
 * the selected name. Loading reads an app id from each line, looks up that app's AppInfo.xml and
 * either launches it through MainContent.ExecuteApp, tagged with the layout name, or asks for a
 * re-download. Load and save failures are logged, not thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The layouts page: the saved layouts (AppLayout_&lt;name&gt;.txt beside the program, one app
    /// a line, its id first) with load and save. Loading starts each app of the layout with the
    /// layout's name; saving writes the apps now running.
    /// </summary>
    public class LayoutSetting : UserControl
    {
        public static LayoutSetting self;
        private readonly ListBox list = new ListBox { MinHeight = 120 };

        public LayoutSetting()
        {
            // Only an exact LayoutSetting claims this static, so creating a WorkSpace leaves
            // LayoutSetting.self unchanged and sets WorkSpace.self instead.
            if (GetType() == typeof(LayoutSetting)) self = this;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            Button load = new Button { Content = Func.GetResource("APPM.TW.k3201.03", "Import").ToString(), MinWidth = 80 };
            load.Click += (s, e) => { if (list.SelectedItem != null) LoadLayout(list.SelectedItem.ToString(), null); };
            Button save = new Button { Content = Func.GetResource("APPM.TW.k3201.04", "Export").ToString(), MinWidth = 80, Margin = new Thickness(6, 0, 0, 0) };
            // Export overwrites the selected layout's file with the apps running now.
            save.Click += (s, e) => { if (list.SelectedItem != null) SaveLayout(list.SelectedItem.ToString(), true); };
            buttons.Children.Add(load);
            buttons.Children.Add(save);
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(list);
            panel.Children.Add(buttons);
            Content = panel;
            // Substring(10) drops the ten-character "AppLayout_" prefix, so
            // "AppLayout_Morning.txt" is listed as "Morning". A missing root folder gives an empty
            // list.
            Loaded += (s, e) => list.ItemsSource = Directory.Exists(Prop.AppRootPath)
                ? Directory.GetFiles(Prop.AppRootPath, "AppLayout_*.txt").Select(f => Path.GetFileNameWithoutExtension(f).Substring(10)).ToList()
                : null;
        }

        /// <summary>
        /// AppRootPath is joined with no separator, so it must already end with one.
        /// </summary>
        private static string LayoutFile(string layoutName) => Prop.AppRootPath + "AppLayout_" + layoutName + ".txt";

        /// <summary>Starts the layout's apps with its name (appIds, when given, limits it to those apps).</summary>
        public void LoadLayout(string layoutName, string[] appIds)
        {
            try
            {
                string file = LayoutFile(layoutName);
                if (!File.Exists(file)) return;
                foreach (string line in File.ReadAllLines(file))
                {
                    // Only the first comma-separated field is read. Blank lines, and ids outside
                    // appIds when that filter is given, are skipped.
                    string appId = line.Split(',')[0].Trim();
                    if (appId == "" || (appIds != null && !appIds.Contains(appId))) continue;
                    string appFile = MainContent.appPath + appId + "\\AppInfo.xml";
                    var info = File.Exists(appFile) ? Download.AppInfo.GetAppInfoMap(appFile, this) : null;
                    // A missing or unparsable AppInfo.xml means the app is queued for re-download
                    // and is not launched.
                    if (info == null)
                    {
                        MainContent.self.ReDownloadErrorApp(appId);
                        continue;
                    }
                    // With appPath "C:\A\", id "x", APPDIR "bin" and APPEXE "x.exe", this gives
                    // "C:\A\x\bin\x.exe". A missing key leaves its part empty.
                    string exe = MainContent.appPath + appId + "\\" + (info.ContainsKey("APPDIR") ? info["APPDIR"] : "") + "\\" + (info.ContainsKey("APPEXE") ? info["APPEXE"] : "");
                    // The app name falls back to the id and FORCE to "0". The layout name is
                    // passed last so the launch is tied to this layout.
                    MainContent.self.ExecuteApp(exe, appId, info.ContainsKey("CATE") ? info["CATE"] : "", "", info.ContainsKey("APPNAME") ? info["APPNAME"] : appId,
                        false, info.ContainsKey("FORCE") ? info["FORCE"] : "0", true, null, null, "", "", true, false, layoutName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Writes the running apps (one id a line) as the layout; showMessage tells the user it is saved.</summary>
        public void SaveLayout(string layoutName, bool showMessage)
        {
            try
            {
                File.WriteAllLines(LayoutFile(layoutName), MainContent.RunningAppIds());
                if (showMessage) MainContent.self.ShowSystemTrayMessage(Common.login_window_title, layoutName);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}

namespace APPManager.SystemManager
{
    /// <summary>The workspaces (layouts) page of the NewAppManager "2" and floating layouts.</summary>
    public class WorkSpace : LayoutSetting
    {
        /// <summary>
        /// Hides the base self so that each page type keeps its own instance.
        /// </summary>
        public static new WorkSpace self;

        public WorkSpace()
        {
            self = this;
        }
    }
}
