using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Debug = System.Diagnostics.Debug;
using System.Threading;
using I4Framework;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Domains.Services.Quote;
using System.Collections;
using Puzzle.Predefine.Interfaces;
#if ADVANCED
using Puzzle.Predefine.Interfaces.Services.Quote;
#endif 
using CommonServiceLocator;
using System.Linq;
using Prism.Events;


namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        private Dictionary<string, TradingAccount> _singleExchangeAccounts = new Dictionary<string, TradingAccount>();
        private Dictionary<string, TradingAccount> _accounts = new Dictionary<string, TradingAccount>();
        private readonly Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>> _brokerid_accountid_orderexchange_symboltype_map
            = new Dictionary<string, Dictionary<string, Dictionary<string, Dictionary<SymbolType, TradingAccount>>>>();
        private Dictionary<EventPlatformChannelEnum, IEventPlatform> eventPlatformDictionary = new Dictionary<EventPlatformChannelEnum, IEventPlatform>();
        readonly char[] __delim = { ':' };
        private ReaderWriterLock _AccountLock = new ReaderWriterLock();
        private ReaderWriterLock _FillReportLock = new ReaderWriterLock();
        private ReaderWriterLock _ExecReportLock = new ReaderWriterLock();
        private ReaderWriterLock _MarginLock = new ReaderWriterLock();
        private ReaderWriterLock _PositionLock = new ReaderWriterLock();
        private ReaderWriterLock _StrategyReportLock = new ReaderWriterLock();
        private ReaderWriterLock _SpreadReportLock = new ReaderWriterLock();
        private ReaderWriterLock _ExerciseLock = new ReaderWriterLock();
        private ReaderWriterLock _CombReportLock = new ReaderWriterLock();
        private ReaderWriterLock _ClosedPositionLock = new ReaderWriterLock();
        private ReaderWriterLock _LockReportLock = new ReaderWriterLock();
        private ReaderWriterLock _SpreadPositionLock = new ReaderWriterLock();

        #region Internal members
        private string _serviceGUID = System.Guid.NewGuid().ToString();
        private string _shortID = string.Empty;
        private ConcurrentDictionary<string, string> _dctRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctGreeksUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctCombUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctPosKeyToRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctPosKeyToGreeksUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctSimKeyToRtUpdID = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _dctSimKeyToGreeksUpdID = new ConcurrentDictionary<string, string>();
        private HashSet<string> _allowExchange = new HashSet<string> { "SSE", "CFFEX", "DCE", "SHFE", "CZCE", "INE" };

        private ConcurrentDictionary<string, string> _accountsName = new ConcurrentDictionary<string, string>();
        private ConcurrentDictionary<string, string> _accountsShowName = new ConcurrentDictionary<string, string>();

        private ConcurrentDictionary<string, Dictionary<string, ExecutionReport>> _executionReport = new ConcurrentDictionary<string, Dictionary<string, ExecutionReport>>();
        private ConcurrentDictionary<string, List<string>> _executionReport_list = new ConcurrentDictionary<string, List<string>>();
        private object lockObject = new object();
        private ConcurrentDictionary<string, ExecutionReport> _executionReport_all_temp = new ConcurrentDictionary<string, ExecutionReport>();
        private ConcurrentDictionary<string, ExecutionReport> _executionReport_all = new ConcurrentDictionary<string, ExecutionReport>();
        private List<string> _executionReport_list_all = new List<string>();

        private ConcurrentDictionary<string, Dictionary<string, FilledReport>> _filledReports = new ConcurrentDictionary<string, Dictionary<string, FilledReport>>();
        private ConcurrentDictionary<string, Dictionary<string, Position>> _positions = new ConcurrentDictionary<string, Dictionary<string, Position>>();
        private ConcurrentDictionary<string, Dictionary<string, Position>> _grpacctpositions = new ConcurrentDictionary<string, Dictionary<string, Position>>();
        private ConcurrentDictionary<string, Dictionary<string, Position>> _strategypositions = new ConcurrentDictionary<string, Dictionary<string, Position>>();
        private ConcurrentDictionary<string, Position> _spreadpositions = new ConcurrentDictionary<string, Position>();

        private ConcurrentDictionary<string, Dictionary<string, BalanceMargin>> _balMargins = new ConcurrentDictionary<string, Dictionary<string, BalanceMargin>>();
        private ConcurrentDictionary<string, Dictionary<string, HedgePool>> _hedgePools = new ConcurrentDictionary<string, Dictionary<string, HedgePool>>();
        private ConcurrentDictionary<string, List<ExerciseData>> _exerciseDatas = new ConcurrentDictionary<string, List<ExerciseData>>();
        private ConcurrentDictionary<string, List<CombReportData>> _combReportDatas = new ConcurrentDictionary<string, List<CombReportData>>();
        private ConcurrentDictionary<string, List<ClosedPositionData>> _closedPositionDatas = new ConcurrentDictionary<string, List<ClosedPositionData>>();
        private ConcurrentDictionary<string, List<ClosedPositionData>> _closedPositionDatas_detail = new ConcurrentDictionary<string, List<ClosedPositionData>>();
        private ConcurrentDictionary<string, List<LockReportData>> _lockReportDatas = new ConcurrentDictionary<string, List<LockReportData>>();

        /// <summary>
        /// 纪录回报的T0单
        /// </summary>
        private ConcurrentDictionary<string, string> _T0Stock = new ConcurrentDictionary<string, string>();
        
        private ConcurrentDictionary<string, SpreadReport> _spreadReport_all = new ConcurrentDictionary<string, SpreadReport>();
        private List<string> _spreadReport_list_all = new List<string>();
        
        private ConcurrentDictionary<string, SimPosition> _simPositions = new ConcurrentDictionary<string, SimPosition>();
        private ConcurrentDictionary<string, Action<object>> _queryMarginCallback = new ConcurrentDictionary<string, Action<object>>();
        private ConcurrentDictionary<string, string> _WaitMarginTopic = new ConcurrentDictionary<string, string>();

        private List<Portfolio> _portfolios = new List<Portfolio>();
        private ConcurrentDictionary<string, Dictionary<string, int>> _dctLeavesQty = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private ConcurrentDictionary<string, Dictionary<string, int>> _dctFireLeavesQty = new ConcurrentDictionary<string, Dictionary<string, int>>();
        private string userSettingFile_appm = Prop.AppManagerPath + "UserSetting.ini";

        private ConcurrentDictionary<string, int> dict_position_count = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, int> dict_combPosition_count = new ConcurrentDictionary<string, int>();

        private Dictionary<string, string> dict_rt_position_log_string = new Dictionary<string, string>();
        private Dictionary<string, string> dict_q_position_log_string = new Dictionary<string, string>();
        private Dictionary<string, string> dict_z_position_log_string = new Dictionary<string, string>();

        #endregion Internal members
        public TCoreOrderService()
        {
            _shortID = _serviceGUID.Substring(0, _serviceGUID.IndexOf('-'));
            _logManager = ServiceLocator.Current.GetInstance<ICommonLogsFactory>().GetInstance();
            _dsFactor = ServiceLocator.Current.GetInstance<IDedicatedEventServiceFactory>();
            _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();

            if (leavesqtyWorker == null)
            {
                leavesqtyWorker = new LeavesQtyWorker(this);
                leavesqtyWorker.Start();
            }
            if (qPosUptWorker == null)
            {
                qPosUptWorker = new PositionUpdateWorker(this, false);
                qPosUptWorker.Start();
            }            
            if (qCombPosUptWorker == null)
            {
                qCombPosUptWorker = new CombPositionUpdateWorker(this, false);
                qCombPosUptWorker.Start();
            }
            if (qGrpPosUptWorker == null)
            {
                qGrpPosUptWorker = new PositionUpdateWorker(this,true);
                qGrpPosUptWorker.Start();
            }

            _logManager.Info(string.Format("[{0}] TCoreOrderService Created _serviceGUID[{1}]", _shortID, _serviceGUID));

            IEventPlatform ep57 = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_QueryCanOpenVolume);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.EventPlatformChannel_QueryCanOpenVolume, ep57);
            ep57.Subscribe(QueryCanOpenVolume);
            IEventPlatform ep58 = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_QueryCanOpenVolumeAck);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.EventPlatformChannel_QueryCanOpenVolumeAck, ep58);

            //安静模式
            IEventPlatform ep60 = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SilentMode);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.EventPlatformChannel_SilentMode, ep60);
            eventPlatformDictionary[EventPlatformChannelEnum.EventPlatformChannel_SilentMode].Subscribe(OnSilentMode);

            IEventPlatform ep59 = EventPlatformFactory.FetchEventPlatform(EventPlatformChannelEnum.EventPlatformChannel_SaveData);
            eventPlatformDictionary.Add(EventPlatformChannelEnum.EventPlatformChannel_SaveData, ep59);

            Task.Factory.StartNew(FireAccountUpdate, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// 安静模式
        /// </summary>
        /// <param name="obj"></param>
        private void OnSilentMode(object obj)
        {
            if (obj is Tuple<int>)
            {
                var tuple = obj as Tuple<int>;
                if (tuple.Item1 == 1)
                {
                    bSilentMode = true;
                }
                else
                {
                    bSilentMode = false;
                }
            }

            Task.Delay(100).ContinueWith(x =>
            {
                try
                {
                    _logManager.Debug(this, "[OnSilentMode] bSilentMode=" + bSilentMode);
                    if (bSilentMode)
                    {
                        if (_tradeApi != null)
                        {
                            _tradeApi.Disconnect();

                            _AccountLock.AcquireWriterLock(Timeout.Infinite);
                            _accounts.Clear();
                            _singleExchangeAccounts.Clear();
                            _AccountLock.ReleaseWriterLock();

                            _PositionLock.AcquireWriterLock(Timeout.Infinite);
                            _grpacctpositions.Clear();
                            _positions.Clear();
                            _PositionLock.ReleaseWriterLock();

                            DoReportReset();
                            ClearLeavesQty();
                            if (OnAccountUpdate != null) OnAccountUpdate();
                        }
                    }
                    else
                    {
                        if (_tradeApi != null) Connect(_tradeApi);
                    }
                }
                catch (Exception e)
                {
                    _logManager.Error(this, e);
                }
            });
        }

        private void QueryCanOpenVolume(object args)
        {
            if (args is Tuple<string, string, string, string, BSType, decimal>)
            {
                var queryParam = args as Tuple<string, string, string, string, BSType, decimal>;
                QueryCanOpenVolume(queryParam.Item1, queryParam.Item2, queryParam.Item3, queryParam.Item4, queryParam.Item5, queryParam.Item6);
            }
        }

        private void UpdateCanOpenVolume(BSType bSType, long value, string txid)
        {
            var obj = new Tuple<BSType, long, string>(bSType, value, txid);
            eventPlatformDictionary[EventPlatformChannelEnum.EventPlatformChannel_QueryCanOpenVolumeAck].Publish(obj);
        }

        //开仓查询可开手数接口 投机/套利
        public void QueryCanOpenVolume(string brokerId, string accountId, string symbol, string txid, BSType bstype, decimal price)
        {
            try
            {
                _logManager.Info(string.Format("[QueryCanOpenVolume] brokerId:{0}, accountId:{1}, symbol:{2}, txid:{3}, bstype:{4}, price:{5}",
                    brokerId, accountId, symbol, txid, bstype, price));
                var acckey = String.Format("{0}-{1}", brokerId, accountId);
                if (!_accounts.ContainsKey(acckey))
                    return;

                TradingAccount _account = _accounts[acckey];

                SimpleTCSymbol tCSymbol = new SimpleTCSymbol(symbol);
                if (tCSymbol.SymbolType == SymbolType.Future || (tCSymbol.SymbolType == SymbolType.Option && bstype == BSType.Sell))
                {
                    decimal marginplusplus = 0;
                    string _topic = String.Format("{0}@{1}:{2}:{3}", symbol, brokerId, _account.LoginId, _account.AccountId);
                    int cp = 1;
                    _WaitMarginTopic[_topic] = txid;

                    if (cp != 0)
                    {
                        _logManager.Debug(this, "[QueryCanOpenVolume] TopicPublish TRADE.USEDMARGIN "+ _topic);
                        object publishArgs = null;
                        _tradeApi.TopicPublish("TRADE.USEDMARGIN", 1, _topic, ref publishArgs);
                    }
                    else
                    {
                        _MarginLock.AcquireReaderLock(Timeout.Infinite);
                        var balMargin = _balMargins.FirstOrDefault(p => (p.Key == acckey)).Value;
                        _MarginLock.ReleaseReaderLock();


                        if (balMargin != null)
                        {
                            decimal excessEquity;
                            decimal.TryParse(balMargin.FirstOrDefault().Value.ExcessEquity, out excessEquity);

                            if (excessEquity > 0 && marginplusplus > 0)
                            {
                                var qty = (long)(excessEquity / marginplusplus);
                                _logManager.Debug(this, "[QueryCanOpenVolume] txid=" + txid + " ExcessEquity=" + excessEquity + " Margin=" + marginplusplus + " qty=" +qty);
                                UpdateCanOpenVolume(bstype, qty, txid);
                            }
                            else if (marginplusplus == Int64.MinValue)
                            {
                                UpdateCanOpenVolume(bstype, Int64.MinValue, txid);
                            }
                            else
                            {
                                UpdateCanOpenVolume(bstype, -1, txid);
                            }
                        }
                    }
                }
                else if (tCSymbol.SymbolType == SymbolType.Option && bstype == BSType.Buy)
                {
                    if (price > 0)
                    {
                        _MarginLock.AcquireReaderLock(Timeout.Infinite);
                        var balMargin = _balMargins.FirstOrDefault(p => (p.Key == acckey)).Value;
                        _MarginLock.ReleaseReaderLock();
                        if (balMargin != null)
                        {
                            decimal excessEquity;
                            decimal.TryParse(balMargin.FirstOrDefault().Value.ExcessEquity, out excessEquity);

                            decimal weight;
                            if (!decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbol).PointValue, out weight))
                            {
                                weight = 1;
                            }
                            if (excessEquity / (price * weight) < Int64.MaxValue)
                            {
                                var qty = (long)(excessEquity / (price * weight));
                                _logManager.Debug(this, "[QueryCanOpenVolume] txid=" + txid + " ExcessEquity =" + excessEquity + " Price-=" + price + " Weight=" + weight + " qty=" + qty);
                                UpdateCanOpenVolume(bstype, qty, txid);
                            }
                            else
                            {
                                UpdateCanOpenVolume(bstype, Int64.MaxValue, txid);
                            }
                        }
                    }
                }
                else if (tCSymbol.SymbolType == SymbolType.Stock)
                {
                    if (bstype == BSType.Buy)
                    {
                        if (price > 0)
                        {
                            _MarginLock.AcquireReaderLock(Timeout.Infinite);
                            var balMargin = _balMargins.FirstOrDefault(p => (p.Key == acckey)).Value;
                            _MarginLock.ReleaseReaderLock();

                            if (balMargin != null)
                            {
                                decimal excessEquity;
                                decimal.TryParse(balMargin.FirstOrDefault().Value.ExcessEquity, out excessEquity);

                                if (excessEquity / price < Int64.MaxValue)
                                {
                                    UpdateCanOpenVolume(bstype, (long)(excessEquity / price), txid);
                                }
                                else
                                {
                                    UpdateCanOpenVolume(bstype, Int64.MaxValue, txid);
                                }
                            }
                        }
                    }
                    else
                    {
                        var qty = GetStockCanSellVolume(brokerId, accountId, symbol);
                        UpdateCanOpenVolume(bstype, qty, txid);
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error("OrderServices Error QueryCanOpenVolume:" + e.ToString());
            }
        }

        /// <summary>
        /// 委托锁单
        /// </summary>
        /// <param name="od"></param>
        /// <returns></returns>
        public string DoCheckTradeCost(OrderData od)
        {
            string txid = null;
            if (I4Framework.Func.GetAppGlobalPermanentData("EnableCheckTradeCost", "0", false) == "1")
            {
                if (od.OpenClose == OpenCloseType.OpenClose_Open
                    && od.OrderQty > 0
                    && !string.IsNullOrEmpty(od.Symbol)
                    && !string.IsNullOrEmpty(od.BrokerId)
                    && !string.IsNullOrEmpty(od.AccountId)
                    && _tradeApi != null)
                {
                    var price = od.DisplayPrice;
                    decimal _p;
                    if (!decimal.TryParse(od.DisplayPrice, out _p))
                    {
                        price = "0";
                    }
                    int ordertype = (int)od.OrderType;
                    if (ordertype == (int)OrderTypeEnum.OrderTypeEnum_stop
                        || ordertype == 300)
                    {
                        ordertype = (int)TCTradeAPILib.TCORDERTYPE.TCORDTYPE_LIMIT;
                    }
                    else if (ordertype == (int)OrderTypeEnum.OrderTypeEnum_stop_limit
                         || ordertype == 300)
                    {
                        ordertype = (int)TCTradeAPILib.TCORDERTYPE.TCORDTYPE_STOPLIMIT;
                    }
                    else if (ordertype == (int)OrderTypeEnum.OrderTypeEnum_marketablelimit
                         || ordertype == (int)OrderTypeEnum.OrderTypeEnum_marketablelimit_open)
                    {
                        ordertype = (int)TCTradeAPILib.TCORDERTYPE.TCORDTYPE_STOPLIMIT;
                    }

                    var posiEffect = (int)od.OpenClose;

                    txid = Guid.NewGuid().ToString();
                    string s = "SYMBOL=" + od.Symbol+ "&VOLUME=" + od.OrderQty + "&ORDERTYPE=" + ordertype + "&PRICE=" + price + "&POSITIONEFFECT=" + posiEffect + "&ID=" + txid;
                    int rst = _tradeApi.GeneralQuery(1, "CheckTradeCost", s, 1, od.BrokerId + "-" + od.AccountId);
                    _logManager.Debug(this, "[DoCheckTradeCost] GeneralQuery queryName=CheckTradeCost param=" + s + " accMask=" + od.BrokerId + "-" + od.AccountId);
                }
            }
            return txid;
        }

        protected long GetStockCanSellVolume(string brokerId, string accountId, string symbol)
        {
            long result = 0L;
            var symbol_ps = symbol.Split('.');
            string accKey = string.Format("({0}){1}-{2}", symbol_ps[2], brokerId, accountId);

            Position tgpos = null;
            _PositionLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                if (_positions.ContainsKey(accKey))
                {
                    foreach (var pos in _positions[accKey])
                    {
                        if (symbol == pos.Value.Symbol)
                        {
                            tgpos = pos.Value;
                            try
                            {
                                result = tgpos.LongAvailable;
                                break;
                            }
                            catch (Exception e)
                            {
                                _logManager.Error(this, e);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
            _PositionLock.ReleaseReaderLock();
            return result;
        }

        #region Private members
        readonly object lockObj = new object();
        string[] Define_Price_String = { "BID", "ASK", "LAST", "FILLED", "MID" };
        string ShortDollarGreeks = TCoreAPI.Util.ReadString(@"Common", @"ShortDollarGreeks", @"", I4Framework.Prop.AppGlobalRootPath + @"UserSetting.ini", @"utf-8", 1024);

        private ConcurrentDictionary<string, int> dict_digit = new ConcurrentDictionary<string, int>();

        private ConcurrentDictionary<string, DateTime> dict_reportID_cancelTime = new ConcurrentDictionary<string, DateTime>(); 
        private Dictionary<string, int> dict_setSimPosition = new Dictionary<string, int>();
        private Queue<string> setSimPositionQueue = new Queue<string>();
        private List<TradingAccount> list_ReQueryOrder = new List<TradingAccount>();
        #endregion Private members
    }
}
