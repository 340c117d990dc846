/*
 * Supplies the shared base for picker views hosted in an MDI window. It links them to an event bus
 * chosen by a channel Guid and to framework message groups named after window hash codes. The
 * first instance to find the static startup-parameter map empty fills it from a comma-separated
 * menu file. On load the control gets a channel, subscribes to that channel's bus and registers
 * message groups for its containing Window. SetMdiWindow registers a second set of groups for its
 * MDI window. SetOpenParameter reads owner, target and strategy settings, FireSymbolSelectedEvent
 * sends a selection out along three routes, and OnFrameworkMessageEx turns incoming group messages
 * into view model state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Predefine.Utilities;
using Puzzle.Predefine;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Utilities;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;

namespace SymbolPicker.Views
{
    /// <summary>
    /// Subclasses supply behaviour through the empty virtual hooks OnEventPlatformMessage,
    /// OnLoaded, SetFocus and OnOpenParameter. The base class handles subscription, message
    /// registration and closing.
    /// </summary>
    public class BaseUserControl : UserControl, IChannelObject, IMdiChildAppendContent, IWidget, IDisposable, IMasterOpenWidget
    {
        /// <summary>
        /// Assigned by SetMdiWindow, and its hash code ends four message group names. While it is
        /// null, MdiChildClose and FireSymbolSelectedEvent skip it, and OnFrameworkMessageEx
        /// ignores the four MDI-scoped groups.
        /// </summary>
        protected IMdiWindow mdiWindow;

        /// <summary>
        /// MDI window of the widget that opened this picker, taken from the open arguments. It
        /// receives every selection message and has its mask closed when this picker closes.
        /// </summary>
        protected IMdiWindow ownerWidgetsMdiWindow;

        /// <summary>
        /// Holds the current tab content of the owner's MDI window at the time SetOpenParameter
        /// runs.
        /// </summary>
        private object mapTabContent;

        /// <summary>
        /// Bus for the current channel. SetChannelId replaces it, and so does
        /// FireSymbolSelectedEvent whenever TargetGuid is set, so later Unsubscribe calls act on
        /// whichever bus was assigned last.
        /// </summary>
        protected IEventPlatform eventPlatform;

        /// <summary>
        /// Must be non-null before SetChannelId runs, because it is dereferenced there to fetch the
        /// bus.
        /// </summary>
        protected IEventPlatformFactory eventPlatformFactory;

        /// <summary>
        /// OnFrameworkMessageEx writes to it directly, so it must be assigned before any registered
        /// group message arrives. Unloaded (when detached) and Dispose release it.
        /// </summary>
        protected BaseViewModel viewModel;

        private bool isAddNewTab = false;

        private int addType = 0;

        /// <summary>
        /// Chooses how MdiChildClose ends the picker: true closes only the mask over appended
        /// content, false closes the whole MDI window.
        /// </summary>
        public bool IsAppendContent { get; set; }

        public IMdiWindow MdiWindow
        { 
            get { return this.mdiWindow; }
        }

        /// <summary>
        /// SetOpenParameter sets this from add-new-tab open arguments, and FireSymbolSelectedEvent
        /// copies it into each selection event.
        /// </summary>
        public bool IsAddNewTab
        {
            get
            {
                return isAddNewTab;
            }
            set
            {
                if (this.isAddNewTab != value)
                {
                    this.isAddNewTab = value;
                }
            }
        }      

        /// <summary>
        /// Copied unchanged into every selection event that FireSymbolSelectedEvent builds.
        /// </summary>
        public int AddType
        {
            get
            {
                return addType;
            }
            set
            {
                if (this.addType != value)
                {
                    this.addType = value;
                }
            }
        }

        /// <summary>
        /// Guid.Empty means no channel has been assigned yet, and UserControl_Loaded checks for
        /// that value before fetching one.
        /// </summary>
        protected Guid channel = Guid.Empty;

        /// <summary>
        /// Shared by all instances. It maps the second comma field of each menu file line to its
        /// fourth field, and FireSymbolSelectedEvent looks entries up by MDI window title.
        /// </summary>
        public static Dictionary<string, string> dict_StartUpParam = new Dictionary<string, string>();

        /// <summary>
        /// Only the value "1" has an effect: it shows the strategy grid and hides the add-type and
        /// group-mode panels.
        /// </summary>
        public string StrategyMode = "0";

        /// <summary>
        /// Names the section read from OrderStrategy.ini and is also copied into the static
        /// SymbolInfoPickerView.strategy_guid.
        /// </summary>
        public string StrategyGuid = "";

        /// <summary>
        /// Static, so a value set while one picker opens carries over to every later instance and
        /// redirects their selection events. Nothing in this class clears it.
        /// </summary>
        private static string TargetGuid = "";


        #region "--建構式--"
        public BaseUserControl()
        {
            Loaded += UserControl_Loaded;
            Unloaded += UserControl_Unloaded;
            try
            {
                // The map is static, so only a constructor that finds it empty reads the file. If
                // the file is missing or has no usable lines, the map stays empty and the next
                // instance tries again.
                if (dict_StartUpParam.Count == 0)
                {
                    // The culture-specific folder is tried first and the application root second.
                    // If neither holds the file, nothing is loaded.
                    string strUiFile = Prop.AppCulturePath + "widget_menu.txt";
                    if (!System.IO.File.Exists(strUiFile))
                    {
                        strUiFile = Prop.AppRootPath + "widget_menu.txt";
                    }
                    if (System.IO.File.Exists(strUiFile))
                    {
                        using (System.IO.StreamReader _file = new System.IO.StreamReader(strUiFile))
                        {
                            string oneLine = null;
                            while ((oneLine = _file.ReadLine()) != null)
                            {
                                // Skips blank lines, lines starting with // and section header
                                // lines starting with [.
                                if (oneLine.Trim() != "" && !oneLine.StartsWith("//") && !oneLine.StartsWith("["))
                                {
                                    // Example: the line "x,Quote.Board,Board,mode=1" stores key
                                    // "Quote.Board" with value "mode=1", while "x,Quote.Board"
                                    // stores an empty value. Fields after the fourth are ignored,
                                    // and a later duplicate key overwrites an earlier one.
                                    string[] ary = oneLine.Trim().Split(',');
                                    if (ary.Length > 1)
                                    {
                                        string fullName = ary[1];
                                        string enUS = "";
                                        if (ary.Length > 2)
                                            enUS = ary[2];
                                        string param = "";
                                        if (ary.Length > 3)
                                        {
                                            param = ary[3];
                                        }
                                        dict_StartUpParam[fullName] = param;
                                    }
                                }
                            }
                            _file.Close();
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure is logged and construction continues, keeping any entries added before
                // the failure.
                Logger.Exception(this, ex);
            }
        }
        #endregion

        protected void MdiChildClose(bool isCancel = false)
        {
            try
            {
                // When this instance is one of the three class-type picker views, its select-all
                // check box is cleared before closing.
                OptionsClassTypeInfoPickerView optCtrl = this as OptionsClassTypeInfoPickerView;
                if (optCtrl != null)
                {
                    optCtrl.checkBox_all.IsChecked = false;
                }

                StocksClassTypeInfoPickerView stockCtrl = this as StocksClassTypeInfoPickerView;
                if (stockCtrl != null)
                {
                    stockCtrl.checkBox_all.IsChecked = false;
                }

                FuturesClassTypeInfoPickerView futureCtrl = this as FuturesClassTypeInfoPickerView;
                if (futureCtrl != null)
                {
                    futureCtrl.checkBox_all.IsChecked = false;
                }

                if (this.mdiWindow != null)
                {
                    // Appended content closes only its mask and passes isCancel through, while a
                    // standalone picker closes its MDI window.
                    if (IsAppendContent)
                    {
                        this.mdiWindow.CloseMask(isCancel);
                    }
                    else
                    {
                        this.mdiWindow.CloseMdiWindow();
                    }

                }
                if (this.ownerWidgetsMdiWindow != null)
                {
                    // The owner's mask is closed with false whatever isCancel was.
                    this.ownerWidgetsMdiWindow.CloseMask(false);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }


        protected void FireSymbolSelectedEvent(object args, EventPlatformChannelEnum evenlorriVoChannelEnum, bool isMerge)
        {
            try
            {
                // The event goes to this control's own channel unless a TargetGuid came in through
                // the open parameters.
                var symbolPickerGuid = GetChannelId();
                if (!string.IsNullOrEmpty(TargetGuid))
                {
                    // A TargetGuid that is not a valid Guid makes this constructor throw. The
                    // catch below logs it and nothing is published.
                    symbolPickerGuid = new Guid(TargetGuid);
                    eventPlatform = eventPlatformFactory.FetchEventPlatform(TargetGuid);
                }
                Logger.Debug(this, "[FireSymbolSelectedEvent] Guid=" + symbolPickerGuid.ToString());
                // Besides the payload, the args carry the add-new-tab flag, the add type and the
                // merge choice to the receivers.
                var evenlorriVoArgs = new AddNewTabEventPlatformArgs(this, symbolPickerGuid);
                evenlorriVoArgs.SetChannel(evenlorriVoChannelEnum);
                evenlorriVoArgs.Args = args;
                evenlorriVoArgs.IsAddNewTab = IsAddNewTab;
                evenlorriVoArgs.AddType = AddType;
                evenlorriVoArgs.IsMergeTab = isMerge;

                if (this.mdiWindow != null)
                {
                    var title = this.mdiWindow.GetTitle();
                    // The start-up parameter is matched by MDI window title against the full names
                    // read from the menu file. Without a match, StartUpParam keeps its default.
                    if (!string.IsNullOrEmpty(title) && dict_StartUpParam.ContainsKey(title))
                    { 
                        evenlorriVoArgs.StartUpParam = dict_StartUpParam[title];
                    }
                }

                // The same args object goes to the bus, to this picker's MDI window and to the
                // owner's MDI window, and each route is skipped when its target is null.
                if (eventPlatform != null)
                    eventPlatform.Publish(evenlorriVoArgs);

                if (this.mdiWindow != null)
                {
                    this.mdiWindow.SendMessage(evenlorriVoArgs);
                }

                if (this.ownerWidgetsMdiWindow != null)
                {
                    this.ownerWidgetsMdiWindow.SendMessage(evenlorriVoArgs);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        public Guid GetChannelId()
        {
            return this.channel;
        }

        /// <summary>
        /// The bus must be fetched before subscribing, because SubScribeOnEventPlatformMessage
        /// dereferences it. eventPlatformFactory must already be set.
        /// </summary>
        public void SetChannelId(Guid guid)
        {
            this.channel = guid;
            //當channel註冊成功，就訂閱事件
            this.eventPlatform = eventPlatformFactory.FetchEventPlatform(channel.ToString());

            // Subscribing here means a channel change moves the handler to the new bus without a
            // separate call.
            this.SubScribeOnEventPlatformMessage();
        }

        /// <summary>
        /// Unsubscribing before subscribing means repeated calls, such as a second SetChannelId,
        /// leave exactly one handler registered on the bus.
        /// </summary>
        public void SubScribeOnEventPlatformMessage()
        {
            if (eventPlatform != null)
            {
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
            }
            eventPlatform.Subscribe(this.OnEventPlatformMessage);
        }

        public void UnSubScribeOnEventPlatformMessage()
        {
            if (eventPlatform != null)
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
        }

        protected virtual void OnEventPlatformMessage(object message)
        {

        }

        /// <summary>
        /// Called from UserControl_Loaded after the channel is set and before the window-scoped
        /// groups are registered.
        /// </summary>
        protected virtual void OnLoaded()
        {

        }

        public virtual void SetFocus()
        {
            
        }

        /// <summary>
        /// Registers four MDI-scoped groups. mdiWindow must be non-null because its hash code is
        /// read, and each group is unregistered first so a repeated call does not register twice.
        /// </summary>
        public void SetMdiWindow(IMdiWindow mdiWindow)
        {
            this.mdiWindow = mdiWindow;

            // Example: a window whose hash code is 12345 gives "EnableSymbolPickerMerge_12345".
            // OnFrameworkMessageEx rebuilds the same string from MdiWindow to recognise that
            // group.
            string strRegister = "EnableSymbolPickerMerge_" + mdiWindow.GetHashCode().ToString();
            Trace.WriteLine("[SymbolPicker] [SetMdiWindow] register " + strRegister);
            Func.UnRegisterMessage(this, strRegister);
            Func.RegisterMessage(this, strRegister, false);

            strRegister = "CheckSymbolPickerMerge_" + mdiWindow.GetHashCode().ToString();
            Trace.WriteLine("[SymbolPicker] [SetMdiWindow] register " + strRegister);
            Func.UnRegisterMessage(this, strRegister);
            Func.RegisterMessage(this, strRegister, false);

            strRegister = "SymbolPickerMergePortfolio_" + mdiWindow.GetHashCode().ToString();
            Trace.WriteLine("[SymbolPicker] [SetMdiWindow] register " + strRegister);
            Func.UnRegisterMessage(this, strRegister);
            Func.RegisterMessage(this, strRegister, false);

            strRegister = "SymbolPickerFilterByTradableTime_" + mdiWindow.GetHashCode().ToString();
            Trace.WriteLine("[SymbolPicker] [SetMdiWindow] register " + strRegister);
            Func.UnRegisterMessage(this, strRegister);
            Func.RegisterMessage(this, strRegister, false);
        }

        protected void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A channel is assigned only on the first load, so a control that is unloaded and
                // loaded again keeps its channel and subscription.
                if (this.channel == Guid.Empty)
                {
                    this.SetChannelId(this.TryGetChannel());
                }

                this.OnLoaded();

                // A containing Window is required. Without one, the GetHashCode call below throws,
                // the exception is logged and the window-scoped groups stay unregistered.
                Window wnd = Window.GetWindow(this);

                Trace.WriteLine("[SymbolPicker] [UserControl_Loaded] RegisterMessage SwitchProductSelectorWindowMode_" + wnd.GetHashCode().ToString());
                Func.UnRegisterMessage(this, "SwitchProductSelectorWindowMode_" + wnd.GetHashCode().ToString());
                Func.RegisterMessage(this, "SwitchProductSelectorWindowMode_" + wnd.GetHashCode().ToString());

                Trace.WriteLine("[SymbolPicker] [UserControl_Loaded] RegisterMessage ProductSelectorWindowMode_SelectSymbol_" + wnd.GetHashCode().ToString());
                Func.UnRegisterMessage(this, "ProductSelectorWindowMode_SelectSymbol_" + wnd.GetHashCode().ToString());
                Func.RegisterMessage(this, "ProductSelectorWindowMode_SelectSymbol_" + wnd.GetHashCode().ToString());

                Trace.WriteLine("[SymbolPicker] [UserControl_Loaded] RegisterMessage SymbolPicker_EnableSelectAll_" + wnd.GetHashCode().ToString());
                Func.UnRegisterMessage(this, "SymbolPicker_EnableSelectAll_" + wnd.GetHashCode().ToString());
                Func.RegisterMessage(this, "SymbolPicker_EnableSelectAll_" + wnd.GetHashCode().ToString());
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        protected void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Cleanup runs only once the control no longer resolves to any window. An Unloaded
            // event raised while a window is still found keeps the subscription and the view
            // model.
            if (Window.GetWindow(this) == null)
            {
                if (eventPlatform != null) eventPlatform.Unsubscribe(this.OnEventPlatformMessage);
                if (viewModel != null) viewModel.Release();
            }
        }

        /// <summary>
        /// Runs in three stages: owner window and TargetGuid first, then add-new-tab and strategy
        /// settings, then the opening symbol.
        /// </summary>
        public void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEvenlorriVoArgs)
        {
            try
            {
                IWidget owner = openWidgetEvenlorriVoArgs.Sender as IWidget;
                if (owner != null)
                {
                    this.ownerWidgetsMdiWindow = owner.MdiWindow;
                    if (this.ownerWidgetsMdiWindow != null)
                    {
                        this.mapTabContent = ownerWidgetsMdiWindow.GetCurrentTabContent();
                    }

                    //解析母視窗Guid
                    if (!string.IsNullOrEmpty(openWidgetEvenlorriVoArgs.Param))
                    {
                        try
                        {
                            // Expects a JSON object such as {"TargetGuid":"<guid>"}. Malformed
                            // JSON is swallowed here and leaves the static TargetGuid unchanged.
                            JObject o = JsonConvert.DeserializeObject(openWidgetEvenlorriVoArgs.Param) as JObject;
                            if (o != null)
                            {
                                if (o["TargetGuid"] != null)
                                {
                                    TargetGuid = o["TargetGuid"].ToString();
                                }
                            }
                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
                // Only add-new-tab open arguments carry the new-tab flag and the strategy
                // settings.
                OpenAddNewTabWidgetEventPlatformArgs args = openWidgetEvenlorriVoArgs as OpenAddNewTabWidgetEventPlatformArgs;
                if (args != null)
                {
                    this.IsAddNewTab = args.IsAddNewTab;

                    if (!string.IsNullOrEmpty(args.Param))
                    {
                        // Unlike the block above, a parse failure here, or a Param that is not a
                        // JSON object, reaches the outer catch. That catch logs the error and
                        // skips the remaining stages, including the opening symbol.
                        Newtonsoft.Json.Linq.JObject o = Newtonsoft.Json.JsonConvert.DeserializeObject(args.Param) as Newtonsoft.Json.Linq.JObject;

                        if (o["StrategyMode"] != null)
                        {
                            this.StrategyMode = o["StrategyMode"].ToString();
                            if (this.StrategyMode == "1")
                            {
                                // FindName looks up named elements of this control, so a subclass
                                // without these elements is simply left unchanged.
                                Grid gd = this.FindName("grid_strategy") as Grid;
                                if (gd != null)
                                    gd.Visibility = Visibility.Visible;

                                var stackPanel_addType = this.FindName("stackPanel_addType") as StackPanel;
                                if (stackPanel_addType != null)
                                    stackPanel_addType.Visibility = Visibility.Collapsed;

                                var grid_groupMode = this.FindName("grid_groupMode") as Grid;
                                if (grid_groupMode != null)
                                    grid_groupMode.Visibility = Visibility.Collapsed;  
                            }
                        }

                        if (o["StrategyGuid"] != null)
                        {
                            this.StrategyGuid = o["StrategyGuid"].ToString();
                            SymbolInfoPickerView.strategy_guid = this.StrategyGuid;
                        }

                        // OrderStrategy.ini is read from the entry assembly's folder. Only the
                        // keys Name, Symbol and Qty in the StrategyGuid section are used.
                        System.IO.FileInfo fiEntryDll = new System.IO.FileInfo(System.Reflection.Assembly.GetEntryAssembly().Location);
                        var file = fiEntryDll.Directory.FullName + @"\OrderStrategy.ini";
                        if (System.IO.File.Exists(file) && !string.IsNullOrEmpty(this.StrategyGuid))
                        {
                            var keys = TCoreAPI.Util.ReadKeys(this.StrategyGuid, file);
                            if (keys != null)
                            {
                                string Name = "";
                                string Symbol = "";
                                string Qty = "";

                                foreach (var key in keys)
                                {
                                    var val = TCoreAPI.Util.ReadString(this.StrategyGuid, key, "", file);
                                    if (key == "Name")
                                    {
                                        Name = val;
                                    }
                                    else if (key == "Symbol")
                                    {
                                        Symbol = val;
                                    }
                                    else if (key == "Qty")
                                    {
                                        Qty = val;
                                    }
                                }

                                if (!string.IsNullOrEmpty(Name))
                                {
                                    TextBox tb = this.FindName("textBox_strategyName") as TextBox;
                                    if (tb != null)
                                        tb.Text = Name;
                                }

                                if (!string.IsNullOrEmpty(Symbol))
                                {
                                    // Symbols and quantities are matched by position. Example:
                                    // Symbol "A,B,C" with Qty "2,x" sets A to 2, while B (no
                                    // integer) and C (no entry) keep the quantity StrategyItem was
                                    // created with.
                                    var symbols = Symbol.Split(',');
                                    var qty_s = Qty.Split(',');
                                    for (int i = 0; i < symbols.Length; i++)
                                    {
                                        var mySymbol = symbols[i];

                                        StrategyItem strategyItem = new StrategyItem(SymbolPickerModule.SymbolInfoService.GetSymbolInfo(mySymbol));

                                        int qty = 0;
                                        if (i < qty_s.Length && int.TryParse(qty_s[i], out qty))
                                        {
                                            strategyItem.Qty = qty;
                                        }

                                        // Items are appended to a static list that is not cleared
                                        // here, so opening the picker again adds the saved items a
                                        // second time.
                                        SymbolInfoPickerView.strategyItems.Add(strategyItem);
                                    }
                                }
                            }
                        }
                    }
                }
                if (openWidgetEvenlorriVoArgs.Symbol != null)
                {
                    // The opening symbol reaches the subclass hook only if the symbol service
                    // resolves it to a non-null value.
                    SymbolInfoBase symbol = SymbolPickerModule.SymbolInfoService.GetSymbolInfo(openWidgetEvenlorriVoArgs.Symbol);
                    if (symbol != null)
                    {
                        this.OnOpenParameter(symbol);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from any stage are written to the system log together with their stack
                // trace, and the remaining stages are skipped.
                Func.SystemLogger(LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        protected virtual void OnOpenParameter(SymbolInfoBase symbolInfoBase)
        {
        }

        /// <summary>
        /// Passes the reset to the view model when one exists and does nothing otherwise.
        /// </summary>
        public void ResetState()
        {
            if (this.viewModel != null)
            {
                this.viewModel.ResetState();
            }
        }


        /// <summary>
        /// Unlike UserControl_Unloaded, this clean-up does not depend on window state. It also
        /// removes every framework message registration, both MDI-scoped and window-scoped.
        /// </summary>
        public void Dispose()
        {
            if (this.eventPlatform != null)
                eventPlatform.Unsubscribe(this.OnEventPlatformMessage);

            if (this.viewModel != null)
            {
                this.viewModel.Release();
            }

            Func.UnRegisterAllMessage(this);
        }

        /// <summary>
        /// Identifies each message by rebuilding group names from the current MdiWindow and Window
        /// hash codes, so a message matches only while those same instances are attached. For the
        /// flag groups, MsgData must be a bool.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            if (this.MdiWindow != null)
            {
                // Only true shows the merge option, and false leaves it as it was. There is no
                // return here, so checking continues with the groups below.
                if (Group.ToString() == "EnableSymbolPickerMerge_" + this.MdiWindow.GetHashCode().ToString())
                {
                    if ((bool)MsgData)
                    {
                        viewModel.VisibilityMerge = Visibility.Visible;
                    }
                }
            }

            if (this.MdiWindow != null)
            {
                if (Group.ToString() == "CheckSymbolPickerMerge_" + this.MdiWindow.GetHashCode().ToString())
                {
                    // Only true sets IsMerge. A false message does not clear a merge flag that is
                    // already set.
                    bool isMerge = (bool)MsgData;
                    if (isMerge)
                    {
                        viewModel.IsMerge = isMerge;
                    }

                    return;
                }
            }

            if (this.MdiWindow != null)
            {
                if (Group.ToString() == "SymbolPickerMergePortfolio_" + this.MdiWindow.GetHashCode().ToString())
                {
                    // Unlike the two groups above, this value is assigned as given, whether true
                    // or false.
                    bool mergeUseProtfolio = (bool)MsgData;
                    viewModel.MergeUseProtfolio = mergeUseProtfolio;
                    return;
                }
            }

            if (this.MdiWindow != null)
            {
                if (Group.ToString() == "SymbolPickerFilterByTradableTime_" + this.MdiWindow.GetHashCode().ToString())
                {
                    bool mergeFilterByTradableTime = (bool)MsgData;
                    viewModel.FilterByTradableTime = mergeFilterByTradableTime;
                    // Filtering by tradable time hides the select-all option, and turning the
                    // filter off shows it again.
                    if (mergeFilterByTradableTime)
                    {
                        viewModel.VisibilitySelectAll = Visibility.Collapsed;
                    }
                    else
                    {
                        viewModel.VisibilitySelectAll = Visibility.Visible;
                    }
                    return;
                }
            }

            // The window-scoped groups use the containing Window's hash code, matching the names
            // registered in UserControl_Loaded.
            if (Group.ToString() == "SymbolPicker_EnableSelectAll_" + Window.GetWindow(this).GetHashCode().ToString())
            {
                if ((bool)MsgData)
                {
                    viewModel.SelectAllVisibility = Visibility.Visible;
                }
                else
                {
                    viewModel.SelectAllVisibility = Visibility.Collapsed;
                }

            }

            if (Group.ToString() == "SwitchProductSelectorWindowMode_" + Window.GetWindow(this).GetHashCode().ToString())
            {
                // Window mode is switched on even when MsgData is null or neither tuple shape, and
                // in those cases nothing else changes.
                viewModel.ProductSelectorWindowMode = true;

                if (MsgData != null)
                {
                    // Item1 Exchange Item2 ClassTypeInfo
                    var obj = MsgData as Tuple<ExchangeInfo, ClassTypeInfo>;
                    // The two-item tuple publishes the exchange and then the class type on this
                    // control's channel, and locks both selectors so the user cannot change them.
                    if (obj != null)
                    {
                        if (obj.Item1 != null && obj.Item2 != null)
                        {
                            // 設定交易所
                            EventPlatformArgs evenlorriVoArgs = new EventPlatformArgs(this, this.GetChannelId());
                            evenlorriVoArgs.SetChannel(EventPlatformChannelEnum.EvtPltChannel_ExchangeInfo);
                            evenlorriVoArgs.Args = obj.Item1;
                            // The exchange is published before the class type, in that order, so
                            // listeners can resolve the class type within the exchange.
                            // eventPlatform must be set, which means the control must already have
                            // loaded.
                            eventPlatform.Publish(evenlorriVoArgs);
                            viewModel.VisibilityExchange = Visibility.Collapsed;
                            viewModel.IsEnableExchange = false;

                            // 設定交易所商品類別
                            EventPlatformArgs evenlorriVoArgs2 = new EventPlatformArgs(this, this.GetChannelId());
                            evenlorriVoArgs2.SetChannel(EventPlatformChannelEnum.EvtPltChannel_ClassTypList);
                            evenlorriVoArgs2.Args = obj.Item2;
                            eventPlatform.Publish(evenlorriVoArgs2);
                            viewModel.VisibilityClassType = Visibility.Collapsed;
                            viewModel.IsEnableClassType = false;

                            return;
                        }
                    }
                    else
                    {
                        // The three-item tuple also records both values as the view model's
                        // opening exchange and class type, adjusts panels by symbol type and sets
                        // a selection type.
                        var obj3 = MsgData as Tuple<ExchangeInfo, ClassTypeInfo, int>;
                        if (obj3 != null)
                        {
                            if (obj3.Item1 != null && obj3.Item2 != null)
                            {
                                viewModel.OpenExchangeInfo = obj3.Item1;
                                viewModel.OpenClassTypeInfo = obj3.Item2;

                                // 設定交易所
                                EventPlatformArgs evenlorriVoArgs = new EventPlatformArgs(this, this.GetChannelId());
                                evenlorriVoArgs.SetChannel(EventPlatformChannelEnum.EvtPltChannel_ExchangeInfo);
                                evenlorriVoArgs.Args = obj3.Item1;
                                eventPlatform.Publish(evenlorriVoArgs);
                                viewModel.VisibilityExchange = Visibility.Collapsed;
                                viewModel.IsEnableExchange = false;

                                // 設定交易所商品類別
                                EventPlatformArgs evenlorriVoArgs2 = new EventPlatformArgs(this, this.GetChannelId());
                                evenlorriVoArgs2.SetChannel(EventPlatformChannelEnum.EvtPltChannel_ClassTypList);
                                evenlorriVoArgs2.Args = obj3.Item2;
                                eventPlatform.Publish(evenlorriVoArgs2);
                                viewModel.VisibilityClassType = Visibility.Collapsed;
                                viewModel.IsEnableClassType = false;

                                // A stock class type shows the option panel, a future class type
                                // shows the stock-future panel, and any other type hides both.
                                if (obj3.Item2.SymbolType == SymbolType.Stock)
                                {
                                    viewModel.OptionVisibility = Visibility.Visible;
                                    viewModel.StockFutureVisibility = Visibility.Collapsed;
                                } 
                                else if (obj3.Item2.SymbolType == SymbolType.Future)
                                {
                                    viewModel.OptionVisibility = Visibility.Collapsed;
                                    viewModel.StockFutureVisibility = Visibility.Visible;
                                }                            
                                else
                                {
                                    viewModel.OptionVisibility = Visibility.Collapsed;
                                    viewModel.StockFutureVisibility = Visibility.Collapsed;
                                }
                            }
                            // Example: Item3 = 2 gives selection type 2, while 5 or -1 falls back
                            // to 0. The selection type is set even when Item1 or Item2 is null.
                            int selectionType = 0;
                            if (obj3.Item3 == 0 || obj3.Item3 == 1 || obj3.Item3 == 2 || obj3.Item3 == 3)
                            {
                                selectionType = obj3.Item3;
                            }

                            viewModel.SelectionType = selectionType;

                            return;
                        }
                    }
                }
            }
            else if (Group.ToString() == "ProductSelectorWindowMode_SelectSymbol_" + Window.GetWindow(this).GetHashCode().ToString())
            {
                var selectedSymbol = MsgData as List<string>;

                if (selectedSymbol != null)
                {
                    viewModel.DefaultSelectSymbolList = selectedSymbol.ToList();
                }
            }
        }
    }
}
