/*
 * Hosts a symbol picker in a window and talks to it through framework messages whose group names
 * end with this window's hash code, so each open window has its own channel. The constructor
 * stores the filters and preselected symbols, registers for picker results and applies the dark
 * style if configured. When loaded, the window resolves exchange and class type info, then sends
 * the mode, the preselected symbols, the symbol type filter and the select-all switch, in that
 * order. Each picker result is collected into list_SymbolInfoBase, and the full list is published
 * on the event platform under the caller's channel Guid. Closing the window unregisters all its
 * messages.
 */
using I4Framework;
using static I4Framework.Define;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Input;
using System.Diagnostics;


namespace WidgetsContainer
{
    /// <summary>
    /// ProductSelectorWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ProductSelectorWindow : Window
    {
        /// <summary>
        /// Besides the values named alongside, 3 is used too: it adds a resource-based suffix to
        /// the title. The value is also sent to the picker as the third item of the mode tuple.
        /// </summary>
        int m_selectionType = 0;//类型,0表示选择产品,1表示选择合约
        Guid Channel;

        string ExchangeCode = "";
        string ClassTypeCode = "";
        List<SymbolType> symbolTypeList = new List<SymbolType>();


        IEventPlatform eventPlatform;
        ISymbolInfoService symbolInfoService;

        /// <summary>
        /// Public so the caller can read the chosen symbols. It grows with each single-symbol
        /// result and is replaced by a copy on each list result.
        /// </summary>
        public List<SymbolInfoBase> list_SymbolInfoBase = new List<SymbolInfoBase>();

        List<string> list_symbol;

        bool enableSelectAll = false;//是否支持全选按钮


        public ProductSelectorWindow(IEventPlatform _eventPlatform, ISymbolInfoService _symbolInfoService,
                                     Guid _Channel, int _SelectionType = 0, string _ExchangeCode = "", string _ClassTypeCode = "", List<SymbolType> _SymbolTypeList = null
            , List<string> listSymbol = null, bool enableSelectAll = false)
        {
            InitializeComponent();

            m_selectionType = _SelectionType;
            if (m_selectionType == 3)
            {
                //合成选约确认该类目为期货类
                this.Title = Title + " - " + I4Framework.Func.GetResource(
                                                "WidgetsContainer.ProductSelector.Title.1",
                                                "合成期货");
            }
            this.eventPlatform = _eventPlatform;
            this.Channel = _Channel;
            this.ExchangeCode = _ExchangeCode;
            this.ClassTypeCode = _ClassTypeCode;
            if (_SymbolTypeList != null)
            {
                // ToList copies the caller's lists, so later changes the caller makes don't reach
                // this window. list_symbol is always non-null after this block.
                this.symbolTypeList = _SymbolTypeList.ToList();
            }

            this.symbolInfoService = _symbolInfoService;
            if (listSymbol != null)
            {
                list_symbol = listSymbol.ToList();
            }
            else
            {
                list_symbol = new List<string>();
            }

            // Results are accepted only under this group name. Window_Loaded uses the same
            // hash-code suffix for every message it sends, so both sides must build it
            // identically.
            Func.RegisterMessage(this, "SymbolPickerReturn_" + this.GetHashCode().ToString());

            if (Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
                Style = Func.GetResource("BlackWindow") as Style;
            // Called here so the close and drag handlers attach after the style may have changed.
            // The null checks in OnApplyTemplate skip any template part that isn't present.
            OnApplyTemplate();

            this.enableSelectAll = enableSelectAll;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ContextIdle defers the messages until the dispatcher has finished higher-priority
            // work such as layout and rendering, so the window's content is in place when they
            // arrive.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
            {
                ExchangeInfo ei = null;
                ClassTypeInfo cti = null;
                // The lookup runs only when both codes are given; otherwise the exchange and class
                // type are sent as null. It reads symbolTypeList[0], so in that case the type list
                // must not be empty.
                if (!string.IsNullOrEmpty(ExchangeCode) && !string.IsNullOrEmpty(ClassTypeCode))
                {
                    var exchangeInfoList = symbolInfoService.GetAllExchangeInfos();
                    foreach (var ex in exchangeInfoList)
                    {
                        if (ex.Code == ExchangeCode && ex.SymbolType == this.symbolTypeList[0])
                        {
                            // The first exchange whose code and symbol type both match is used; if
                            // none matches, ei stays null.
                            ei = ex;
                            break;
                        }
                    }

                    string symbolType = symbolTypeList[0].ToString();
                    if (string.IsNullOrEmpty(symbolType))
                    {
                        symbolType = ei.SymbolType.ToString();
                    }
                    cti = symbolInfoService.GetClassTypeInfo(ExchangeCode, ClassTypeCode, symbolType);
                }

                Tuple<ExchangeInfo, ClassTypeInfo, int> types = null;
                // For example, with no codes given and mode 1, the tuple is (null, null, 1).
                types = Tuple.Create(ei, cti, m_selectionType);
                Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage SwitchProductSelectorWindowMode_" + this.GetHashCode().ToString());
                Func.SendMessage(this, MessageType.Type_ControlMessage, types, "SwitchProductSelectorWindowMode_" + this.GetHashCode().ToString());
                // Preselection is sent only when there are symbols to select. The type filter
                // below is always sent, even as an empty list.
                if (list_symbol.Count > 0)
                {
                    Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage ProductSelectorWindowMode_SelectSymbol_" + this.GetHashCode().ToString());
                    Func.SendMessage(this, MessageType.Type_ControlMessage, list_symbol, "ProductSelectorWindowMode_SelectSymbol_" + this.GetHashCode().ToString());
                }

                Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage ExchangeSearch_FilterSymbolType_" + this.GetHashCode().ToString());
                Func.SendMessage(this, MessageType.Type_ControlMessage, symbolTypeList, "ExchangeSearch_FilterSymbolType_" + this.GetHashCode().ToString());

                if (this.enableSelectAll)
                {
                    Trace.WriteLine("[ProductSelectorWindow] [Window_Loaded] SendMessage SymbolPicker_EnableSelectAll_" + this.GetHashCode().ToString());
                    Func.SendMessage(this, MessageType.Type_ControlMessage, this.enableSelectAll, "SymbolPicker_EnableSelectAll_" + this.GetHashCode().ToString());
                }
            }));
        }

        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            // Messages under any other group are ignored.
            if (Group.ToString() == "SymbolPickerReturn_" + this.GetHashCode().ToString())
            {
                SymbolInfoBase symbolInfoBase = MsgData as SymbolInfoBase;
                if (symbolInfoBase != null)
                {
                    // A single symbol is appended, while a list result replaces the whole
                    // collection with a copy.
                    list_SymbolInfoBase.Add(symbolInfoBase);
                }
                else
                {
                    var list = MsgData as List<SymbolInfoBase>;
                    if (list != null)
                    {
                        list_SymbolInfoBase = list.ToList();
                    }
                }

                // The whole accumulated list is published each time: picking A and then B one by
                // one publishes [A] and then [A, B]. A message of any other type adds nothing, but
                // still republishes a non-empty list.
                if (list_SymbolInfoBase != null && list_SymbolInfoBase.Count > 0)
                {
                    EventPlatformArgs eventPlatformArgs;
                    eventPlatformArgs = new EventPlatformArgs(this, this.Channel);
                    // The sender channel is the Guid passed in by the caller, while the platform
                    // channel is set to the default content-updated channel.
                    eventPlatformArgs.SetChannel(EventPlatformChannelEnum.Default_EventPlatformContentUpdatedChannel);
                    eventPlatformArgs.Args = list_SymbolInfoBase;
                    this.eventPlatform.Publish(eventPlatformArgs);
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Removes every registration made by this window, so results arriving after close
            // aren't handled.
            Func.UnRegisterAllMessage(this);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            //x掉事件
            var submitbtn = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (submitbtn != null)
                submitbtn.Click += Btn_close_Click;
            //拖动窗体事件
            var PART_TITLEBAR = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (PART_TITLEBAR != null)
                PART_TITLEBAR.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        //x按钮点击事件
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left mouse button isn't pressed at the time of the
                // call. That case is logged as a warning instead of propagating.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Warning, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
