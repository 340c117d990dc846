/*
 * Opens order dialogs that close the current account's position, and turns framework messages into
 * symbol changes, account changes, button labels, hotkeys and visibility changes for one order
 * widget. Symbol changes from several sources are filtered, pushed onto m_stackChangeSymbol, and
 * handed to m_timerChangeSymbol. Account messages are resolved against accountMap on the
 * dispatcher before ChangeAccount is called. DockTrader_Visible and DockTrader_Invisible messages
 * keep dictVisibleLayout up to date and queue "Visible" or "InVisible" into
 * WidgetVisibleStatusQueue, starting or resuming widget_VisibleStatus. doStatus drains that queue
 * and calls Widget_Visible or Widget_InVisible only when the latest status, m_bVisibleStatus and
 * dictVisibleLayout all agree. The layout name in m_sMyLayoutName is the filter for most of these
 * messages, and it is filled from the visual tree or from a DockTrader_SetLayoutName reply.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using I4Framework;
using ProductSelector2;
using BraroVan;
using System.Windows.Threading;
using TWFlashOrderStop;

namespace TWFlashOrder
{
    public partial class OrderBox : UserControl, IDisposable
    {
        /// <summary>
        /// Visibility messages are queued only while this is true.
        /// </summary>
        bool isLoaded2 = false;
        /// <summary>
        /// Set by DockTrader_PopupLayoutBegin and cleared by DockTrader_PopupLayoutEnd, but only
        /// when the message names this widget's layout.
        /// </summary>
        bool IsPopup = false;
        /// <summary>
        /// Set to true when DockTrader_LayoutChanging arrives.
        /// </summary>
        bool IsDockLayoutChanging = false;
        public ProductSelector2.MainWindow productSelectorWin;       
        /// <summary>
        /// When true, every incoming symbol-change message (I4_ChangeSymbol, DockTrader_LastSymbol,
        /// ChangeSymbol_Flash) is ignored, so the widget keeps its current symbol.
        /// </summary>
        public bool isLocked = false;
        /// <summary>
        /// Until this is true, doStatus does no work and only resumes widget_VisibleStatus.
        /// </summary>
        private bool m_bIsLoadedOver = false;

        /// <summary>
        /// When true, DockTrader_SelectedAccount and DockTrader_ChangeAccount are ignored, so the
        /// account cannot be switched from outside.
        /// </summary>
        public bool isLockedAcc = false;

        /// <summary>
        /// Holds the layout name from the most recent DockTrader_Visible message, whether or not it
        /// matches this widget's layout.
        /// </summary>
        private string m_strVisibleLayout;

        /// <summary>
        /// Created on the first visibility message that matches this widget's layout; later
        /// messages call Resume on the same instance.
        /// </summary>
        private Widget_VisibleStatus widget_VisibleStatus;
        /// <summary>
        /// Opens up to two order dialogs that close the current symbol's position in the selected
        /// account. The position is found in positionbyAccount under the key "BrokerID-Account",
        /// then under strSymbol. Longs open with side 2 and shorts with side 1. An account holding
        /// both long and short quantities gets both dialogs, one after the other.
        /// </summary>
        private void PositionButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int shortqty = 0;
                int longqty = 0;
                PositionShow temp = new PositionShow();
                // If either the account key or the symbol is missing, both quantities stay 0 and
                // no dialog opens; only a debug line is logged.
                if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) && positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                {
                    PositionShow temp2 = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                    // The quantities go through ToString and TryParse, so a value that does not
                    // parse as an int leaves the local at 0 and that side is skipped.
                    int.TryParse(temp2.LongQty.ToString(), out longqty);
                    int.TryParse(temp2.ShortQty.ToString(), out shortqty);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "沒有持倉");
                }

                // ShortQty is held as a negative number, so the sign is flipped. For example, -3
                // becomes 3 and opens a 3-lot dialog for side 1. A short quantity stored as
                // positive would become negative here and be skipped.
                shortqty = shortqty * -1;

                // Example: LongQty 5 opens a 5-lot dialog with side 2, order type 99 and price
                // "0", for the account string "BrokerID-Account".
                if (longqty > 0)
                {                    
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "longqty");
                    MainOrderBoxControl.ShowOrderBox(99, strSymbol, TCoreAPI.Util.GetSymbolName(strSymbol), longqty, 2, "0", SelectedAccount.BrokerID + "-" + SelectedAccount.Account);
                }

                if (shortqty > 0)
                {                   
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "shortqty");
                    MainOrderBoxControl.ShowOrderBox(99, strSymbol, TCoreAPI.Util.GetSymbolName(strSymbol), shortqty, 1, "0", SelectedAccount.BrokerID + "-" + SelectedAccount.Account);
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as SelectedAccount being null, is logged and no dialog is
                // shown.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same as PositionButton1_Click, but only for the short side (side 1, a buy).
        /// </summary>
        private void PositionButton2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int shortqty = 0;
                PositionShow temp = new PositionShow();
                // An account or symbol missing from positionbyAccount leaves shortqty at 0, so
                // nothing opens.
                if (positionbyAccount.ContainsKey(SelectedAccount.BrokerID + "-" + SelectedAccount.Account) && positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account].ContainsKey(strSymbol))
                {
                    PositionShow temp2 = positionbyAccount[SelectedAccount.BrokerID + "-" + SelectedAccount.Account][strSymbol];
                    int.TryParse(temp2.ShortQty.ToString(), out shortqty);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "沒有持倉");
                }

                // Example: ShortQty -2 becomes 2, and a 2-lot dialog opens. A zero or positive
                // ShortQty ends up at 0 or below, and no dialog opens.
                shortqty = shortqty * -1;

                if (shortqty > 0)
                {                   
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "shortqty");
                    MainOrderBoxControl.ShowOrderBox(99, strSymbol, TCoreAPI.Util.GetSymbolName(strSymbol), shortqty, 1, "0", SelectedAccount.BrokerID + "-" + SelectedAccount.Account);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the dock host to open its symbol finder. The chosen symbol returns as a
        /// DockTrader_OpenFindSymbolResult message, which OnFrameworkMessageEx accepts only when
        /// the message carries this control's hash code.
        /// </summary>
        private void btnSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_OpenFindSymbol");
        }

        /// <summary>
        /// Shows a modal ProductSelector2 window and queues the chosen symbol. The window is reused
        /// while it is still loaded and rebuilt once it has been closed.
        /// </summary>
        private void btnSearch_MouseDown_old(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (productSelectorWin == null || !productSelectorWin.IsLoaded)
                {
                    productSelectorWin = new ProductSelector2.MainWindow(true);
                    productSelectorWin.Icon = Prop.MainWindow.Icon;
                }

                // Product classes to skip are read from a resource, with a built-in default list
                // if the resource is absent.
                string ignoreClassify = Func.GetResource("TWFlashOrder.IgnoreClassify", "TWF(F2),StockFutures(F2)").ToString();
                productSelectorWin.m_classify = ignoreClassify;

                Window win = Window.GetWindow(this);
                productSelectorWin.Owner = win;
                productSelectorWin.isOK = false;
                productSelectorWin.m_dlgType = 0;
                productSelectorWin.Title = Func.GetResource("TWWatchList.k61", null).ToString();
                // Before the first layout pass ActualWidth is 0, so the dialog is placed as if it
                // were 300 by 300. Example: an 800-wide owner at Left 100 gives Left = 400 + 100 -
                // 150 = 350.
                if (productSelectorWin.ActualWidth < float.Epsilon)
                {
                    productSelectorWin.Left = (win.Width / 2) + win.Left - (150);
                    productSelectorWin.Top = (win.Height / 2) + win.Top - (150);
                }
                else
                {
                    productSelectorWin.Left = (win.Width / 2) + win.Left - (productSelectorWin.ActualWidth / 2);
                    productSelectorWin.Top = (win.Height / 2) + win.Top - (productSelectorWin.ActualHeight / 2);
                }

                // ShowDialog blocks until the selector closes, so isOK and m_symbol are read only
                // after the user has finished.
                productSelectorWin.ShowDialog();

                if (productSelectorWin.isOK)
                {
                    string symbol = productSelectorWin.m_symbol;

                    // An empty symbol, or one containing '^', is dropped, and no symbol change is
                    // queued.
                    if (symbol == "" || symbol.Contains("^"))
                    {
                        return;
                    }

                    m_stackChangeSymbol.Push(symbol);

                    // The timer is started only when it is idle; a running timer shares the
                    // pending stack with the push just made.
                    if (!m_timerChangeSymbol.IsEnabled)
                        m_timerChangeSymbol.Start();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the quote area. The button glyph is the state: "▲" means the area is shown, so a
        /// click collapses it and shows "▼", and a second click reverses that.
        /// </summary>
        private void BtnShowQuote_Click(object sender, RoutedEventArgs e)
        {
            if (btnShowQuote.Content as string == "▲")
            {
                btnShowQuote.Content = "▼";
                borderQuoteArea.Visibility = Visibility.Collapsed;
                // Rows 1 and 2 are resized only when the grid has at least three rows, which keeps
                // the indexes valid; with fewer rows only the border's visibility changes.
                if (AccountGrid.RowDefinitions.Count > 2)
                {
                    AccountGrid.RowDefinitions[1].Height = new GridLength(0);
                    AccountGrid.RowDefinitions[2].Height = new GridLength(0);
                }
            }
            else
            {
                btnShowQuote.Content = "▲";
                borderQuoteArea.Visibility = Visibility.Visible;
                if (AccountGrid.RowDefinitions.Count > 2)
                {
                    AccountGrid.RowDefinitions[1].Height = System.Windows.GridLength.Auto;
                    AccountGrid.RowDefinitions[2].Height = System.Windows.GridLength.Auto;
                }
            }

            // The new state is saved before the layout is recalculated, so a saved setting
            // reflects the toggle even if the size handler throws.
            WriteUserSetting();
            //處理內部結構，讓下一單，transferpanel不跑掉
            UserControl_SizeChanged(null, null);
        }

        /// <summary>
        /// Selects all the text in the AutoCompleteBox's inner TextBox, named "Text", when the box
        /// gets focus, so typing replaces the current contract instead of appending to it.
        /// </summary>
        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                AutoCompleteBox b = sender as AutoCompleteBox;
                if (b != null)
                {
                    // The inner TextBox exists only after the template has been applied; if it is
                    // not found, focus is taken without selecting anything.
                    TextBox txt = FindVisualChildNamed<TextBox>(b, "Text");
                    if (txt != null)
                    {
                        txt.SelectAll();
                    }
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Routes a framework message by its Group string. Each branch either queues a symbol
        /// change, dispatches an account change, updates settings, or tracks the layout name and
        /// visibility. Groups with no matching case are ignored.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, Object MsgData, Object Group)
        {
            string group2 = Group as string;

            // I4_ChangeSymbol is accepted only when the DataObject's StrParam equals this widget's
            // layout name, so only widgets in the sending layout follow the symbol.
            if (group2 == "I4_ChangeSymbol")
            {
                try
                {
                    if (isLocked || MsgData == null)
                        return;

                    // A payload that is not a DataObject makes obj null; the resulting exception
                    // is caught and logged, and nothing changes.
                    TCoreAPI.DataObject obj = MsgData as TCoreAPI.DataObject;
                    if (obj.StrParam != m_sMyLayoutName)
                        return;

                    string symbol = obj.Symbol;

                    // The symbol is rejected if it is empty, is already the current strSymbol, or
                    // contains '^' or a newline.
                    if (symbol == "" || symbol == strSymbol || symbol.Contains("^") || symbol.Contains("\n"))
                    {
                        return;
                    }
                    // Pending symbols are stacked, and the timer is started only if idle, so a
                    // burst of messages does not restart it repeatedly.
                    m_stackChangeSymbol.Push(symbol);
                    if (!m_timerChangeSymbol.IsEnabled)
                        m_timerChangeSymbol.Start();
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            else {
                switch (group2)
                {
                    // The payload is comma-separated: field 0 is the symbol and field 2 is the
                    // requesting control's hash code. Example: "ABC,x,5124" is taken only by the
                    // instance whose GetHashCode() is 5124.
                    case "DockTrader_OpenFindSymbolResult":
                        if (MsgData != null && MsgData is string)
                        {
                            var dockTrader_OpenFindSymbolResult_Array = (MsgData as string).Split(',');

                            // At least three fields are needed before field 2 can be read; shorter
                            // payloads are ignored.
                            if (dockTrader_OpenFindSymbolResult_Array.Length > 2)
                            {
                                if (dockTrader_OpenFindSymbolResult_Array[2] == this.GetHashCode().ToString())
                                {
                                    string symbol_DockTrader_OpenFindSymbolResult = dockTrader_OpenFindSymbolResult_Array[0];

                                    // Unlike I4_ChangeSymbol, there is no check against strSymbol
                                    // here, so choosing the current symbol still queues a change.
                                    if (symbol_DockTrader_OpenFindSymbolResult == "" || symbol_DockTrader_OpenFindSymbolResult.Contains("^") || symbol_DockTrader_OpenFindSymbolResult.Contains("\n"))
                                    {
                                        return;
                                    }

                                    m_stackChangeSymbol.Push(symbol_DockTrader_OpenFindSymbolResult);

                                    if (!m_timerChangeSymbol.IsEnabled)
                                        m_timerChangeSymbol.Start();
                                }
                            }
                        }
                        break;
                    case "DockTrader_LastSymbol":
                        try
                        {
                            // The subscription is dropped before the lock and null checks, so this
                            // message is handled at most once after registration, even when it is
                            // then ignored.
                            Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                            if (isLocked || MsgData == null)
                                return;
                            // A payload that is not a DataObject throws here; the exception is
                            // caught and logged.
                            string symbol = (MsgData as TCoreAPI.DataObject).Symbol;
                            if (symbol == "" || symbol.Contains("^") || symbol.Contains("\n"))
                            {
                                return;
                            }
                            m_stackChangeSymbol.Push(symbol);
                            if (!m_timerChangeSymbol.IsEnabled)
                                m_timerChangeSymbol.Start();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Filtered like I4_ChangeSymbol, including the check against strSymbol, but
                    // with no layout-name check.
                    case "ChangeSymbol_Flash":
                        try
                        {
                            if (isLocked || MsgData == null)
                                return;

                            string symbol = (MsgData as TCoreAPI.DataObject).Symbol;
                            if (symbol == "" || symbol == strSymbol || symbol.Contains("^") || symbol.Contains("\n"))
                            {
                                return;
                            }
                            m_stackChangeSymbol.Push(symbol);
                            if (!m_timerChangeSymbol.IsEnabled)
                                m_timerChangeSymbol.Start();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // The null and lock checks run on the calling thread. The account switch
                    // itself is queued on the dispatcher at Background priority, so it runs on the
                    // UI thread after higher-priority work already waiting.
                    case "DockTrader_SelectedAccount":
                        if (MsgData == null)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "account = null");
                            return;
                        }
                        if (isLockedAcc)
                            return;

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                        {
                            try
                            {
                                // Unregistering inside the delegate makes this a one-shot message;
                                // later DockTrader_SelectedAccount messages are not delivered once
                                // this runs.
                                Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");

                                string DockTrader_SelectedAccount_Account = MsgData.ToString();
                                // TempAccount takes the raw value even when it is empty, which
                                // makes the method return right after.
                                this.TempAccount = DockTrader_SelectedAccount_Account;

                                if (DockTrader_SelectedAccount_Account == "")
                                    return;
                                string posizhi = "";
                                string posizhi2 = "";

                                // The payload is "BrokerID-Account". Example: "F01-9876" matches
                                // the entry with BrokerID "F01" and Account "9876", giving posizhi
                                // "9876" and posizhi2 "F01". With no match, both stay "" and
                                // ChangeAccount still receives empty strings.
                                foreach (KeyValuePair<string, AccountData> xkeyValuePair in accountMap)
                                {
                                    if (xkeyValuePair.Value.BrokerID + "-" + xkeyValuePair.Value.Account == DockTrader_SelectedAccount_Account)
                                    {
                                        posizhi = xkeyValuePair.Value.Account;
                                        posizhi2 = xkeyValuePair.Value.BrokerID;
                                        break;
                                    }
                                }
                                // While bFirst_ComboboxSelectedChanged is true, the combined
                                // "BrokerID-Account" string is also stored in m_account_brokerid.
                                if (bFirst_ComboboxSelectedChanged)
                                {
                                    m_account_brokerid = DockTrader_SelectedAccount_Account;
                                }
                                ChangeAccount(posizhi, posizhi2);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    // Handled the same way as DockTrader_SelectedAccount, but the subscription is
                    // kept, so every later message switches the account again. Each request is
                    // also logged at debug level.
                    case "DockTrader_ChangeAccount":
                        if (MsgData == null)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, "account = null");
                            return;
                        }
                        if (isLockedAcc)
                            return;

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate
                        {
                            try
                            {
                                string DockTrader_ChangeAccount_Account = MsgData.ToString();
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "DockTrader_ChangeAccount account = " + DockTrader_ChangeAccount_Account);
                                this.TempAccount = DockTrader_ChangeAccount_Account;
                                if (DockTrader_ChangeAccount_Account == "")
                                    return;
                                string posizhi = "";
                                string posizhi2 = "";

                                foreach (KeyValuePair<string, AccountData> xkeyValuePair in accountMap)
                                {
                                    if (xkeyValuePair.Value.BrokerID + "-" + xkeyValuePair.Value.Account == DockTrader_ChangeAccount_Account)
                                    {
                                        posizhi = xkeyValuePair.Value.Account;
                                        posizhi2 = xkeyValuePair.Value.BrokerID;
                                        break;
                                    }
                                }
                                if (bFirst_ComboboxSelectedChanged)
                                {
                                    m_account_brokerid = DockTrader_ChangeAccount_Account;
                                }
                                ChangeAccount(posizhi, posizhi2);
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    // The payload holds five '|'-separated quantities for btn_1, btn_5, btn_10,
                    // btn_15 and btn_20, in that order. The labels change on the UI thread, at
                    // Normal priority.
                    case "TWFlashOrderStop.QtySettingWindow.Changed":
                        if (MsgData == null)
                            break;

                        this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                        {

                            string[] Qty_commaSeperatedValue = MsgData.ToString().Split('|');
                            try
                            {
                                int n = 0;

                                // A field is applied only if it parses as a positive int;
                                // otherwise that button keeps its label. Example: "2|0|x|8|10"
                                // changes btn_1, btn_15 and btn_20. With fewer than five fields,
                                // the earlier buttons are updated and then the index error is
                                // logged.
                                if (int.TryParse(Qty_commaSeperatedValue[0], out n) && n > 0)
                                    btn_1.Content = Qty_commaSeperatedValue[0];
                                if (int.TryParse(Qty_commaSeperatedValue[1], out n) && n > 0)
                                    btn_5.Content = Qty_commaSeperatedValue[1];
                                if (int.TryParse(Qty_commaSeperatedValue[2], out n) && n > 0)
                                    btn_10.Content = Qty_commaSeperatedValue[2];
                                if (int.TryParse(Qty_commaSeperatedValue[3], out n) && n > 0)
                                    btn_15.Content = Qty_commaSeperatedValue[3];
                                if (int.TryParse(Qty_commaSeperatedValue[4], out n) && n > 0)
                                    btn_20.Content = Qty_commaSeperatedValue[4];
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        }));
                        break;
                    // Runs on the calling thread, not through the dispatcher.
                    case "TWFlashOrderStop.HotKey.Changed":
                        // 更新快速鍵。
                        if (MsgData == null)
                            break;

                        string[] commaSeperatedValue = MsgData.ToString().Split('|');
                        try
                        {
                            // The map is cleared first, so each message replaces every hotkey
                            // rather than merging into the existing ones.
                            HotKeyMap.Clear();
                            for (int i = 0; i < commaSeperatedValue.Length; i++)
                            {
                                if (commaSeperatedValue[i] == null || commaSeperatedValue[i] == "")
                                    continue;
                                // Each '|' entry is "key,value,flag", and only entries whose flag
                                // is "TRUE" in any case are stored. Example:
                                // "F1,Buy,true|F2,Sell,false" leaves only F1 mapped to Buy. A
                                // later duplicate key overwrites an earlier one. An entry with
                                // fewer than three fields throws, and the map keeps only the
                                // entries before it.
                                string[] commaSeperatedValue2 = commaSeperatedValue[i].Split(',');

                                if (commaSeperatedValue2[2].ToUpper() == "TRUE")
                                    HotKeyMap[commaSeperatedValue2[0]] = commaSeperatedValue2[1];
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Takes the layout name only while none is known and the widget has a parent.
                    // The payload is "name,hash", and only the instance whose hash code matches
                    // takes the name.
                    case "DockTrader_SetLayoutName":
                        if (MsgData == null)
                            break;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                            {
                                string[] temp = (MsgData as string).Split(',');
                                if (temp.Length > 1)
                                {
                                    if (temp[1] == this.GetHashCode().ToString())
                                    {
                                        m_sMyLayoutName = temp[0];
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Marks a layout as shown. If this widget does not yet know its layout name,
                    // it first tries to learn it.
                    case "DockTrader_Visible":
                        if (MsgData == null)
                            break;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                // The layout name is taken from the visual tree: parent Grid, then
                                // that Grid's parent Control, whose Tag is a Grid whose Tag holds
                                // the name. If any link is missing, the name stays unknown.
                                Grid g = this.Parent as Grid;
                                if (g != null)
                                {
                                    Grid topGrid = (g.Parent as Control)?.Tag as Grid;
                                    if (topGrid != null)
                                    {
                                        string strLayoutName = topGrid.Tag as string;
                                        if (strLayoutName != null)
                                        {
                                            m_sMyLayoutName = strLayoutName;
                                        }
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    // If the tree gives no name, the host is asked with
                                    // DockTrader_GetLayoutName; a DockTrader_SetLayoutName reply
                                    // can then fill it in later.
                                    Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_GetLayoutName");
                                }
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string strLayoutName = (MsgData as string);
                                m_strVisibleLayout = strLayoutName;
                                bool bIsAdd = true;
                                if (!string.IsNullOrWhiteSpace(strLayoutName))
                                {
                                    // dictVisibleLayout holds the names of layouts currently
                                    // shown. A repeated Visible for a name already present sets
                                    // bIsAdd to false, so no status is queued a second time.
                                    if (dictVisibleLayout.ContainsKey(strLayoutName))
                                    {
                                        bIsAdd = false;
                                    }
                                    else
                                    {
                                        dictVisibleLayout[strLayoutName] = strLayoutName;
                                    }
                                    // A status is queued only once the widget is loaded and
                                    // parented, and only for its own layout; a blank name is
                                    // skipped entirely.
                                    if (isLoaded2 && this.Parent != null && strLayoutName == m_sMyLayoutName && bIsAdd)                                                             
                                    {
                                        WidgetVisibleStatusQueue.Enqueue("Visible");
                                        if (widget_VisibleStatus == null)
                                        {
                                            widget_VisibleStatus = new Widget_VisibleStatus(this);
                                            widget_VisibleStatus.Start();
                                        }
                                        else
                                        {
                                            widget_VisibleStatus.Resume();
                                        }                                        
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }

                        break;
                    // Marks a layout as hidden. The name lookup is the same as for
                    // DockTrader_Visible.
                    case "DockTrader_Invisible":
                        if (MsgData == null)
                            break;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Grid g = this.Parent as Grid;
                                if (g != null)
                                {
                                    Grid topGrid = (g.Parent as Control)?.Tag as Grid;
                                    if (topGrid != null)
                                    {
                                        string strLayoutName = topGrid.Tag as string;
                                        if (strLayoutName != null)
                                        {
                                            m_sMyLayoutName = strLayoutName;
                                        }
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                                {
                                    Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_GetLayoutName");
                                }
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string strLayoutName = (MsgData as string);
                                // The layout is removed from the visible set before the status is
                                // queued, so doStatus sees it as gone.
                                if (dictVisibleLayout.ContainsKey(strLayoutName))
                                {
                                    string strremovekey = "";
                                    dictVisibleLayout.TryRemove(strLayoutName, out strremovekey);
                                }
                                // Unlike Visible, there is no duplicate guard, so each matching
                                // Invisible message queues another "InVisible".
                                if (isLoaded2 && this.Parent != null && strLayoutName == m_sMyLayoutName)
                                {                                                
                                    WidgetVisibleStatusQueue.Enqueue("InVisible");
                                    if (widget_VisibleStatus == null)
                                    {
                                        widget_VisibleStatus = new Widget_VisibleStatus(this);
                                        widget_VisibleStatus.Start();
                                    }
                                    else
                                    {
                                        widget_VisibleStatus.Resume();
                                    }                                         
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Sets IsPopup only when the named layout is this widget's own; if the name is
                    // not yet known, a request for it is sent instead.
                    case "DockTrader_PopupLayoutBegin":
                        if (MsgData == null)
                            break;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string strLayoutName = (MsgData as string);
                                if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_sMyLayoutName)
                                {
                                    IsPopup = true;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    case "DockTrader_PopupLayoutEnd":
                        if (MsgData == null)
                            break;
                        try
                        {
                            if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData != null && MsgData is string)
                            {
                                string strLayoutName = (MsgData as string);
                                if (!string.IsNullOrWhiteSpace(strLayoutName) && strLayoutName == m_sMyLayoutName)
                                {
                                    IsPopup = false;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                        break;
                    // Sets IsDockLayoutChanging, and always re-reads the layout name from the
                    // visual tree, overwriting any name already stored. A name request is then
                    // sent even when the tree supplied one.
                    case "DockTrader_LayoutChanging":
                        {
                            IsDockLayoutChanging = true;
                            Grid g = this.Parent as Grid;
                            if (g != null)
                            {
                                Grid topGrid = (g.Parent as Control)?.Tag as Grid;
                                if (topGrid != null)
                                {
                                    string strLayoutName = topGrid.Tag as string;
                                    if (strLayoutName != null)
                                    {
                                        m_sMyLayoutName = strLayoutName;
                                    }
                                }
                            }
                            Func.SendMessage(this, Define.MessageType.MESSAGE_WIDGET, null, "DockTrader_GetLayoutName");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Applies the most recent queued visibility status. Widget_Visible or Widget_InVisible is
        /// called only when the status is a real change for this widget.
        /// </summary>
        public void doStatus(Object state)
        {
            try
            {                
                // Before loading has finished, the worker is resumed and the method returns, and
                // the queue is left untouched for a later run.
                if (!(m_bIsLoadedOver))
                {
                    widget_VisibleStatus.Resume();
                    return;
                }
                
                string strVisibleStatus = null;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode() + "]" + String.Format("[doStatus] WidgetVisibleStatusQueue：{0}", this.WidgetVisibleStatusQueue.Count));
                if (WidgetVisibleStatusQueue.Count > 0)
                {
                    // Only the last status is kept. Example: Visible, InVisible, Visible in the
                    // queue leaves "Visible".
                    while (WidgetVisibleStatusQueue.TryDequeue(out string dequeueStatus))
                    {
                        strVisibleStatus = dequeueStatus;
                    }
                    // The one-second sleep blocks the calling thread so that quick show and hide
                    // bursts can settle. Statuses queued during the sleep stay in the queue for
                    // the next run.
                    Thread.Sleep(1000);
                    
                    // The switch happens only if the state actually changes and dictVisibleLayout
                    // still agrees. A Visible whose layout was removed during the sleep therefore
                    // does nothing.
                    if (!m_bVisibleStatus && strVisibleStatus.Equals("Visible") && dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_Visible();
                    }
                    else if (m_bVisibleStatus && strVisibleStatus.Equals("InVisible") && !dictVisibleLayout.ContainsKey(m_sMyLayoutName))
                    {
                        Widget_InVisible();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the widget visible. It re-pushes the current symbol and starts the symbol timer,
        /// so the symbol is handled again, and restarts the quote timer.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "["+this.GetHashCode()+"]"+ "[DockTrader_Visible]");
                m_bVisibleStatus = true;
                m_stackChangeSymbol.Push(strSymbol);
                m_timerChangeSymbol.Start();
                m_timerQuoteData.Start();
                
                
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Marks the widget hidden, unsubscribes the current symbol and stops the quote timer.
        /// Widget_Visible later reverses all three.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[" + this.GetHashCode() + "]" + "[DockTrader_InVisible]");
                m_bVisibleStatus = false;
                DoUnSubSymbol1(strSymbol);
                m_timerQuoteData.Stop();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// After a scroll, refreshes the quantities, the bid and ask prices and the row colours, so
        /// rows that have scrolled into view show current data.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            UpdateListQty();

           UpdateBidAskList(strSymbol, AskPriceVolume, BidPriceVolume);
            UpdateListColor(false);
        }

        private void myDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Acts only when the grid has rows and a row is selected.
                if (myDataGrid.Items.Count > 0 && myDataGrid.SelectedIndex > -1)
                {
                    // Up on the first row calls AddDatagrid with 1, and Down on the last row calls
                    // it with -1; other keys and rows are left to the grid. The last row is judged
                    // by Listdata.Count, not by the grid's item count.
                    if (e.Key == Key.Up && myDataGrid.SelectedIndex == 0)
                    {
                        AddDatagrid(1, 1);
                    }
                    else if (e.Key == Key.Down && myDataGrid.SelectedIndex == (Listdata.Count - 1))
                    {
                        AddDatagrid(-1, 1);

                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
