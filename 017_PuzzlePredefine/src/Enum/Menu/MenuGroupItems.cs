/*
 * Gives every menu entry and widget a fixed integer id, grouped by thousands: ItemQuote from 1000,
 * ItemOrder 2000, ItemDataReport 3000, ItemAccount 4000, ItemAnalysis 5000, ItemTransactionSetting
 * 6000, ItemSystemSetting 7000, ItemMakeMarket 8000, ItemInformation 9000, ItemTest 10000,
 * ItemDiagnostics 11000, and widgets from 90000 upward. Every value is written out, so moving or
 * sorting lines keeps the numbers. A new member must take a value no other member uses, unless it
 * is meant as a second name. IMenuManager.GetMenuContext takes these members and
 * IGobalSetting.OrderBoxType returns one.
 */
namespace Puzzle.Predefine.Enum.Menu
{
    public enum MenuGroupItems
    {
        /// <summary>
        /// Within a block the values count up by one from the block start. For example,
        /// ItemQuote_SpreadQuote is 1000 + 5 = 1005, so the next quote entry would be 1006.
        /// </summary>
        ItemQuote_Quotes = 1000,
        ItemQuote_TimeAndSales = 1001,
        ItemQuote_FuturesMarketGrid = 1002,
        ItemQuote_OptionSheets = 1003,
        ItemQuote_OptionsMatrix = 1004,
        ItemQuote_SpreadQuote = 1005,

        /// <summary>
        /// The ItemOrder block runs from 2000 to 2013 with no gaps; ItemOrder_CombatFlashView at
        /// 2012 also carries the name CombatFlashView further down.
        /// </summary>
        ItemOrder_FlashOrders = 2000,
        ItemOrder_OrderTicketView = 2001,
        ItemOrder_IntegrationOrder = 2002,
        ItemOrder_ExcelDDE = 2003,
        ItemOrder_SyntheticFutures = 2004,
        ItemOrder_GenericOrder = 2005,
        ItemOrder_OptionMatrixOrder = 2006,
        ItemOrder_OptionPriceDifferenceOrder = 2007,
        ItemOrder_CustomSpreadTrade = 2008,
        ItemOrder_OptionAutoOrder = 2009,
        ItemOrder_OptionAutoArrangeOrder = 2010,
        ItemOrder_SpreadFlashOrders = 2011,
        ItemOrder_CombatFlashView = 2012,
        ItemOrder_SpreadOrderTicketView = 2013,

        ItemDataReport_OrderReport = 3000,
        ItemDataReport_MatchReport = 3001,
        ItemDataReport_RealtimeBalance = 3002,
        ItemDataReport_FlashOrderMonitor = 3003,
        ItemDataReport_LastBalance = 3004,
        ItemDataReport_DebugCommodityInfoList = 3005,

        ItemAccount_QueryFund = 4000,
        ItemAccount_QueryCloseOrder = 4001,

        ItemAnalysis_PositionGraphAnalysis = 5000,
        ItemAnalysis_OptionVolatilityAnalysis = 5001,
        ItemAnalysis_OptionVolatilityIndexAnalysis = 5002,
        ItemAnalysis_ExecA00123 = 5003,
        ItemAnalysis_OptionCalculator = 5004,
        ItemAnalysis_AutoTradeAbnormal = 5005,
        ItemAnalysis_PositionAnalyzer = 5006,
        ItemAnalysis_VolatilityTrendView = 5007,
        ItemAnalysis_TechnologyChartView = 5008,
        ItemAnalysis_TrendChartView = 5009,
        ItemAnalysis_TechChart = 5010,
        ItemAnalysis_CandlestickChart = 5011,
        ItemAnalysis_PositionAnalyzerPortfolio = 5012,
        ItemAnalysis_SpreadTechChart = 5013,

        /// <summary>
        /// The ItemTransactionSetting entries run from 6000 to 6012 in one unbroken sequence; the
        /// blank lines between them do not affect the numbering.
        /// </summary>
        ItemTransactionSetting_OpenTradeAccount = 6000,

