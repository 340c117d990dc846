/*
 * Builds tab-separated text of Excel RTD formulas for quotes, positions and account margin, and
 * puts it on the clipboard so that pasting it into a sheet gives live cells. Each public entry
 * resolves symbols through the symbol service. It then writes a header formula line, a title row
 * and one formula row per instrument. Captions chosen by the caller are mapped to RTD field names
 * by GetSelectRTDColumns, and the titles and data rows are built from the same list so their cells
 * line up. Options get a mirrored layout: call fields, then the strike, then put fields in reverse
 * order. The column lists and the quote-field map are built once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Culture;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Text;
using I4Framework;
using Puzzle.Predefine.Domains;
using System.Text.RegularExpressions;
using Puzzle.Predefine.Domains.Services.Order;

namespace RTDService
{
    /// <summary>
    /// The module registers this class as a singleton, so the column lists and the map built in the
    /// constructor are shared by every call; after construction they are only read.
    /// </summary>
    class RTDService : IRTDService
    {
        private readonly ISymbolInfoService symbolInfoService;
        private readonly ILanguageSupport languageSupport;
        private readonly IGobalSetting gobalSetting;

        /// <summary>
        /// Holds the position columns whose values are quote data rather than account data.
        /// GetRTD(symbol, account) writes these as plain quote formulas keyed by symbol only. Keys
        /// and values are equal, and only ContainsKey is used.
        /// </summary>
        private Dictionary<string,string> _mapQuoteFiled=new Dictionary<string, string>();
        
        private readonly List<string> DefaultRTDColumns;
        private readonly List<string> RTDPositionColumns;
        private readonly List<string> RTDMarginColumns;
        /// <summary>
        /// Cells within a row are split by this tab and rows by EXCEL_NEWLINE, which is how Excel
        /// splits pasted text into a grid.
        /// </summary>
        private const char EXCEL_CELL_SPLIT = '\t';
        private readonly string EXCEL_NEWLINE = Environment.NewLine;
        private readonly string header;

        // 不显示的客户端字段 这是从客户端源码参考的。
        private string[] cell_exclude = new string[] {  };
        // 额外插入的设置。
         private string[] cell_extra = new string[] { "合约代码" };

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="languageSupport"></param>
        /// <param name="gobalSetting"></param>
        /// <param name="symbolInfoService"></param>
        public RTDService(ILanguageSupport languageSupport,IGobalSetting gobalSetting,ISymbolInfoService symbolInfoService)
        {
            this.languageSupport = languageSupport;
            this.gobalSetting = gobalSetting;
            this.symbolInfoService = symbolInfoService;
            // GetHeader reads gobalSetting.SystemName, so it must run after the assignments above.
            this.header = GetHeader();
            // This must be set before any call to GetSelectRTDColumns, because that method's
            // default branch checks membership in this list.
            this.DefaultRTDColumns = GetDefaultRTDColumns(); // 获取默认的RTD字段。
             
            // Also fills _mapQuoteFiled as a side effect. Dictionary.Add throws on a duplicate
            // key, so this method can run only once per instance.
            this.RTDPositionColumns = GetRTDPositionColumns(); // 获取持仓的RTD字段。

            this.RTDMarginColumns = GetRTDMarginColumns();//获取资金的RTD字段
        }

        /// <summary>
        /// 获取默认的RTD字段
        /// </summary>
        /// <returns></returns>
        private List<string> GetDefaultRTDColumns()
        {
            // These field names, in this order, form the quote row and its titles when the caller
            // selects no columns. On option rows the order is also mirrored around the strike.
            return new List<string>(){
            "Instrument",  "Description",   "Bid",  "Ask",  "Last",  "Netchg",  "PercentChange",  "LTQ",  "Volume",  "SymbolCode",  "TradeSymbol",  "EndDate",  
            "BeginDate",  "Exchange",  "BidQty",  "AskQty",  "OpeningPrice",  "ReferencePrice",  "Mid",  "HighPrice",  "LowPrice",  "UpperLimitPrice",  
            "LowerLimitPrice",  "SettlementPrice",  "YesterdayClosedPrice",  "YesterdayTradeVolume",  "YesterdayOpenInterest",  "OpenInterest",  "Pos",  
            "WrkBuys",  "WrkSells",  "Time",  "TradeVolume", "Delta", "Gamma", "Theta", "Vega", "Rho", "BIV", "SIV", "IV", "CPIV", "MIV", "Charm", "Vanna",
            "Vomma", "Speed", "Zomma", "TV", "ATV", "AvgPrice", "BreakRefPrice" 
            };
        }
        /// <summary>
        /// 获取选中的RTD字段
        /// </summary>
        /// <param name="cells"></param>
        /// <returns></returns>
        private List<string> GetSelectRTDColumns(List<string> cells)
        {
            // Produces exactly one field name per caption, in caption order, so the result is as
            // long as cells and each title sits over its data cell. Several captions share one
            // field: both 涨跌幅 and 涨跌% give PercentChange, and CIV, PIV and CPIV all give CPIV.
            // Duplicate captions give duplicate columns.
            var RTDColumns = new List<string>();
            foreach (string column in cells)
            {
                switch (column)
                {
                    case "合约": RTDColumns.Add("Instrument"); break;
                    case "合约名称": RTDColumns.Add("Description"); break;
                    case "买价": RTDColumns.Add("Bid"); break;
                    case "卖价": RTDColumns.Add("Ask"); break;
                    case "最新价": RTDColumns.Add("Last"); break;
                    case "涨跌": RTDColumns.Add("Netchg"); break;
                    case "涨跌幅": RTDColumns.Add("PercentChange"); break;
                    case "涨跌%": RTDColumns.Add("PercentChange"); break;
                    case "现量": RTDColumns.Add("LTQ"); break;
                    case "单量": RTDColumns.Add("LTQ"); break;
                    case "成交量": RTDColumns.Add("Volume"); break;
                    case "总量": RTDColumns.Add("Volume"); break;
                    // Callers put this caption at the front when it is missing, so SymbolCode is
                    // the first field unless the caller listed it somewhere else.
                    case "合约代码": RTDColumns.Add("SymbolCode"); break;
                    case "合约编码": RTDColumns.Add("TradeSymbol"); break;
                    case "到期日": RTDColumns.Add("EndDate"); break;
                    case "起始日": RTDColumns.Add("BeginDate"); break;
                    case "交易所": RTDColumns.Add("Exchange"); break;
                    case "交易所代码": RTDColumns.Add("Exchange"); break;
                    case "买量": RTDColumns.Add("BidQty"); break;
                    case "卖量": RTDColumns.Add("AskQty"); break;
                    case "今开盘": RTDColumns.Add("OpeningPrice"); break;
                    case "开盘价": RTDColumns.Add("OpeningPrice"); break;
                    case "昨结算": RTDColumns.Add("ReferencePrice"); break;
                    case "昨结算价": RTDColumns.Add("ReferencePrice"); break;
                    case "中间价": RTDColumns.Add("Mid"); break;
                    case "最高价": RTDColumns.Add("HighPrice"); break;
                    case "最低价": RTDColumns.Add("LowPrice"); break;
                    case "涨停价": RTDColumns.Add("UpperLimitPrice"); break;
                    case "跌停价": RTDColumns.Add("LowerLimitPrice"); break;
                    case "结算价": RTDColumns.Add("SettlementPrice"); break;
                    case "昨收盘": RTDColumns.Add("YesterdayClosedPrice"); break;
                    case "昨收盘价": RTDColumns.Add("YesterdayClosedPrice"); break;
                    case "昨量": RTDColumns.Add("YesterdayTradeVolume"); break;
                    case "昨成交量": RTDColumns.Add("YesterdayTradeVolume"); break;
                    case "昨持仓量": RTDColumns.Add("YesterdayOpenInterest"); break;
                    case "持仓量": RTDColumns.Add("OpenInterest"); break;
                    case "净仓": RTDColumns.Add("Pos"); break;
                    case "委买": RTDColumns.Add("WrkBuys"); break;
                    case "委卖": RTDColumns.Add("WrkSells"); break;
                    case "更新时间": RTDColumns.Add("Time"); break;
                    case "成交额": RTDColumns.Add("TradeVolume"); break;
                    case "成交金额": RTDColumns.Add("TradeVolume"); break;
                    case "Delta": RTDColumns.Add("Delta"); break;
                    case "Gamma": RTDColumns.Add("Gamma"); break;
                    case "Theta": RTDColumns.Add("Theta"); break;
                    case "Vega": RTDColumns.Add("Vega"); break;
                    case "Rho": RTDColumns.Add("Rho"); break;
                    case "BIV": RTDColumns.Add("BIV"); break;
                    case "SIV": RTDColumns.Add("SIV"); break;
                    case "IV": RTDColumns.Add("IV"); break;
                    case "CPIV": RTDColumns.Add("CPIV"); break;
                    case "CIV": RTDColumns.Add("CPIV"); break;
                    case "PIV": RTDColumns.Add("CPIV"); break;
                    case "MIV": RTDColumns.Add("MIV"); break;
                    case "Charm": RTDColumns.Add("Charm"); break;
                    case "Vanna": RTDColumns.Add("Vanna"); break;
                    case "Vomma": RTDColumns.Add("Vomma"); break;
                    // Only the caption with the dollar prefix matches here. A bare Speed is kept
                    // by the default branch because it is a default field name.
                    case "$Speed": RTDColumns.Add("Speed"); break;
                    case "Zomma": RTDColumns.Add("Zomma"); break;
                    // This field name and the ones below are not in DefaultRTDColumns. They can
                    // appear only through their captions; passing the raw field name gives an
                    // empty field.
                    case "时间价值": RTDColumns.Add("ExtVal"); break;
                    case "时间价值(标的)": RTDColumns.Add("TV"); break;
                    case "时间价值(合成)": RTDColumns.Add("ATV"); break;
                    case "当日均价": RTDColumns.Add("AvgPrice"); break;
                    case "熔断参考价": RTDColumns.Add("BreakRefPrice"); break;
                    case "状态": RTDColumns.Add("TradeStatus"); break;
                    case "理论价": RTDColumns.Add("TheoVal"); break;
                    case "内在价值": RTDColumns.Add("IntVal"); break;
                    case "评价 Vol": RTDColumns.Add("UserVol"); break;
                    case "自定义 Vol": RTDColumns.Add("UserVol"); break;
                    case "拟合 Vol": RTDColumns.Add("EvaVol"); break;
                    case "内盘量": RTDColumns.Add("SellVolume"); break;
                    case "外盘量": RTDColumns.Add("BuyVolume"); break;
                    case "内盘单量": RTDColumns.Add("SellQty"); break;
                    case "外盘单量": RTDColumns.Add("BuyQty"); break;
                    case "试撮价": RTDColumns.Add("SimPrice"); break;
                    case "试撮涨跌": RTDColumns.Add("SimChange"); break;
                    case "HV5": RTDColumns.Add("HV5"); break;
                    case "HV10": RTDColumns.Add("HV10"); break;
                    case "HV20": RTDColumns.Add("HV20"); break;
                    case "HV30": RTDColumns.Add("HV30"); break;
                    case "HV40": RTDColumns.Add("HV40"); break;
                    case "HV60": RTDColumns.Add("HV60"); break;
                    case "HV80": RTDColumns.Add("HV80"); break;
                    case "HV90": RTDColumns.Add("HV90"); break;
                    case "HV120": RTDColumns.Add("HV120"); break;
                    case "HV180": RTDColumns.Add("HV180"); break;
                    case "HV245": RTDColumns.Add("HV245"); break;
                    case "预估保证金": RTDColumns.Add("UsedMargin"); break;
                    case "裸卖报酬率": RTDColumns.Add("ROI"); break;
                    case "到期盈亏两平概率": RTDColumns.Add("BER"); break;
                    case "溢价率": RTDColumns.Add("OPR"); break;
                    case "实质杠杆": RTDColumns.Add("RealLR"); break;
                    case "杠杆率": RTDColumns.Add("LR"); break;
                    case "昨收IV": RTDColumns.Add("YCloseImpVol"); break;
                    case "昨结IV": RTDColumns.Add("YIV"); break;
                    case "持仓量变动": RTDColumns.Add("OIChg"); break;
                    case "合约单位": RTDColumns.Add("Weight"); break;
                    case "IV涨跌": RTDColumns.Add("IVChg"); break;
                    case "IV涨跌幅": RTDColumns.Add("PercentIVChg"); break;
                    case "试撮涨跌幅": RTDColumns.Add("PercentSimChange"); break;
                    case "临停上限": RTDColumns.Add("RDUp"); break;
                    case "临停下限": RTDColumns.Add("RDDown"); break;
                    default:
                        // A default field name stands for itself. An unknown caption still yields
                        // an entry, an empty field name, so later cells do not shift left under the
                        // wrong titles.
                        RTDColumns.Add(DefaultRTDColumns.Contains(column) ? column : ""); break;
                }
            }
            return RTDColumns;
        }

        /// <summary>
        /// 获取持仓的RTD字段。
        /// </summary>
        /// <returns></returns>
        private List<string> GetRTDPositionColumns()
        {
            // Keys are the position columns that carry quote values. They are written as quote
            // formulas instead of Position formulas.
            _mapQuoteFiled.Add("Instrument","Instrument");
            _mapQuoteFiled.Add("Description","Description");
            _mapQuoteFiled.Add("SymbolType","SymbolType");
            _mapQuoteFiled.Add("Exchange","Exchange");
            _mapQuoteFiled.Add("Last","Last");
            _mapQuoteFiled.Add("PercentChange","PercentChange");
            _mapQuoteFiled.Add("Bid","Bid");
            _mapQuoteFiled.Add("Ask","Ask");
            _mapQuoteFiled.Add("BidQty","BidQty");
            _mapQuoteFiled.Add("AskQty","AskQty");
            // This order is both the title order and the cell order of position rows. Entries such
            // as $Delta or 1%$Delta go into the formula unchanged.
            return new List<string>(){
           "Account","Instrument","Description","SymbolType","Exchange", "Quantity","SumLongQty","SumShortQty","TodayQty","TodayLongQty","TodayShortQty","YesterdayQuantity","YdLongQty","YdShortQty","Covered","LongAvailable","ShortAvailable","AveragePrice","OpenPrice","LongAvgPrice","ShortAvgPrice","FloatProfitByDate","FloatProfitByDatePercent","FloatProfitByTrade","FloatProfitByTradePercent","MarketPrice","Last","PercentChange","Bid","Ask","BidQty","AskQty","UsedMargin","FrozenMargin","Commission","OpenVolume","CloseVolume","OpenAmount","CloseAmount","CloseProfitByDate","CloseProfitByTrade","TodayBuyQty","TodaySellQty","TodayTotalQty","TodayNetQty","Currency","TransactionTime","LongOpenPrice","ShortOpenPrice","HedgeFlag","PosDelta","$Delta", "1%$Delta","$Gamma","1%$Gamma","$Theta","$Vega","$Rho","$Charm","$Vanna","$Vomma","$Speed","$Zomma","PosTimeValue","PNL","TheoPNL"

            
            };

           
        }

        /// <summary>
        ///  获取资金的RTD字段
        /// </summary>
        /// <returns></returns>
        private List<string> GetRTDMarginColumns(){
            // SetMarginRTDToClipboard writes Account as a literal value rather than an RTD call;
            // every other entry becomes a Margin formula.
            return new List<string> {
            "Account","EndingBalance","GrossPL","FloatProfitByTrade","FloatProfitByDate","Commissions","EstCommission","FrozenCommission","OptionPremium","CurrMargin","FrozenMargin","ExcessEquity","TotalEquity","RiskRate","MarketPremium","OptionPremiumCoin","FrozenCash","PnL","TdBSPnL","TheoMktVal","TheoMktValEquity"
            };
        }

        /// <summary>
        /// 是否是相同的列
        /// </summary>
        /// <param name="oldSymbolType"></param>
        /// <param name="newSymbolType"></param>
        /// <returns></returns>
        private bool IsSameColumns(SymbolType oldSymbolType ,SymbolType newSymbolType)
        {
            // Decides whether a new title row is needed between two consecutive instruments.
            // Futures and warrants share the plain layout, and options have the mirrored one.
            // Example: Default then Future gives false, so a title row is written; Future then
            // Warrant gives true, so none is; Warrant then Option gives false. Any other old type
            // returns false.
            switch (oldSymbolType)
            {
                // Default is the starting value in the batch writer, so two Default instruments in
                // a row count as the same layout.
                case SymbolType.Default:
                    return oldSymbolType == newSymbolType;
                case SymbolType.Future:
                case SymbolType.Warrant:
                    return newSymbolType == SymbolType.Future || newSymbolType == SymbolType.Warrant;
                case SymbolType.Option:
                    return oldSymbolType == newSymbolType;
                default:
                    return false;
            }
        }
        /// <summary>
        /// 获取标题名
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private string GetColumns(List<string> columns)
        {
            // Each field name is looked up as a resource under RTDService. plus the name, with the
            // name also passed in. The titles are joined with tabs in list order.
            var sb = new StringBuilder();

            for (int i = 0; i < columns.Count; i++)
            {
                var column = Func.GetResource("RTDService." + columns[i], columns[i]).ToString();
                
                sb.Append(column);
                sb.Append(EXCEL_CELL_SPLIT);
            }

            if (sb.Length > 0)
            {
                // Trim removes the tab after the last cell. Example: two titles T1 and T2 build
                // T1, tab, T2, tab, which becomes T1, tab, T2.
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

         private string GetMarginColumns(List<string> columns)
        {
            var sb = new StringBuilder();

            for (int i = 0; i < columns.Count; i++)
            {
                // Margin titles come from the language support under an RTDService.Margin. key,
                // not from the resource lookup that GetColumns uses.
                var column = languageSupport.GetString("RTDService.Margin."+columns[i]);
                sb.Append(column);
                sb.Append(EXCEL_CELL_SPLIT);
            }

            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取期权的标题名
        /// </summary>
        /// <param name="columns"></param>
        /// <returns></returns>
        private string GetColumnsByOption(List<string> columns)
        {
            // Mirrors GetRTDByOption cell for cell: the titles left to right, a strike title, then
            // the same titles right to left. For columns A and B the row reads A, B, strike, B, A,
            // which is 2n+1 cells for n columns.
            var sb = new StringBuilder();

            for (int i = 0; i < columns.Count; i++)
            {
                var column = Func.GetResource("RTDService." + columns[i], columns[i]).ToString();
                sb.Append(column);
                sb.Append(EXCEL_CELL_SPLIT);
            }

            // 中间的行权价
            sb.Append(languageSupport.GetString("RTDService.StrikePrice"));
            sb.Append(EXCEL_CELL_SPLIT);

            for (int i = columns.Count -1 ; i >= 0; i--)
            {
                var column = Func.GetResource("RTDService." + columns[i], columns[i]).ToString();
                
                sb.Append(column);
                sb.Append(EXCEL_CELL_SPLIT);
            }

            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取每一个行情对象的RTD
        /// </summary>
        /// <param name="symbolInfoBase"></param>
        /// <param name="nType"></param>
        /// <param name="cells"></param>
        /// <returns></returns>
        private string GetRTD(SymbolInfoBase symbolInfoBase, int nType = 1, List<string> cells = null)
        {
            // Only nType 1 sends an option to the mirrored layout. Any other nType writes the
            // position field list for the symbol as plain quote formulas and ignores the mapped
            // cells.
            OptionSymbolInfo optionSymbolInfo = symbolInfoBase as OptionSymbolInfo;
            if (optionSymbolInfo != null && nType==1)
            {
                return GetRTDByOption(optionSymbolInfo, cells);
            }

            var sb = new StringBuilder();
            var RTDColumns = new List<string>();
            // The mapping returns one entry per caption, so RTDColumns is empty only when cells is
            // null or empty; the default list is then used.
            if (cells != null && cells.Count > 0)
                RTDColumns = this.GetSelectRTDColumns(cells);
            if (nType == 1)
            {
                // 合约行情
                if (RTDColumns.Count == 0)
                {
                    for (int i = 0; i < DefaultRTDColumns.Count; i++)
                    {
                        this.SetColumn(sb, symbolInfoBase.Symbol, DefaultRTDColumns[i]);
                    }
                }
                else
                {
                    for (int i = 0; i < RTDColumns.Count; i++)
                    {
                        this.SetColumn(sb, symbolInfoBase.Symbol, RTDColumns[i]);
                    }
                }
            }
            else
            {
                // Every nType other than 1 lands here, including options.
                for (int i = 0; i < RTDPositionColumns.Count; i++)
                {
                    this.SetColumn(sb, symbolInfoBase.Symbol, RTDPositionColumns[i]);
                }
            }



            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取按照账号的持仓
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="account"></param>
        /// <returns></returns>
        private string GetRTD(string symbol, string account)
        {
            // Writes one position row for a symbol and account, in the same order as the
            // RTDPositionColumns title row. For Bid the cell is =RTD("IRTDQ",,"sym","Bid"). For
            // Quantity it is =RTD("IRTDQ",,"Position","sym","acct","Quantity").
            var sb = new StringBuilder();

            for (int i = 0; i < RTDPositionColumns.Count; i++)
            {
                if(_mapQuoteFiled.ContainsKey(RTDPositionColumns[i])){
                      this.SetColumn(sb, symbol, RTDPositionColumns[i]);
                }else{
                    this.SetPosColumn(sb, symbol, account, RTDPositionColumns[i]);
                }
                
            }

            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

        /// <summary>
        /// 获取期权的RTD合集
        /// </summary>
        /// <param name="optionSymbolInfo"></param>
        /// <param name="cells"></param>
        /// <returns></returns>
        private string GetRTDByOption(OptionSymbolInfo optionSymbolInfo, List<string> cells = null)
        {
            var sb = new StringBuilder();
            var symbolCall = "";
            var symbolPut = "";

            // Any type other than Call is treated as a put. The counterpart option is found by
            // swapping the .C. marker for .P., or the reverse. A symbol without the marker gives
            // the same string on both sides.
            if (optionSymbolInfo.CallPutType == CallPutTypeEnum.Call)
            {
                symbolCall = optionSymbolInfo.Symbol;
                symbolPut = symbolCall.Replace(".C.", ".P.");
            }
            else
            {
                symbolPut = optionSymbolInfo.Symbol;
                symbolCall = symbolPut.Replace(".P.", ".C.");
            }
            var RTDColumns = new List<string>();
            if (cells != null && cells.Count > 0)
                RTDColumns = this.GetSelectRTDColumns(cells);
            if (RTDColumns.Count == 0)
            {
                //左边看涨

                for (int i = 0; i < DefaultRTDColumns.Count; i++)
                {
                    this.SetColumn(sb, symbolCall, DefaultRTDColumns[i]);
                }
            }
            else
            {
                //左边看涨

                for (int i = 0; i < RTDColumns.Count; i++)
                {
                    this.SetColumn(sb, symbolCall, RTDColumns[i]);
                }
            }

            // 中间行权价
            sb.Append(optionSymbolInfo.Strike);
            // The strike is a plain value cell, not a formula, and sits between the two halves.
            // This literal tab equals EXCEL_CELL_SPLIT.
            sb.Append('\t');
            // The put side walks the same list backwards, so each put field faces its call field
            // across the strike, in step with the titles from GetColumnsByOption.
            if (RTDColumns.Count == 0)
            {
                //右边看跌
                for (int i = DefaultRTDColumns.Count - 1; i >= 0; i--)
                {
                    this.SetColumn(sb, symbolPut, DefaultRTDColumns[i]);
                }
            }
            else
            {
                //右边看跌
                for (int i = RTDColumns.Count - 1; i >= 0; i--)
                {
                    this.SetColumn(sb, symbolPut, RTDColumns[i]);
                }
            }
            if (sb.Length > 0)
            {
                return sb.ToString().Trim(EXCEL_CELL_SPLIT);
            }

            return string.Empty;
        }

        private void SetColumn(StringBuilder sb, string symbol, string column)
        {
            // Writes one quote cell as an Excel RTD formula: the first argument names the RTD
            // server, the second is left empty, and the symbol and field follow as topics. For
            // symbol S and field Bid it appends =RTD("IRTDQ",,"S","Bid") and then a tab.
            sb.Append("=RTD(\"IRTDQ\",,\"");
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }

        private void SetPosColumn(StringBuilder sb, string symbol,string account, string column)
        {
            // Same shape as the quote cell, but with a leading Position topic and the account
            // placed between symbol and field.
            sb.Append("=RTD(\"IRTDQ\",,\"Position\",\"");
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(account);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }

        private void SetColumn(StringBuilder sb, string symbol, string RtdKey, string column)
        {
            // Puts the given key topic first, then the symbol and the field. Each cell ends with a
            // tab, as in the other writers.
            sb.Append("=RTD(\"IRTDQ\",,\"");
            sb.Append(RtdKey);
            sb.Append("\",\"");
            sb.Append(symbol);
            sb.Append("\",\"");
            sb.Append(column);
            sb.Append("\")");
            sb.Append(EXCEL_CELL_SPLIT);
        }

        private string GetHeader()
        {
            // The first pasted line is a single cell reading the System topic for the configured
            // name. For a system named N it is =RTD("IRTDQ",,"System","N").
            var sys = gobalSetting.SystemName;

            return "=RTD(\"IRTDQ\",,\"System\",\"" + sys + "\")";

        }



        public void SetRTDToClipboard(string symbol)
        {
            // These short overloads default nType to 1, the quote layout.
            SetRTDToClipboard(symbol, 1);
        }

        public void SetRTDToClipboard(string symbol, int nType)
        {
            if (nType == 1)
            {
                this.SetRTDToClipboard(symbol, this.DefaultRTDColumns, nType);
            }
            else
            {
                // For positions the list passed as cells is only carried along, because titles and
                // cells both come from RTDPositionColumns further down. With nType 2, a symbol of
                // the form symbol#:@account is split first.
                this.SetRTDToClipboard(symbol, this.RTDPositionColumns, nType);
            }

        }

        public void SetRTDToClipboard(string[] symbolArray)
        {
            SetRTDToClipboard(symbolArray, 1);
        }

        public void SetRTDToClipboard(string[] symbolArray, int nType)
        {
            if (nType == 1)
            {
                this.SetRTDToClipboard(symbolArray, this.DefaultRTDColumns, nType);
            }
            else
            {
                this.SetRTDToClipboard(symbolArray, this.RTDPositionColumns, nType);
            }
        }

        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, List<String> cells)
        {
            SetRTDToClipboard(symbolInfoBase, cells, 1);
        }
        
        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, List<String> cells, int nType)
        {
            // A null instrument puts nothing on the clipboard.
            if (symbolInfoBase == null)
            {
                return;
            }
            // 剔除不要的项。
            var sbcell = new List<String>();
            // cells must not be null. It is copied into sbcell, so the removal and insertion below
            // never change the caller's list.
            foreach (string str in cells)
            {
                if (!cell_exclude.Contains<string>(str))
                {
                    sbcell.Add(str);
                }
            }
            // 插入额外的列。
            foreach (var ext in cell_extra)
            {
                if (!sbcell.Contains(ext))
                {
                    // Each extra caption that is missing goes to the front. Example: [买价, 卖价]
                    // becomes [合约代码, 买价, 卖价], which gives SymbolCode, Bid, Ask.
                    sbcell.Insert(0, ext);
                }
            }

            var sb = new StringBuilder();

            // The output has three parts: the header line, one title row and one data row, with no
            // newline after the data row.
            sb.Append(GetHeader());
            sb.Append(EXCEL_NEWLINE);

            // This branch tests SymbolType, while GetRTD tests for the OptionSymbolInfo type. Both
            // must agree for the titles and cells to line up.
            if (symbolInfoBase.SymbolType == SymbolType.Option && nType == 1)
            {
                sb.Append(GetColumnsByOption(sbcell));
                sb.Append(Environment.NewLine);
            }
            else
            {
                // Position titles are RTDPositionColumns, which match the cells that GetRTD writes
                // for any nType other than 1.
                sb.Append(GetColumns(nType == 1 ? sbcell : RTDPositionColumns));
                sb.Append(Environment.NewLine);
            }

            sb.Append(GetRTD(symbolInfoBase, nType, sbcell));

            if (sb.Length > 0)
            {
                Clipboard.SetDataObject(sb.ToString());
            }
        }

        public void SetRTDToClipboard(SymbolInfoBase[] symbolArray, List<String> cells)
        {
            SetRTDToClipboard(symbolArray, cells, 1);
        }

        public void SetRTDToClipboard(SymbolInfoBase[] symbolArray, List<String> cells, int nType)
        {
            var sb = new StringBuilder();

            sb.Append(GetHeader());
            sb.Append(EXCEL_NEWLINE);

            // Starts at Default so that the first Future, Warrant or Option instrument writes a
            // title row.
            var lastSymbolType = SymbolType.Default;

            var sbcell = new List<String>();
            foreach (string str in cells)
            {
                if (!cell_exclude.Contains<string>(str))
                {
                    sbcell.Add(str);
                }
            }
            // 插入额外的列。
            foreach (var ext in cell_extra)
            {
                if (!sbcell.Contains(ext))
                {
                    sbcell.Insert(0, ext);
                }
            }

            // Positions get a single title row at the top, of the position columns their rows hold.
            // Quote rows get a title row whenever the layout changes between consecutive
            // instruments.
            if (nType != 1)
            {
                sb.Append(GetColumns(RTDPositionColumns));
                sb.Append(Environment.NewLine);
            }

            for (int i = 0; i < symbolArray.Length; i++)
            {

                var symbolInfoBase = symbolArray[i];
                // Null entries, such as symbols the service could not resolve, are skipped and
                // produce no row.
                if (symbolInfoBase != null)
                {
                    // Example sequence Future, Warrant, Option, Option: titles before the future,
                    // none before the warrant, option titles before the first option, and none
                    // before the second.
                    if (nType == 1 && !IsSameColumns(lastSymbolType, symbolInfoBase.SymbolType))
                    {
                        // Types other than Future, Warrant and Option write no title row, but they
                        // still become lastSymbolType.
                        switch (symbolInfoBase.SymbolType)
                        { 
                            case SymbolType.Future:
                            case SymbolType.Warrant:
                                sb.Append(GetColumns(sbcell));
                                sb.Append(Environment.NewLine);
                            break;
                            case SymbolType.Option:
                                sb.Append(GetColumnsByOption(sbcell));
                                sb.Append(Environment.NewLine);
                                break;
                        }
                        
                        lastSymbolType = symbolInfoBase.SymbolType;

                    }

                    sb.Append(GetRTD(symbolInfoBase, nType, sbcell));
                    // Newlines go between rows, with none after the entry at the last array index.
                    if (i != symbolArray.Length - 1)
                    {
                        sb.Append(Environment.NewLine);
                    }
                }
            }

            if (sb.Length > 0)
            {
                Clipboard.SetDataObject(sb.ToString());
            }
        }

        public void SetRTDToClipboard(string symbol, List<string> cells)
        {
            this.SetRTDToClipboard(symbol, cells, 1);
        }

        public void SetRTDToClipboard(string symbol, List<string> cells, int nType)
        {
            if (nType == 2)
            {
                // The pattern has no special regex characters, so this splits on the literal #:@;
                // S#:@A gives [S, A]. Any other part count falls through, and the whole string is
                // looked up as a symbol.
                string[] ra = Regex.Split(symbol, "#:@");
                if (ra.Length == 2)
                {
                    // The account overload ignores cells and uses the position field list.
                    this.SetRTDToClipboard(ra[0], ra[1], cells);
                    return;
                }
            }
            // An unknown symbol copies nothing.
            var symbolInfoBase = symbolInfoService.GetSymbolInfo(symbol);

            if (symbolInfoBase != null)
            {
                SetRTDToClipboard(symbolInfoBase,cells, nType);
            }
        }

      

        public void SetRTDToClipboard(string symbol, string account, List<string> cells)
        {
            // The symbol must resolve, although the row itself is built from the symbol text and
            // the account alone.
            var symbolInfoBase = symbolInfoService.GetSymbolInfo(symbol);

            if (symbolInfoBase != null)
            {

                var sb = new StringBuilder();

                sb.Append(this.GetHeader());
                sb.Append(EXCEL_NEWLINE);
                // The data row has every RTDPositionColumns entry, so the titles are those columns.
                sb.Append(this.GetColumns(RTDPositionColumns));
                sb.Append(Environment.NewLine);
                sb.Append(this.GetRTD(symbol, account));

                if (sb.Length > 0)
                {
                    Clipboard.SetDataObject(sb.ToString());
                }
            }
           
        }

        public void SetRTDToClipboard(string[] symbolArray, List<string> cells)
        {
            SetRTDToClipboard(symbolArray, cells, 1);
        }

        public void SetRTDToClipboard(string[] symbolArray, List<string> cells, int nType)
        {
            if (nType == 2)
            {
                // symbols and accounts are parallel lists, so index i of each comes from the same
                // entry. Entries without exactly one separator, or with an unknown symbol, are
                // dropped. The header and title row are still written if none remain.
                List<string> symbols = new List<string>();
                List<string> accounts = new List<string>();
                for (int i = 0; i < symbolArray.Length; i++)
                {
                    var sa = Regex.Split(symbolArray[i], "#:@");
                    if (sa.Length == 2)
                    {
                        if (symbolInfoService.GetSymbolInfo(sa[0]) == null) continue;
                        symbols.Add(sa[0]);
                        accounts.Add(sa[1]);
                    }
                }


                var sb = new StringBuilder();

                sb.Append(this.GetHeader());
                sb.Append(EXCEL_NEWLINE);
                sb.Append(this.GetColumns(RTDPositionColumns));
                sb.Append(Environment.NewLine);
                for (int i = 0; i < symbols.Count; i++)
                {

                    sb.Append(this.GetRTD(symbols[i], accounts[i]));
                    if (i != symbols.Count - 1)
                    {
                        sb.Append(Environment.NewLine);
                    }

                }

                if (sb.Length > 0)
                {
                    Clipboard.SetDataObject(sb.ToString());
                }

                return;
            }

            // Unresolved symbols stay null in this array, and the array overload skips them.
            var Symbols = new SymbolInfoBase[symbolArray.Length];


            for (int i = 0; i < symbolArray.Length; i++)
            {
                Symbols[i] = symbolInfoService.GetSymbolInfo(symbolArray[i]);
            }

            this.SetRTDToClipboard(Symbols, cells, nType);
        }


        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase)
        {
            SetRTDToClipboard(symbolInfoBase, 1);
        }

        public void SetRTDToClipboard(SymbolInfoBase symbolInfoBase, int nType)
        {
            // Passes the default field-name list in place of display captions; the caption mapping
            // keeps each default field name as it is.
            SetRTDToClipboard(symbolInfoBase, this.DefaultRTDColumns, nType);
        }

        /// <summary>
        /// These overloads pass the default field names as captions, so they take the same path as
        /// a caller-chosen list.
        /// </summary>
        public void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray)
        {
            SetRTDToClipboard(symbolInfoBaseArray, 1);
        }

        public void SetRTDToClipboard(SymbolInfoBase[] symbolInfoBaseArray, int nType)
        {
            SetRTDToClipboard(symbolInfoBaseArray, this.DefaultRTDColumns, nType);
        }

        public void SetMarginRTDToClipboard(TradingAccount account,string CurrencyToClient = "BaseCurrency")
        {

            // Account 7 and field CurrMargin give
            // =RTD("IRTDQ",,"Margin","BaseCurrency","7","CurrMargin"). The currency topic sits
            // ahead of the account id.
            var sb = new StringBuilder();

            sb.Append(this.GetHeader());
            sb.Append(EXCEL_NEWLINE);

            sb.Append(this.GetMarginColumns(this.RTDMarginColumns));
            sb.Append(Environment.NewLine);

            for (int i = 0; i < this.RTDMarginColumns.Count; i++)
            {

                if (RTDMarginColumns[i] == "Account")
                {
                    // This is a string formula that shows the id text itself rather than a live
                    // value.
                    sb.Append("=\"" + account.AccountId + "\"");
                }
                else
                {
                    sb.Append("=RTD(\"IRTDQ\",,\"Margin\""
                            + ",\""+CurrencyToClient+"\""+",\"");
                    sb.Append(account.AccountId);
                    sb.Append("\",\"");
                    sb.Append(RTDMarginColumns[i]);
                    sb.Append("\")");
                }
                // Unlike the other writers, this row is not trimmed, so its last cell keeps a
                // trailing tab.
                sb.Append(EXCEL_CELL_SPLIT);
            }

            if (sb.Length > 0)
            {
                Clipboard.SetDataObject(sb.ToString());
            }

        }



    }
}
