/*
 * A tile control for one catalogued app. The constructor fills the labels, works out review mode
 * from global settings, checks the app's local info file to decide which buttons show, and
 * subscribes to per-app progress messages. Installing is handed to the matching small list item.
 * Launching goes through the main content's ExecuteApp. Clicking the tile copies the tile's state
 * into the shared info page singleton. Toggling the star updates the shared favorites list and the
 * management page, then rewrites a favorites text file built from the big-tile list. If no icon is
 * on disk when the control loads, it downloads one on a worker thread and marshals the result back
 * to the UI thread.
 */
using I4Framework;
using APPManager.Download;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Microsoft.Win32;
using System.Management;
using System.DirectoryServices;
using I4Framework.Serializable;
using TCoreAPI;
using System.Drawing.Imaging;

namespace APPManager
{
    /// <summary>
    /// AppListItemBigX.xaml 的互動邏輯   
    /// </summary>
    public partial class AppListItemBig2 : UserControl
    {
        /// <summary>
        /// Copied to the info page by GoToInfoPage.
        /// </summary>
        public string statusCode = "";
        /// <summary>
        /// Set only in the constructor, from MainContent.UpdateBeta and the OnlyRelease common
        /// property.
        /// </summary>
        public bool isReview = false;
        public bool needUpdate = false;
        public String appId = "";
        public String appName = "";
        public String appVersion = "";
        /// <summary>
        /// The version offered by the catalog; it is passed through to the info page.
        /// </summary>
        public String appNewVersion = "";
        public String cate = "";
        public String appTimeStamp = "";
        public String ExeFileName = "";
        public String appWorkingPath = "";
        public String IconFileName = "";
        public String forceUpdate = "";
        /// <summary>
        /// The downloaded icon as a System.Drawing image, decoded from the same stream that feeds
        /// the WPF image.Source.
        /// </summary>
        public System.Drawing.Image IconImage = null;
        /// <summary>
        /// Bound to the progress bar. Its Ratio combines download and unzip progress into one 0–100
        /// scale; see OnFrameworkMessageEx.
        /// </summary>
        public AppListItemData data = new AppListItemData();
        [System.ComponentModel.DefaultValueAttribute(System.Windows.DragDropEffects.None)]
        public System.Windows.DragDropEffects dragDropEffect { get; set; }

