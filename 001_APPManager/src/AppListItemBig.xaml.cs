using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Controls;
using TCoreAPI;
using System.Collections.Concurrent;
using APPManager.Download;
using System.Runtime.Serialization.Formatters.Binary;

namespace APPManager
{
    /// <summary>
    /// AppListItemBig.xaml 的互動邏輯
    /// </summary>
    public partial class AppListItemBig : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The application id is the key for the shared lookups: the localized name dictionary, the
        /// favourites list, and the per-app folders under AppFilesPath, appPath and ExternalPath.
        /// </summary>
        public string appId = "";
        public string appName = "";
        public string appVersion = "";
        public string appNewVersion = "";
        public string cate = "";
        public string appTimeStamp = "";
        public string statusCode = "";
        public string ExeFileName = "";
        public string appWorkingPath = "";
        public bool isReview = false;
        public bool needUpdate = false;
        public string IconFileName = "";
        public string forceUpdate = "";
        public System.Drawing.Image IconImage = null;
        public bool favorite = false;
        /// <summary>
        /// The constructor sets this to Copy only when the app's AppInfo.xml exists under
        /// AppFilesPath. Otherwise it keeps the None default.
        /// </summary>
        [System.ComponentModel.DefaultValue(DragDropEffects.None)]
        public DragDropEffects dragDropEffect { get; set; }
        /// <summary>
        /// Builds one tile in order: it resolves the display name, derives isReview from the update
        /// settings, loads the icon if the app is present, wires the click handlers, and shows the
        /// star that matches the shared favourites list.
        /// </summary>
        public AppListItemBig(string appid, string appname, string appnewversion, string status_code, string cate, string force_update)
        {
            InitializeComponent();
            appId = appid;

            // A localized name in MainContent.dict_appName overrides the appname argument, so the
            // displayed text follows the dictionary whenever it holds this id.
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                appname = MainContent.dict_appName[appId];
            }
            appName = appname;
            appNewVersion = appnewversion;
            statusCode = status_code;
            this.cate = cate;
            forceUpdate = force_update;
            // An UpdateBeta of "2" always sets isReview. An UpdateBeta of "1" sets it only when
            // OnlyRelease reads "0". For example, UpdateBeta "1" with OnlyRelease unset falls back
            // to "1", which gives false. Any other UpdateBeta gives false.
            if (MainContent.UpdateBeta == "2")
            {
                this.isReview = true;
            }
            else if (MainContent.UpdateBeta == "1" && $"{ Func.GetAppCommonProperty("OnlyRelease", "1") }" == "0")
            {
                this.isReview = true;
            }
            else
            {
                this.isReview = false;
            }
            // 正式版使用者不會收到測試版更新
            // 正式版使用者 1. UpdateBeta = 0  2.OnlyRelease = 1
            // (UpdateBeta = 0 或 1)　同時 OnlyRelease=1
            Func.SystemLogger(Define.LogStatus.Debug, null, "14 UpdateReview=" + Func.GetAppGlobalPermanentData("UpdateReview") + " OnlyRelease=" + Func.GetAppCommonProperty("OnlyRelease", "0"));
            this.text.Text = appName;
            // If AppInfo.xml is missing, the tile keeps no image, an empty IconFileName and no
            // drag effect.
            if (System.IO.File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                LoadExistImage();
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                dragDropEffect = DragDropEffects.Copy;
            }

