/*
 * Drives a cascade of combo boxes that narrows a tree of symbol groups down to one option series,
 * and builds pairs of option symbols whose strikes differ by a chosen step. ResetCombo fills the
 * root level from the owning control's BaseGroup. Each selection handler then clears every lower
 * level, fills the next level from the selected group, and selects index 0, which fires the next
 * handler down. At the last level the strike step is worked out and SetComboboxiff replaces the
 * owning control's pair data and quote subscriptions. SetMainControl must run first, because every
 * handler reads or writes collections on that owning control.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml.Serialization;
using TWBatchOrderBox;
using TWAlertOrder;
using static I4Framework.Define;

namespace TWOptionSpread
{
    /// <summary>
    /// OptionSelector.xaml 的互動邏輯
    /// </summary>
    public partial class OptionSelector : UserControl
    {
        /// <summary>
        /// Quote connection handle; nothing else in this class reads it.
        /// </summary>
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Owning spread control. It hides FrameworkElement.Parent on purpose, so inside this class
        /// Parent is that control and Parent.Parent is the control's own visual parent. It is null
        /// until SetMainControl runs.
        /// </summary>
        private new TWOptionSpreadControl Parent;
        private const int nFutNormalSymbolCount = 3;  // 一般根據群組顯示的期貨 TXF.NMR.202304 TXF.NMR.202303 TXF.NMR.All
        private const int nOptNormalSymbolCount = 5;  // 一般根據群組顯示的選擇權 TXO.NMR.202305.C.2800
        /// <summary>
        /// Part of the selected series' symbol up to and including ".C." or ".P.", for example
        /// "TXO.NMR.202305.C.". GetSymbol2 adds a strike to it to build the partner symbol.
        /// </summary>
        private string SelectSymbolPrefix = "";
        /// <summary>
        /// Index of ".C." or ".P." in the selected series' symbols. -1 means no option series is
        /// selected, and GetSymbol2 then returns an empty string.
        /// </summary>
        private int CallPutIndex = -1;    //.C.的起始字串位置
        /// <summary>
        /// Every symbol this selector has asked the owning control to subscribe to. SetComboboxiff
        /// and the unload handler unsubscribe each entry before they clear the list.
        /// </summary>
        public List<string> list_SubSymbol = new List<string>();    //訂閱報價商品
        /// <summary>
        /// Cached trend index, read by other code through GetComboboxTrendSelectIndex.
        /// </summary>
        private int ComboboxTrendSelectIndex;
        /// <summary>
        /// Last series prefix (first four dot parts of a symbol) sent as a statistics command.
        /// Resending is skipped while the prefix is unchanged.
        /// </summary>
        private string m_WidgetStatisticsSymbol;
        /// <summary>
        /// Every combo box starts hidden until SetFutureData shows the ones that have items. The
        /// selection handlers are attached here, so any later change of SelectedIndex runs the
        /// cascade.
        /// </summary>
        public OptionSelector()
        {
            this.InitializeComponent();
            combobox_root.Visibility = Visibility.Hidden;
            combobox_exchange.Visibility = Visibility.Hidden;
            combobox_group1.Visibility = Visibility.Hidden;
            combobox_group2.Visibility = Visibility.Hidden;
            combobox_group3.Visibility = Visibility.Hidden;
            combobox_group4.Visibility = Visibility.Hidden;
            combobox_trend.Visibility = Visibility.Hidden;
            combobox_diff.Visibility = Visibility.Hidden;

            // Each level's handler detaches the handlers of every level below it before clearing
            // them, then reattaches them. This keeps Items.Clear from setting off half-built
            // cascades.
            combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
            combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_group1.SelectionChanged += new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
            combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
            combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
            combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
            combobox_trend.SelectionChanged += new SelectionChangedEventHandler(combobox_trend_SelectionChanged);
            combobox_diff.SelectionChanged += new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
        }


        /// <summary>
        /// OptionSelector的Loaded函式
        /// 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionSelector_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Takes the owning control and copies its font size to every combo box and the height
        /// button. It then adds the two trend entries.
        /// </summary>
        public void SetMainControl(TWOptionSpreadControl ctrl)
        {
            // Must be assigned before trend's SelectedIndex is set below. That assignment fires
            // combobox_trend_SelectionChanged, which runs SetComboboxiff, and SetComboboxiff
            // clears collections on Parent.
            Parent = ctrl;
            this.FontSize = Parent.FontSize;
            combobox_root.FontSize = this.FontSize;
            combobox_exchange.FontSize = this.FontSize;
            combobox_group1.FontSize = this.FontSize;
            combobox_group2.FontSize = this.FontSize;
            combobox_group3.FontSize = this.FontSize;
            combobox_group4.FontSize = this.FontSize;
            combobox_trend.FontSize = this.FontSize;
            combobox_diff.FontSize = this.FontSize;
            btn_Height.FontSize = this.FontSize;
            // Index 0 (the first resource string) makes the listed symbol Symbol1 of each pair in
            // SetComboboxiff; index 1 swaps the pair.
            combobox_trend.Items.Add(Func.GetResource("TWOptionSpread.Trend0", "多頭").ToString());
            combobox_trend.Items.Add(Func.GetResource("TWOptionSpread.Trend1", "空頭").ToString());
            combobox_trend.SelectedIndex = 0;
            ComboboxTrendSelectIndex = 0;
        }

        
        /// <summary>
        /// Handles quote connection messages. Only service-callback messages are examined. Any
        /// exception is logged rather than thrown back to the quote API.
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE_TYPE.CONNECTION_CODE_TABLE_TYPE_SERVICE_CALLBACK)
                {
                    switch (MsgCode)
                    {
                        // These four clear codes are deliberately ignored.
                        case (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE.CONNECTION_STATUS_EXCHANGE_CLEAR_TRADE_REALTIME:
                        case (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE.CONNECTION_STATUS_EXCHANGE_CLEAR_TRADE_RESET:
                        case (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE.CONNECTION_STATUS_EXCHANGE_CLEAR_BID_AND_ASK_REALTIME:
                        case (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE.CONNECTION_STATUS_EXCHANGE_CLEAR_BID_AND_ASK_RESET:
                            break;
                        // Only the clear-deals code is logged, with its message text. Codes not
                        // listed in this switch are dropped.
                        case (int)TCConnectionCodeTable.CONNECTION_CODE_TABLE.CONNECTION_STATUS_EXCHANGE_CLEAR_DEALS:
                            Func.SystemLogger(LogStatus.Message, this, "CONNECTION_STATUS_EXCHANGE_CLEAR " + MsgString);
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選擇近月
        private void combobox_root_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The root level clears and unhooks exchange, group1 to group4 and diff, which are
            // every level beneath it. Trend is left alone.
            combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_exchange.Items.Clear();
            combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
            combobox_group1.Items.Clear();
            combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
            combobox_group2.Items.Clear();
            combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
            combobox_group3.Items.Clear();
            combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
            combobox_group4.Items.Clear();
            combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
            combobox_diff.Items.Clear();
            //取得group1清單
            SymbolGroup root = (combobox_root.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
            // A root with no next level leaves the exchange box empty and no handler attached
            // below it. The cascade stops here without refreshing visibility.
            if (root != null && root.dict_NextLevel.Count > 0)
            {
                foreach (string key in root.list_NextLevel)
                {
                    SymbolGroup item = root.dict_NextLevel[key];
                    ComboBoxItem cmbItem = new ComboBoxItem();
                    cmbItem.Tag = item;
                    cmbItem.Content = key;
                    combobox_exchange.Items.Add(cmbItem);
                }
                // The handler is reattached before SelectedIndex is set, so selecting index 0
                // fires combobox_exchange_SelectionChanged and carries the cascade down one level.
                combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                combobox_exchange.SelectedIndex = 0;
            }
            
        }
        //選exchange
        private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Same pattern one level lower: clear and unhook group1 to group4 and diff, then
                // fill group1 from the selected exchange's next level.
                combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                combobox_group1.Items.Clear();
                combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                combobox_group2.Items.Clear();
                combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                combobox_group4.Items.Clear();
                combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                combobox_diff.Items.Clear();
                //取得group1清單
                SymbolGroup root = (combobox_exchange.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
                // list_NextLevel supplies the display order, and dict_NextLevel looks up each
                // entry's group. Both are expected to hold the same keys.
                if (root != null && root.dict_NextLevel.Count > 0)
                {
                    foreach (string key in root.list_NextLevel)
                    {
                        SymbolGroup item = root.dict_NextLevel[key];
                        ComboBoxItem cmbItem = new ComboBoxItem();
                        cmbItem.Tag = item;
                        cmbItem.Content = key;
                        combobox_group1.Items.Add(cmbItem);
                    }
                    // Selecting index 0 fires the group1 handler. Any exception along the way,
                    // including one thrown deeper in the cascade, is caught and logged here.
                    combobox_group1.SelectionChanged += new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                    combobox_group1.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選group1
        private void combobox_group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clears and unhooks group2 to group4 and diff before refilling group2.
                combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                combobox_group2.Items.Clear();
                combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                combobox_group4.Items.Clear();
                combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                combobox_diff.Items.Clear();
                //取得group1清單
                SymbolGroup g1 = (combobox_group1.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
                // A group with children fills group2 with SymbolGroup tags. A leaf group instead
                // fills group2 with plain symbol strings.
                if (g1 != null && g1.dict_NextLevel.Count > 0)
                {
                    foreach (string key in g1.list_NextLevel)
                    {
                        SymbolGroup item = g1.dict_NextLevel[key];
                        ComboBoxItem cmbItem = new ComboBoxItem();
                        cmbItem.Tag = item;
                        cmbItem.Content = key;
                        combobox_group2.Items.Add(cmbItem);
                    }
                    combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                    combobox_group2.SelectedIndex = 0;
                }
                else //補槽位為商品
                {
                    // Guarded because g1 may be null here, and the leaf branch goes on to read
                    // g1.strGroupName.
                    Guard.NotNull(g1, "symbolgroup");
                    foreach (string symbol in Parent.dict_GroupToSymbol[g1.strGroupName])
                    {
                        // Only symbols with at least five dot parts are listed. The fifth part is
                        // shown and the full symbol is kept in Tag. For "TXO.NMR.202305.C.2800"
                        // the item shows "2800".
                        string[] strs = symbol.Split('.');
                        if (strs.Length > 4)
                        {
                            ComboBoxItem cmbItem = new ComboBoxItem();
                            cmbItem.Tag = symbol;
                            cmbItem.Content = strs[4];
                            combobox_group2.Items.Add(cmbItem);
                        }
                    }
                    // The group2 handler fired by this selection finds a string Tag, so g2 is null
                    // and it only refreshes visibility.
                    combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                    combobox_group2.SelectedIndex = 0;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選group2
        private void combobox_group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clears and unhooks group3, group4 and diff before deciding where g2's children
                // go.
                combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                combobox_group4.Items.Clear();
                combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                combobox_diff.Items.Clear();
                //取得g2清單
                SymbolGroup g2 = (combobox_group2.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
                
                //商品設定為normal
                if (g2 == null)
                {
                    // A null g2 means group2 holds plain symbols rather than groups. There is
                    // nothing further to cascade, so only visibility is updated.
                    SetFutureData();
                }
                else if (g2.dict_NextLevel.Count > 0)
                {
                    // nPointCount is compared with nOptNormalSymbolCount (5) to pick a path. Above
                    // 5, the children go to group3 as groups. Exactly 5, they go straight to
                    // group4 as group-name strings. Below 5, group3 gets plain symbols.
                    if (g2.nPointCount > nOptNormalSymbolCount)
                    {
                        foreach (string key in g2.list_NextLevel)
                        {
                            SymbolGroup item = g2.dict_NextLevel[key];
                            ComboBoxItem cmbItem = new ComboBoxItem();
                            cmbItem.Tag = item;
                            cmbItem.Content = key;
                            combobox_group3.Items.Add(cmbItem);
                        }
                        combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                        combobox_group3.SelectedIndex = 0;
                    }
                    else if (g2.nPointCount == nOptNormalSymbolCount)
                    {
                        // Group3 is skipped here. Group4 items carry the child's group name as a
                        // string, which the group4 handler uses as its key into
                        // dict_GroupToSymbol.
                        foreach (string key in g2.list_NextLevel)
                        {
                            SymbolGroup item = g2.dict_NextLevel[key];
                            ComboBoxItem cmbItem = new ComboBoxItem();
                            cmbItem.Tag = item.strGroupName;
                            cmbItem.Content = key;
                            combobox_group4.Items.Add(cmbItem);
                        }
                        combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                        combobox_group4.SelectedIndex = 0;
                    }
                    else  //補槽位為商品
                    {
                        // Below the normal count, group3 lists individual symbols by their fifth
                        // dot part, in the same way as group1's leaf branch.
                        foreach (string symbol in Parent.dict_GroupToSymbol[g2.strGroupName])
                        {
                            string[] strs = symbol.Split('.');
                            if (strs.Length > 4)
                            {
                                ComboBoxItem cmbItem = new ComboBoxItem();
                                cmbItem.Tag = symbol;
                                cmbItem.Content = strs[4];
                                combobox_group3.Items.Add(cmbItem);
                            }
                        }
                        combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                        combobox_group3.SelectedIndex = 0;

                    }

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選group3
        private void combobox_group3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clears and unhooks group4 and diff before refilling group4.
                combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                combobox_group4.Items.Clear();
                combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                combobox_diff.Items.Clear();
                //取得g3清單
                SymbolGroup g3 = (combobox_group3.SelectedItem as ComboBoxItem).Tag as SymbolGroup;
                // A non-group Tag means group3 holds plain symbols, so only visibility is
                // refreshed.
                if (g3 == null)
                {
                    SetFutureData();
                }
                else if (g3.dict_NextLevel.Count > 0)
                {
                    foreach (string key in g3.list_NextLevel)
                    {
                        SymbolGroup item = g3.dict_NextLevel[key];
                        ComboBoxItem cmbItem = new ComboBoxItem();
                        // As on the direct path from group2, group4 tags hold group-name strings,
                        // not SymbolGroup objects.
                        cmbItem.Tag = item.strGroupName;
                        cmbItem.Content = key;
                        combobox_group4.Items.Add(cmbItem);
                    }
                    combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                    combobox_group4.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //選group4
        private void combobox_group4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing or emptying group4 elsewhere can raise this handler with no items. It
                // returns before touching diff or the series state.
                if (combobox_group4.Items.Count <= 0)
                    return;
                combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                combobox_diff.Items.Clear();
                //找出個別groupx的商品清單
                CallPutIndex = -1;
                SelectSymbolPrefix = "";
                // Tag is the group-name string set by the group2 or group3 handler. It must be a
                // key of Parent.dict_GroupToSymbol, or nothing further happens.
                string groupKeys = (combobox_group4.SelectedItem as ComboBoxItem).Tag.ToString();
                // An unknown key returns with diff left empty. In that case SetComboboxiff does
                // not run from here and the existing pairs and subscriptions stay in place.
                if (!string.IsNullOrEmpty(groupKeys) && Parent.dict_GroupToSymbol.ContainsKey(groupKeys))
                {
                    List<string> symbolList = Parent.dict_GroupToSymbol[groupKeys];
                    if (symbolList.Count == 0)
                        return;
                    string cpSign;
                    // The call or put side comes from the group key: ".Call" selects ".C." and
                    // ".Put" selects ".P.". A key with neither ends the handler.
                    if (groupKeys.Contains(".Call"))
                        cpSign = ".C.";
                    else if (groupKeys.Contains(".Put"))
                        cpSign = ".P.";
                    else
                        return;
                    // Sorts the owning control's own list in place, so later readers of
                    // dict_GroupToSymbol see this order. After sorting, the first symbol is the
                    // one used to locate the call/put marker.
                    OPTSymbolCompare myCompareclass = new OPTSymbolCompare();
                    symbolList.Sort(myCompareclass);
                    // For "TXO.NMR.202305.C.2800", ".C." starts at index 14. The prefix is then
                    // the first 17 characters, "TXO.NMR.202305.C.", and the strike text starts at
                    // CallPutIndex + 3.
                    CallPutIndex = symbolList[0].IndexOf(cpSign);
                    SelectSymbolPrefix = symbolList[0].Substring(0, CallPutIndex + 3);

                    // minStepValue ends up as the smallest absolute gap between neighbouring
                    // strikes in sorted order. For strikes 2800, 2850, 2900 the gaps are 50 and
                    // 50, so the step is 50.
                    decimal minStepValue = -1;    //差幾檔
                    decimal tempStepValue = -1;   //每跳幾點
                    decimal curValue = -1;

                    //準備價差資料
                    foreach (string symbol in symbolList)
                    {
                        // Takes everything after the call/put marker as the strike text, for
                        // example "2800". This assumes every symbol in the list shares the first
                        // symbol's marker position.
                        string symbylGetNumber = symbol.Substring(CallPutIndex + 3, symbol.Length - CallPutIndex - 3);
                        // tempStepValue holds the previous strike. While it is not positive, the
                        // current symbol is taken as the first strike instead of being compared.
                        if (tempStepValue > 0)
                        {
                            decimal.TryParse(symbylGetNumber, out curValue);
                            decimal stepValue = Math.Abs(curValue - tempStepValue);
                            if (minStepValue < 0 || (stepValue > 0 && minStepValue > stepValue))
                                minStepValue = stepValue;

                            tempStepValue = curValue;
                        }
                        else
                        {
                            // A failed parse sets tempStepValue to 0, so the next symbol is again
                            // treated as the first strike.
                            decimal.TryParse(symbylGetNumber, out tempStepValue);
                        }
                        //記錄Symbol歸屬的groupName，方便計算讀取行列數
                        if (!Parent.dict_SymbolToGroup.ContainsKey(symbol))
                            Parent.dict_SymbolToGroup[symbol] = symbol;
                    }
                    // Offers five spreads, the step times 1 to 5. With a step of 50 the choices
                    // are 50, 100, 150, 200 and 250.
                    for (int i = 1; i < 6; i++)
                    {
                        combobox_diff.Items.Add(minStepValue * i);
                        combobox_diff.SelectedIndex = 0;
                    }
                    // The diff handler is attached only after the items are in place.
                    // SetComboboxiff is then called directly, because setting index 0 before
                    // attaching fired no handler.
                    combobox_diff.SelectionChanged += new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                    combobox_diff.SelectedIndex = 0;
                    SetComboboxiff();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        //改變價差或趨勢
        private void SetComboboxiff()
        {
            //先清除訂閱
            foreach (string orgSymbol in list_SubSymbol)
            {
                // Every existing subscription is dropped and the owning control's pair tables,
                // lists and queue are emptied before any new pair is built. Without this, pairs
                // from a previous series would remain.
                Parent.DoUnSubSymbol(orgSymbol);
            }
            list_SubSymbol.Clear();
            Parent.dict_Symbol1ToShowData.Clear();
            Parent.dict_Symbol1ToData.Clear();
            Parent.dict_Symbol2ToSymbol1.Clear();
            Parent.optionShowDatas.Clear();
            Parent.optionTempDatas.Clear();
            // Drains the queue one TryDequeue at a time and throws away each item.
            while (Parent.queue.Count != 0)
            {
                string strTemp;
                Parent.queue.TryDequeue(out strTemp);

            }
            // Trend or diff can change before any series is picked. With nothing selected in
            // group4, the method stops after the clearing above.
            ComboBoxItem selItem = combobox_group4.SelectedItem as ComboBoxItem;
            if (selItem == null)
                return;
            // Looks up the same symbol list that the group4 handler sorted and used to build the
            // step choices.
            string groupKeys = selItem.Tag.ToString();
            if (!string.IsNullOrEmpty(groupKeys) && Parent.dict_GroupToSymbol.ContainsKey(groupKeys))
            {
                List<string> symbolList = Parent.dict_GroupToSymbol[groupKeys];
                string g2 = "";
                string g3 = "";
                // The row label g2 comes from group3's selection when group3 has items, otherwise
                // from group2's selection. It stays empty when group2 is empty.
                if (combobox_group2.Items.Count > 0)
                {
                    if (combobox_group3.Items.Count == 0)
                    {

                        ComboBoxItem item = combobox_group2.SelectedItem as ComboBoxItem;
                        if (selItem != null)
                        {
                            g2 = item.Content.ToString();
                        }
                    }
                    else
                    {
                        ComboBoxItem item = combobox_group3.SelectedItem as ComboBoxItem;
                        if (selItem != null)
                        {
                            g2 = item.Content.ToString();
                        }

                    }
                }
                
                // g3 becomes "C" or "P" for a Call or Put group. Otherwise it keeps group4's
                // display text.
                g3 = selItem.Content.ToString();
                if (g3.Contains("Call"))
                    g3 = "C";
                else if (groupKeys.Contains("Put"))
                    g3 = "P";
                //取得選取的Symbol，要能先行設定價差
                foreach (string symbol in symbolList)
                {
                    // Pairs each listed symbol with the symbol one chosen spread higher. An empty
                    // result means no series is selected, and the symbol is skipped.
                    string secondSymbol = GetSymbol2(symbol);
                    //還沒跑出來
                    if (secondSymbol == "")
                        continue;
                    // A pair is formed only if the partner symbol was registered by the group4
                    // handler, which means it exists in this series. For example, with a spread of
                    // 100 on strikes 2800 to 2900, only 2800 pairs with 2900.
                    if (Parent.dict_SymbolToGroup.ContainsKey(secondSymbol))
                    {
                        OptionData Data1 = null;
                        OptionData TempData1 = null;
                        // With trend 0 the listed symbol is Symbol1. Otherwise the higher-strike
                        // partner is Symbol1. Symbol1 keys both data tables, and
                        // dict_Symbol2ToSymbol1 maps the other leg back to it.
                        if (combobox_trend.SelectedIndex == 0)
                        {
                            Data1 = new OptionData(symbol, secondSymbol, symbol.Substring(CallPutIndex + 3, symbol.Length - CallPutIndex - 3), secondSymbol.Substring(CallPutIndex + 3, secondSymbol.Length - CallPutIndex - 3),g2,g3);
                            Parent.dict_Symbol1ToShowData[symbol] = Data1;
                            TempData1 = new OptionData(symbol, secondSymbol, symbol.Substring(CallPutIndex + 3, symbol.Length - CallPutIndex - 3), secondSymbol.Substring(CallPutIndex + 3, secondSymbol.Length - CallPutIndex - 3), g2, g3);
                            Parent.dict_Symbol1ToData[symbol] = TempData1;
                            Parent.dict_Symbol2ToSymbol1[secondSymbol] = symbol;
                        }
                        else
                        {
                            // Two separate OptionData objects are built with the same arguments.
                            // One goes into the show table and optionShowDatas, the other into the
                            // data table and optionTempDatas.
                            Data1 = new OptionData(secondSymbol, symbol, secondSymbol.Substring(CallPutIndex + 3, secondSymbol.Length - CallPutIndex - 3), symbol.Substring(CallPutIndex + 3, symbol.Length - CallPutIndex - 3), g2, g3);
                            Parent.dict_Symbol1ToShowData[secondSymbol] = Data1;
                            TempData1 = new OptionData(secondSymbol, symbol, secondSymbol.Substring(CallPutIndex + 3, secondSymbol.Length - CallPutIndex - 3), symbol.Substring(CallPutIndex + 3, symbol.Length - CallPutIndex - 3), g2, g3);
                            Parent.dict_Symbol1ToData[secondSymbol] = TempData1;
                            Parent.dict_Symbol2ToSymbol1[symbol] = secondSymbol;
                        }
                        Func.SystemLogger(LogStatus.Message, this, "[SetComboboxiff] optionShowDatas.Add " + Data1.Symbol1 + "," + Data1.Symbol2);
                        Parent.optionShowDatas.Add(Data1);
                        Parent.optionTempDatas.Add(TempData1);
                        // The first four dot parts name the series, for example
                        // "TXO.NMR.202305.C". The statistics command is sent only when this
                        // differs from the last one sent.
                        string currentWidgetStatisticsSymbol = string.Format(@"{0}.{1}.{2}.{3}",
                            symbol.Split('.')[0], symbol.Split('.')[1], symbol.Split('.')[2], symbol.Split('.')[3]);
                        if (string.IsNullOrEmpty(m_WidgetStatisticsSymbol)
                            || !m_WidgetStatisticsSymbol.Equals(currentWidgetStatisticsSymbol))
                        {
                            m_WidgetStatisticsSymbol = currentWidgetStatisticsSymbol;
                            Func.SystemLogger(LogStatus.Informational, this, "[DockTrader_WidgetStatistics]" + currentWidgetStatisticsSymbol);
                            Func.SendMessage(this, MessageType.COMMAND, m_WidgetStatisticsSymbol, (object)"DockTrader_WidgetStatistics");
                        }
                        // The Contains checks keep each symbol in the list once, even when it is a
                        // leg of two pairs, so each is subscribed once below.
                        if (!list_SubSymbol.Contains(symbol))
                            list_SubSymbol.Add(symbol);
                        if (!list_SubSymbol.Contains(secondSymbol))
                            list_SubSymbol.Add(secondSymbol);

                    }

                }

                // Subscriptions are made only after every pair has been placed in the owning
                // control's tables.
                foreach (string orgSymbol in list_SubSymbol)
                {
                    Parent.DoSubSymbol(orgSymbol);
                }
                //重設捲軸高度
                Parent.SetDGScrollBar();
                // Refreshes which combo boxes are visible now that the whole cascade has been
                // filled.
                SetFutureData();
            }
        }


        /// <summary>
        /// Builds the partner symbol as SelectSymbolPrefix plus Symbol1's strike plus the selected
        /// diff. For "TXO.NMR.202305.C.2800" and diff 50 this gives "TXO.NMR.202305.C.2850".
        /// </summary>
        private string GetSymbol2(String Symbol1)
        {
            string resultSymbol = "";
            // -1 means the group4 handler found no call/put series, so no partner can be built.
            if (CallPutIndex == -1)
                return resultSymbol;
                decimal Diff;
                Diff = 0;
                // Reads the decimal step back from the diff item's text. A failed parse leaves a
                // diff of 0.
                decimal.TryParse(combobox_diff.SelectedItem.ToString(), out Diff);
                decimal OrgValue;
                decimal.TryParse(Symbol1.Substring(CallPutIndex + 3, Symbol1.Length - CallPutIndex - 3), out OrgValue);
                OrgValue += Diff;
            // The strike is rebuilt from the decimal's own text. It only matches a listed symbol
            // if that text has the same form as the symbol's strike part.
            resultSymbol = SelectSymbolPrefix + OrgValue.ToString();
            return resultSymbol;
        }

        /// <summary>
        /// Caches the new trend index, then rebuilds every pair with the legs in the new order.
        /// </summary>
        private void combobox_trend_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboboxTrendSelectIndex = combobox_trend.SelectedIndex;
            SetComboboxiff();
        }

        /// <summary>
        /// A new spread choice rebuilds the pairs and subscriptions for the selected series.
        /// </summary>
        private void combobox_diff_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetComboboxiff();
        }

        /// <summary>
        /// Shows each combo box only if it has items. Root is the exception: it is shown only when
        /// there is more than one choice.
        /// </summary>
        private void SetFutureData()
        {
            if (combobox_root.Items.Count > 1)
            {
                combobox_root.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_root.Visibility = Visibility.Hidden;
            }
            if (combobox_exchange.Items.Count > 0)
            {
                combobox_exchange.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_exchange.Visibility = Visibility.Hidden;
            }
            if (combobox_group1.Items.Count > 0)
            {
                combobox_group1.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group1.Visibility = Visibility.Hidden;
            }
            if (combobox_group2.Items.Count > 0)
            {
                combobox_group2.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group2.Visibility = Visibility.Hidden;
            }
            if (combobox_group3.Items.Count > 0)
            {
                combobox_group3.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group3.Visibility = Visibility.Hidden;
            }
            if (combobox_group4.Items.Count > 0)
            {
                combobox_group4.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group4.Visibility = Visibility.Hidden;
            }
            if (combobox_trend.Items.Count > 0)
            {
                combobox_trend.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_trend.Visibility = Visibility.Hidden;
            }
            if (combobox_diff.Items.Count > 0)
            {
                combobox_diff.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_diff.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Teardown is deferred to ContextIdle. It runs only if, by then, this selector has no
        /// owning control or that control has no parent of its own. Any exception is logged.
        /// </summary>
        private void OptionSelector_Unloaded(object sender, RoutedEventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    // Unsubscribes every collected symbol, detaches all eight handlers before
                    // clearing the items so no cascade fires, and then empties MainGrid.
                    if(Parent == null || Parent.Parent == null)
                    {
                        foreach (string orgSymbol in list_SubSymbol)
                        {
                            Guard.NotNull(Parent, "Parent");
                            Parent.DoUnSubSymbol(orgSymbol);
                        }
                        list_SubSymbol.Clear();
                        combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                        combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                        combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                        combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                        combobox_trend.SelectionChanged -= new SelectionChangedEventHandler(combobox_trend_SelectionChanged);
                        combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                        combobox_root.Items.Clear();
                        combobox_exchange.Items.Clear();
                        combobox_group1.Items.Clear();
                        combobox_group2.Items.Clear();
                        combobox_group3.Items.Clear();
                        combobox_group4.Items.Clear();
                        combobox_trend.Items.Clear();
                        combobox_diff.Items.Clear();
                        this.MainGrid.Children.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }


        /// <summary>
        /// Returns the cached trend index; 0 means the listed symbol is Symbol1 in SetComboboxiff.
        /// </summary>
        public int GetComboboxTrendSelectIndex()
        {
            return ComboboxTrendSelectIndex;
        }

        /// <summary>
        /// 重置combo
        /// </summary>
        public void ResetCombo()
        {
            // Queued at Background priority, so the rebuild runs later on the UI thread, not
            // during the call.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.ThreadStart(() =>
            {
                try
                {
                    //取消事件通知
                    combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                    combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                    combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                    combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                    combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                    combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                    combobox_diff.SelectionChanged -= new SelectionChangedEventHandler(combobox_diff_SelectionChanged);
                    //清空
                    combobox_root.Items.Clear();
                    combobox_exchange.Items.Clear();
                    combobox_group1.Items.Clear();
                    combobox_group2.Items.Clear();
                    combobox_group3.Items.Clear();
                    combobox_group4.Items.Clear();
                    combobox_diff.Items.Clear();
                    // All levels except trend are emptied. Trend keeps the entries added by
                    // SetMainControl. Without an owning control, the boxes stay empty.
                    if(Parent != null)
                    {
                        SymbolGroup root = Parent.BaseGroup;
                        if (root != null && root.dict_NextLevel.Count > 0)
                        {
                            SymbolGroup item = null;
                            // Handlers for every level below root stay detached here. Each one is
                            // reattached only when the level above it refills it during the
                            // cascade.
                            combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                            foreach (string key in root.list_NextLevel)
                            {
                                item = root.dict_NextLevel[key];
                                ComboBoxItem cmbItem = new ComboBoxItem();
                                cmbItem.Tag = item;
                                cmbItem.Content = key;
                                combobox_root.Items.Add(cmbItem);

                            }
                            // Root was just cleared, so selecting index 0 fires
                            // combobox_root_SelectionChanged and rebuilds every level down to the
                            // spread pairs.
                            combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                            combobox_root.SelectedIndex = 0;
                        }
                    }
                    
                    

                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }));
        }

        
    }
}