        ItemTransactionSetting_OpenQuoteConnection = 6001,

        ItemTransactionSetting_OrderQuoteTradeModule = 6002,

        ItemTransactionSetting_OrderSetting = 6003,

        ItemTransactionSetting_ExcelAPISetting = 6004,

        ItemTransactionSetting_VolatilityCurveManagement = 6005,

        ItemTransactionSetting_AutoHedgeSettings = 6006,

        ItemTransactionSetting_YieldCurveManagement = 6007,

        ItemTransactionSetting_OptionSeriesParameters = 6008,

        ItemTransactionSetting_SpotManagement = 6009,

        ItemTransactionSetting_ExchangeRate = 6010,
        ItemTransactionSetting_OmnibusSetting = 6011,
        ItemTransactionSetting_RiskSettingWindow = 6012,

        ItemSystemSetting_ExportOrDeleteLog = 7000,
        ItemSystemSetting_SystemEventLog = 7001,
        ItemSystemSetting_PreferenceSetting = 7002,
        ItemSystemSetting_DebugCreateCommodityList = 7003,
        ItemSystemSetting_ExitSystem = 7004,

        ItemMakeMarket_OptionTrading = 8000,
        ItemMakeMarket_MakeMarketRecord = 8001,
        ItemMakeMarket_DataAPISetting = 8002,

        ItemInformation_AboutSystem = 9000,
        ItemInformation_Help = 9001,

        /// <summary>
        /// The test block counts from 10000 to 10017, and the TestModule comment inside it does not
        /// restart or skip any numbers.
        /// </summary>
        ItemTest_ModuleAViewA = 10000,
        ItemTest_ModuleBViewA = 10001,
        ItemTest_ModuleCViewA = 10002,
        ItemTest_TestModuleQuoteViewA = 10003,
        ItemTest_TestModuleReportViewA = 10004,
        ItemTest_TestModuleOrderViewA = 10005,
        ItemTest_TestModulePositionViewA = 10006,
        ItemTest_TestModuleCompositeViewA = 10007,

        //TestModule
        ItemTest_ReportModuleView = 10008,
        ItemTest_FilledReportModuleView = 10009,
        ItemTest_PositionModuleView = 10010,
        ItemTest_MarginModuleView = 10011,
        ItemTest_ExerciseModuleView = 10012,
        ItemTest_QuoteListModuleView = 10013,
        ItemTest_PositionTrackerModuleView = 10014,
        ItemTest_OrderFillsView = 10015,
        ItemTest_AutoHedgeView = 10016,
        ItemTest_CombPositionView = 10017,

        /// <summary>
        /// ItemDiagnostics holds a single member, and no member uses any value from 11001 to 89999.
        /// </summary>
        ItemDiagnostics_Main = 11000,

