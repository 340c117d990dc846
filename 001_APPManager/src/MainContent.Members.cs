/*
 * Declares the state that MainContent's pieces share: settings read at start, login and
 * command-line data, app folders and store lists, tables of running app processes, system-update
 * bookkeeping, and the pages and windows. Member messages go into CommandMsgQueue and member
 * topics into TopicQueue, and each queue is drained by its own worker thread until that worker
 * finds IsShutingDown true. The process tables are keyed by process id and are emptied together in
 * eprocess_Exited under the lock on dict_pid_appid, the same lock RunningAppIds takes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using Newtonsoft.Json.Linq;

namespace APPManager
{
    /// <summary>
    /// MainContent's shared state, which no piece declares: one MainContent lives in the main
    /// window, and its pieces (and the app tiles, pages and downloads) read this state as
    /// MainContent.X, so it is static; the few members only its own instance reads stay fields.
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>An app started from a layout (ExecuteApp tells layout starts by it).</summary>
        public class layout_appid
        {
        }

        /// <summary>
        /// Has the same parameters as OnCommandMsg, so that method fits this delegate.
        /// </summary>
        private delegate void MemberAPICommandMsg(int MsgType, int MsgCode, string MsgString);

        /// <summary>
        /// CommandMsgWorker calls OnCommandMsg through self?., so a message dequeued while this is
        /// null is taken off the queue and dropped without an error.
        /// </summary>
        public static MainContent self;
        private static Thread CurrentUIThread;
        /// <summary>
        /// Both workers test this only before blocking on their event, so a worker already waiting
        /// in WaitOne leaves its loop only after one more Resume.
        /// </summary>
        public static bool IsShutingDown = false;

        // The trading core's clients.
        public static TCMemberLoginAPILib.MemberLoginAPI memberAPI;
        public static TCTradeAccountAPILib.TradeAccountAPI TradeAccountAPI;
        public static TCTradeAdvAPILib.TradeAdvAPI TradeAdvAPI;
        public static GarviRex.LormeLinAPIEx QuoteAPI;
        public static GarviRex.LormeLinAPIEx QuoteAccountAPI;
        public static LormeLinAdvAPILib.QuoteAdvAPI QuoteAdvAPI;
        private static bool memberAPI_connected = false;
        public static bool quoteAPI_connected = false;
        private static bool quoteAdvAPI_connected = false;
        private static Process tcore_process;
        private static int TCore_ReConnect_count = 0;
        private static int TCoreLoginTime = 0;
        private static bool showManager = true;
        public static int windowSate = 0;
        /// <summary>
        /// Drained by CommandMsgWorker, which hands over one message at a time through
        /// Dispatcher.Invoke and waits for each to be handled, so OnCommandMsg sees messages in
        /// queue order.
        /// </summary>
        private static readonly ConcurrentQueue<MemberAPICommandMsgStruct> CommandMsgQueue = new ConcurrentQueue<MemberAPICommandMsgStruct>();
        /// <summary>
        /// The worker drains everything queued before each wait, so one Resume per enqueue is
        /// enough; several Resumes in a row leave the AutoResetEvent set only once and cost at most
        /// one empty pass.
        /// </summary>
        private static CommandMsgWorker worker_commandMsg;

        // Settings read at start (I4EventInitialize).
        public static string TCSystemName = "";
        public static string MainWindowPostfix = "";
        public static string NewAppManager = "";
        public static string DoNotShowMainWindow = "";
        public static string ShowApps = "1";
        public static string UpdateBeta = "0";
        public static string AppExtendedResources = "";
        public static string TACRegion = "";
        public static string url_locale = "";
        public static string ServerURL = "";
        public static bool isReviewVersion = false;
        public static bool isServerNET46 = false;
        public static WebProxy m_proxy;
        /// <summary>
        /// Lives under Prop.AppRootPath, while the app, image, External and Controller folders
        /// below sit under Prop.AppGlobalRootPath.
        /// </summary>
        public static string user_setting_file = Prop.AppRootPath + "UserSetting.ini";
        // The tick downloader's list of files to fetch (no part sets one).
        private static string tick_download_file_path = "";
        public static double WebBrowserWindowWidth = 1024;
        public static double WebBrowserWindowHeight = 768;

        // Command line (external login and layout runs).
        private static string extern_args = "";
        private static string extern_id = "";
        private static string extern_pwd = "";
        private static string extern_broker = "";
        private static string extern_account = "";
        private static bool extern_login = false;
        private static readonly List<string> list_default_layout_appid = new List<string>();
        /// <summary>
        /// Maps an app id to a layout name; UpdateXPL writes the entry for a start with a layout
        /// and removes it for a plain start, so each app id keeps at most one layout.
        /// </summary>
        public static readonly Hashtable hash_layout_appid = new Hashtable();

        // Member login.
        public static string login_id = "";
        public static bool islogined = false;
        public static bool is_member_expired = false;
        public static string member_expire = "";
        public static int member_left_day = int.MinValue;

        // Apps: folders, store lists and their state.
        public static string AppFilesPath = Prop.AppGlobalRootPath + "AppFiles\\";
        /// <summary>
        /// Same folder as AppFilesPath. ExecRunAsApp looks for the app's AppInfo.xml here first,
        /// then under ExternalPath; for id ABC it tries AppFiles\ABC\AppInfo.xml, then
        /// External\ABC\AppInfo.xml, and with neither present it calls ReDownloadErrorApp.
        /// </summary>
        public static string appPath = Prop.AppGlobalRootPath + "AppFiles\\";
        public static string AppImagesPath = Prop.AppGlobalRootPath + "AppImages\\";
        public static string ExternalPath = Prop.AppGlobalRootPath + "External\\";
        private string controllerPath = Prop.AppGlobalRootPath + "Controller\\";
        public static string AppServiceKeyList = "";
        /// <summary>
        /// LogUpload passes this with each member action it logs.
        /// </summary>
        private static string AppRegions = "";
        // The run key check (RUNKEY = MD5 of app id and service key) is in force; no setting turns it off.
        private string UseRunKey = "1";
        private static string AppCategoryOrder = "";
        /// <summary>
        /// SaveAppItemOrder refills this from the big tile list that NewAppManager selects ("1"
        /// picks list_appListItemBig, any other value list_appListItemBig2) and stores it
        /// comma-joined, so ids A then B are saved as "A,B".
        /// </summary>
        private static readonly List<string> AppItemOrder = new List<string>();
        /// <summary>
        /// CheckFavoriteApps adds only ids that are not yet present, so each favourite appears once
        /// however often favorite_apps.txt is read.
        /// </summary>
        public static readonly List<string> FavoriteApps = new List<string>();
        public static readonly Dictionary<string, string> dict_appName = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> dict_appid_app_name = new Dictionary<string, string>();
        /// <summary>
        /// LogUpload logs an empty version for an app id that has no entry here.
        /// </summary>
        public static Dictionary<string, string> dict_appid_install_ver = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> dict_appid_server_ver = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> dict_appid_update_info = new Dictionary<string, string>();
        private readonly Dictionary<string, int> dict_appid_instance_limit = new Dictionary<string, int>();
        public static readonly Dictionary<string, string> dict_force_update = new Dictionary<string, string>();
        public static readonly Hashtable hash_cate_des = new Hashtable();
        private static readonly Hashtable hash_controllerVersion = new Hashtable();
        /// <summary>
        /// Its keys are the app ids UpdateAppList queues, and only when AutoUpdateApp is "1"; the
        /// keys must be strings, because they are read through Cast&lt;string&gt;().
        /// </summary>
        public readonly Hashtable hash_update_app = new Hashtable();
        public readonly Hashtable hash_update_app_force = new Hashtable();
        internal readonly Hashtable hash_waitToExec_app = new Hashtable();
        /// <summary>
        /// UpdateAppList adds only ids that are not already queued; the CancelUpdateAll message
        /// empties the queue, and PleaseDoNextAppUpdate has CheckUpdateQueue take the next entry.
        /// </summary>
        public static readonly List<string> update_queue = new List<string>();
        private static readonly List<string> list_controller = new List<string>();
        private static readonly List<string> list_applist_error_server = new List<string>();
        private static readonly List<string> list_keepAliveAppID = new List<string>();
        public static readonly List<string> list_mc_exe_path = new List<string>();
        private static string json_appIdList = "";
        private static Dictionary<string, JArray> rootdict;
        private static int PreLoadAppsIdFromServer_server_idx = -1;
        private bool isFirstLoad = true;
        private bool m_hasLoadedAppId = false;
        private static bool isCategoryLoaded = false;
        private static bool isLoaded = false;
        /// <summary>
        /// CheckFavoriteApps marks favourites in both this list and list_appListItemBig2, and
        /// NewAppManager decides which of the two SaveAppItemOrder reads.
        /// </summary>
        public static List<AppListItemBig> list_appListItemBig = new List<AppListItemBig>();
        public static List<AppListItemBig2> list_appListItemBig2 = new List<AppListItemBig2>();
        public static List<AppListItemSmall> list_appListItemSmall = new List<AppListItemSmall>();
        internal List<AppListItemSmall2> list_appListItemSmall2 = new List<AppListItemSmall2>();

        // Layouts and the first app start.
        public static bool isFirstLoadDefaultAppLayout = true;
        private static bool isFirstTimeLoadDefaultAppLayout = true;
        private static bool needLoadDefaultLayout = false;
        public static bool isFirstTimeHideWindow = true;
        private static string run_as_appid = "";

        // Running apps' processes.
        private static readonly Dictionary<string, List<int>> dict_appid_silent_process_id = new Dictionary<string, List<int>>();
        private static readonly Dictionary<int, List<int>> dict_parent_child_process_id = new Dictionary<int, List<int>>();
        /// <summary>
        /// Also serves as the lock for every process table in eprocess_Exited and for
        /// RunningAppIds. RunningAppIds returns each app id once, so two running processes of app A
        /// give just A.
        /// </summary>
        private static readonly Dictionary<int, string> dict_pid_appid = new Dictionary<int, string>();
        private static readonly Dictionary<int, struct_ExecuteApp> dict_processID_execParam = new Dictionary<int, struct_ExecuteApp>();
        private static readonly Dictionary<int, string> dict_processId_layoutName = new Dictionary<int, string>();
        private static readonly Hashtable hash_pid_uid = new Hashtable();
        private static readonly List<Process> list_wait_app_close = new List<Process>();
        private static readonly List<string> wait_for_kill_appids = new List<string>();
        private static bool RespawnMode = false;

        // System update (the update manager, TCore, the AppManager and PermanentData).
        public static bool flag_CheckUpdate_0 = false;
        private static bool flag_CheckUpdate_1 = false;
        private static bool alreadyCheckUpdate = false;
        public static bool useAppBinaryEx = false;
        public static bool useAppManagerBinaryEx = false;
        public static int appstore_connect_error_count = 0;
        /// <summary>
        /// In milliseconds: 30 × 60 × 1000 = 1,800,000, which is thirty minutes;
        /// appIdListTimerStartTime starts at the same value.
        /// </summary>
        public static int timerStartTime = 30 * 60 * 1000;
        public static Timer updateTimer;
        private static Timer forceUpdateTimer;
        public Timer appIdListTimer;
        public int appIdListTimerStartTime = 30 * 60 * 1000;
        public static readonly Hashtable alertAppid = new Hashtable();
        /// <summary>
        /// StartUpdateI4Framework does nothing while this is empty or a shutdown is under way;
        /// otherwise DoSystemUpdate restarts the AppManager.
        /// </summary>
        public static readonly Hashtable hash_update_system2 = new Hashtable();
        public static readonly ConcurrentDictionary<string, string> manager_update_ver = new ConcurrentDictionary<string, string>();
        public static readonly ConcurrentDictionary<string, string> manager_update_fver = new ConcurrentDictionary<string, string>();
        public static readonly ConcurrentDictionary<string, string> manager_update_finfo = new ConcurrentDictionary<string, string>();
        public static readonly ConcurrentDictionary<string, string> manager_update_info = new ConcurrentDictionary<string, string>();
        public static readonly Dictionary<string, string> dict_system_update_title = new Dictionary<string, string>();
        public static readonly Dictionary<string, string> dict_system_update_info = new Dictionary<string, string>();

        // Status bar, order/fill counts and the core's status lights.
        public static readonly ServerTimeData serverTimeData = new ServerTimeData();
        public static readonly ConcurrentDictionary<string, int> dict_statusInfo = new ConcurrentDictionary<string, int>();
        private static readonly Stack<string> reportCount_stack = new Stack<string>();
        private static readonly Dictionary<string, int> dict_orderCount = new Dictionary<string, int>();
        private static readonly Dictionary<string, int> dict_fillCount = new Dictionary<string, int>();
        private static Timer PopReportCountTimer;

        // Tray icon and windows.
        public static System.Windows.Forms.NotifyIcon m_notifyIcon;
        private static System.Windows.Forms.ToolStripMenuItem loginMenuItem;
        internal static double notify_message_width = 0;
        private Window WebWin;
        private static Window systemMessageLogWindow;
        private static SystemMessageLogViewer systemMessageLogViewer;
        private static readonly Dictionary<string, APPManager.ShowSettlementWindow> dict_settlementWin = new Dictionary<string, APPManager.ShowSettlementWindow>();
        private static DialogWindow_ChangePassword onChangePasswordWindow;
        // The lock screen's and title bar's controls of the main window (found by name at start).
        private static Button btn_back;
        private static Button btn_unlock;
        private static PasswordBox passwordBox_unlock;
        public static StartupWindow startWin;
        public static Window loginWin;

        // The pages the layouts show (ShowPage, SystemSettingPage and the host windows); page7 has no page.
        public static AppList page1;
        public static AppList2 page1_2;
        public static AppList3 page1_3;
        public static SystemManager.TradeAccount page3;
        public static SystemSettingPage page3_2;
        public static QuoteAccountEX page4;
        public static SystemManager.Setting page5;
        public static SystemManager.Help page6;
        public static UserControl page7;
        public static ControllerSetting page8;
        public static LayoutSetting page9;
        public static SystemManager.TradeAccountGroup page10;
        public static SystemManager.WorkSpace page11;

        // The windows the pages are shown in (floating layout) and the AppManager's other windows.
        public static AppStoreWindow appStoreWin;
        public static SystemManager.ConnectionWindow connWin;
        public static QuoteAccountWindow quoteWin;
        public static SettingWindow settingWin;
        public static AllSettingWindow allSettingWin;
        public static SystemManager.HelpWindow helpWin;
        public static SystemManager.MCgoSettingWindow mcgoWin;
        public static SystemManager.TradeAccountGroupWindow tradeAccountGroupWin;
        public static ErrorReportListWindow errorReportListWin;
        public static AnnouncementWindow announceWin;
        public static Window priceWin;
        public static Window riskWin;
        public static MessageBoxContainer messageBoxContainer;
        public static AdjustedPriceSetting adjustedPriceSetting;
        public int UpdateConfirmDialogCount = 0;

        // The member topics, handed to their worker in order.
        private static readonly ConcurrentQueue<MemberAPIOnSetTopicStruct> TopicQueue = new ConcurrentQueue<MemberAPIOnSetTopicStruct>();
        private static TopicWorker worker_topic;
        // The store list's update waits for the UI thread's part of each step.
        private static readonly ManualResetEvent Done = new ManualResetEvent(false);

        /// <summary>One app start's arguments, kept by its process id.</summary>
        private struct struct_ExecuteApp
        {
            /// <summary>
            /// This is a struct, so each lookup in dict_processID_execParam returns a copy, and
            /// changing a field of that copy leaves the stored entry unchanged.
            /// </summary>
            public string _exeFileName, _appId, _appCate, _timeStamp, _appName, _force_update, _uid, _exec_param, _layout_name;
            public bool _restoreOpenApp, _askUpdate, _setOwner, _registerTCore, _doNotShowLoading;
            public layout_appid _app;
            public DialogWindow _loadingWin;
        }
    }
}
