/*
 * Builds the startup splash window's title text and logo from resources, app settings and marker
 * files under the app root. The title starts from a resource and gets a culture postfix. It gets a
 * "(SIM)" tag when SessionType.ini names SIM, and DebugMode.txt replaces it completely. The logo
 * comes from a configured image file or from AppLogo.ico, and in debug mode AppLogo2.ico replaces
 * it. On Loaded, the border and message colours are switched for the "Dark" theme.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using I4Framework;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.IO;
using Xceed.Wpf.Toolkit;

namespace APPManager
{
    /// <summary>
    /// StartupWindow.xaml 的互動邏輯
    /// </summary>
    public partial class StartupWindow : Window
    {
        public StartupWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            this.Loaded += StartupWindow_Loaded;

            // If the login-window title resource is empty, the app name resource is used instead.
            string title = Func.GetResource("App.LoginWindowTitle", "").ToString();
            if (title == "")
            {
                title = Func.GetResource("App.Name", "").ToString();
            }
            // The postfix is looked up per culture through the key "Postfix." plus
            // Prop.AppCulture.
            title += Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "", false);
            try
            {
                string sessionType = "";
                string SessionTypeFile = Prop.AppRootPath + "SessionType.ini";
                // The last non-blank trimmed line wins. For lines "REAL", "", " SIM " the value is
                // "SIM", so the SIM tag is appended. A missing file or a read error leaves the
                // title without the tag.
                if (File.Exists(SessionTypeFile))
                {
                    string[] Lines = File.ReadAllLines(SessionTypeFile);
                    foreach (var line in Lines)
                    {
                        if (line.Trim() == "") continue;
                        sessionType = line.Trim();
                    }
                }
                if (sessionType == "SIM")
                {
                    title += Func.GetResource("TCoreLogin.k042", "(SIM)").ToString();
                }
            }
            catch (Exception) { }
            
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
            {
                // DebugMode.txt replaces the whole title built above, postfix and SIM tag
                // included, with the system name plus " (DebugMode)".
                title = Func.GetAppGlobalPermanentData("TCSystemName", "", false) + " (DebugMode)";
            }
            text_name.Text = title;
            string LogoName = Func.GetAppCommonProperty("SplashScreen.AppLogo", "").ToString();
            if (LogoName != "")
            {
                // A configured logo name is loaded from the Images folder under the absolute
                // dictionaries path. The window icon is left unchanged in that case.
                image_logo.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/" + LogoName, ImageFormat.Png,true);
            }
            else
            {
                if(File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo.ico"))
                {
                    string rpath = Prop.AppDictionariesRPath;
                    // The existence check uses the absolute path, but the image is loaded through
                    // a siteoforigin pack URI built from the relative path. It is used both as the
                    // window icon and as the logo image.
                    Uri resourceUri = new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo.ico");
                    this.Icon = BitmapFrame.Create(resourceUri);
                    image_logo.Source = this.Icon;
                }
            }

            //debug mode
            if (File.Exists(Prop.AppRootPath + "DebugMode.txt"))
            {
                // In debug mode AppLogo2.ico, when present, overrides whatever logo and icon were
                // set above.
                if (File.Exists(Prop.AppDictionariesAPath + "Images/AppLogo2.ico"))
                {
                    string rpath = Prop.AppDictionariesRPath;
                    Uri resourceUri = new Uri("pack://siteoforigin:,,,/" + rpath + "Images/AppLogo2.ico");
                    this.Icon = BitmapFrame.Create(resourceUri);
                    image_logo.Source = this.Icon;
                }
            }
        }

        private void StartupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainContent.AppExtendedResources == "Dark")
                {
                    // These colours are applied at Loaded rather than in the constructor. A
                    // failure is logged and the default colours stay.
                    border.BorderBrush = new BrushConverter().ConvertFromString("#575757") as Brush;
                    border.Background = new BrushConverter().ConvertFromString("#2D2D30") as Brush;
                    text_msg.Foreground = new BrushConverter().ConvertFromString("#D1D1D1") as Brush;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region Icon to ImageSource
        public static ImageSource ToImageSource(System.Drawing.Icon icon)
        {
            // Int32Rect.Empty takes the whole icon bitmap from its native handle. The icon must
            // not be disposed before this call.
            return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        #endregion
    }
}
