/*
 * Builds the strike lists for two option legs from classification data returned by the quote API,
 * keeps leg 2's controls in step with leg 1 according to the selected strategy, and keeps quote
 * subscriptions and the shared price table `dictPrice` matched to the chosen strikes. The
 * selection handlers return early until `m_isInit` is set. Once it is set, they typically
 * resubscribe through DoSubUnSub, save with WriteUserSetting and refresh strategy prices.
 * GetStrategyPrice reads both legs' prices for a strategy row from `dictPrice` and combines them
 * by the row's condition. Trade API callbacks clear or rebuild account data, and DoLoadStrategy
 * collapses queued load requests into a single LoadStrategy call.
 */
#pragma warning disable 1591

using System.Collections.Generic;
using System.Linq;

namespace TWConsecutive {

    public partial class UserControl1 : System.Windows.Controls.UserControl, System.IDisposable {

        /// <summary>
        /// 更新 CallPut1 相關 ComboBox Strike1 資訊。
        /// </summary>
        private void UpdateComboBoxStrike1() {
            // The strike list is cleared before any check. If a check fails, the list stays empty
            // and shows no strikes from the previous call/put selection.
            try {
                cbStrike1.Items.Clear();

                // The selected call/put item's Tag is a comma-separated string.
                // UpdateComboBoxCallPut2 builds its own leg-2 tags as the month tag plus a code,
                // giving five fields.
                if ((cbCallPut1.Items.Count > 0)
                 && (cbCallPut1.SelectedItem != null)
                 && (((System.Windows.Controls.ComboBoxItem)cbCallPut1.SelectedItem).Tag != null)) {
                    string[] items = ((string)((System.Windows.Controls.ComboBoxItem)cbCallPut1.SelectedItem).Tag).Split(',');

                    // At least five fields are needed because items[0] to items[4] form the
                    // classification query, and items[2] is also the key used at the
                    // dict_Calssification lookup below.
                    if (items.Length > 4) {
                        // 查詢分類資訊
                        string[] Classifications = QuoteAPI.GetSymbolClassifications(items[0], items[1], items[2], items[3], items[4]).Split('|');

                        // The reply is a '|'-separated list of entries, each comma-separated with
                        // the symbol first. Only the first entry's symbol is used to look up the
                        // underlying.
                        if ((Classifications != null) && (Classifications.Length > 0)) {
                            string[] elements = Classifications[0].Split(new char[] { ',' });
                            string symbol = elements[0];

                            // 使用第一個符號來源，查詢標的物
                            string strUnderlying = TCoreAPI.Util.GetUnderlying(symbol);

                            if (string.IsNullOrEmpty(strUnderlying) == false) {
                                // An empty underlying leaves m_strUnderlying1 at its previous
                                // value and subscribes nothing. Otherwise the field is set first,
                                // and the subscription runs on a new thread so this handler does
                                // not wait for the quote call or check its result.
                                m_strUnderlying1 = strUnderlying;

                                // 訂閱標的物
                                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, strUnderlying);
                                })).Start();
                            }
                        }

                        // 轉成 Dictionary 排序，以便後面可以依照行使價排序輸出
                        Dictionary<double, System.Windows.Controls.ComboBoxItem> dic = new Dictionary<double, System.Windows.Controls.ComboBoxItem>();

