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
        private void PositionButton1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int num = 0;
                int num2 = 0;
                PositionShow value = new PositionShow();
                // The position map is keyed first by "BrokerID-Account", then by symbol. For
                // example, broker "B1" and account "123" give the key "B1-123". Both levels must
                // exist before the indexer on line 38 is used, or it would throw
                // KeyNotFoundException.
                bool flag = this.positionbyAccount.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account) && this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account].ContainsKey(this.strSymbol);
                if (flag)
                {
                    PositionShow p = this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account][this.strSymbol];
                    // Both quantities are parsed from their string form. If a value does not
                    // parse, TryParse leaves the count at 0, so no order box opens for that side
                    // instead of an exception being thrown.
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
                // ShortQty is held as a negative number, so flipping the sign turns it into a
                // positive count that can be tested with "> 0" like the long side. For example,
                // ShortQty -3 becomes 3, and a missing position stays 0, so no order box opens.
                num *= -1;
                DataObject dataObject = new DataObject();
                dataObject.BrokerID = this.SelectedAccount.BrokerID;
                dataObject.Account = this.SelectedAccount.Account;
                dataObject.Symbol = this.strSymbol;
                dataObject.SecurityName = Util.GetSymbolName(this.strSymbol);
                dataObject.SecurityType = "99";
                dataObject.StrParam = this.m_sMyLayoutName;
                // Long and short are checked one after the other, not as else-branches. If an
                // account holds both sides, two order boxes open from this one click, and the same
                // dataObject is reused with Side and Qty overwritten in between.
                bool flag2 = num2 > 0;
                if (flag2)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] longqty"
                    });
                    dataObject.Side = "2";
                    dataObject.Qty = num2.ToString();
                    // The symbol-sync message carries the layout name in StrParam.
                    // OnFrameworkMessageEx drops any I4_ChangeSymbol whose StrParam differs from
                    // its own layout, so only panels in the same layout react to it.
                    Func.SendMessage(this, Define.MessageType.MSG_SyncMessage, dataObject, "I4_ChangeSymbol");
                    // Side argument 2 here matches Side "2" set on the sync message above, and the
                    // quantity is the whole long holding, so the order box opens prefilled to
                    // close the long.
                    MainOrderBoxControl.ShowOrderBox(99, this.strSymbol, Util.GetSymbolName(this.strSymbol), num2, 2, "0", this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account, this, this.m_sMyLayoutName);
                }
                bool flag3 = num > 0;
                if (flag3)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "] shortqty"
                    });
                    dataObject.Side = "1";
                    dataObject.Qty = num.ToString();
                    Func.SendMessage(this, Define.MessageType.MSG_SyncMessage, dataObject, "I4_ChangeSymbol");
                    // Side argument 1 matches Side "1" on the sync message, with the flipped short
                    // quantity, so the order box opens prefilled to close the short.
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

        private void PositionButton2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int num = 0;
                PositionShow value = new PositionShow();
                bool flag = this.positionbyAccount.ContainsKey(this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account) && this.positionbyAccount[this.SelectedAccount.BrokerID + "-" + this.SelectedAccount.Account].ContainsKey(this.strSymbol);
                if (flag)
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
                // ShortQty arrives negative, so it is flipped to a positive count here. For
                // example, -4 becomes 4. Without this the "> 0" test below would never pass for a
                // short position.
                num *= -1;
                DataObject dataObject = new DataObject();
                dataObject.BrokerID = this.SelectedAccount.BrokerID;
                dataObject.Account = this.SelectedAccount.Account;
                dataObject.Symbol = this.strSymbol;
                dataObject.SecurityName = Util.GetSymbolName(this.strSymbol);
                dataObject.SecurityType = "99";
                dataObject.StrParam = this.m_sMyLayoutName;
                // Only a short holding opens a box here. A flat or long-only account does nothing
                // beyond the debug log written above.
                bool flag2 = num > 0;
                if (flag2)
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

        private void btnSearch_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, this.m_sMyLayoutName ?? "", "DockTrader_OpenFindSymbol");
        }

        private void btnSearch_MouseDown_old(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bool flag = this.productSelectorWin == null || !this.productSelectorWin.IsLoaded;
                if (flag)
                {
                    this.productSelectorWin = new ProductSelector2.MainWindow(true);
                    this.productSelectorWin.Icon = Prop.MainWindow.Icon;
                }
                string m_classify = Func.GetResource("TWFlashOrderStop.IgnoreClassify", "TWF(F2),StockFutures(F2)").ToString();
                this.productSelectorWin.m_classify = m_classify;
                Window window = Window.GetWindow(this);
                this.productSelectorWin.Owner = window;
                this.productSelectorWin.isOK = false;
                this.productSelectorWin.m_dlgType = 0;
                this.productSelectorWin.Title = Func.GetResource("TWWatchList.k61", null).ToString();
                // This constant is the smallest positive float value, so the test really means the
                // window has not been measured yet. A fixed 150-pixel half-size is used to centre
                // it then.
                bool flag2 = this.productSelectorWin.ActualWidth < 1.401298464324817E-45;
                if (flag2)
                {
                    this.productSelectorWin.Left = window.Width / 2.0 + window.Left - 150.0;
                    this.productSelectorWin.Top = window.Height / 2.0 + window.Top - 150.0;
                }
                else
                {
                    this.productSelectorWin.Left = window.Width / 2.0 + window.Left - this.productSelectorWin.ActualWidth / 2.0;
                    this.productSelectorWin.Top = window.Height / 2.0 + window.Top - this.productSelectorWin.ActualHeight / 2.0;
                }
                this.productSelectorWin.ShowDialog();
                bool isOK = this.productSelectorWin.isOK;
                if (isOK)
                {
                    string m_symbol = this.productSelectorWin.m_symbol;
                    // A cancelled or empty choice, or a symbol containing "^", is not applied.
                    bool flag3 = m_symbol == "" || m_symbol.Contains("^");
                    if (flag3)
                    {
                        return;
                    }
                    Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] btnSearch_MouseDown_old " + m_symbol);
                    this.WidgetChangeSymbolQueue.Enqueue(m_symbol);
                    bool flag4 = this.widget_ChangeSymbol == null;
                    if (flag4)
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

        private void BtnShowQuote_Click(object sender, RoutedEventArgs e)
        {
            // The arrow text on the button is the toggle state. "▲" means the quote area is shown,
            // so changing the glyph in XAML would break this test.
            bool flag = btnShowQuote.Content as string == "▲";
            if (flag)
            {
                this.btnShowQuote.Content = "▼";
                this.borderQuoteArea.Visibility = Visibility.Collapsed;
                // Rows 1 and 2 are resized only when they exist, so a grid with fewer rows just
                // hides the border.
                bool flag2 = this.AccountGrid.RowDefinitions.Count > 2;
                if (flag2)
                {
                    this.AccountGrid.RowDefinitions[1].Height = new GridLength(0.0);
                    this.AccountGrid.RowDefinitions[2].Height = new GridLength(0.0);
                }
            }
            else
            {
                this.btnShowQuote.Content = "▲";
                this.borderQuoteArea.Visibility = Visibility.Visible;
                bool flag3 = this.AccountGrid.RowDefinitions.Count > 2;
                if (flag3)
                {
                    this.AccountGrid.RowDefinitions[1].Height = GridLength.Auto;
                    this.AccountGrid.RowDefinitions[2].Height = GridLength.Auto;
                }
            }
            // The setting is saved before the layout is recomputed. Calling SizeChanged with nulls
            // reruns the size logic after the rows change.
            this.WriteUserSetting();
            this.UserControl_SizeChanged(null, null);
        }

        private void Text_Contract_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            try
            {
                this.Text_Contract_IsFocused = true;
                AutoCompleteBox autoCompleteBox = sender as AutoCompleteBox;
                bool flag = autoCompleteBox != null;
                if (flag)
                {
                    // Selecting the inner TextBox's text on focus lets a newly typed contract
                    // replace the old one.
                    TextBox textBox = this.FindVisualChildNamed<TextBox>(autoCompleteBox, "Text");
                    bool flag2 = textBox != null;
                    if (flag2)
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

        public void OnFrameworkMessageEx(object sender, Define.MessageType MsgType, object MsgData, object Group)
        {
            string text = Group as string;
            bool flag = text == "I4_ChangeSymbol";
            if (flag)
            {
                try
                {
                    // A locked panel keeps its symbol and ignores every symbol change that comes
                    // in through this message.
                    bool flag2 = this.isLocked || MsgData == null;
                    if (flag2)
                    {
                        return;
                    }
                    // The cast uses "as", so a non-DataObject payload gives null and the next line
                    // throws. That exception is caught and logged below.
                    DataObject dataObject = MsgData as DataObject;
                    // Only messages tagged with this panel's layout name are accepted. If
                    // m_sMyLayoutName is still unset, only messages whose StrParam equals that
                    // same unset value get through.
                    bool flag3 = dataObject.StrParam != this.m_sMyLayoutName;
                    if (flag3)
                    {
                        return;
                    }
                    string symbol = dataObject.Symbol;
                    // Empty symbols, the symbol already shown, and strings containing "^" or a
                    // line break are dropped. The check for the current symbol avoids
                    // resubscribing on the echo of this panel's own sync message.
                    bool flag4 = symbol == "" || symbol == this.strSymbol || symbol.Contains("^") || symbol.Contains("\n");
                    if (flag4)
                    {
                        return;
                    }
                    Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] I4_ChangeSymbol " + symbol);
                    // All symbol changes go through one queue and one long-lived worker. The
                    // worker is created on first use and only resumed afterwards, so changes are
                    // applied in order, off this call.
                    this.WidgetChangeSymbolQueue.Enqueue(symbol);
                    bool flag5 = this.widget_ChangeSymbol == null;
                    if (flag5)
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
                case "DockTrader_OpenFindSymbolResult":
                {
                    // The payload is "symbol,?,hashCode". At least three comma-separated fields
                    // are needed, and the third must equal this control's hash code, so only the
                    // panel that opened the finder accepts the result.
                    bool flag9 = MsgData != null && MsgData is string;
                    if (flag9)
                    {
                        string[] array = (MsgData as string).Split(new char[]
                        {
                            ','
                        });
                        bool flag10 = array.Length > 2 && array[2] == this.GetHashCode().ToString();
                        if (flag10)
                        {
                            string text2 = array[0];
                            bool flag11 = text2 == "" || text2.Contains("^") || text2.Contains("\n");
                            if (flag11)
                            {
                                return;
                            }
                            Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] DockTrader_OpenFindSymbolResult " + text2);
                            this.WidgetChangeSymbolQueue.Enqueue(text2);
                            bool flag12 = this.widget_ChangeSymbol == null;
                            if (flag12)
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
                case "DockTrader_LastSymbol":
                {
                    try
                    {
                        // The registration is removed before any checks run, so the last symbol is
                        // taken at most once per registration, even when the payload is rejected.
                        Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                        bool flag13 = this.isLocked || MsgData == null;
                        if (flag13)
                        {
                            return;
                        }
                        // Unlike I4_ChangeSymbol, no layout or same-symbol filter applies here. A
                        // repeat of the current symbol is queued again.
                        string symbol = (MsgData as DataObject).Symbol;
                        bool flag14 = symbol == "" || symbol.Contains("^") || symbol.Contains("\n");
                        if (flag14)
                        {
                            return;
                        }
                        Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] DockTrader_LastSymbol " + symbol);
                        this.WidgetChangeSymbolQueue.Enqueue(symbol);
                        bool flag15 = this.widget_ChangeSymbol == null;
                        if (flag15)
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
                case "ChangeSymbol_Flash":
                {
                    try
                    {
                        bool flag17 = this.isLocked || MsgData == null;
                        if (flag17)
                        {
                            return;
                        }
                        string symbol2 = (MsgData as DataObject).Symbol;
                        // Flash changes skip the layout check, so every unlocked panel that
                        // receives this message follows the symbol.
                        bool flag18 = symbol2 == "" || symbol2 == this.strSymbol || symbol2.Contains("^") || symbol2.Contains("\n");
                        if (flag18)
                        {
                            return;
                        }
                        Logger.Debug(this, "[" + this.GetHashCode() + "] [OnFrameworkMessageEx] ChangeSymbol_Flash " + symbol2);
                        this.WidgetChangeSymbolQueue.Enqueue(symbol2);
                        bool flag19 = this.widget_ChangeSymbol == null;
                        if (flag19)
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
                case "DockTrader_SelectedAccount":
                {
                    bool flag16 = MsgData == null;
                    if (flag16)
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
                    // The account change is posted to the dispatcher at Background priority, so it
                    // runs on the UI thread after pending work. MsgData is captured by the
                    // closure.
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(delegate ()
                    {
                        try
                        {
                            // The registration is removed inside the posted delegate, so only the
                            // first selected-account message that gets this far is applied.
                            Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");
                            // The account string is expected as "BrokerID-Account". If no entry in
                            // accountMap matches, ChangeAccount is still called, with two empty
                            // strings.
                            string account = MsgData.ToString();
                            this.TempAccount = account;
                            // An empty account is still stored in TempAccount before the early
                            // return.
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
                            // m_account_brokerid is overwritten only while
                            // bFirst_ComboboxSelectedChanged is set.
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
                case "DockTrader_ChangeAccount":
                {
                    bool flag16 = MsgData == null;
                    if (flag16)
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
                            // Unlike DockTrader_SelectedAccount, this handler stays registered and
                            // applies every change it receives, unless the account is locked.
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
                case "TWFlashOrderStop.QtySettingWindow.Changed":
                {
                    bool flag41 = MsgData == null;
                    if (flag41)
                    {
                        return;
                    }
                    base.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate ()
                    {
                        // The payload is five quantities separated by "|", for the buttons 1, 5,
                        // 10, 15 and 20 in that order. For example, "2|4|6|8|10" relabels all five
                        // buttons.
                        string[] qtys = MsgData.ToString().Split(new char[]
                        {
                            '|'
                        });
                        try
                        {
                            int qty = 0;
                            // A field that does not parse, or is not above zero, leaves that
                            // button's label as it was. If fewer than five fields arrive, indexing
                            // past the end throws, so the buttons before it keep their new labels
                            // and the rest are left unchanged.
                            bool flag43 = int.TryParse(qtys[0], out qty) && qty > 0;
                            if (flag43)
                            {
                                this.btn_1.Content = qtys[0];
                            }
                            bool flag44 = int.TryParse(qtys[1], out qty) && qty > 0;
                            if (flag44)
                            {
                                this.btn_5.Content = qtys[1];
                            }
                            bool flag45 = int.TryParse(qtys[2], out qty) && qty > 0;
                            if (flag45)
                            {
                                this.btn_10.Content = qtys[2];
                            }
                            bool flag46 = int.TryParse(qtys[3], out qty) && qty > 0;
                            if (flag46)
                            {
                                this.btn_15.Content = qtys[3];
                            }
                            bool flag47 = int.TryParse(qtys[4], out qty) && qty > 0;
                            if (flag47)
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
                case "TWFlashOrderStop.HotKey.Changed":
                {
                    bool flag48 = MsgData == null;
                    if (flag48)
                    {
                        return;
                    }
                    string[] hotKeys = MsgData.ToString().Split(new char[]
                    {
                        '|'
                    });
                    try
                    {
                        // The map is cleared first, so the message fully replaces all hotkeys. A
                        // parse failure partway through leaves only the entries read before it.
                        this.HotKeyMap.Clear();
                        for (int i = 0; i < hotKeys.Length; i++)
                        {
                            bool flag49 = hotKeys[i] != null && !(hotKeys[i] == "");
                            if (flag49)
                            {
                                // Each entry is "key,value,enabled". Only entries whose third
                                // field is "true", in any letter case, are kept. An entry with
                                // fewer than three fields throws and stops the loop.
                                string[] fields = hotKeys[i].Split(new char[]
                                {
                                    ','
                                });
                                bool flag50 = fields[2].ToUpper() == "TRUE";
                                if (flag50)
                                {
                                    // Assigning through the indexer lets a later entry with the
                                    // same key override an earlier one.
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
                case "DockTrader_SetLayoutName":
                {
                    bool flag51 = MsgData == null;
                    if (flag51)
                    {
                        return;
                    }
                    try
                    {
                        // The layout name is set only once, while this control is unnamed and
                        // attached to a parent. The payload "name,hashCode" must carry this
                        // control's hash code as its second field.
                        bool flag52 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName) && this.Parent != null && MsgData != null && MsgData is string;
                        if (flag52)
                        {
                            string[] array3 = (MsgData as string).Split(new char[]
                            {
                                ','
                            });
                            bool flag53 = array3.Length > 1;
                            if (flag53)
                            {
                                bool flag54 = array3[1] == this.GetHashCode().ToString();
                                if (flag54)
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
                case "DockTrader_Visible":
                {
                    bool flag20 = MsgData == null;
                    if (flag20)
                    {
                        return;
                    }
                    try
                    {
                        bool flag21 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                        if (flag21)
                        {
                            // The layout name is looked up through the docking host: the parent
                            // Grid, that Grid's parent Control, the Grid stored in its Tag, and
                            // the string in that Grid's Tag. If any link is missing, the name is
                            // requested by message instead.
                            Grid grid = this.Parent as Grid;
                            bool flag22 = grid != null;
                            if (flag22)
                            {
                                Grid grid2 = (grid.Parent as Control)?.Tag as Grid;
                                bool flag23 = grid2 != null;
                                if (flag23)
                                {
                                    string text3 = grid2.Tag as string;
                                    bool flag24 = text3 != null;
                                    if (flag24)
                                    {
                                        this.m_sMyLayoutName = text3;
                                    }
                                }
                            }
                            bool flag25 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                            if (flag25)
                            {
                                Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                            }
                        }
                        bool flag26 = MsgData != null && MsgData is string;
                        if (flag26)
                        {
                            string text4 = MsgData as string;
                            this.m_strVisibleLayout = text4;
                            bool isNewLayout = true;
                            bool flag27 = !string.IsNullOrWhiteSpace(text4);
                            if (flag27)
                            {
                                // dictVisibleLayout records which layouts are shown right now. A
                                // layout that is already present is not new, so a repeated Visible
                                // for it does not queue more work.
                                bool flag28 = this.dictVisibleLayout.ContainsKey(text4);
                                if (flag28)
                                {
                                    isNewLayout = false;
                                }
                                else
                                {
                                    this.dictVisibleLayout[text4] = text4;
                                }
                                // Visibility work is queued only after the control has loaded,
                                // while it is attached, when the layout is its own, and only for a
                                // newly shown layout.
                                bool flag29 = this.isLoaded2 && this.Parent != null && text4 == this.m_sMyLayoutName && isNewLayout;
                                if (flag29)
                                {
                                    this.WidgetVisibleStatusQueue.Enqueue("Visible");
                                    bool flag30 = this.widget_VisibleStatus == null;
                                    if (flag30)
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
                case "DockTrader_Invisible":
                {
                    bool flag31 = MsgData == null;
                    if (flag31)
                    {
                        return;
                    }
                    try
                    {
                        bool flag32 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                        if (flag32)
                        {
                            Grid grid3 = this.Parent as Grid;
                            bool flag33 = grid3 != null;
                            if (flag33)
                            {
                                Grid grid4 = (grid3.Parent as Control)?.Tag as Grid;
                                bool flag34 = grid4 != null;
                                if (flag34)
                                {
                                    string text5 = grid4.Tag as string;
                                    bool flag35 = text5 != null;
                                    if (flag35)
                                    {
                                        this.m_sMyLayoutName = text5;
                                    }
                                }
                            }
                            bool flag36 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                            if (flag36)
                            {
                                Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                            }
                        }
                        bool flag37 = MsgData != null && MsgData is string;
                        if (flag37)
                        {
                            string text6 = MsgData as string;
                            // The layout is removed from the shown set before the hide is queued.
                            // doStatus checks that absence before it unsubscribes.
                            bool flag38 = this.dictVisibleLayout.ContainsKey(text6);
                            if (flag38)
                            {
                                string text7 = "";
                                this.dictVisibleLayout.TryRemove(text6, out text7);
                            }
                            // Unlike Visible, every hide for this panel's layout is queued,
                            // because there is no "new layout" test here.
                            bool flag39 = this.isLoaded2 && this.Parent != null && text6 == this.m_sMyLayoutName;
                            if (flag39)
                            {
                                this.WidgetVisibleStatusQueue.Enqueue("InVisible");
                                bool flag40 = this.widget_VisibleStatus == null;
                                if (flag40)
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
                case "DockTrader_PopupLayoutBegin":
                {
                    bool flag55 = MsgData == null;
                    if (flag55)
                    {
                        return;
                    }
                    try
                    {
                        bool flag56 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                        if (flag56)
                        {
                            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                        }
                        bool flag61 = MsgData != null && MsgData is string;
                        if (flag61)
                        {
                            string text9 = MsgData as string;
                            // Popup state changes only for this panel's own layout. An empty or
                            // whitespace name never matches, even while m_sMyLayoutName is still
                            // unset.
                            bool flag62 = !string.IsNullOrWhiteSpace(text9) && text9 == this.m_sMyLayoutName;
                            if (flag62)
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
                    bool flag63 = MsgData == null;
                    if (flag63)
                    {
                        return;
                    }
                    try
                    {
                        bool flag64 = string.IsNullOrWhiteSpace(this.m_sMyLayoutName);
                        if (flag64)
                        {
                            Func.SendMessage(this, Define.MessageType.MSG_AsyncMessage, null, "DockTrader_GetLayoutName");
                        }
                        bool flag65 = MsgData != null && MsgData is string;
                        if (flag65)
                        {
                            string text10 = MsgData as string;
                            bool flag66 = !string.IsNullOrWhiteSpace(text10) && text10 == this.m_sMyLayoutName;
                            if (flag66)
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
                case "DockTrader_LayoutChanging":
                {
                    // Unlike the other layout handlers, this one re-reads the layout name from the
                    // host even when a name is already set, because docking may have moved the
                    // control. It then asks again by message regardless.
                    this.IsDockLayoutChanging = true;
                    Grid grid7 = this.Parent as Grid;
                    bool flag67 = grid7 != null;
                    if (flag67)
                    {
                        Grid grid8 = (grid7.Parent as Control)?.Tag as Grid;
                        bool flag68 = grid8 != null;
                        if (flag68)
                        {
                            string text11 = grid8.Tag as string;
                            bool flag69 = text11 != null;
                            if (flag69)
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

        public void doStatus(object state)
        {
            try
            {
                bool flag = !this.m_bIsLoadedOver;
                if (flag)
                {
                    // Until loading is over, the worker is resumed again so the queued requests
                    // stay pending and are handled once m_bIsLoadedOver becomes true.
                    this.widget_VisibleStatus.Resume();
                }
                else
                {
                    string text = null;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                    {
                        "[" + this.GetHashCode() + "]" + string.Format("[doStatus] WidgetVisibleStatusQueue：{0}", this.WidgetVisibleStatusQueue.Count)
                    });
                    bool flag2 = this.WidgetVisibleStatusQueue.Count > 0;
                    if (flag2)
                    {
                        string text2;
                        while (this.WidgetVisibleStatusQueue.TryDequeue(out text2))
                        {
                            text = text2;
                        }
                        // The one-second pause lets further layout messages settle in
                        // dictVisibleLayout before it is checked, so a show that is quickly
                        // followed by a hide does not subscribe for nothing. This runs on the
                        // widget's worker, not the UI thread.
                        Thread.Sleep(1000);
                        // The drained request and the current dictVisibleLayout membership must
                        // agree, and the state must actually change. A repeated "Visible" while
                        // m_bVisibleStatus is already true is ignored.
                        bool flag3 = !this.m_bVisibleStatus && !string.IsNullOrWhiteSpace(text) && text.Equals("Visible") && this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName);
                        if (flag3)
                        {
                            this.Widget_Visible();
                        }
                        else
                        {
                            bool flag4 = this.m_bVisibleStatus && !string.IsNullOrWhiteSpace(text) && text.Equals("InVisible") && !this.dictVisibleLayout.ContainsKey(this.m_sMyLayoutName);
                            if (flag4)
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

        public void Widget_Visible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                {
                    "[" + this.GetHashCode() + "][DockTrader_Visible]"
                });
                this.m_bVisibleStatus = true;
                string msg = null;
                bool flag = !string.IsNullOrEmpty(this.m_UnloadedSymbol);
                if (flag)
                {
                    msg = this.m_UnloadedSymbol;
                    // Clearing the saved symbol makes sure it is restored only once, even if
                    // Visible is processed again.
                    this.m_UnloadedSymbol = "";
                }
                // A null entry is enqueued when nothing was unloaded. The change-symbol worker
                // receives it as its wake-up, so the queue may hold nulls as well as symbols.
                this.WidgetChangeSymbolQueue.Enqueue(msg);
                bool flag2 = this.widget_ChangeSymbol == null;
                if (flag2)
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

        public void Widget_InVisible()
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, new string[]
                {
                    "[" + this.GetHashCode() + "][DockTrader_InVisible]"
                });
                this.m_bVisibleStatus = false;
                bool flag = !string.IsNullOrEmpty(this.strSymbol);
                if (flag)
                {
                    // Hiding releases the quote subscription but remembers the symbol in
                    // m_UnloadedSymbol. Widget_Visible then restores it, and clearing strSymbol
                    // makes a later change to that same symbol pass the "symbol == strSymbol"
                    // filters.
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

        private void myDataGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            this.UpdateListQty();
            // After scrolling, the quantities, the bid/ask rows and the colours are refreshed in
            // that order, for the rows that are now visible.
            this.UpdateBidAskList(this.strSymbol, this.AskPriceVolume, this.BidPriceVolume);
            this.UpdateListColor(false);
        }
    }
}
