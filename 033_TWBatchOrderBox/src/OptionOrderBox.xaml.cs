/*
 * Drives an option order entry box in WPF. A chain of combo boxes walks a SymbolGroup tree from
 * MainControl: root, exchange, Group1, Group2, an optional Group3, call/put, then strike price.
 * Each level fills the next one and selects its first item, so one selection runs the chain down
 * to a concrete symbol, which SetData then loads. SetData subscribes the symbol, reads instrument
 * info, asks the trade API for the allowed order types, and fills the order type, time-in-force
 * and position-effect combos that write into the bound OrderBoxData. SetMainControl must run
 * first, because almost every handler reads MainCtrl or orderData. PrepareOrder turns the current
 * inputs into the final quantity and price.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using TCoreAPI;
using TWAlertOrder;

using System.Text.RegularExpressions;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using I4Framework;

namespace TWBatchOrderBox
{
    /// <summary>
    /// OptionOrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OptionOrderBox : UserControl
    {
        /// <summary>
        /// Set by SetMainControl. It supplies the symbol tree, the classification and
        /// group-to-symbol maps, the trade API and the subscribe calls. The cascade handlers,
        /// GetOrderTypeMatrix, ChangeSymbol and the quote callback use it without a null check.
        /// </summary>
        MainControl MainCtrl;
        /// <summary>
        /// Filled in ResetCombo from MainCtrl.dict_Classification, keyed by MainCtrl.strOptionKey.
        /// The root combo only gets the top-level entry whose name equals this value.
        /// </summary>
        string strDefaultKey;
        /// <summary>
        /// The view model bound as DataContext and supplied by the caller through SetMainControl.
        /// SetData builds a new one only on its type != 0 path, and only when this is still null.
        /// </summary>
        public OrderBoxData orderData;

        /// <summary>
        /// Button captions are read once here, with fallback text, and swapped by btnBuysell_Click
        /// whenever Side flips.
        /// </summary>
        string strBuybtnText;
        string strSellbtnText;
        /// <summary>
        /// Compared with SymbolGroup.nPointCount in the Group2 handler. A group with a count above
        /// 5 (for example 6) gets the extra Group3 level. A count of 5 or less skips Group3 and
        /// fills the call/put combo directly.
        /// </summary>
        const int nNormalSymbolCount = 5;

        public OptionOrderBox()
        {
            InitializeComponent();

            // The second argument of Func.GetResource is the text used when the resource key
            // yields nothing, so the captions are never null here.
            strBuybtnText = Func.GetResource("TWBatchOrderBox.Box.k05", "買").ToString();
            strSellbtnText = Func.GetResource("TWBatchOrderBox.Box.k06", "賣").ToString();

            // Starts with the buy brush, which matches the Side = 1 that SetMainControl later
            // sets.
            CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground") as Brush;

            //Combobox AddHandler
            combobox_Root.Visibility = System.Windows.Visibility.Collapsed;
            // The root combo stays hidden, but it still heads the cascade; ResetCombo fills it and
            // selects its only entry. These handlers are attached in code, and each cascade step
            // detaches and reattaches the next one while it refills that combo.
            combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
            combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
            combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
            combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
            combobox_Group3.SelectionChanged += combobox_Group3_SelectionChanged;
            combobox_CallPut.SelectionChanged += combobox_CallPut_SelectionChanged;
            combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;

            // These handlers copy combo choices into orderData. ComboOrderType_SelectionChanged
            // also returns early until orderData exists, because selection can change before
            // SetMainControl has run.
            ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            ComboTimeInForce.SelectionChanged += ComboTimeInForce_SelectionChanged;
            Text_Qty.ValueChanged += Text_Qty_ValueChanged;
            // The price box is guarded at key level, and the spinner and mouse wheel step the
            // price by exchange ticks through CalcTickPrice.
            Text_Price.PreviewKeyDown += Text_Price_PreviewKeyDown;
            ButtonSpinner_Price.Spin += ButtonSpinner_Price_Spin;
            ButtonSpinner_Price.PreviewMouseWheel += ButtonSpinner_Price_PreviewMouseWheel;
        }

        /// <summary>
        /// 設定MainControl
        /// </summary>
        /// <param name="ctrl">MainControl</param>
        public void SetMainControl(MainControl ctrl, OrderBoxData data)
        {
            // Must be called before any combo selection or SetData call. The cascade, SetData and
            // PrepareOrder dereference MainCtrl and orderData.
            MainCtrl = ctrl;
            orderData = data;
            // Binding through DataContext is what makes the visibility flags set here and in the
            // handlers show or hide parts of the XAML.
            this.DataContext = orderData;
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;
            // Side 1 is the value btnBuysell_Click pairs with the buy caption and brush, so this
            // matches the state the constructor set up.
            orderData.Side = 1;
            orderData.Qty = 1;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Each combo, the quantity box and the button get the size explicitly. Order type items
        /// created later in GetOrderTypeMatrix copy this.FontSize, so they follow the last value
        /// set here.
        /// </summary>
        public void SetFontsize(double dbFontsize)
        {
            this.FontSize = dbFontsize;

            combobox_Root.FontSize = dbFontsize;
            combobox_Exchange.FontSize = dbFontsize; 
            combobox_Group1.FontSize = dbFontsize;
            combobox_Group2.FontSize = dbFontsize;
            combobox_Group3.FontSize = dbFontsize;
            combobox_CallPut.FontSize = dbFontsize; 
            combobox_StrikePrice.FontSize = dbFontsize;
            ComboPositionEffect.FontSize = dbFontsize; 
            ComboTimeInForce.FontSize = dbFontsize; 
            ComboOrderType.FontSize = dbFontsize; 
            Text_Qty.FontSize = dbFontsize; 
            ButtonSpinner_Price.FontSize = dbFontsize; 
            btnBuysell.FontSize = dbFontsize;
        }
        /// <summary>
        /// 重設各Combo
        /// </summary>
        public void ResetCombo()
        {
            // Queued at Background priority, so the reset runs after pending higher-priority
            // dispatcher work and the caller returns before any combo is cleared.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(() =>
            {
                try
                {
                    // Clearing a combo changes its selection. With all handlers detached,
                    // Items.Clear cannot start the cascade on a half-cleared chain.
                    combobox_Root.SelectionChanged -= combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged -= combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged -= combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged -= combobox_Group2_SelectionChanged;
                    combobox_Group3.SelectionChanged -= combobox_Group3_SelectionChanged;
                    combobox_CallPut.SelectionChanged -= combobox_CallPut_SelectionChanged;
                    combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;

                    // Every level is emptied, so no child combo keeps items that belong to the
                    // previous tree.
                    combobox_Root.Items.Clear();
                    combobox_Exchange.Items.Clear();
                    combobox_Group1.Items.Clear();
                    combobox_Group2.Items.Clear();
                    combobox_Group3.Items.Clear();
                    combobox_CallPut.Items.Clear();
                    combobox_StrikePrice.Items.Clear();

                    // Handlers are back before the root is refilled, so the final selection below
                    // can drive the whole chain.
                    combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
                    combobox_Group3.SelectionChanged += combobox_Group3_SelectionChanged;
                    combobox_CallPut.SelectionChanged += combobox_CallPut_SelectionChanged;
                    combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;

                    if (MainCtrl != null)
                    {
                        // A missing strOptionKey or classification entry throws
                        // KeyNotFoundException here, which the catch below logs, leaving every
                        // combo empty.
                        strDefaultKey = MainCtrl.dict_Classification[MainCtrl.strOptionKey];
                        SymbolGroup myGroup = MainCtrl.BaseGroup;
                        if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                        {
                            SymbolGroup myNextGroup = null;
                            // Detached while items are added, so only the explicit SelectedIndex
                            // assignment below starts the cascade.
                            combobox_Root.SelectionChanged -= combobox_Root_SelectionChanged;
                            // Only the child whose name equals strDefaultKey is added, and it
                            // keeps its SymbolGroup in Tag for the next level.
                            foreach (string strItem in myGroup.list_NextLevel)
                            {
                                if (strItem == strDefaultKey)
                                {
                                    myNextGroup = myGroup.dict_NextLevel[strItem];
                                    ComboBoxItem item = new ComboBoxItem();
                                    item.Tag = myNextGroup;
                                    item.Content = strItem;
                                    combobox_Root.Items.Add(item);
                                }
                            }
                            combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
                            // Selecting index 0 fires combobox_Root_SelectionChanged. That handler
                            // fills Exchange and selects index 0, which fires the Exchange
                            // handler, and so on down to the strike combo, whose handler calls
                            // SetData.
                            combobox_Root.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }
        /// <summary>
        /// 選擇Root
        /// </summary>
        private void combobox_Root_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The Tag holds the SymbolGroup for this entry. Its children are listed in
                // list_NextLevel order and looked up by name in dict_NextLevel. If the group has
                // no children, the exchange combo keeps its old items.
                ComboBoxItem item = combobox_Root.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    SymbolGroup myGroup = (item.Tag as SymbolGroup);
                    if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                    {
                        // Detaching while clearing and adding keeps the transient empty selection
                        // from reaching the Exchange handler. The handler runs once, after
                        // reattachment, when index 0 is chosen.
                        combobox_Exchange.SelectionChanged -= combobox_Exchange_SelectionChanged;
                        combobox_Exchange.Items.Clear();
                        foreach (string strItem in myGroup.list_NextLevel)
                        {
                            SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                            ComboBoxItem newitem = new ComboBoxItem();
                            newitem.Tag = myNextGroup;
                            newitem.Content = strItem;
                            combobox_Exchange.Items.Add(newitem);
                        }
                        combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
                        // Choosing the first exchange continues the cascade automatically, so a
                        // root change always ends with a concrete strike selected when the tree is
                        // deep enough.
                        combobox_Exchange.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇交易所
        /// </summary>
        private void combobox_Exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same pattern one level down: the exchange's SymbolGroup children become Group1
                // entries, each tagged with its own SymbolGroup.
                ComboBoxItem item = combobox_Exchange.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    SymbolGroup myGroup = (item.Tag as SymbolGroup);
                    if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                    {
                        combobox_Group1.SelectionChanged -= combobox_Group1_SelectionChanged;
                        combobox_Group1.Items.Clear();
                        foreach (string strItem in myGroup.list_NextLevel)
                        {
                            SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                            ComboBoxItem newitem = new ComboBoxItem();
                            newitem.Tag = myNextGroup;
                            newitem.Content = strItem;
                            combobox_Group1.Items.Add(newitem);
                        }
                        combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
                        // Selecting index 0 hands control to combobox_Group1_SelectionChanged.
                        combobox_Group1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Group1
        /// </summary>
        private void combobox_Group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Fills Group2 from the chosen Group1 node. A node without children leaves Group2
                // and everything below unchanged.
                ComboBoxItem item = combobox_Group1.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    SymbolGroup myGroup = (item.Tag as SymbolGroup);
                    if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                    {
                        combobox_Group2.SelectionChanged -= combobox_Group2_SelectionChanged;
                        combobox_Group2.Items.Clear();
                        foreach (string strItem in myGroup.list_NextLevel)
                        {
                            SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                            ComboBoxItem newitem = new ComboBoxItem();
                            newitem.Tag = myNextGroup;
                            newitem.Content = strItem;
                            combobox_Group2.Items.Add(newitem);
                        }
                        combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
                        // Selecting index 0 hands control to combobox_Group2_SelectionChanged,
                        // where the path splits on nPointCount.
                        combobox_Group2.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Group2
        /// </summary>
        private void combobox_Group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // This level decides whether Group3 exists. Deep groups fill Group3 with
                // SymbolGroup tags. Shallow groups fill the call/put combo straight away.
                ComboBoxItem item = combobox_Group2.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    SymbolGroup myGroup = (item.Tag as SymbolGroup);
                    if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                    {
                        combobox_Group3.SelectionChanged -= combobox_Group3_SelectionChanged;
                        combobox_Group3.Items.Clear();
                        // For example, nPointCount 6 makes Group3 visible and fills it, while 5
                        // hides it and goes to call/put.
                        if (myGroup.nPointCount > nNormalSymbolCount)
                        {
                            combobox_Group3.Visibility = System.Windows.Visibility.Visible;
                            foreach (string strItem in myGroup.list_NextLevel)
                            {
                                SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                                ComboBoxItem newitem = new ComboBoxItem();
                                newitem.Tag = myNextGroup;
                                newitem.Content = strItem;
                                combobox_Group3.Items.Add(newitem);
                            }
                            // Group3's handler was detached above and is reattached only in this
                            // branch, so it stays detached after a shallow group until a deeper
                            // one is chosen.
                            combobox_Group3.SelectionChanged += combobox_Group3_SelectionChanged;
                            combobox_Group3.SelectedIndex = 0;
                        }
                        else
                        {
                            // Group3 is collapsed here and shown again when a longer group is
                            // chosen.
                            combobox_Group3.Visibility = System.Windows.Visibility.Collapsed;
                            combobox_CallPut.SelectionChanged -= combobox_CallPut_SelectionChanged;
                            combobox_CallPut.Items.Clear();
                            foreach (string strItem in myGroup.list_NextLevel)
                            {
                                SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                                ComboBoxItem newitem = new ComboBoxItem();
                                // Call/put items carry the group name string rather than the
                                // SymbolGroup, because the call/put handler uses that string as
                                // the key into MainCtrl.dict_GroupToSymbol.
                                newitem.Tag = myNextGroup.strGroupName;
                                newitem.Content = strItem;
                                combobox_CallPut.Items.Add(newitem);
                            }
                            combobox_CallPut.SelectionChanged += combobox_CallPut_SelectionChanged;
                            // Selecting the first call/put entry fills the strike list and,
                            // through the strike handler, loads that symbol.
                            combobox_CallPut.SelectedIndex = 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Group3
        /// </summary>
        private void combobox_Group3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Reached only for groups with nPointCount above nNormalSymbolCount. It fills
                // call/put from the chosen Group3 node, exactly as the shallow branch of Group2
                // does.
                ComboBoxItem item = combobox_Group3.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    SymbolGroup myGroup = (item.Tag as SymbolGroup);
                    if (myGroup != null && myGroup.dict_NextLevel.Count > 0)
                    {
                        combobox_CallPut.SelectionChanged -= combobox_CallPut_SelectionChanged;
                        combobox_CallPut.Items.Clear();
                        foreach (string strItem in myGroup.list_NextLevel)
                        {
                            SymbolGroup myNextGroup = myGroup.dict_NextLevel[strItem];
                            ComboBoxItem newitem = new ComboBoxItem();
                            // As in the shallow Group2 branch, the Tag is the name string that
                            // keys dict_GroupToSymbol.
                            newitem.Tag = myNextGroup.strGroupName;
                            newitem.Content = strItem;
                            combobox_CallPut.Items.Add(newitem);
                        }
                        combobox_CallPut.SelectionChanged += combobox_CallPut_SelectionChanged;
                        combobox_CallPut.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Call/Put
        /// </summary>
        private void combobox_CallPut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Turns the chosen call/put group into strike entries. Each item's Tag is the full
                // symbol and its Content is the text after the call/put marker.
                ComboBoxItem item = combobox_CallPut.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    // A null Tag throws NullReferenceException here, and the catch below logs it.
                    string strtag = item.Tag.ToString();
                    if (!string.IsNullOrEmpty(strtag))
                    {
                        combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;
                        combobox_StrikePrice.Items.Clear();
                        // The list object is taken from MainCtrl's dictionary itself. A missing
                        // group name throws KeyNotFoundException, which is logged.
                        List<string> list = MainCtrl.dict_GroupToSymbol[strtag];
                        string strCallPut = "";
                        // The marker is chosen from the group name: a name containing ".Call"
                        // searches symbols for ".C.", one containing ".Put" searches for ".P.".
                        // Any other name stops here without adding strikes.
                        if (strtag.Contains(".Call")) strCallPut = ".C.";
                        else if (strtag.Contains(".Put")) strCallPut = ".P.";
                        else return;

                        OPTSymbolCompare strComparer = new OPTSymbolCompare();
                        // List.Sort works in place, so the list stored in
                        // MainCtrl.dict_GroupToSymbol is reordered too, and later lookups see it
                        // sorted by OPTSymbolCompare.
                        list.Sort(strComparer);
                        foreach (string strStrike in list)
                        {
                            // The displayed strike is everything after the marker. For
                            // "A.O.B.G.M.C.17000", IndexOf(".C.") finds the marker and Substring
                            // from nIndex + 3 gives "17000". If the marker is absent, IndexOf
                            // returns -1 and the substring starts at index 2.
                            int nIndex = strStrike.IndexOf(strCallPut);
                            string name = strStrike.Substring(nIndex + 3, strStrike.Length - nIndex - 3); //如果此處宣告為int，大於21數目就會過大
                            ComboBoxItem newitem = new ComboBoxItem();
                            newitem.Tag = strStrike;
                            newitem.Content = name;
                            combobox_StrikePrice.Items.Add(newitem);
                        }
                        combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;
                        // Selecting the first strike calls SetData, so the box always shows a
                        // loaded symbol after the cascade.
                        combobox_StrikePrice.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Strike Price
        /// </summary>
        private void combobox_StrikePrice_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selected item's Tag is the full option symbol. Passing type 0 makes SetData
                // keep side, quantity and price, look up the contract name itself, and leave the
                // order type that GetOrderTypeMatrix chose, because no order type item is tagged
                // "0".
                ComboBoxItem item = combobox_StrikePrice.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    string strTag = item.Tag.ToString();
                    SetData(0, strTag, "", "", 1, 1, "", "", 1, 4);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Order Type
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Items.Clear and reselection in GetOrderTypeMatrix can fire this before
            // SetMainControl has run, so nothing is done without a data object.
            if (orderData == null) return;
            try
            {
                ComboBoxItem item = ComboOrderType.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    // Kept so the deferred step in the "-1" case can move the selection relative
                    // to it.
                    int nSelectedIndex = ComboOrderType.SelectedIndex;
                    // OrderType keeps the raw tag, and nOrderType the parsed number that
                    // PrepareOrder switches on. A non-numeric tag throws FormatException, which
                    // the outer catch logs.
                    OrderType = item.Tag.ToString();
                    orderData.OrderType = item.Content.ToString();
                    orderData.nOrderType = Int32.Parse(OrderType);
                    switch (item.Tag.ToString())
                    {
                        // Selecting an item tagged "-1" hides the advanced items, shows both stop
                        // flags, and then moves the selection back one entry.
                        case "-1":
                            orderData.AdvanceItemVisibility = System.Windows.Visibility.Collapsed;
                            orderData.StopFlagVisibility = System.Windows.Visibility.Visible;
                            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Visible;

                            // Deferred to ContextIdle so it runs after this selection change has
                            // finished. Changing SelectedIndex inside the handler that is
                            // reporting a change would re-enter this handler mid-update. The
                            // reselection fires this handler again for the item above, and the
                            // drop-down is reopened for another choice.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    ComboOrderType.SelectedIndex = nSelectedIndex - 1;
                                    ComboOrderType.IsDropDownOpen = true;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                            break;
                        case "1"://MARKET
                            // The MARKET entry of the matrix lists the time-in-force values the
                            // broker allows for market orders. Each of ROD, IOC and FOK is shown
                            // only if that string contains it and the instrument's TimeInForceList
                            // does too; both checks are substring matches.
                            if (OrderTypeMatrix.ContainsKey("MARKET"))
                            {
                                string strTP = OrderTypeMatrix["MARKET"];
                                if (strTP.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                                }
                                // The default time-in-force is picked by preference: IOC (tag "2")
                                // first, then FOK (tag "3"), then ROD (tag "1"). For example,
                                // matrix text "IOC,FOK" with instrument list "ROD;IOC;FOK" shows
                                // IOC and FOK and selects IOC.
                                if (orderData.IOCVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem itemTIF in ComboTimeInForce.Items)
                                    {
                                        if (itemTIF.Tag.ToString() == "2")
                                        {
                                            ComboTimeInForce.SelectedItem = itemTIF;
                                            break;
                                        }
                                    }
                                }
                                else if (orderData.FOKVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem itemTIF in ComboTimeInForce.Items)
                                    {
                                        if (itemTIF.Tag.ToString() == "3")
                                        {
                                            ComboTimeInForce.SelectedItem = itemTIF;
                                            break;
                                        }
                                    }
                                }
                                else if (orderData.RODVisibility == Visibility.Visible)
                                {
                                    foreach (ComboBoxItem itemTIF in ComboTimeInForce.Items)
                                    {
                                        if (itemTIF.Tag.ToString() == "1")
                                        {
                                            ComboTimeInForce.SelectedItem = itemTIF;
                                            break;
                                        }
                                    }
                                }
                            }
                            // The price box shows the market label and is disabled. PrepareOrder
                            // ignores its text for type 1 and sends price "0".
                            try
                            {
                                Text_Price.Text = Func.GetResource("TWBatchOrderBox.Box.k12").ToString();
                                Text_Price.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        case "2"://LIMIT
                            // Limit orders re-enable typing and reset time-in-force to the first
                            // item. The visibility flags are then narrowed by the LIMIT entry of
                            // the matrix, and no preferred item is chosen afterwards.
                            Text_Price.IsEnabled = true;
                            ComboTimeInForce.SelectedIndex = 0;
                            // If the remembered price is the market label, it is turned back into
                            // the "0" no-price marker, so the label is not shown as a limit price.
                            if (SelectedPrice == Func.GetResource("TWBatchOrderBox.Box.k12").ToString())
                            {
                                SelectedPrice = "0";
                            }
                            if (OrderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                string strTP = OrderTypeMatrix["LIMIT"];
                                if (strTP.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                            try
                            {
                                // "0" in SelectedPrice means no price was supplied, so the box is
                                // left empty for typing. Any other value, such as a price copied
                                // in through SetData, is shown as is.
                                if (SelectedPrice != "0")
                                {
                                    Text_Price.Text = SelectedPrice;
                                }
                                else
                                {
                                    Text_Price.Text = "";
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        case "25"://MWP
                            // Index 1 is a fixed position. It depends only on the order of the
                            // items in ComboTimeInForce, not on their tags.
                            ComboTimeInForce.SelectedIndex = 1;
                            // As in the limit case, a remembered price equal to the label text is
                            // turned back into the "0" marker.
                            if (SelectedPrice == Func.GetResource("TWBatchOrderBox.Box.k20").ToString())
                            {
                                SelectedPrice = "0";
                            }
                            if (OrderTypeMatrix.ContainsKey("MWP"))
                            {
                                string strTP = OrderTypeMatrix["MWP"];
                                if (strTP.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.RODVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
                                }
                                if (strTP.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                            try
                            {
                                // The MWP label replaces the price and the box is disabled.
                                // PrepareOrder later sends price "0" for type 25.
                                Text_Price.Text = Func.GetResource("TWBatchOrderBox.Box.k20").ToString();
                                Text_Price.IsEnabled = false;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            break;
                        // Tags "3" and "4" only record the order type above. Visibility flags and
                        // the price box keep whatever the previous type set.
                        case "3":
                            break;
                        case "4":
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇Position Effect
        /// </summary>
        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Content is the shown text and Tag the numeric code. Codes come from SetData:
                // "4", "0" and "1" for the auto, open and close entries. A non-numeric tag is
                // logged and leaves nPositionEffect unchanged.
                ComboBoxItem item = ComboPositionEffect.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    orderData.PositionEffect = item.Content.ToString();
                    orderData.nPositionEffect = Int32.Parse(item.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 選擇  Time in force
        /// </summary>
        private void ComboTimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Stores both the shown text and the numeric tag. The tag values "1", "2" and "3"
                // are the ones the order type handler looks for when choosing ROD, IOC and FOK.
                ComboBoxItem item = ComboTimeInForce.SelectedItem as ComboBoxItem;
                if (item != null)
                {
                    orderData.TimeInForce = item.Content.ToString();
                    orderData.nTimeInForce = Int32.Parse(item.Tag.ToString());
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 同步交易帳號
        /// </summary>
        public void SyncAccount(OrderBoxData data)
        {
            // Copies the four account fields and then rebuilds the order types, because
            // GetOrderTypeMatrix asks the trade API with orderData's broker ID, account ID and
            // symbol.
            try
            {
                orderData.Account = data.Account;
                orderData.AccountID = data.AccountID;
                orderData.AccountName = data.AccountName;
                orderData.BrokerID = data.BrokerID;
                GetOrderTypeMatrix();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 同步交易帳號(不刷新委類型與TIF)
        /// </summary>
        public void SyncAccountNotResetMatrix(OrderBoxData data)
        {
            // Same copy without calling GetOrderTypeMatrix. OrderTypeMatrix and ComboOrderType
            // keep the entries from the previous account.
            try
            {
                orderData.Account = data.Account;
                orderData.AccountID = data.AccountID;
                orderData.AccountName = data.AccountName;
                orderData.BrokerID = data.BrokerID;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 取得委類型
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                // Without a trade API, the old matrix and the old order type combo stay as they
                // were.
                if (MainCtrl.TradeAPI == null) return;

                // Upper-cased so keys match the upper-case labels in the switch below, and so the
                // ROD, IOC and FOK checks on the values match too.
                string strOrderTypeMatrix = MainCtrl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(I4Framework.Define.LogStatus.SYS, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + strOrderTypeMatrix);
                // The result is parsed as "KEY:VALUE" pairs joined by ';'. For example
                // "MARKET:IOC;LIMIT:ROD" gives two entries, and empty pieces, such as the one
                // after a trailing ';', are skipped.
                string[] strArray = strOrderTypeMatrix.Split(';');
                OrderTypeMatrix.Clear();
                // Set only when the LIMIT item is added while a price is remembered, and later
                // used to select that item.
                int nIndex = -1;
                foreach (string str in strArray)
                {
                    if (str != "")
                    {
                        string[] strPair = str.Split(':');
                        // A repeated key keeps its last value. A piece without ':' throws
                        // IndexOutOfRangeException; the matrix was already cleared, so it holds
                        // only the pairs parsed before it, and the outer catch logs.
                        OrderTypeMatrix[strPair[0]] = strPair[1];
                    }
                }
                // Invoke on the application dispatcher is synchronous. The caller waits until the
                // combo is rebuilt and a default is selected, so SetData can select by tag right
                // after this returns.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        // Detached only for Clear, so dropping the old selection does not run the
                        // handler. It is reattached before items are added, so the selection made
                        // at the end does run it.
                        ComboOrderType.SelectionChanged -= ComboOrderType_SelectionChanged;
                        ComboOrderType.Items.Clear();
                        ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
                        foreach (string strPair in OrderTypeMatrix.Keys)
                        {
                            ComboBoxItem item = new ComboBoxItem();
                            // Maps each matrix key to the numeric tag that
                            // ComboOrderType_SelectionChanged and PrepareOrder switch on. Only
                            // MARKET, LIMIT, STOP, STPLMT and MWP get a caption, falling back to
                            // the key text. A key not listed still gets an item, with no Tag and
                            // no Content.
                            switch (strPair)
                            {
                                case "MARKET":
                                    item.Tag = "1";
                                    item.Content = Func.GetResource("TWBatchOrderBox.Box.k12", strPair).ToString();
                                    break;
                                case "LIMIT":
                                    item.Tag = "2";
                                    item.Content = Func.GetResource("TWBatchOrderBox.Box.k13", strPair).ToString();
                                    break;
                                case "STOP":
                                    item.Tag = "3";
                                    item.Content = Func.GetResource("TWBatchOrderBox.Box.k14", strPair).ToString();
                                    break;
                                case "STPLMT":
                                    item.Tag = "4";
                                    item.Content = Func.GetResource("TWBatchOrderBox.Box.k15", strPair).ToString();
                                    break;
                                case "TSTOP":
                                    item.Tag = "5";
                                    break;
                                case "TSTPLMT":
                                    item.Tag = "6";
                                    break;
                                case "MIT":
                                    item.Tag = "7";
                                    break;
                                case "LIT":
                                    item.Tag = "8";
                                    break;
                                case "TLMT":
                                    item.Tag = "9";
                                    break;
                                case "HIT":
                                    item.Tag = "10";
                                    break;
                                case "JOIN":
                                    item.Tag = "11";
                                    break;
                                case "DTS":
                                    item.Tag = "12";
                                    break;
                                case "DTSL":
                                    item.Tag = "13";
                                    break;
                                case "BST":
                                    item.Tag = "20";
                                    break;
                                case "BSTL":
                                    item.Tag = "21";
                                    break;
                                case "5LVLMKT":
                                    item.Tag = "22";
                                    break;
                                case "5LVLMTL":
                                    item.Tag = "23";
                                    break;
                                case "MTL":
                                    item.Tag = "24";
                                    break;
                                case "MWP":
                                    item.Tag = "25";
                                    item.Content = Func.GetResource("TWBatchOrderBox.Box.k20", strPair).ToString();
                                    break;
                            }
                            item.FontSize = this.FontSize;
                            // "2".Equals(item.Tag) is true only when the Tag is the string "2",
                            // the LIMIT item. Its index is recorded when a price is remembered.
                            if (SelectedPrice != "0" && "2".Equals(item.Tag))
                                nIndex = ComboOrderType.Items.Add(item);
                            else
                                ComboOrderType.Items.Add(item);
                        }
                        // In both branches the LIMIT item is selected when the matrix has it,
                        // which fires the order type handler to set up the price box. Without
                        // LIMIT, the combo is left with nothing selected.
                        if (nIndex != -1)
                            ComboOrderType.SelectedIndex = nIndex;
                        else
                            foreach (ComboBoxItem item in ComboOrderType.Items)
                                if ("2".Equals(item.Tag))
                                    ComboOrderType.SelectedItem = item;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        string TimeInForceList = "";
        string SelectedPrice = "0";
        string OrderType = "";
        Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();
        /// <summary>
        /// 設定送單資料
        /// </summary>
        /// <param name="type">0:FormatChange, 1:Copy, 2:Input Symbol</param>
        public void SetData(int type = 0, string symbol = "", string securityType = "", string symbolName = "", int qty = 1, int side = 1, string price = "", string stopPrice = "", int Timeinforce = 1, int PositionEffect = 4)
        {
            // SetData does not catch exceptions on its own thread. Failures from the lookups and
            // splits below reach the caller, whose handler logs them.
            TCoreAPI.Util.InstrumentInfo insInfo = TCoreAPI.Util.GetInstrumentInfo(symbol);
            // The instrument's position-effect codes are ';'-separated. "A", "O" and "C" become
            // the auto, open and close items, tagged "4", "0" and "1".
            string[] posList = insInfo.PositionEffect.Split(';');
            ComboPositionEffect.Items.Clear();
            if (posList.Contains("A")) //系統判斷
            {
                ComboBoxItem autoPosItem = new ComboBoxItem();
                autoPosItem.Content = Func.GetResource("BraroVan.OrderBox.c03", "自動");
                autoPosItem.Tag = "4";
                ComboPositionEffect.Items.Add(autoPosItem);
            }
            if (posList.Contains("O")) //新倉
            {
                ComboBoxItem autoPosItem = new ComboBoxItem();
                autoPosItem.Content = Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                autoPosItem.Tag = "0";
                ComboPositionEffect.Items.Add(autoPosItem);
            }
            if (posList.Contains("C")) //平倉
            {
                ComboBoxItem autoPosItem = new ComboBoxItem();
                autoPosItem.Content = Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                autoPosItem.Tag = "1";
                ComboPositionEffect.Items.Add(autoPosItem);
            }
            // The first added item, in the order auto, open, close, is the default. The dispatcher
            // block below may replace it.
            if (ComboPositionEffect.Items.Count != 0)
            {
                ComboPositionEffect.SelectedIndex = 0;
            }

            //如果箱子內商品為臺灣指選【TC.O.TWF.】開頭的商品，箱子的交易時段取自TM API回傳的交易時段，
            //再依據台灣指數夜盤特性轉換為第二交易日的交易時段。
            if (symbol.Contains("TC.O.TWF."))
            {
                //日盤
                string[] strTimeSpanDay = insInfo.TradableTime.Split(';');
                // For these symbols, each "HH:MM~HH:MM" span is rewritten as HHMM numbers moved
                // forward by 800, wrapping past 2400, and the spans are joined with ';'.
                string strTradingtimeTemp = "";
                foreach (string strSpanTime in strTimeSpanDay)
                {
                    // Each span must contain '~'. Without it, strDayTime has a single element and
                    // the next line throws IndexOutOfRangeException, which leaves SetData.
                    string[] strDayTime = strSpanTime.Split('~');
                    strDayTime[0] = strDayTime[0].Replace(":", "");
                    strDayTime[1] = strDayTime[1].Replace(":", "");

                    int StartTime = 0, EndTime = 0;
                    int.TryParse(strDayTime[0], out StartTime);
                    int.TryParse(strDayTime[1], out EndTime);
                    // Worked example: "08:45~13:45" becomes 845 and 1345, then 1645 and 2145, so
                    // "1645~2145". A start of 17:00 gives 2500, which wraps to 100 and prints as
                    // "0100". Exactly 2400 is not wrapped.
                    StartTime = StartTime + 800;
                    if (StartTime > 2400)
                        StartTime = StartTime - 2400;
                    EndTime = EndTime + 800;
                    if (EndTime > 2400)
                        EndTime = EndTime - 2400;
                    // "{0:0000}" pads to four digits, so 100 prints as "0100".
                    string StartTimeTemp = string.Format("{0:0000}", StartTime);
                    string Entime = string.Format("{0:0000}", EndTime);
                    strTradingtimeTemp += StartTimeTemp + "~" + Entime + ";";
                }
                strTradingtimeTemp = strTradingtimeTemp.TrimEnd(';');
                // Stored per symbol in MainCtrl.SymboltoTradeTime, replacing any earlier entry for
                // the same symbol.
                MainCtrl.SymboltoTradeTime[symbol] = strTradingtimeTemp;
            }
            if (type != 0) //目前箱子的Contract為空白，單純Copy的話，會被判定成是商品被更換
            {
                // Quantity is normalised before use: 0 becomes 1, and a negative value such as -3
                // becomes 3.
                if (qty == 0) qty = 1;
                else qty = Math.Abs(qty);

                if (orderData == null)
                {
                    // Only on this path is a missing data object created here. It is built from
                    // symbol, name, side and quantity, with empty strings for the first three
                    // arguments.
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    this.DataContext = orderData;
                }
                else
                {
                    // The previous symbol is unsubscribed before orderData.Symbol is overwritten,
                    // because it can no longer be found after that.
                    if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
                    {
                        MainCtrl.DoUnSubSymbol(orderData.Symbol);
                    }
                    orderData.Symbol = symbol;
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    orderData.Qty = qty;
                    orderData.Price = price;
                    // Two toggles leave Side at the value just assigned, but each call restyles
                    // the button. The second call leaves caption, style and background matching
                    // that side. If side is neither 1 nor 2, neither call changes anything.
                    btnBuysell_Click(null, null);
                    btnBuysell_Click(null, null);
                    // Assigning Value runs Text_Qty_ValueChanged, which caps it at 9999 and writes
                    // it back into orderData.Qty.
                    Text_Qty.Value = qty;
                }
            }
            else
            {
                // The type 0 path comes from the strike combo. It keeps side, quantity and price,
                // assumes orderData already exists, and only swaps the symbol and its contract
                // name.
                if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
                {
                    MainCtrl.DoUnSubSymbol(orderData.Symbol);
                }
                orderData.Symbol = symbol;
                // SymbolLookup returns "symbol,name" lines. A single line supplies the name
                // directly. With several lines, the name is taken from the line whose symbol
                // matches exactly. With none, Contract keeps its previous value.
                List<string> temp = Util.SymbolLookup(0, symbol);
                if (temp.Count == 1)
                {
                    string[] names = temp[0].Split(',');
                    orderData.Contract = names[1];
                }
                else if (temp.Count > 1)
                {
                    foreach (string name in temp)
                    {
                        string[] names = name.Split(',');
                        if (names[0] == symbol)
                        {
                            orderData.Contract = names[1];
                        }
                    }
                }
            }
            // The new symbol is subscribed only once orderData.Symbol holds it. An empty symbol is
            // never subscribed.
            if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
            {
                MainCtrl.DoSubSymbol(orderData.Symbol);
            }

            // SelectedPrice and TimeInForceList are set before GetOrderTypeMatrix, because
            // choosing the default order type inside it runs the order type handler, which reads
            // both.
            SelectedPrice = price;
            orderData.Deno = 1;
            TimeInForceList = insInfo.TradableTimeInForce;

            // These flags reflect only the instrument's own list. The order type handler narrows
            // them again with the broker matrix for the type it selects.
            if (TimeInForceList.Contains("ROD"))
            {
                orderData.RODVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                orderData.RODVisibility = System.Windows.Visibility.Collapsed;
            }
            if (TimeInForceList.Contains("IOC"))
            {
                orderData.IOCVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                orderData.IOCVisibility = System.Windows.Visibility.Collapsed;
            }
            if (TimeInForceList.Contains("FOK"))
            {
                orderData.FOKVisibility = System.Windows.Visibility.Visible;
            }
            else
            {
                orderData.FOKVisibility = System.Windows.Visibility.Collapsed;
            }
            // A new symbol starts with the advanced items shown and the stop flags hidden, which
            // undoes what the "-1" order type case set.
            orderData.AdvanceItemVisibility = System.Windows.Visibility.Visible;
            orderData.StopFlagVisibility = System.Windows.Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = System.Windows.Visibility.Collapsed;
            GetOrderTypeMatrix();

            // Runs synchronously on this control's dispatcher, after GetOrderTypeMatrix has
            // rebuilt the order type items, so lookups by tag see the new list.
            this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
            {
                try
                {
                    ComboPositionEffect.IsEnabled = true;
                    // When securityType is "99", the box switches to the close position item (tag
                    // "1") and to the MARKET order type (tag "1"), and the time-in-force argument
                    // is not used.
                    if (securityType.Equals("99"))
                    {
                        foreach (ComboBoxItem itemPos in ComboPositionEffect.Items)
                        {
                            if (itemPos.Tag.ToString() == "1")
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(itemPos);
                                break;
                            }
                        }
                        foreach (ComboBoxItem item in ComboOrderType.Items)
                        {
                            if ("1".Equals(item.Tag))
                            {
                                ComboOrderType.SelectedItem = item;
                            }
                        }

                    }
                    else
                    {
                        // Otherwise the requested position-effect code is selected if the
                        // instrument offers it; the default 4 matches the auto item.
                        foreach (ComboBoxItem itemPos in ComboPositionEffect.Items)
                        {
                            if (itemPos.Tag.ToString() == PositionEffect.ToString())
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(itemPos);
                                break;
                            }
                        }
                        foreach (ComboBoxItem item in ComboOrderType.Items)
                        {
                            // Here type doubles as an order type tag. ChangeSymbol passes 2, which
                            // selects LIMIT. SyncOrderData passes the order's own type. The strike
                            // handler passes 0, which matches no tag and keeps the default.
                            if (type.ToString().Equals(item.Tag))
                            {
                                ComboOrderType.SelectedItem = item;
                            }
                        }
                        foreach (ComboBoxItem item in ComboTimeInForce.Items)
                        {
                            // Selects the time-in-force whose tag equals the requested code. If
                            // none matches, the choice made by the order type handler stays.
                            if (item.Tag.ToString() == Timeinforce.ToString())
                            {
                                ComboTimeInForce.SelectedItem = item;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));

        }
        /// <summary>
        /// 買賣切換
        /// </summary>
        private void btnBuysell_Click(object sender, RoutedEventArgs e)
        {
            // Flips between 1 and 2 and restyles the button and background to match. Any other
            // Side value is left alone.
            if (orderData.Side == 1)
            {
                orderData.Side = 2;
                btnBuysell.Content = strSellbtnText;
                btnBuysell.Style = Func.GetResource("DockSellButton") as Style;
                CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlSellForeground") as Brush;
            }
            else if (orderData.Side == 2)
            {
                orderData.Side = 1;
                btnBuysell.Content = strBuybtnText;
                btnBuysell.Style = Func.GetResource("DockBuyButton") as Style;
                CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground") as Brush;
            }
        }
        /// <summary>
        /// 準備送單
        /// </summary>
        public bool PrepareOrder()
        {
            // The quantity is reread from the spinner's text so a value typed but not yet
            // committed is used. Text that does not parse as an int fails the preparation.
            int nQty;
            if (!int.TryParse(Text_Qty.Text, out nQty)) return false;
            orderData.Qty = nQty;
            bool bResult = true;
            // The order type decides the price fields. Market and MWP send "0" with their label as
            // ShowPrice, limit validates the typed text, and other types leave both fields as they
            // were.
            switch (orderData.nOrderType)
            {
                case 1:
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k12", "market").ToString();
                    orderData.Price = "0";
                    break;
                case 2:
                    string dPrice = "";
                    double doubleN = 0;
                    // Text that does not parse, or a price of 0 or below, shows the same modal
                    // price-error dialog. The result is false and orderData.Price is not changed.
                    if (!double.TryParse(Text_Price.Text, out doubleN))
                    {
                        DialogWindow dw = new DialogWindow(false);

                        dw.Owner = Window.GetWindow(this);
                        dw.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString();
                        dw.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                        dw.btn_ok.Margin = new Thickness(0);
                        dw.Topmost = true;
                        dw.ShowDialog();
                        bResult = false;
                        break;
                    }
                    else if (doubleN <= 0)
                    {
                        DialogWindow dw = new DialogWindow(false);

                        dw.Owner = Window.GetWindow(this);
                        dw.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString();
                        dw.btn_no.Visibility = System.Windows.Visibility.Collapsed;
                        dw.btn_ok.Margin = new Thickness(0);
                        dw.Topmost = true;
                        dw.ShowDialog();
                        bResult = false;
                        break;
                    }
                    else
                    {
                        // ShowPrice keeps the typed text for display, while Price becomes the
                        // symbol-specific long value from Util.ConvertToTrade, stored as a string.
                        dPrice = Text_Price.Text;
                        orderData.ShowPrice = dPrice;
                        long strTemp = Util.ConvertToTrade(orderData.Symbol, dPrice);
                        orderData.Price = strTemp.ToString();
                        break;
                    }
                case 25:
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k20", "MWP").ToString();
                    orderData.Price = "0";
                    break;
                // Stop-type orders and any other type fall through without touching the price, so
                // PrepareOrder returns true for them once the quantity parses.
                case 3:
                    break;
                case 4:
                    break;
            }
            // False only when the quantity text is not an integer or a limit price is invalid.
            return bResult;
        }
        /// <summary>
        /// 控制口數輸入不能大於9999
        /// </summary>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Writing 9999 raises ValueChanged again; that second call passes the check and stores
            // 9999 in orderData.Qty.
            if (Text_Qty.Value > 9999)
            {
                Text_Qty.Value = 9999;
            }
            // A cleared spinner has a null Value, which is stored as quantity 0.
            orderData.Qty = Text_Qty.Value ?? 0;
        }
        /// <summary>
        /// 控制價格輸入不能有空白
        /// </summary>
        private void Text_Price_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Space is rejected at key level, before any text input handler can see it.
            if (e.Key == System.Windows.Input.Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// 價格增減
        /// </summary>
        private void ButtonSpinner_Price_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // A disabled spinner ignores clicks, so the price text cannot be stepped.
            if (!ButtonSpinner_Price.IsEnabled) return;
            int nIndex = 0;
            if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
            {
                nIndex = 1;
            }
            else
            {
                nIndex = -1;
            }
            CalcTickPrice(Text_Price, nIndex);
        }

        private void ButtonSpinner_Price_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!ButtonSpinner_Price.IsEnabled) return;
            // Any positive Delta moves up one tick and any negative Delta down one. Marking the
            // event handled keeps the wheel from also scrolling a parent.
            if (e.Delta > 0)
            {
                CalcTickPrice(Text_Price, 1);
            }
            else if (e.Delta < 0)
            {
                CalcTickPrice(Text_Price, -1);
            }
            e.Handled = true;
        }
        /// <summary>
        /// 依商品規則計算升降一檔的徑
        /// </summary>
        /// <param name="textBox">輸入或顯示價格</param>
        /// <param name="diff">升降一檔</param>
        private void CalcTickPrice(TextBox textBox, int diff)
        {
            // The shown text is converted into the symbol's long trade value, moved by |diff|
            // ticks through Common.GetUpPrice or Common.GetDownPrice, and converted back for
            // display, so each step follows the symbol's tick rules. A diff of 0 leaves the text
            // untouched.
            long price = Util.ConvertToTrade(orderData.Symbol, textBox.Text);
            if (diff > 0)
            {
                price = Common.GetUpPrice(this, orderData.Symbol, price, Math.Abs(diff)); //升
            }
            else if (diff < 0)
            {
                price = Common.GetDownPrice(this, orderData.Symbol, price, Math.Abs(diff)); //降
            }
            else return;
            textBox.Text = Util.ConvertToDisplay(orderData.Symbol, price);
        }
        /// <summary>
        /// 收到報價資訊訂閱回補
        /// </summary>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only quotes with DataType 1 and SecurityType 3 are handled, and QuoteData is
                // then cast to QuoteDataOption. Anything else is ignored.
                if ((DataType == 1) && (SecurityType == 3))
                {
                    GarviRex.QuoteDataOption qtData = (GarviRex.QuoteDataOption)QuoteData;
                    // Quotes for any symbol other than the one in the box are ignored.
                    if (qtData.Symbol != orderData.Symbol)
                    {
                        return;
                    }
                    int nTradedate = qtData.TradeDate;
                    int nBizDate = (int)qtData.GetValueFromIndex(125);
                    // The trade date and the value read at index 125 are joined with ';' and
                    // stored per symbol in MainCtrl.SymboltoQuoteStatus, replacing the previous
                    // entry.
                    MainCtrl.SymboltoQuoteStatus[qtData.Symbol] = nTradedate.ToString() + ";" + nBizDate.ToString();
                    orderData.Exchange = qtData.Exchange;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 商品切換
        /// </summary>
        public void ChangeSymbol(string symbol, string securityType, string symbolname, int nQty, int nSide, string strPrice)
        {
            try
            {
                // A symbol missing from dict_SymbolToGroup changes nothing, and SetData is not
                // called either.
                if (MainCtrl.dict_SymbolToGroup.ContainsKey(symbol))
                {
                    string strGroup = MainCtrl.dict_SymbolToGroup[symbol];
                    // The group path is split on '.'. Five parts map to root, exchange, Group1,
                    // Group2 and call/put; more than five put the fifth part in Group3 and the
                    // sixth in call/put. Fewer than five skip the combos but still call SetData.
                    string[] strComboGroupText = strGroup.Split('.');
                    string[] strSymbols = symbol.Split('.');

                    ComboBoxItem item = null;
                    if (strComboGroupText.Length == 5)
                    {
                        // Order matters: each SelectedItem assignment fires that level's handler,
                        // which refills the next combo before it is searched. A part with no
                        // matching Content leaves that level as it was, and the next search uses
                        // its current items.
                        item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (item != null)
                            combobox_Root.SelectedItem = item;
                        item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (item != null)
                            combobox_Exchange.SelectedItem = item;
                        item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (item != null)
                            combobox_Group1.SelectedItem = item;
                        item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (item != null)
                            combobox_Group2.SelectedItem = item;
                        item = combobox_CallPut.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[4]);
                        if (item != null)
                            combobox_CallPut.SelectedItem = item;

                        // Rebuilding the first six dot-separated parts plus a trailing dot and
                        // removing that text leaves the strike. For example "A.B.C.D.E.C.17000"
                        // gives "17000". A symbol with fewer than six parts throws
                        // IndexOutOfRangeException, which is logged.
                        string strTemp = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.",
                            strSymbols[0], strSymbols[1], strSymbols[2], strSymbols[3], strSymbols[4], strSymbols[5]);
                        string strStrikePrice = symbol.Replace(strTemp, "");
                        item = combobox_StrikePrice.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice);
                        // Detached so selecting the strike does not run SetData with type 0. The
                        // call/put step above may already have loaded the first strike that way,
                        // and the SetData call below replaces it.
                        combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;
                        if (item != null)
                            combobox_StrikePrice.SelectedItem = item;
                        combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;
                    }
                    else if (strComboGroupText.Length > 5)
                    {
                        item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (item != null)
                            combobox_Root.SelectedItem = item;
                        item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (item != null)
                            combobox_Exchange.SelectedItem = item;
                        item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (item != null)
                            combobox_Group1.SelectedItem = item;
                        item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (item != null)
                            combobox_Group2.SelectedItem = item;
                        item = combobox_Group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[4]);
                        if (item != null)
                            combobox_Group3.SelectedItem = item;
                        item = combobox_CallPut.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[5]);
                        if (item != null)
                            combobox_CallPut.SelectedItem = item;

                        string strTemp = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.",
                            strSymbols[0], strSymbols[1], strSymbols[2], strSymbols[3], strSymbols[4], strSymbols[5]);
                        string strStrikePrice = symbol.Replace(strTemp, "");
                        item = combobox_StrikePrice.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice);
                        combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;
                        if (item != null)
                            combobox_StrikePrice.SelectedItem = item;
                        combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;
                    }
                    // Type 2 also selects the LIMIT order type in SetData. The given quantity,
                    // side and price are applied, with default time-in-force 1 and position effect
                    // 4.
                    SetData(2, symbol, securityType, symbolname, nQty, nSide, strPrice, "");
                }
            }
            catch(Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// 刊登同步回報數據
        /// </summary>
        public void SyncOrderData(GridOrderData gData)
        {
            try
            {
                // Same combo sync as ChangeSymbol, driven by an existing order row. Unknown
                // symbols are skipped entirely.
                if (MainCtrl.dict_SymbolToGroup.ContainsKey(gData.Symbol))
                {
                    string strGroup = MainCtrl.dict_SymbolToGroup[gData.Symbol];
                    string[] strComboGroupText = strGroup.Split('.');
                    string[] strSymbols = gData.Symbol.Split('.');

                    ComboBoxItem item = null;
                    // Five parts have no Group3 level, as in ChangeSymbol.
                    if (strComboGroupText.Length == 5)
                    {
                        item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (item != null)
                            combobox_Root.SelectedItem = item;
                        item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (item != null)
                            combobox_Exchange.SelectedItem = item;
                        item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (item != null)
                            combobox_Group1.SelectedItem = item;
                        item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (item != null)
                            combobox_Group2.SelectedItem = item;
                        item = combobox_CallPut.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[4]);
                        if (item != null)
                            combobox_CallPut.SelectedItem = item;

                        string strTemp = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.",
                            strSymbols[0], strSymbols[1], strSymbols[2], strSymbols[3], strSymbols[4], strSymbols[5]);
                        string strStrikePrice = gData.Symbol.Replace(strTemp, "");
                        item = combobox_StrikePrice.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice);
                        // Detached so the strike selection does not load the symbol with type 0
                        // before the full SetData call below.
                        combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;
                        if (item != null)
                            combobox_StrikePrice.SelectedItem = item;
                        combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;
                    }

                    else if (strComboGroupText.Length > 5)
                    {
                        item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                        if (item != null)
                            combobox_Root.SelectedItem = item;
                        item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                        if (item != null)
                            combobox_Exchange.SelectedItem = item;
                        item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                        if (item != null)
                            combobox_Group1.SelectedItem = item;
                        item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                        if (item != null)
                            combobox_Group2.SelectedItem = item;
                        item = combobox_Group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[4]);
                        if (item != null)
                            combobox_Group3.SelectedItem = item;
                        item = combobox_CallPut.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[5]);
                        if (item != null)
                            combobox_CallPut.SelectedItem = item;

                        string strTemp = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.",
                            strSymbols[0], strSymbols[1], strSymbols[2], strSymbols[3], strSymbols[4], strSymbols[5]);
                        string strStrikePrice = gData.Symbol.Replace(strTemp, "");
                        item = combobox_StrikePrice.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice);
                        combobox_StrikePrice.SelectionChanged -= combobox_StrikePrice_SelectionChanged;
                        if (item != null)
                            combobox_StrikePrice.SelectedItem = item;
                        combobox_StrikePrice.SelectionChanged += combobox_StrikePrice_SelectionChanged;
                    }

                    // Passes the row's order type as SetData's type, so that type is selected by
                    // tag, and restores its shown price, time-in-force and position effect. A row
                    // with order type 0 takes SetData's type 0 path instead.
                    SetData(gData.nOrderType, gData.Symbol, "", gData.Contract, gData.Qty, gData.Side, gData.ShowPrice, gData.ShowStopPrice, gData.nTimeInForce, gData.nPositionEffect);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Checks only the incoming text, usually one character, not the whole box. A single '.' or
        /// '-' is refused if the box already contains one, but the caret position is not checked,
        /// so a '-' can still land after digits.
        /// </summary>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern accepts an optional leading minus, digits, and an optional dot with
                // digits. Letters or a space in the incoming text make it fail, and the input is
                // then blocked.
                Regex regex = new Regex(@"^[-]?[0-9]*(?:\.[0-9]*)?$"); //正負號、整數與浮點數
                if (regex.IsMatch(e.Text))
                {
                    if (e.Text == "." && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else if (e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // Only the stack trace is logged here, not the message.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.StackTrace);
            }
        }

        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // sender must be a TextBox; anything else gives a null textBox, and the resulting
                // exception is logged.
                TextBox textBox = sender as TextBox;
                string str = textBox.Text;//文字內容
                string str1 = null;//小數點後的位數

                // Keeps at most six decimals by dropping the last one when there are more. Setting
                // Text raises this event again, which trims a longer tail step by step. For
                // example "1.1234567" becomes "1.123456".
                if (str.Contains('.'))//控制小數位數
                {
                    str1 = str.Split('.')[1];
                    if (str1.Length > 6)
                    {
                        str1 = str1.Remove(str1.Length - 1, 1);
                    }
                }

                decimal japaneseprice = 0;
                // Unparsable text leaves japaneseprice at 0, so it falls into the last branch and
                // is written back unchanged.
                decimal.TryParse(str, out japaneseprice);
                // The integer part is capped at ±999999 and the decimals are kept. For example
                // "1234567.5" becomes "999999.5", and "-2000000" becomes "-999999".
                if (japaneseprice > 999999)//控制整數範圍
                {
                    textBox.Text = String.IsNullOrEmpty(str1) ? "999999" : "999999." + str1;
                }
                else if (japaneseprice < -999999)
                {
                    textBox.Text = (String.IsNullOrEmpty(str1)) ? "-999999" : "-999999." + str1;
                }
                else
                {
                    // Within range, the text is rebuilt from the part before the dot and the
                    // trimmed decimals, or kept as is when there is no dot.
                    textBox.Text = (String.IsNullOrEmpty(str1)) ? str : str.Split('.')[0] + "." + str1;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.StackTrace);
            }
        }

        private void Text_Qty_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Only keys whose Key enum values fall in 34–43 or 74–83, plus Delete, Back, Tab,
            // Return, Left and Right, reach the quantity box. Every other key is marked handled
            // and dropped.
            if ((int)e.Key < 34 || (int)e.Key > 43)
                if ((int)e.Key < 74 || (int)e.Key > 83)
                    if (e.Key != Key.Delete && e.Key != Key.Back && e.Key != Key.Tab && e.Key != Key.Return && e.Key != Key.Left
                        && e.Key != Key.Right)
                        e.Handled = true;
        }
    }
}
