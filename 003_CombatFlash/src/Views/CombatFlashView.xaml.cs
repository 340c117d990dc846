/*
 * Drives a price-ladder trading panel: it chooses a starting symbol and account, binds a
 * CombatFlashViewModel and turns clicks on ladder rows into viewModel.NewOrder calls. The
 * constructor picks the symbol from command-line arguments and the UserSetting.ini file, and
 * SetSettingString and SetOpenParameter can replace it. Messages on the panel's channel then
 * change the symbol, the account or the sync flag, and each symbol change goes through
 * ApplySymbol, which resubscribes quotes in the view model. Before the first Loaded event,
 * ApplySymbol only parks the symbol; Loaded restores the INI settings and replays the parked
 * symbol. The bid and ask handlers pick an order code from InStrategy, and in OCO mode they gather
 * prices in list_oco_price_buy and list_oco_price_sell. Resizing recomputes nGridDataCount and
 * m_nCenter and pads or trims the shared quote row collection.
 */
using CombatFlash.DataModels;
using CombatFlash.ViewModels;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Func;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CombatFlash.Views
{
    /// <summary>
    /// CombatFlashView.xaml 的互動邏輯
    /// </summary>
    public partial class CombatFlashView : SimpleSymbolWidget
    {
        /// <summary>
        /// Logger taken from the module's static CommonLogs in the constructor; handlers send both
        /// debug traces and caught exceptions through it.
        /// </summary>
        private readonly Puzzle.Interfaces.Infrastructure.ICommonLogs CommonLogs;

        /// <summary>
        /// Created in the constructor, set as DataContext and given a back-reference to this panel
        /// through viewModel.view; nearly every handler reads or writes order and display state on
        /// it.
        /// </summary>
        public CombatFlashViewModel viewModel;

        /// <summary>
        /// Static, so it is shared by every panel in the process; Loaded may set it to 11 or 15
        /// from the app font option, and ChangeSize copies it onto rows, so one panel's choice is
        /// seen by the others.
        /// </summary>
        public static double m_fontSize = 12;
        
        // 基本色
        public static readonly SolidColorBrush OM_FG_Par = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
        /// <summary>
        /// Each brush is built once per process from a hex string with BrushConverter; the cast is
        /// needed because ConvertFromString returns object, and as static readonly fields they are
        /// shared by all instances.
        /// </summary>
        public static readonly SolidColorBrush OM_FG_Up = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static readonly SolidColorBrush OM_FG_Down = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");
        public static readonly SolidColorBrush OM_FG_UpperLimit = Brushes.White;
        public static readonly SolidColorBrush OM_FG_LowerLimit = Brushes.White;
        public static readonly SolidColorBrush OM_FG_Up_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF6666");
        public static readonly SolidColorBrush OM_FG_Down_Highlight = Brushes.Lime;

        public static readonly SolidColorBrush OM_FG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF666D");
        public static readonly SolidColorBrush OM_FG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#2D9DCF");
        public static readonly SolidColorBrush OM_BG_Buy = (SolidColorBrush)new BrushConverter().ConvertFromString("#902525");
        public static readonly SolidColorBrush OM_BG_Sell = (SolidColorBrush)new BrushConverter().ConvertFromString("#0B7BAF");

        public static readonly SolidColorBrush OptionTrader_BG_Par = Brushes.Transparent;
        public static readonly SolidColorBrush OptionTrader_BG_Up = Brushes.Transparent;
        public static readonly SolidColorBrush OptionTrader_BG_Down = Brushes.Transparent;
        public static readonly SolidColorBrush OptionTrader_BG_UpperLimit =(SolidColorBrush)new BrushConverter().ConvertFromString("#88FF0000");
        public static readonly SolidColorBrush OptionTrader_BG_LowerLimit= (SolidColorBrush)new BrushConverter().ConvertFromString("#88008000");
        public static readonly SolidColorBrush OptionTrader_BG_UpperLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#D0492D");
        public static readonly SolidColorBrush OptionTrader_BG_LowerLimit_Highlight = (SolidColorBrush)new BrushConverter().ConvertFromString("#68AC4E");

        public static readonly SolidColorBrush brush_L = (SolidColorBrush)new BrushConverter().ConvertFromString("#32FF27");
        public static readonly SolidColorBrush brush_T = (SolidColorBrush)new BrushConverter().ConvertFromString("#F98501");
        public static readonly SolidColorBrush brush_O = (SolidColorBrush)new BrushConverter().ConvertFromString("#F65B5E");
        public static readonly SolidColorBrush brush_SL = (SolidColorBrush)new BrushConverter().ConvertFromString("#660099");
        public static readonly SolidColorBrush brush_SP = (SolidColorBrush)new BrushConverter().ConvertFromString("#0077AA");
        public static readonly SolidColorBrush brush_TS = (SolidColorBrush)new BrushConverter().ConvertFromString("#4DB61E");
        public static readonly SolidColorBrush brush_sm = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFDF08");
        public static readonly SolidColorBrush brush_sl = (SolidColorBrush)new BrushConverter().ConvertFromString("#5696FF");
        public static readonly SolidColorBrush brush_stack = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF5C00");
        public static readonly SolidColorBrush brush_gray = (SolidColorBrush)new BrushConverter().ConvertFromString("#7e7e7e");

        /// <summary>
        /// The section for the startup hints comes from the app property AutoLoadWiget, so the
        /// StartSymbol and StartAccount keys that the constructor reads and then overwrites live
        /// under whatever section that property names.
        /// </summary>
        public static string user_setting_section2 = I4Framework.Func.GetAppCommonProperty("AutoLoadWiget", "").ToString();
        /// <summary>
        /// All INI reads and writes in this class use this one file under the app root;
        /// RestoreSetting returns without changes when the file does not exist, but the constructor
        /// reads from it either way.
        /// </summary>
        public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        /// <summary>
        /// Filled from command-line arguments in the constructor; as statics they keep their values
        /// across every panel instance created in the same process.
        /// </summary>
        public static string start_id = "";
        public static string start_symbol = "";
        public static string AppExtendedResources = I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString();

        /// <summary>
        /// Cleared to false before each ApplySymbol that comes from the shared symbol channel or an
        /// add-tab message; the setter ignores a write of the same value.
        /// </summary>
        private bool _IsResetData = false;
        public bool IsResetData
        {
            get => _IsResetData;
            set
            {
                if (_IsResetData == value) return;
                _IsResetData = value;
            }
        }

        /// <summary>
        /// ChangeSize returns before it pads or trims the quote rows while this is false, so the
        /// row collection only follows the grid size once this has been set to true.
        /// </summary>
        private bool _AlreadyResetData = false;
        public bool AlreadyResetData
        {
            get => _AlreadyResetData;
            set
            {
                if (_AlreadyResetData == value) return;
                _AlreadyResetData = value;
            }
        }

        public static string AppTitle = "";
        /// <summary>
        /// Pixel height of one grid row, 26 unless the RowHeight INI key holds an integer;
        /// ChangeSize divides the grid height by it to get nGridDataCount.
        /// </summary>
        public double m_rowHeight = 26;
        /// <summary>
        /// Number of price rows that fit the grid; it is 19 until the first ChangeSize. m_nCenter
        /// is its middle row: 19 gives (19 + 1) / 2 = 10 and 20 gives 20 / 2 = 10.
        /// </summary>
        public int nGridDataCount = 19;
        public decimal m_price = 0;
        /// <summary>
        /// Set from the open-widget arguments; Math.Abs makes a negative lot count positive, so -3
        /// is stored as 3.
        /// </summary>
        private int m_qty = 0;
        public int WheelScrollLine = 2;
        /// <summary>
        /// Text saved as the layout Tag when the panel's Tag is null.
        /// </summary>
        private const string NoSymbolString = "戰鬥閃電";
        /// <summary>
        /// Shared symbol-change channel; OnChangeSymbol is subscribed to it only while SyncSymbol
        /// is on, and Dispose unsubscribes it.
        /// </summary>
        private Puzzle.Interfaces.Infrastructure.IEventPlatform changeSymbolPlatform;
        public Puzzle.Interfaces.Infrastructure.IEventPlatform SendStatisticsDataPlatform;

        /// <summary>
        /// Whether this panel follows the shared symbol channel; it starts true and is overwritten
        /// by layout restore, by open parameters and by SetSyncSymbol messages after load.
        /// </summary>
        private bool _SyncSymbol = true;
        public bool SyncSymbol
        {
            get => _SyncSymbol;
            set
            {
                if (_SyncSymbol == value) return;
                _SyncSymbol = value;
            }
        }

        /// <summary>
        /// Main INI section. RestoreSetting compares its chosen section with this name to decide
        /// whether the position-effect keys are read.
        /// </summary>
        public const string user_setting_section = "CombatFlash";
        public const string guid = "CombatFlash";
        /// <summary>
        /// SynchronizationContext captured when the panel is built; the popup-close worker threads
        /// post back through it with Send to change controls owned by the UI thread.
        /// </summary>
        SynchronizationContext sync;
        /// <summary>
        /// Last layout string passed to SetSettingString; GetSettingString returns it unchanged
        /// when there is no current symbol, so a panel that never got a symbol saves the same
        /// layout it was given.
        /// </summary>
        private string m_setting;

        /// <summary>
        /// Holds the layout restored by SetSettingString; its Symbol, Tag and SyncSymbol are
        /// applied from there.
        /// </summary>
        private CombatFlash.DataModels.LayoutSave layoutSave = new CombatFlash.DataModels.LayoutSave();

        /// <summary>
        /// Symbol to open at load if nothing has set one before. The constructor fills it from
        /// several sources, and Loaded applies it only when viewModel.SymbolInfo is still null.
        /// </summary>
        private string LastSymbol = "";
        /// <summary>
        /// Pending broker and account to select. They come from arguments, the INI file or open
        /// parameters, and the first AccountSelectChanged message uses them and then clears them.
        /// </summary>
        private string m_broker = "";
        private string m_account = "";
        private string m_symbol = "";

        /// <summary>
        /// Order matters here: InitializeComponent must run before named controls such as
        /// symbolSearch and myDataGrid are used, and the view model must exist before the INI block
        /// sets LockAccount and LockPrice on it.
        /// </summary>
        public CombatFlashView(Puzzle.Interfaces.Infrastructure.IEventPlatformFactory eventPlatformFactory)
        {
            CommonLogs = CombatFlashModule.CommonLogs;
            
            InitializeComponent();
            // The symbol search box: a symbol picked there comes to this panel on its channel.
            symbolSearch.Content = new SymbolSearch.Views.SymbolSearchControl(eventPlatformFactory);
            // Captured here because the popup-close threads later need the context of the thread
            // that built the controls.
            sync = SynchronizationContext.Current;
            // Only index 2 and index 4 carry data: index 2 is an id used to find a saved
            // Symbol_<id> key, index 4 is a comma list of KEY=value pairs; the lower indexes are
            // only logged.
            string[] args_ss = I4Framework.Prop.CommandLineArguments;
            if (args_ss.Length > 0)
                CommonLogs.Debug(this, "args_ss[0]=" + args_ss[0]);
            if (args_ss.Length > 1)
                CommonLogs.Debug(this, "args_ss[1]=" + args_ss[1]);
            if (args_ss.Length > 2)
            {
                CommonLogs.Debug(this, "args_ss[2]=" + args_ss[2]);
                start_id = args_ss[2];
            }

            if (args_ss.Length > 4)
            {
                CommonLogs.Debug(this, "args_ss[4]=" + args_ss[4]);
                // Example: "SYMBOL=TC.F.X,ACCOUNT=B1-A-9" gives start_symbol "TC.F.X", m_broker
                // "B1" and m_account "A-9", because only the text before the first dash becomes
                // the broker and the rest, dashes included, stays the account.
                string[] s4 = args_ss[4].Split(',');
                foreach (string s in s4)
                {
                    if (s.StartsWith("SYMBOL="))
                    {
                        start_symbol = s.Replace("SYMBOL=", "");
                        continue;
                    }
                    if (s.StartsWith("ACCOUNT="))
                    {
                        string broker_account = s.Replace("ACCOUNT=", "");
                        string[] broker_account_ss = broker_account.Split('-');
                        if (broker_account_ss.Length > 1)
                        {
                            m_broker = broker_account_ss[0];
                            m_account = broker_account.Replace(m_broker + "-", "");
                            CommonLogs.Debug(this, "1 m_broker=" + m_broker + " m_account=" + m_account);
                        }
                    }
                }
            }

            // The view model is bound as DataContext and given its back-reference to the panel
            // before SetService runs; Dispose undoes SetService with UnSetService.
            viewModel = new CombatFlashViewModel();
            DataContext = viewModel;
            viewModel.view = this;
            viewModel.SetService();

            // Starts as an empty row collection; ChangeSize fills it to nGridDataCount rows once
            // the grid has a size and AlreadyResetData is true.
            viewModel.QuoteDataGridItemsSource = new ObservableCollection<CombatFlash.DataModels.QuoteDataViewModel>();

            // Fetched whether or not sync is on; SetOpenParameter and the SetSyncSymbol message
            // decide whether OnChangeSymbol is subscribed.
            changeSymbolPlatform = eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.SymbolContext_CommonSymbolChange);

            //統計資訊使用
            SendStatisticsDataPlatform = eventPlatformFactory.FetchEventPlatform(Puzzle.Predefine.Enum.EventPlatformChannelEnum.Predefine_SendStatisticsData);

            {
                // Precedence for the starting symbol, lowest first: saved LastSymbol, the
                // StartSymbol hint, the per-id Symbol_<start_id>, then a command-line SYMBOL=
                // value starting with TC.S, TC.F or TC.O; each later non-empty source overrides
                // the earlier.
                LastSymbol = TCoreAPI.Util.ReadString(user_setting_section, "LastSymbol", "", user_setting_file, "utf-8");
                CommonLogs.Debug(this, "1 LastSymbol=" + LastSymbol);
                string auto_start_symbol = TCoreAPI.Util.ReadString(user_setting_section2, "StartSymbol", "", user_setting_file, "utf-8");
                string start_account = TCoreAPI.Util.ReadString(user_setting_section2, "StartAccount", "", user_setting_file, "utf-8");
                if (!string.IsNullOrEmpty(auto_start_symbol))
                {
                    LastSymbol = auto_start_symbol;
                    CommonLogs.Debug(this, "2 LastSymbol=" + LastSymbol);
                }
                if (!string.IsNullOrEmpty(start_account))
                {
                    string[] broker_account_ss = start_account.Split('-');
                    if (broker_account_ss.Length > 1)
                    {
                        m_broker = broker_account_ss[0];
                        m_account = start_account.Replace(m_broker + "-", "");
                        CommonLogs.Debug(this, "2 m_broker=" + m_broker + " m_account=" + m_account);
                    }
                }
                // StartSymbol and StartAccount are overwritten with null right after they are
                // read, so they act as hints for this start only, and the next panel falls back to
                // LastSymbol.
                TCoreAPI.Util.WriteString(user_setting_section2, "StartSymbol", null, user_setting_file, "utf-8");
                TCoreAPI.Util.WriteString(user_setting_section2, "StartAccount", null, user_setting_file, "utf-8");

                // The per-id key is only looked up when a third command-line argument was given;
                // an empty stored value keeps the earlier choice.
                if (!string.IsNullOrEmpty(start_id))
                {
                    string s = TCoreAPI.Util.ReadString(user_setting_section, "Symbol_" + start_id, "", user_setting_file, "utf-8");
                    if (!string.IsNullOrEmpty(s))
                    {
                        LastSymbol = s;
                        CommonLogs.Debug(this, "3 LastSymbol=" + LastSymbol);
                    }
                }
                // A SYMBOL= value with any other prefix is ignored here, and LastSymbol keeps
                // whatever the earlier sources gave.
                if (!string.IsNullOrEmpty(start_symbol))
                {
                    if (start_symbol.StartsWith("TC.S") || start_symbol.StartsWith("TC.F") || start_symbol.StartsWith("TC.O"))
                    {
                        LastSymbol = start_symbol;
                        CommonLogs.Debug(this, "4 LastSymbol=" + LastSymbol);
                    }
                }
                CommonLogs.Debug(this, "StartSymbol=" + auto_start_symbol);
                CommonLogs.Debug(this, "StartAccount=" + start_account);
                CommonLogs.Debug(this, "LastSymbol=" + LastSymbol);
                int m_height = 0;
                // Only an integer RowHeight replaces the default 26. The grid is only changed when
                // the whole-pixel values differ: a saved 30 against the current 26 sets the row
                // height to 30.
                if (int.TryParse(TCoreAPI.Util.ReadString(user_setting_section, "RowHeight", null, user_setting_file, "utf-8"), out m_height))
                {
                    m_rowHeight = m_height;
                    if ((int)myDataGrid.RowHeight != (int)m_rowHeight)
                    {
                        myDataGrid.RowHeight = m_rowHeight;
                    }
                }
                // LockAccount is on only for the exact text "1"; a missing key reads the default
                // "0" and turns it off.
                if (TCoreAPI.Util.ReadString(user_setting_section, "LockAccount", "0", user_setting_file, "utf-8") == "1")
                {
                    viewModel.LockAccount = true;
                }
                else
                {
                    viewModel.LockAccount = false;
                }
                // LockPrice follows the same "1" rule. The center row is computed only when price
                // is not locked.
                if (TCoreAPI.Util.ReadString(user_setting_section, "LockPrice", "0", user_setting_file, "utf-8") == "1")
                {
                    viewModel.LockPrice = true;
                }
                else
                {
                    viewModel.LockPrice = false;
                    // Center row: 18 rows give 18 / 2 = 9 and 19 rows give (19 + 1) / 2 = 10.
                    // tBtn_LockPrice_Click and ChangeSize apply the same rule again.
                    if (nGridDataCount % 2 == 0)
                    {
                        m_nCenter = nGridDataCount / 2;
                    }
                    else
                    {
                        m_nCenter = (nGridDataCount + 1) / 2;
                    }
                }
            }
            
            // Each side-button label comes from a resource key, and the second argument is the
            // text used when the key is not found.
            text_T.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.T", "觸價").ToString();
            text_O.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.O", "擇一").ToString();
            text_Sm.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.Sm", "停市").ToString();
            text_Sl.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.Sl", "停限").ToString();
            text_SL.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.SL", "停損").ToString();
            text_SP.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.SP", "停利").ToString();
            text_TS.Text = I4Framework.Func.GetResource("CombatFlash.SideButton.TS", "移停").ToString();
        }

        /// <summary>
        /// True until the first Loaded event. While it is true, ApplySymbol only stores the symbol
        /// in temp_symbolInfoBase and returns, and Loaded replays it.
        /// </summary>
        bool isFirstLoaded = true;
        /// <summary>
        /// Set at the end of Loaded; before that, ApplySymbol skips base.ApplySymbol and
        /// SetSyncSymbol messages do not change SyncSymbol or the subscription.
        /// </summary>
        bool isLoaded = false;
        /// <summary>
        /// Set by the first wheel scroll on the grid; from then on ChangeSize keeps m_nCenter
        /// instead of moving it back to the middle row.
        /// </summary>
        public bool scrolled;
        /// <summary>
        /// The execution reports shown in the report popup; btn_cancelAll_Click cancels exactly the
        /// reports in this list.
        /// </summary>
        private List<Puzzle.Predefine.Domains.Services.Order.ExecutionReport> report_list = new List<Puzzle.Predefine.Domains.Services.Order.ExecutionReport>();
        /// <summary>
        /// Prices chosen for an OCO pair on each side while InStrategy is Om; the row marks mirror
        /// these lists, and every reset path clears both lists and all marks together.
        /// </summary>
        public List<string> list_oco_price_buy = new List<string>();
        public List<string> list_oco_price_sell = new List<string>();
        /// <summary>
        /// The settings dialog is reused while it is still loaded and built again when it is null
        /// or has been closed and unloaded.
        /// </summary>
        private SettingWindowView settingWin;
        /// <summary>
        /// Middle row index, recomputed from nGridDataCount on construction, on unlock and on
        /// resize until the user scrolls.
        /// </summary>
        public int m_nCenter;

        /// <summary>
        /// Restores a saved layout. The symbol lookup is queued at ContextIdle so it runs after
        /// pending dispatcher work, while Tag is set through Dispatcher.Invoke so the call also
        /// works from a thread other than the UI thread.
        /// </summary>
        public override void SetSettingString(string setting)
        {
            m_setting = setting;
            layoutSave = layoutSave.Deserializable<LayoutSave>(setting);
            if (!string.IsNullOrEmpty(layoutSave.Symbol))
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase = SymbolInfoService.GetSymbolInfo(layoutSave.Symbol);
                    if (symbolInfoBase != null)
                    {
                        this.symbolInfo = symbolInfoBase;
                        ApplySymbol(symbolInfo);
                    }
                }));
            }
            Dispatcher.Invoke(new Action(() =>
            {
                Tag = layoutSave.Tag;
            }));
            // Only the exact text "1" turns sync on; a missing value or any other value turns it
            // off.
            if (layoutSave.SyncSymbol == "1") SyncSymbol = true; else SyncSymbol = false;
            UpdateLockAccountStatus();
        }
        
        /// <summary>
        /// Returns the layout as a serialized LayoutSave; the Tag is read through Dispatcher.Invoke
        /// because Tag belongs to the UI thread.
        /// </summary>
        public override string GetSettingString()
        {
            LayoutSave _layoutSave = new LayoutSave();
            // The current symbol passes through ConvertToHOT before saving; if the result is
            // empty, the string from SetSettingString is returned so the old layout is kept.
            _layoutSave.Symbol = viewModel.ConvertToHOT(viewModel.Symbol);
            if (string.IsNullOrEmpty(_layoutSave.Symbol))
                return m_setting;
            _layoutSave.SyncSymbol = SyncSymbol ? "1" : "0";
            Dispatcher.Invoke(new Action(() =>
            {
                _layoutSave.Tag = Tag == null ? NoSymbolString : Tag.ToString();
            }));
            return _layoutSave.Serializable();
        }

        /// <summary>
        /// channel takes the widget Guid, and OnEventPlatformMessage drops any message whose Guid
        /// differs, so this must run before the panel can react to channel messages.
        /// </summary>
        public override void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs)
        {
            base.SetOpenParameter(openWidgetEventPlatformArgs);
            
            // Every later publish and the channel filter in OnEventPlatformMessage use this value.
            channel = openWidgetEventPlatformArgs.Guid;
            m_symbol = openWidgetEventPlatformArgs.Symbol;
            var symbolInfo = SymbolInfoService.GetSymbolInfo(openWidgetEventPlatformArgs.Symbol);
            viewModel.SymbolInfo = symbolInfo;


            m_price = openWidgetEventPlatformArgs.Price;
            // Neither m_price nor m_qty is read back in this class; both are set only here.
            m_qty = Math.Abs(openWidgetEventPlatformArgs.Lots);
            string broker = openWidgetEventPlatformArgs.BrokerId;
            string account = openWidgetEventPlatformArgs.AccountId;

            // Broker and account replace earlier values only when both are present; if either is
            // empty, the values from arguments or the INI file are kept.
            if (!string.IsNullOrEmpty(broker) && !string.IsNullOrEmpty(account))
            {
                m_broker = broker;
                m_account = account;
                CommonLogs.Debug(this, "3 m_broker=" + m_broker + " m_account=" + m_account);
            }

            SyncSymbol = openWidgetEventPlatformArgs.SyncSymbol;
            // Subscribes only when sync is requested and the channel was fetched; SetSyncSymbol
            // messages after load can later turn the subscription on or off.
            if (SyncSymbol && changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Subscribe(OnChangeSymbol);
            }
            // Both messages are queued at ContextIdle, so the symbol search control gets the sync
            // flag and the MDI window after the current dispatcher work is done.
            SendSetSyncSymbolMessageToSymbolSearch();
            SendSetMdiWindowMessageToSymbolSearch();
        }

        /// <summary>
        /// Publishes an agreement filter from global data as a string list on this panel's channel.
        /// Nothing is sent without an mdiWindow or when the filter is empty; a fixed filter is used
        /// when none is stored and the system name matches. Errors are logged.
        /// </summary>
        void SendAgreementsFilterToAccountSearch()
        {
            try
            {
                if (mdiWindow != null)
                {
                    string FilterAgreements = I4Framework.Func.GetAppGlobalPermanentData("FilterAgreements", "", false);
                    if (string.IsNullOrEmpty(FilterAgreements) && I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToUpper().Contains("CYVEMEX"))
                    {
                        FilterAgreements = "CLIENT_SMO";
                    }
                    if (string.IsNullOrEmpty(FilterAgreements) == false)
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            try
                            {
                                // The stored text is split on commas, so "A,B" is sent as the
                                // two-item list [A, B] in Args.
                                string[] ss = FilterAgreements.Split(',');
                                EventPlatformArgs eventp = new EventPlatformArgs(this, channel) { Args = ss.ToList<string>() };
                                if (eventPlatform != null)
                                {
                                    eventPlatform.Publish(eventp);
                                }
                                // The same args go both to the event platform and through
                                // mdiWindow.SendMessage, so listeners on either route receive
                                // them; each route is skipped when its object is null.
                                if (mdiWindow != null)
                                {
                                    mdiWindow.SendMessage(eventp);
                                }
                            }
                            catch (Exception err)
                            {
                                CommonLogs.Error(this, err);
                            }
                        }));
                    }
                }
            }
            catch (Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        /// <summary>
        /// 將MdiWindow傳給SymbolSearch
        /// </summary>
        void SendSetMdiWindowMessageToSymbolSearch()
        {
            if (mdiWindow != null)
            {
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        SetMdiWindowEventPlatformArgs SetMdiWindowEventPlatformArgs = new SetMdiWindowEventPlatformArgs(this, channel) { MdiWindow = mdiWindow };
                        if (eventPlatform != null)
                        {
                            eventPlatform.Publish(SetMdiWindowEventPlatformArgs);
                        }
                        if (mdiWindow != null)
                        {
                            mdiWindow.SendMessage(SetMdiWindowEventPlatformArgs);
                        }
                    }
                    catch (Exception err)
                    {
                        CommonLogs.Error(this, err);
                    }
                }));
            }
        }

        /// <summary>
        /// 將是否聯動商品傳給SymbolSearch
        /// </summary>
        void SendSetSyncSymbolMessageToSymbolSearch()
        {
            // IsSync is read when the queued delegate runs, not when it is queued, so the value
            // sent is SyncSymbol at run time.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    SetSyncSymbolEventPlatformArgs SetSyncSymbolEventPlatformArgs = new SetSyncSymbolEventPlatformArgs(this, channel) { IsSync = SyncSymbol };
                    if (eventPlatform != null)
                    {
                        eventPlatform.Publish(SetSyncSymbolEventPlatformArgs);
                    }
                    if (mdiWindow != null)
                    {
                        mdiWindow.SendMessage(SetSyncSymbolEventPlatformArgs);
                    }
                }
                catch (Exception err)
                {
                    CommonLogs.Error(this, err);
                }
            }));
        }

        /// <summary>
        /// Handler for the shared symbol channel. Payloads whose Args are not a SymbolInfoBase are
        /// ignored, and exceptions are logged instead of thrown back into the event platform.
        /// </summary>
        void OnChangeSymbol(object obj)
        {
            try
            {
                EventPlatformArgs eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase = eventPlatformArgs.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                    if (symbolInfoBase != null)
                    {
                        IsResetData = false;
                        ApplySymbol(symbolInfoBase);
                    }
                }
            }
            catch (Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        /// <summary>
        /// Only a SymbolInfoBase parameter is applied; unlike the message paths, IsResetData is
        /// left unchanged here.
        /// </summary>
        public override void SetNewTabParameter(Puzzle.Predefine.Interfaces.IMdiWindow mdiWindow, object parameter)
        {
            
            var _symbolInfo = parameter as Puzzle.Predefine.Domains.SymbolInfoBase;
            if (_symbolInfo != null)
            {
                ApplySymbol(_symbolInfo);
            }
        }

        /// <summary>
        /// The base handler runs first; after that, only messages addressed to this panel's channel
        /// are handled. Exceptions in this method are caught and not logged.
        /// </summary>
        protected override void OnEventPlatformMessage(object obj)
        {
            try
            {
                base.OnEventPlatformMessage(obj);
                var eventPlatformArgs = obj as EventPlatformArgs;
                if (eventPlatformArgs != null)
                {
                    // Messages for other channels are ignored here after the base handler has seen
                    // them.
                    if (eventPlatformArgs.Guid == channel)
                    {
                        switch (eventPlatformArgs.EventPlatformChannel)
                        {
                            case EventPlatformChannelEnum.EventPlatformChannel_AddNewTab:
                                if (eventPlatformArgs != null)
                                {
                                    AddNewTabEventPlatformArgs addNewTabEventPlatformArgs = eventPlatformArgs as AddNewTabEventPlatformArgs;
                                    if (addNewTabEventPlatformArgs != null)
                                    {
                                        int AddType = addNewTabEventPlatformArgs.AddType;
                                        bool IsAddNewTab = addNewTabEventPlatformArgs.IsAddNewTab;
                                        // Only AddType 0 without a new tab changes this panel's
                                        // symbol. Args may be one SymbolInfoBase, a list of them
                                        // with the first used, or a list of symbol strings with
                                        // the first looked up; only the string path writes
                                        // LastSymbol to the INI file.
                                        if (AddType == 0 && !IsAddNewTab)
                                        {
                                            Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase = eventPlatformArgs.Args as Puzzle.Predefine.Domains.SymbolInfoBase;
                                            if (symbolInfoBase != null)
                                            {
                                                IsResetData = false;
                                                ApplySymbol(symbolInfoBase);
                                            }
                                            else if (eventPlatformArgs.Args is List<Puzzle.Predefine.Domains.SymbolInfoBase>)
                                            {
                                                List<Puzzle.Predefine.Domains.SymbolInfoBase> symbolInfoBaseList = eventPlatformArgs.Args as List<Puzzle.Predefine.Domains.SymbolInfoBase>;
                                                if (symbolInfoBaseList.Count > 0)
                                                {
                                                    IsResetData = false;
                                                    ApplySymbol(symbolInfoBaseList[0]);
                                                }
                                            }
                                            else if (eventPlatformArgs.Args is List<string>) //帶商品代號
                                            {
                                                List<string> stringList = eventPlatformArgs.Args as List<string>;
                                                if (stringList.Count > 0)
                                                {
                                                    Puzzle.Predefine.Domains.SymbolInfoBase _symbolInfo = SymbolInfoService.GetSymbolInfo(stringList[0]);
                                                    if (_symbolInfo != null)
                                                    {
                                                        IsResetData = false;
                                                        ApplySymbol(_symbolInfo);
                                                        
                                                        TCoreAPI.Util.WriteString("CombatFlash", "LastSymbol", _symbolInfo.Symbol, user_setting_file, "utf-8");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                                
                            case EventPlatformChannelEnum.EventPlatformChannel_AccountSelectChanged:
                                // The lock display is refreshed first, synchronously on the UI
                                // thread, because this message can arrive on another thread.
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    UpdateLockAccountStatus();
                                }));
                                
                                // A pending broker and account from arguments, INI or open
                                // parameters takes priority over the account in the message. They
                                // are cleared after one attempt whether or not a match was found,
                                // so later selections follow the message.
                                if (!string.IsNullOrEmpty(m_broker) && !string.IsNullOrEmpty(m_account))
                                {
                                    var tradingAccounts = viewModel.OrderService.GetTradingAccount();
                                    foreach (TradingAccount tradingAccount in tradingAccounts)
                                    {
                                        if (tradingAccount.BrokerId == m_broker
                                            && tradingAccount.AccountId == m_account)
                                        {
                                            ApplyTradingAccount(tradingAccount);
                                            CommonLogs.Debug(this, "[OnEventPlatformMessage] 1 TradingAccountSelected " + tradingAccount.BrokerId + " " + tradingAccount.AccountId);
                                            AcceptTradingAccount(tradingAccount);
                                            break;
                                        }
                                    }
                                    m_broker = "";
                                    m_account = "";
                                }
                                else
                                {
                                    var tradingAccount = eventPlatformArgs.Args as TradingAccount;
                                    if (tradingAccount == null)
                                    {
                                        CommonLogs.Debug(this, "[OnEventPlatformMessage] 2 TradingAccountSelected tradingAccount is null");
                                    }
                                    if (tradingAccount != null)
                                    {
                                        CommonLogs.Debug(this, "[OnEventPlatformMessage] 2 TradingAccountSelected " + tradingAccount.BrokerId + " " + tradingAccount.AccountId);
                                    }
                                    // A null or non-TradingAccount Args still reaches
                                    // AcceptTradingAccount, which then clears the selected
                                    // account.
                                    AcceptTradingAccount(eventPlatformArgs.Args as TradingAccount);
                                }
                                break;

                            case EventPlatformChannelEnum.EventPlatformChannel_SetSyncSymbol:
                                if (eventPlatformArgs != null)
                                {
                                    SetSyncSymbolEventPlatformArgs SetSyncSymbolEventPlatformArgs = eventPlatformArgs as SetSyncSymbolEventPlatformArgs;
                                    if (SetSyncSymbolEventPlatformArgs != null)
                                    {
                                        //由MdiWindow傳過來的訊息，會比Loaded先執行，所以isLoaded改為false，但MdiWindow新開後，依然會執行SetSettingString，SyncSymbol只是為了通知SymbolSearch設定介面，所以先暫時不設這個值
                                        if (isLoaded)
                                        {
                                            // Unsubscribing before subscribing keeps at most one
                                            // OnChangeSymbol registration, however often this
                                            // message repeats.
                                            SyncSymbol = SetSyncSymbolEventPlatformArgs.IsSync;
                                            if (changeSymbolPlatform != null)
                                            {
                                                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
                                                if (SyncSymbol)
                                                {
                                                    changeSymbolPlatform.Subscribe(OnChangeSymbol);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Toggles the account lock and saves it. The lock IDs are cleared and then refilled from
        /// the selected account only when locking; UpdateLockAccountStatus runs before they are
        /// refilled, but its publish is queued, so it still reads the final IDs.
        /// </summary>
        private void grid_lock_account_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.LockAccount = !viewModel.LockAccount;
            TCoreAPI.Util.WriteString(user_setting_section, "LockAccount", viewModel.LockAccount ? "1" : "0", user_setting_file, "utf-8");
            UpdateLockAccountStatus();
            viewModel.LockBrokerID = "";
            viewModel.LockAccountID = "";
            if (viewModel.LockAccount && viewModel.SelectTradingAccount != null)
            {
                viewModel.LockBrokerID = viewModel.SelectTradingAccount.BrokerId;
                viewModel.LockAccountID = viewModel.SelectTradingAccount.AccountId;
            }
        }

        /// <summary>
        /// While the account is locked, the account search is disabled and the icons are swapped;
        /// the lock state and IDs are then published on this panel's channel.
        /// </summary>
        public void UpdateLockAccountStatus()
        {
            if (viewModel.LockAccount)
            {
                accountSearch.IsEnabled = false;
                img_unlock_acc.Visibility = Visibility.Collapsed;
                img_lock_acc.Visibility = Visibility.Visible;
            }
            else
            {
                accountSearch.IsEnabled = true;
                img_unlock_acc.Visibility = Visibility.Visible;
                img_lock_acc.Visibility = Visibility.Collapsed;
            }
            // The queued delegate reads LockAccount and the lock IDs when it runs, so callers can
            // change the IDs after this call and the publish still carries the new values.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                AccountLockEventPlatformArgs accountLockEventPlatformArgs = new AccountLockEventPlatformArgs(this, channel);
                accountLockEventPlatformArgs.LockAccount = viewModel.LockAccount;
                accountLockEventPlatformArgs.LockBrokerID = viewModel.LockBrokerID;
                accountLockEventPlatformArgs.LockAccountID = viewModel.LockAccountID;
                eventPlatform.Publish(accountLockEventPlatformArgs);
            }));
        }
        
        /// <summary>
        /// Public entry point to the protected ApplySymbol for callers outside this class.
        /// </summary>
        public void DoApplySymbol(Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase)
        {
            ApplySymbol(symbolInfoBase);
        }
    
        /// <summary>
        /// Last symbol passed to ApplySymbol, kept before any virtual-settlement unwrapping; Loaded
        /// passes it to base.ApplySymbol.
        /// </summary>
        Puzzle.Predefine.Domains.SymbolInfoBase m_symbolInfoBase;
        /// <summary>
        /// Symbol parked while isFirstLoaded is true; Loaded applies it once and then sets it back
        /// to null.
        /// </summary>
        Puzzle.Predefine.Domains.SymbolInfoBase temp_symbolInfoBase;
        /// <summary>
        /// Before the first Loaded event it only records the symbol and returns. After that it
        /// unwraps virtual settlement, announces the change to the MDI window, resubscribes quotes
        /// when the symbol differs and, once loaded, calls the base.
        /// </summary>
        protected override void ApplySymbol(Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase)
        {
            if (mdiWindow != null)
            {
                mdiWindow.HideSearchMask();
            }

            m_symbolInfoBase = symbolInfoBase;
            if (isFirstLoaded)
            {
                temp_symbolInfoBase = symbolInfoBase;
                return;
            }
            // A VirtualSettlementSymbolInfo is replaced by its inner SymbolInfo for the rest of
            // the method, while m_symbolInfoBase keeps the wrapper object.
            VirtualSettlementSymbolInfo virtualSettlementSymbolInfo = symbolInfoBase as VirtualSettlementSymbolInfo;
            if (virtualSettlementSymbolInfo != null)
            {
                symbolInfoBase = virtualSettlementSymbolInfo.SymbolInfo;
            }
            
            // The message name contains the MDI window's hash code, so only listeners tied to that
            // window receive it; it carries m_symbolInfoBase, the symbol before unwrapping.
            if (mdiWindow != null)
            {
                I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.CrossDeliver, m_symbolInfoBase, "ChangeSymbol_" + mdiWindow.GetHashCode());
            }


            // Data is cleared and the old subscription dropped only when the symbol actually
            // changes; applying the same symbol again keeps everything. When the grid items are
            // not ready, SubSymbol is queued at ContextIdle instead of called directly.
            if (viewModel.SymbolInfo != null)
            {
                if (viewModel.SymbolInfo.Symbol != symbolInfoBase.Symbol)
                {
                    viewModel.ClearData();
                    viewModel.UnSubSymbol();
                    viewModel.SymbolInfo = symbolInfoBase;
                    if (viewModel.itemSourceReady)
                    {
                        viewModel.SubSymbol();
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            viewModel.SubSymbol();
                        }));
                    }
                }
            }
            else
            {
                viewModel.SymbolInfo = symbolInfoBase;
                if (viewModel.itemSourceReady)
                {
                    viewModel.SubSymbol();
                }
                else
                {
                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        viewModel.SubSymbol();
                    }));
                }
            }

            // Before load the base call is skipped, and the Loaded handler calls base.ApplySymbol
            // itself for the current symbol.
            if(isLoaded) base.ApplySymbol(symbolInfoBase);
        }

        /// <summary>
        /// Stops following the shared symbol channel, then drops the quote subscription and the
        /// services the constructor set up.
        /// </summary>
        public override void Dispose()
        {
            if (changeSymbolPlatform != null)
            {
                changeSymbolPlatform.Unsubscribe(OnChangeSymbol);
            }
            if (viewModel != null)
            {   
                viewModel.UnSubSymbol();
                viewModel.UnSetService();
            }
        }
        
        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
        }

        /// <summary>
        /// Only a double click on a price Grid recenters the ladder on the last price; other
        /// senders and single clicks do nothing.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Price(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!(sender is Grid)) return;

                if (e.ClickCount == 2)
                {
                    viewModel.ToLastPrice();
                }
            }
            catch(Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }
        
        bool isFirstTimeChangeSize = true;
        public int nGridDataCount_old = 0;
        
        /// <summary>
        /// Null is allowed and clears the selected account; the log records which case happened.
        /// </summary>
        private void AcceptTradingAccount(TradingAccount tradingAccount)
        {
            viewModel.SelectTradingAccount = tradingAccount;
            if (tradingAccount != null)
            {
                CommonLogs.Debug(this, "[AcceptTradingAccount] BrokerId=" + tradingAccount.BrokerId + " AccountId=" + tradingAccount.AccountId);
            }
            else
            {
                CommonLogs.Debug(this, "[AcceptTradingAccount] tradingAccount is null");
            }
        }
        
        /// <summary>
        /// Strategy toggle. Every button in stackPanel_in, whether a bare Border or the first
        /// Border inside a Grid, goes back to no outline and the default text color; the clicked
        /// one is then highlighted. Clicking the active strategy again clears InStrategy and leaves
        /// no button highlighted.
        /// </summary>
        private void border_in_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            foreach (var child in stackPanel_in.Children)
            {
                if (child is Grid)
                {
                    Grid grid = (Grid)child;
                    if (grid.Children.Count > 0 && grid.Children[0] is Border)
                    {
                        Border _border = (Border)grid.Children[0];
                        _border.BorderThickness = new Thickness(0);
                        if (_border.Child is TextBlock)
                        {
                            TextBlock text = (_border.Child as TextBlock);
                            text.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        }
                    }
                }
                else if (child is Border)
                {
                    Border _border = (Border)child;
                    _border.BorderThickness = new Thickness(0);
                    if (_border.Child is TextBlock)
                    {
                        TextBlock text = (_border.Child as TextBlock);
                        text.Foreground = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;
                    }
                }
            }

            Border border = sender as Border;
            // The Border's Tag text becomes InStrategy, which the bid and ask handlers compare
            // against Tm, Om, Sm and Sl.
            if (string.IsNullOrEmpty(viewModel.InStrategy) || viewModel.InStrategy != border.Tag.ToString())
            {
                border.BorderThickness = new Thickness(1);
                if (border.Child is TextBlock)
                {
                    TextBlock text = (border.Child as TextBlock);
                    text.Foreground = border.BorderBrush;
                }

                viewModel.InStrategy = border.Tag.ToString();
            }
            else
            {
                viewModel.InStrategy = "";
            }
            CommonLogs.Debug(this, "[border_in_MouseLeftButtonDown] InStrategy=" + viewModel.InStrategy);

            // Any strategy click drops a pending OCO selection: the view model cancels it, and
            // both price lists and all row marks are cleared.
            viewModel.CancelOCO();
            foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
            {
                quoteData.VisibilityOCOMarkBid = Visibility.Collapsed;
                quoteData.VisibilityOCOMarkAsk = Visibility.Collapsed;
            }
            list_oco_price_buy.Clear();
            list_oco_price_sell.Clear();

            viewModel.ShowSmSlTitle();
        }

        /// <summary>
        /// Toggles one exit option picked by Tag, SL, SP or TS; other tags change nothing. In Om
        /// mode it also drops the pending OCO selection.
        /// </summary>
        private void border_out_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border border = sender as Border;
            if (border.Tag.ToString() == "SL")
            {
                viewModel.EnableSL = !viewModel.EnableSL;
            }
            else if (border.Tag.ToString() == "SP")
            {
                viewModel.EnableSP = !viewModel.EnableSP;
            }
            else if (border.Tag.ToString() == "TS")
            {
                viewModel.EnableTS = !viewModel.EnableTS;
            }
            CommonLogs.Debug(this, "[border_out_MouseLeftButtonDown] EnableSL=" + viewModel.EnableSL + " EnableSP=" + viewModel.EnableSP + " EnableTS=" + viewModel.EnableTS);

            // Changing an exit option while an OCO pair is being built discards the half-built
            // pair.
            if (viewModel.InStrategy == "Om")
            {
                viewModel.CancelOCO();
                foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
                {
                    quoteData.VisibilityOCOMarkBid = Visibility.Collapsed;
                    quoteData.VisibilityOCOMarkAsk = Visibility.Collapsed;
                }
                list_oco_price_buy.Clear();
                list_oco_price_sell.Clear();
            }
        }

        /// <summary>
        /// The one-time block runs only on the first Loaded. ResetData runs before RestoreSetting,
        /// and RestoreSetting before SetInOutPositionEffectButton, which reads the restored
        /// position effects.
        /// </summary>
        private void SimpleSymbolWidget_Loaded(object sender, RoutedEventArgs e)
        {
            if (isFirstLoaded)
            {
                isFirstLoaded = false;
                viewModel.ResetData();

                RestoreSetting();

                SetInOutPositionEffectButton();
                floatingTipInPositionEffect.Placement = PlacementMode.Left;
                floatingTipInPositionEffect.PlacementTarget = btn_InPositionEffect;
                floatingTipInPositionEffect.VerticalOffset = -10;
                floatingTipInPositionEffect.HorizontalOffset = 40;
                floatingTipOutPositionEffect.Placement = PlacementMode.Left;
                floatingTipOutPositionEffect.PlacementTarget = btn_OutPositionEffect;
                floatingTipOutPositionEffect.VerticalOffset = -10;
                floatingTipOutPositionEffect.HorizontalOffset = 40;
                
                // The thread only queues a ContextIdle delegate on the dispatcher. If no symbol is
                // set by then, LastSymbol is looked up and applied, and because isFirstLoaded is
                // already false, ApplySymbol does the full work.
                new Thread(new ThreadStart(() =>
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                    {
                        if (viewModel.SymbolInfo == null)
                        {
                            if (!string.IsNullOrEmpty(LastSymbol))
                            {
                                Puzzle.Predefine.Domains.SymbolInfoBase symbolInfoBase = SymbolInfoService.GetSymbolInfo(LastSymbol);
                                if (symbolInfoBase != null)
                                {
                                    ApplySymbol(symbolInfoBase);
                                }
                            }
                        }
                    }));
                })).Start();


                // With the font option enabled, "1" gives 11 and "3" gives 15, while "2" or any
                // other value leaves the sizes as they are; the rows get the new size at
                // ContextIdle.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableFontSize", "", false) == "1")
                {
                    string value = I4Framework.Func.GetAppGlobalPermanentData("FontSize", "2", false);
                    bool bChanged = false;
                    if (value == "1")
                    {
                        bChanged = true;
                        m_fontSize = 11;
                    }
                    else
                    if (value == "2")
                    {
                    }
                    else
                    if (value == "3")
                    {
                        bChanged = true;
                        m_fontSize = 15;
                    }

                    if (bChanged)
                    {
                        this.FontSize = m_fontSize;
                        myDataGrid.FontSize= m_fontSize;
                        symbolSearch.FontSize = m_fontSize;
                        accountSearch.FontSize = m_fontSize;

                        btn_marketBuyRange.FontSize = m_fontSize;
                        btn_marketBuy.FontSize = m_fontSize;
                        btn_marketSell.FontSize = m_fontSize;
                        btn_marketSellRange.FontSize = m_fontSize;
                        textBox_qty.FontSize = m_fontSize;

                        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                        {
                            foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
                            {
                                quoteData.Font_Size = m_fontSize;
                            }
                        }));
                    }
                }
            }

            // base.ApplySymbol runs on a thread-pool task here and again below for
            // m_symbolInfoBase; isLoaded is set only after this first task has been queued.
            Task.Run(new Action(delegate
            {
                if (viewModel.SymbolInfo != null)
                {
                    base.ApplySymbol(viewModel.SymbolInfo);
                }
            }));


            isLoaded = true;
            SendSetSyncSymbolMessageToSymbolSearch();
            SendSetMdiWindowMessageToSymbolSearch();
            SendAgreementsFilterToAccountSearch();
            // Replays a symbol parked before load. ApplySymbol goes back to the UI thread through
            // Dispatcher.Invoke, and the parked value is cleared so a later Loaded event does not
            // apply it again.
            Task.Run(new Action(delegate
            {
                if (m_symbolInfoBase != null)
                {
                    base.ApplySymbol(m_symbolInfoBase);
                }

                if (temp_symbolInfoBase != null)
                {
                    // Runs while isFirstLoaded is false, so the replayed ApplySymbol subscribes
                    // quotes instead of parking the symbol again.
                    Dispatcher.Invoke(new Action(() => ApplySymbol(temp_symbolInfoBase)));
                    temp_symbolInfoBase = null;
                }
            }));
        }

        #region [MyDataGrid 的滑鼠事件]
        public bool isMouseEnter = false;
        /// <summary>
        /// Clears the row selection, then returns when there is no symbol, no order service or no
        /// center price (Int64.MinValue). A real scroll sets scrolled, so later resizes keep the
        /// center row; e.Handled is set only when the view model reports it scrolled.
        /// </summary>
        private void myDataGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            try
            {
                myDataGrid.SelectedIndex = -1;
                if (viewModel.Symbol == "" || viewModel.OrderService == null || viewModel.nCenterPrice == Int64.MinValue)
                    return;

                scrolled = true;

                if (this.viewModel.ScrollDataGrid(e.Delta))
                    e.Handled = true;
            }
            catch(Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        /// <summary>
        /// With double-click ordering on, single clicks are ignored. CancelReport at the row price
        /// for side 1 runs first; only if it returns false does the click toggle the report popup,
        /// filling it with that price's reports and opening it only when at least one exists.
        /// </summary>
        private void Grid_MouseLeftButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_ReportBuy]");

                if (viewModel.EnableDoubleClickToOrder && e.ClickCount != 2)
                {
                    return;
                }
                listBox.Items.Clear();
                Grid grid = sender as Grid;
                string price = grid.Tag.ToString();

                bool ret = viewModel.CancelReport(price, 1);
                CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_ReportBuy] CancelReport price=" + price + " 1 ret=" + ret);
                report_list.Clear();

                // When the popup is already open, this click just closes it; report_list was
                // cleared above, so Cancel All then has nothing to cancel.
                if (!ret)
                {
                    if (floatingTipReport.IsOpen)
                    {
                        floatingTipReport.IsOpen = false;
                    }
                    else
                    {
                        report_list = viewModel.GetExecutionReportList(price, 1);
                        foreach (Puzzle.Predefine.Domains.Services.Order.ExecutionReport executionReport in report_list)
                        {
                            ReportListItem reportListItem = new ReportListItem(executionReport, this);
                            listBox.Items.Add(reportListItem);
                        }
                        if (listBox.Items.Count > 0)
                        {
                            floatingTipReport.PlacementTarget = grid;
                            floatingTipReport.Placement = PlacementMode.Bottom;
                            floatingTipReport.VerticalOffset = 0;
                            
                            floatingTipReport.IsOpen = true;
                        }
                    }
                }
            }
            catch(Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        private void Grid_MouseRightButtonDown_ReportBuy(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_MouseLeftButtonUp_Report(object sender, MouseButtonEventArgs e)
        {
        }

        private void Grid_MouseMove_Report(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Same flow as the buy-side handler, with side code 2 for both the cancel attempt and the
        /// report lookup.
        /// </summary>
        private void Grid_MouseLeftButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_ReportSell]");

                if (viewModel.EnableDoubleClickToOrder && e.ClickCount != 2)
                {
                    return;
                }
                listBox.Items.Clear();
                Grid grid = sender as Grid;
                string price = grid.Tag.ToString();

                bool ret = viewModel.CancelReport(price, 2);
                CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_ReportSell] CancelReport price=" + price + " 2 ret=" + ret);
                report_list.Clear();

                if (!ret)
                {
                    if (floatingTipReport.IsOpen)
                    {
                        floatingTipReport.IsOpen = false;
                    }
                    else
                    {
                        report_list = viewModel.GetExecutionReportList(price, 2);
                        foreach (Puzzle.Predefine.Domains.Services.Order.ExecutionReport executionReport in report_list)
                        {
                            ReportListItem reportListItem = new ReportListItem(executionReport, this);
                            listBox.Items.Add(reportListItem);
                        }
                        if (listBox.Items.Count > 0)
                        {
                            floatingTipReport.PlacementTarget = grid;
                            floatingTipReport.Placement = PlacementMode.Bottom;
                            floatingTipReport.VerticalOffset = 0;

                            floatingTipReport.IsOpen = true;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        private void Grid_MouseRightButtonDown_ReportSell(object sender, MouseButtonEventArgs e)
        {
        }

        private void border_ReportBuy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void border_ReportSell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Places an order for side 1 at the clicked row's price; the order code depends on
        /// InStrategy, and with double-click ordering on, single clicks are ignored.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Bid(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.EnableDoubleClickToOrder && e.ClickCount != 2)
            {
                return;
            }
            Grid grid = sender as Grid;
            // Tag is checked as text for empty or two spaces before it is cast to
            // QuoteDataViewModel, whose Price string is the order price.
            if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
            {
                return;
            }
            CombatFlash.DataModels.QuoteDataViewModel quoteData = grid.Tag as CombatFlash.DataModels.QuoteDataViewModel;
            string price = quoteData.Price;
            CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Bid] strPrice = " + price);

            // Tm sends code 7 for TrailingType 0 or 1 and code 8 for 2; any other TrailingType
            // sends nothing.
            if (viewModel.InStrategy == "Tm")
            {
                if (viewModel.TrailingType == 0 || viewModel.TrailingType == 1)
                {
                    viewModel.NewOrder(7, 1, price, false);
                }
                else if (viewModel.TrailingType == 2)
                {
                    viewModel.NewOrder(8, 1, price, false);
                }
            }
            else if (viewModel.InStrategy == "Om")
            {
                // Clicking a price already picked unpicks it: the view model's OCO legs are reset,
                // that row's mark is hidden, and the remaining picked prices are sent again as new
                // legs, so the legs are rebuilt without it.
                if (list_oco_price_buy.Contains(price))
                {
                    viewModel.ResetOCO();
                    foreach (var item in viewModel.QuoteDataGridItemsSource)
                    {
                        if (item.Price == price)
                        {
                            item.VisibilityOCOMarkBid = Visibility.Collapsed;
                            break;
                        }
                    }
                    list_oco_price_buy.Remove(price);
                    foreach (string ocoPrice in list_oco_price_buy)
                    {
                        if (viewModel.OCOType == 0 || viewModel.OCOType == 1)
                        {
                            viewModel.NewOrder(7, 1, ocoPrice, false);
                        }
                        else if (viewModel.OCOType == 2)
                        {
                            viewModel.NewOrder(8, 1, ocoPrice, false);
                        }
                    }
                }
                else
                {
                    // A new price is recorded and marked only while fewer than two legs exist, but
                    // the leg order is sent either way, with code 7 or 8 chosen by OCOType.
                    if (viewModel.list_oco_in.Count < 2)
                    {
                        list_oco_price_buy.Add(price);
                        quoteData.VisibilityOCOMarkBid = Visibility.Visible;
                    }
                    if (viewModel.OCOType == 0 || viewModel.OCOType == 1)
                    {
                        viewModel.NewOrder(7, 1, price, false);
                    }
                    else if (viewModel.OCOType == 2)
                    {
                        viewModel.NewOrder(8, 1, price, false);
                    }
                }
                // Once list_oco_in holds two legs, the pair is sent at once; btn_sendOCO_Click
                // also clears the marks and both price lists, so the next pick starts a new pair.
                if (viewModel.list_oco_in.Count == 2)
                {
                    btn_sendOCO_Click(null, null);
                }
            }
            else if (viewModel.InStrategy == "Sm")
            {
                // Sm: a bid at or below tradingPrice sends code 2, otherwise code 3. Example:
                // tradingPrice 100, a bid at 99 gives 2 and a bid at 101 gives 3; with no trading
                // price (0 or less) it always sends 3.
                if (viewModel.tradingPrice > 0 && TCoreAPI.Util.ConvertToTrade(viewModel.Symbol, price) <= viewModel.tradingPrice)
                {
                    viewModel.NewOrder(2, 1, price, false);
                }
                else
                {
                    viewModel.NewOrder(3, 1, price, false);
                }
            }
            else if (viewModel.InStrategy == "Sl")
            {
                // Sl follows the same comparison as Sm but sends code 4 when the bid is above the
                // trading price or no trading price exists.
                if (viewModel.tradingPrice > 0 && TCoreAPI.Util.ConvertToTrade(viewModel.Symbol, price) <= viewModel.tradingPrice)
                {
                    viewModel.NewOrder(2, 1, price, false);
                }
                else
                {
                    viewModel.NewOrder(4, 1, price, false);
                }
            }
            else
            {
                // With no strategy selected, a bid click sends code 2 at the row price for side 1.
                viewModel.NewOrder(2, 1, price, false);
            }
        }

        /// <summary>
        /// Mirror of the bid handler with side 2. For Sm and Sl the comparison is reversed: with
        /// tradingPrice 100, an ask at 101 sends code 2, while an ask at 99 sends 3 or 4.
        /// </summary>
        private void Grid_MouseLeftButtonDown_Ask(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.EnableDoubleClickToOrder && e.ClickCount != 2)
            {
                return;
            }
            Grid grid = sender as Grid;
            if (grid == null || grid.Tag.ToString() == "" || grid.Tag.ToString() == "  ")
            {
                return;
            }
            CombatFlash.DataModels.QuoteDataViewModel quoteData = grid.Tag as CombatFlash.DataModels.QuoteDataViewModel;
            string price = quoteData.Price;
            CommonLogs.Debug(this, "[Grid_MouseLeftButtonDown_Ask] strPrice = " + price);

            if (viewModel.InStrategy == "Tm")
            {
                if (viewModel.TrailingType == 0 || viewModel.TrailingType == 1)
                {
                    viewModel.NewOrder(7, 2, price, false);
                }
                else if (viewModel.TrailingType == 2)
                {
                    viewModel.NewOrder(8, 2, price, false);
                }
            }
            else if (viewModel.InStrategy == "Om")
            {
                if (list_oco_price_sell.Contains(price))
                {
                    viewModel.ResetOCO();
                    foreach (var item in viewModel.QuoteDataGridItemsSource)
                    {
                        if (item.Price == price)
                        {
                            item.VisibilityOCOMarkAsk = Visibility.Collapsed;
                            break;
                        }
                    }
                    list_oco_price_sell.Remove(price);
                    foreach (string ocoPrice in list_oco_price_sell)
                    {
                        if (viewModel.OCOType == 0 || viewModel.OCOType == 1)
                        {
                            viewModel.NewOrder(7, 2, ocoPrice, false);
                        }
                        else if (viewModel.OCOType == 2)
                        {
                            viewModel.NewOrder(8, 2, ocoPrice, false);
                        }
                    }
                }
                else
                {
                    if (viewModel.list_oco_in.Count < 2)
                    {
                        list_oco_price_sell.Add(price);
                        quoteData.VisibilityOCOMarkAsk = Visibility.Visible;
                    }
                    if (viewModel.OCOType == 0 || viewModel.OCOType == 1)
                    {
                        viewModel.NewOrder(7, 2, price, false);
                    }
                    else if (viewModel.OCOType == 2)
                    {
                        viewModel.NewOrder(8, 2, price, false);
                    }
                }
                if (viewModel.list_oco_in.Count == 2)
                {
                    btn_sendOCO_Click(null, null);
                }
            }
            else if (viewModel.InStrategy == "Sm")
            {
                // The comparison uses >= here, where the bid side uses <=, so each side sends code
                // 2 only on its own side of the trading price.
                if (viewModel.tradingPrice > 0 && TCoreAPI.Util.ConvertToTrade(viewModel.Symbol, price) >= viewModel.tradingPrice)
                {
                    viewModel.NewOrder(2, 2, price, false);
                }
                else
                {
                    viewModel.NewOrder(3, 2, price, false);
                }
            }
            else if (viewModel.InStrategy == "Sl")
            {
                if (viewModel.tradingPrice > 0 && TCoreAPI.Util.ConvertToTrade(viewModel.Symbol, price) >= viewModel.tradingPrice)
                {
                    viewModel.NewOrder(2, 2, price, false);
                }
                else
                {
                    viewModel.NewOrder(4, 2, price, false);
                }
            }
            else
            {
                viewModel.NewOrder(2, 2, price, false);
            }
        }

        /// <summary>
        /// Reads settings in three groups: global toggles from the CombatFlash section; per-product
        /// values from a CombatFlash_&lt;first four dot parts&gt; section when the file has one,
        /// otherwise from CombatFlash; and position effects only when bResetPositionEffect is true
        /// and no product section was chosen.
        /// </summary>
        public void RestoreSetting(bool bResetPositionEffect = true)
        {
            // Without the INI file nothing is read, and the view model keeps its current values.
            if (File.Exists(user_setting_file))
            {
                string tempString = "";
                int n = 0;

                // 全商品通用設定
                tempString = TCoreAPI.Util.ReadString("CombatFlash", "EnableCloseAllPosition", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableCloseAllPosition=" + tempString + " user_setting_section=CombatFlash");
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableCloseAllPosition = (tempString == "1") ? true : false;
                }

                tempString = TCoreAPI.Util.ReadString("CombatFlash", "EnableDoubleClickToOrder", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableDoubleClickToOrder=" + tempString + " user_setting_section=CombatFlash");
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableDoubleClickToOrder = (tempString == "1") ? true : false;
                }

                tempString = TCoreAPI.Util.ReadString("CombatFlash", "EnableMouseMoveInLockPrice", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableMouseMoveInLockPrice=" + tempString + " user_setting_section=CombatFlash");
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableMouseMoveInLockPrice = (tempString == "1") ? true : false;
                }

                // 分商品設定
                string section = "CombatFlash";
                if (!string.IsNullOrEmpty(viewModel.Symbol))
                {   // 有商品資訊
                    try
                    {
                        // Example: "TC.F.TWF.NYF.HOT" gives the section name
                        // "CombatFlash_TC.F.TWF.NYF". A symbol with fewer than four parts throws
                        // an index exception, which is caught, and the default section stays.
                        string[] ssSym = viewModel.Symbol.Split('.');
                        string sym = string.Format("{0}.{1}.{2}.{3}", ssSym[0], ssSym[1], ssSym[2], ssSym[3]);// 前四碼Symbol
                        string[] sections = TCoreAPI.Util.ReadSections(user_setting_file);
                        if (sections != null && sections.Contains(section + "_" + sym)) // 有該商品型態的資料夾
                        {
                            section = "CombatFlash" + "_" + sym;
                        }
                    }
                    catch (Exception)
                    {
                            
                    }
                }
                
                // These confirmation keys and DefaultQty are read from the main section whichever
                // section was chosen above.
                tempString = TCoreAPI.Util.ReadString(user_setting_section, "EnableOrderConfirm", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableOrderConfirm=" + tempString + " user_setting_section=" + user_setting_section);
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableOrderConfirm = (tempString == "1") ? true : false;
                }

                tempString = TCoreAPI.Util.ReadString(user_setting_section, "EnableClosePositionConfirm", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableClosePositionConfirm=" + tempString + " user_setting_section=" + user_setting_section);
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableClosePositionConfirm = (tempString == "1") ? true : false;
                }

                tempString = TCoreAPI.Util.ReadString(user_setting_section, "DefaultQty", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] DefaultQty=" + tempString + " user_setting_section=" + user_setting_section);

                // The display toggles come from the chosen section, so a product section can
                // override them for that product only.
                tempString = TCoreAPI.Util.ReadString(section, "EnableShowHighLow", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableShowHighLow=" + tempString + " user_setting_section=CombatFlash");
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableShowHighLow = (tempString == "1") ? true : false;
                }

                tempString = TCoreAPI.Util.ReadString(section, "EnableShowBidAskBar", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] EnableShowBidAskBar=" + tempString + " user_setting_section=CombatFlash");
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.EnableShowBidAskBar = (tempString == "1") ? true : false;
                }

                // 下單預設值
                string default_StopType = "0";
                string default_TrailingType = "0";
                string default_OCOType = "0";
                string default_StopLimitTick = "1";
                string default_TrailingTick = "1";
                string default_OCOTick = "1";
                string default_SLType = "0";
                string default_SPType = "0";
                string default_TSType = "0";
                string default_SPTick = "10";
                string default_SLTick = "10";
                string default_TSTick = "10";
                string default_SPLimitTick = "1";
                string default_SLLimitTick = "1";
                string default_TSLimitTick = "1";
                string default_TSPriceType = "0";
                string default_TSAmount = "1";
                string default_Qty1 = "1";
                string default_Qty2 = "5";
                string default_Qty3 = "10";
                string default_Qty4 = "50";
                string default_Qty5 = "100";
                string default_InPositionEffect = "4";
                string default_OutPositionEffect = "4";
                
                // 開關
                tempString = TCoreAPI.Util.ReadString(section, "StopType", default_StopType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] StopType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.StopType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TrailingType", default_TrailingType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TrailingType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TrailingType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "OCOType", default_OCOType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] OCOType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.OCOType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "StopLimitTick", default_StopLimitTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] StopLimitTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.StopLimitTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TrailingTick", default_TrailingTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TrailingTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TrailingTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "OCOTick", default_OCOTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] OCOTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.OCOTick = n;
                }

            //sl/sp/ts
                tempString = TCoreAPI.Util.ReadString(section, "SLType", default_SLType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SLType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SLType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "SPType", default_SPType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SPType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SPType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TSType", default_TSType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TSType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TSType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "SPTick", default_SPTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SPTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SPTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "SLTick", default_SLTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SLTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SLTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TSTick", default_TSTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TSTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TSTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "SPLimitTick", default_SPLimitTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SPLimitTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SPLimitTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "SLLimitTick", default_SLLimitTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] SLLimitTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.SLLimitTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TSLimitTick", default_TSLimitTick, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TSLimitTick=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TSLimitTick = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TSPriceType", default_TSPriceType, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TSPriceType=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TSPriceType = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "TSAmount", default_TSAmount, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] TSAmount=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.TSAmount = n;
                }
                
                // Five preset quantities, with defaults 1, 5, 10, 50 and 100 when the chosen
                // section lacks them.
                tempString = TCoreAPI.Util.ReadString(section, "Qty1", default_Qty1, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] Qty1=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.Qty1 = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "Qty2", default_Qty2, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] Qty2=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.Qty2 = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "Qty3", default_Qty3, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] Qty3=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.Qty3 = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "Qty4", default_Qty4, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] Qty4=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.Qty4 = n;
                }

                tempString = TCoreAPI.Util.ReadString(section, "Qty5", default_Qty5, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] Qty5=" + tempString + " section=" + section);
                if (int.TryParse(tempString, out n))
                {
                    viewModel.Qty5 = n;
                }

                // 建倉平倉特效選項
                if (bResetPositionEffect && section == user_setting_section)
                {

                    // Both effects default to 4 and are written back only by SaveSetting, which
                    // uses the main section.
                    tempString = TCoreAPI.Util.ReadString(user_setting_section, "InPositionEffect", default_InPositionEffect, user_setting_file, "utf-8");
                    CommonLogs.Debug(this, "[RestoreSetting] InPositionEffect=" + tempString + " user_setting_section=" + user_setting_section);
                    if (int.TryParse(tempString, out n))
                    {
                        viewModel.InPositionEffect = n;
                    }

                    tempString = TCoreAPI.Util.ReadString(user_setting_section, "OutPositionEffect", default_OutPositionEffect, user_setting_file, "utf-8");
                    CommonLogs.Debug(this, "[RestoreSetting] OutPositionEffect=" + tempString + " user_setting_section=" + user_setting_section);
                    if (int.TryParse(tempString, out n))
                    {
                        viewModel.OutPositionEffect = n;
                    }
                    
                }
                // Exactly "1" maps to 1 and any other non-empty text maps to 0; a missing key
                // leaves the option unchanged.
                tempString = TCoreAPI.Util.ReadString(section, "OCOCancelOrderOption", null, user_setting_file, "utf-8");
                CommonLogs.Debug(this, "[RestoreSetting] OCOCancelOrderOption=" + tempString + " section=" + section);
                if (!string.IsNullOrEmpty(tempString))
                {
                    viewModel.OCOCancelOrderOption = (tempString == "1") ? 1 : 0;
                }
            }
        }

        #endregion

        #region [DataGridCell 鎖價按鈕]
        private void btn_CenterPrice_Click(object sender, RoutedEventArgs e)
        {
            viewModel.ToLastPrice();
        }
        #endregion

        #region [DataGridCell 出場模式停損停利移停按鈕]

        /// <summary>
        /// Saves LockPrice as it is when the click arrives. Unlocking recenters m_nCenter on the
        /// middle row and jumps to the last price; locking calls ChangeTradingPrice instead.
        /// </summary>
        private void tBtn_LockPrice_Click(object sender, RoutedEventArgs e)
        {
            TCoreAPI.Util.WriteString("CombatFlash", "LockPrice", viewModel.LockPrice ? "1" : "0", user_setting_file, "utf-8");
            if (!viewModel.LockPrice)
            {
                if (nGridDataCount % 2 == 0)
                {
                    m_nCenter = nGridDataCount / 2;
                }
                else
                {
                    m_nCenter = (nGridDataCount + 1) / 2;
                }
                viewModel.ToLastPrice();
            }
            else
            {
                viewModel.ChangeTradingPrice();
            }
        }
        #endregion

        #region [Region1 一鍵交易區]
        #region [Button 2F 市價買進]
        /// <summary>
        /// Side 1 here and side 2 in the sell handler match the side codes of the bid and ask grid
        /// handlers; the price text "0" goes with order code 1.
        /// </summary>
        private void btn_marketBuy_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_marketBuy_Click]");
            viewModel.NewOrder(1, 1, "0", true);
        }
        #endregion

        #region [Button 3F 市價賣出]
        private void btn_marketSell_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_marketSell_Click]");
            viewModel.NewOrder(1, 2, "0", true);
        }
        #endregion


        #region [Button 2F 市價買進(Sm Sl模式)]
        /// <summary>
        /// Same sides as the plain market buttons, but with order code 25.
        /// </summary>
        private void btn_marketBuyRange_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_marketBuyRange_Click]");
            viewModel.NewOrder(25, 1, "0", true);
        }
        #endregion

        #region [Button 3F 市價賣出(Sm Sl模式)]
        private void btn_marketSellRange_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_marketSellRange_Click]");
            viewModel.NewOrder(25, 2, "0", true);
        }
        #endregion

        /// <summary>
        /// Sends the pending OCO pair, then clears every row mark and both picked-price lists so
        /// the ladder shows no selection.
        /// </summary>
        private void btn_sendOCO_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_sendOCO_Click]");


            viewModel.SendOCO();
            foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
            {
                quoteData.VisibilityOCOMarkBid = Visibility.Collapsed;
                quoteData.VisibilityOCOMarkAsk = Visibility.Collapsed;
            }
            list_oco_price_buy.Clear();
            list_oco_price_sell.Clear();
        }

        /// <summary>
        /// Resets the legs and marks like cancel does, but unlike cancel it leaves the strategy
        /// buttons as they are.
        /// </summary>
        private void btn_resetOCO_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_resetOCO_Click]");


            viewModel.ResetOCO();
            foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
            {
                quoteData.VisibilityOCOMarkBid = Visibility.Collapsed;
                quoteData.VisibilityOCOMarkAsk = Visibility.Collapsed;
            }
            list_oco_price_buy.Clear();
            list_oco_price_sell.Clear();
        }


        /// <summary>
        /// Cancels the pending pair and clears marks and lists, then toggles the strategy selection
        /// as if border_om had been clicked.
        /// </summary>
        private void btn_cancelOCO_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_cancelOCO_Click]");
            viewModel.CancelOCO();
            foreach (var quoteData in viewModel.QuoteDataGridItemsSource)
            {
                quoteData.VisibilityOCOMarkBid = Visibility.Collapsed;
                quoteData.VisibilityOCOMarkAsk = Visibility.Collapsed;
            }
            list_oco_price_buy.Clear();
            list_oco_price_sell.Clear();
            // The event args are null because border_in_MouseLeftButtonDown does not read them.
            border_in_MouseLeftButtonDown(border_om, null);
        }

        /// <summary>
        /// Rejects any typed text that TCoreAPI does not accept as a positive integer.
        /// </summary>
        private void textBox_qtyOCO_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !TCoreAPI.Util.IsTextAllowed_PosInt(e.Text);
        }

        private void border_cancelBuy_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void border_cancelSell_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Cancels by side only, 1 for buy and 2 for sell, with no price; btn_allClose_Click uses
        /// side 0.
        /// </summary>
        private void border_cancelBuy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonLogs.Debug(this, "[border_cancelBuy_MouseLeftButtonDown]");
            viewModel.CancelReport(1);
        }

        private void border_cancelSell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CommonLogs.Debug(this, "[border_cancelSell_MouseLeftButtonDown]");
            viewModel.CancelReport(2);
        }

        /// <summary>
        /// ShowDialog blocks until the dialog closes; only then does UpdateSkill run, so it sees
        /// whatever the dialog changed.
        /// </summary>
        private void btn_setting_Click(object sender, RoutedEventArgs e)
        {
            CommonLogs.Debug(this, "[btn_setting_Click]");
            if (settingWin == null || !settingWin.IsLoaded)
            {
                settingWin = new SettingWindowView(viewModel);
                settingWin.Owner = Window.GetWindow(this);
            }
            settingWin.RestoreSetting();
            settingWin.ShowDialog();

            viewModel.UpdateSkill();
        }
        #endregion

        // 一鍵刪單
        private void btn_allClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no position, orders are cancelled through CancelReport(0). Otherwise a
                // CloseAllPosition result of 1 disables the button for 10 seconds, restarting the
                // one-shot timer when it already exists.
                if (viewModel.PositionQty == 0)
                {
                    viewModel.CancelReport(0);
                }
                else
                {
                    if (viewModel.CloseAllPosition() == 1)
                    {
                        btn_allClose.IsEnabled = false;
                        btn_allClose.Style = FindResource("ButtonAllCloseStyle_Disable") as Style;
                        if (closeAllPositionTimer == null)
                        {
                            // Due time 10000 ms with period 0 makes the timer fire once;
                            // EnableAllCloseButtion then runs on a thread-pool thread.
                            closeAllPositionTimer = new System.Threading.Timer(
                                  new TimerCallback(EnableAllCloseButtion), null, 10000, 0);
                        }
                        else
                        {
                            closeAllPositionTimer.Change(10000, 0);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Leaving the popup schedules a close after 500 ms; moving back inside before then
        /// disposes the timer, so the popup stays open.
        /// </summary>
        private void floatingTipReport_MouseLeave(object sender, MouseEventArgs e)
        {
            if (hideTimer == null)
            {
                hideTimer = new System.Threading.Timer(
                      new TimerCallback(HideFloatingTipReport), null, 500, 0);
            }
            else
            {
                hideTimer.Change(500, 0);
            }
        }

        /// <summary>
        /// Any movement inside the popup cancels a pending close.
        /// </summary>
        private void floatingTipReport_MouseMove(object sender, MouseEventArgs e)
        {
            if (hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }
        }

        /// <summary>
        /// Runs on a timer thread, so the IsOpen change goes through the dispatcher.
        /// </summary>
        private void HideFloatingTipReport(object state)
        {
            if (hideTimer != null)
            {
                hideTimer.Dispose();
                hideTimer = null;
            }
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
            {
                floatingTipReport.IsOpen = false;
            }));
        }

        /// <summary>
        /// Cancels every report that was listed when the popup opened, then empties the list so a
        /// second click cancels nothing.
        /// </summary>
        private void btn_cancelAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var executionReport in report_list)
            {
                CombatFlashModule.OrderService.CancelOrder(executionReport.ReportID, "");
            }
            report_list.Clear();

            floatingTipReport.IsOpen = false;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            floatingTipReport.IsOpen = false;
        }
        
        /// <summary>
        /// Clamps typed quantity to 1..999 and rewrites the box when its text differs from Qty: "0"
        /// becomes 1, "1500" becomes 999, and text that is not a number is replaced by the current
        /// Qty.
        /// </summary>
        private void textBox_qty_TextChanged(object sender, TextChangedEventArgs e)
        {
            int qty = 0;
            if (int.TryParse(textBox_qty.Text, out qty))
            {
                if (qty <= 0)
                {
                    qty = 1;
                }
                else
                if (qty > 999)
                {
                    qty = 999;
                }

                viewModel.Qty = qty;

                // Setting Text fires this handler again, which then finds the text equal to Qty
                // and stops; SelectAll is queued so it runs after that nested change.
                if (textBox_qty.Text != viewModel.Qty.ToString().Trim())
                {
                    textBox_qty.Text = viewModel.Qty.ToString().Trim();

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        textBox_qty.SelectAll();
                    }));
                }
            }
            else
            {
                if (textBox_qty.Text != viewModel.Qty.ToString().Trim())
                {
                    textBox_qty.Text = viewModel.Qty.ToString().Trim();

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        textBox_qty.SelectAll();
                    }));
                }
            }
        }

        /// <summary>
        /// Resizing is deferred to ContextIdle so ActualHeight already holds the new layout size
        /// when ChangeSize reads it.
        /// </summary>
        private void myDataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                ChangeSize();
            }));
        }
        
        /// <summary>
        /// Recomputes how many rows fit, moves the center row unless the user has scrolled, and
        /// resizes the quote collection when the count changes.
        /// </summary>
        public void ChangeSize()
        {
            try
            {
                // Rows that fit: (height − one header row − 2) / rowHeight, rounded up when not
                // exact. Example: height 526 and row 26 give 498 / 26 ≈ 19.15, so 20 rows.
                if (((myDataGrid.ActualHeight - m_rowHeight - 2.0) % m_rowHeight).Equals(0))
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2.0) / m_rowHeight);
                }
                else
                {
                    nGridDataCount = (int)((myDataGrid.ActualHeight - m_rowHeight - 2.0) / m_rowHeight) + 1;
                }
                // After a wheel scroll the center is left alone, so the view does not jump back on
                // resize.
                if (!scrolled)
                {
                    if (nGridDataCount % 2 == 0)
                    {
                        m_nCenter = nGridDataCount / 2;
                    }
                    else
                    {
                        m_nCenter = (nGridDataCount + 1) / 2;
                    }
                }

                // The first call only records the counts, so the initial layout never builds rows.
                if (isFirstTimeChangeSize)
                {
                    isFirstTimeChangeSize = false;
                    return;
                }

                // The first real count is stored; if rows already exist it stops there, and if the
                // collection is empty it goes on to fill it. Later calls continue only when the
                // count changed.
                if (nGridDataCount_old == 0)
                {
                    nGridDataCount_old = nGridDataCount;
                    if (viewModel.QuoteDataGridItemsSource.Count > 0)
                        return;
                }
                else if (nGridDataCount_old == nGridDataCount)
                {
                    return;
                }

                nGridDataCount_old = nGridDataCount;
                // nGridDataCount_old is updated before this gate, so a size change that arrives
                // before reset is remembered and skipped rather than applied later.
                if (!AlreadyResetData)
                    return;

                if (viewModel.QuoteDataGridItemsSource != null)
                {
                    // An empty collection gets nGridDataCount new rows appended. Growing inserts
                    // rows at index 0 and shrinking removes from index 0, so rows always change at
                    // the top: 19 rows resized to 20 insert one new top row.
                    if (viewModel.QuoteDataGridItemsSource.Count == 0)
                    {
                        CombatFlash.DataModels.QuoteDataViewModel item = null;
                        for (int i = 0; i < nGridDataCount; i++)
                        {
                            item = new CombatFlash.DataModels.QuoteDataViewModel();
                            item.Color_Bid = 3;
                            item.Color_Ask = 1;
                            item.Color_TBid = 19;
                            item.Color_TAsk = 18;
                            item.Font_Size=m_fontSize;
                            
                            item.Symbol = viewModel.Symbol;
                            viewModel.QuoteDataGridItemsSource.Add(item);
                        }
                    }
                    else if (nGridDataCount > viewModel.QuoteDataGridItemsSource.Count)
                    {
                        int temp = viewModel.QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < nGridDataCount - temp; i++)
                        {
                            CombatFlash.DataModels.QuoteDataViewModel item = new CombatFlash.DataModels.QuoteDataViewModel();
                            item.Color_Bid = 3;
                            item.Color_Ask = 1;
                            item.Color_TBid = 19;
                            item.Color_TAsk = 18;
                            item.Symbol = viewModel.Symbol;
                            // Each inserted row gets the same default color codes and symbol as a
                            // freshly built row.
                            viewModel.QuoteDataGridItemsSource.Insert(0, item);
                        }
                    }
                    else if (nGridDataCount < viewModel.QuoteDataGridItemsSource.Count)
                    {
                        int temp = viewModel.QuoteDataGridItemsSource.Count;
                        for (int i = 0; i < temp - nGridDataCount; i++)
                        {
                            if (viewModel.QuoteDataGridItemsSource.Count > 0)
                            {
                                // Removes from the top until the collection matches the count; the
                                // Count check stops an empty collection from throwing.
                                viewModel.QuoteDataGridItemsSource.RemoveAt(0);
                            }
                        }
                    }

                    // Default color codes and the current font size are stamped onto the rows that
                    // exist after the resize.
                    int size = viewModel.QuoteDataGridItemsSource.Count;
                    for (int i = 0; i < size - 1; i++)
                    {
                        viewModel.QuoteDataGridItemsSource[i].Color_Bid = 3;
                        viewModel.QuoteDataGridItemsSource[i].Color_Ask = 1;
                        viewModel.QuoteDataGridItemsSource[i].Color_Price = 16;
                        viewModel.QuoteDataGridItemsSource[i].Color_Down = 0;
                        viewModel.QuoteDataGridItemsSource[i].Font_Size = m_fontSize;
                    }

                    // Prices, colors and quantities are filled only when a center price exists and
                    // a symbol is set; without them the new rows stay blank.
                    if (viewModel.nCenterPrice != Int64.MinValue && viewModel.Symbol != "")
                    {
                        viewModel.UpdateListPriceUnit(viewModel.nCenterPrice, viewModel.Symbol);
                        viewModel.UpdateBidAskList_Color(viewModel.Symbol, viewModel.AskPriceVolume, viewModel.BidPriceVolume);
                        viewModel.UpdateBidAskQty();
                    }
                }
            }
            catch (Exception err)
            {
                CommonLogs.Error(this, err);
            }
        }

        /// <summary>
        /// The preset buttons carry their quantity as Content text; content that is not a number is
        /// ignored.
        /// </summary>
        private void btn_qty_Click(object sender, RoutedEventArgs e)
        {
            int qty = 0;
            if (int.TryParse((sender as Button).Content.ToString(), out qty))
            {
                viewModel.Qty = qty;
            }
        }

        private void floatingTipQty_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Opens the preset popup below the box, shifted left by 100 minus half the box width: a
        /// box 60 pixels wide gives an offset of −70.
        /// </summary>
        private void textBox_qty_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!floatingTipQty.IsOpen)
            {                
                floatingTipQty.PlacementTarget = textBox_qty;
                floatingTipQty.Placement = PlacementMode.Bottom;
                // The offset depends on ActualWidth, so it is recomputed each time the popup
                // opens.
                floatingTipQty.HorizontalOffset = -(100 - textBox_qty.ActualWidth / 2);
                floatingTipQty.IsOpen = true;
            }            
        }

        /// <summary>
        /// Queued at ContextIdle so the selection is applied after the click that gave focus, which
        /// would otherwise reset the caret.
        /// </summary>
        private void textBox_qty_GotFocus(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                textBox_qty.SelectAll();
            }));
        }

        /// <summary>
        /// Enter closes the preset popup; the typed value has already reached Qty through
        /// TextChanged.
        /// </summary>
        private void textBox_qty_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                floatingTipQty.IsOpen = false;
            }
        }

        /// <summary>
        /// Any mouse press in that grid closes the quantity popup.
        /// </summary>
        private void Grid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            floatingTipQty.IsOpen = false;
        }

        /// <summary>
        /// Same parse as btn_qty_Click, done on preview mouse down.
        /// </summary>
        private void btn_qty_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            int qty = 0;
            if (int.TryParse((sender as Button).Content.ToString(), out qty))
            {
                viewModel.Qty = qty;
            }
        }

        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            TCoreAPI.Util.GetUnderlying("TC.F.TWF.NYF.HOT");
            TCoreAPI.Util.GetUnderlying_F("TC.F.TWF.NYF.HOT");
        }

        private void myDataGrid_MouseEnter(object sender, MouseEventArgs e)
        {
            isMouseEnter = true;
        }

        private void myDataGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            isMouseEnter = false;

        }

        private void myDataGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            viewModel.ToLastPrice();
        }

        #region [下單 ButtonSpinner 改變數量]
        /// <summary>
        /// Decrease stops at 1; increase is not capped here.
        /// </summary>
        private void ButtonSpinner_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                this.viewModel.Qty++;
            }
            else
            {
                if (this.viewModel.Qty > 1)
                    this.viewModel.Qty--;
            }
        }

        /// <summary>
        /// At quantity 1 or below only the increase arrow works.
        /// </summary>
        public void SetButtonSpinnerVaildSpinDirection()
        {
            if (this.viewModel.Qty <= 1)
            {
                this.btnSpinner_qty.ValidSpinDirection = Xceed.Wpf.Toolkit.ValidSpinDirections.Increase;
            }
            else
            {
                this.btnSpinner_qty.ValidSpinDirection = Xceed.Wpf.Toolkit.ValidSpinDirections.Increase | Xceed.Wpf.Toolkit.ValidSpinDirections.Decrease;
            }
        }
        #endregion

        #region [建倉平倉特效]
        private void btn_InPositionEffect_Click(object sender, RoutedEventArgs e)
        {
            floatingTipInPositionEffect.IsOpen = !floatingTipInPositionEffect.IsOpen;
            floatingTipOutPositionEffect.IsOpen = false;
        }
        private void btn_OutPositionEffect_Click(object sender, RoutedEventArgs e)
        {
            floatingTipOutPositionEffect.IsOpen = !floatingTipOutPositionEffect.IsOpen;
            floatingTipInPositionEffect.IsOpen = false;
        }
        
        /// <summary>
        /// InPositionEffect 4, 0 and 1 set the label and style; the out options are hidden only for
        /// 1. OutPositionEffect handles 4 and 1; any other value leaves that button as it is.
        /// </summary>
        public void SetInOutPositionEffectButton()
        {
            if (viewModel.InPositionEffect == 4)
            {
                btn_InPositionEffect.Content = I4Framework.Func.GetResource("CombatFlash.Setting.Auto", "自動").ToString();
                btn_InPositionEffect.Style = I4Framework.Func.GetResource("GreenButton", null) as Style;
                stackPanel_out.Visibility = Visibility.Visible;
            }
            else if (viewModel.InPositionEffect == 0)
            {
                btn_InPositionEffect.Content = I4Framework.Func.GetResource("CombatFlash.Setting.Open", "新倉").ToString();
                btn_InPositionEffect.Style = I4Framework.Func.GetResource("BlueButton", null) as Style;
                stackPanel_out.Visibility = Visibility.Visible;
            }
            else if (viewModel.InPositionEffect == 1)
            {
                btn_InPositionEffect.Content = I4Framework.Func.GetResource("CombatFlash.Setting.Close", "平倉").ToString();
                btn_InPositionEffect.Style = I4Framework.Func.GetResource("RedButton", null) as Style;
                stackPanel_out.Visibility = Visibility.Collapsed;
            }
            if (viewModel.OutPositionEffect == 4)
            {
                btn_OutPositionEffect.Content = I4Framework.Func.GetResource("CombatFlash.Setting.Auto", "自動").ToString();
                btn_OutPositionEffect.Style = I4Framework.Func.GetResource("GreenButton", null) as Style;
            }
            else if (viewModel.OutPositionEffect == 1)
            {
                btn_OutPositionEffect.Content = I4Framework.Func.GetResource("CombatFlash.Setting.Close", "平倉").ToString();
                btn_OutPositionEffect.Style = I4Framework.Func.GetResource("RedButton", null) as Style;
            }
        }
        #endregion

        /// <summary>
        /// The button's Tag text chooses the value; an unknown tag changes nothing, yet the popup
        /// still closes, the buttons refresh and both effects are saved.
        /// </summary>
        private void btn_in_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).Tag.ToString())
            {
                case "4":
                    {
                        viewModel.InPositionEffect = 4;
                    }
                    break;
                case "0":
                    {
                        viewModel.InPositionEffect = 0;
                    }
                    break;
                case "1":
                    {
                        viewModel.InPositionEffect = 1;
                    }
                    break;
            }
            floatingTipInPositionEffect.IsOpen = false;
            SetInOutPositionEffectButton();
            SaveSetting();
        }

        /// <summary>
        /// Only 4 and 1 are valid for the out effect; other tags leave it unchanged before the
        /// refresh and save.
        /// </summary>
        private void btn_out_Click(object sender, RoutedEventArgs e)
        {
            switch ((sender as Button).Tag.ToString())
            {
                case "4":
                    {
                        viewModel.OutPositionEffect = 4;
                    }
                    break;
                case "1":
                    {
                        viewModel.OutPositionEffect = 1;
                    }
                    break;
            }
            floatingTipOutPositionEffect.IsOpen = false;
            SetInOutPositionEffectButton();
            SaveSetting();
        }

        /// <summary>
        /// Writes to the main section, and RestoreSetting reads these keys back only when no
        /// product section was chosen.
        /// </summary>
        private void SaveSetting()
        {
            TCoreAPI.Util.WriteString(user_setting_section, "InPositionEffect", viewModel.InPositionEffect.ToString(), user_setting_file, "utf-8");
            TCoreAPI.Util.WriteString(user_setting_section, "OutPositionEffect", viewModel.OutPositionEffect.ToString(), user_setting_file, "utf-8");
        }

        /// <summary>
        /// Waits 200 ms on a new thread, then closes the popup; sync.Send blocks that thread until
        /// the UI thread has run the close.
        /// </summary>
        private void floatingTipInPositionEffect_MouseLeave(object sender, MouseEventArgs e)
        {
            new Thread(() =>
            {
                Thread.Sleep(200);
                sync.Send(_ => floatingTipInPositionEffect.IsOpen = false, null);
            }).Start();
        }

        private void floatingTipOutPositionEffect_MouseLeave(object sender, MouseEventArgs e)
        {
            new Thread(() =>
            {
                Thread.Sleep(200);
                sync.Send(_ => floatingTipOutPositionEffect.IsOpen = false, null);
            }).Start();
        }

        /// <summary>
        /// Moves the screen cursor by a relative offset, using Windows Forms cursor coordinates in
        /// screen pixels.
        /// </summary>
        public static void MoveCursor(int deltaX, int deltaY)
        {
            int newX = System.Windows.Forms.Cursor.Position.X + deltaX;
            int newY = System.Windows.Forms.Cursor.Position.Y + deltaY;

            System.Windows.Forms.Cursor.Position = new System.Drawing.Point(newX, newY);
        }

        /// <summary>
        /// One-shot timer for re-enabling btn_allClose; null means no re-enable is pending.
        /// </summary>
        private System.Threading.Timer closeAllPositionTimer;
        /// <summary>
        /// Timer callback on a thread-pool thread. It disposes the timer and re-enables the button
        /// at ContextIdle; the catch path re-enables it as well, so the button does not stay
        /// disabled.
        /// </summary>
        private void EnableAllCloseButtion(object state)
        {
            try
            {
                if (closeAllPositionTimer != null)
                {
                    closeAllPositionTimer.Dispose();
                    closeAllPositionTimer = null;
                }
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        btn_allClose.IsEnabled = true;
                        btn_allClose.Style = FindResource("ButtonAllCloseStyle") as Style;
                    }
                    catch (Exception)
                    {

                    }
                }));
            }
            catch (Exception)
            {
                // The fallback path repeats the same re-enable, and each dispatcher delegate
                // catches its own exceptions so a style lookup failure does not escape.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
                {
                    try
                    {
                        btn_allClose.IsEnabled = true;
                        btn_allClose.Style = FindResource("ButtonAllCloseStyle") as Style;
                    }
                    catch (Exception)
                    {

                    }
                }));
            }
        }
        /// <summary>
        /// One-shot timer that closes the report popup; null means no close is pending, and a mouse
        /// move inside the popup sets it back to null.
        /// </summary>
        private System.Threading.Timer hideTimer;
    }
}
