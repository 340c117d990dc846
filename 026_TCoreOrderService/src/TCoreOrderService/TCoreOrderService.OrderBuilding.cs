/*
 * Turns incoming order requests into calls on the trading wrapper API. DoSendOrder and
 * DoSendSpreadOrder dispatch on OrderAction to the new, cancel and modify routines.
 * GenTCoreNOPStock and GenTCoreNOPFutOpt copy an OrderData onto a wrapper order object, using
 * ConvertPriceFromOrderDataPrice, GetTCoreTimeInForce and GetTCorePositionEffect to turn prices
 * and enums into the wrapper's codes. NewSpreadOrder instead serializes a SpreadOrderData to a
 * compact JSON string, checks its legs' accounts against GetTradingAccount and submits it in one
 * call. IsGroupAccount reads the shared _accounts map under _AccountLock's reader lock, and
 * GetTCoreAPIReturnErrorDescription turns the API's integer return codes into text.
 */
using Newtonsoft.Json.Linq;
using Puzzle.Predefine.Enum.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IOrderService
    {
        /// <summary>
        /// 進行Spread下單
        /// </summary>
        /// <param name="ordData"></param>
        protected void DoSendSpreadOrder(SpreadOrderData ordData)
        {
            // A null request is ignored silently; no error is raised or logged here.
            if (ordData != null)
            {
                // Only NewOrder and Cancel are handled for spreads; any other OrderAction,
                // including the modify actions, falls through and does nothing.
                if (OrderAction.NewOrder.Equals(ordData.OrderAction))
                {
                    NewSpreadOrder(ordData);
                }
                else if (OrderAction.Cancel.Equals(ordData.OrderAction))
                {
                    // Cancels go by ReportID alone, so the rest of ordData is not read on this
                    // path.
                    CancelSpreadOrder(ordData.ReportID);
                }
            }
        }

        /// <summary>
        /// 進行Order下單
        /// </summary>
        /// <param name="ordData"></param>
        protected void DoSendOrder(OrderData ordData)
        {
            if (ordData != null)
            {
                // The action is compared with Equals against each OrderAction value in turn; an
                // action that matches none of the five branches is dropped without notice.
                if (OrderAction.NewOrder.Equals(ordData.OrderAction))
                {
                    // A caller can skip the GetNoMktTransByOrderMatrix check by putting this
                    // marker in UserKey1; the marker is then blanked so it is not sent on as a
                    // real UserKey1 value.
                    if (ordData.UserKey1 == "DoNotGetNoMktTransByOrderMatrix")
                    {
                        ordData.UserKey1 = "";
                    }
                    else
                    {
                        // When the check returns false the order is abandoned here and NewOrder is
                        // never called.
                        if (!GetNoMktTransByOrderMatrix(ordData))
                            return;
                    }
                    NewOrder(ordData);
                }
                else if (OrderAction.Cancel.Equals(ordData.OrderAction))
                {
                    // As with spreads, cancelling needs only ReportID.
                    CancelOrder(ordData.ReportID);
                }
                else if (OrderAction.Modify_Price_And_Qty.Equals(ordData.OrderAction))
                {
                    // Each modify action goes to its own routine, which receives the whole
                    // OrderData so it can take the new price and quantity from it.
                    ReplacePriceAndQtyOrder(ordData);
                }
                else if (OrderAction.Modify_Price.Equals(ordData.OrderAction))
                {
                    ReplacePriceOrder(ordData);
                }
                else if (OrderAction.Modify_Qty.Equals(ordData.OrderAction))
                {
                    ReplaceQtyOrder(ordData);
                }
            }
        }

        /// <summary>
        /// 轉換成THOST的TimeInForce欄位值
        /// </summary>
        /// <param name="timeInForce"></param>
        /// <returns></returns>
        protected int GetTCoreTimeInForce(TimeInForce timeInForce)
        {
            // Maps each TimeInForce member to the integer code the wrapper expects, from Day
            // giving 1 up to UNKNOW giving 8; a value outside these eight cases gives 0.
            switch (timeInForce)
            {
                case TimeInForce.Day:
                    return 1;
                case TimeInForce.FILLORKILL:
                    return 2;
                case TimeInForce.WEEK:
                    return 3;
                case TimeInForce.GTC:
                    return 4;
                case TimeInForce.GTM:
                    return 5;
                case TimeInForce.IOC:
                    return 6;
                case TimeInForce.OPG:
                    return 7;
                case TimeInForce.UNKNOW:
                    return 8;
                default:
                    return 0;
            }
        }


        protected int GetTCorePositionEffect(Puzzle.Predefine.Domains.Services.Order.OpenCloseType openClose)
        {
            // Several domain values share a code: the plain Close flag, OpenCloseType_Auto and any
            // unlisted value all give 4. The two close-today members map to different codes, 11
            // and 3, so they are not interchangeable.
            switch (openClose)
            {
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_ForceClose: // 強平
                    return -1;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_Open: // 開倉
                    return 0;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_CloseYesterday: // 平昨
                    return 1;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_CloseToday: // 平今
                    return 11;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_ForceCloseReserve: // 備份強平
                    return 10;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_CloseYesterdayToday: // 平昨/平今
                    return 5;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_Close:
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_Auto:
                    return 4;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_CancelExternal: // 取消證交所單
                    return 2;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_CloseToday: // 平今
                    return 3;
                case Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_PairOpen: // 配對開倉
                    return 6;
                default:
                    return 4;
            }
        }
        /// <summary>
        /// 取得 TEventID
        /// </summary>
        /// <param name="serviceKeyBase"></param>
        /// <returns></returns>
        protected string GenUserKey(string serviceKeyBase = "")
        {
            // The result is serviceKeyBase followed by a new GUID in its default hyphenated
            // 36-character form, so with the default empty prefix it is just the GUID, and every
            // call yields a fresh key.
            return serviceKeyBase + Guid.NewGuid().ToString();
        }

        private string ConvertPriceFromOrderDataPrice(string symbol, string price)
        {
            // sError holds the converted price string despite its name; it stays empty for a null
            // price, and that empty string is what the method then returns.
            string sError = "";
            if (price != null)
            {
                // A price that, upper-cased, contains both a sign and a T is treated as already in
                // offset form and is passed through upper-cased. For example, "q+3t" becomes
                // "Q+3T" and skips both the prefix loop and the numeric conversion.
                if (price.ToUpper().Contains("+") || price.ToUpper().Contains("-"))
                {
                    if (price.ToUpper().Contains("T"))
                    {
                        sError = price.ToUpper();
                    }
                }

                if (sError == "")
                {
                    // Otherwise the price is compared, case-sensitively, against each
                    // Define_Price_String entry as a prefix, and the first match wins.
                    foreach (string sdefine in Define_Price_String)
                    {
                        if (price.StartsWith(sdefine))
                        {
                            if (price.ToUpper().EndsWith("T"))
                            {
                                if (price.ToUpper().Contains("+") || price.ToUpper().Contains("-"))
                                {
                                    sError = price.ToUpper();
                                    break;
                                }
                            }
                            // A matched price gets a zero offset appended to the whole upper-cased
                            // price, so if an entry "Q" matched a price "Q", the result is "Q+0T".
                            sError = price.ToUpper() + "+0T";
                            break;
                        }
                    }
                }
            }

            // Only a price that matched neither rule reaches ConvertToTrade, which converts it for
            // the given symbol; its result is returned through ToString.
            if (sError == "" && price != null)
            {
                sError = TCoreAPI.Util.ConvertToTrade(symbol, price).ToString();
            }

            return sError;
        }

        /// <summary>
        /// 轉置OrderData為TCore的NOPStock物件
        /// </summary>
        /// <param name="ordData"></param>
        /// <returns></returns>
        protected TCTradeWrapperAPILib.NOPStock GenTCoreNOPStock(OrderData ordData, string strSubOrdData)
        {
            // The object comes from GetNOPStockItem and is filled field by field. Any exception
            // while filling is caught below and the method returns null, so callers must test for
            // null.
            TCTradeWrapperAPILib.NOPStock nopStock = GetNOPStockItem();
            try
            {
                #region API下單的參數
                nopStock.Symbol = ordData.Symbol;                           // 商品代碼
                nopStock.BrokerID = ordData.BrokerId;                       // BrokerId
                nopStock.Account = ordData.AccountId;                       // 交易帳號
                nopStock.OrderType = (int)ordData.OrderType;                // 委託類型
                // Unlike the futures builder, all three prices are assigned unconditionally, and a
                // null source price converts to an empty string.
                nopStock.Price = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.DisplayPrice);
                nopStock.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.StopPrice);
                nopStock.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol, ordData.TouchPrice);

                nopStock.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce); // 下單效期
                nopStock.OrderQty = ordData.OrderQty;                      
                // Any side other than Buy, not just Sell, is sent as 2.
                nopStock.Side = ordData.BSType.Equals(BSType.Buy) ? 1 : 2; // 買賣別
                nopStock.Synthetic = ordData.Synthetic;                     // 多腳委託子腳代號
                nopStock.UserKey1 = ordData.UserKey1;                       // 客戶編號
                nopStock.UserKey2 = ordData.UserKey2;
                nopStock.UserKey3 = ordData.UserKey3;
                nopStock.Strategy = ordData.Strategy;                       // 策略單的Port
                nopStock.SlicedType = ordData.SlicedType;                   // 分割型態
                nopStock.DiscloseQty = ordData.DiscloseQty;                 // 揭露數量
                nopStock.Variance = ordData.Variance;                       // InvisibleOrder隨機條件
                nopStock.Interval = ordData.Interval;                       // 委託間隔時間
                nopStock.LeftoverAction = ordData.LeftoverAction;           // 剩餘處理條件
                nopStock.GroupID = ordData.GroupID;                         // 群組代號
                nopStock.GroupType = ordData.GroupType;                     // 群組類型
                nopStock.Breakeven = ordData.Breakeven;                     // 損平
                nopStock.BreakevenOffset = ordData.BreakevenOffset;         // 損平位移
                nopStock.TrailingField = ordData.TrailingField;             // 移動時間觸發條件
                nopStock.TrailingType = ordData.TrailingType;               // 移動類型
                nopStock.TrailingAmount = ordData.TrailingAmount;           // 移動位移

                // The stock path always appends TCoreExtCommand_FitOrderFreq to the caller's
                // ExtCommands, separated by a semicolon.
                string sTCoreExtCommands = "";
                if (string.IsNullOrEmpty(ordData.ExtCommands))
                {
                    sTCoreExtCommands = TCoreExtCommand_FitOrderFreq;
                }
                else
                {
                    sTCoreExtCommands = ordData.ExtCommands + ";" + TCoreExtCommand_FitOrderFreq;
                }

                // Sub-order data, when present, goes first. For example, strSubOrdData "S" and
                // ExtCommands "A" yield "S;A;" followed by the TCoreExtCommand_FitOrderFreq value.
                if (string.IsNullOrEmpty(strSubOrdData))
                {
                    nopStock.ExtCommands = string.Format("{0}",
                          sTCoreExtCommands);
                }
                else
                {
                    nopStock.ExtCommands = string.Format("{0};{1}",
                          strSubOrdData,
                          sTCoreExtCommands);
                }

                // AutoAdditional sets a fixed chase marker, but a non-empty ordData.ChasePrice
                // assigned next overrides it, so an explicit ChasePrice wins.
                if (ordData.AutoAdditional)
                {
                    nopStock.ChasePrice = "AdditionalOrder";
                }


                if (!string.IsNullOrEmpty(ordData.ChasePrice))
                {
                    nopStock.ChasePrice = ordData.ChasePrice;
                }
                #endregion //  API下單的參數
            }
            catch
            {
                // The exception is swallowed without logging, so the null return is the only sign
                // of failure.
                nopStock = null;
                return nopStock;
            }

            return nopStock;
        }

        protected TCTradeWrapperAPILib.NOPFutOpt GenTCoreNOPFutOpt(OrderData ordData, string strSubOrdData)
        {
            // Although named nopStock, this holds the futures and options order object from
            // GetNOPFutOptItem. It follows the same pattern as GenTCoreNOPStock: fill the fields,
            // and return null on failure.
            TCTradeWrapperAPILib.NOPFutOpt nopStock = GetNOPFutOptItem();
            try
            {

                #region API下單的參數
                nopStock.Symbol = ordData.Symbol;                           // 商品代碼
                nopStock.BrokerID = ordData.BrokerId;                       // BrokerId
                nopStock.Account = ordData.AccountId;                       // 交易帳號
                nopStock.OrderType = (int)ordData.OrderType;                // 委託類型

                // Each price is converted only when its source string is non-empty; a missing
                // price leaves whatever the object already held.
                if (!string.IsNullOrEmpty(ordData.DisplayPrice)) nopStock.Price = ConvertPriceFromOrderDataPrice(ordData.Symbol,
                      ordData.DisplayPrice);
                if (!string.IsNullOrEmpty(ordData.StopPrice)) nopStock.StopPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol,
                      ordData.StopPrice);
                if (!string.IsNullOrEmpty(ordData.TouchPrice)) nopStock.TouchPrice = ConvertPriceFromOrderDataPrice(ordData.Symbol,
                      ordData.TouchPrice);

                nopStock.TimeInForce = GetTCoreTimeInForce(ordData.TimeInForce); // 下單效期
                nopStock.OrderQty = ordData.OrderQty;                       // 委託口數
                nopStock.Side = ordData.BSType.Equals(BSType.Buy) ? 1 : 2; // 買賣別
                Puzzle.Predefine.Domains.Services.Order.OpenCloseType openClose = ordData.OpenClose;
                // For a sell with Auto position effect, the effect is forced to Open, which gives
                // code 0; a buy with Auto keeps Auto and maps to 4.
                if (ordData.BSType == Puzzle.Predefine.Domains.Services.Order.BSType.Sell)
                {
                    if (openClose == Puzzle.Predefine.Domains.Services.Order.OpenCloseType.OpenCloseType_Auto)
                    {
                        openClose = Puzzle.Predefine.Domains.Services.Order.OpenCloseType.ThostFtdcOffsetFlagType_THOST_FTDC_OF_Open;
                    }
                }
                nopStock.PositionEffect = GetTCorePositionEffect(openClose);// 委託口數倉別
                nopStock.Synthetic = ordData.Synthetic;                     // 多腳委託子腳代號
                nopStock.UserKey1 = ordData.UserKey1;                       // 客戶編號
                nopStock.UserKey2 = ordData.UserKey2;
                nopStock.UserKey3 = ordData.UserKey3;
                nopStock.Strategy = ordData.Strategy;                       // 策略單的Port
                nopStock.SlicedType = ordData.SlicedType;                   // 分割型態
                nopStock.DiscloseQty = ordData.DiscloseQty;                 // 揭露數量
                nopStock.Variance = ordData.Variance;                       // InvisibleOrder隨機條件
                nopStock.Interval = ordData.Interval;                       // 委託間隔時間
                nopStock.LeftoverAction = ordData.LeftoverAction;           // 剩餘處理條件
                nopStock.GroupID = ordData.GroupID;                         // 群組代號
                nopStock.GroupType = ordData.GroupType;                     // 群組類型
                nopStock.Breakeven = ordData.Breakeven;                     // 損平
                nopStock.BreakevenOffset = ordData.BreakevenOffset;         // 損平位移
                nopStock.TrailingField = ordData.TrailingField;             // 移動時間觸發條件
                nopStock.TrailingType = ordData.TrailingType;               // 移動類型
                nopStock.TrailingAmount = ordData.TrailingAmount;           // 移動位移
                nopStock.TouchField = ordData.TouchField;                   // 觸發時間觸發條件  
                nopStock.TouchCondition = ordData.TouchCondition;           // 觸發條件

                // Unlike the stock path, nothing is appended here. A null ExtCommands formats as
                // empty, giving "" on its own, or "S;" after sub-order data "S".
                string sTCoreExtCommands = ordData.ExtCommands;

                if (string.IsNullOrEmpty(strSubOrdData))
                {
                    nopStock.ExtCommands = string.Format("{0}",
                         sTCoreExtCommands);
                        
                }
                else
                {
                    nopStock.ExtCommands = string.Format("{0};{1}",
                         strSubOrdData,
                         sTCoreExtCommands);
                        
                }

                // The precedence matches the stock builder: an explicit ChasePrice overrides the
                // AdditionalOrder marker.
                if (ordData.AutoAdditional)
                {
                    nopStock.ChasePrice = "AdditionalOrder";
                }

                if (!string.IsNullOrEmpty(ordData.ChasePrice))
                {
                    nopStock.ChasePrice = ordData.ChasePrice;
                }

                // SpreadType is cast from its enum to int, while DayTrade is copied as is, with
                // the inline note giving its codes.
                nopStock.SpreadType = (int)ordData.SpreadType;  // int   複式委託類型
                nopStock.DayTrade = ordData.DayTrade;           // int  0：一般，1::當沖進場 2：當沖出場

                // 客製
                if (VersionType != "TW")
                {
                    // This loop runs only when VersionType is not "TW"; it then passes each
                    // dict_ExtraStr entry to SetExtraStr under its own key.
                    foreach (string key in ordData.dict_ExtraStr.Keys)
                    {
                        nopStock.SetExtraStr(key, ordData.dict_ExtraStr[key]);
                    }
                }
                #endregion //  API下單的參數
            }
            catch (Exception ex)
            {
                // Unlike the stock builder, the failure is written to the trace output with its
                // stack trace before null is returned.
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
                nopStock = null;
                return nopStock;
            }
            return nopStock;
        }

        /// <summary>
        /// 取得THOST API回傳的錯誤訊息
        /// </summary>
        /// <param name="errID"></param>
        /// <returns></returns>
        public static string GetTCoreAPIReturnErrorDescription(int errID)
        {
            // Codes are checked one by one. 0 means the request was sent, the listed negative
            // codes describe a rejection, and any code not listed here, such as -21, gets the
            // generic unknown-error text.
            if (errID == 0)
            {
                return "请求发送成功";
            }
            else if (errID == -10)
            {
                return "Unknow Error";
            }
            else if (errID == -11)
            {
                return "买卖别不对";
            }
            else if (errID == -12)
            {
                return "複式单商品代码解晰错误";
            }
            else if (errID == -13)
            {
                return "下单帐号, 不可下此交易所商品";
            }
            else if (errID == -14)
            {
                return "下单错误, 不支援的价格或 OrderType 或 TimeInForce";
            }
            else if (errID == -15)
            {
                return "不支援证券下单";
            }
            else if (errID == -20)
            {
                return "连线未建立";
            }
            else if (errID == -22)
            {
                return "价格的TickSize错误";
            }
            else if (errID == -23)
            {
                return "下单数量超过该商品的上下限";
            }
            else if (errID == -24)
            {
                return "下单数量错误";
            }
            else if (errID == -25)
            {
                return "价格不能小于0";
            }
            else
            {
                return "未知错误!!";
            }
        }

        protected bool IsGroupAccount(string BrokerId, string AccountId)
        {
            // Accounts are keyed as broker and account joined by a hyphen; for example, broker
            // "B1" and account "A9" give "B1-A9". The spread-leg matching below builds its keys in
            // the same form.
            string sKey = string.Format("{0}-{1}", BrokerId, AccountId);

            // The reader lock is held only while _accounts is read and is released on both return
            // paths.
            _AccountLock.AcquireReaderLock(Timeout.Infinite);
            if (_accounts.ContainsKey(sKey))
            {
                // An account that is missing and an account present with another group type both
                // yield false.
                if (_accounts[sKey].AccountGroupType == AccountGroupType.GroupType)
                {
                    _AccountLock.ReleaseReaderLock();
                    return true;
                }
            }
            _AccountLock.ReleaseReaderLock();
            return false;
        }

        protected void NewSpreadOrder(SpreadOrderData ordData)
        {
            try
            {
                // If either the trade API or the order work set is not ready, nothing is sent and
                // nothing is logged.
                if ((_tradeApi != null) && (_orderWorkSet != null))
                {
                    #region API下單的參數
                    JObject orderData = new JObject();
                    // When any of the five per-leg accounts is set, only the per-leg keys
                    // BrokerIDA through BrokerIDE and AccountA through AccountE are written, and
                    // the order-level BrokerId and AccountId are ignored. Otherwise the single
                    // BrokerID and Account keys are used.
                    if (!string.IsNullOrEmpty(ordData.AccountA) || !string.IsNullOrEmpty(ordData.AccountB) || !string.IsNullOrEmpty(ordData.AccountC) || !string.IsNullOrEmpty(ordData.AccountD) || !string.IsNullOrEmpty(ordData.AccountE))
                    {
                        if (!string.IsNullOrEmpty(ordData.BrokerA))
                            orderData["BrokerIDA"] = ordData.BrokerA;
                        if (!string.IsNullOrEmpty(ordData.BrokerB))
                            orderData["BrokerIDB"] = ordData.BrokerB;
                        if (!string.IsNullOrEmpty(ordData.BrokerC))
                            orderData["BrokerIDC"] = ordData.BrokerC;
                        if (!string.IsNullOrEmpty(ordData.BrokerD))
                            orderData["BrokerIDD"] = ordData.BrokerD;
                        if (!string.IsNullOrEmpty(ordData.BrokerE))
                            orderData["BrokerIDE"] = ordData.BrokerE;

                        if (!string.IsNullOrEmpty(ordData.AccountA))
                            orderData["AccountA"] = ordData.AccountA;
                        if (!string.IsNullOrEmpty(ordData.AccountB))
                            orderData["AccountB"] = ordData.AccountB;
                        if (!string.IsNullOrEmpty(ordData.AccountC))
                            orderData["AccountC"] = ordData.AccountC;
                        if (!string.IsNullOrEmpty(ordData.AccountD))
                            orderData["AccountD"] = ordData.AccountD;
                        if (!string.IsNullOrEmpty(ordData.AccountE))
                            orderData["AccountE"] = ordData.AccountE;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(ordData.BrokerId))
                            orderData["BrokerID"] = ordData.BrokerId;
                        if (!string.IsNullOrEmpty(ordData.AccountId))
                            orderData["Account"] = ordData.AccountId;
                    }
                    // These names are the JSON keys the spread API receives, so they must stay
                    // exactly as written.
                    orderData["Symbool"] = ordData.Symbol;
                    orderData["Side"] = (ordData.BSType == BSType.Buy) ? "1" : "2";
                    // Quantities and other numbers are written as strings, and MaxOrderQty,
                    // OrderInterval and TransferPosType are left out entirely when they are zero
                    // or negative.
                    orderData["OrderQty"] = ordData.OrderQty.ToString(); 
                    if (ordData.MaxOrderQty > 0)
                        orderData["MaxOrderQty"] = ordData.MaxOrderQty.ToString(); 
                    if (ordData.OrderInterval > 0)
                        orderData["OrderInterval"] = ordData.OrderInterval.ToString(); 
                    // Price is sent as given, without ConvertPriceFromOrderDataPrice.
                    orderData["Price"] = ordData.Price;
                    if (ordData.TransferPosType > 0)
                        orderData["TransferPosType"] = ordData.TransferPosType.ToString();
                    orderData["TransferBasis"] = ordData.TransferBasis.ToString();

                    string sDefault = "";
                    // A SpreadGuid selects a section of OrderSpread.ini in the entry assembly's
                    // directory. Its Name value, if non-empty, replaces ordData.Strategy below.
                    if (!string.IsNullOrEmpty(ordData.SpreadGuid))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(Assembly.GetEntryAssembly().Location);
                        string configfilepath = fileInfo.Directory.FullName + @"\OrderSpread.ini";

                        sDefault = TCoreAPI.Util.ReadString(ordData.SpreadGuid, "Name", "", configfilepath);
                        // The chase setting embeds ChaseTimes in a fixed pattern; for example,
                        // ChaseTimes 3 gives "x|3|X|X".
                        orderData["ChasePrice"] = "x|" + ordData.ChaseTimes.ToString()  + "|X|X"; 

                        // Only legs with both broker and account set are collected as
                        // "broker-account" keys, so a leg with an account but no broker is not
                        // checked.
                        List<string> listAccount = new List<string>();
                        if (!string.IsNullOrEmpty(ordData.BrokerA) && !string.IsNullOrEmpty(ordData.AccountA))
                            listAccount.Add(ordData.BrokerA + "-" + ordData.AccountA);
                        if (!string.IsNullOrEmpty(ordData.BrokerB) && !string.IsNullOrEmpty(ordData.AccountB))
                            listAccount.Add(ordData.BrokerB + "-" + ordData.AccountB);
                        if (!string.IsNullOrEmpty(ordData.BrokerC) && !string.IsNullOrEmpty(ordData.AccountC))
                            listAccount.Add(ordData.BrokerC + "-" + ordData.AccountC);
                        if (!string.IsNullOrEmpty(ordData.BrokerD) && !string.IsNullOrEmpty(ordData.AccountD))
                            listAccount.Add(ordData.BrokerD + "-" + ordData.AccountD);
                        if (!string.IsNullOrEmpty(ordData.BrokerE) && !string.IsNullOrEmpty(ordData.AccountE))
                            listAccount.Add(ordData.BrokerE + "-" + ordData.AccountE);
                        // With no complete leg, the order is abandoned before anything is sent.
                        if (listAccount.Count == 0)
                        {
                            _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is empty --> return"); 
                            return;
                        }
                        // Each collected leg must match an account returned by GetTradingAccount,
                        // and the first unmatched leg stops the whole order.
                        List<TradingAccount> listMasterAccount = GetTradingAccount();
                        foreach (string sAccount in listAccount)
                        {
                            if (string.IsNullOrEmpty(sAccount))
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is empty --> return"); 
                                return;
                            }

                            bool IsFind = false;
                            foreach (TradingAccount account in listMasterAccount)
                            {
                                if (account.BrokerId + "-" + account.AccountId == sAccount)
                                {
                                    IsFind = true;
                                    break;
                                }
                            }
                            if (IsFind == false)
                            {
                                _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder Account is not match --> return"); 
                                return;
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(ordData.ExtCommands))
                        orderData["ExtCommands"] = ordData.ExtCommands;

                    // Strategy takes the ini Name when one was found, and ordData.Strategy
                    // otherwise.
                    orderData["Strategy"] = (sDefault == "") ? ordData.Strategy : sDefault;    
                    orderData["UserKey1"] = ordData.UserKey1;
                    orderData["UserKey2"] = ordData.UserKey2;
                    orderData["UserKey3"] = ordData.UserKey3;
                    // Unlike the guarded fields above, these numeric settings are always sent,
                    // even when zero.
                    orderData["TakeProfit"] = ordData.TakeProfit.ToString();
                    orderData["StopLoss"] = ordData.StopLoss.ToString();
                    orderData["TrailingAmount"] = ordData.TrailingAmount.ToString(); 
                    orderData["Consecutive"] = ordData.Consecutive.ToString();
                    orderData["OCOsUpTicks"] = ordData.OCOsUpTicks.ToString();
                    orderData["OCOsDownTicks"] = ordData.OCOsDownTicks.ToString();
                    orderData["OCOsTime"] = ordData.OCOsTime.ToString();
                    if (!string.IsNullOrEmpty(ordData.StartTime))
                        orderData["StartTime"] = ordData.StartTime;
                    if (!string.IsNullOrEmpty(ordData.EndTime))
                        orderData["EndTime"] = ordData.EndTime;
                    if (!string.IsNullOrEmpty(ordData.GroupID))
                        orderData["GroupID"] = ordData.GroupID;
                    if (ordData.GroupType > 0)
                        orderData["GroupType"] = ordData.GroupType.ToString();
                    // Extra strings are written last, so a key that matches one of the fields
                    // above replaces its value.
                    foreach (string key in ordData.dict_ExtraStr.Keys)
                    {
                        orderData[key] = ordData.dict_ExtraStr[key];
                    }
                    #endregion //  API下單的參數
                    // The JSON is serialized without indentation and passed as a single string.
                    // The returned report id is logged together with the content sent.
                    string sContent = orderData.ToString(Newtonsoft.Json.Formatting.None);
                    string sReportID = _tradeApi.NewSpreadOrder(sContent);

                    _logManager.Info("TCoreOrderService _tradeApi.NewSpreadOrder ReportID=" + sReportID + " OrderData=" + sContent); 
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one from the ini read or the API call, is logged and
                // swallowed, so the caller gets no sign of failure.
                _logManager.Error(this, ex);
            }
        }
    }
}
