/*
 * Clears OrderBox's per-account caches and defines two worker classes whose public fields are set
 * before their method is run. The lookup worker holds orderBox.locker while it queries the quote
 * API for symbols matching typed text, including the 台/臺 spelling variant. It then posts a UI
 * update to the dispatcher that either empties symbolList and closes the Text_Contract dropdown,
 * or fills the list and opens it. The subscription worker subscribes one symbol and announces it
 * to the statistics widget.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Threading;
using TCoreAPI;
using TCoreAPI.Define;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Define;

namespace TWFlashOrderStop
{
    public partial class OrderBox :
    System.Windows.Controls.UserControl,
    IDisposable
    {
        public static System.Windows.Input.KeyConverter keyConverter = new System.Windows.Input.KeyConverter();

        private static Boolean ISAPFirstRun = true;

        /// <summary>
        /// Empties the account, position and per-symbol report maps; any exception is logged rather
        /// than rethrown.
        /// </summary>
        private void ClearData() {

            try
            {
                accountMap.Clear();
                positionbyAccount.Clear();
                reportMapbySymbol.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Carries its inputs as fields: orderBox, symbol and istyping must be assigned before
        /// DoLookup is called.
        /// </summary>
        private sealed class SymbolLookupWorker
        {
            public OrderBox orderBox;
            public string symbol;
            /// <summary>
            /// When false, the lookup still queries the API but exits before touching the UI, so
            /// the dropdown is left unchanged.
            /// </summary>
            public bool istyping;

            internal void DoLookup()
            {
                // Holding the locker for the whole lookup serializes it with other code that locks
                // on the same object.
                lock (orderBox.locker)
                {
                    try
                    {
                        List<string> strList = new List<string>();
                        // Without a quote API there is nothing to query, so the method returns
                        // before any UI update.
                        if (orderBox.QuoteAPI == null)
                        {
                            return;
                        }

                        // An empty symbol skips the main query and leaves strList empty, which
                        // later leads to the dropdown being closed.
                        if (symbol != "")
                        {
                            strList = TCoreAPI.Quote.SymbolLookup(orderBox.QuoteAPI, 0, symbol);
                        }

                        // Searches the other spelling as well and appends its results, so typing 台
                        // also finds entries written with 臺, and the reverse.
                        if (symbol.IndexOf("台") >= 0)
                        {
                            strList.AddRange(TCoreAPI.Quote.SymbolLookup(orderBox.QuoteAPI, 0, symbol.Replace("台", "臺")));
                        }
                        else if (symbol.IndexOf("臺") >= 0)
                        {
                            strList.AddRange(TCoreAPI.Quote.SymbolLookup(orderBox.QuoteAPI, 0, symbol.Replace("臺", "台")));
                        }

                        if (!istyping)
                        {
                            return;
                        }

                        // No results, or a first entry containing "(null)" in any letter case,
                        // means no match: the list is cleared and the dropdown closed.
                        if (strList == null || strList.Count() == 0 || strList[0].ToLower().Contains("(null)"))
                        {
                            // BeginInvoke moves the UI work onto the dispatcher thread;
                            // ContextIdle priority lets pending input be handled first.
                            orderBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    orderBox.symbolList.Clear();
                                    orderBox.Text_Contract.IsDropDownOpen = false;
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, orderBox, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                        else
                        {
                            orderBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                            {
                                try
                                {
                                    orderBox.symbolList.Clear();

                                    // The limit caps how many rows are shown, but each entry
                                    // skipped for "^" or "HOT" raises it so that it does not use a
                                    // slot. For example, with a limit of 3 and entries A, HOT1, B,
                                    // C, the limit becomes 4 and A, B, C are shown. Entries
                                    // without a comma are skipped without raising the limit, so
                                    // they do use a slot.
                                    int limit = orderBox.listResultCount;
                                    for (int i = 0; i < strList.Count && i < limit; i++)
                                    {
                                        // Each entry is expected as comma-separated text; only the
                                        // first two fields go into SymbolLookupData.
                                        string[] parts = strList[i].Split(',');
                                        if (parts.Length <= 1)
                                        {
                                            continue;
                                        }

                                        if (parts[0].Contains("^") || parts[0].Contains("HOT"))
                                        {
                                            limit++;
                                        }
                                        else
                                        {
                                            orderBox.symbolList.Add(new SymbolLookupData(parts[0], parts[1]));
                                        }
                                    }

                                    if (!orderBox.Text_Contract.IsDropDownOpen)
                                    {
                                        orderBox.Text_Contract.IsDropDownOpen = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(LogStatus.ERROR, orderBox, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, orderBox, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribes one symbol through the quote API, writes a debug line tagged with the
        /// OrderBox hash code, and sends the symbol as a DATA message to
        /// "DockTrader_WidgetStatistics"; it takes no lock and catches nothing.
        /// </summary>
        private sealed class SubSymbolWorker
        {
            public OrderBox orderBox;
            public string symbol;

            internal void DoSubSymbol()
            {
                TCoreAPI.Quote.SubSymbol(orderBox.QuoteAPI, 1, symbol);
                TCoreAPI.Logger.Debug(orderBox, "[" + orderBox.GetHashCode().ToString() + "] [DoSubSymbol] symbol=" + symbol);
                Func.SendMessage(orderBox, MessageType.DATA, symbol, "DockTrader_WidgetStatistics");
            }
        }
    }
}
