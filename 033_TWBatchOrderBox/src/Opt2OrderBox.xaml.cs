/*
 * Builds a two-leg option order from two single-order boxes, Leg1 and Leg2. It forwards account,
 * font, reset and quote calls to both legs. ChangeSymbol splits a newline-joined symbol, side and
 * name into the two legs, and SyncOrderData splits a saved row the same way. PrepareOrder merges
 * the legs into orderData, the object the caller sends.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace TWBatchOrderBox
{
    /// <summary>
    /// 選擇權複式單: two option legs, each picked and sided in its own option box; the first leg's
    /// order type, time in force, position effect, price and quantity are the order's.
    /// </summary>
    public partial class Opt2OrderBox : UserControl
    {
        public OrderBoxData orderData;

        public Opt2OrderBox()
        {
            InitializeComponent();
            // Leg2 keeps only its symbol and side visible, since PrepareOrder takes none of these
            // inputs from it.
            foreach (Control c in new Control[] { Leg2.ComboPositionEffect, Leg2.ComboTimeInForce, Leg2.ComboOrderType, Leg2.ButtonSpinner_Price, Leg2.Text_Qty })
            {
                c.Visibility = Visibility.Collapsed;
            }
        }

        public void SetMainControl(MainControl ctrl, OrderBoxData data)
        {
            // The caller's data is the combined order. Each leg works on its own OrderBoxData,
            // which PrepareOrder reads back.
            orderData = data;
            Leg1.SetMainControl(ctrl, new OrderBoxData());
            Leg2.SetMainControl(ctrl, new OrderBoxData());
        }

        public void SetFontsize(double dbFontsize)
        {
            Leg1.SetFontsize(dbFontsize);
            Leg2.SetFontsize(dbFontsize);
        }

        public void SyncAccount(OrderBoxData data)
        {
            // The account goes into the combined order and into both legs, since each leg prepares
            // its own data.
            orderData.Account = data.Account;
            orderData.AccountID = data.AccountID;
            orderData.AccountName = data.AccountName;
            orderData.BrokerID = data.BrokerID;
            Leg1.SyncAccount(data);
            Leg2.SyncAccount(data);
        }

        public void ResetCombo()
        {
            Leg1.ResetCombo();
            Leg2.ResetCombo();
        }

        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            Leg1.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
            Leg2.QuoteAPI_OnQuoteData(SecurityType, DataType, QuoteData);
        }

        /// <summary>
        /// 準備送單: the two legs become one "OPTO2" order, sent with SymbolA/SymbolB and Side1/Side2.
        /// </summary>
        public bool PrepareOrder()
        {
            // Only Leg1 validates. When it refuses, the method returns false and orderData keeps
            // its earlier values.
            if (!Leg1.PrepareOrder())
                return false;
            OrderBoxData leg1 = Leg1.orderData, leg2 = Leg2.orderData;
            orderData.Symbol = "OPTO2";
            orderData.Symbol1 = leg1.Symbol;
            orderData.Symbol2 = leg2.Symbol;
            orderData.Contract1 = leg1.Contract;
            orderData.Contract2 = leg2.Contract;
            // The combined contract is the two leg contracts joined by '^'.
            orderData.Contract = leg1.Contract + "^" + leg2.Contract;
            orderData.Side1 = leg1.Side;
            orderData.Side2 = leg2.Side;
            // The combined Side is taken from the second leg.
            orderData.Side = leg2.Side;
            orderData.Qty = leg1.Qty;
            orderData.Price = leg1.Price;
            orderData.ShowPrice = leg1.ShowPrice;
            orderData.nOrderType = leg1.nOrderType;
            orderData.OrderType = leg1.OrderType;
            orderData.nTimeInForce = leg1.nTimeInForce;
            orderData.TimeInForce = leg1.TimeInForce;
            orderData.nPositionEffect = leg1.nPositionEffect;
            orderData.PositionEffect = leg1.PositionEffect;
            orderData.Exchange = leg1.Exchange;
            return true;
        }

        /// <summary>
        /// 商品切換: symbol, side and name carry one line per leg ("leg1\nleg2"); strike and call/put
        /// are read from the leg symbols themselves.
        /// </summary>
        public void ChangeSymbol(string securityType, string symbol, string symbolname, string side, string price, string strike, string callput, int nQty)
        {
            try
            {
                string[] symbols = symbol.Split('\n');
                string[] sides = (side ?? "").Split('\n');
                string[] names = (symbolname ?? "").Split('\n');
                // Symbol "A\nB" with side "1\n2" sets Leg1 to A, side 1, and Leg2 to B, side 2. A
                // single symbol line changes Leg1 only.
                for (int i = 0; i < 2 && i < symbols.Length; i++)
                {
                    int nSide;
                    // A missing or non-numeric side line makes that leg side 1.
                    if (i >= sides.Length || !int.TryParse(sides[i], out nSide))
                        nSide = 1;
                    (i == 0 ? Leg1 : Leg2).ChangeSymbol(symbols[i], securityType, names[Math.Min(i, names.Length - 1)], nQty, nSide, i == 0 ? price : "");
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a null symbol, is logged, and a leg already changed keeps
                // its new symbol.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 刊登同步: loads a saved two-leg row back into the legs.
        /// </summary>
        public void SyncOrderData(GridOrderData gData)
        {
            // Both legs start from the whole saved row, so they share its price, quantity and
            // other fields. Each then takes its own symbol, contract and side.
            string strRow = gData.TransferToStringFormat();
            GridOrderData leg1 = new GridOrderData(strRow) { Symbol = gData.Symbol1, Contract = gData.Contract1, Side = gData.Side1 };
            GridOrderData leg2 = new GridOrderData(strRow) { Symbol = gData.Symbol2, Contract = gData.Contract2, Side = gData.Side2 };
            Leg1.SyncOrderData(leg1);
            Leg2.SyncOrderData(leg2);
        }
    }
}
