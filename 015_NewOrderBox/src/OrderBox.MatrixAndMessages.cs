/*
 * Builds the order box's order-type choices from the broker's order-type matrix, and reacts to
 * framework messages that change the symbol, the account, the account list, positions or a
 * trade-cost check. GetOrderTypeMatrix parses two matrix strings into dict_orderTypeMatrix and
 * dict_orderTypeMatrix_synthetic. It then rebuilds combobox_OrderType on the dispatcher, picks a
 * default from m_OrderTypeSelect and calls SetOrderTypeAndTimeInForce. OnFrameworkMessageEx routes
 * on the Group string: a symbol change replaces orderData and its subscriptions, an account change
 * remaps broker and account and reruns GetOrderTypeMatrix, account updates merge entries into
 * combobox_account, and a trade-cost result either sends the held order or asks first. Work that
 * touches controls is queued with Dispatcher.BeginInvoke, so it runs later on the UI thread, and
 * each step logs and swallows its own exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using I4Framework;
using System.Media;
using TCTradeWrapperAPILib;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using TCoreAPI;
using OrderBoxWindow = BraroVan.OrderBoxWindow;

namespace NewOrderBox
{
    public partial class OrderBox : UserControl
    {
        /// <summary>
        /// Reads the order-type matrix for orderData's broker, account and symbol twice, with 0 and
        /// then 1 as the last argument, and rebuilds the order-type combobox from the first result.
        /// Parsing runs on the calling thread. The combobox work is queued with BeginInvoke, so
        /// this method returns before the list changes. If parsing throws, the outer catch logs it
        /// and the UI step is never queued.
        /// </summary>
        public void GetOrderTypeMatrix()
        {
            try
            {
                // With no TradeAPI the method returns before clearing, so both dictionaries and
                // the combobox keep whatever an earlier call left.
                if (MutilControl.TradeAPI == null)
                {
                    return;
                }

                // Cleared here, after the TradeAPI check, and then refilled from scratch, so order
                // types the broker no longer returns disappear.
                dict_orderTypeMatrix.Clear();
                dict_orderTypeMatrix_synthetic.Clear();

                // The matrix string is upper-cased so its keys match the switch below. The
                // expected shape is entries separated by ';', each a type name, ':' and a comma
                // list. For example "LIMIT:DAY,IOC;MARKET:IOC" gives LIMIT -> [DAY, IOC] and
                // MARKET -> [IOC].
                string strOrderTypeMatrix = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 0).ToUpper();
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + strOrderTypeMatrix);
                string[] OrderTypeMatrixs = strOrderTypeMatrix.Split(';');

                foreach (string strOrderType in OrderTypeMatrixs)
                {
                    // Empty pieces, such as the one after a trailing ';', are skipped. A non-empty
                    // piece without ':' makes strArray[1] throw; the outer catch logs it, the
                    // dictionaries stay partly filled and the combobox is left untouched.
                    if (strOrderType != "")
                    {
                        string[] strArray = strOrderType.Split(':');
                        List<string> list = strArray[1].Split(',').ToList();
                        // Uses the indexer, not Add, so a repeated type name keeps the last list
                        // instead of throwing. Any text after a second ':' in an entry is dropped.
                        dict_orderTypeMatrix[strArray[0]] = list;
                    }
                }

                // Second query with 1 as the last argument, logged as Synthetic=1 and parsed the
                // same way into its own dictionary. In this method only dict_orderTypeMatrix
                // drives the combobox below.
                string strOrderTypeMatrix2 = MutilControl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.Account, orderData.Symbol, 1).ToUpper();

                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] Synthetic=1 brokerid=" + orderData.BrokerID + " account=" + orderData.Account + " symbol=" + orderData.Symbol + " result=" + strOrderTypeMatrix2);

                string[] OrderTypeMatrixs2 = strOrderTypeMatrix2.Split(';');

                foreach (string strOrderType in OrderTypeMatrixs2)
                {
                    if (strOrderType != "")
                    {
                        string[] strArray = strOrderType.Split(':');
                        List<string> list = strArray[1].Split(',').ToList();
                        dict_orderTypeMatrix_synthetic[strArray[0]] = list;
                    }
                }

                // Queued on the UI thread because it clears and refills combobox_OrderType. The
                // closure reads dict_orderTypeMatrix when it runs, not when it was queued.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    try
                    {
                        string strOldOrderType = "";
                        if (combobox_OrderType.SelectedIndex >= 0)
                        {
                            ComboBoxItem cb1 = combobox_OrderType.SelectedItem as ComboBoxItem;
                            if (cb1 != null)
                            {
                                strOldOrderType = cb1.Tag.ToString();
                            }
                        }

                        bool bHit = false;

                        // The current price text is kept in textprice before the list is rebuilt.
                        // An empty price box leaves the earlier textprice value in place.
                        if (textBox_price.Text != "")
                        {
                            textprice = textBox_price.Text;
                        }
                        
                        // Items are rebuilt from nothing on every call, so the old selection is
                        // lost. The new selection is computed from m_OrderTypeSelect below, not
                        // from the previous item.
                        combobox_OrderType.Items.Clear();

                        // Each matrix key becomes one item whose Tag is the numeric code from the
                        // switch. A key that is not listed there leaves Tag null, and the item is
                        // dropped at the Tag check below.
                        foreach (string strOrderType in dict_orderTypeMatrix.Keys)
                        {
                            ComboBoxItem comboboxItem = new ComboBoxItem();

                            switch (strOrderType)
                            {
                                case "MARKET":
                                    comboboxItem.Tag = "1"; //市价
                                    break;
                                case "LIMIT":
                                    comboboxItem.Tag = "2"; //限价
                                    break;
                                case "STOP":
                                    comboboxItem.Tag = "3"; //止损
                                    break;
                                case "STPLMT":
                                    comboboxItem.Tag = "4"; //止损限价
                                    break;
                                case "TSTOP":
                                    comboboxItem.Tag = "5"; //追踪止损
                                    break;
                                case "TSTPLMT":
                                    comboboxItem.Tag = "6"; //追踪止损限价
                                    break;
                                case "MIT":
                                    comboboxItem.Tag = "7"; //触及市价
                                    break;
                                case "LIT":
                                    comboboxItem.Tag = "8"; //触及限价
                                    break;
                                case "TLMT":
                                    comboboxItem.Tag = "9"; //追踪限价
                                    break;
                                case "HIT":
                                    comboboxItem.Tag = "10"; //对手价
                                    break;
                                case "JOIN":
                                    comboboxItem.Tag = "11"; //同向价
                                    break;
                                case "DTS":
                                    comboboxItem.Tag = "12"; //定损
                                    break;
                                case "DTSL":
                                    comboboxItem.Tag = "13"; //定损限价
                                    break;
                                case "BST":
                                    comboboxItem.Tag = "20"; //任意止损
                                    break;
                                case "BSTL":
                                    comboboxItem.Tag = "21"; //任意止损限价
                                    break;
                                case "5LVLMKT":
                                    comboboxItem.Tag = "22"; //五档即成剩撤
                                    break;
                                case "5LVLMTL":
                                    comboboxItem.Tag = "23"; //五档即成剩转限
                                    break;
                                case "MTL":
                                    comboboxItem.Tag = "24"; //市价转限价
                                    break;
                            }

                            try
                            {
                                if (comboboxItem.Tag != null)
                                {
                                    // Tags 1, 22 and 23 are left out for symbols that start with
                                    // "TC.S." and for which TCoreAPI.Util.GetBondsType returns a
                                    // non-empty string. If that call throws, the error is logged
                                    // and the item is still added.
                                    if (comboboxItem.Tag.ToString() == "1" || comboboxItem.Tag.ToString() == "22" || comboboxItem.Tag.ToString() == "23")
                                    {
                                        if (m_symbol.StartsWith("TC.S.") && TCoreAPI.Util.GetBondsType(m_symbol) != "")
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                            
                            if (comboboxItem.Tag != null)
                            {
                                // The label comes from resource "NewOrderBox.k06.<tag>" and falls
                                // back to the upper-cased matrix name, e.g. "NewOrderBox.k06.2" or
                                // else "LIMIT". Every matrix item gets the k62 tooltip.
                                comboboxItem.Content = Func.GetResource("NewOrderBox.k06." + comboboxItem.Tag.ToString(), strOrderType) + "";

                                ToolTip tltip = new System.Windows.Controls.ToolTip();
                                tltip.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                tltip.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                                comboboxItem.ToolTip = tltip;

                                combobox_OrderType.Items.Add(comboboxItem);

                                // Right after the LIMIT item, extra choices are built: a mid item
                                // tagged 15, a hit item tagged 499 only when the matrix has no
                                // HIT, a join item tagged 599 only when it has no JOIN, and a last
                                // item tagged 699.
                                if (comboboxItem.Tag.ToString() == "2")
                                {
                                    ComboBoxItem comboboxItem2 = null;
                                    if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                    {
                                        comboboxItem2 = new ComboBoxItem();
                                        comboboxItem2.Content = Func.GetResource("NewOrderBox.k73", "对方价") + "";
                                        comboboxItem2.Tag = "499";

                                        ToolTip tltip2 = new System.Windows.Controls.ToolTip();
                                        tltip2.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                        tltip2.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                                        comboboxItem2.ToolTip = tltip2;
                                    }

                                    ComboBoxItem comboboxItem3 = null;
                                    if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                    {
                                        comboboxItem3 = new ComboBoxItem();
                                        comboboxItem3.Content = Func.GetResource("NewOrderBox.k74", "本方价") + "";
                                        comboboxItem3.Tag = "599";

                                        ToolTip tltip3 = new System.Windows.Controls.ToolTip();
                                        tltip3.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                        tltip3.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                                        comboboxItem3.ToolTip = tltip3;
                                    }

                                    ComboBoxItem comboboxItem4 = new ComboBoxItem();
                                    comboboxItem4.Content = Func.GetResource("NewOrderBox.k75", "最新价") + "";
                                    comboboxItem4.Tag = "699";

                                    ToolTip tltip4 = new System.Windows.Controls.ToolTip();
                                    tltip4.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                    tltip4.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                                    comboboxItem4.ToolTip = tltip4;

                                    ComboBoxItem comboboxItem5 = new ComboBoxItem();
                                    comboboxItem5.Content = Func.GetResource("NewOrderBox.k86", "中间价") + "";
                                    comboboxItem5.Tag = "15";

                                     ToolTip tltip5 = new System.Windows.Controls.ToolTip();
                                     tltip5.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                     tltip5.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                                     comboboxItem5.ToolTip = tltip5;

                                     // bHit records that the LIMIT branch ran, so the block after
                                     // the loop does not add the same extra items a second time.
                                     bHit = true;

                                     // With NewOrderBox_Jalrelor "1" or a "TC.F2." symbol, the
                                     // mid, hit and join items are left out. "TC.F2." symbols also
                                     // get no "last" item.
                                     if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                                     {
                                         combobox_OrderType.Items.Add(comboboxItem5);
                                         if (comboboxItem2 != null)
                                         {
                                             combobox_OrderType.Items.Add(comboboxItem2);
                                         }
                                         if (comboboxItem3 != null)
                                         {
                                             combobox_OrderType.Items.Add(comboboxItem3);
                                         }
                                     }
                                     // Worked case: a symbol containing "TC.F2." gets none of 15,
                                     // 499, 599 or 699. Its list holds only the matrix items, the
                                     // tag 25 item when NewOrderBox_Jalrelor is "1", and the two
                                     // red local items.
                                     if (!m_symbol.Contains("TC.F2."))
                                     {
                                         combobox_OrderType.Items.Add(comboboxItem4);
                                     }
                                }
                            }
                        }

                        // Runs only when the matrix has no LIMIT key, so the extra items are still
                        // offered. Here 499 and 599 are added even when the matrix lists HIT or
                        // JOIN, so the native item and its numbered counterpart can both appear.
                        // The mid item in this block carries the k63 tooltip rather than k62.
                        if (!bHit)
                        {
                            ComboBoxItem comboboxItem2 = new ComboBoxItem();
                            comboboxItem2.Content = Func.GetResource("NewOrderBox.k73", "对方价") + "";
                            comboboxItem2.Tag = "499";

                            ToolTip tltip2 = new System.Windows.Controls.ToolTip();
                            tltip2.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            tltip2.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                            comboboxItem2.ToolTip = tltip2;

                            ComboBoxItem comboboxItem3 = new ComboBoxItem();
                            comboboxItem3.Content = Func.GetResource("NewOrderBox.k74", "本方价") + "";
                            comboboxItem3.Tag = "599";

                             ToolTip tltip3 = new System.Windows.Controls.ToolTip();
                             tltip3.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                             tltip3.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                             comboboxItem3.ToolTip = tltip3;

                            ComboBoxItem comboboxItem4 = new ComboBoxItem();
                            comboboxItem4.Content = Func.GetResource("NewOrderBox.k75", "最新价") + "";
                            comboboxItem4.Tag = "699";

                             ToolTip tltip4 = new System.Windows.Controls.ToolTip();
                             tltip4.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                             tltip4.Content = Func.GetResource("NewOrderBox.k62", "send to exchange") + "";
                             comboboxItem4.ToolTip = tltip4;


                            ComboBoxItem comboboxItem5 = new ComboBoxItem();
                            comboboxItem5.Content = Func.GetResource("NewOrderBox.k86", "中间价") + "";
                            comboboxItem5.Tag = "15";


                             ToolTip tltip5 = new System.Windows.Controls.ToolTip();
                             tltip5.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                             tltip5.Content = Func.GetResource("NewOrderBox.k63", "local wash") + "";
                             comboboxItem5.ToolTip = tltip5;
                             
                             bHit = true;

                             // Same gating as in the LIMIT branch: NewOrderBox_Jalrelor "1" or a
                             // "TC.F2." symbol hides 15, 499 and 599, and "TC.F2." also hides 699.
                             if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                             {
                                 combobox_OrderType.Items.Add(comboboxItem5);
                                 combobox_OrderType.Items.Add(comboboxItem2);
                                 combobox_OrderType.Items.Add(comboboxItem3);
                             }
                             if (!m_symbol.Contains("TC.F2."))
                             {
                                 combobox_OrderType.Items.Add(comboboxItem4);
                             }
                        }

                        // The ranged market item (tag 25) is offered only when
                        // NewOrderBox_Jalrelor is "1". It is added whatever the broker matrix
                        // contains.
                        if (NewOrderBox_Jalrelor == "1")
                        {
                            ComboBoxItem comboboxItem5 = new ComboBoxItem();
                            comboboxItem5.Content = Func.GetResource("NewOrderBox.MWP", "範圍市價") + "";
                            comboboxItem5.Tag = "25";
                            combobox_OrderType.Items.Add(comboboxItem5);
                        }

                        // Tags 300 and 400 are added on every rebuild, whatever the matrix holds,
                        // shown in red with the k63 tooltip. So the list is never empty after this
                        // point, and the Count check below always passes.
                        ComboBoxItem comboboxItem6 = new ComboBoxItem();
                        comboboxItem6.Tag = "300";
                        comboboxItem6.Content = Func.GetResource("NewOrderBox.k06.3", "STOP") + "";
                        comboboxItem6.Foreground = Brushes.Red;

                        ToolTip tltip6 = new System.Windows.Controls.ToolTip();
                        tltip6.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                        tltip6.Content = Func.GetResource("NewOrderBox.k63", "local wash") + "";
                        comboboxItem6.ToolTip = tltip6;

                        combobox_OrderType.Items.Add(comboboxItem6);

                        ComboBoxItem comboboxItem7 = new ComboBoxItem();
                        comboboxItem7.Tag = "400";
                        comboboxItem7.Content = Func.GetResource("NewOrderBox.k06.4", "STPLMT") + "";
                        comboboxItem7.Foreground = Brushes.Red;

                        ToolTip tltip7 = new System.Windows.Controls.ToolTip();
                        tltip7.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                        tltip7.Content = Func.GetResource("NewOrderBox.k63", "local wash") + "";
                        comboboxItem7.ToolTip = tltip7;

                        combobox_OrderType.Items.Add(comboboxItem7);
                        // The tag to select comes from m_OrderTypeSelect. 0 and any value not
                        // listed give "2". 1 and 25 give native JOIN "11" when the matrix has
                        // JOIN, else 599. 2 gives native HIT "10" when present, else 499. 3 gives
                        // 699. Example: m_OrderTypeSelect 2 with HIT in the matrix selects tag 10.
                        string strtag = "2";
                        switch (m_OrderTypeSelect)
                        {
                            case 0://limit
                                strtag = "2";
                                break;
                            case 1://join
                            case 25:
                                if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                                {
                                    strtag = "599";
                                }
                                else
                                {
                                    strtag = "11";
                                }
                                break;
                            case 2://hit
                                if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                                {
                                    strtag = "499";
                                }
                                else
                                {
                                    strtag = "10";
                                }
                                break;
                            case 3://last
                                strtag = "699";
                                break;
                        }
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[GetOrderTypeMatrix] strtag=" + strtag);

                        if (combobox_OrderType.Items.Count > 0)
                        {
                            bool bSelect = false;
                            // Items are copied with ToList and matched by Tag text; the first
                            // match wins.
                            List<ComboBoxItem> list_combobox_OrderType = combobox_OrderType.Items.Cast<ComboBoxItem>().ToList();
                            foreach (ComboBoxItem comboboxItem in list_combobox_OrderType)
                            {
                                if (comboboxItem.Tag.ToString() == strtag)
                                {
                                    combobox_OrderType.SelectedItem = comboboxItem;
                                    bSelect = true;
                                    break;
                                }
                            }
                            // If the wanted tag was filtered out, e.g. 699 for a "TC.F2." symbol
                            // or "2" when the matrix has no LIMIT, the first item in the list is
                            // selected instead.
                            if (!bSelect)
                            {
                                combobox_OrderType.SelectedIndex = 0;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    // Called outside the inner try, so it still runs after the rebuild even if the
                    // rebuild threw partway through.
                    SetOrderTypeAndTimeInForce();
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Routes on Group.ToString(), so Group must not be null. Each branch expects its own
        /// MsgData shape, and a wrong shape throws into the outer catch, which only logs.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, Object Group)
        {
            try
            {
                if (Group.ToString() == "NewOrderBox_ChangeSymbol")
                {
                    // MsgData must be a string[] with the symbol at index 0 and the side text at
                    // index 1. Another type or a shorter array throws and is logged. int.TryParse
                    // writes 0 into Side when the text is not numeric, so the initial 1 does not
                    // survive a failed parse.
                    string[] data = (string[])MsgData;
                    string m_Symbol = data[0];
                    int Side = 1;
                    int.TryParse(data[1], out Side);

                    // State is rebuilt only when the symbol really changes. Subscriptions are
                    // dropped first. A new OrderBoxData keeps the account, account name, broker
                    // and quantity but takes the new symbol and side, and it becomes the
                    // DataContext so bindings follow it.
                    if (orderData.Symbol != m_Symbol)
                    {
                        UnSubProduct();
                        UnSubAll();
                        orderData = new OrderBoxData(orderData.Account, orderData.AccountName, orderData.BrokerID, m_Symbol, Side, orderData.Qty);
                        this.DataContext = orderData;

                        // CheckTradeCost is read again from user_setting_file for the new object.
                        // Only the exact value "1" turns it on, and a missing key reads as "0".
                        if (TCoreAPI.Util.ReadString("NewOrderBox", "CheckTradeCost", "0", user_setting_file, "utf-8", 1024) == "1")
                        {
                            orderData.CheckTradeCost = true;
                        }
                        else
                        {
                            orderData.CheckTradeCost = false;
                        }

                        // Resubscription and the sliced and iceberg settings run after orderData
                        // has been replaced. The last two take m_symbol, not the incoming m_Symbol
                        // local.
                        subsymbol();
                        SlicedSetting(orderData.BrokerID, orderData.Account, m_symbol);
                        IcebergSetting(orderData.BrokerID, orderData.Account, m_symbol);
                        ShowHideIceberg();
                    }

                    // Side and held quantities are refreshed even when the symbol is unchanged, so
                    // sending the same symbol with another side still updates m_side and the
                    // position figures.
                    this.m_side = Side;
                    orderData.TQty = 0;
                    orderData.YQty = 0;
                    // Positions are looked up under the "BrokerID-Account" key. The first position
                    // whose Symbol matches supplies TQty and YQty; with no match, both stay 0.
                    // ToList builds a separate list for the loop to walk.
                    if (MutilControl.dict_position.ContainsKey(orderData.BrokerID + "-" + orderData.Account))
                    {
                        foreach (PositionData position in MutilControl.dict_position[orderData.BrokerID + "-" + orderData.Account].ToList())
                        {
                            if (position.Symbol == orderData.Symbol)
                            {
                                orderData.TQty = position.TQty;
                                orderData.YQty = position.YQty;
                                break;
                            }
                        }
                    }
                }
                else if (Group.ToString() == "NewOrderBox_ChangeAccount")
                {
                    // The message is ignored only when both acclock and symbollock are set; with
                    // just one lock the account still changes.
                    if (acclock && symbollock)
                    {
                        return;
                    }
                    // MsgData is expected as a List<string> holding the broker id, then the
                    // account; any other type gives null and throws at the index. The key is built
                    // from this raw pair, then accountGroupMap and after it accountMap may
                    // overwrite m_brokerid and m_account. When both maps hold the key, accountMap
                    // wins because it is applied last.
                    List<string> info = MsgData as List<string>;
                    this.m_brokerid = info[0];
                    this.m_account = info[1];
                    string strBrokborAcc = this.m_brokerid + "-" + this.m_account;
                    if (MutilControl.accountGroupMap.ContainsKey(strBrokborAcc))
                    {
                        this.m_brokerid = MutilControl.accountGroupMap[strBrokborAcc].BrokerID;
                        this.m_account = MutilControl.accountGroupMap[strBrokborAcc].Account;
                    }
                    if (MutilControl.accountMap.ContainsKey(strBrokborAcc))
                    {
                        this.m_brokerid = MutilControl.accountMap[strBrokborAcc].BrokerID;
                        this.m_account = MutilControl.accountMap[strBrokborAcc].Account;
                    }

                    // UpdatePositionQty gets the key built from the incoming pair, not from the
                    // remapped fields. GetOrderTypeMatrix then queries with orderData's broker and
                    // account.
                    UpdatePositionQty(strBrokborAcc);

                    GetOrderTypeMatrix();
                    UpdateComboboxAccount("NewOrderBox_ChangeAccount");

                    DoCoverQty_Underlying();
                }
                else if (Group.ToString() == "NewOrderBox_OnAccountUpdate")
                {
                    // Null or empty payloads are dropped. Otherwise the payload's string form is
                    // compared with the decimal text of three Define.Message codes.
                    if (MsgData == null)
                    {
                        return;
                    }

                    string msgData = MsgData.ToString();

                    if (msgData == "")
                    {
                        return;
                    }

                    if (msgData == ((int)Define.Message.ACCOUNT_DATA_TYPE_ACCOUNT).ToString())//ACCOUNT_DATA_TYPE_ACCOUNT
                    {
                        // Queued on the UI thread because it edits combobox_account items.
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Accounts are merged in by the "BrokerID-Account" tag. An
                                // existing item is shown again and gets its label updated, a new one is
                                // appended, and items whose accounts have disappeared are not
                                // removed here.
                                foreach (string str in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                                {
                                    bool exist = false;
                                    // Each value is an ADIAccount whose BrokerID and Account,
                                    // joined by '-', form the tag used for matching.
                                    ADIAccount account = MutilControl.dic_BrokerIDAccount2ADIAccount[str];
                                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                                    {
                                        // Matching compares the Tag text; every item with the same
                                        // tag is made visible and relabelled, not just the first
                                        // one.
                                        if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                                        {
                                            cbItem.Visibility = Visibility.Visible;
                                            try
                                            {
                                                Func.SystemLogger(Define.LogStatus.ACCOUNT, this, "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString());

                                                // Account type letters get '/' between them and are
                                                // then translated. "SF" becomes "S/F/", cutting the
                                                // last character gives "S/F", and S, F and O are
                                                // replaced with their resource names, e.g.
                                                // "Stock/Future". An empty AccountType makes
                                                // Substring get length -1 and throw. The catch logs
                                                // it and exist stays false, so the block below tries
                                                // the same steps and throws again.
                                                string str2 = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim(); str2 = str2.Substring(0, str2.Length - 1);
                                                str2 = str2.Replace("S", Func.GetResource("AccountType.S", "Stock") + "");
                                                str2 = str2.Replace("F", Func.GetResource("AccountType.F", "Future") + "");
                                                str2 = str2.Replace("O", Func.GetResource("AccountType.O", "Option") + "");
                                                // Label rules: GUESTSIM shows the part of
                                                // AccountName after the last '#', e.g. "a#b" shows
                                                // "b". Accounts starting with "1999_" or "1998_"
                                                // show the full account. Others drop everything up
                                                // to the first '-', e.g. "X-123" shows "123"; an
                                                // account with no '-' is shown whole because IndexOf
                                                // returns -1.
                                                if (account.Account.ToUpper() == "GUESTSIM")
                                                {
                                                    cbItem.Content = account.AccountName.Split('#').Last() + " (" + str2 + ")";
                                                }
                                                else if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                                {
                                                    cbItem.Content = account.Account + " (" + account.AccountName + ") (" + str2 + ")";
                                                }
                                                else
                                                {
                                                    cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + str2 + ")";
                                                }

                                                exist = true;
                                            }
                                            catch (Exception ex)
                                            {
                                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                            }

                                        }
                                    }
                                    // The account was not found among the existing items, so a new
                                    // item tagged "BrokerID-Account" is appended at the end of the
                                    // list.
                                    if (!exist)
                                    {
                                        try
                                        {
                                            Func.SystemLogger(Define.LogStatus.ACCOUNT, this, "bexist");

                                            ComboBoxItem cbItem = new ComboBoxItem();
                                            cbItem.Tag = account.BrokerID + "-" + account.Account;

                                            // Same type-letter translation and label rules as for
                                            // an existing item, applied to the new one.
                                            string str2 = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim(); str2 = str2.Substring(0, str2.Length - 1);
                                            str2 = str2.Replace("S", Func.GetResource("AccountType.S", "Stock") + "");
                                            str2 = str2.Replace("F", Func.GetResource("AccountType.F", "Future") + "");
                                            str2 = str2.Replace("O", Func.GetResource("AccountType.O", "Option") + "");
                                            if (account.Account.ToUpper() == "GUESTSIM")
                                            {
                                                cbItem.Content = account.AccountName.Split('#').Last() + " (" + str2 + ")";
                                            }
                                            else if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                            {
                                                cbItem.Content = account.Account + " (" + account.AccountName + ") (" + str2 + ")";
                                            }
                                            else
                                            {
                                                cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + str2 + ")";
                                            }
                                            combobox_account.Items.Add(cbItem);
                                        }
                                        catch (Exception ex)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                        }

                                    }

                                }

                                // When no accounts remain, orderData's account fields are cleared
                                // and every item is collapsed rather than removed. A later update
                                // can show them again through the Visible branch above.
                                if (MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList().Count == 0)
                                {
                                    // clear
                                    this.orderData.Account = "";
                                    this.orderData.BrokerID = "";
                                    this.orderData.AccountName = "";

                                    try
                                    {
                                        foreach (ComboBoxItem cbItem in combobox_account.Items)
                                        {
                                            cbItem.Visibility = Visibility.Collapsed;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                    }
                                    
                                }
                                else
                                {
                                    // With at least one account present, combobox_account is shown
                                    // and textBox_accountname is collapsed.
                                    combobox_account.Visibility = Visibility.Visible;
                                    textBox_accountname.Visibility = Visibility.Collapsed;
                                }
                                // Selection sync and position quantities run after the merge,
                                // using orderData's current broker and account.
                                UpdateComboboxAccount("onAccountUpdate");
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);


                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (msgData == ((int)Define.Message.ACCOUNT_DATA_TYPE_GROUP).ToString())
                    {
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                // Iterates the keys of accountGroupMap but reads each account from
                                // dic_BrokerIDAccount2Group. A key missing there throws
                                // KeyNotFoundException; the catch logs it and ends the merge
                                // before UpdateComboboxAccount runs.
                                foreach (string str in MutilControl.accountGroupMap.Keys.ToList())
                                {
                                    bool exist = false;
                                    ADIAccount account = MutilControl.dic_BrokerIDAccount2Group[str];
                                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                                    {
                                        if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                                        {
                                            // Existing group items show just the account text. New
                                            // ones show accountGroupMap's Account for the rebuilt
                                            // key, or the "BrokerID-Account" key itself when the
                                            // map has no such entry.
                                            cbItem.Content = account.Account;
                                            exist = true;
                                        }
                                    }
                                    if (!exist)
                                    {
                                        ComboBoxItem cbItem = new ComboBoxItem();
                                        string strKey = account.BrokerID + "-" + account.Account;
                                        string strAccount = strKey;
                                        if (MutilControl.accountGroupMap.ContainsKey(strKey))
                                        {
                                            strAccount = MutilControl.accountGroupMap[strKey].Account;
                                        }
                                        cbItem.Content = strAccount;

                                        cbItem.Tag = account.BrokerID + "-" + account.Account;
                                        combobox_account.Items.Add(cbItem);
                                    }
                                }
                                UpdateComboboxAccount("onAccountUpdate(Group)");
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                    else if (msgData == ((int)Define.Message.ACCOUNT_POSITION_UPDATED).ToString())
                    {
                        // 持仓信息发生改变时更新
                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                        {
                            try
                            {
                                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                    }
                }
                else if (Group.ToString() == "NewOrderBox_CheckTradeCostResult")
                {
                    // MsgData is "uuid,result" text. Fewer than two comma-separated parts throws,
                    // and the catch logs it before the loading overlay is hidden.
                    string[] checkres = MsgData.ToString().Split(',');

                    string uuid = checkres[0];
                    string IsAllow = checkres[1];

                    // The loading overlay is hidden and the box re-enabled first, whatever the
                    // result.
                    orderData.LoadingVisibility = System.Windows.Visibility.Collapsed;
                    this.IsEnabled = true;

                    System.Threading.Timer tmpTimer;
                    // The timer registered under this uuid is disposed and removed from
                    // dict_timer, so it no longer fires for a result that has already arrived.
                    if (MutilControl.dict_timer.TryGetValue(uuid, out tmpTimer))
                    {
                        if (tmpTimer != null)
                        {
                            tmpTimer.Dispose();
                        }
                        MutilControl.dict_timer.Remove(uuid);
                    }

                    // p is null when the parent is not an OrderBoxWindow. The dialog then has no
                    // owner and the window-closing steps are skipped.
                    var p = this.Parent as OrderBoxWindow;

                    // A result of "2" shows a modal confirmation dialog and sends the order only
                    // if the user confirms. Any other value sends it straight away.
                    if (IsAllow == "2")
                    {
                        DialogWindow dw = new DialogWindow(false);
                        dw.txtBlock1.Text = Func.GetResource("ClosePositionWindow.CheckTradeCostFalse", "卖出平仓所得无法覆盖交易成本，是否继续下单？") + "";
                        dw.Owner = p;
                        dw.ShowDialog();
                        if (dw.DialogResult == true)
                        {
                            //继续下单
                            ContinueSendOrder(uuid);
                        }

                        // Whether or not the user confirmed, with AutoHide on the box unsubscribes
                        // and closes its window; with AutoHide off it stays open.
                        if (AutoHide == false) return;

                        if (p != null)
                        {
                            UnSubAll();
                            p.WindowClose();
                            // The main window is reactivated only if it is visible.
                            // Thread.Sleep(10) blocks the calling thread briefly before Activate.
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                    else
                    {
                        // Same closing sequence as the "2" branch, after sending without asking.
                        ContinueSendOrder(uuid);

                        if (AutoHide == false) return;

                        if (p != null)
                        {
                            UnSubAll();
                            p.WindowClose();
                            if (Application.Current.MainWindow.Visibility == Visibility.Visible)
                            {
                                Thread.Sleep(10);
                                Application.Current.MainWindow.Activate();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a branch is logged here, and the message is otherwise
                // ignored.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