        /// <summary>
        /// Widget ids start at 90000 and continue one by one to 90072 through the last member,
        /// including entries below that do not carry the ItemWidget prefix.
        /// </summary>
        ItemWidget_SymbolSearch = 90000,
        ItemWidget_AccountSearch = 90001,
        ItemWidget_SymbolPicker = 90002,
        ItemWidget_ExchangeSearch = 90003,
        ItemWidget_ClassTypeSearch = 90004,
        ItemWidget_FuturesSymbolPicker = 90005,
        ItemWidget_OptionsSymbolPicker = 90006,
        ItemWidget_StockSymbolPicker = 90007,
        ItemWidget_DomTrader = 90008,
        ItemWidget_OptionChains = 90009,
        ItemWidget_OptionSkew = 90010,
        ItemWidget_RealTimeFund = 90011,
        ItemWidget_StockQuote = 90012,
        ItemWidget_VolCurveManager = 90013,
        ItemWidget_QuikVol = 90014,
        ItemWidget_OptionBreakdown = 90015,
        ItemWidget_StrategySetting = 90016,
        ItemWidget_StrategyOrder = 90017,
        ItemWidget_StrategySelector = 90018,
        ItemWidget_StrategyMonitor = 90019,
        ItemWidget_VolatilityTrend2 = 90020,
        ItemWidget_QueryMargin = 90021,
        ItemWidget_SpreadTrade = 90022,
        ItemWidget_SpreadManager = 90023,
        ItemWidget_SpreadSelector = 90024,
        ItemWidget_SpreadSetting = 90025,
        ItemWidget_SpreadOrder = 90026,
        ItemWidget_SpreadMonitor = 90027,
        ItemWidget_VolatilityTrend2Lite = 90028,
        ItemWidget_PaperTradeDataSetting = 90029,
        ItemWidget_IntercommoditySpread = 90030,
        ItemWidget_StrategyPositionModule = 90031,
        ItemWidget_SellAndBuyDev = 90032,
        ItemWidget_SymbolPicker2 = 90033,
        ItemWidget_SpreadEditor = 90034,
        ItemWidget_PositionTrans = 90035,
        /// <summary>
        /// ItemOrder_TVChartView has the ItemOrder prefix but a value in the widget range, so
        /// grouping by prefix and grouping by number put it in different blocks. The same holds for
        /// the ItemOrder entries from 90055 to 90060.
        /// </summary>
        ItemOrder_TVChartView = 90036,
        ItemWidget_OptionLottery = 90037,
        ItemWidget_QueryDeliver = 90038,
        ItemWidget_QueryHoldLimit = 90039,
        ItemWidget_QueryRisk = 90040,
        ItemWidget_QueryHistoryOrder = 90041,
        ItemWidget_ExeAgreement = 90042,
        ItemWidget_CombReport = 90043,
        ItemWidget_ClosedPosition = 90044,
        ItemWidget_LockReport = 90045,
        ItemWidget_ExerciseReport = 90046,
        ItemWidget_IVRankList = 90047,
        ItemWidget_SpreadReportModuleView = 90048,
        ItemWidget_QueryRiskPosition = 90049,
        ItemWidget_FuturesOptionsSymbolPicker = 90050,
        ItemWidget_IntercommoditySpreadForIV = 90051,
        ItemWidget_NewSpreadSetting = 90052,
        ItemWidget_IncPosition = 90053,
        ItemWidget_OIList = 90054,
        ItemOrder_FlashOrdersLite = 90055,
        ItemOrder_CondOrderList = 90056,
        ItemOrder_PositionAssemble = 90057,
        ItemOrder_PositionDissolve = 90058,
        ItemOrder_PositionCoveredConvert = 90059,
        ItemOrder_VolatilityTermStructure = 90060,
        ItemWidget_WatchList = 90061,

        // Names the modules use. CombatFlashView (003) is the same widget as
        // ItemOrder_CombatFlashView. The others give their ToString() as a region name, so each
        // keeps a value of its own and ToString() returns exactly that name.
        CombatFlashView = ItemOrder_CombatFlashView,
        /// <summary>
        /// CombatFlashView on the line above and ItemOrder_CombatFlashView are one constant, 2012.
        /// A switch cannot list both as case labels, and comparing one name with the other gives
        /// true.
        /// </summary>
        StocksClassTypeInfoPickerView = 90062,
        FuturesClassTypeInfoPickerView = 90063,
        OptionsClassTypeInfoPickerView = 90064,
        FutOptClassTypeInfoPickerView = 90065,
        SymbolInfoPickerView = 90066,
        SymbolPicker = 90067,
        市場交易 = 90068,
        金融商品 = 90069,
        // Order box pages that the global setting (012) chooses between.
        LayoutManagerPage = 90070,
        OrderBoxLayoutManagerPage = 90071,
        /// <summary>
        /// FlashOrderBoxPage holds the highest value, 90072, so the next free widget id is 90073.
        /// </summary>
        FlashOrderBoxPage = 90072,
    }
}
