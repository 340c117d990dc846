/*
 * Holds one row of a batch order grid. It extends OrderBoxData with display text (the buy/sell
 * label and the day-trade mark), a ColorBS code and a selection flag, and each of these calls
 * Notify only when its value changes. A row is built in one of two ways: by copying an
 * OrderBoxData through CopyData, which picks labels from the Symbol text, or by parsing a 26-field
 * comma-separated line, which picks labels from nOrderBoxType. TransferToStringFormat writes the
 * fields in the order the string constructor reads them, so a saved row can be reloaded.
 */
using System;

namespace TWBatchOrderBox
{
    public class GridOrderData : OrderBoxData
    {
        string _ShowBuySell;

        /// <summary>
        /// Buy/sell text shown in the grid; for two-legged orders it holds two labels joined by a
        /// slash.
        /// </summary>
        public string ShowBuySell
        {
            get { return _ShowBuySell; }
            set
            {
                // The equality guard means Notify runs only on a real change; assigning the same
                // string again is silent.
                if (_ShowBuySell == value)
                {
                    return;
                }

                _ShowBuySell = value;
                Notify("ShowBuySell");
            }
        }

        string _ShowDayTrade;

        public string ShowDayTrade
        {
            get { return _ShowDayTrade; }
            set
            {
                if (_ShowDayTrade == value)
                {
                    return;
                }

                _ShowDayTrade = value;
                Notify("ShowDayTrade");
            }
        }

        bool _bChecked;

        /// <summary>
        /// Selection flag for the row; CopyData always resets it to false, while the string
        /// constructor restores it from field 23.
        /// </summary>
        public bool bChecked
        {
            get { return _bChecked; }
            set
            {
                if (_bChecked == value)
                {
                    return;
                }
                _bChecked = value;
                Notify("bChecked");
            }
        }

        /// <summary>
        /// Colour code for the buy/sell cell; every branch of both constructors sets it to 1 or 2
        /// from whichever side value decides the label.
        /// </summary>
        int _ColorBS;

        public int ColorBS
        {
            get { return _ColorBS; }
            set
            {
                if (_ColorBS == value)
                {
                    return;
                }

                _ColorBS = value;
                Notify("ColorBS");
            }
        }

        /// <summary>
        /// Plain field rather than a property, so it raises no notification and the name-based
        /// indexer cannot reach it.
        /// </summary>
        public int nOrderBoxType;