                        // An entry becomes a strike item only if it has at least two comma fields
                        // and its symbol contains six or more dots. Other entries are skipped
                        // silently.
                        for (int i = 0; i < Classifications.Length; i++) {
                            string[] elements = Classifications[i].Split(new char[] { ',' });

                            if (elements.Length > 1) {
                                string symbol = elements[0];
                                string Str = symbol;

                                // The strike text is the seventh dot-separated field and
                                // everything after it. For example, "A.B.C.D.E.F.18000" has six
                                // dots and gives "18000", while "A.B.C.D.E.F.188.5" has seven dots
                                // and gives "188.5".
                                int num = symbol.Count(x => x == '.');

                                if (num >= 6) {
                                    if (num == 6) {
                                        // 若剛好 6 個，取到行使價此元素
                                        Str = symbol.Split('.')[6];
                                    } else {
                                        string[] parts = symbol.Split('.');
                                        Str = parts[6];

                                        for (int j = 7; j < parts.Length; j++) {
                                            // 若超過 6 個，要把行使價以後都抓回來
                                            // 因為要考慮行使價可能是 188.5，所以要用累加法處理
                                            Str += $".{parts[j]}";
                                        }
                                    }

                                    // The item shows the strike text but carries the full symbol
                                    // in its Tag. DoSubUnSub later reads that Tag as the leg's
                                    // symbol.
                                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem() {
                                        Content = Str,
                                        Tag = symbol
                                    };

                                    // Each listed symbol is mapped to the group stored under
                                    // items[2]. A symbol seen again simply gets its mapping
                                    // reassigned.
                                    dict_SymbolToGroup[symbol] = dict_Calssification[items[2]];

                                    // Keying by the parsed strike makes the later ordering
                                    // numeric, so 9500 sorts before 10000, which a text sort would
                                    // reverse. A strike that fails to parse is keyed 0.0, and a
                                    // later item with an equal key replaces the earlier one.
                                    dic[
                                        double.TryParse(Str, out double val) ? val : 0.0
                                    ] = item;
                                }
                            }
                        }

