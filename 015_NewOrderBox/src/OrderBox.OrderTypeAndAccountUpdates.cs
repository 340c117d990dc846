/*
 * Rebuilds the order box's order-type and account drop-downs and keeps its price fields and quote
 * subscriptions in step with market data. UpdateOrderType turns the keys of dict_orderTypeMatrix
 * into tagged combo items and appends derived price choices and two locally handled stop types. It
 * then picks a default from m_OrderTypeSelect and hands off to SetOrderTypeAndTimeInForce. The
 * account methods merge entries from the MutilControl dictionaries into combobox_account by a
 * "BrokerID-Account" tag, then refresh the selection and position quantity. The price methods copy
 * Bid, Ask or TradingPrice from orderData into the boxes the current OrderType uses, falling back
 * to ReferencePrice when the copied text is "0", "-" or empty.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using I4Framework;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using Define = I4Framework.Define;
using System.Windows.Threading;
using NameValueCollection = System.Collections.Specialized.NameValueCollection;

namespace NewOrderBox
{
    /// <summary>
    /// OrderBox.xaml 的互動邏輯
    /// </summary>
    public partial class OrderBox : UserControl
    {
        #region 方法

        /// <summary>
        /// 更新委託方式
        /// </summary>
        private void UpdateOrderType()
        {
            // The list is rebuilt in three stages: one item per matrix key, then the derived price
            // choices, then the local stop types. After that a default item is chosen. Errors
            // anywhere in the rebuild are logged, and SetOrderTypeAndTimeInForce still runs
            // afterwards.
            try
            {

                string o = "";
                if (combobox_OrderType.SelectedIndex >= 0)
                {
                    ComboBoxItem cbItem = new ComboBoxItem();

                    if ((cbItem = (combobox_OrderType.SelectedItem as ComboBoxItem)) != null)
                        o = cbItem.Tag.ToString();
                }

                bool xisJoin = false;

                // Stores the typed price in textprice before the items are cleared. An empty box
                // leaves the earlier textprice value untouched.
                if (textBox_price.Text != "")
                {
                    textprice = textBox_price.Text;
                }

                // Every call starts from an empty list, so the previous items and selection are
                // discarded and replaced by the ones built below.
                combobox_OrderType.Items.Clear();


                // The enumeration order of the matrix keys sets the item order. The derived price
                // choices are inserted directly after the LIMIT item rather than at the end.
                foreach (string s in dict_orderTypeMatrix.Keys)
                {

                    ComboBoxItem o0 = new ComboBoxItem();

                    // Maps each matrix key to its tag, for example "LIMIT" to "2" and "5LVLMKT" to
                    // "22". A key not listed here leaves Tag null, and the null checks below then
                    // give it no item at all.
                    switch (s)
                    {
                        case "MARKET":
                            o0.Tag = "1";
                            break;
                        case "LIMIT":
                            o0.Tag = "2";
                            break;
                        case "STOP":
                            o0.Tag = "3";
                            break;
                        case "STPLMT":
                            o0.Tag = "4";
                            break;
                        case "TSTOP":
                            o0.Tag = "5";
                            break;
                        case "TSTPLMT":
                            o0.Tag = "6";
                            break;
                        case "MIT":
                            o0.Tag = "7";
                            break;
                        case "LIT":
                            o0.Tag = "8";
                            break;
                        case "TLMT":
                            o0.Tag = "9";
                            break;
                        case "HIT":
                            o0.Tag = "10";
                            break;
                        case "JOIN":
                            o0.Tag = "11";
                            break;
                        case "DTS":
                            o0.Tag = "12";
                            break;
                        case "DTSL":
                            o0.Tag = "13";
                            break;
                        case "BST":
                            o0.Tag = "20";
                            break;
                        case "BSTL":
                            o0.Tag = "21";
                            break;
                        case "5LVLMKT":
                            o0.Tag = "22";
                            break;
                        case "5LVLMTL":
                            o0.Tag = "23";
                            break;
                        case "MTL":
                            o0.Tag = "24";
                            break;
                    }

                    try
                    {
                        if (o0.Tag != null)
                        {
                            // Tags 1, 22 and 23 are dropped for symbols starting with "TC.S." for
                            // which Util.GetBondsType returns a non-empty string. The continue
                            // moves to the next key, so no item is added for them. If this check
                            // throws, the error is logged and the item is added anyway.
                            if (o0.Tag.ToString() == "1" || o0.Tag.ToString() == "22" || o0.Tag.ToString() == "23")//市價單
                            {
                                if (m_symbol.StartsWith("TC.S.") && Util.GetBondsType(m_symbol) != "")
                                {
                                    continue;
                                }
                            }
                        }
                    }
                    catch (Exception ee1)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee1.Message + Environment.NewLine + ee1.StackTrace });
                    }
                    if (o0.Tag != null)
                    {
                        // The label is looked up as "NewOrderBox.k06.<tag>", with the matrix key
                        // as fallback. For example, LIMIT reads "NewOrderBox.k06.2" and shows
                        // "LIMIT" if that resource is missing.
                        o0.Content = ((string)Func.GetResource("NewOrderBox.k06." + o0.Tag.ToString(), s)).ToString();

                        ToolTip t = new ToolTip();
                        t.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                        t.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                        o0.ToolTip = t;

                        combobox_OrderType.Items.Add(o0);

                        // The four derived items are built here, but each is added only if it
                        // passes the symbol and NewOrderBox_Jalrelor checks further down.
                        if (o0.Tag.ToString() == "2")//限價單之後加入對方價、本方價、最新價、中間價選單
                        {
                            ComboBoxItem comboBoxItem_opponentPrice = null;
                            // The opponent-price item (tag 499) exists only when the matrix has no
                            // HIT key. The default-selection switch at the end makes the same
                            // HIT-or-499 choice, so the default it looks for is the item actually
                            // offered.
                            if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                            {
                                comboBoxItem_opponentPrice = new ComboBoxItem();
                                comboBoxItem_opponentPrice.Content = ((string)Func.GetResource("NewOrderBox.k73", "对方价")).ToString();
                                comboBoxItem_opponentPrice.Tag = "499";

                                ToolTip t1 = new ToolTip();
                                t1.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                t1.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                                comboBoxItem_opponentPrice.ToolTip = t1;
                            }

                            ComboBoxItem comboBoxItem_ownPrice = null;
                            // Same rule as above for the own-price item (tag 599) and the JOIN
                            // key.
                            if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                            {
                                comboBoxItem_ownPrice = new ComboBoxItem();
                                comboBoxItem_ownPrice.Content = ((string)Func.GetResource("NewOrderBox.k74", "本方价")).ToString();
                                comboBoxItem_ownPrice.Tag = "599";

                                ToolTip t2 = new ToolTip();
                                t2.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                                t2.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                                comboBoxItem_ownPrice.ToolTip = t2;
                            }

                            ComboBoxItem comboBoxItem_lastPrice = new ComboBoxItem();
                            comboBoxItem_lastPrice.Content = ((string)Func.GetResource("NewOrderBox.k75", "最新价")).ToString();
                            comboBoxItem_lastPrice.Tag = "699";

                            ToolTip t3 = new ToolTip();
                            t3.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            t3.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                            comboBoxItem_lastPrice.ToolTip = t3;

                            ComboBoxItem comboBoxItem_midPrice = new ComboBoxItem();
                            comboBoxItem_midPrice.Content = ((string)Func.GetResource("NewOrderBox.k86", "中间价")).ToString();
                            comboBoxItem_midPrice.Tag = "15";

                            ToolTip t4 = new ToolTip();
                            t4.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                            t4.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                            comboBoxItem_midPrice.ToolTip = t4;

                            // Records that the derived items were handled after LIMIT, so the
                            // fallback block after the loop does not add them a second time.
                            xisJoin = true;

                            // Mid, opponent and own price are left out when NewOrderBox_Jalrelor
                            // is "1" or the symbol contains "TC.F2.". Last price is left out only
                            // for "TC.F2.".
                            if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                            {
                                combobox_OrderType.Items.Add(comboBoxItem_midPrice);
                                if (comboBoxItem_opponentPrice != null)
                                {
                                    combobox_OrderType.Items.Add(comboBoxItem_opponentPrice);
                                }
                                if (comboBoxItem_ownPrice != null)
                                {
                                    combobox_OrderType.Items.Add(comboBoxItem_ownPrice);
                                }
                            }
                            if (!m_symbol.Contains("TC.F2."))
                            {
                                combobox_OrderType.Items.Add(comboBoxItem_lastPrice);
                            }
                        }
                    }
                }

                // Runs when no LIMIT item was produced, for example when the matrix lacks "LIMIT"
                // or has no keys. Here opponent and own price are added without the HIT/JOIN
                // check. The mid-price tooltip also uses "NewOrderBox.k63" instead of
                // "NewOrderBox.k62".
                if (!xisJoin)
                {
                    ComboBoxItem comboBoxItem_opponentPrice = new ComboBoxItem();
                    comboBoxItem_opponentPrice.Content = ((string)Func.GetResource("NewOrderBox.k73", "对方价")).ToString();
                    comboBoxItem_opponentPrice.Tag = "499";

                    ToolTip t5 = new ToolTip();
                    t5.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    t5.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                    comboBoxItem_opponentPrice.ToolTip = t5;

                    ComboBoxItem comboBoxItem_ownPrice = new ComboBoxItem();
                    comboBoxItem_ownPrice.Content = ((string)Func.GetResource("NewOrderBox.k74", "本方价")).ToString();
                    comboBoxItem_ownPrice.Tag = "599";

                    ToolTip t6 = new ToolTip();
                    t6.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    t6.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                    comboBoxItem_ownPrice.ToolTip = t6;

                    ComboBoxItem comboBoxItem_lastPrice = new ComboBoxItem();
                    comboBoxItem_lastPrice.Content = ((string)Func.GetResource("NewOrderBox.k75", "最新价")).ToString();
                    comboBoxItem_lastPrice.Tag = "699";

                    ToolTip t7 = new ToolTip();
                    t7.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    t7.Content = ((string)Func.GetResource("NewOrderBox.k62", "send to exchange")).ToString();
                    comboBoxItem_lastPrice.ToolTip = t7;

                    ComboBoxItem comboBoxItem_midPrice = new ComboBoxItem();
                    comboBoxItem_midPrice.Content = ((string)Func.GetResource("NewOrderBox.k86", "中间价")).ToString();
                    comboBoxItem_midPrice.Tag = "15";

                    ToolTip t10 = new ToolTip();
                    t10.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                    t10.Content = ((string)Func.GetResource("NewOrderBox.k63", "local wash")).ToString();
                    comboBoxItem_midPrice.ToolTip = t10;

                    xisJoin = true;

                    if (NewOrderBox_Jalrelor != "1" && !m_symbol.Contains("TC.F2."))
                    {
                        combobox_OrderType.Items.Add(comboBoxItem_midPrice);
                        combobox_OrderType.Items.Add(comboBoxItem_opponentPrice);
                        combobox_OrderType.Items.Add(comboBoxItem_ownPrice);
                    }
                    if (!m_symbol.Contains("TC.F2."))
                    {
                        combobox_OrderType.Items.Add(comboBoxItem_lastPrice);
                    }
                }

                // Range market (tag 25) appears only when NewOrderBox_Jalrelor is "1".
                if (NewOrderBox_Jalrelor == "1")
                {
                    // Range market is appended after the derived price items and before the two
                    // local stop types.
                    ComboBoxItem comboBoxItem_rangeMarket = new ComboBoxItem();
                    comboBoxItem_rangeMarket.Content = ((string)Func.GetResource("NewOrderBox.MWP", "範圍市價")).ToString();
                    comboBoxItem_rangeMarket.Tag = "25";
                    combobox_OrderType.Items.Add(comboBoxItem_rangeMarket);
                }



                // Two client-side stop types, tags 300 and 400, are appended last on every call.
                // They reuse the STOP and STPLMT labels of the exchange types, so only the red
                // foreground and the "local wash" tooltip tell them apart.
                ComboBoxItem o1 = new ComboBoxItem();
                o1.Tag = "300";
                o1.Content = ((string)Func.GetResource("NewOrderBox.k06.3", "STOP")).ToString();
                o1.Foreground = Brushes.Red;

                ToolTip t8 = new ToolTip();
                t8.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                t8.Content = ((string)Func.GetResource("NewOrderBox.k63", "local wash")).ToString();
                o1.ToolTip = t8;

                combobox_OrderType.Items.Add(o1);

                ComboBoxItem o2 = new ComboBoxItem();
                o2.Tag = "400";
                o2.Content = ((string)Func.GetResource("NewOrderBox.k06.4", "STPLMT")).ToString();
                o2.Foreground = Brushes.Red;

                ToolTip t9 = new ToolTip();
                t9.Style = Func.GetResource("NewOrderBoxToolTip", null) as Style;
                t9.Content = ((string)Func.GetResource("NewOrderBox.k63", "local wash")).ToString();
                o2.ToolTip = t9;

                combobox_OrderType.Items.Add(o2);




                // Converts the stored preference m_OrderTypeSelect into the tag to preselect.
                // Values not covered keep "2" (LIMIT). For example, a value of 2 with HIT in the
                // matrix gives "10"; without HIT it gives "499".
                string xtag = "2";
                switch (m_OrderTypeSelect)
                {
                    case 0:
                        xtag = "2";
                        break;
                    case 1:
                    // Values 1 and 25 both select own price, as JOIN (tag 11) when the matrix
                    // offers it or as 599 otherwise.
                    case 25://NewOrderBox本方價格
                        if (!dict_orderTypeMatrix.Keys.Contains("JOIN"))
                        {
                            xtag = "599";
                        }
                        else
                        {
                            xtag = "11";
                        }
                        break;
                    case 2:
                        if (!dict_orderTypeMatrix.Keys.Contains("HIT"))
                        {
                            xtag = "499";
                        }
                        else
                        {
                            xtag = "10";
                        }
                        break;
                    case 3:
                        xtag = "699";
                        break;
                }
                // Logs the chosen tag so a wrong default can be traced.
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "[GetOrderTypeMatrix] strtag=" + xtag });

                if (combobox_OrderType.Items.Count > 0)
                {
                    bool xissel = false;
                    // Iterates over a snapshot of the items and selects the first item whose Tag
                    // equals xtag. Every item built above carries a Tag, so the ToString call is
                    // reached only on non-null values.
                    foreach (ComboBoxItem cbItem in combobox_OrderType.Items.Cast<ComboBoxItem>().ToList())
                    {
                        if (cbItem.Tag.ToString() == xtag)
                        {
                            combobox_OrderType.SelectedItem = cbItem;
                            xissel = true;
                            break;
                        }

                    }
                    // Falls back to the first item when the wanted tag was not built. For example,
                    // 699 is missing for a "TC.F2." symbol, or 499 is missing when it was left out
                    // by the NewOrderBox_Jalrelor check.
                    if (xissel == false)
                    {
                        combobox_OrderType.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            // Sits outside the try, so time-in-force handling runs even when the rebuild above
            // failed partway.
            SetOrderTypeAndTimeInForce();
        }

        /// <summary>
        /// 更新帳號Combobox
        /// </summary>
        private void UpdateaccountCombo()
        {
            // Merges every account in MutilControl.dic_BrokerIDAccount2ADIAccount into
            // combobox_account by the tag "BrokerID-Account". Matching items get a refreshed label
            // and missing ones are appended. Items whose account has disappeared are kept.
            try
            {
                // Iterates over a copy of the keys, so the loop does not run directly over the
                // live key collection.
                foreach (string str in MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList())
                {
                    bool exist = false;
                    TCTradeWrapperAPILib.ADIAccount account = MutilControl.dic_BrokerIDAccount2ADIAccount[str];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        // The match uses the account's own BrokerID and Account, not the
                        // dictionary key. Both label branches below build the same text.
                        if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                        {
                            try
                            {
                                Func.SystemLogger(Define.LogStatus.Fatal, this, new string[] { "[ACCOUNT_DATA_TYPE_ACCOUNT] cbItem.Tag.ToString()=" + cbItem.Tag.ToString() });

                                // Puts "/" after each character and then cuts the final one,
                                // turning the type codes into a slash list. For example, "SF"
                                // becomes "S/F/", then "S/F", then "Stock/Future". An empty
                                // AccountType makes Substring throw; the catch logs it and exist
                                // stays false.
                                string toTemp_AccountType = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                                toTemp_AccountType = toTemp_AccountType.Substring(0, toTemp_AccountType.Length - 1);

                                // Each code letter is replaced by its localized name. Letters
                                // other than S, F and O are shown as they are.
                                toTemp_AccountType = toTemp_AccountType.Replace("S", ((string)Func.GetResource("AccountType.S", "Stock")).ToString());
                                toTemp_AccountType = toTemp_AccountType.Replace("F", ((string)Func.GetResource("AccountType.F", "Future")).ToString());
                                toTemp_AccountType = toTemp_AccountType.Replace("O", ((string)Func.GetResource("AccountType.O", "Option")).ToString());

                                //for guestSim
                                if (account.Account.ToUpper() == "GUESTSIM")
                                {
                                    // For the guest simulation account, matched
                                    // case-insensitively, only the text after the last '#' of
                                    // AccountName is shown.
                                    cbItem.Content = account.AccountName.Split('#').Last() + " (" + toTemp_AccountType + ")";
                                }
                                else
                                {
                                    if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                    {
                                        // Accounts starting with "1999_" or "1998_" show their
                                        // full account string.
                                        cbItem.Content = account.Account + " (" + account.AccountName + ") (" + toTemp_AccountType + ")";
                                    }
                                    else
                                    {
                                        // Other accounts drop everything up to and including the
                                        // first "-". For example, "12-3456" shows as "3456 (Name)
                                        // (Stock)". Without a "-", IndexOf returns -1, so
                                        // Substring(0) shows the whole account.
                                        cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + toTemp_AccountType + ")";
                                    }
                                }
                                exist = true;
                            }
                            catch (Exception ee1)
                            {
                                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee1.Message + Environment.NewLine + ee1.StackTrace });
                            }
                        }
                    }
                    // A new item is created when no item matched, and also when updating a matched
                    // item threw before exist was set.
                    if (!exist)
                    {
                        try
                        {
                            Func.SystemLogger(Define.LogStatus.Fatal, this, new string[] { "bexist" });

                            ComboBoxItem cbItem = new ComboBoxItem();
                            cbItem.Tag = account.BrokerID + "-" + account.Account;

                            string toTemp_AccountType = Regex.Replace(account.AccountType, ".{1}", "$0/").Trim();
                            toTemp_AccountType = toTemp_AccountType.Substring(0, toTemp_AccountType.Length - 1);

                            toTemp_AccountType = toTemp_AccountType.Replace("S", ((string)Func.GetResource("AccountType.S", "Stock")).ToString());
                            toTemp_AccountType = toTemp_AccountType.Replace("F", ((string)Func.GetResource("AccountType.F", "Future")).ToString());
                            toTemp_AccountType = toTemp_AccountType.Replace("O", ((string)Func.GetResource("AccountType.O", "Option")).ToString());

                            //for guestSim
                            if (account.Account.ToUpper() == "GUESTSIM")
                            {
                                cbItem.Content = account.AccountName.Split('#').Last() + " (" + toTemp_AccountType + ")";
                            }
                            else
                            {
                                if (account.Account.StartsWith("1999_") || account.Account.StartsWith("1998_"))
                                {
                                    cbItem.Content = account.Account + " (" + account.AccountName + ") (" + toTemp_AccountType + ")";
                                }
                                else
                                {
                                    cbItem.Content = account.Account.Substring(account.Account.IndexOf("-") + 1) + " (" + account.AccountName + ") (" + toTemp_AccountType + ")";
                                }
                            }

                            // Items are appended in key order. A failure while building the label
                            // logs the error and skips this account only.
                            combobox_account.Items.Add(cbItem);
                        }
                        catch (Exception ee1)
                        {
                            Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee1.Message + Environment.NewLine + ee1.StackTrace });
                        }
                    }
                }

                // With no accounts at all, the order's account fields are blanked and each
                // existing item is collapsed. The items themselves stay in the list.
                if (MutilControl.dic_BrokerIDAccount2ADIAccount.Keys.ToList().Count == 0)
                {
                    orderData.Account = "";
                    orderData.BrokerID = "";
                    orderData.AccountName = "";
                    try
                    {
                        foreach (ComboBoxItem i in combobox_account.Items)
                        {
                            i.Visibility = Visibility.Collapsed;
                        }
                    }
                    catch (Exception ee)
                    {
                        Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee.Message + Environment.NewLine + ee.StackTrace });
                    }
                }
                else
                {
                    // With at least one account, the combo box replaces the plain account-name
                    // text box.
                    combobox_account.Visibility = Visibility.Visible;
                    textBox_accountname.Visibility = Visibility.Collapsed;
                }

                // The refresh runs after the merge so the selection sees the final item list. The
                // position quantity is then keyed by the orderData BrokerID and Account.
                UpdateComboboxAccount("onAccountUpdate");
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }
        /// <summary>
        /// Group variant of the account merge. Each key of MutilControl.accountGroupMap is looked
        /// up in dic_BrokerIDAccount2Group, so a key missing there throws. The outer catch logs it
        /// and skips the remaining keys and both refresh calls.
        /// </summary>
        private void UpdateaccountCombo_Group()
        {
            try
            {
                foreach (string str in MutilControl.accountGroupMap.Keys.ToList())
                {
                    bool exist = false;
                    TCTradeWrapperAPILib.ADIAccount account = MutilControl.dic_BrokerIDAccount2Group[str];
                    foreach (ComboBoxItem cbItem in combobox_account.Items)
                    {
                        if (cbItem.Tag.ToString() == account.BrokerID + "-" + account.Account)
                        {
                            // An existing item is relabelled with the plain account string only,
                            // without name or type.
                            cbItem.Content = account.Account;
                            exist = true;
                        }
                    }
                    if (!exist)
                    {
                        ComboBoxItem cbItem = new ComboBoxItem();

                        // A new item shows the Account held in accountGroupMap under
                        // "BrokerID-Account", or the combined key itself when no entry exists
                        // under that exact key.
                        string xkey = account.BrokerID + "-" + account.Account;
                        string xaccount = xkey;
                        if (MutilControl.accountGroupMap.ContainsKey(xkey))
                        {
                            xaccount = MutilControl.accountGroupMap[xkey].Account;
                        }
                        cbItem.Content = xaccount;
                        cbItem.Tag = account.BrokerID + "-" + account.Account;
                        combobox_account.Items.Add(cbItem);
                    }
                }
                // Runs only after all group keys were merged, then refreshes the position quantity
                // for the current orderData account.
                UpdateComboboxAccount("onAccountUpdate(Group)");
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { ee.Message + Environment.NewLine + ee.StackTrace });
            }
        }

        /// <summary>
        /// 雙邊回補 - 持倉數量更新 by 群組
        /// </summary>
        private void UpdateHoldVolume_Group()
        {
            // Recomputes the position quantity for the account currently held in orderData.
            try
            {
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }

            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// 雙邊回補 - 庫存Update by 群組
        /// </summary>
        private void OnStockUpdate_Group()
        {
            // Same refresh as the hold-volume handler, triggered by a stock update instead.
            try
            {
                UpdatePositionQty(orderData.BrokerID + "-" + orderData.Account);
            }

            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// UnSubSymbol
        /// </summary>
        private void UnSubAllSymbol()
        {
            // Drops the quote and Greeks subscriptions for every symbol in m_list_subSymbol, then
            // empties the tracking collections.
            try
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubAll" });

                foreach (string str_quotesymbol in m_list_subSymbol)
                {
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubSymbol:" + str_quotesymbol });
                    Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubGreeks:" + str_quotesymbol });
                    // Both the quote and the Greeks subscription are dropped for each symbol.
                    Quote.UnSubSymbol(QuoteAPI, 1, str_quotesymbol);
                    Quote.UnSubGreeks(QuoteAPI, str_quotesymbol, "");
                }
                // The lists are cleared only after every unsubscribe succeeded. If one throws, the
                // catch leaves both collections as they were.
                m_list_subSymbol.Clear();
                Dic_quotesymbol.Clear();
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new string[] { e.Message + Environment.NewLine + e.StackTrace });
            }
        }

        /// <summary>
        /// UnSubSymbol by symbol
        /// </summary>
        private void UnSubSymbol()
        {
            // Unsubscribes only the symbol currently in orderData, without touching
            // m_list_subSymbol or Dic_quotesymbol. This method has no exception handling of its
            // own.
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubSymbol:" + this.orderData.Symbol });
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubGreeks:" + this.orderData.Symbol });
            Quote.UnSubSymbol(QuoteAPI, 1, this.orderData.Symbol);
            Quote.UnSubGreeks(QuoteAPI, this.orderData.Symbol, "");
        }

        /// <summary>
        /// UnSubSymbol by underlying
        /// </summary>
        private void UnSubUnderlying()
        {
            // Only the quote subscription of symbol_underlying is dropped; no Greeks subscription
            // is removed here.
            Func.SystemLogger(Define.LogStatus.Debug, this, new string[] { "UnSubSymbol Underlying:" + symbol_underlying });
            Quote.UnSubSymbol(QuoteAPI, 1, symbol_underlying);
        }

        #region 流動性 Greeks分頁 顯示/隱藏

        /// <summary>
        /// 流動性 Greeks分頁 顯示
        /// </summary>
        private void OpenL_Greek()
        {
            // Also refreshes the delta text from m_delta each time the panel is shown.
            grid_msg.Visibility = Visibility.Visible;
            stackPanel_msg2.Visibility = Visibility.Visible;
            text_delta.Text = m_delta;
        }


        /// <summary>
        /// 流動性 Greeks分頁 隱藏
        /// </summary>
        private void CloseL_Greek()
        {
            // grid_msg hosts both message panels, so it is collapsed only when the other panel is
            // already hidden.
            if (stackPanel_msg1.Visibility == Visibility.Collapsed)
            {
                grid_msg.Visibility = Visibility.Collapsed;
            }

            stackPanel_msg2.Visibility = Visibility.Collapsed;
            text_delta.Text = m_delta;
        }
        #endregion

        #region TradePreference

        /// <summary>
        /// TradePreference
        /// </summary>
        private void TradePreference()
        {
            // Loads the trade preference for the current symbol and quantity first. The sliced and
            // iceberg settings follow for the orderData account and symbol.
            GetTradePreferenceSetting(this.m_symbol, _qty, true, true);
            SlicedSetting(orderData.BrokerID, orderData.Account, this.m_symbol);
            IcebergSetting(orderData.BrokerID, orderData.Account, this.m_symbol);
        }
        #endregion

        /// <summary>
        /// 根據委託價格類型，更新委託價格顯示內容
        /// </summary>
        private void UpdateOrderprice()
        {
            // Only the protect price, limit, stop and stop-limit types fill a box. Any other
            // OrderType leaves every price box unchanged.
            switch (OrderType)
            {
                case "22"://5LVLMKT
                case "23"://5LVLMTL
                case "10"://HIT
                case "11"://JOIN
                    // m_side 2 takes Bid, 1 takes Ask, and any other value takes TradingPrice.
                    if (m_side == 2)//Bid
                    {
                        textBox_protectPrice.Text = orderData.Bid;

                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_protectPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_protectPrice.Text = orderData.TradingPrice;
                    }

                    // A quote of "0", "-" or empty falls back to ReferencePrice. For example,
                    // m_side 2 with Bid "-" shows ReferencePrice.
                    if (textBox_protectPrice.Text == "0" || textBox_protectPrice.Text == "-" || textBox_protectPrice.Text == "")
                    {
                        textBox_protectPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "2"://LIMIT限價單

                    if (m_side == 2)//Bid
                    {
                        textBox_price.Text = orderData.Bid;

                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_price.Text = orderData.Ask;
                    }
                    else
                    {
                        // Unlike the other types, LIMIT copies TradingPrice only if it parses as a
                        // decimal. Otherwise the box keeps its previous text, which the fallback
                        // check below then tests.
                        decimal TradingPrice;
                        if (decimal.TryParse(orderData.TradingPrice, out TradingPrice))
                        {
                            textBox_price.Text = orderData.TradingPrice;
                        }
                    }

                    if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                    {
                        textBox_price.Text = orderData.ReferencePrice;
                    }
                    break;
                case "3"://STOP

                    if (m_side == 2)//Bid
                    {
                        textBox_stopPrice.Text = orderData.Bid;

                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;

                case "4"://STOP LIMIT

                    if (m_side == 2)//Bid
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                        textBox_limitPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                        textBox_limitPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                        textBox_limitPrice.Text = orderData.TradingPrice;
                    }

                    // Limit and stop are checked separately, so only the box that received an
                    // unusable quote switches to ReferencePrice.
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
            }
        }
        #endregion


        #region Unb 方法
        /// <summary>
        /// 更新Price 0 Or - To 最新價.
        /// </summary>
        private void UpdatePrice_TradeDone()
        {
            // Refreshes the price boxes after a trade for LIMIT, STOP and STOP LIMIT only. The
            // protect-price types handled by UpdateOrderprice are not refreshed here.
            switch (OrderType)
            {
                case "2"://LIMIT限價單
                    // LIMIT is refreshed only while the price field equals "0". Any other value
                    // leaves the box untouched.
                    if (price == "0")
                    {
                        if (m_side == 2)//Bid
                        {
                            textBox_price.Text = orderData.Bid;
                        }
                        else if (m_side == 1)//Ask
                        {
                            textBox_price.Text = orderData.Ask;
                        }
                        else
                        {
                            decimal TradingPrice;
                            if (decimal.TryParse(orderData.TradingPrice, out TradingPrice))
                            {
                                textBox_price.Text = orderData.TradingPrice;
                            }
                        }

                        if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                        {
                            textBox_price.Text = orderData.ReferencePrice;
                        }
                    }
                    break;
                // STOP and STOP LIMIT are refreshed on every call, whatever the price field holds,
                // with the same side and fallback rules as UpdateOrderprice.
                case "3"://STOP
                    if (m_side == 2)//Bid
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
                case "4"://STOP LIMIT
                    if (m_side == 2)//Bid
                    {
                        textBox_stopPrice.Text = orderData.Bid;
                        textBox_limitPrice.Text = orderData.Bid;
                    }
                    else if (m_side == 1)//Ask
                    {
                        textBox_stopPrice.Text = orderData.Ask;
                        textBox_limitPrice.Text = orderData.Ask;
                    }
                    else
                    {
                        textBox_stopPrice.Text = orderData.TradingPrice;
                        textBox_limitPrice.Text = orderData.TradingPrice;
                    }

                    // The limit box is checked before the stop box. Each box falls back to
                    // ReferencePrice on its own.
                    if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                    {
                        textBox_limitPrice.Text = orderData.ReferencePrice;
                    }

                    if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                    {
                        textBox_stopPrice.Text = orderData.ReferencePrice;
                    }
                    break;
            }
        }

        #endregion
    }
}