        /// <summary>
        /// Looks up a public property of GridOrderData by name, inherited ones included; an unknown
        /// name makes GetProperty return null so the access throws NullReferenceException, and a
        /// value of the wrong type makes SetValue throw.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return typeof(GridOrderData).GetProperty(propertyName).GetValue(this, null);
            }
            set
            {
                typeof(GridOrderData).GetProperty(propertyName).SetValue(this, value, null);
            }
        }

        /// <summary>
        /// CopyData already logs and rethrows, so a failure is logged a second time here before it
        /// reaches the caller.
        /// </summary>
        public GridOrderData(OrderBoxData data, int nType)
        {
            try
            {
                CopyData(data, nType);
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, e.Message + Environment.NewLine + e.StackTrace);
                throw;
            }
        }

        /// <summary>
        /// Reads fields 0 to 25 of a comma-separated line; fewer than 26 fields throws
        /// IndexOutOfRangeException, and a comma inside any value shifts every later field.
        /// </summary>
        public GridOrderData(string strData)
        {
            string[] arrData = strData.Split(',');

            this.AccountName = arrData[0];
            this.AccountID = arrData[1];
            this.BrokerID = arrData[2];
            this.Symbol = arrData[3];
            this.Symbol1 = arrData[4];
            this.Symbol2 = arrData[5];
            this.Contract = arrData[6];
            this.Contract1 = arrData[7];
            this.Contract2 = arrData[8];
            this.Exchange = arrData[9];
            this.Price = arrData[10];
            // Field 11 holds ShowPrice and is read in the order-type switch below rather than
            // here.
            this.StopPrice = arrData[12];
            this.ShowStopPrice = arrData[13];
            this.Deno = StrToInt(arrData[14]);
            this.Side = StrToInt(arrData[15]);
            this.Side1 = StrToInt(arrData[16]);
            this.Side2 = StrToInt(arrData[17]);
            this.Qty = StrToInt(arrData[18]);
            this.nTimeInForce = StrToInt(arrData[19]);
            this.nOrderType = StrToInt(arrData[20]);
            
            string ss = "";
            string bs = "";

            // Order types 1 and 25 get fixed ShowPrice text; any other type takes the saved
            // display price from field 11.
            switch (this.nOrderType)
            {
                case 1:
                    ShowPrice = "市價";
                    break;
                case 25:
                    ShowPrice = "一定範圍市價";
                    break;
                default:
                    ShowPrice = arrData[11];
                    break;
            }
            this.nPositionEffect = StrToInt(arrData[21]);
            this.DayTrade = StrToBool(arrData[22]);
            this.bChecked = StrToBool(arrData[23]);
            this.nOrderBoxType = StrToInt(arrData[24]);
            this.nStrategyIndex = StrToInt(arrData[25]);

            // Both resource labels pass through ShowBuySell on their way into ss and bs, so it
            // briefly holds each label before a branch below overwrites it.
            ss = ShowBuySell = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k05", "買").ToString();
            bs = ShowBuySell = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k06", "賣").ToString();
            // Box types 0, 1, 2 and 4 show one side, except type 1 which shows a pair ordered by
            // Side2; any other type shows Side1/Side2, e.g. type 3 with Side1 = 1 and Side2 = 2
            // gives ss + "/" + bs with ColorBS 2.
            if (nOrderBoxType == 0 || nOrderBoxType == 1 || nOrderBoxType == 2 || nOrderBoxType == 4)
            {
                // For box type 1, Side2 = 1 puts the bs label first with ColorBS 1; any other
                // Side2 puts ss first with ColorBS 2.
                if (nOrderBoxType == 1)
                {
                    if (Side2 == 1)
                    {
                        ShowBuySell = bs + "/" + ss;
                        ColorBS = 1;
                    }
                    else
                    {
                        ShowBuySell = ss + "/" + bs;
                        ColorBS = 2;
                    }
                }
                else if(Side == 1)
                {
                        ShowBuySell = ss;
                    ColorBS = 1;
                }
                else
                {
                        ShowBuySell = bs;
                    ColorBS = 2;
                }
            }
            else
            {
                // ColorBS follows Side2 only; Side1 changes just the first half of the label.
                string str1 = "";
                string str2 = "";
                if (Side2 == 1)
                {
                    str2 = ss;
                    ColorBS = 1;
                }
                else
                {
                    str2 = bs;
                    ColorBS = 2;
                }

                if (Side1 == 1)
                {
                    str1 = ss;
                }
                else
                {
                    str1 = bs;
                }
                ShowBuySell = str1 + "/" + str2;
            }

            // Codes without a case leave TimeInForce, OrderType or PositionEffect unassigned by
            // this constructor.
            switch (nTimeInForce)
            {
                case 1:
                    TimeInForce = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k09", "ROD").ToString();
                    break;
                case 2:
                    TimeInForce = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k10", "IOC").ToString();
                    break;
                case 3:
                    TimeInForce = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k11", "FOK").ToString();
                    break;
            }
            switch (nOrderType)
            {
                case 1:
                    OrderType = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k12", "MARKET").ToString();
                    break;
                case 2:
                    OrderType = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k13", "LIMIT").ToString();
                    break;
                case 3:
                    OrderType = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k14", "STOP").ToString();
                    break;
                case 4:
                    OrderType = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k15", "STPLMT").ToString();
                    break;
                case 25:
                    OrderType = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k20", "MWP").ToString();
                    break;
            }
            switch (nPositionEffect)
            {
                case 0:
                    PositionEffect = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k17", "open").ToString();
                    break;
                case 1:
                    PositionEffect = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k18", "close").ToString();
                    break;
                case 4:
                    PositionEffect = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k16", "auto").ToString();
                    break;
            }
            // ShowDayTrade is set only for day trades; otherwise its backing field keeps its
            // default null.
            if (DayTrade == true)
            {
                ShowDayTrade = "Y";
            }
        }
        /// <summary>
        /// Flags are written as 0 or 1, which StrToBool reads back through its integer path; values
        /// are not escaped, so a value containing a comma would not split back into the same 26
        /// fields.
        /// </summary>
        public string TransferToStringFormat()
        {
            string strReturn = AccountName + "," +
                    AccountID + "," +
                    BrokerID + "," +
                    Symbol + "," +
                    Symbol1 + "," +
                    Symbol2 + "," +
                    Contract + "," +
                    Contract1 + "," +
                    Contract2 + "," +
                    Exchange + "," +
                    Price + "," +
                    ShowPrice + "," +
                    StopPrice + "," +
                    ShowStopPrice + "," +
                    Deno.ToString() + "," +
                    Side.ToString() + "," +
                    Side1.ToString() + "," +
                    Side2.ToString() + "," +
                    Qty.ToString() + "," +
                    nTimeInForce.ToString() + "," +
                    nOrderType.ToString() + "," +
                    nPositionEffect.ToString() + "," +
                    Convert.ToInt32(DayTrade).ToString() + "," +
                    Convert.ToInt32(bChecked).ToString() + "," +
                    nOrderBoxType.ToString() + "," +
                    nStrategyIndex.ToString();

            return strReturn;
        }

        /// <summary>
        /// TryParse sets the out value to 0 on failure, so null, empty or non-numeric text yields
        /// 0.
        /// </summary>
        private int StrToInt(string str)
        {
            int nValue = 0;
            int.TryParse(str, out nValue);

            return nValue;
        }

        /// <summary>
        /// Tries "true"/"false" text in any letter case first, then an integer where any non-zero
        /// value is true; e.g. "1" gives true, while "0" or "x" gives false.
        /// </summary>
        private bool StrToBool(string str)
        {
            bool bValue = false;
            if (bool.TryParse(str, out bValue))
            {
                return bValue;
            }

            int nValue = 0;
            if (int.TryParse(str, out nValue))
            {
                bValue = nValue != 0;
            }

            return bValue;
        }

        /// <summary>
        /// Any exception is logged and rethrown, so a failing copy is reported to the caller.
        /// </summary>
        public void CopyData(OrderBoxData data, int nType)
        {
            try
            {
                dataobj = this;
                nOrderBoxType = nType;
                AccountName = data.AccountName;
                AccountID = data.AccountID;
                BrokerID = data.BrokerID;
                
                Symbol = data.Symbol;
                Symbol1 = data.Symbol1;
                Symbol2 = data.Symbol2;
                
                Contract = data.Contract;
                Contract1 = data.Contract1;
                Contract2 = data.Contract2;

                Price = data.Price;
                StopPrice = data.StopPrice;
                // data.OrderType must not be null or Equals throws; for any order type but the two
                // fixed texts, Price is parsed as a long, so a null or non-numeric Price throws
                // and is logged and rethrown below.
                if (data.OrderType.Equals("市價"))
                {
                    ShowPrice = "市價";
                }
                else if (data.OrderType.Equals("一定範圍市價"))
                {
                    ShowPrice = "一定範圍市價";
                }
                else
                {
                    ShowPrice = TCoreAPI.Util.ConvertToDisplay2(Symbol, long.Parse(Price), true, 0);
                }
                
                // A null StopPrice shows as "-"; any other value must parse as a long.
                ShowStopPrice = StopPrice == null ? "-" : TCoreAPI.Util.ConvertToDisplay2(Symbol, long.Parse(StopPrice), true, 0);

                Deno = data.Deno;
                Side = data.Side;
                Side1 = data.Side1;
                Side2 = data.Side2;
                Qty = data.Qty;
                nTimeInForce = data.nTimeInForce;
                nOrderType = data.nOrderType;
                nPositionEffect = data.nPositionEffect;
                TimeInForce = data.TimeInForce;
                OrderType = data.OrderType;
                PositionEffect = data.PositionEffect;
                DayTrade = data.DayTrade;
                nStrategyIndex = data.nStrategyIndex;

                string ss = "";
                string bs = "";

                // Copying always clears the selection, whatever state the source had.
                bChecked = false;
                Exchange = data.Exchange;
                ss = ShowBuySell = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k05", "買").ToString();
                bs = ShowBuySell = I4Framework.Func.GetResource("TWBatchOrderBox.Box.k06", "賣").ToString();
                // The layout is chosen from the Symbol text, not from nOrderBoxType: OPTO2 symbols
                // get a Side1/Side2 label, TC.F2.TWF. symbols get a pair ordered by Side2, and
                // others get one side from Side.
                if (Symbol.Contains("OPTO2"))
                {
                    string str1 = "";
                    string str2 = "";
                    if (Side2 == 1)
                    {
                        str2 =ss;
                        ColorBS = 1;
                    }
                    else
                    {
                        str2 = bs;
                        ColorBS = 2;
                    }
                    
                    if (Side1 == 1)
                    {
                        str1 = ss;
                    }
                    else
                    {
                        str1 = bs;
                    }

                    ShowBuySell = str1 + "/" + str2;
                    // This overwrites the Contract copied from data above with the two leg
                    // contracts joined by a caret.
                    Contract = Contract1 + "^" + Contract2;
                }
                else if (Symbol.Contains("TC.F2.TWF."))
                {
                    if (Side2 == 1)
                    {
                        ShowBuySell = bs + "/" + ss;
                        ColorBS = 1;
                    }
                    else
                    {
                        ShowBuySell = ss + "/" + bs;
                        ColorBS = 2;
                    }
                }
                else
                {
                    if (Side == 1)
                    {
                        ShowBuySell = ss;
                        ColorBS = 1;
                    }
                    else
                    {
                        ShowBuySell = bs;
                        ColorBS = 2;
                    }

                    // Only this single-side branch sets ShowDayTrade; the two-legged branches
                    // leave it unchanged.
                    if (DayTrade == true)
                    {
                        ShowDayTrade = "Y";
                    }
                    else
                    {
                        ShowDayTrade = "";
                    }
                }
            }
            catch (Exception e)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Exception, e.Message + Environment.NewLine + e.StackTrace);
                throw;
            }
        }
    }
}