        /// <summary>
        /// Tracks whether appId is in MainContent.FavoriteApps. It is set once at construction and
        /// flipped by the star handlers.
        /// </summary>
        public bool favorite = false;
        /// <summary>
        /// The passed app name is replaced by the MainContent.dict_appName entry when one exists
        /// for this id. Whether the app counts as installed depends on whether its AppInfo.xml
        /// exists, not on any parameter.
        /// </summary>
        public AppListItemBig2(String appid, String appname, String appnewversion, String status_code, String cate, String force_update, String target_audience)
        {
            InitializeComponent();
            // The DataContext is set before the progress messages are registered, so the first
            // Ratio update already reaches the bar.
            progress_bar.DataContext = data;

            appId = appid;              
            if (MainContent.dict_appName.ContainsKey(appId))
            {
                appname = MainContent.dict_appName[appId];
            }
            appName = appname;
            appNewVersion = appnewversion;
            statusCode = status_code;
            this.cate = cate;
            forceUpdate = force_update;

            text_targetAudience.Text = target_audience;

            // If UpdateBeta is "2", review is always on. If it is "1", review is on only when
            // OnlyRelease is "0"; because that property defaults to "1", review is off when the
            // property is unset. Any other UpdateBeta value turns review off.
            if (MainContent.UpdateBeta == "2")
            {
                isReview = true;
            }
            else if (MainContent.UpdateBeta == "1")
            {
                if (Func.GetAppCommonProperty("OnlyRelease", "1").ToString() == "0")
                {
                    isReview = true;
                }
                else
                {
                    isReview = false;
                }
            }
            else
            {
                isReview = false;
            }

            text.Text = appName;
            // Category descriptions are keyed by the category code followed directly by
            // Prop.AppCulture, with no separator. If the key is missing, the label keeps its XAML
            // default text.
            if (MainContent.hash_cate_des.ContainsKey(cate + Prop.AppCulture))
            {
                text_category.Text = MainContent.hash_cate_des[cate + Prop.AppCulture].ToString();
            }

            // When the main window is not meant to be shown, the favorite star is hidden.
            if (MainContent.DoNotShowMainWindow == "1")
            {
                image_star.Visibility = Visibility.Collapsed;
            }

            // An AppInfo.xml under AppFilesPath marks the app as present. The tile then loads the
            // stored image, points IconFileName at the stored icon, allows copy dragging, hides
            // the install button and enables the star. ExecuteApp searches appPath and
            // ExternalPath instead of this root.
            if (File.Exists(MainContent.AppFilesPath + appid + "\\AppInfo.xml"))
            {
                LoadExistImage();
                IconFileName = MainContent.AppFilesPath + appid + "\\AppImg.ico";
                dragDropEffect = System.Windows.DragDropEffects.Copy;
                btn_install.Visibility = Visibility.Hidden;
                image_star.IsEnabled = true;
                // If the info file fails to parse, the error is ignored, and the launch and
                // coming-soon buttons keep their XAML defaults.
                try
                {
                    Property<string, string> m = AppInfo.GetAppInfoMap(MainContent.AppFilesPath + appid + "\\AppInfo.xml", this);
                    if (m != null)
                    {
                        String comingsoon = "";
                        if (m.ContainsKey("COMINGSOON"))
                        {
                            comingsoon = m["COMINGSOON"];
                        }
                        // A coming-soon app swaps the launch button for the coming-soon button.
                        // The EvviViaOEM variant leaves both buttons unchanged. A .url target
                        // relabels the launch button to "Go".
                        if (comingsoon == "1")
                        {
                            if (Common.version_type != Common.VersionType.EvviViaOEM)
                            {
                                btn_execute.Visibility = Visibility.Hidden;
                                btn_comingSoon.Visibility = Visibility.Visible;
                            }
                        }
                        else
                        {
                            if (Common.version_type != Common.VersionType.EvviViaOEM)
                            {
                                btn_execute.Visibility = Visibility.Visible;
                                btn_comingSoon.Visibility = Visibility.Hidden;
                            }
                            // The extension check runs on a lower-cased copy, so ".URL" and ".url"
                            // both relabel the button.
                            if (m.ContainsKey("APPEXE") && m["APPEXE"].ToLower().EndsWith(".url"))
                            {
                                btn_execute.Content = Func.GetResource("APPM.k2005", "Go").ToString(); //Go
                            }
                        }

                    }
                }
                catch (Exception)
                {
                }
            }

            // The handlers are attached after the initial state is set, so none of them can run
            // against half-built fields.
            border.MouseLeftButtonUp += border_MouseLeftButtonUp;
            image_star.MouseLeftButtonUp += image_star_MouseLeftButtonUp;
            btn_execute.Click += btn_execute_Click;
            btn_install.Click += btn_install_Click;
            // The Loaded event starts the icon download only when no stored image was found above.
            Loaded += AppListItemBig2_Loaded;

            // The star's first image comes from the shared favorites list, matching the favorite
            // flag.
            if (MainContent.FavoriteApps.Contains(appid))
            {
                image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", ImageFormat.Png);
                favorite = true;
            }
            else
            {
                image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", ImageFormat.Png);
            }
            // The group names carry appId, so each tile reacts only to its own app's progress.
            // OnFrameworkMessageEx compares against these exact strings, so both places must
            // change together.
            Func.RegisterMessage(this, "UpdateDownloadProgressBarValue" + appId);
            Func.RegisterMessage(this, "UpdateUnzipProgressBarValue" + appId);

            // The dark theme restyles the text and buttons and fixes the tile at 250 by 180 with a
            // 10-unit border margin.
            if (MainContent.AppExtendedResources == "Dark")
            {
                if (Common.version_type != Common.VersionType.EvviViaOEM)
                {
                    border.Cursor = System.Windows.Input.Cursors.Arrow;
                }
                text.Foreground = Brushes.White;
                text_category.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                text_targetAudience.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;
                btn_execute.Style = Func.GetResource("ButtonSquare", null) as System.Windows.Style;
                btn_install.Style = Func.GetResource("ButtonSquare", null) as System.Windows.Style;
                btn_comingSoon.Style = Func.GetResource("ButtonSquare", null) as System.Windows.Style;
                btn_execute.Foreground = Brushes.White;
                btn_install.Foreground = Brushes.White;
                btn_comingSoon.Foreground = new System.Windows.Media.BrushConverter().ConvertFromString("#d1d1d1") as System.Windows.Media.Brush;

                border.Margin = new Thickness(10);
                Width = 250;
                Height = 180;
            }
        }
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree. The null check, and
        /// the same check inside StartDownloadImage, prevent a second download once an image is
        /// set.
        /// </summary>
        private void AppListItemBig2_Loaded(object sender, RoutedEventArgs e)
        {
            if (image.Source == null)
            {
                StartDownloadImage();
            }
        }

