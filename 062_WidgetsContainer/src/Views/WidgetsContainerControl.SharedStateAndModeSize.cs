/*
 * Holds the static state shared by every WidgetsContainerControl instance, plus the mode switch
 * that resizes and moves the application's main window. ChangeMode picks one of three paths from
 * an integer mode. Mini applies the stored normal size. MiniEx saves the current size and position
 * into the MainWindow_* fields and shrinks the window to the mini size. Any other value restores
 * those saved fields and centres the window on its screen. Mini and MiniEx also move the shared
 * UserInfoView.self between the main window's stackPanel_buttons and this control's own panel, and
 * the other helpers publish HISTORYCACHE_STATUS topics through ConnectChecker.QuoteAPI.
 */
using CommonControl;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json.Linq;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using TCoreAPI;
using TCoreService;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using Control = System.Windows.Controls.Control;
using Menu = System.Windows.Controls.Menu;
using MessageBox = System.Windows.MessageBox;
using Screen = System.Windows.Forms.Screen;
using StatusBar = System.Windows.Controls.Primitives.StatusBar;
using StatusBarItem = System.Windows.Controls.Primitives.StatusBarItem;
using TextBox = System.Windows.Controls.TextBox;

namespace WidgetsContainer.Views
{
    [TemplatePart(Name = "PART_MdiContainer", Type = typeof(MdiContainer))]
    [TemplatePart(Name = "PART_Menu", Type = typeof(System.Windows.Controls.Menu))]
    /// <summary>
    /// WidgetsContainerControl.xaml 的互動邏輯
    /// </summary>
    public partial class WidgetsContainerControl : System.Windows.Controls.UserControl
    {
        private enum LoadLayoutType
        {
            Layout, Page
        }

        private static readonly ICommonLogs CommonLogs = WidgetsContainerModule.CommonLogs;

        public static WidgetsContainerControl self = null;
        /// <summary>
        /// Lower-cased once when the type is initialised, so the "mctrader" prefix test in
        /// ChangeMode compares lower-case text; ProfileKey below reads the same setting without
        /// lower-casing it.
        /// </summary>
        public static string TCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "").ToLower();
        private static string browserMode = Func.GetAppGlobalPermanentData("Master2_BrowserMode", "0");

        public static bool isChildWindow = false;
        public static WorkSpaceSettings workSpaceSettings = null;

        private static Window thisWindow = null;

        /// <summary>
        /// Read once at type initialisation and kept as text; the id stays the same for the life of
        /// the process.
        /// </summary>
        private static string CurrentProcessId = Process.GetCurrentProcess().Id.ToString();

        public static string VIP_NAME = "";
        public static string DCoreExpireAt_API = "";
        public static string DCoreExpireAt_PD = "";

        public static bool IsApiUser = false;

        public static double StickyDistance = 15;

        public static Dictionary<string, string> dict_regionType_title = new Dictionary<string, string>(); // for child windows (new window loading widget) title (replace widget title)
        public static Dictionary<string, string> dict_regionType_title2 = new Dictionary<string, string>(); // use charting type (WEB/TV) to choose MenuContext
        public static Dictionary<int, string> dict_mdichild_widgetTitle = new Dictionary<int, string>(); // for title bar replace widget title, e.q. Snapshot from window title change to widget title (WEB CHART)

        public static Dictionary<string, MenuContext> dict_regionType_menuContext = new Dictionary<string, MenuContext>(); // for child windows (menu context display current loading widget)
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>(); // For widgets loads another widget in maximize, it will create new child window to load it.
        public static Dictionary<string, string> dict_NewChildWindow = new Dictionary<string, string>();
        public static Dictionary<string, List<FrameworkElement>> dict_RegionTypeView = new Dictionary<string, List<FrameworkElement>>();
        public static Dictionary<string, FrameworkElement> dict_sourceGuid_RegionTypeView = new Dictionary<string, FrameworkElement>();

        private static double workingArea_left = 0.0;
        private static double workingArea_right = 0.0;
        private static double workingArea_top = 0.0;
        private static double workingArea_bottom = 0.0;

        private static List<double> list_workingArea_h = new List<double>();
        private static List<double> list_workingArea_v = new List<double>();

        public static bool IsAutoResize = true;