                        // 排序輸出
                        foreach (var key in dic.OrderBy(key => key.Key)) {
                            // Items are added only after every entry has been processed, in
                            // ascending strike order.
                            cbStrike1.Items.Add(key.Value);
                        }
                    }
                }
            } catch (System.Exception ex) {
                // Errors are logged with the error flag and the method name and are not rethrown,
                // so the UI event that triggered the rebuild continues normally.
                WriteLog($"{ex}", true, nameof(UpdateComboBoxStrike1));
            }
        }

        /// <summary>
        /// Handles a change of leg-1 strike: first syncs leg 2 for the current strategy, then
        /// resubscribes, saves settings and reprices.
        /// </summary>
        private void CbStrike1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // Until m_isInit is true, nothing happens here: no syncing, no subscription and no
                // settings write.
                if (!m_isInit) { return; }

                // The strategy is found by casting cbStrategy's SelectedIndex to StrategyTag, so
                // the combo box's item order must match the enum values.
                switch ((StrategyTag)(cbStrategy.SelectedIndex)) {
                    case StrategyTag.Strangle:
                        // Setting a different index on a leg-2 combo box raises that box's
                        // SelectionChanged handler before this method continues.
                        cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;

                        // Both strike lists are built in ascending strike order, so comparing
                        // indexes compares strikes. For example, strike 1 at index 3 and strike 2
                        // at index 5 select condition 0, while equal indexes select 1.
                        if (cbStrike1.SelectedIndex < cbStrike2.SelectedIndex) {
                            cbStrategyCondition.SelectedIndex = 0;
                        } else {
                            cbStrategyCondition.SelectedIndex = 1;
                        }

                        break;
                    case StrategyTag.StraddleOrStrip:
                        if (cbStrike1.SelectedItem != null) {
                            // The legs are matched by displayed strike text, not by index, because
                            // leg 2's list can come from a different month and so hold different
                            // strikes at each position.
                            string strTarget = (cbStrike1.SelectedItem as System.Windows.Controls.ComboBoxItem).Content as string;
                            bool bLock = false;

                            // The first leg-2 item with identical text is selected, and bLock
                            // records that a match was found.
                            for (int i = 0; i < cbStrike2.Items.Count; i++) {
                                string strSrc = (cbStrike2.Items[i] as System.Windows.Controls.ComboBoxItem).Content as string;

                                if (strTarget == strSrc) {
                                    cbStrike2.SelectedIndex = i;
                                    bLock = true;
                                    break;
                                }
                            }

                            // The missing-strike dialog is suppressed while
                            // m_bUpdateStrategyPrice, isStrategyChange or iscbMonthChange is set.
                            // The message joins leg 2's month, a localized resource text and leg
                            // 1's strike.
                            if ((!bLock) && (!m_bUpdateStrategyPrice) && (!isStrategyChange) && (!iscbMonthChange)) {
                                string msg = $"{(cbMonth2.SelectedItem as System.Windows.Controls.ComboBoxItem).Content}" +
                                    $"{I4Framework.Func.GetResource("TWConsecutive.k32", "無此商品")}" +
                                    $"{(cbStrike1.SelectedItem as System.Windows.Controls.ComboBoxItem).Content}";

                                // ShowDialog is modal, so resubscribing, saving and repricing wait
                                // until the dialog is closed.
                                new InfoDialog() {
                                    tbMsg = { Text = msg }
                                }.ShowDialog();
                            }
                        }

                        break;
                    case StrategyTag.CoveredOrCollar:
                    case StrategyTag.Custom: {
                        // CoveredOrCollar and Custom copy leg 1's strike index to leg 2.
                        // Strategies not listed in this switch leave leg 2's strike unchanged.
                        cbStrike2.SelectedIndex = cbStrike1.SelectedIndex;
                    }

                    break;
                }

                // 訂閱價格
                DoSubUnSub();

                // This runs after DoSubUnSub has reset the cached leg prices and picked up the new
                // symbols, so UpdateStrategyPrice next works from the new selection.
                WriteUserSetting();

                // 更新策略單價格
                UpdateStrategyPrice();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbStrike1_SelectionChanged));
            }
        }

        /// <summary>
        /// Also called directly from DoSubUnSub with null arguments. It reads only the combo boxes,
        /// so the null sender and event args are not used.
        /// </summary>
        private void CbBuySell1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // The handler returns when no side is selected for leg 1, in addition to the
                // m_isInit check.
                if ((!m_isInit) || (cbBuySell1.SelectedIndex < 0)) { return; }

                // Strangle and StraddleOrStrip force leg 2 to index 1, CoveredOrCollar and
                // SpreadOrRatioOrSynthetic mirror leg 1, and Custom picks the other index (0 gives
                // 1, anything else gives 0). A resulting change raises
                // CbBuySell2_SelectionChanged, which updates m_nPriceType2.
                switch ((StrategyTag)(cbStrategy.SelectedIndex)) {
                    case StrategyTag.Strangle:
                        cbBuySell2.SelectedIndex = 1;
                        break;
                    case StrategyTag.StraddleOrStrip:
                        cbBuySell2.SelectedIndex = 1;
                        break;
                    case StrategyTag.CoveredOrCollar:
                        cbBuySell2.SelectedIndex = cbBuySell1.SelectedIndex;
                        break;
                    case StrategyTag.SpreadOrRatioOrSynthetic:
                        cbBuySell2.SelectedIndex = cbBuySell1.SelectedIndex;
                        break;
                    case StrategyTag.Custom:
                        if (cbBuySell1.SelectedIndex == 0) {
                            cbBuySell2.SelectedIndex = 1;
                        } else {
                            cbBuySell2.SelectedIndex = 0;
                        }

                        break;
                }

                // setCondition runs only after leg 2's side has been set, so it sees both sides as
                // they now are.
                setCondition();
                WriteUserSetting();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbBuySell1_SelectionChanged));
            }
        }

        private void CbMonth2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if ((!m_isInit) || (cbMonth2.SelectedIndex < 0)) { return; }

                // Rebuilds leg 2's call/put list for the new month, then keeps leg 2 on the same
                // call/put index as leg 1 when the list has items.
                UpdateComboBoxCallPut2();

                if (cbCallPut2.Items.Count > 0) {
                    // If this assignment changes the selection, it raises
                    // CbCallPut2_SelectionChanged, which rebuilds the strike list through
                    // UpdateComboBoxCbStrike(0).
                    cbCallPut2.SelectedIndex = cbCallPut1.SelectedIndex;
                }

                // For StraddleOrStrip, the strike list is also rebuilt directly here.
                if ((StrategyTag)(cbStrategy.SelectedIndex) == StrategyTag.StraddleOrStrip) {
                    UpdateComboBoxCbStrike(0);
                }

                WriteUserSetting();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbMonth2_SelectionChanged));
            }
        }

        /// <summary>
        /// 更新 Month2 相關 ComboBox CallPut2 資訊。
        /// </summary>
        private void UpdateComboBoxCallPut2() {
            try {
                // Cleared first, so when there is no usable month selection the call/put list is
                // left empty.
                cbCallPut2.Items.Clear();

                if ((cbMonth2.Items.Count > 0)
                 && (cbMonth2.SelectedItem != null)
                 && ((cbMonth2.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag != null)) {
                    string strTag = (cbMonth2.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as string;
                    string[] items = strTag.Split(',');

                    // Four month-tag fields are needed; the query passes them with an empty fifth
                    // argument to list the categories under that month.
                    if (items.Length > 3) {
                        foreach (string classification in QuoteAPI.GetSymbolClassifications(items[0], items[1], items[2], items[3], "").Split('|')) {
                            string[] elements = classification.Split(',');

                            if (elements.Length > 1) {
                                // The first field of each entry is a code and the second is the
                                // display text. Entries with fewer than two fields are skipped.
                                string code = elements[0];
                                string description = elements[1];

                                // The new Tag appends the code to the month tag, so "a,b,c,d" with
                                // code "e" becomes "a,b,c,d,e". UpdateComboBoxStrike2 then uses
                                // those five fields as its query.
                                System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem() {
                                    Content = description,
                                    Tag = strTag + "," + code
                                };

                                cbCallPut2.Items.Add(item);
                            }
                        }
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(UpdateComboBoxCallPut2));
            }
        }

        private void CbCallPut2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if (!m_isInit) { return; }

                // Any leg-2 call/put change rebuilds the strikes with argument 0 before saving the
                // settings.
                UpdateComboBoxCbStrike(0);
                WriteUserSetting();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbCallPut2_SelectionChanged));
            }
        }

        /// <summary>
        /// 更新 CallPut2 相關 ComboBox Strike2 資訊。
        /// </summary>
        private void UpdateComboBoxStrike2() {
            try {
                // Works like UpdateComboBoxStrike1 for leg 2, but stores the underlying in
                // m_strUnderlying2 and does not update dict_SymbolToGroup.
                cbStrike2.Items.Clear();

                if ((cbCallPut2.Items.Count > 0)
                 && (cbCallPut2.SelectedItem != null)
                 && (((System.Windows.Controls.ComboBoxItem)cbCallPut2.SelectedItem).Tag != null)) {
                    string[] items = ((string)((System.Windows.Controls.ComboBoxItem)cbCallPut2.SelectedItem).Tag).Split(',');

                    if (items.Length > 2) {
                        // 查詢分類資訊
                        string[] Classifications = QuoteAPI.GetSymbolClassifications(items[0], items[1], items[2], items[3], items[4]).Split('|');

                        if (Classifications.Length > 0) {
                            // The underlying is looked up only from the first entry's symbol.
                            string symbol = Classifications[0].Split(',')[0];

                            // 使用第一個符號來源，查詢標的物
                            string strUnderlying = TCoreAPI.Util.GetUnderlying(symbol);

                            // An empty underlying keeps the previous m_strUnderlying2. Otherwise
                            // the underlying is subscribed on a separate thread.
                            if (string.IsNullOrEmpty(strUnderlying) == false) {
                                m_strUnderlying2 = strUnderlying;

                                // 訂閱標的物
                                new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                                    TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, strUnderlying);
                                })).Start();
                            }
                        }

                        // 轉成 Dictionary 排序，以便後面可以依照行使價排序輸出
                        Dictionary<double, System.Windows.Controls.ComboBoxItem> dic = new Dictionary<double, System.Windows.Controls.ComboBoxItem>();

                        for (int i = 0; i < Classifications.Length; i++) {
                            string[] elements = Classifications[i].Split(',');

                            if (elements.Length > 1) {
                                string symbol = elements[0];
                                string Str = symbol;

                                int num = symbol.Count(x => x == '.');

                                // A single split covers both the six-dot and the longer case:
                                // parts[6] plus any later parts joined back with dots, so a strike
                                // like 188.5 survives.
                                if (num >= 6) {
                                    string[] parts = symbol.Split('.');
                                    Str = parts[6];

                                    // 行使價以後的部分都要接回來
                                    for (int j = 7; j < parts.Length; j++) {
                                        Str += $".{parts[j]}";
                                    }

                                    System.Windows.Controls.ComboBoxItem item = new System.Windows.Controls.ComboBoxItem() {
                                        Content = Str,
                                        Tag = symbol
                                    };

                                    // Items are keyed by numeric strike for sorting, and an
                                    // unparsable strike is keyed 0.0. An equal key overwrites the
                                    // earlier item.
                                    dic[
                                        double.TryParse(Str, out double val) ? val : 0.0
                                    ] = item;
                                }
                            }
                        }

                        // 排序輸出
                        foreach (var key in dic.OrderBy(key => key.Key)) {
                            cbStrike2.Items.Add(key.Value);
                        }
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(UpdateComboBoxStrike2));
            }
        }

        /// <summary>
        /// Unlike leg 1, a leg-2 strike change does no strategy syncing; it only resubscribes,
        /// saves and reprices.
        /// </summary>
        private void CbStrike2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if (!m_isInit) { return; }

                // 訂閱價格
                DoSubUnSub();

                WriteUserSetting();

                // 更新策略單價格
                UpdateStrategyPrice();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbStrike2_SelectionChanged));
            }
        }

        private void CbBuySell2_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // Also called directly from DoSubUnSub with null arguments. An unselected side
                // leaves m_nPriceType2 untouched.
                if ((!m_isInit) || (cbBuySell2.SelectedIndex < 0)) { return; }

                // 價格類型：1 為買價，2 為賣價
                if (cbBuySell2.SelectedIndex == 0) {
                    // Side index 0 selects price type 2 and index 1 selects price type 1. Any
                    // other index leaves the previous type in place.
                    m_nPriceType2 = 2;
                } else if (cbBuySell2.SelectedIndex == 1) {
                    m_nPriceType2 = 1;
                }

                // setCondition and WriteUserSetting run after m_nPriceType2 is updated, so they
                // use the new price type.
                setCondition();
                WriteUserSetting();
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(CbBuySell2_SelectionChanged));
            }
        }

        /// <summary>
        /// 訂閱商品報價。
        /// </summary>
        private void DoSubSymbol(string strSymbol) {
            try {
                if (QuoteAPI != null) {
                    // The check and the insert happen together under the dictPrice lock, so
                    // concurrent calls for one symbol start only one subscription.
                    lock (dictPrice) {
                        if (!dictPrice.ContainsKey(strSymbol)) {
                            // The subscription thread is started and the placeholder priceData is
                            // stored at once, without waiting for the subscription result. The
                            // entry exists before any quote has arrived.
                            new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                                SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 即時訂閱 {strSymbol}" });
                                string strResult = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, strSymbol);
                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"Sub result : {strResult}" });
                            })).Start();

                            dictPrice[strSymbol] = new priceData();
                        }
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(DoSubSymbol));
            }
        }

        /// <summary>
        /// 取消訂閱商品報價。
        /// </summary>
        private void DoUnSubSymbol(string strSymbol) {
            try {
                if (QuoteAPI != null) {
                    // The unsubscribe runs on a new thread, and the symbol's dictPrice entry is
                    // removed immediately whether or not it existed.
                    lock (dictPrice) {
                        new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                            SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 取消即時訂閱 {strSymbol}" });
                            string strResult = TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, strSymbol);
                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"UnSub result : {strResult}" });
                        })).Start();

                        // After removal, GetStrategyPrice lookups for this symbol fail with a
                        // missing key and take its error path.
                        dictPrice.TryRemove(strSymbol, out priceData removed);
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(DoUnSubSymbol));
            }
        }

        /// <summary>
        /// 計算策略單價格；價格類型：0 為成交價，1 為買價，2 為賣價。
        /// </summary>
        private string GetStrategyPrice(ConditionRowData item) {
            try {
                // long.MinValue marks a missing price, the same marker DoSubUnSub uses for its
                // cached leg prices. A price type outside 0 to 2 leaves the marker in place.
                long lPrice1 = long.MinValue;

                // The dictPrice indexer throws for a symbol that is not present. That reaches the
                // catch, so a null result means an error, while an empty string means a leg has no
                // price.
                switch (item.priceType1) {
                    case 0:
                        lPrice1 = dictPrice[item.SymbolID1].LastPrice;
                        break;
                    case 1:
                        lPrice1 = dictPrice[item.SymbolID1].BidPrice;
                        break;
                    case 2:
                        lPrice1 = dictPrice[item.SymbolID1].AskPrice;
                        break;
                }

                long lPrice2 = long.MinValue;

                switch (item.priceType2) {
                    case 0:
                        lPrice2 = dictPrice[item.SymbolID2].LastPrice;
                        break;
                    case 1:
                        lPrice2 = dictPrice[item.SymbolID2].BidPrice;
                        break;
                    case 2:
                        lPrice2 = dictPrice[item.SymbolID2].AskPrice;
                        break;
                }

                // An empty string is returned when either leg lacks a price, including when a
                // stored price itself equals long.MinValue.
                if ((lPrice1 == long.MinValue) || (lPrice2 == long.MinValue)) {
                    return "";
                }

                string strPrice = null;

                // Condition 0 is leg 1 minus leg 2, condition 1 is leg 2 minus leg 1, and
                // condition 2 is their sum. For example, 1500 and 900 give 600, -600 and 2400 in
                // raw units. The result is formatted with the row's leg 1 symbol. Any other condition
                // leaves the price null.
                switch (item.PriceCondition) {
                    case 0:
                        strPrice = TCoreAPI.Util.ConvertToDisplay(item.SymbolID1, lPrice1 - lPrice2);
                        break;
                    case 1:
                        strPrice = TCoreAPI.Util.ConvertToDisplay(item.SymbolID1, lPrice2 - lPrice1);
                        break;
                    case 2:
                        strPrice = TCoreAPI.Util.ConvertToDisplay(item.SymbolID1, lPrice1 + lPrice2);
                        break;
                }

                // The log line records both raw leg prices and the formatted result, so unusual
                // strategy prices can be traced back to their inputs.
                string strLog = string.Format("[{0}] Symbol1 : {1}, Symbol2 : {2}, PriceType1 : {3}, PriceType2 : {4}, PriceCondition : {5}, Price1 : {6}, Price2 : {7}, StrategyPrice : {8}",
                    item.UserKey1, item.SymbolID1, item.SymbolID2, item.priceType1, item.priceType2, item.PriceCondition, lPrice1, lPrice2, strPrice);

                // The first price seen for a UserKey1 is always stored and logged.
                if (!m_dicUserKeyStrategyPrice.ContainsKey(item.UserKey1)) {
                    m_dicUserKeyStrategyPrice[item.UserKey1] = strPrice;
                    WriteLog(strLog, false, nameof(GetStrategyPrice));
                } else {
                    // Later prices are logged only when a leg price is zero or the sign changes.
                    // For example, a last value of "-5" and a new value of "3" differ in their
                    // leading '-', so the update is logged.
                    string strLastPrice = m_dicUserKeyStrategyPrice[item.UserKey1];

                    // 價格為 0 或正負號改變時記錄
                    if ((lPrice1 == 0L)
                     || (lPrice2 == 0L)
                     || (strLastPrice.StartsWith("-") != strPrice.StartsWith("-"))) {
                        WriteLog(strLog, false, nameof(GetStrategyPrice));
                    }

                    // The stored price is updated on every call whether or not it was logged, so
                    // the sign check always compares against the latest value.
                    m_dicUserKeyStrategyPrice[item.UserKey1] = strPrice;
                }

                return strPrice;
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(GetStrategyPrice));
            }

            // Reached only through the catch, so callers receive null after an error.
            return null;
        }

        /// <summary>
        /// 依照目前選取的行使價，重新訂閱兩隻腳的報價。
        /// </summary>
        private void DoSubUnSub() {
            // Dispatcher.Invoke runs the body synchronously on the UI thread because it reads the
            // strike combo boxes. A caller on another thread blocks until the body finishes.
            System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() => {
                try {
                    if (QuoteAPI != null) {
                        // 取消舊的第一隻腳
                        if ((!string.IsNullOrWhiteSpace(m_symbol1)) && (!list_strategy_symbol.Contains(m_symbol1))) {
                            SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 取消即時訂閱 {m_symbol1}" });
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol1);
                        }

                        // The cached prices are reset and the symbol is cleared before the new
                        // selection is read. Without a new subscription or shared price, the leg
                        // keeps no quote from the previous symbol.
                        m_lLastPrice1 = long.MinValue;
                        m_lBidPrice1 = long.MinValue;
                        m_lAskPrice1 = long.MinValue;
                        m_symbol1 = "";

                        // The new symbol comes from the strike item's Tag. With no selection or no
                        // Tag, m_symbol1 stays empty and nothing is subscribed.
                        if ((cbStrike1.SelectedItem != null) && ((cbStrike1.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag != null)) {
                            m_symbol1 = (cbStrike1.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as string;
                        }

                        // Calling the handler directly reapplies leg 2's side sync, setCondition
                        // and the settings write for the new symbol.
                        CbBuySell1_SelectionChanged(null, null);

                        // 取消舊的第二隻腳
                        if ((!string.IsNullOrWhiteSpace(m_symbol2)) && (!list_strategy_symbol.Contains(m_symbol2))) {
                            SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 取消即時訂閱 {m_symbol2}" });
                            TCoreAPI.Quote.UnSubSymbol(QuoteAPI, 1, m_symbol2);
                        }

                        m_lLastPrice2 = long.MinValue;
                        m_lBidPrice2 = long.MinValue;
                        m_lAskPrice2 = long.MinValue;
                        m_symbol2 = "";

                        // Leg 2 follows the same steps as leg 1. Both old legs are unsubscribed
                        // before either new leg is subscribed, so a symbol kept on either leg is
                        // unsubscribed and then subscribed again.
                        if ((cbStrike2.SelectedItem != null) && ((cbStrike2.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag != null)) {
                            m_symbol2 = (cbStrike2.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as string;
                        }

                        // Reapplies the leg-2 price type and condition through the same handler
                        // that a user change would run.
                        CbBuySell2_SelectionChanged(null, null);

                        // 訂閱新的第一隻腳，已由策略單訂閱者直接取用現有報價
                        if (!string.IsNullOrWhiteSpace(m_symbol1)) {
                            if (!list_strategy_symbol.Contains(m_symbol1)) {
                                SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 即時訂閱 {m_symbol1}" });
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, m_symbol1);
                            } else {
                                // The empty catch means a failed read of the shared prices leaves
                                // them at long.MinValue instead of stopping the rest of the
                                // method.
                                try {
                                    if (dictPrice.ContainsKey(m_symbol1)) {
                                        m_lLastPrice1 = dictPrice[m_symbol1].LastPrice;
                                        m_lBidPrice1 = dictPrice[m_symbol1].BidPrice;
                                        m_lAskPrice1 = dictPrice[m_symbol1].AskPrice;
                                    }
                                } catch {
                                }
                            }
                        }

                        // 訂閱新的第二隻腳，已由策略單訂閱者直接取用現有報價
                        if (!string.IsNullOrWhiteSpace(m_symbol2)) {
                            if (!list_strategy_symbol.Contains(m_symbol2)) {
                                SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { $"[DoSubUnSub] 即時訂閱 {m_symbol2}" });
                                TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, m_symbol2);
                            } else {
                                // Reading leg 2's shared prices is guarded the same way; a failure
                                // leaves this leg priced as missing.
                                try {
                                    if (dictPrice.ContainsKey(m_symbol2)) {
                                        m_lLastPrice2 = dictPrice[m_symbol2].LastPrice;
                                        m_lBidPrice2 = dictPrice[m_symbol2].BidPrice;
                                        m_lAskPrice2 = dictPrice[m_symbol2].AskPrice;
                                    }
                                } catch {
                                }
                            }
                        }
                    }
                } catch (System.Exception ex) {
                    WriteLog($"{ex}", true, nameof(DoSubUnSub));
                }
            }));
        }

        private void TradeAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString) {
            try {
                // Only MsgType 2 is handled: code 0 logs a disconnect and clears the account data,
                // code 1 only logs. Other types and codes are ignored.
                if (MsgType == 2) {
                    if (MsgCode == 0) {
                        SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[TradeAPI_OnCommandMsg] TCore Disconnected" });

                        // 斷線時清除帳號資訊
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(() => {
                            try {
                                selectedAccount = null;
                                dict_AcctData.Clear();
                            } catch (System.Exception ex) {
                                SystemLogger(I4Framework.Define.LogStatus.Error, this, new string[] { ex.Message + System.Environment.NewLine + ex.StackTrace });
                            }
                        }));
                    } else if (MsgCode == 1) {
                        SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[TradeAPI_OnCommandMsg] Connected" });
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(TradeAPI_OnCommandMsg));
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount) {
            // The work runs on a new thread so the callback returns at once, and only dataType 1
            // is processed.
            new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                try {
                    if (dataType == 1) {
                        SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[TradeAPI_OnAccountUpdate] ....................ACCOUNT_DATA_TYPE_ACCOUNT itemCount=" + itemCount.ToString() + " AccMask=" + AccMask });

                        if (itemCount > 0) {
                            // The lists are cleared and refilled while listUpdateAcct is locked,
                            // so other code locking that list sees either the old set or the full
                            // new set.
                            lock (listUpdateAcct) {
                                listUpdateAcct.Clear();
                                dict_AcctData.Clear();

                                for (int i = 0; i < itemCount; i++) {
                                    TCTradeWrapperAPILib.ADIAccount account = new TCTradeWrapperAPILib.ADIAccount();

                                    // An account whose data fetch does not return 1 is skipped and
                                    // is not added to either collection.
                                    if (TradeAPI.GetAccountData(dataType, i, "", account) != 1) { continue; }

                                    // 特定系統只顯示符合協議的帳號
                                    if ((m_strTCSystemName == "CYVEMEX") || (m_strTCSystemName == "CATHAYUAT")) {
                                        if (account.GetStringItem("Agreements") != "CLIENT_SMO") { continue; }
                                    }

                                    // 需簽署文件且未啟用觸價單的帳號不顯示
                                    if ((account.GetStringItem("AccNeedCheckSignDoc") == "Y") && (account.GetStringItem("AccEnableTouchOrder") != "Y")) { continue; }

                                    string strAccount = "";

                                    // When IsEnableAccountOBType is set, Region "2", "4" or "6"
                                    // chooses a label prefix. Any other region, or the flag being
                                    // off, gives no prefix; for example, Region "4" gives
                                    // m_sOBText followed by the account and its name in
                                    // parentheses.
                                    if (IsEnableAccountOBType) {
                                        switch (account.GetStringItem("Region")) {
                                            case "2":
                                                strAccount = m_sInnerText;
                                                break;
                                            case "4":
                                                strAccount = m_sOBText;
                                                break;
                                            case "6":
                                                strAccount = m_sBothText;
                                                break;
                                        }
                                    }

                                    strAccount = strAccount + account.Account + "(" + account.AccountName + ")";
                                    listUpdateAcct.Add(strAccount);

                                    // The key is BrokerID and Account joined by '-'. A repeated
                                    // key replaces the earlier account object, while the display
                                    // list still gains another line.
                                    string strKey = account.BrokerID + "-" + account.Account;
                                    dict_AcctData[strKey] = account;

                                    // selectedAccount is reassigned only when an account's key
                                    // equals m_strSelectedAccMask. If none match, it keeps
                                    // whatever it held before.
                                    if ((!string.IsNullOrEmpty(m_strSelectedAccMask)) && m_strSelectedAccMask.Equals(strKey)) {
                                        selectedAccount = account;
                                    }

                                    SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[TradeAPI_OnAccountUpdate] account = " + account.Account });
                                }
                            }
                        } else {
                            // A zero or negative item count clears both collections and logs the
                            // count.
                            listUpdateAcct.Clear();
                            dict_AcctData.Clear();
                            SystemLogger(I4Framework.Define.LogStatus.Info, this, new string[] { "[TradeAPI_OnAccountUpdate] account count = " + itemCount.ToString() });
                        }
                    }
                } catch (System.Exception ex) {
                    WriteLog($"{ex}", true, nameof(TradeAPI_OnAccountUpdate));
                }
            })).Start();
        }

        public void DoLoadStrategy(object state) {
            try {
                // Waits 100 ms before checking, then drains every queued request, so all requests
                // queued by then produce a single LoadStrategy call.
                System.Threading.Thread.Sleep(100);

                if (LoadStrategyQueue.Count > 0) {
                    // 清空佇列，只需載入一次
                    while (LoadStrategyQueue.TryDequeue(out string request)) {
                    }

                    // LoadStrategy runs while ConditionList1 is locked, so other code locking that
                    // list waits until loading finishes.
                    lock (ConditionList1) {
                        LoadStrategy();
                    }
                }
            } catch (System.Exception ex) {
                WriteLog($"{ex}", true, nameof(DoLoadStrategy));
            }
        }
    }
}

#pragma warning restore 1591
