/*
 * Provides a dialog for closing one position. It shows the position's bid and ask, lets the user
 * pick a long or short quantity and an optional tick offset, and sends closing orders through the
 * trade API. The constructor starts two background threads. One connects a quote client, which
 * writes bid and ask into the PositionData and refreshes the labels. The other opens a trade
 * connection, whose ready message loads the order-type matrix that decides which time-in-force
 * choices are shown. The Bid, Ask and Market buttons all go through ClosePosition, which routes
 * stock symbols to CloseStockPosition and futures or option symbols to CloseFutureOptionPosition,
 * and callback work that touches controls is posted through the Dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.Generic;
using TCoreAPI;
using System.Linq;
using I4Framework;
using System.Threading;
using Newtonsoft.Json.Linq;
using System.Windows.Threading;

namespace Order
{
    /// <summary>
    /// ClosePositionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ClosePositionWindow : Window
    {
        /// <summary>
        /// Null until the constructor's background thread assigns a connection; ClosePosition and
        /// CloseStockPosition treat null as not connected.
        /// </summary>
        private TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI = null;
        /// <summary>
        /// This window's own quote client. Quote.Init creates it on a background thread, and it is
        /// handed back to Quote.UnInit when the window closes. Its callbacks are
        /// QuoteAPI_OnCommandMsg and QuoteAPI_OnQuoteData.
        /// </summary>
        private GarviRex.LormeLinAPIEx QuoteAPI = null;
        /// <summary>
        /// The position being closed. It is also the DataContext, and the quote callback writes
        /// fresh Bid and Ask strings into it.
        /// </summary>
        private PositionData pdata = null;
        /// <summary>
        /// Static, so every instance of this window shares one dictionary. It maps an order-type
        /// key from the broker's matrix to its allowed time-in-force codes, e.g. "LIMIT" →
        /// ["ROD","IOC"]. SetOrderTypeMatrix clears and refills it, while the futures market path
        /// adds to it without clearing.
        /// </summary>
        private static Dictionary<string, List<string>> dict_orderTypeMatrix = new Dictionary<string, List<string>>();

        /// <summary>
        /// Builds the window for one position. The connection threads start before pdata is
        /// assigned. The event handlers are wired before SetData, so the values SetData writes into
        /// the spinners and radio buttons refresh the labels through SetButton straight away.
        /// </summary>
        public ClosePositionWindow(PositionData data)
        {
            this.InitializeComponent();

            // Both fields are always null at this point, so both threads always start. The quote
            // thread connects this window's own quote client; the symbol is subscribed here once
            // pdata is set, or when the client reports it is connected.
            if (QuoteAPI == null)
            {
                new Thread(() => {
                    try
                    {
                        // Quote.Init gets the current client and the two callbacks and returns the
                        // client to keep. The same callback pair is passed to Quote.UnInit in
                        // ClosePositionWindow_Closed.
                        QuoteAPI = Quote.Init(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
                        if (QuoteAPI != null && pdata != null)
                        {
                            Quote.SubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, pdata.Symbol);
                        }
                    }
                    catch (Exception e)
                    {
                        // Failures are only logged. QuoteAPI may then stay null, and the window
                        // opens without a subscription from this thread.
                        Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }).Start();
            }

            if (TradeAPI == null)
            {
                new Thread(() => {
                    try
                    {
                        // Requests a trade connection with the REFRESH_ login type; a null result
                        // means no connection is available.
                        TradeAPI = Trade.GetConnection(Define.TradeLoginType.REFRESH_);
                        if (TradeAPI != null)
                        {
                            // A CONNECT_READY message can only trigger SetOrderTypeMatrix once
                            // this handler is attached.
                            TradeAPI.OnCommandMsg += new TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler(TradeAPI_OnCommandMsg);
                        }
                        else
                        {
                            // With no connection, a message asks the application to try the host
                            // service again. TradeAPI stays null, so CloseStockPosition later
                            // passes its order on by message instead of sending it.
                            Func.SendMessage(this, Define.MessageType.TRY_SUBMGR_HOST_SERVICE_AGAIN);
                        }
                    }
                    catch (Exception e)
                    {
                        Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
                    }
                }).Start();
            }

            pdata = data;
            // DataContext lets the XAML bindings read the position's fields.
            this.DataContext = pdata;

            this.Closed += ClosePositionWindow_Closed;

            // Every change to quantity, side, tick value or tick checkbox goes through SetButton,
            // so the captions and the tick price preview follow the current inputs.
            intUpDown_longQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_longQty_ValueChanged);
            intUpDown_shortQty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_shortQty_ValueChanged);
            radioButton_long.Checked += new RoutedEventHandler(radioButton_long_Checked);
            radioButton_short.Checked += new RoutedEventHandler(radioButton_short_Checked);
            checkBox_tick.Click += new RoutedEventHandler(checkBox_tick_Click);
            intUpDown_tick.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_tick_ValueChanged);
            // Each price button forwards its own code to ClosePosition: bid 0, ask 1, market 2.
            btn_bid.Click += new RoutedEventHandler(btn_bid_Click);
            btn_ask.Click += new RoutedEventHandler(btn_ask_Click);
            btn_market.Click += new RoutedEventHandler(btn_market_Click);

            // The dark theme swaps in the black window style, shows the separator line and gives
            // the bid and ask buttons the square style; other themes keep the XAML styles.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                line.Visibility = Visibility.Visible;
                btn_bid.Style = Func.GetResource("ButtonSquare") as Style;
                btn_ask.Style = Func.GetResource("ButtonSquare") as Style;
            }

            // Fills in the quantities and selects a side. It must come after the handler wiring
            // above so the captions update.
            SetData();
        }

        /// <summary>
        /// Handles trade host messages. Only the connection-status type with CONNECT_READY is acted
        /// on, and it loads the order-type matrix for this symbol; every other message is ignored.
        /// </summary>
        private void TradeAPI_OnCommandMsg(int nMsgType, int nMsgCode, string strMsgString)
        {
            try
            {
                if (nMsgType == (int)Define.MsgType.HOST_CONNECT_STATUS_MSG_TYPE)
                {
                    switch (nMsgCode)
                    {
                        case (int)Define.TradeConnectionStatus.CONNECT_READY:
                            // Runs on whichever thread raises the event; SetOrderTypeMatrix posts
                            // its control changes to the Dispatcher.
                            SetOrderTypeMatrix();
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Quote host status handler. On CONNECT_READY it subscribes the symbol from a new thread,
        /// so the callback returns without waiting on the subscription call.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)Define.MsgType.HOST_CONNECT_STATUS_MSG_TYPE)
                {
                    switch (MsgCode)
                    {
                        case (int)Define.QuoteConnectionStatus.CONNECT_READY:
                            new Thread(() => {
                                try
                                {
                                    // Either value can still be null if the ready message arrives
                                    // before construction finishes; in that case no subscription
                                    // is made here.
                                    if (QuoteAPI != null && pdata != null)
                                    {
                                        Quote.SubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, pdata.Symbol);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
                                }
                            }).Start();
                            break;

                        // A connection break needs no action here, because the next CONNECT_READY
                        // repeats the subscription.
                        case (int)Define.QuoteConnectionStatus.CONNECT_BREAK:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Quantity changes only refresh the captions. The order quantity itself is read from the
        /// spinners when a price button is clicked.
        /// </summary>
        private void intUpDown_shortQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        /// <summary>
        /// Same as the short-quantity handler.
        /// </summary>
        private void intUpDown_longQty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        private void ClosePositionWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                // Releases the subscription for this symbol and the window's quote client when the
                // window closes.
                if (pdata != null)
                    Quote.UnSubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, pdata.Symbol);
                // Passes the same callback pair that Quote.Init received and stores whatever
                // UnInit returns back into QuoteAPI.
                QuoteAPI = Quote.UnInit(QuoteAPI, QuoteAPI_OnCommandMsg, QuoteAPI_OnQuoteData);
            }
            catch (Exception ex)
            {
                // The window has already closed at this point, so errors are only logged.
                Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared entry point of the three price buttons, with type 0 = Bid, 1 = Ask and 2 =
        /// Market. It reads the broker's price-type matrix and may confirm a market order. It then
        /// converts the button code to a price_type, collects quantity and tick, and routes by
        /// symbol prefix. The window closes after routing, except when the user declines the market
        /// confirmation or no market-style order type is supported.
        /// </summary>
        private void ClosePosition(int type)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                // Uppercased matrix of price types supported for this broker, account and symbol.
                // It is an empty string when there is no trade connection, which sends a market
                // close into the unsupported branch below.
                string matrix = TradeAPI != null ? TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, (int)Define.SlicedMatrixType.PRICE_TYPE).ToUpper() : "";
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[ClosePosition] brokerid=" + pdata.BrokerID + " account=" + pdata.Account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + matrix);
                matrix = matrix.ToUpper();

                int tick = 0;
                // The tick offset only counts while the tick checkbox is checked. A tick of 0
                // makes the order builders take the branches that set no ChasePrice.
                if ((bool)checkBox_tick.IsChecked)
                {
                    tick = intUpDown_tick.Value.Value;
                }

                // Market only: a second matrix query of the OTHER kind. An exact reply of "FALSE"
                // (any case) raises a dialog naming the symbol, and an explicit negative answer
                // returns with the window still open. A null dialog result counts as going ahead.
                if (type == 2 && TradeAPI != null)
                {
                    string test = TradeAPI.GetOrderTypeMatrix(pdata.BrokerID, pdata.Account, pdata.Symbol, (int)Define.SlicedMatrixType.OTHER).ToUpper();
                    if (test.ToUpper() == "FALSE")
                    {
                        string name = Util.GetSymbolName(pdata.Symbol);
                        Window wnd = Util.ShowDialogMessage((int)Define.MessageBoxType.NETWORK_TIMEOUT_MARKEDFORQUERY, name, Window.GetWindow(this));
                        if (wnd.DialogResult != null && wnd.DialogResult == false)
                            return;
                    }
                }

                // Maps the button code to the price_type codes the builders use (see their param
                // notes): Bid button 0 → 1, Ask 1 → 2, Market 2 → 0. Any other code keeps 0 and is
                // handled as market.
                int price_type = 0;
                if (type == 0) //Bid
                {
                    price_type = 1;
                }
                else if (type == 1) //Ask
                {
                    price_type = 2;
                }
                else if (type == 2) //Market
                {
                    price_type = 0;
                }

                // A market close needs a market-style type in the matrix, checked in the order
                // MARKET, 5LVLMKT, BST. For example, "LIMIT:ROD;5LVLMKT:IOC" has no MARKET but has
                // 5LVLMKT, giving price_type 3. If none match, a dialog owned by the main window
                // says so and the method returns with this window still open.
                if (price_type == 0)
                {
                    if (matrix.Contains("MARKET"))
                    {
                        price_type = 0;
                    }
                    else if (matrix.Contains("5LVLMKT"))
                    {
                        price_type = 3;
                    }
                    else if (matrix.Contains("BST"))
                    {
                        price_type = 4;
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, pdata.Symbol + " 平倉支援單別找不到 OrderTypeMatrix=" + matrix);
                        DialogWindow wnd = new DialogWindow((int)Define.MessageBoxType.CONFIRM, true);
                        wnd.Owner = Prop.MainWindow;
                        wnd.text1.Text = Func.GetResource("CloseAllPosition.k11", "Order type not support").ToString() + Environment.NewLine + "(" + pdata.ProductName + ")";
                        wnd.ShowDialog();
                        return;
                    }
                }

                // The quantity comes from the spinner of whichever side's radio button is
                // selected.
                int qty = 0;
                if ((bool)radioButton_long.IsChecked)
                    qty = intUpDown_longQty.Value.Value;
                else
                    qty = intUpDown_shortQty.Value.Value;

                // Stock symbols start with "TC.S.". They are closed only when the position has a
                // positive Qty and a positive LongAvailable; otherwise nothing is sent, only
                // logged, and the window still closes.
                if (pdata.Symbol.StartsWith("TC.S."))
                {
                    if (pdata.Qty > 0 && pdata.LongAvailable > 0)
                    {
                        // For stocks the side comes from the position, not the radio buttons.
                        // CloseStockPosition reads 1 as sell and 2 as buy, so a long position (1)
                        // is closed with a sell and a short (2) with a buy.
                        int side = pdata.Side; // 1=long 2=short
                        CloseStockPosition(pdata, qty, side, price_type, tick);
                    }
                    else
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, pdata.Symbol + " 不可平倉 Qty=" + pdata.Qty + " LongAvailable=" + pdata.LongAvailable);
                    }
                }
                else if (pdata.Symbol.StartsWith("TC.F.") || pdata.Symbol.StartsWith("TC.O."))
                {
                    // Futures ("TC.F.") and options ("TC.O.") take the side from the radio button.
                    // Long selected gives 1 (close a long by selling) and short gives 2 (close a
                    // short by buying). Symbols with any other prefix send nothing.
                    if ((bool)radioButton_long.IsChecked)
                    {
                        int side = 1; // 1=平多 2=平空
                        CloseFutureOptionPosition(pdata, qty, side, price_type, tick);
                    }
                    else
                    {
                        int side = 2; // 1=平多 2=平空
                        CloseFutureOptionPosition(pdata, qty, side, price_type, tick);
                    }
                }

                // Reached after any routing, including when a builder showed a rejection dialog or
                // threw and logged, so the window closes in those cases too.
                Close();
            }
            catch (Exception e)
            {
                // An exception here, such as reading an empty nullable spinner value, is logged
                // and leaves the window open.
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <param name="side">1=Sell，2=Buy</param>
        /// <param name="price_type">0=Market、1=Bid、2=Ask、3=5LVLMKT、4=BST</param>
        private void CloseStockPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            // Builds one stock NOPStock order in this sequence. Common fields are set first. The
            // price type then sets OrderType, TimeInForce, Price and an optional ChasePrice. Side
            // and a JSON note in UserKey2 come next. Finally the order is sent, or with no trade
            // connection it is passed on by message.
            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerID = pdata.BrokerID;

                TCTradeWrapperAPILib.NOPStock order = new TCTradeWrapperAPILib.NOPStock();
                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerID;
                order.Account = account;
                // The whole quantity goes into one order; the stock path does not split it the way
                // the futures path does.
                order.OrderQty = System.Convert.ToInt32(qty);
                // The strategy text is a localized resource with a fallback. UserKey1 carries the
                // member id and UserKey3 tags the order as coming from the order ticket.
                order.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                order.UserKey1 = Member.MemberID;
                order.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    // Market is sent as IOC with price "0".
                    case 0: //Market
                        order.OrderType = (int)Define.StockOrderType.Market;
                        order.TimeInForce = (int)Define.TimeInForce.IOC;
                        order.Price = "0";
                        break;
                    case 1: //Bid
                        // Index 0 of the time-in-force box leaves TimeInForce unset. Indices 1–3
                        // are written in directly as the TimeInForce code, so the box's item order
                        // has to line up with those codes.
                        if (combobox_tif.SelectedIndex > 0)
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        // The displayed bid string is converted to the trade price format and sent
                        // as text.
                        order.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        // With a tick offset, a sell becomes a Limit order with a chase
                        // instruction and a buy becomes TickToUp.
                        if (tick != 0)
                        {
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.StockOrderType.Limit;
                                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(instrumentInfo.TickSize, out tickSize);
                                // The tick size text is scaled by 10^10, truncated to a long, and
                                // joined with the tick count as "interval|ticks|1|M". For TickSize
                                // "0.01" and tick 3 this gives 100000000 and "100000000|3|1|M". If
                                // TickSize does not parse, tickSize stays 0 and the interval part
                                // is "0".
                                long interval = (long)(tickSize * 10000000000m);
                                string chase = interval.ToString() + "|" + tick.ToString() + "|1|M";
                                order.ChasePrice = chase;
                            }
                            else if (side == 2) //buy
                            {
                                order.OrderType = (int)Define.StockOrderType.TickToUp;
                            }
                        }
                        else
                        {
                            // Without a tick offset, a sell uses BIDLimit and a buy uses TickToUp.
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.StockOrderType.BIDLimit;
                            }
                            else //buy
                            {
                                order.OrderType = (int)Define.StockOrderType.TickToUp;
                            }
                        }
                        break;
                    case 2: //Ask
                        if (combobox_tif.SelectedIndex > 0)
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        order.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        // The ask case swaps roles with the bid case. With a tick offset, the buy
                        // gets the Limit order with the chase string and the sell gets TickToUp
                        // with Synthetic set to Buy.
                        if (tick != 0)
                        {
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.StockOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                            else if (side == 2) //buy
                            {
                                order.OrderType = (int)Define.StockOrderType.Limit;
                                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(instrumentInfo.TickSize, out tickSize);
                                long interval = (long)(tickSize * 10000000000m);
                                string chase = interval.ToString() + "|" + tick.ToString() + "|1|M";
                                order.ChasePrice = chase;
                            }
                        }
                        else
                        {
                            // Without a tick offset, both sides set Synthetic to Buy; the sell
                            // uses TickToUp and the buy uses BIDLimit.
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.StockOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                            else //buy
                            {
                                order.OrderType = (int)Define.StockOrderType.BIDLimit;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                        }
                        break;
                    // 5LVLMKT and BST, chosen when the matrix has no MARKET, map to
                    // CrossMarketLimit and OddLotLimit respectively, both IOC at price "0".
                    case 3: //5LVLMKT
                        order.OrderType = (int)Define.StockOrderType.CrossMarketLimit;
                        order.TimeInForce = (int)Define.TimeInForce.IOC;
                        order.Price = "0";
                        break;
                    case 4: //BST
                        order.OrderType = (int)Define.StockOrderType.OddLotLimit;
                        order.TimeInForce = (int)Define.TimeInForce.IOC;
                        order.Price = "0";
                        break;
                }

                string webLog = "";
                // Side 1 sends SELL and 2 sends BUY. Any other value leaves Side unset and the
                // note without a verb.
                if (side == 1) //sell
                {
                    order.Side = (int)Define.TradeCenterSide.SELL;
                    webLog = "Sell";
                }
                else if (side == 2) //buy
                {
                    order.Side = (int)Define.TradeCenterSide.BUY;
                    webLog = "Buy";
                }
                webLog += " Qty=" + qty;
                // UserKey2 carries a compact JSON note; for example, side 1 and qty 5 give
                // {"MSG":"Sell Qty=5"}.
                JObject json = new JObject();
                json["MSG"] = webLog;
                order.UserKey2 = json.ToString(Newtonsoft.Json.Formatting.None);

                if (TradeAPI != null)
                {
                    // A zero or negative quantity returns here without sending or showing
                    // anything.
                    if (order.OrderQty <= 0)
                        return;

                    // A negative return code is a rejection. It is turned into a message, logged,
                    // and shown in a modal dialog owned by the main window.
                    int ret = TradeAPI.NewOrder2(8, order);
                    // Logs every order field after the send attempt, whatever the result.
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] ●[Exchange]" + order.Exchange.ToString() + " ●[Security]" + order.Security.ToString() + " ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());

                    if (ret < 0)
                    {
                        string msg = Util.GetNewOrderErrorMsg(ret);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + msg + " symbol = " + order.Symbol);
                        DialogWindow wnd = new DialogWindow((int)Define.MessageBoxType.CONFIRM, true);
                        wnd.Owner = Prop.MainWindow;
                        wnd.text1.Text = msg + Environment.NewLine + "(" + pdata.ProductName + ")";
                        wnd.ShowDialog();
                    }
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseStockPosition] TradeAPI is null");
                    // With no trade connection, the finished order is passed on by message for
                    // another part of the application to send. The quantity check above does not
                    // run on this path.
                    Func.SendMessage(this, Define.MessageType.SEND_STOCKORDERNOP, order, "Order.UserControl4.ClosePosition");
                }
            }
            catch (Exception e)
            {
                // Exceptions are only logged, and ClosePosition still closes the window
                // afterwards.
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }


        /// <param name="side">1=Sell，2=Buy</param>
        /// <param name="price_type">0=Market、1=Bid、2=Ask、3=5LVLMKT、4=BST</param>
        private void CloseFutureOptionPosition(PositionData pdata, int qty, int side, int price_type, int tick)
        {
            // Builds one NOPFutOpt order and may send it twice: up to the normally closable
            // quantity with PositionEffect CLOSE, then any remainder with
            // SELL_CLOSE_OR_CLOSE_TODAY. The price-type settings follow the stock builder, except
            // the market case, which takes its time-in-force from the broker matrix.
            try
            {
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerID = pdata.BrokerID;

                // The same order object is reused for each send; PositionEffect, OrderQty,
                // SlicedType and DiscloseQty are rewritten before each one.
                TCTradeWrapperAPILib.NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();
                order.Symbol = pdata.Symbol;
                order.BrokerID = brokerID;
                order.Account = account;
                order.Strategy = Func.GetResource("CancelPositionStrategy", "Close Position").ToString();
                order.UserKey1 = Member.MemberID;
                order.UserKey3 = "OrderTicket";

                switch (price_type)
                {
                    case 0: //Market
                        // Market re-reads the price-type matrix without uppercasing it. It parses
                        // ';'-separated "KEY:a,b" entries into the shared static dictionary,
                        // overwriting keys already present but not removing others.
                        order.OrderType = (int)Define.FutOptOrderType.Market;
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix start...");
                        // There is no null check on TradeAPI here. With no connection the call
                        // throws, the outer catch logs it, and no order is sent.
                        string matrix = TradeAPI.GetOrderTypeMatrix(brokerID, account, order.Symbol, (int)Define.SlicedMatrixType.PRICE_TYPE);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix=" + matrix);
                        string[] array = matrix.Split(';');
                        foreach (var item in array)
                        {
                            // Empty pieces, such as after a trailing ';', are skipped. A piece
                            // with no ':' makes s[1] throw, which ends the method in the outer
                            // catch without sending.
                            if (item != "")
                            {
                                string[] s = item.Split(':');
                                List<string> result = s[1].Split(',').ToList();
                                dict_orderTypeMatrix[s[0]] = result;
                            }
                        }
                        // The time-in-force preference for MARKET is ROD, then IOC, then FOK. For
                        // "MARKET:IOC,FOK;LIMIT:ROD" the list is [IOC, FOK] and IOC is chosen.
                        // With no MARKET key, or none of the three codes in its list, TimeInForce
                        // stays unset; the key lookup is case-sensitive.
                        if (dict_orderTypeMatrix.ContainsKey("MARKET"))
                        {
                            List<string> result = dict_orderTypeMatrix["MARKET"];
                            if (result.Contains("ROD"))
                                order.TimeInForce = (int)Define.TimeInForce.ROD;
                            else if (result.Contains("IOC"))
                                order.TimeInForce = (int)Define.TimeInForce.IOC;
                            else if (result.Contains("FOK"))
                                order.TimeInForce = (int)Define.TimeInForce.FOK;
                        }
                        order.Price = "0";
                        break;
                    case 1: //Bid
                        // Same rule as the stock path: a non-zero box index becomes the
                        // TimeInForce code directly.
                        if (combobox_tif.SelectedIndex > 0)
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        order.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Bid).ToString();
                        // Bid with a tick offset: a sell becomes Limit with the chase string built
                        // as in the stock path (e.g. "100000000|3|1|M" for tick size 0.01 and 3
                        // ticks), and a buy becomes TickToUp with Synthetic Buy.
                        if (tick != 0)
                        {
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.FutOptOrderType.Limit;
                                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(instrumentInfo.TickSize, out tickSize);
                                long interval = (long)(tickSize * 10000000000m);
                                string chase = interval.ToString() + "|" + tick.ToString() + "|1|M";
                                order.ChasePrice = chase;
                            }
                            else if (side == 2) //buy
                            {
                                order.OrderType = (int)Define.FutOptOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                        }
                        else
                        {
                            // Without a tick offset, a sell uses BIDLimit and a buy uses TickToUp,
                            // both with Synthetic Buy.
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.FutOptOrderType.BIDLimit;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                            else //buy
                            {
                                order.OrderType = (int)Define.FutOptOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                        }
                        break;
                    case 2: //Ask
                        if (combobox_tif.SelectedIndex > 0)
                            order.TimeInForce = combobox_tif.SelectedIndex;
                        order.Price = Util.ConvertToTrade(pdata.Symbol, pdata.Ask).ToString();
                        // Ask with a tick offset: a sell is TickToUp with Synthetic Buy and a buy
                        // is Limit with the chase string. Without an offset, a sell is TickToUp
                        // and a buy is BIDLimit, both with Synthetic Buy.
                        if (tick != 0)
                        {
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.FutOptOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                            else if (side == 2) //buy
                            {
                                order.OrderType = (int)Define.FutOptOrderType.Limit;
                                Util.InstrumentInfo instrumentInfo = Util.GetInstrumentInfo(pdata.Symbol);
                                decimal tickSize = 0;
                                decimal.TryParse(instrumentInfo.TickSize, out tickSize);
                                long interval = (long)(tickSize * 10000000000m);
                                string chase = interval.ToString() + "|" + tick.ToString() + "|1|M";
                                order.ChasePrice = chase;
                            }
                        }
                        else
                        {
                            if (side == 1) //sell
                            {
                                order.OrderType = (int)Define.FutOptOrderType.TickToUp;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                            else //buy
                            {
                                order.OrderType = (int)Define.FutOptOrderType.BIDLimit;
                                order.Synthetic = (int)Define.Synthetic.Buy;
                            }
                        }
                        break;
                    // Alternative market types, reached only when ClosePosition found no MARKET
                    // entry: CrossMarketLimit or OddLotLimit, each IOC at price "0".
                    case 3: //5LVLMKT
                        order.OrderType = (int)Define.FutOptOrderType.CrossMarketLimit;
                        order.TimeInForce = (int)Define.TimeInForce.IOC;
                        order.Price = "0";
                        break;
                    case 4: //BST
                        order.OrderType = (int)Define.FutOptOrderType.OddLotLimit;
                        order.TimeInForce = (int)Define.TimeInForce.IOC;
                        order.Price = "0";
                        break;
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " GetOrderTypeMatrix break...");

                string webLog = "";
                // Side 1 sends SELL and 2 sends BUY, and the JSON note is built as in the stock
                // path.
                if (side == 1) //sell
                {
                    order.Side = (int)Define.TradeCenterSide.SELL;
                    webLog = "Sell";
                }
                else if (side == 2) //buy
                {
                    order.Side = (int)Define.TradeCenterSide.BUY;
                    webLog = "Buy";
                }
                webLog += " Qty=" + qty;
                JObject json = new JObject();
                json["MSG"] = webLog;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " userkey2 start...");
                order.UserKey2 = json.ToString(Newtonsoft.Json.Formatting.None);
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " userkey2 end...");

                // normal_qty is how much can be closed with a plain CLOSE. For a long it is all of
                // LongAvailable; for a short it is ShortAvailable minus Covered, floored at 0.
                int normal_qty = 0;
                if (side == 1) //平多
                {
                    normal_qty = pdata.LongAvailable;
                }
                else //平空
                {
                    normal_qty = Math.Max(0, pdata.ShortAvailable - pdata.Covered);
                }
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " normal_qty=" + normal_qty + "normal_qty...end");
                // A request above normal_qty is split. Example: short, ShortAvailable 8, Covered
                // 3, qty 7 gives normal_qty 5, so 5 go out as CLOSE and the remaining 2 as
                // SELL_CLOSE_OR_CLOSE_TODAY. With normal_qty 0, the quantity check skips the first
                // send and the whole qty goes in the second order.
                if (qty > normal_qty)
                {
                    order.PositionEffect = (int)Define.PositionEffect.CLOSE;
                    order.OrderQty = normal_qty;
                    order.SlicedType = (int)Define.SlicedType.NO_SLICED;
                    order.DiscloseQty = 0;
                    // Option symbols starting with "TC.O.SSE" are released in slices. Bid or Ask
                    // orders above 10 disclose 10 at a time, and other price types above 5
                    // disclose 5. For example, a Bid close of 12 gets SlicedType DISCLOSED with
                    // DiscloseQty 10, while a market close of 4 stays unsliced.
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (order.OrderQty > 5)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 5;
                            }
                        }
                    }
                    // An order is sent only with a connection and a positive quantity. Unlike the
                    // stock path, there is no message hand-off when TradeAPI is null.
                    if (TradeAPI != null && order.OrderQty > 0)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 start...");
                        int ret = TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 end...");
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());
                        // A rejection shows its dialog before the second part is tried; the second
                        // order is sent whatever the first result was.
                        if (ret < 0)
                        {
                            string msg = Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + msg + " symbol = " + order.Symbol);
                            DialogWindow wnd = new DialogWindow((int)Define.MessageBoxType.CONFIRM, true);
                            wnd.Owner = Prop.MainWindow;
                            wnd.text1.Text = msg + Environment.NewLine + "(" + pdata.ProductName + ")";
                            wnd.ShowDialog();
                        }
                    }
                    // The second part is the remainder, qty − normal_qty, which is positive here
                    // because qty > normal_qty. Slicing is recomputed for this quantity.
                    order.PositionEffect = (int)Define.PositionEffect.SELL_CLOSE_OR_CLOSE_TODAY;
                    order.OrderQty = qty - normal_qty;
                    order.SlicedType = (int)Define.SlicedType.NO_SLICED;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (order.OrderQty > 5)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 5;
                            }
                        }
                    }
                    if (TradeAPI != null && order.OrderQty > 0)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 start...");
                        int ret = TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 end...");
                        if (ret < 0)
                        {
                            string msg = Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + msg + " symbol = " + order.Symbol);
                            DialogWindow wnd = new DialogWindow((int)Define.MessageBoxType.CONFIRM, true);
                            wnd.Owner = Prop.MainWindow;
                            wnd.text1.Text = msg + Environment.NewLine + "(" + pdata.ProductName + ")";
                            wnd.ShowDialog();
                        }
                    }
                }
                else
                {
                    // Within normal_qty a single CLOSE order carries the whole qty, with the same
                    // slicing rule.
                    order.PositionEffect = (int)Define.PositionEffect.CLOSE;
                    order.OrderQty = qty;
                    order.SlicedType = (int)Define.SlicedType.NO_SLICED;
                    order.DiscloseQty = 0;
                    if (order.Symbol.StartsWith("TC.O.SSE"))
                    {
                        if (price_type == 1 || price_type == 2)
                        {
                            if (order.OrderQty > 10)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 10;
                            }
                        }
                        else
                        {
                            if (order.OrderQty > 5)
                            {
                                order.SlicedType = (int)Define.SlicedType.DISCLOSED;
                                order.DiscloseQty = 5;
                            }
                        }
                    }
                    // A qty of 0 or less sends nothing.
                    if (TradeAPI != null && order.OrderQty > 0)
                    {
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] ●[Symbol]" + order.Symbol.ToString() + " ●[BrokerID]" + order.BrokerID.ToString() + " ●[Account]" + order.Account.ToString() + " ●[OrderQty]" + order.OrderQty.ToString() + " ●[UserKey1]" + order.UserKey1.ToString() + " ●[UserKey2]" + order.UserKey2.ToString() + " ●[UserKey3]" + order.UserKey3.ToString() + " ●[Side]" + order.Side.ToString() + " ●[OrderType]" + order.OrderType.ToString() + " ●[PositionEffect]" + order.PositionEffect.ToString() + " ●[TimeInForce]" + order.TimeInForce.ToString() + " ●[Price]" + order.Price.ToString() + " ●[ChasePrice]" + order.ChasePrice.ToString() + " ●[StopPrice]" + order.StopPrice.ToString() + " ●[TouchPrice]" + order.TouchPrice.ToString() + " ●[TouchField]" + order.TouchField.ToString() + " ●[TouchCondition]" + order.TouchCondition.ToString() + " ●[GroupType]" + order.GroupType.ToString() + " ●[GroupID]" + order.GroupID.ToString() + " ●[ExtCommands]" + order.ExtCommands.ToString() + " ●[Synthetic]" + order.Synthetic.ToString());
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 start...");
                        int ret = TradeAPI.NewOrder2(9, order);
                        Func.SystemLogger(Define.LogStatus.DEBUG, this, "[CloseFutureOptionPosition] brokerid=" + brokerID + " account=" + account + " symbol=" + order.Symbol + " NewOrder2 end...");
                        if (ret < 0)
                        {
                            string msg = Util.GetNewOrderErrorMsg(ret);
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[New Order] error message = " + msg + " symbol = " + order.Symbol);
                            DialogWindow wnd = new DialogWindow((int)Define.MessageBoxType.CONFIRM, true);
                            wnd.Owner = Prop.MainWindow;
                            wnd.text1.Text = msg + Environment.NewLine + "(" + pdata.ProductName + ")";
                            wnd.ShowDialog();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only logged; ClosePosition still closes the window afterwards.
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void btn_market_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(2);
        }

        private void btn_ask_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(1);
        }

        private void btn_bid_Click(object sender, RoutedEventArgs e)
        {
            ClosePosition(0);
        }

        /// <summary>
        /// Changing the tick offset or the checkbox recalculates the tick price preview.
        /// </summary>
        private void intUpDown_tick_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            SetButton();
        }

        private void checkBox_tick_Click(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// Switching sides swaps the Buy/Sell captions and the quantity shown.
        /// </summary>
        private void radioButton_short_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        private void radioButton_long_Checked(object sender, RoutedEventArgs e)
        {
            SetButton();
        }

        /// <summary>
        /// Refreshes the button captions from the selected side and quantity. When the tick box is
        /// checked, it also previews the price reached by moving the tick offset from the current
        /// bid or ask. It is called by the input handlers and, through the Dispatcher, after each
        /// quote update.
        /// </summary>
        private void SetButton()
        {
            try
            {
                int qty = 0;
                if ((bool)radioButton_long.IsChecked)
                    qty = intUpDown_longQty.Value.Value;
                else
                    qty = intUpDown_shortQty.Value.Value;

                // Closing a long is a sell and closing a short is a buy, so the captions read Sell
                // or Buy. Both rows show the current bid and ask strings.
                if ((bool)radioButton_long.IsChecked)
                {
                    text_bidQty.Text = Func.GetResource("ClosePositionWindow.k18", "Sell").ToString() + " " + qty;
                    text_bid.Text = "@" + Func.GetResource("ClosePositionWindow.k15", "Bid ").ToString() + " " + pdata.Bid;
                    text_askQty.Text = Func.GetResource("ClosePositionWindow.k18", "Sell").ToString() + " " + qty;
                    text_ask.Text = "@" + Func.GetResource("ClosePositionWindow.k16", "Ask ").ToString() + " " + pdata.Ask;
                    btn_market.Content = Func.GetResource("ClosePositionWindow.k14", "Sell").ToString();
                }
                else
                {
                    text_bidQty.Text = Func.GetResource("ClosePositionWindow.k17", "Buy").ToString() + " " + qty;
                    text_bid.Text = "@" + Func.GetResource("ClosePositionWindow.k15", "Bid ").ToString() + " " + pdata.Bid;
                    text_askQty.Text = Func.GetResource("ClosePositionWindow.k17", "Buy").ToString() + " " + qty;
                    text_ask.Text = "@" + Func.GetResource("ClosePositionWindow.k16", "Ask ").ToString() + " " + pdata.Ask;
                    btn_market.Content = Func.GetResource("ClosePositionWindow.k13", "Buy").ToString();
                }

                // The tick spinner and the time-in-force box can be used only while the tick box
                // is checked.
                if ((bool)checkBox_tick.IsChecked)
                {
                    intUpDown_tick.IsEnabled = true;
                    combobox_tif.IsEnabled = true;
                    string tick = Math.Abs(intUpDown_tick.Value.Value).ToString();
                    // The preview direction follows pdata.Side, not the radio button. For a long,
                    // a positive offset moves below the bid: offset 2 becomes "-2" and offset -3
                    // becomes "+3". The signed text is parsed back to an int for
                    // Util.GetPriceByTick.
                    if (pdata.Side == 1) //long
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "-" + tick;
                        else
                            tick = "+" + tick;

                        decimal bid = 0;
                        // An empty or unparsable bid, such as after a missing quote, leaves bid at
                        // 0 before the tick move.
                        decimal.TryParse(pdata.Bid, out bid);
                        decimal price = Util.GetPriceByTick(pdata.Symbol, bid, int.Parse(tick));
                        text_bidTick.Text = Func.GetResource("ClosePositionWindow.k12", "").ToString() + " " + price;
                        text_bidTick.Visibility = Visibility.Visible;
                        text_askTick.Visibility = Visibility.Collapsed;
                    }
                    else if (pdata.Side == 2) //short
                    {
                        if (intUpDown_tick.Value.Value >= 0)
                            tick = "+" + tick;
                        else
                            tick = "-" + tick;

                        decimal ask = 0;
                        decimal.TryParse(pdata.Ask, out ask);
                        decimal price = Util.GetPriceByTick(pdata.Symbol, ask, int.Parse(tick));
                        text_askTick.Text = Func.GetResource("ClosePositionWindow.k12", "").ToString() + " " + price;
                        text_askTick.Visibility = Visibility.Visible;
                        text_bidTick.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // When unchecked, both tick preview lines are hidden.
                    intUpDown_tick.IsEnabled = false;
                    combobox_tif.IsEnabled = false;
                    text_bidTick.Visibility = Visibility.Collapsed;
                    text_askTick.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Initial fill from the position; with a null pdata nothing happens. Setting Value and
        /// IsChecked fires the handlers wired in the constructor, so SetButton reruns with the new
        /// values.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (pdata == null)
                    return;

                try
                {
                    SetButton();

                    // The window title is the localized caption followed by the product.
                    Title = Func.GetResource("ClosePositionWindow.k01", "Close Position") + " - " + pdata.Product;

                    // A side with nothing available keeps its panel as the XAML defines it. A side
                    // with quantity starts at its full available amount with a minimum of 1.
                    // Example: LongAvailable 3 and ShortAvailable 2 give a long spinner of 3, a
                    // short spinner of 2, and long selected.
                    if (pdata.LongAvailable > 0)
                    {
                        stackPanel_long.IsEnabled = true;
                        intUpDown_longQty.Minimum = 1;
                        intUpDown_longQty.Value = pdata.LongAvailable;
                        radioButton_long.IsChecked = true;
                    }

                    if (pdata.ShortAvailable > 0)
                    {
                        stackPanel_short.IsEnabled = true;
                        intUpDown_shortQty.Minimum = 1;
                        intUpDown_shortQty.Value = pdata.ShortAvailable;
                        // Short is selected only when long was not, so long wins when both sides
                        // have quantity.
                        if (!(bool)radioButton_long.IsChecked)
                            radioButton_short.IsChecked = true;
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.SYS, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Reloads the shared dictionary from the broker's price-type matrix. Then, on the UI
        /// thread, it shows only the ROD, IOC and FOK entries of the time-in-force box that the
        /// LIMIT entry allows. Called from the trade connection-ready handler.
        /// </summary>
        private void SetOrderTypeMatrix()
        {
            try
            {
                // Cleared first, so without a connection the dictionary stays empty and the box is
                // left unchanged.
                dict_orderTypeMatrix.Clear();
                string account = pdata.Account;
                string product = pdata.Product;
                string brokerID = pdata.BrokerID;
                if (TradeAPI != null)
                {
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetData] brokerid=" + brokerID + " account=" + account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix start...");
                    string matrix = TradeAPI.GetOrderTypeMatrix(brokerID, account, pdata.Symbol, (int)Define.SlicedMatrixType.PRICE_TYPE);
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[SetData] brokerid=" + brokerID + " account=" + account + " symbol=" + pdata.Symbol + " GetOrderTypeMatrix=" + matrix);
                    // Parses "KEY:v1,v2;KEY2:v3"; for example, "LIMIT:ROD,IOC;MARKET:IOC" yields
                    // LIMIT → [ROD, IOC] and MARKET → [IOC]. Empty pieces are skipped, and a piece
                    // without ':' throws, so the outer catch stops the update.
                    string[] array = matrix.Split(';');
                    foreach (var item in array)
                    {
                        if (item != "")
                        {
                            string[] s = item.Split(':');
                            List<string> result = s[1].Split(',').ToList();
                            dict_orderTypeMatrix[s[0]] = result;
                        }
                    }
                }

                if (dict_orderTypeMatrix.ContainsKey("LIMIT"))
                {
                    List<string> result = dict_orderTypeMatrix["LIMIT"];
                    // Control changes are posted to the Dispatcher because this method may run on
                    // the trade API's event thread.
                    this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                    {
                        try
                        {
                            // Items 1, 2 and 3 are taken to be ROD, IOC and FOK; item 0's
                            // visibility is not touched.
                            var rod = this.combobox_tif.Items[1] as ComboBoxItem;
                            var ioc = this.combobox_tif.Items[2] as ComboBoxItem;
                            var fok = this.combobox_tif.Items[3] as ComboBoxItem;
                            if (result.Contains("ROD"))
                                rod.Visibility = Visibility.Visible;
                            else
                                rod.Visibility = Visibility.Collapsed;
                            if (result.Contains("IOC"))
                                ioc.Visibility = Visibility.Visible;
                            else
                                ioc.Visibility = Visibility.Collapsed;
                            if (result.Contains("FOK"))
                                fok.Visibility = Visibility.Visible;
                            else
                                fok.Visibility = Visibility.Collapsed;
                            // Selects the first visible item from index 0. If item 0 is visible it
                            // wins, leaving SelectedIndex 0, which the order builders read as no
                            // explicit time-in-force. For example, LIMIT → [IOC] with item 0
                            // collapsed selects IOC at index 2.
                            foreach (ComboBoxItem item in this.combobox_tif.Items)
                            {
                                if (item.Visibility == Visibility.Visible)
                                {
                                    item.IsSelected = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Quote callback that uses only PRICE_ data. Each security type is cast to its own quote
        /// class. Data for another symbol is unsubscribed, always with the STOCK security type, and
        /// dropped. For a match, Bid and Ask are stored as display strings and SetButton is posted
        /// to the UI thread.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)Define.QuoteDataType.PRICE_)
                {
                    switch (SecurityType)
                    {
                        case (int)Define.SecurityType.STOCK:
                            GarviRex.QuoteDataStock quote = (GarviRex.QuoteDataStock)QuoteData;
                            if (quote.Symbol != pdata.Symbol)
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, quote.Symbol);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + quote.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            // Int64.MinValue marks a missing price and becomes an empty string;
                            // SetButton then previews from 0, since empty text does not parse.
                            pdata.Bid = quote.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Bid);
                            pdata.Ask = quote.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(quote.Symbol, quote.Ask);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));
                            break;
                        // Future and option quotes follow the same steps as stock quotes.
                        case (int)Define.SecurityType.FUTURE:
                            GarviRex.QuoteDataFuture future = (GarviRex.QuoteDataFuture)QuoteData;
                            if (future.Symbol != pdata.Symbol)
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, future.Symbol);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + future.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            pdata.Bid = future.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.Bid);
                            pdata.Ask = future.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(future.Symbol, future.Ask);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));
                            break;
                        case (int)Define.SecurityType.OPTION:
                            GarviRex.QuoteDataOption option = (GarviRex.QuoteDataOption)QuoteData;
                            if (option.Symbol != pdata.Symbol)
                            {
                                Quote.UnSubSymbol(QuoteAPI, (int)Define.SecurityType.STOCK, option.Symbol);
                                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] quote symbol is not match!! quote.Symbol=" + option.Symbol + " pdata.Symbol=" + pdata.Symbol);
                                return;
                            }
                            pdata.Bid = option.Bid == Int64.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.Bid);
                            pdata.Ask = option.Ask == Int64.MinValue ? "" : Util.ConvertToDisplay(option.Symbol, option.Ask);
                            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(delegate
                            {
                                SetButton();
                            }));
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the template's close button and title bar when the template provides them; a part
        /// that is absent is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);

                Border bdr_title = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr_title != null)
                    bdr_title.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.SYS, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by its title bar; it is called from the left-button-down
            // handler, which is when DragMove works.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closes like any other close, so the Closed handler releases the quote subscription.
            Close();
        }

        private void intUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects typed text that Common.IsTextAllowed_PosInt refuses by marking the input as
            // handled.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void intUpDown_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            // Blocking copy, cut and paste stops pasted text from getting past the typed-input
            // filter above.
            if (e.Command == ApplicationCommands.Copy || e.Command == ApplicationCommands.Cut || e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }
    }
}
