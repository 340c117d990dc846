/*
 * Defines the data objects for orders. OrderData describes a single order and can carry
 * sub-account entries in SubAcctOrdData. SpreadOrderData describes a spread order with up to five
 * broker/account pairs plus chase, transfer, stop and OCO settings. All three are settable
 * property bags. Their only logic builds key and log strings from the fields and stores extra
 * key/value strings. The key formats come from PuzzleConstant, except
 * SpreadOrderData.ToChannelKey, which builds its own.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Puzzle.Predefine.Constants;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Enum.Services.Order;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class OrderData
    {
        public OrderAction OrderAction { get; set; }

        public string ReportID { get; set; }

        public string Exchange { get; set; }

        public string Symbol { get; set; }

        public string BrokerId { get; set; }

        public string AccountId { get; set; }

        public SymbolType SymbolType { get; set; }

        public OrderType OrderType { get; set; }

        public BSType BSType { get; set; }

        public OpenCloseType OpenClose { get; set; }

        /// <summary>
        /// Price is kept as a long and DisplayPrice holds a string form. ToString prints
        /// DisplayPrice in its Price slot, not this value.
        /// </summary>
        public long Price { get; set; }

        public string DisplayPrice { get; set; }

        public string StopPrice { get; set; }

        public string ChasePrice { get; set; }

        public int GroupType { get; set; }


        // 追價數
        public int TrailingField { get; set; }
        // 追價方式
        public int TrailingType { get; set; }
        // 追價觸發
        public long TrailingAmount { get; set; }
        // 觸發價設定方式
        public int TouchField { get; set; }
        // 觸發價條件
        public int TouchCondition { get; set; }


        //拆單類型
        public int SlicedType { get; set; }
        //隱藏
        public int DiscloseQty { get; set; }
        //差異
        public int Variance { get; set; }
        //間隔
        public int Interval { get; set; }
        //剩餘量處理
        public int LeftoverAction { get; set; }


        public string Strategy { get; set; }


        public string ExtCommands { get; set; }

        public int DayTrade { get; set; }

        public SpreadType SpreadType { get; set; }

        public bool AutoAdditional { get; set; }

        public TimeInForce TimeInForce { get; set; }

        public int OrderQty { get; set; }

        /// <summary>
        /// 帶入交易單先進行SL(P)，和IFD、OCO需要先進行OSO的傳送後取得原始單號後在執行交易單的傳送，該傳送會需要根據值進行SL(P)有進行傳送。
        /// </summary>
        public string StopLossPrice { get; set; }

        /// <summary>
        /// 帶入交易單先進行TP(F)，和IFD、OCO需要先進行OSO的傳送後取得原始單號後在執行交易單的傳送，該傳送會需要根據值進行TP(F)有進行傳送。
        /// </summary>
        public string TakeProfitPrice { get; set; }
        public string ByTickSize { get; set; }

        public string ProtectMarket { get; set; }

        public int Synthetic { get; set; }

        /// <summary>
        /// GroupID and the string properties after it default to empty strings. Earlier strings
        /// such as Symbol, StopPrice or StopLossPrice stay null until set.
        /// </summary>
        public string GroupID { get; set; } = "";


        public string TouchPrice { get; set; } = "";
        public string Breakeven { get; set; } = "";
        public string BreakevenOffset { get; set; } = "";


        /// <summary>
        /// ShIgv使用，"0"~"9"
        /// </summary>
        public string UserKey1 { get; set; } = "";

        /// <summary>
        /// ShIgv使用，"0"~"9"
        /// </summary>
        public string UserKey2 { get; set; } = "";

        /// <summary>
        /// ShIgv使用，"0"~"9"
        /// </summary>
        public string UserKey3 { get; set; } = "";

        /// <summary>
        /// Starts as an empty collection, so callers can add sub-account entries without creating
        /// it first.
        /// </summary>
        public ObservableCollection<SubAcctOrdData> SubAcctOrder { get; set; } = new ObservableCollection<SubAcctOrdData>();

        public Action<string> OnErrorCallback { get; set; }

        /// <summary>
        /// Extra string fields keyed by name, written through SetExtraStr.
        /// </summary>
        public Dictionary<string, string> dict_ExtraStr { get; set; } = new Dictionary<string, string>();




        /// <summary>
        /// Fills PuzzleConstant.ChannelKeyFormat with Exchange, Symbol, BrokerId and AccountId, in
        /// that order. A null field formats as an empty string, so the key still builds when parts
        /// are missing.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format(
                PuzzleConstant.ChannelKeyFormat,
                this.Exchange,
                this.Symbol,
                this.BrokerId,
                this.AccountId);
        }

        /// <summary>
        /// Like ToChannelKey but without Symbol: only Exchange, BrokerId and AccountId are passed,
        /// so orders that differ only by symbol get the same account key.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(
                PuzzleConstant.AccountKeyFormat,
                this.Exchange,
                this.BrokerId,
                this.AccountId);
        }

        /// <summary>
        /// Log-style summary of the main fields. It leaves out Exchange, the trailing, slicing and
        /// touch settings, the user keys and the sub-account list.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "OrderAction:{0}, ReportID:{1}, BrokerId:{2}, AccountId:{3}, Symbol:{4}, SymbolType:{5}, OrderType:{6}, " +
                "BSType:{7}, OpenClose:{8}, Price:{9}, StopPrice:{10}, TimeInForce:{11}, OrderQty:{12}, " +
                "StopLossPrice:{13}, TakeProfitPrice:{14}, ByTickSize:{15}, ProtectMarket:{16}, " +
                "ExtCommands:{17}, GroupID:{18}, GroupType:{19}, ChasePrice:{20}",
                this.OrderAction,
                this.ReportID,
                this.BrokerId, 
                this.AccountId,
                this.Symbol,
                this.SymbolType,
                this.OrderType,
                this.BSType,
                this.OpenClose,
                this.DisplayPrice,
                this.StopPrice,
                this.TimeInForce,
                this.OrderQty,
                this.StopLossPrice,
                this.TakeProfitPrice,
                this.ByTickSize,
                this.ProtectMarket,
                this.ExtCommands,
                this.GroupID,
                this.GroupType,
                this.ChasePrice);
        }

        /// <summary>
        /// Indexer assignment adds a new key or overwrites an existing one, so for a duplicate key
        /// only the last value is kept.
        /// </summary>
        public void SetExtraStr(string key,string value)
        {
            dict_ExtraStr[key] = value;
        }


    }

    /// <summary>
    /// One entry of OrderData.SubAcctOrder, with its own QtyOrMtpl and OpenClose values; SendOrder
    /// defaults to true.
    /// </summary>
    public class SubAcctOrdData
    {
        public string SubBrokerId { get; set; }
        public string SubAccount { get; set; }
        public bool SendOrder { get; set; } = true;
        public int QtyOrMtpl { get; set; }
        public OpenCloseType OpenClose { get; set; }
    }

    /// <summary>
    /// Most string fields here default to empty. ReportID stays null, and the numeric settings take
    /// their type defaults.
    /// </summary>
    public class SpreadOrderData
    {
        public OrderAction OrderAction { get; set; }

        public string ReportID { get; set; }

        ///<summary>Symbol</summary>
        public string Symbol { get; set; } = "";

        /// <summary>BrokerId</summary>
        public string BrokerId { get; set; } = "";

        /// <summary>AccountId</summary>
        public string AccountId { get; set; } = "";

        ///<summary>BrokerA</summary>
        public string BrokerA { get; set; } = "";

        ///<summary>BrokerB</summary>
        public string BrokerB { get; set; } = "";

        ///<summary>BrokerC</summary>
        public string BrokerC { get; set; } = "";

        ///<summary>BrokerD</summary>
        public string BrokerD { get; set; } = "";

        ///<summary>BrokerE</summary>
        public string BrokerE { get; set; } = "";

        ///<summary>AccountA</summary>
        public string AccountA { get; set; } = "";

        ///<summary>AccountB</summary>
        public string AccountB { get; set; } = "";

        ///<summary>AccountC</summary>
        public string AccountC { get; set; } = "";

        ///<summary>AccountD</summary>
        public string AccountD { get; set; } = "";

        ///<summary>AccountE</summary>
        public string AccountE { get; set; } = "";

        ///<summary>BSType</summary>
        public BSType BSType { get; set; }

        /// <summary>
        /// Price
        /// </summary>
        public string Price { get; set; } = "";

        /// <summary>
        /// Spread
        /// </summary>
        public string SpreadGuid { get; set; } = "";

        /// <summary>StartTime</summary>
        public string StartTime { get; set; } = "";

        /// <summary>EndTime</summary>
        public string EndTime { get; set; } = "";

        /// <summary>
        /// 追價次數
        /// </summary>
        public int ChaseTimes { get; set; }

        /// <summary>
        /// 追價Tick
        /// </summary>
        public int ChaseTick { get; set; }

        /// <summary>
        /// 委託數量
        /// </summary>
        public int OrderQty { get; set; }

        /// <summary>
        /// 最大口數
        /// </summary>
        public int MaxOrderQty { get; set; }

        /// <summary>
        /// 委託間隔
        /// </summary>
        public int OrderInterval { get; set; }

        /// <summary>Strategy</summary>
        public string Strategy { get; set; } = "";

        /// <summary>UserKey1</summary>
        public string UserKey1 { get; set; } = "";

        /// <summary>UserKey2</summary>
        public string UserKey2 { get; set; } = "";

        /// <summary>UserKey3</summary>
        public string UserKey3 { get; set; } = "";


        /// <summary>
        /// 轉倉指定手動(1)/自動(0)
        /// </summary>
        public int TransferPosType { get; set; }

        /// <summary>
        /// 轉倉基準
        /// </summary>
        public decimal TransferBasis { get; set; }

        /// <summary>
        /// 停利Tick
        /// </summary>
        public int TakeProfit { get; set; }

        /// <summary>
        /// 停損Tick
        /// </summary>
        public int StopLoss { get; set; }

        /// <summary>
        /// 停損追價Tick
        /// </summary>
        public int TrailingAmount { get; set; }

        /// <summary>
        /// 進場後連行幾次
        /// </summary>
        public int Consecutive { get; set; }

        /// <summary>
        /// OCO條件（成交價漲）
        /// </summary>
        public int OCOsUpTicks { get; set; }

        /// <summary>
        /// OCO條件（成交價跌）
        /// </summary>
        public int OCOsDownTicks { get; set; }

        /// <summary>
        /// OCO時間
        /// </summary>
        public int OCOsTime { get; set; }

        /// <summary>
        /// 群組式下單類型
        /// </summary>
        public int GroupType { get; set; }

        /// <summary>
        /// 1:GroupID作群組式停損,2:GroupID作群組式停利
        /// </summary>
        public string GroupID { get; set; } = "";

        public string ExtCommands { get; set; } = "";


        /// <summary>
        /// Same add-or-overwrite behavior as OrderData.SetExtraStr.
        /// </summary>
        public void SetExtraStr(string key, string value)
        {
            dict_ExtraStr[key] = value;
        }


        public Dictionary<string, string> dict_ExtraStr { get; set; } = new Dictionary<string, string>();


        /// <summary>
        /// Built directly, not from PuzzleConstant: Symbol "S", BrokerId "B" and AccountId "A" give
        /// "S-B-A". An empty BrokerId leaves adjacent dashes, as in "S--A".
        /// </summary>
        public string ToChannelKey()
        {
            return $"{this.Symbol}-{this.BrokerId}-{this.AccountId}";
        }

        /// <summary>
        /// Passes only BrokerId and AccountId to AccountKeyFormat. OrderData.ToAccountKey passes
        /// Exchange ahead of them, so the argument positions differ between the two classes.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(
                PuzzleConstant.AccountKeyFormat,
                this.BrokerId,
                this.AccountId);
        }

        /// <summary>
        /// Short summary limited to BrokerId, AccountId, Symbol and BSType.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "BrokerId:{0}, AccountId:{1}, Symbol:{2}, BSType:{3}",
                this.BrokerId,
                this.AccountId,
                this.Symbol,
                this.BSType);

        }
    }
}