        /// <summary>
        /// Progress values are parsed from the message text. Download percent maps to the first
        /// half of the bar and unzip percent to the second half: a download value of 60 gives 30,
        /// and an unzip value of 40 gives 70. A null group or unparsable data throws, and the
        /// exception is logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "UpdateDownloadProgressBarValue" + appId)
                {
                    double ratio = double.Parse(MsgData.ToString()) / 2.0;
                    data.Ratio = ratio;
                }
                else if (Group.ToString() == "UpdateUnzipProgressBarValue" + appId)
                {
                    double ratio = double.Parse(MsgData.ToString()) / 2.0 + 50.0;
                    data.Ratio = ratio;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The install button delegates to the first small list item with the same appId. If no
        /// small item matches, the click does nothing.
        /// </summary>
        private void btn_install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (var item in MainContent.list_appListItemSmall)
                {
                    if (item.appId == appId)
                    {
                        item.DoUpdate(null, 1, false, false, false, true);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// An empty name makes ExecuteApp build the executable path from AppInfo.xml. Marking the
        /// event handled keeps ancestors that listen for Click from also reacting.
        /// </summary>
        private void btn_execute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ExecuteApp("");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Flips the flag and the star image, then persists the change. Marking the event handled
        /// stops the bubbling mouse-up from reaching ancestor handlers, such as the border's
        /// handler that opens the info page.
        /// </summary>
        private void image_star_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (favorite)
                {
                    favorite = false;
                    image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", ImageFormat.Png);
                }
                else
                {
                    favorite = true;
                    image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", ImageFormat.Png);
                }

                AddToFavorite();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Creates the shared info page on first use and reuses it afterwards. Each call overwrites
        /// its fields with this tile's values, including the current visibility, content and
        /// enabled state of the install and launch buttons. Then it shows the page in the main
        /// content area and enables the back button.
        /// </summary>
        public void GoToInfoPage()
        {
            try
            {
                if (AppInfoPage2.self == null)
                {
                    AppInfoPage2.self = new AppInfoPage2();
                }
                AppInfoPage2.self.appId = appId;
                AppInfoPage2.self.appName = appName;
                AppInfoPage2.self.image.Source = image.Source;

                AppInfoPage2.self.appVersion = appVersion;
                AppInfoPage2.self.appNewVersion = appNewVersion;
                AppInfoPage2.self.exeFileName = ExeFileName;
                AppInfoPage2.self.statusCode = statusCode;

                AppInfoPage2.self.text_category.Text = text_category.Text;
                AppInfoPage2.self.text_targetAudience.Text = text_targetAudience.Text;

                AppInfoPage2.self.btn_install.Visibility = btn_install.Visibility;
                AppInfoPage2.self.btn_install.Content = btn_install.Content;
                AppInfoPage2.self.btn_install.IsEnabled = btn_install.IsEnabled;
                AppInfoPage2.self.btn_execute.Visibility = btn_execute.Visibility;
                AppInfoPage2.self.btn_execute.Content = btn_execute.Content;
                AppInfoPage2.self.btn_execute.IsEnabled = btn_execute.IsEnabled;

                // Ten tag slots, 0 through 9, are matched by control name. If a slot is missing on
                // either side it is skipped. Each copied tag uses the source image's tooltip as
                // its caption, and a slot with no image has both its image and caption hidden.
                for (int i = 0; i <= 9; i++)
                {
                    Image ii = appTag.FindName("image" + i) as Image;
                    Image iii = AppInfoPage2.self.FindName("image_tag" + i) as Image;
                    TextBlock iiii = AppInfoPage2.self.FindName("text_tag" + i) as TextBlock;
                    if (ii != null && iii != null && iiii != null)
                    {
                        iii.Source = ii.Source;
                        if (ii.ToolTip != null)
                        {
                            iiii.Text = ii.ToolTip.ToString();
                        }
                        else
                        {
                            iiii.Text = "";
                        }

                        if (iii.Source == null)
                        {
                            iii.Visibility = Visibility.Hidden;
                            iiii.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            iii.Visibility = Visibility.Visible;
                            iiii.Visibility = Visibility.Visible;
                        }
                    }
                }

                // The page is swapped in only after every field is copied, so it never shows the
                // previous tile's data.
                MainContent.self.Context.Content = AppInfoPage2.self;
                MainContent.self.EnableBackButton(true);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            GoToInfoPage();
        }

        /// <summary>
        /// Performs the same toggle and save as image_star_MouseLeftButtonUp.
        /// </summary>
        private void image_star_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (favorite)
                {
                    favorite = false;
                    image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite.png", ImageFormat.Png);
                }
                else
                {
                    favorite = true;
                    image_star.Source = (ImageSource)Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/favorite_checked.png", ImageFormat.Png);
                }

                AddToFavorite();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            e.Handled = true;
        }
        /// <summary>
        /// Brings the shared list, the management page and the favorites file in line with the
        /// favorite flag. The list gains no duplicate ids, and removal is skipped when the id is
        /// absent. The file is then rebuilt from scratch.
        /// </summary>
        private void AddToFavorite()
        {
            try
            {
                if (favorite)
                {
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
                        Logger.Debug(this, ".......3 AppManagement2.self.RemoveItem " + appId);
                        AppManagement2.self.RemoveItem(appId);
                    }
                }
                // This StreamWriter constructor overwrites any existing file, so the line written
                // below replaces every earlier entry.
                StreamWriter sw = new StreamWriter(Prop.AppGlobalRootPath + "favorite_apps.txt");
                String s = "";
                // Entries follow the order of FavoriteApps and are written as "id;name" joined by
                // commas. For example, favorites A and B with names Alpha and Beta produce
                // "A;Alpha,B;Beta". An id with no big tile is left out of the file but stays in
                // the list, and an empty list writes a blank line.
                foreach (String id in MainContent.FavoriteApps)
                {
                    foreach (AppListItemBig2 item in MainContent.list_appListItemBig2)
                    {
                        if (id == item.appId)
                        {
                            if (s.Length > 0)
                            {
                                s = s + ",";
                            }
                            s = s + id + ";" + item.appName;
                            break;
                        }
                    }
                }

                sw.WriteLine(s);
                sw.Close();
                Logger.Debug(this, ".........3 write favorite_apps.txt s=" + s);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Looks up the app's info file under appPath first, then under ExternalPath, and returns
        /// without a message if neither has it. The executable path, display name, category and
        /// force flag are then passed to MainContent.self.ExecuteApp together with the caller's
        /// options.
        /// </summary>
        public void ExecuteApp(String ExeName = "", bool askUpdate = true, bool doNotShowLoading = false, bool registerTCoreDLL = false)
        {
            try
            {
                String appFolderPath = MainContent.appPath + appId + "\\";
                if (File.Exists(appFolderPath + "AppInfo.xml") == false)
                {
                    appFolderPath = MainContent.ExternalPath + appId + "\\";
                    if (File.Exists(appFolderPath + "AppInfo.xml") == false)
                    {
                        return;
                    }
                }

                Property<string, string> m = AppInfo.GetAppInfoMap(appFolderPath + "AppInfo.xml", this);
                if (m == null)
                {
                    return;
                }
                // The default target is built from folder, APPDIR and APPEXE. For example, folder
                // "D:\Apps\x1\", APPDIR "bin" and APPEXE "run.exe" give "D:\Apps\x1\bin\run.exe".
                // A non-empty ExeName replaces the whole path.
                String exe = appFolderPath + m["APPDIR"] + "\\" + m["APPEXE"];
                if (ExeName != "")
                {
                    exe = ExeName;
                }
                String appname = m["APPNAME"];
                if (MainContent.dict_appName.ContainsKey(appId))
                {
                    appname = MainContent.dict_appName[appId];
                }
                // A missing CATE becomes an empty string, and a missing FORCE becomes "0".
                String cate = m.ContainsKey("CATE") ? m["CATE"] : "";
                String forceupdate = m.ContainsKey("FORCE") ? m["FORCE"] : "0";
                bool executeMoreThanOnce = true;

                // With main window postfix "4", the app is launched with executeMoreThanOnce set
                // to false.
                if (MainContent.MainWindowPostfix == "4")
                {
                    executeMoreThanOnce = false;
                }

                Func.SystemLogger(I4Framework.Define.LogStatus.INFO, this, "[ExecuteApp] ExecuteApp " + appId);

                MainContent.self.ExecuteApp(exe, appId, cate, "", appname, false, forceupdate, askUpdate, null, null, "", "", executeMoreThanOnce, registerTCoreDLL, "", doNotShowLoading);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only AppImg.png is read. If it is absent, image.Source stays null, which lets the Loaded
        /// handler start a download.
        /// </summary>
        public void LoadExistImage()
        {
            try
            {
                String appFolderPath = MainContent.AppFilesPath + appId + "\\";
                if (File.Exists(appFolderPath + "AppImg.png"))
                {
                    image.Source = (ImageSource)Func.GetImageFromFile(this, appFolderPath + "AppImg.png", ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns at once if an image is already shown. Otherwise it optionally shows the loading
        /// animation and runs the download on a new MTA thread, so the UI thread is not blocked. On
        /// success the completed handler hides the indicator; the failure handler only logs, so the
        /// indicator stays visible after a failure.
        /// </summary>
        public void StartDownloadImage(bool showLoading = true)
        {
            try
            {
                if (image.Source != null)
                {
                    return;
                }
                if (showLoading)
                {
                    DownloadInfoIndicator.GifSource = Prop.AppDictionariesAPath + "Images\\loading.gif";
                    DownloadInfoIndicator.Visibility = Visibility.Visible;
                }
                Thread imageDownloadThread = new Thread(() =>
                {
                    try
                    {
                        AppImage appImg = new AppImage();
                        // Both handlers are subscribed before Download is called, so a result
                        // raised during that call is not missed.
                        appImg.OnCompletedEvent += new AppImage.DownloadCompletedDelegate(appImg_OnCompletedEvent);
                        appImg.OnFailedEvent += new AppImage.DownloadFailedDelegate(appImg_OnFailedEvent);
                        appImg.Download(appId, MainContent.isReviewVersion);
                    }
                    catch (Exception ex1)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                    }
                });
                imageDownloadThread.SetApartmentState(ApartmentState.MTA);
                imageDownloadThread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Only I4EventArgs carry a failure message. Other argument types are ignored, and nothing
        /// on the tile changes.
        /// </summary>
        private void appImg_OnFailedEvent(object sender, EventArgs e)
        {
            try
            {
                I4EventArgs e1 = e as I4EventArgs;
                if (e1 == null)
                {
                    return;
                }
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e1.Data.ToString());
                return;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The sender must be the AppImage that did the download, because its memory stream holds
        /// the image bytes. The controls are updated through the Dispatcher because they belong to
        /// the UI thread, while the event may be raised elsewhere.
        /// </summary>
        private void appImg_OnCompletedEvent(object sender, EventArgs e)
        {
            try
            {
                AppImage appImg = sender as AppImage;
                if (appImg == null)
                {
                    return;
                }
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate()
                {
                    try
                    {
                        // The same stream is used twice. FromStream decodes it as a System.Drawing
                        // image, and GetBuffer hands the underlying byte array to ImageFromBuffer
                        // for the WPF source.
                        IconImage = System.Drawing.Image.FromStream(appImg.ImageMemStream);                        
                        image.Source = (ImageSource)Func.ImageFromBuffer(appImg.ImageMemStream.GetBuffer());                        
                        DownloadInfoIndicator.Visibility = Visibility.Collapsed;
                    }
                    catch (Exception ex1)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex1.Message + Environment.NewLine + ex1.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