        private static Dictionary<int, string> dict_hashCode_controlName = new Dictionary<int, string>();
        private static Dictionary<int, string> dict_hashCode_startUpParam = new Dictionary<int, string>();

        static string ProfileKey = "M2_Status_" + Func.GetAppGlobalPermanentData("TCSystemName", "");
        /// <summary>
        /// ConcurrentQueue lets producers and the worker_SendProfileData thread, which calls
        /// DequeueSendProfileData on each pass, share this queue without a lock.
        /// </summary>
        static ConcurrentQueue<Tuple<int, string, int, string>> sendProfileDataQueue = new ConcurrentQueue<Tuple<int, string, int, string>>();
        static Worker_SendProfileData worker_SendProfileData = null;

        private void InsertUserInfoViewToMainWindow()
        {
            try
            {
                // Child windows skip this, so only the top-level instance puts the user info view
                // into the main window.
                if (!isChildWindow)
                {
                    var stackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                    if (stackPanel_buttons != null)
                    {
                        // A WPF element can have only one parent, so inserting UserInfoView.self
                        // while it already sits in another panel would throw; the insert happens
                        // only when it is detached.
                        if (UserInfoView.self.Parent == null)
                        {
                            stackPanel_buttons.Children.Insert(0, UserInfoView.self);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Faild, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void ClearTVChartExistGuid()
        {
            try
            {
                // Only the top-level instance writes this key, so opening a child window leaves
                // the stored value in place.
                if (!isChildWindow)
                {
                    CommonLogs.Debug(this, "clear TVChart TVChart_ExistGuid in " + UserSettingINI);
                    Util.WriteString("TVChart", "TVChart_ExistGuid", null, UserSettingINI, "utf-8");
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Faild, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void SendLoadOKToPriraDor()
        {
            // Blocks the calling thread for 50 ms before publishing status 4; TopicPublish takes
            // its value by reference, so an empty string is boxed into param first.
            Thread.Sleep(50);
            object param = "";
            ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 4, "", ref param);
            CommonLogs.Debug(this, "[SendLoadOKToPriraDor] TopicPublish HISTORYCACHE_STATUS 4");
        }

        void SendTotalWindowCountToPriraDor()
        {
            // The count is read on the calling thread before the task starts, so the background
            // publish never touches the combo box.
            int count = comboBox_layouts.Items.Count;
            ThreadStart callback = delegate
            {
                object param = count;
                ConnectChecker.QuoteAPI.TopicPublish("HISTORYCACHE_STATUS", 3, "", ref param);
                CommonLogs.Debug(this, "[SendTotalWindowCountToPriraDor] TopicPublish HISTORYCACHE_STATUS 3 " + count.ToString());
            };
            Task task = new Task(callback.Invoke);
            task.Start();
        }

        void ChangeMode(int mode, bool needChangePosition = true)
        {
            PresentationSource presentationSource = PresentationSource.FromVisual(Application.Current.MainWindow);
            // TransformFromDevice.M11 converts device pixels to WPF units, for example 0.6667 at
            // 150% scaling; it falls back to 1.0 when the main window has no presentation source
            // yet.
            double scale2 = (presentationSource != null && presentationSource.CompositionTarget != null) ? presentationSource.CompositionTarget.TransformFromDevice.M11 : 1.0;

            // Mini path: applies the stored normal size, forces the normal window state and moves
            // the user info view back into the main window's button panel.
            if (mode == Convert.ToInt32(ModeType.Mini))
            {
                try
                {
                    //[ChangeMode] 1 normal
                    Application.Current.MainWindow.Height = Prop.WindowNormalHeight;
                    Application.Current.MainWindow.Width = Prop.WindowNormalWidth;

                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Height=" + Application.Current.MainWindow.Height);
                    CommonLogs.Debug(this, "[ChangeMode] 1 MainWindow.Width=" + Application.Current.MainWindow.Width);

                    // The fallback runs after the stored size has been applied, so a stored height
                    // below 100 first reaches the window and is then replaced by 759 x 1440 in the
                    // next check.
                    if (Prop.WindowNormalHeight < 100)
                    {
                        Prop.WindowNormalHeight = 759;
                        Prop.WindowNormalWidth = 1440;
                    }
                    if (Application.Current.MainWindow.Height < 100)
                    {
                        Application.Current.MainWindow.Height = 759;
                        Application.Current.MainWindow.Width = 1440;

                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Height=" + Application.Current.MainWindow.Height);
                        CommonLogs.Debug(this, "[ChangeMode] 2 MainWindow.Width=" + Application.Current.MainWindow.Width);
                    }
                    Application.Current.MainWindow.WindowState = WindowState.Normal;

                    // The move is started from a task and marshalled back with Dispatcher.Invoke;
                    // any failure, such as the main panel not being found, is swallowed so the
                    // mode change still completes.
                    ThreadStart callback = delegate
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                // The view is removed from this control's panel before being
                                // inserted elsewhere, because it may belong to only one parent.
                                stackPanel_buttons.Children.Remove(UserInfoView.self);
                                (I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel).Children.Insert(0, UserInfoView.self);
                            }));
                        }
                        catch { }
                    };
                    Task task = new Task(callback.Invoke);
                    task.Start();
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }
            else if (mode == Convert.ToInt32(ModeType.MiniEx))
            {
                // A single-widget app or a control without an MDI container has no mini-extended
                // layout, so nothing is saved or resized.
                if (bSingleWidgetApp || PART_MdiContainer == null)
                {
                    return;
                }

                try
                {
                    MainWindow_MinHeight = Application.Current.MainWindow.MinHeight;
                    MainWindow_MinWidth = Application.Current.MainWindow.MinWidth;
                    // The size is saved only when it is larger than the mini size, so switching
                    // while already at mini size keeps the earlier full size. For example, with
                    // MiniMode_Height 60 and a current height of 60, MainWindow_Height keeps its
                    // previous value.
                    if (Application.Current.MainWindow.Height > MiniMode_Height)
                    {
                        MainWindow_Height = Application.Current.MainWindow.Height;
                    }
                    if (Application.Current.MainWindow.Width > MiniMode_Width)
                    {
                        MainWindow_Width = Application.Current.MainWindow.Width;
                    }
                    MainWindow_Top = Application.Current.MainWindow.Top;
                    MainWindow_Left = Application.Current.MainWindow.Left;

                    Application.Current.MainWindow.MinHeight = MiniMode_Height;
                    Application.Current.MainWindow.MinWidth = MiniMode_Width;
                    Application.Current.MainWindow.Height = MiniMode_Height;
                    // Except for systems whose name starts with "mctrader", the window is snapped
                    // to the top edge that GetCurrentScreenBound reports for the current screen.
                    if (!TCSystemName.StartsWith("mctrader"))
                    {
                        double left = 0, top = 0, right = 0, bottom = 0;
                        GetCurrentScreenBound(ref left, ref top, ref right, ref bottom);
                        WidgetsContainerControl.thisWindow.Top = top;
                    }
                    Application.Current.MainWindow.Width = MiniMode_Width;
                    ChangeMiniModeWindowWidth();

                    CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Height=" + Application.Current.MainWindow.Height);
                    CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Width=" + Application.Current.MainWindow.Width);
                    CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Left=" + Application.Current.MainWindow.Left);
                    CommonLogs.Debug(this, "[ChangeMode] 5 MainWindow.Top=" + Application.Current.MainWindow.Top);
                    CommonLogs.Debug(this, "[ChangeMode] needChangePosition=" + needChangePosition);

                    // Keeps the shrunken window from sitting above the top of the desktop.
                    if (Application.Current.MainWindow.Top < 0)
                    {
                        Application.Current.MainWindow.Top = 0;

                        CommonLogs.Debug(this, "[ChangeMode] 6 MainWindow.Top=" + Application.Current.MainWindow.Top);
                    }

                    // The window is recentred horizontally on the screen whose scaled working area
                    // spans the saved left edge. If no screen matches, Left is left unchanged.
                    if (needChangePosition || Application.Current.MainWindow.Left == 0)
                    {
                        var screens_len = Screen.AllScreens.Length;
                        for (var i = 0; i < screens_len; i++)
                        {
                            Rectangle screen_bound = Screen.AllScreens[i].WorkingArea;
                            if (screen_bound.Left * scale2 <= MainWindow_Left && MainWindow_Left <= screen_bound.Right * scale2)
                            {
                                // The working-area width is an int, so it is halved with integer
                                // division before scaling. Example: a working area from 0 to 1920
                                // at scale 1 gives 0 + 960 - 350 = 610.
                                Application.Current.MainWindow.Left = screen_bound.Left * scale2 + (screen_bound.Right - screen_bound.Left) / 2 * scale2 - 350;
                                break;
                            }
                        }
                    }

                    // The main panel is looked up here on the calling thread, and the task only
                    // captures the result.
                    var mainStackPanel_buttons = I4Framework.Prop.MainWindow.FindName("stackPanel_buttons") as StackPanel;
                    ThreadStart callback = delegate
                    {
                        try
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                mainStackPanel_buttons.Children.Remove(UserInfoView.self);
                                stackPanel_buttons.Children.Insert(0, UserInfoView.self);
                            }));
                        }
                        catch { }
                    };
                    Task task = new Task(callback.Invoke);
                    task.Start();
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }
            }
            else
            {
                try
                {
                    // Restore path: turns off content sizing, shows the MDI container and
                    // reapplies the minimum sizes and size captured by the MiniEx path.
                    Application.Current.MainWindow.SizeToContent = SizeToContent.Manual;

                    if (PART_MdiContainer != null)
                    {
                        PART_MdiContainer.Visibility = Visibility.Visible;
                    }

                    //[ChangeMode] 3 normal
                    Application.Current.MainWindow.MinHeight = MainWindow_MinHeight;
                    Application.Current.MainWindow.MinWidth = MainWindow_MinWidth;
                    Application.Current.MainWindow.Height = MainWindow_Height;
                    Application.Current.MainWindow.Width = MainWindow_Width;

                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinHeight=" + Application.Current.MainWindow.MinHeight);
                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.MinWidth=" + Application.Current.MainWindow.MinWidth);
                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Height=" + Application.Current.MainWindow.Height);
                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.Width=" + Application.Current.MainWindow.Width);
                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualHeight=" + Application.Current.MainWindow.ActualHeight);
                    CommonLogs.Debug(this, "[ChangeMode] 3 MainWindow.ActualWidth=" + Application.Current.MainWindow.ActualWidth);

                    // Same fallback as the Mini path: a stored or applied height below 100 is
                    // replaced by 759 x 1440.
                    if (Prop.WindowNormalHeight < 100)
                    {
                        Prop.WindowNormalHeight = 759;
                        Prop.WindowNormalWidth = 1440;
                    }
                    if (Application.Current.MainWindow.Height < 100)
                    {
                        Application.Current.MainWindow.Height = 759;
                        Application.Current.MainWindow.Width = 1440;

                        CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Height=" + Application.Current.MainWindow.Height);
                        CommonLogs.Debug(this, "[ChangeMode] 4 MainWindow.Width=" + Application.Current.MainWindow.Width);
                    }

                    // Default used when no screen's working area contains the saved left edge; in
                    // that case Left is not changed either.
                    Application.Current.MainWindow.Top = 0.0;

                    var screens_len = Screen.AllScreens.Length;
                    for (var i = 0; i < screens_len; i++)
                    {
                        Rectangle screen_bound = Screen.AllScreens[i].WorkingArea;
                        if (screen_bound.Left * scale2 <= MainWindow_Left && MainWindow_Left <= screen_bound.Right * scale2)
                        {
                            // Centres the window on the matching screen. Example: a working area
                            // of 0..1920 by 0..1040 at scale 1 with a 1440 x 759 window gives Top
                            // = 520 - 379.5 = 140.5 and Left = 960 - 720 = 240.
                            Application.Current.MainWindow.Top = screen_bound.Top * scale2 + (screen_bound.Bottom - screen_bound.Top) / 2 * scale2 - Application.Current.MainWindow.Height / 2;
                            Application.Current.MainWindow.Left = screen_bound.Left * scale2 + (screen_bound.Right - screen_bound.Left) / 2 * scale2 - Application.Current.MainWindow.Width / 2;
                            break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CommonLogs.Error(this, ex);
                }

                // This sits outside the try block, so it runs after the resize even when the
                // resize threw.
                if (!bSingleWidgetApp && PART_MdiContainer != null)
                {
                    PART_MdiContainer.EnableMdiContainerSizeChanged(true);
                }
            }
        }
    }
}
