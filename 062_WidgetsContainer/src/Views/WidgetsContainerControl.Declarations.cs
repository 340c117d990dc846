/*
 * Declares the constants, settings, state fields and constructor that the other partial pieces of
 * WidgetsContainerControl rely on. Construction runs in a fixed order: InitializeComponent loads
 * the XAML, then the instance and the current SynchronizationContext are stored in statics, the
 * menu grid is bound to a new view model, and the host services are resolved from the
 * ServiceLocator. After that it creates the UserInfoView, sets the top menu styles, keeps some
 * event platforms in fields and subscribes handlers on others. Field initializers run before the
 * constructor body, and static fields once per process, so app properties and command-line keys
 * such as SILENTMODE= are read before any of this.
 */
using CommonServiceLocator;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Menu;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WidgetsContainer.ViewModels;
using WPF.MDI;
using Timer = System.Threading.Timer;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// The declarations the other pieces of WidgetsContainerControl use: the constructor (host
    /// services, event platforms, the handlers the MDI windows and widgets publish to), the
    /// message names exchanged with child windows, and the window's state.
    /// </summary>
    public partial class WidgetsContainerControl
    {
        #region Messages between the main window and its child windows (on ProcessMessageTopic)

        /// <summary>
        /// Every message below travels on this topic as a plain string, so changing any of these
        /// texts changes what is sent and matched.
        /// </summary>
        private const string ProcessMessageTopic = "ProcessMessageServiceTopicName";
        private const string CLOSE = "CLOSE_";
        private const string CLOSE_WINDOW = "CloseWindow";
        private const string SAVE_LAYOUT = "SaveLayout";
        private const string SAVE_LAYOUT_AND_CLOSE = "SaveLayoutAndClose";
        private const string SAVE_LAYOUT_FROM_CHILD = "SaveLayoutFromChild";
        private const string SAVE_PAGE = "SAVE_PAGE=";
        private const string CHANGE_NAME = "CHANGE_NAME=";
        private const string CHANGE_FAVORITE = "CHANGE_FAVORITE";
        private const string WAKE_UP_SILENT_WINDOW = "WakeUpSilentWindow";

        // Keys of a child window's start argument ("WINTYPE=CHILD,StartArg=...,...").
        private const string WINTYPE = "WINTYPE=";
        private const string START_ARG = "StartArg=";
        private const string START_REGIONTYPE = "StartRegionType=";
        private const string WINNAME = "WINNAME=";
        private const string PAGENAME = "PAGENAME=";
        /// <summary>
        /// ReadStartArgument reads this key when the field m_silent_mode is initialized: from the
        /// argument "WINTYPE=CHILD,SILENTMODE=1,PID=42", the token "SILENTMODE=1" gives 1.
        /// </summary>
        private const string SILENT_MODE = "SILENTMODE=";

        /// <summary>Page files in WorkSpace are "page_" + the page name ("page_last" is the last one).</summary>
        private const string PAGE_FILE = "page_";

        private enum ModeType
        {
            Mini,
            MiniEx,
        }

        #endregion

        #region Host services and event platforms

        /// <summary>
        /// Static, so it holds the context of whichever instance was constructed last. It is null
        /// when the constructor runs on a thread that has no SynchronizationContext.
        /// </summary>
        public static SynchronizationContext sync;
        public static IQuoteService _quoteService;
        internal ISymbolInfoService _symbolInfoService;
        public IGobalSetting _gobalSetting;
        private readonly IMenuManagerFactory menuManagerFactory;
        private readonly IMenuManager menuManager;
        private readonly WidgetsContainerControlViewModel viewModel;
        /// <summary>
        /// A new value is made for each instance, so two containers in one process never share it.
        /// </summary>
        private readonly Guid guid = Guid.NewGuid();
        private IEventPlatform openWidgetEventPlatform, orderTypeMatrixUpdateEventPlatform, selectSymbolPlatform, SilentModePlatform,
            addWidgetToMdiEventPlatform, changeModeByWidgetContainerEventPlatform, closeMdiChildByWidgetContainerEventPlatform;

        #endregion

        #region Settings read at start

        /// <summary>
        /// Static readonly, so the common property is read once per process; changing it later has
        /// no effect until the program restarts. Any non-empty value makes bSingleWidgetApp true.
        /// </summary>
        private static readonly string AutoLoadWiget = Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
        /// <summary>A single-widget app (AutoLoadWiget set) shows one widget and no menu.</summary>
        private static readonly bool bSingleWidgetApp = !string.IsNullOrEmpty(AutoLoadWiget);
        /// <summary>
        /// Falls back to "0" when the permanent data has no Master2_MenuStyle entry.
        /// </summary>
        private readonly string Master2_MenuStyle = Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0");
        /// <summary>
        /// Resolved beside the entry assembly, the same folder ConfigStore builds its WorkSpace
        /// path from.
        /// </summary>
        private readonly string UserSettingINI = new FileInfo(Assembly.GetEntryAssembly().Location).Directory.FullName + @"\UserSetting.ini";
        private readonly string win_position_file = Prop.AppRootPath + "DetachWindowList.ini";
        private readonly List<string> ToolWindowRegionTypes = new List<string> { "SymbolPicker.Views.SymbolInfoPickerView", "SymbolPicker2.Views.SymbolPickerView" };
        private readonly List<string> OpenInDetachWindowRegionTypes = new List<string> { "FlashOrderBox", "TVChart", "IVRankList", "OIList", "WatchListView" };
        /// <summary>Child windows started ahead, hidden, so a new page opens at once (0: none).</summary>
        private readonly int Prepare_Window_Count = ParseInt(Func.GetAppGlobalPermanentData("PrepareWindowCount", "0"));
        /// <summary>Flash order boxes made ahead, hidden (0: none).</summary>
        private readonly int Prepare_FlashOrderBox_Count = ParseInt(Func.GetAppGlobalPermanentData("PrepareFlashOrderBoxCount", "0"));
        private readonly double MiniMode_Width = 800, MiniMode_Height = 40;

        #endregion

        #region Window state

        public int MiniMode;
        /// <summary>
        /// isLayoutLoadedOK and isFirstTimePrepare start true; all the other flags start false.
        /// </summary>
        private bool isInitialized, needStartRegionType, isLayoutLoadedOK = true, isFirstTimePrepare = true, rtd_status, multiScreenVertical,
            flag_App_InstalledMCAppList, bPreparingFlashOrderBox, bPreparingFlashOrderBox_detach;
        private string workSpaceName = "", windowName = "", pageName = "", start_regionType = "";
        private readonly string workSpaceName_last = PAGE_FILE + "last";
        /// <summary>1: started hidden as a spare window, 2: a spare single-widget window; given by the parent as SILENTMODE=.</summary>
        private int m_silent_mode = ReadStartArgument(SILENT_MODE);
        private int m_parent_pid, m_expireType = int.MinValue, start_silent_window_delay_time, focus_mdichild_hashcode;
        private Process parent_process;
        private WindowState previous_windowState = WindowState.Normal;
        private double MainWindow_Width, MainWindow_Height, MainWindow_MinWidth, MainWindow_MinHeight, MainWindow_Top, MainWindow_Left;
        /// <summary>
        /// Starts at construction time rather than DateTime.MinValue, so the first time difference
        /// measured from it is small.
        /// </summary>
        private DateTime drag_time = DateTime.Now;
        private Timer saveTimer, saveWindowSizeTimer, timer_Expire, menuTimeTimer, gcTimer, timer_CheckParentProcessAlive;
        private Button CloseButton, MaximizeButton, MinimizeButton, MinimodeButton;
        // The host window's resize grips, turned off in mini mode.
        private Thumb ResizeLeft => Prop.MainWindow?.FindName("ResizeLeft") as Thumb;
        /// <summary>
        /// Each access looks the grip up again by name. The ?. and the as cast give null when
        /// Prop.MainWindow is null, or when the element is missing or is not a Thumb, so a caller
        /// must check before using it.
        /// </summary>
        private Thumb ResizeTop => Prop.MainWindow?.FindName("ResizeTop") as Thumb;
        private Thumb ResizeRight => Prop.MainWindow?.FindName("ResizeRight") as Thumb;
        private Thumb ResizeBottom => Prop.MainWindow?.FindName("ResizeBottom") as Thumb;
        private Thumb ResizeTopLeft => Prop.MainWindow?.FindName("ResizeTopLeft") as Thumb;
        private Thumb ResizeTopRight => Prop.MainWindow?.FindName("ResizeTopRight") as Thumb;
        private Thumb ResizeBottomRight => Prop.MainWindow?.FindName("ResizeBottomRight") as Thumb;
        private Thumb ResizeBottomLeft => Prop.MainWindow?.FindName("ResizeBottomLeft") as Thumb;
        private LayoutSettingWindow layoutSettingWin, pageSettingWin;
        private Worker_OpenFlashOrderBox worker_flashOrderBox;
        /// <summary>
        /// A ConcurrentQueue may be enqueued and dequeued from different threads; the plain lists
        /// and dictionaries below are not thread-safe and need single-threaded use.
        /// </summary>
        private readonly ConcurrentQueue<Tuple<object, bool, bool, MdiChild>> queue_openFlashOrderBox = new ConcurrentQueue<Tuple<object, bool, bool, MdiChild>>();
        private readonly List<MdiChild> list_flashOrderBox = new List<MdiChild>(), list_flashOrderBox_detach = new List<MdiChild>();
        private readonly Dictionary<MdiChild, MdiChild> dict_from_mdiChild = new Dictionary<MdiChild, MdiChild>();
        private readonly Dictionary<MdiChild, int> dict_MdiChild_SelectedIndex = new Dictionary<MdiChild, int>();
        private readonly Dictionary<object, string> dict_widget_settingString = new Dictionary<object, string>();
        private readonly List<string> list_silent_window_pid = new List<string>();
        private readonly Dictionary<string, string> dict_child_window_name = new Dictionary<string, string>();
        private readonly HashSet<string> childGuidHashSet = new HashSet<string>();
        private readonly List<double> list_alignmentHeightList = new List<double>(), list_alignmentWidthList = new List<double>();

        // Menus: the widget menu, favourites, installed apps.
        private MenuItem widgets, menuItem_flashOrderBox;
        /// <summary>
        /// A single Separator instance; a WPF element can have only one logical parent, so it can
        /// sit in only one menu at a time.
        /// </summary>
        private readonly Separator favoritesSeparator = new Separator();
        private readonly Dictionary<string, MenuItem> menuItemMap = new Dictionary<string, MenuItem>();
        private readonly Dictionary<Type, MenuContext> menuContextMap = new Dictionary<Type, MenuContext>();
        private readonly List<MenuItem> list_widget_menu = new List<MenuItem>();
        private readonly List<string> list_all_region_type = new List<string>();
        private List<MenuItem> list_menu_apps = new List<MenuItem>(), list_menu_apps2 = new List<MenuItem>(),
            list_menu_apps_mc = new List<MenuItem>(), list_menu_apps_mc2 = new List<MenuItem>();
        private readonly Dictionary<string, string> dict_mc_exe_name = new Dictionary<string, string>();
        private readonly List<Popup> list_popup = new List<Popup>();
        private string click_menuItem_title = "", click_menuItem_startUpParam = "";
        private Style style_Page, style_Page_No_Img, style_Apps, style_Apps_No_Img, style_Setting, style_Setting_No_Img, style_Help, style_Help_No_Img,
            style_Trade, style_Trade_No_Img, style_Analysis, style_Analysis_No_Img, style_Chart, style_Chart_No_Img, style_Strategy, style_Strategy_No_Img,
            style_Quote, style_Quote_No_Img;

        // Replay clock (App_OnReplay* topics) and the server clock.
        private int timeDiff, replaySecond, replayTimeCount;
        /// <summary>
        /// replaySpeed starts at "1", and every other replay text starts empty.
        /// </summary>
        private string replayDate = "", replayTime = "", replaySpeed = "1", log_ReplayDate = "", log_ReplayTime = "", log_ReplaySpeed = "", log_ReplayDataType = "";

        // Expiry alert in the user info panel.
        private readonly string expire_string1 = Func.GetResource("WidgetsContainer.ExpireSoon", "即将到期").ToString();
        private readonly string expire_string2 = Func.GetResource("WidgetsContainer.Expired", "已过期").ToString();
        private readonly SolidColorBrush brush_expire1 = WidgetsContainerControlViewModel.brush_orange, brush_expire2 = WidgetsContainerControlViewModel.brush_red;

        #endregion

        public WidgetsContainerControl()
        {
            // Must come first: grid_menu and the Resources lookups below exist only once the XAML
            // is loaded.
            InitializeComponent();
            // The last constructed instance becomes self.
            self = this;
            // Captured here because the constructor runs on the thread that created the control.
            sync = SynchronizationContext.Current;
            viewModel = new WidgetsContainerControlViewModel();
            grid_menu.DataContext = viewModel;

            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
            menuManagerFactory = ServiceLocator.Current.GetInstance<IMenuManagerFactory>();
            menuManager = menuManagerFactory.FetchMenuManager();
            // The new view is not kept here. Its constructor stores itself in UserInfoView.self,
            // which GetVipApp2 later relies on.
            new UserInfoView();

            // All nine styles with an image point to one shared Style. The as cast leaves them
            // null if the resource is missing or is not a Style.
            style_Page = style_Apps = style_Setting = style_Help = style_Trade = style_Analysis = style_Chart = style_Strategy = style_Quote =
                Resources["TopMenuItemStyle"] as Style;
            // The same applies to the nine styles without an image, which share
            // TopMenuItemStyle_No_Img.
            style_Page_No_Img = style_Apps_No_Img = style_Setting_No_Img = style_Help_No_Img = style_Trade_No_Img = style_Analysis_No_Img =
                style_Chart_No_Img = style_Strategy_No_Img = style_Quote_No_Img = Resources["TopMenuItemStyle_No_Img"] as Style;

            // WidgetsContainerModule.EventPlatformFactory must already be set before the first
            // instance is constructed, or the calls below fail.
            IEventPlatformFactory factory = WidgetsContainerModule.EventPlatformFactory;
            // These five platforms are only fetched and kept in fields; the ones below are
            // subscribed at once instead.
            selectSymbolPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.Default_EventPlatformContentUpdatedChannel);
            SilentModePlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SilentMode);
            addWidgetToMdiEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfAddWidgetToMdi);
            changeModeByWidgetContainerEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfChangeMode);
            closeMdiChildByWidgetContainerEventPlatform = factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseMdiChildByWidgetContainer);

            // What the MDI windows (063) and the widgets (003) publish for the container.
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfShowProductSelectorWindow).Subscribe(OnShowProductSelectorWindow);
            // Each constructed instance adds its own handlers, and nothing here unsubscribes them.
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfOpenedWidgetItemByMDI).Subscribe(OnOpenPage);
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfSetMdiChildFocusEvent).Subscribe(OnSetMdiChildFocus);
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseWidgetByMdi).Subscribe(OnCloseWidget);
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfCloseMDIchildByMDI).Subscribe(OnCloseMdiChild);
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfAddWidget).Subscribe(OnResolveWidget);
            factory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannelOfProfileDataWhenTradeWidget).Subscribe(OnSendProfileData);
            factory.FetchEventPlatform(EventPlatformChannelEnum.Predefine_SendStatisticsData).Subscribe(OnSendStatisticsData);
        }

        /// <summary>
        /// int.TryParse sets result to 0 when parsing fails. So "", "abc" or an overflowing
        /// "99999999999" all give 0, which the prepare counts read as none.
        /// </summary>
        private static int ParseInt(string value)
        {
            int result;
            int.TryParse(value, out result);
            return result;
        }

        /// <summary>The number after a key of this process's start argument ("KEY=n"), or 0.</summary>
        private static int ReadStartArgument(string key)
        {
            // GetCommandLineArgs includes the program path as its first element, so that element
            // is scanned too. The first matching token in any argument wins.
            foreach (string arg in Environment.GetCommandLineArgs())
            {
                foreach (string token in arg.Split(','))
                {
                    if (token.StartsWith(key))
                    {
                        // The rest of the token after the key goes through ParseInt.
                        // "SILENTMODE=2" gives 2, while "SILENTMODE=x" or an empty value gives 0.
                        return ParseInt(token.Substring(key.Length));
                    }
                }
            }
            // Returned when no token starts with the key, which ParseInt's failure value also
            // yields.
            return 0;
        }

        /// <summary>App_VipApp: the name of the VIP edition the core reports, shown with the user info.</summary>
        private void GetVipApp2(string obj)
        {
            // A null name is stored as "".
            VIP_NAME = obj ?? "";
            // self stays null until a UserInfoView has been constructed; this control's
            // constructor creates one.
            if (UserInfoView.self != null)
            {
                // Queued on the control's dispatcher rather than run at once. The lambda reads
                // VIP_NAME only when it runs, so two quick calls both show the later name.
                Dispatcher.BeginInvoke(new Action(() => UserInfoView.self.viewModel.VIP_NAME = VIP_NAME));
            }
        }

        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        /// <summary>Bringing a child window's main window to the front.</summary>
        private static class Win32
        {
            /// <summary>
            /// The standard Win32 ShowWindow command value for showing a window in its current size
            /// and position.
            /// </summary>
            public const int SW_SHOW = 5;

            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);
        }
    }

    /// <summary>Names of the framework's common properties.</summary>
    internal static class PrvCommCfgName
    {
        public const string AppExtendedResources = "AppExtendedResources";
    }
}
