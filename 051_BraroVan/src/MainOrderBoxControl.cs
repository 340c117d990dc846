using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using static I4Framework.Define;

namespace BraroVan
{
    /// <summary>
    /// 下單盒管理: opens the order boxes other widgets ask for, each in a popup OrderBoxWindow. It
    /// keeps one window per box kind (0 OrderBox "F", 1 OrderBoxF2 "F2", 2 BraroVanO2 "O2") and
    /// caller's layout: the next call for the same kind and layout fills and shows that window
    /// again, also after its close button has only hidden it. A window that closes removes itself
    /// through RemoveWin, which also disconnects its box's clients.
    /// </summary>
    public static class MainOrderBoxControl
    {
        private static readonly string[] m_Types = { "F", "F2", "O2" };

        private static readonly Dictionary<string, OrderBoxWindow>[] m_Windows =
        {
            new Dictionary<string, OrderBoxWindow>(),
            new Dictionary<string, OrderBoxWindow>(),
            new Dictionary<string, OrderBoxWindow>(),
        };

        /// <summary>
        /// Shows the order box for a symbol: a spread ("...^...") in OrderBoxF2, any other symbol in
        /// OrderBox, filled by its SetData (type 1 market, 2 limit, 3 stop, 4 stop limit, 98
        /// combination, 99 close the position; account "BrokerID-Account", or "" for the box's own).
        /// userControl is the calling widget; layoutName its layout, whose window is reused.
        /// </summary>
        public static void ShowOrderBox(int type, string symbol, string symbolName, int qty, int side, string price, string account,
            UserControl userControl = null, string layoutName = "")
        {
            Run(() =>
            {
                bool bSpread = symbol != null && symbol.Contains("^");
                OrderBoxWindow win = GetWin(bSpread ? 1 : 0, layoutName);
                if (bSpread)
                    (win.Content as OrderBoxF2).SetData(type, account, symbol, symbolName, qty, side, price);
                else
                    (win.Content as OrderBox).SetData(type, account, symbol, symbolName, qty, side, price);
                Show(win);
            });
        }

        /// <summary>
        /// Shows the two-leg option box (BraroVanO2): type 102 with both legs (symbol, side, month,
        /// strike, call/put "1"/"2"), or type 0 with only the option group.
        /// </summary>
        public static void ShowOrderBoxOPT2(int type, string group, string account, string symbolName,
            string symbol1, string symbol2, int side1, int side2, string month1, string month2,
            string strike1, string strike2, string callPut1, string callPut2, int qty, string price,
            UserControl userControl = null, string layoutName = "")
        {
            Run(() =>
            {
                OrderBoxWindow win = GetWin(2, layoutName);
                (win.Content as BraroVanO2).SetData(type, group, account, symbolName, symbol1, symbol2, side1, side2,
                    month1, month2, strike1, strike2, callPut1, callPut2, qty, price);
                Show(win);
            });
        }

        /// <summary>Forgets a closed window of this manager's (index 0 "F", 1 "F2", 2 "O2") and disconnects its box's clients.</summary>
        public static void RemoveWin(OrderBoxWindow win, int index)
        {
            try
            {
                if (index < 0 || index >= m_Windows.Length) return;
                List<string> keys = m_Windows[index].Where(p => p.Value == win).Select(p => p.Key).ToList();
                // Other parts host their own boxes in an OrderBoxWindow: those are left alone.
                if (keys.Count == 0) return;
                foreach (string key in keys)
                    m_Windows[index].Remove(key);
                object box = win.Content;
                win.Content = null;
                if (box == null) return;
                Func.UnRegisterAllMessage(box);
                TCTradeWrapperAPILib.CTCTradeAPIEx tradeAPI = null;
                GarviRex.LormeLinAPIEx quoteAPI = null;
                if (box is OrderBox orderBox) { tradeAPI = orderBox.TradeAPI; quoteAPI = orderBox.QuoteAPI; orderBox.Dispose(); }
                else if (box is OrderBoxF2 orderBoxF2) { tradeAPI = orderBoxF2.TradeAPI; quoteAPI = orderBoxF2.QuoteAPI; orderBoxF2.Dispose(); }
                else if (box is BraroVanO2 orderBoxO2) tradeAPI = orderBoxO2.TradeAPI;
                new Thread(() => TWTradeController.TradeLib.Disconnect(out bool bLogin, out bool bConnected, tradeAPI, quoteAPI)).Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "MainOrderBoxControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The window of a kind for a layout, created with its box when there is none.</summary>
        private static OrderBoxWindow GetWin(int index, string layoutName)
        {
            string key = layoutName ?? "";
            OrderBoxWindow win;
            // A kept window is shown again while it has its native window (it was only hidden).
            if (m_Windows[index].TryGetValue(key, out win) && PresentationSource.FromVisual(win) != null)
                return win;

            win = new OrderBoxWindow();
            win.SetType(m_Types[index]);
            if (index == 0)
            {
                // OrderBox connects its own trade and quote clients.
                OrderBox box = new OrderBox();
                box.bPopupOrderBox = true;
                // The symbol box is read-only in a popup; its text box exists once the box is loaded.
                box.Loaded += (s, e) => box.IsPopupWindow(true);
                win.Content = box;
            }
            else if (index == 1)
            {
                OrderBoxF2 box = new OrderBoxF2();
                box.TradeAPI = TWTradeController.TradeLib.ConnectEx(out bool bConnected, null, null, null, null, null, null, null, null, null);
                // OrderBoxF2 wires its quote handlers once QuoteAPI is set and builds its exchange
                // and group lists when the client reports its classifications at login, so the
                // client logs in once the box is loaded, its handlers being in by then.
                GarviRex.LormeLinAPIEx quoteAPI = new GarviRex.LormeLinAPIEx();
                box.QuoteAPI = quoteAPI;
                RoutedEventHandler login = null;
                login = (s, e) =>
                {
                    box.Loaded -= login;
                    new Thread(() => TCoreAPI.Quote.Connect(quoteAPI)).Start();
                };
                box.Loaded += login;
                win.Content = box;
            }
            else
            {
                BraroVanO2 box = new BraroVanO2();
                box.TradeAPI = TWTradeController.TradeLib.ConnectEx(out bool bConnected, null, null, null, null, null, null, null, null, null);
                win.Content = box;
            }
            m_Windows[index][key] = win;
            return win;
        }

        private static void Show(OrderBoxWindow win)
        {
            win.Show();
            if (win.WindowState == WindowState.Minimized)
                win.WindowState = WindowState.Normal;
            win.Activate();
        }

        /// <summary>Runs on the UI thread (the callers may be on a worker); failures are logged.</summary>
        private static void Run(Action action)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(action);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, "MainOrderBoxControl", ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
