/*
 * Handles the order box's button clicks and the string-keyed messages it receives from the
 * framework bus, and turns them into symbol, account, layout and visibility changes. Each symbol
 * change handled here follows one pattern: filter the symbol, push it onto
 * WidgetChangeSymbolQueue, then create and start widget_ChangeSymbol on first use or resume it.
 * Visibility messages keep dictVisibleLayout as the set of visible layout names and queue
 * "Visible" or "InVisible" for widget_VisibleStatus. Its doStatus keeps only the newest entry and
 * calls Widget_Visible or Widget_InVisible, which park and restore the current symbol through
 * m_UnloadedSymbol. Account messages are applied on the dispatcher by matching a
 * "BrokerID-Account" string against accountMap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using I4Framework;
using TCoreAPI;
using BraroVan;
using TWTradeController;
using DataObject = TCoreAPI.DataObject;
using Logger = TCoreAPI.Logger;
using Util = TCoreAPI.Util;

namespace TWFlashOrderStop
{
    public partial class OrderBox : UserControl, IDisposable, IComponentConnector, IStyleConnector
    {
        /// <summary>
        /// Reads the selected account's position in strSymbol and opens an order box on the
        /// opposite side for each nonzero holding: side "2" for a long quantity and side "1" for a
        /// short one. Before each order box it broadcasts an I4_ChangeSymbol message tagged with
        /// this layout's name. With no position, both quantities stay 0, so only the debug line is
        /// logged.
        /// </summary>
        private void PositionButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int num = 0;
                int num2 = 0;
                PositionShow value = new PositionShow();
                // Positions are kept in two levels, first keyed by "BrokerID-Account" and then by
                // symbol. Both ContainsKey checks are needed because the indexers would throw on a
                // missing key.
                if (this.positionbyAccount.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account) && this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account].ContainsKey(this.strSymbol))
                {
                    PositionShow p = this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account][this.strSymbol];
                    // Parsing goes through the string form, so a quantity whose text is not a
                    // plain integer leaves the out value at 0 and that side is skipped.
                    int.TryParse(p.LongQty.ToString(), out num2);
                    int.TryParse(p.ShortQty.ToString(), out num);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] 沒有持倉"
                    });
                }
                // Short quantities are stored as negative numbers, so the sign is flipped before
                // the > 0 test. For example, ShortQty -3 becomes 3 and opens a side "1" order box
                // for 3, while a ShortQty of 0 or a positive value stays at 0 or below and sends
                // nothing.
                num *= -1;
                DataObject dataObject = new DataObject();
                dataObject.BrokerID = this.SelectedAccount.BrokerID;
                dataObject.Account = this.SelectedAccount.Account;
                dataObject.Symbol = this.strSymbol;
                dataObject.SecurityName = Util.GetSymbolName(this.strSymbol);
                dataObject.SecurityType = "99";
                dataObject.StrParam = this.m_sMyLayoutName;
                // Example: LongQty 2 gives num2 = 2, so Side "2" and Qty "2" are set and
                // ShowOrderBox is called with quantity 2 and side 2.
                if (num2 > 0)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] longqty"
                    });
                    dataObject.Side = "2";
                    dataObject.Qty = num2.ToString();
                    // This message carries StrParam = m_sMyLayoutName and Symbol = strSymbol. When
                    // it reaches this instance's OnFrameworkMessageEx, the symbol == strSymbol
                    // check drops it, so only other listeners act on it.
                    Func.SendMessage(this, Define.MessageType.MSG_SyncMessage, dataObject, "I4_ChangeSymbol");
                    MainOrderBoxControl.ShowOrderBox(99, this.strSymbol, Util.GetSymbolName(this.strSymbol), num2, 2, "0", this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account, this, this.m_sMyLayoutName);
                }
                // This is not an else branch. An account holding both long and short quantities
                // gets two order boxes, and the same dataObject is reused with Side and Qty
                // overwritten for the second message.
                if (num > 0)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] shortqty"
                    });
                    dataObject.Side = "1";
                    dataObject.Qty = num.ToString();
                    Func.SendMessage(this, Define.MessageType.MSG_SyncMessage, dataObject, "I4_ChangeSymbol");
                    MainOrderBoxControl.ShowOrderBox(99, this.strSymbol, Util.GetSymbolName(this.strSymbol), num, 1, "0", this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account, this, this.m_sMyLayoutName);
                }
            }
            catch (Exception ex)
            {
                // Failures, such as a null SelectedAccount, end up here and are logged only. No
                // order box or message is sent after the failing step.
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// A short-only variant of PositionButton1_Click. It reads just ShortQty and opens a single
        /// order box when the account is short in strSymbol.
        /// </summary>
        private void PositionButton2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int num = 0;
                PositionShow value = new PositionShow();
                if (this.positionbyAccount.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account) && this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account].ContainsKey(this.strSymbol))
                {
                    PositionShow p = this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account][this.strSymbol];
                    int.TryParse(p.ShortQty.ToString(), out num);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] 沒有持倉"
                    });
                }
                // The stored short quantity is negative, so it is flipped. For example, -5 becomes
                // 5, and a flat position stays at 0 and does nothing.
                num *= -1;
                DataObject dataObject = new DataObject();
                dataObject.BrokerID = this.SelectedAccount.BrokerID;
                dataObject.Account = this.SelectedAccount.Account;
                dataObject.Symbol = this.strSymbol;
                dataObject.SecurityName = Util.GetSymbolName(this.strSymbol);
                dataObject.SecurityType = "99";
                dataObject.StrParam = this.m_sMyLayoutName;
                // Unlike PositionButton1, this sends the sync message before writing the debug
                // log. The order of those two calls has no effect on the data sent.
                if (num > 0)
                {
                    dataObject.Side = "1";
                    dataObject.Qty = num.ToString();
                    Func.SendMessage(this, Define.MessageType.MSG_SyncMessage, dataObject, "I4_ChangeSymbol");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] shortqty"
                    });
                    // This button only closes shorts, so it passes side 1, like the short
                    // branch of PositionButton1. Both the message Side and this
                    // argument must be kept in step if either one changes.
                    MainOrderBoxControl.ShowOrderBox(99, this.strSymbol, Util.GetSymbolName(this.strSymbol), num, 1, "0", this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account, this, this.m_sMyLayoutName);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Symbol search is delegated to the host through an async message carrying this layout's
        /// name, with null replaced by an empty string. The chosen symbol comes back as
        /// DockTrader_OpenFindSymbolResult and is accepted only when its third field equals this
        /// control's hash code.
        /// </summary>
        private void btnSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, this.m_sMyLayoutName ?? "", "DockTrader_OpenFindSymbol");
        }

        /// <summary>
        /// Opens the product selector as a modal dialog owned by this control's window, centred on
        /// that window. If the user confirms a symbol, it is queued through the same change-symbol
        /// worker path that the message handlers use.
        /// </summary>
        private void btnSearch_MouseDown_old(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The selector window is created once and reused. A new one is made only when none
                // exists or the previous one is no longer loaded, for example after it was closed.
                if (this.productSelectorWin == null || !this.productSelectorWin.IsLoaded)
                {
                    this.productSelectorWin = new ProductSelector2.MainWindow(true);
                    this.productSelectorWin.Icon = Prop.MainWindow.Icon;
                }
                // The classify filter comes from a resource key, and the given default list is
                // used when the key has no value.
                string m_classify = Func.GetResource("TWFlashOrderStop.IgnoreClassify", "TWF(F2),StockFutures(F2)").ToString();
                this.productSelectorWin.m_classify = m_classify;
                Window window = Window.GetWindow(this);
                this.productSelectorWin.Owner = window;
                this.productSelectorWin.isOK = false;
                this.productSelectorWin.m_dlgType = 0;
                this.productSelectorWin.Title = Func.GetResource("TWWatchList.k61", null).ToString();
                // A width below this tiny threshold means the selector has no measured size yet.
                // In that case a fixed 150-unit half size is used for centring; otherwise the
                // window's actual width and height are halved.
                if (this.productSelectorWin.ActualWidth < 1.401298464324817E-45)
                {
                    this.productSelectorWin.Left = window.Width / 2.0 + window.Left - 150.0;
                    this.productSelectorWin.Top = window.Height / 2.0 + window.Top - 150.0;
                }
                else
                {
                    this.productSelectorWin.Left = window.Width / 2.0 + window.Left - this.productSelectorWin.ActualWidth / 2.0;
                    this.productSelectorWin.Top = window.Height / 2.0 + window.Top - this.productSelectorWin.ActualHeight / 2.0;
                }
                // ShowDialog blocks until the selector closes, so isOK and m_symbol are read only
                // after the user has finished.
                this.productSelectorWin.ShowDialog();
                bool isOK = this.productSelectorWin.isOK;
                if (isOK)
                {
                    string m_symbol = this.productSelectorWin.m_symbol;
                    // An empty symbol, or one containing '^', is ignored. The same filter appears
                    // in every symbol handler in this file.
                    if (m_symbol == "" || m_symbol.Contains("^"))
                    {
                        return;
                    }
                    Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] btnSearch_MouseDown_old " + m_symbol);
                    // The symbol is queued before Start or Resume is called, so it is already in
                    // WidgetChangeSymbolQueue when the worker is set running.
                    this.WidgetChangeSymbolQueue.Enqueue(m_symbol);
                    if (this.widget_ChangeSymbol == null)
                    {
                        this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                        this.widget_ChangeSymbol.Start();
                    }
                    else
                    {
                        this.widget_ChangeSymbol.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Toggles the quote area. The button text doubles as the state: "▲" means shown, so a
        /// click collapses the area and switches the text to "▼", and the next click reverses it.
        /// </summary>
        private void BtnShowQuote_Click(object sender, RoutedEventArgs e)
        {
            if (btnShowQuote.Content as string == "▲")
            {
                this.btnShowQuote.Content = "▼";
                this.borderQuoteArea.Visibility = Visibility.Collapsed;
                // Rows 1 and 2 of AccountGrid are resized together. The Count > 2 guard keeps
                // index 2 valid when the grid has fewer rows, in which case only the border
                // visibility changes.
                if (this.AccountGrid.RowDefinitions.Count > 2)
                {
                    this.AccountGrid.RowDefinitions[1].Height = new GridLength(0.0);
                    this.AccountGrid.RowDefinitions[2].Height = new GridLength(0.0);
                }
            }
            else
            {
                this.btnShowQuote.Content = "▲";
                this.borderQuoteArea.Visibility = Visibility.Visible;
                if (this.AccountGrid.RowDefinitions.Count > 2)
                {
                    this.AccountGrid.RowDefinitions[1].Height = GridLength.Auto;
                    this.AccountGrid.RowDefinitions[2].Height = GridLength.Auto;
                }
            }
            // The new state is saved first, then the size handler is run directly with null
            // arguments to recompute the layout for the changed row heights.
            this.WriteUserSetting();
            this.UserControl_SizeChanged(null, null);
        }

        /// <summary>
        /// Records that the contract box has focus and selects all of its text, so typing replaces
        /// the old symbol.
        /// </summary>
        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                this.Text_Contract_IsFocused = true;
                AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
                if (autoCompleteBox != null)
                {
                    // The AutoCompleteBox's inner editor is looked up by the template part name
                    // "Text". If the template has no such TextBox, nothing is selected and no
                    // error is raised.
                    TextBox textBox = this.FindVisualChildNamed<TextBox>(autoCompleteBox, "Text");
                    if (textBox != null)
                    {
                        textBox.SelectAll();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Entry point for framework bus messages, routed by the Group string. I4_ChangeSymbol is
        /// handled first and returns. The other groups go through the switch, and groups not listed
        /// there are ignored. Cases that change account or quantity labels marshal onto the
        /// dispatcher; the rest run on the calling thread.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string text = Group as string;
            // I4_ChangeSymbol is accepted only for this control's own layout. Once this block
            // runs, the method returns whether or not a symbol was queued.
            if (text == "I4_ChangeSymbol")
            {
                try
                {
                    // A locked symbol ignores every incoming change request.
                    if (this.isLocked || MsgData == null)
                    {
                        return;
                    }
                    DataObject dataObject = MsgData as DataObject;
                    // StrParam carries the sending layout's name, so symbol broadcasts from other
                    // layouts are dropped here.
                    if (dataObject.StrParam != this.m_sMyLayoutName)
                    {
                        return;
                    }
                    string symbol = dataObject.Symbol;
                    // Rejects an empty symbol, the symbol already shown, and any symbol containing
                    // '^' or a newline. The equality check also filters this instance's own
                    // PositionButton broadcasts.
                    if (symbol == "" || symbol == this.strSymbol || symbol.Contains("^") || symbol.Contains("\n"))
                    {
                        return;
                    }
                    Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] I4_ChangeSymbol " + symbol);
                    // The shared change-symbol path: queue first, then either create and start the
                    // worker on first use or resume the existing one.
                    this.WidgetChangeSymbolQueue.Enqueue(symbol);
                    if (this.widget_ChangeSymbol == null)
                    {
                        this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                        this.widget_ChangeSymbol.Start();
                    }
                    else
                    {
                        this.widget_ChangeSymbol.Resume();
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                    {
                        ex.Message + Environment.NewLine + ex.StackTrace
                    });
                }
                return;
            }
            switch (text)
            {
                // The reply to btnSearch_MouseDown is a comma-separated string whose first field
                // is the symbol and whose third field is the requesting control's hash code. For
                // example, "SYM,x,12345" is taken only by the instance whose GetHashCode() is
                // 12345.
                case "DockTrader_OpenFindSymbolResult":
                {
                    if (MsgData != null && MsgData is string)
                    {
                        string[] array = (MsgData as string).Split(new char[]
                        {
                            ','
                        });
                        // At least three fields are needed before index 2 is read. A shorter reply
                        // is ignored. Unlike the other symbol cases, this one checks neither
                        // isLocked nor the current symbol.
                        if (array.Length > 2 && array[2] == this.GetHashCode().ToString())
                        {
                            string text2 = array[0];
                            if (text2 == "" || text2.Contains("^") || text2.Contains("\n"))
                            {
                                return;
                            }
                            Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] DockTrader_OpenFindSymbolResult " + text2);
                            this.WidgetChangeSymbolQueue.Enqueue(text2);
                            if (this.widget_ChangeSymbol == null)
                            {
                                this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                                this.widget_ChangeSymbol.Start();
                            }
                            else
                            {
                                this.widget_ChangeSymbol.Resume();
                            }
                        }
                    }
                    break;
                }
                // Handles a one-time request to restore the last symbol. It checks neither the
                // layout name nor whether the symbol equals strSymbol.
                case "DockTrader_LastSymbol":
                {
                    try
                    {
                        // The registration is dropped before any checks. As a result, only the
                        // first DockTrader_LastSymbol reaches this control, even if that one is
                        // ignored because the symbol is locked or the data is null.
                        Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        if (this.isLocked || MsgData == null)
                        {
                            return;
                        }
                        string symbol = (MsgData as DataObject).Symbol;
                        if (symbol == "" || symbol.Contains("^") || symbol.Contains("\n"))
                        {
                            return;
                        }
                        Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] DockTrader_LastSymbol " + symbol);
                        this.WidgetChangeSymbolQueue.Enqueue(symbol);
                        if (this.widget_ChangeSymbol == null)
                        {
                            this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                            this.widget_ChangeSymbol.Start();
                        }
                        else
                        {
                            this.widget_ChangeSymbol.Resume();
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex.Message + Environment.NewLine + ex.StackTrace
                        });
                    }
                    break;
                }
                // A symbol change that is not tied to a layout: any unlocked instance accepts it
                // unless the symbol equals its current one or fails the '^' and newline filter.
                case "ChangeSymbol_Flash":
                {
                    try
                    {
                        if (this.isLocked || MsgData == null)
                        {
                            return;
                        }
                        string symbol2 = (MsgData as DataObject).Symbol;
                        if (symbol2 == "" || symbol2 == this.strSymbol || symbol2.Contains("^") || symbol2.Contains("\n"))
                        {
                            return;
                        }
                        Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] ChangeSymbol_Flash " + symbol2);
                        this.WidgetChangeSymbolQueue.Enqueue(symbol2);
                        if (this.widget_ChangeSymbol == null)
                        {
                            this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                            this.widget_ChangeSymbol.Start();
                        }
                        else
                        {
                            this.widget_ChangeSymbol.Resume();
                        }
                    }
                    catch (Exception ex3)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex3.Message + Environment.NewLine + ex3.StackTrace
                        });
                    }
                    break;
                }
                // Applies the host's selected account once. The payload's string form is expected
                // to be "BrokerID-Account", the same composite used as the key in
                // positionbyAccount.
                case "DockTrader_SelectedAccount":
                {
                    if (MsgData == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            "[" + this.GetHashCode() + "] account = null"
                        });
                        return;
                    }
                    // A locked account ignores the message, and the registration stays in place
                    // because unregistering happens only inside the queued delegate.
                    if (this.isLockedAcc)
                    {
                        return;
                    }
                    // The work is posted at Background priority so that ChangeAccount and the UI
                    // updates run on the UI thread after pending higher-priority work. MsgData is
                    // captured by the closure.
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // Unregistering inside the delegate makes this a one-shot handler:
                            // later DockTrader_SelectedAccount messages are no longer delivered.
                            Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                            string account = MsgData.ToString();
                            // TempAccount is updated even when the account string is empty, before
                            // the empty check returns.
                            this.TempAccount = account;
                            if (account == "")
                            {
                                return;
                            }
                            string accountId = "";
                            string brokerId = "";
                            // Linear search for the entry whose BrokerID and Account joined by "-"
                            // equal the payload. If none matches, both ids stay empty and
                            // ChangeAccount is still called with empty strings.
                            foreach (KeyValuePair<string, AccountData> pair in this.accountMap)
                            {
                                if (pair.Value.BrokerID + "-" + pair.Value.Account == account)
                                {
                                    accountId = pair.Value.Account;
                                    brokerId = pair.Value.BrokerID;
                                    break;
                                }
                            }
                            // While the first combobox selection is still pending, the composite
                            // string is also stored in m_account_brokerid.
                            if (this.bFirst_ComboboxSelectedChanged)
                            {
                                this.m_account_brokerid = account;
                            }
                            this.ChangeAccount(accountId, brokerId);
                        }
                        catch (Exception ex2)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                            {
                                ex2.Message + Environment.NewLine + ex2.StackTrace
                            });
                        }
                    }));
                    break;
                }
                // Same account resolution as DockTrader_SelectedAccount, but it stays registered,
                // so every change is applied, and each one is logged at debug level.
                case "DockTrader_ChangeAccount":
                {
                    if (MsgData == null)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            "[" + this.GetHashCode() + "] account = null"
                        });
                        return;
                    }
                    if (this.isLockedAcc)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        try
                        {
                            string account = MsgData.ToString();
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                            {
                                "[" + this.GetHashCode() + "] DockTrader_ChangeAccount account = " + account
                            });
                            this.TempAccount = account;
                            if (account == "")
                            {
                                return;
                            }
                            string accountId = "";
                            string brokerId = "";
                            foreach (KeyValuePair<string, AccountData> pair in this.accountMap)
                            {
                                if (pair.Value.BrokerID + "-" + pair.Value.Account == account)
                                {
                                    accountId = pair.Value.Account;
                                    brokerId = pair.Value.BrokerID;
                                    break;
                                }
                            }
                            if (this.bFirst_ComboboxSelectedChanged)
                            {
                                this.m_account_brokerid = account;
                            }
                            this.ChangeAccount(accountId, brokerId);
                        }
                        catch (Exception ex2)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                            {
                                ex2.Message + Environment.NewLine + ex2.StackTrace
                            });
                        }
                    }));
                    break;
                }
                // Relabels the five quick-quantity buttons from a '|'-separated list, on the
                // dispatcher at Normal priority.
                case "TWFlashOrderStop.QtySettingWindow.Changed":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        // Example: "1|5|10|15|20" sets btn_1 to btn_20 to those labels in order.
                        string[] qtys = MsgData.ToString().Split(new char[]
                        {
                            '|'
                        });
                        try
                        {
                            int qty = 0;
                            // Each field must parse as an integer greater than 0, otherwise that
                            // button keeps its label. With fewer than five fields, indexing past
                            // the end throws after the earlier buttons have been set, and the
                            // exception is logged.
                            if (int.TryParse(qtys[0], out qty) && qty > 0)
                            {
                                this.btn_1.Content = qtys[0];
                            }
                            if (int.TryParse(qtys[1], out qty) && qty > 0)
                            {
                                this.btn_5.Content = qtys[1];
                            }
                            if (int.TryParse(qtys[2], out qty) && qty > 0)
                            {
                                this.btn_10.Content = qtys[2];
                            }
                            if (int.TryParse(qtys[3], out qty) && qty > 0)
                            {
                                this.btn_15.Content = qtys[3];
                            }
                            if (int.TryParse(qtys[4], out qty) && qty > 0)
                            {
                                this.btn_20.Content = qtys[4];
                            }
                        }
                        catch (Exception ex6)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                            {
                                ex6.Message + Environment.NewLine + ex6.StackTrace
                            });
                        }
                    }));
                    break;
                }
                // Rebuilds HotKeyMap from a '|'-separated list of "key,value,flag" entries. Only
                // entries whose third field reads "TRUE" in any letter case are kept.
                case "TWFlashOrderStop.HotKey.Changed":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    string[] hotKeys = MsgData.ToString().Split(new char[]
                    {
                        '|'
                    });
                    try
                    {
                        // The map is cleared before parsing. If an entry with fewer than three
                        // fields throws part way through, the map holds only the entries parsed
                        // before it.
                        this.HotKeyMap.Clear();
                        for (int i = 0; i < hotKeys.Length; i++)
                        {
                            if (hotKeys[i] != null && !(hotKeys[i] == ""))
                            {
                                string[] fields = hotKeys[i].Split(new char[]
                                {
                                    ','
                                });
                                // Example: "F1,A,true|F2,B,false" leaves only F1 mapped to A.
                                // Empty entries, such as the one after a trailing '|', are
                                // skipped, and a repeated key keeps its last value.
                                if (fields[2].ToUpper() == "TRUE")
                                {
                                    this.HotKeyMap[fields[0]] = fields[1];
                                }
                            }
                        }
                    }
                    catch (Exception ex7)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex7.Message + Environment.NewLine + ex7.StackTrace
                        });
                    }
                    break;
                }
                // Reply to DockTrader_GetLayoutName in the form "layoutName,hashCode". A control
                // adopts the name only if it has none yet, is attached to a parent, and the hash
                // matches its own.
                case "DockTrader_SetLayoutName":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    try
                    {
                        // After this name is set, later replies are ignored, because the
                        // whitespace test fails from then on.
                        if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string)
                        {
                            string[] array3 = (MsgData as string).Split(new char[]
                            {
                                ','
                            });
                            if (array3.Length > 1)
                            {
                                if (array3[1] == this.GetHashCode().ToString())
                                {
                                    this.m_sMyLayoutName = array3[0];
                                }
                            }
                        }
                    }
                    catch (Exception ex8)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex8.Message + Environment.NewLine + ex8.StackTrace
                        });
                    }
                    break;
                }
                // Marks a layout as visible and, when it is this control's own layout and it was
                // not already visible, queues "Visible" for the visibility worker.
                case "DockTrader_Visible":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                        {
                            // Resolves the layout name from the visual tree: the parent Grid's
                            // parent Control has a Grid in its Tag, and that Grid's Tag holds the
                            // name. Any missing link leaves the name empty.
                            Grid grid = this.Parent as Grid;
                            if (grid != null)
                            {
                                Grid grid2 = (grid.Parent as Control)?.Tag as Grid;
                                if (grid2 != null)
                                {
                                    string text3 = grid2.Tag as string;
                                    if (text3 != null)
                                    {
                                        this.m_sMyLayoutName = text3;
                                    }
                                }
                            }
                            // If the tree gives no name, the host is asked with
                            // DockTrader_GetLayoutName. The reply arrives later through
                            // DockTrader_SetLayoutName, so this message is still judged with the
                            // empty name.
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string text4 = MsgData as string;
                            this.m_strVisibleLayout = text4;
                            // dictVisibleLayout acts as a set of visible layout names. A second
                            // Visible message for a layout already in it clears isNewLayout, so no
                            // duplicate "Visible" is queued.
                            bool isNewLayout = true;
                            if (!string.IsNullOrWhiteSpace(text4))
                            {
                                if (this.dictVisibleLayout.ContainsKey(text4))
                                {
                                    isNewLayout = false;
                                }
                                else
                                {
                                    this.dictVisibleLayout[text4] = text4;
                                }
                                // The entry is queued only when the control is loaded, attached to
                                // a parent, and the message names its own layout.
                                if (this.isLoaded2 && this.Parent != null && text4 == this.m_sMyLayoutName && isNewLayout)
                                {
                                    this.WidgetVisibleStatusQueue.Enqueue("Visible");
                                    if (this.widget_VisibleStatus == null)
                                    {
                                        this.widget_VisibleStatus = new Widget_VisibleStatus(this);
                                        this.widget_VisibleStatus.Start();
                                    }
                                    else
                                    {
                                        this.widget_VisibleStatus.Resume();
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex4)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex4.Message + Environment.NewLine + ex4.StackTrace
                        });
                    }
                    break;
                }
                // Removes a layout from the visible set and, when it is this control's own layout,
                // queues "InVisible". It has no duplicate check, so repeated messages queue
                // repeated entries, and doStatus collapses them.
                case "DockTrader_Invisible":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                        {
                            Grid grid3 = this.Parent as Grid;
                            if (grid3 != null)
                            {
                                Grid grid4 = (grid3.Parent as Control)?.Tag as Grid;
                                if (grid4 != null)
                                {
                                    string text5 = grid4.Tag as string;
                                    if (text5 != null)
                                    {
                                        this.m_sMyLayoutName = text5;
                                    }
                                }
                            }
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                            }
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string text6 = MsgData as string;
                            // TryRemove is used because the dictionary is concurrent. The removed
                            // value is not needed.
                            if (this.dictVisibleLayout.ContainsKey(text6))
                            {
                                string text7 = "";
                                this.dictVisibleLayout.TryRemove(text6, out text7);
                            }
                            // The removal happens first, so doStatus later sees this layout as
                            // absent from dictVisibleLayout when it checks before calling
                            // Widget_InVisible.
                            if (this.isLoaded2 && this.Parent != null && text6 == this.m_sMyLayoutName)
                            {
                                this.WidgetVisibleStatusQueue.Enqueue("InVisible");
                                if (this.widget_VisibleStatus == null)
                                {
                                    this.widget_VisibleStatus = new Widget_VisibleStatus(this);
                                    this.widget_VisibleStatus.Start();
                                }
                                else
                                {
                                    this.widget_VisibleStatus.Resume();
                                }
                            }
                        }
                    }
                    catch (Exception ex5)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex5.Message + Environment.NewLine + ex5.StackTrace
                        });
                    }
                    break;
                }
                // Sets IsPopup when the named layout is this control's own. Whitespace or another
                // layout's name is ignored. Begin and End are a pair that set and clear the flag.
                case "DockTrader_PopupLayoutBegin":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                        {
                            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string text9 = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(text9) && text9 == this.m_sMyLayoutName)
                            {
                                this.IsPopup = true;
                            }
                        }
                    }
                    catch (Exception ex9)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex9.Message + Environment.NewLine + ex9.StackTrace
                        });
                    }
                    break;
                }
                case "DockTrader_PopupLayoutEnd":
                {
                    if (MsgData == null)
                    {
                        return;
                    }
                    try
                    {
                        if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                        {
                            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                        }
                        if (MsgData != null && MsgData is string)
                        {
                            string text10 = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(text10) && text10 == this.m_sMyLayoutName)
                            {
                                this.IsPopup = false;
                            }
                        }
                    }
                    catch (Exception ex10)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                        {
                            ex10.Message + Environment.NewLine + ex10.StackTrace
                        });
                    }
                    break;
                }
                // Flags a layout change, re-reads the name from the visual tree even if one is
                // already set, and always asks the host for the name. The tree lookup keeps the
                // old name if any link is missing.
                case "DockTrader_LayoutChanging":
                {
                    this.IsDockLayoutChanging = true;
                    Grid grid7 = this.Parent as Grid;
                    if (grid7 != null)
                    {
                        Grid grid8 = (grid7.Parent as Control)?.Tag as Grid;
                        if (grid8 != null)
                        {
                            string text11 = grid8.Tag as string;
                            if (text11 != null)
                            {
                                this.m_sMyLayoutName = text11;
                            }
                        }
                    }
                    Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                    break;
                }
            }
        }

        /// <summary>
        /// Visibility worker step. It acts on the newest queued visibility request only after a
        /// one-second pause, and only when that request changes the current state.
        /// </summary>
        public void doStatus(object state)
        {
            try
            {
                // Until loading has finished, the worker is resumed again without reading the
                // queue, so queued requests wait for a later run.
                if (!this.m_bIsLoadedOver)
                {
                    this.widget_VisibleStatus.Resume();
                }
                else
                {
                    string text = null;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", this.WidgetVisibleStatusQueue.Count)
                    });
                    if (this.WidgetVisibleStatusQueue.Count > 0)
                    {
                        string text2;
                        // Drains the whole queue and keeps only the last entry. For example,
                        // Visible, InVisible, Visible ends as "Visible", so bursts from layout
                        // switching collapse into one transition.
                        while (this.WidgetVisibleStatusQueue.TryDequeue(out text2))
                        {
                            text = text2;
                        }
                        // The one-second pause lets further layout messages update
                        // dictVisibleLayout before it is checked. Entries queued during the pause
                        // stay for the next run.
                        Thread.Sleep(1000);
                        // Shows the control only if it is currently hidden, the last request was
                        // "Visible", and its layout is still in the visible set. The set check
                        // cancels a show whose layout was hidden again during the pause.
                        if (!this.m_bVisibleStatus && !string.IsNullOrWhiteSpace(text) && text.Equals("Visible") && this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
                        {
                            this.Widget_Visible();
                        }
                        else
                        {
                            // Hides the control only if it is currently shown, the last request
                            // was "InVisible", and its layout is still absent from the visible
                            // set.
                            if (this.m_bVisibleStatus && !string.IsNullOrWhiteSpace(text) && text.Equals("InVisible") && !this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName))
                            {
                                this.Widget_InVisible();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Marks the control visible and restores the symbol saved by Widget_InVisible by pushing
        /// it through the change-symbol worker.
        /// </summary>
        public void Widget_Visible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                {
                    "[" + this.GetHashCode() + "][DockTrader_Visible]"
                });
                this.m_bVisibleStatus = true;
                // The saved symbol is taken once and cleared. If nothing was saved, msg stays null
                // and the null is still queued.
                string msg = null;
                if (!string.IsNullOrEmpty(this.m_UnloadedSymbol))
                {
                    msg = this.m_UnloadedSymbol;
                    this.m_UnloadedSymbol = "";
                }
                // Round trip example: Widget_InVisible with strSymbol "X" leaves m_UnloadedSymbol
                // "X" and strSymbol empty, and this call then queues "X" and clears
                // m_UnloadedSymbol.
                this.WidgetChangeSymbolQueue.Enqueue(msg);
                if (this.widget_ChangeSymbol == null)
                {
                    this.widget_ChangeSymbol = new Widget_ChangeSymbol(this);
                    this.widget_ChangeSymbol.Start();
                }
                else
                {
                    this.widget_ChangeSymbol.Resume();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// Marks the control hidden and, if a symbol is loaded, unsubscribes it and parks it in
        /// m_UnloadedSymbol so Widget_Visible can restore it.
        /// </summary>
        public void Widget_InVisible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                {
                    "[" + this.GetHashCode() + "][DockTrader_InVisible]"
                });
                this.m_bVisibleStatus = false;
                // The unsubscribe runs before strSymbol is cleared, because DoUnSubSymbol1 is
                // given the current symbol. Clearing strSymbol also means the same symbol will not
                // be rejected as unchanged when it is restored.
                if (!string.IsNullOrEmpty(this.strSymbol))
                {
                    this.DoUnSubSymbol1(this.strSymbol);
                    this.m_UnloadedSymbol = this.strSymbol;
                    this.strSymbol = "";
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[]
                {
                    ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        /// <summary>
        /// On each scroll, refreshes the quantities, then rebuilds the bid and ask rows from the
        /// current AskPriceVolume and BidPriceVolume for strSymbol, then reapplies colours, in that
        /// order.
        /// </summary>
        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateListQty();
            this.UpdateBidAskList(this.strSymbol, this.AskPriceVolume, this.BidPriceVolume);
            this.UpdateListColor(false);
        }
    }
}