            // Clicks on the border and on the image both launch the app. The star has its own
            // handler, so toggling a favourite goes through a separate path.
            border.MouseLeftButtonUp += Border_MouseLeftButtonUp;
            image.MouseLeftButtonUp += Image_MouseLeftButtonUp;
            image_star.MouseLeftButtonUp += Image_star_MouseLeftButtonUp;
            // A favourite shows the filled star, any other tile the empty one the toggle offers.
            if (MainContent.FavoriteApps.Contains(appid))
            {
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png", ImageFormat.Png);
                favorite = true;
            }
            else
            {
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star2.png", ImageFormat.Png);
            }
        }
        /// <summary>
        /// Flips the favourite flag and swaps the star picture, then AddToFavorite syncs the shared
        /// state and rewrites the file. Marking the event handled stops the routed event from
        /// bubbling further up the visual tree.
        /// </summary>
        private void Image_star_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (favorite)
            {
                favorite = false;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star2.png", ImageFormat.Png);
            }
            else
            {
                favorite = true;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png", ImageFormat.Png);
            }
            AddToFavorite();
            e.Handled = true;
        }
        /// <summary>
        /// 啟動Exe
        /// </summary>
        private void Image_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExecuteApp();
            e.Handled = true;
        }
        /// <summary>
        /// 啟動Exe
        /// </summary>
        private void Border_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ExecuteApp();
            e.Handled = true;
        }
        /// <summary>
        /// 把這程式加到常用功能或從常用功能移除
        /// </summary>
        private void Image_star_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (favorite)
            {
                favorite = false;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star2.png", ImageFormat.Png);
            }
            else
            {
                favorite = true;
                image_star.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/star1.png", ImageFormat.Png);
            }
            AddToFavorite();
            e.Handled = true;
        }
        /// <summary>
        /// Brings MainContent.FavoriteApps in line with the flag and mirrors the change into
        /// AppManagement2.self when that view exists. It then rewrites the whole favourites file
        /// from the shared list.
        /// </summary>
        private void AddToFavorite()
        {
            if (favorite)
            {
                // The Contains checks keep the shared list free of duplicates and make removal of
                // an absent id a no-op.
                if (!MainContent.FavoriteApps.Contains(appId))
                {
                    MainContent.FavoriteApps.Add(appId);
                }
                if (AppManagement2.self != null)
                {
                    AppManagement2.self.AddItem(appId);
                }
            }
            else
            {
                if (MainContent.FavoriteApps.Contains(appId))
                {
                    MainContent.FavoriteApps.Remove(appId);
                }
                if (AppManagement2.self != null)
                {
                    Logger.Debug(this, $".......2 AppManagement2.self.RemoveItem {appId}");
                    AppManagement2.self.RemoveItem(appId);
                }
            }
            // 寫入檔案
            System.IO.StreamWriter sw = new System.IO.StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
            string s = "";
            // The entries follow FavoriteApps order as "id;name" pairs joined by commas on one
            // line. A favourite with no tile in list_appListItemBig is left out. For example,
            // FavoriteApps [A, B] with a tile only for B named Calc writes "B;Calc". An empty list
            // writes a blank line.
            foreach (string appid in MainContent.FavoriteApps)
            {
                foreach (AppListItemBig item in MainContent.list_appListItemBig)
                {
                    if (appid == item.appId)
                    {
                        if (s.Length > 0)
                            s += ",";
                        s += appid + ";" + item.appName;
                        break;
                    }
                }
            }
            sw.WriteLine(s);
            sw.Close();
            Logger.Debug(this, $".........2 write favorite_apps.txt s={s}");
        }
        /// <summary>
        /// 執行程式
        /// </summary>
        public void ExecuteApp(string ExeName = "", bool askUpdate = true, bool doNotShowLoading = false, bool registerTCore = true)
        {
            string path = MainContent.appPath + appId + "\\";
            if (!System.IO.File.Exists(path + "AppInfo.xml"))
            {
                path = MainContent.ExternalPath + appId + "\\";
                if (!System.IO.File.Exists(path + "AppInfo.xml"))
                    return;
            }
            var appInfoMap = AppInfo.GetAppInfoMap(path + "AppInfo.xml", this, true);
            if (appInfoMap == null)
                return;

            // For example, appPath "C:\Apps\", appId "X1", APPDIR "bin" and APPEXE "run.exe" give
            // "C:\Apps\X1\bin\run.exe". A non-empty ExeName replaces this path entirely.
            string InitExePath = path + appInfoMap["APPDIR"] + "\\" + appInfoMap["APPEXE"];
            if (ExeName != "") InitExePath = ExeName;

            // name支援多語系
            string appName = appInfoMap["APPNAME"];
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                appName = MainContent.dict_appName[appId];
            }

            // A missing CATE falls back to empty and a missing FORCE falls back to "0" before they
            // are passed on.
            string cate = appInfoMap.ContainsKey("CATE") ? appInfoMap["CATE"] : "";
            string force = appInfoMap.ContainsKey("FORCE") ? appInfoMap["FORCE"] : "0";
            Func.SystemLogger(Define.LogStatus.Debug, this, $"[ExecuteApp] ExecuteApp {appId}");
            // The actual launch is delegated to the shared MainContent instance. askUpdate,
            // registerTCore and doNotShowLoading pass straight through from this method's
            // parameters.
            MainContent.self.ExecuteApp(InitExePath, appId, cate, "", appName, false, force, askUpdate, null, null, "", "", true, registerTCore, "", doNotShowLoading);
        }
        /// <summary>
        /// Only a PNG under AppFilesPath is used. If it is absent, the image keeps whatever source
        /// it already had.
        /// </summary>
        public void LoadExistImage()
        {
            string path = MainContent.AppFilesPath + appId + "\\";
            if (System.IO.File.Exists(path + "AppImg.png"))
            {
                image.Source = Func.GetImageFromFile(this, path + "AppImg.png", ImageFormat.Png);
            }
        }
    }
}
