using System;

namespace Puzzle.Predefine.Enum
{
    /// <summary>Exchange by name; ExchangesEnumConvert maps any name it lacks to Undefined.</summary>
    public enum ExchangesEnum
    {
        Undefined = 0,
    }

    /// <summary>Markets as flags, so one value can hold several (see MarketsEnumConvert).</summary>
    [Flags]
    public enum MarketsEnum
    {
        Undefined = 0,
        Stock = 1,
        Futures = 2,
        Option = 4,
    }

    public enum LanguageTypeEnum
    {
        Simplified = 0,
        Traditional = 1,
    }

    public enum SessionTypeEnum
    {
    }

    public enum LinkChannelEnum
    {
    }

    public enum ConfigStoreModeEnum
    {
    }

    /// <summary>
    /// How margin amounts are shown. The global setting (012) gives Percent for "0" or empty and
    /// Prize for anything else; the services test the same two states under their own names.
    /// </summary>
    public enum MarginIsIntegerTypeEnum
    {
        Percent = 0,
        CeilConvert_2 = Percent,

        Prize = 1,
        Integer = Prize,
        Yes = Prize,
        Show_In_Integer = Prize,
        CeilConvert = Prize,

        /// <summary>Leave the amount as the core sent it (026).</summary>
        NoConvert = 2,
    }

    /// <summary>Where quotes come from; the global setting starts at Normal.</summary>
    public enum QuoteTypeEnum
    {
        Normal = 0,
        BYIB,
        BYOTHER,
        REPLAY,
    }

    /// <summary>Global setting "OrderBoxClickType": "0" or empty is DirectClick.</summary>
    public enum OrderBoxClickTypeEnum
    {
        DirectClick = 0,
        DoubleClick = 1,
    }

    /// <summary>
    /// Named event platform channels. A channel is found by the member's name, so every member
    /// keeps a value of its own, save the names of one message listed last.
    /// </summary>
    public enum EventPlatformChannelEnum
    {
        Default_EventPlatformContentUpdatedChannel,
        ChannelByOptionsClassTypeInfoPicker_PickerClosed_Event,
        ChannelByString_Query_GetClassTypeInfo,
        ChannelBySymbolInfoList_ClearStrategyGridView_Event,
        ChannelBySymbolInfoPicker,
        ClassTypeInfoRequested,
        ClassTypeInfoSelected,
        ExchangeInfoRequested,
        ExchangeInfoSelected,
        SymbolSelected,
        SymbolSelectorButtonSelected,
        OrderTabAddNewTab,
        EventPlatform_Channel_QuoteSymbolPicker,
        ClearPositionPlatform,
        EventPlatformChannelEnum_OrderTypeMatrixUpdate,
        EventPlatformChannelEnum_WidgetOpen,
        EventPlatformChannelOfAddWidget,
        EventPlatformChannelOfAddWidgetToMdi,
        EventPlatformChannelOfChangeMode,
        EventPlatformChannelOfCloseMDIchildByMDI,
        EventPlatformChannelOfCloseMdiChildByWidgetContainer,
        EventPlatformChannelOfCloseWidgetByMdi,
        EventPlatformChannelOfMdiAccount,
        EventPlatformChannelOfMdiLock,
        EventPlatformChannelOfMdiSelectAccountByUser,
        EventPlatformChannelOfOpenedWidgetItemByMDI,
        EventPlatformChannelOfProfileDataWhenTradeWidget,
        EventPlatformChannelOfSetMdiChildFocusEvent,
        EventPlatformChannelOfShowProductSelectorWindow,
        EventPlatformChannel_AccountSelectChanged,
        EventPlatformChannel_AddNewTab,
        EventPlatformChannel_QueryCanOpenVolume,
        EventPlatformChannel_QueryCanOpenVolumeAck,
        EventPlatformChannel_SaveData,
        EventPlatformChannel_SetSyncSymbol,
        EventPlatformChannel_SilentMode,
        EventPlatform_LoadWidgetOK,
        EventPlatform_QueryParityByRef,
        EventPlatform_ResultParityByRef,
        EventPlatform_SymbolInfoUpdate,
        MarketWidget_SetPopularWidget,
        OrderPad_InstrumentCalorPosSum,
        Predefine_SendStatisticsData,
        ProcessMessageServiceReceiveChannel,
        ProcessMessageServiceSendChannel,
        SetFilterAccount,
        SymbolContext_CommonSymbolChange,
        // Market and product class search (009).
        市場分類頻道群組,
        商品類型頻道,
        // The same messages under the names 009 and 022 give them (a market or class chosen,
        // asked for, or set), one value each.
        ChannelByClassTypeInfo = ClassTypeInfoSelected,
        市場頻道 = ExchangeInfoSelected,
        市場頻道群組 = ExchangeInfoRequested,
        市場分類頻道 = ClassTypeInfoSelected,
        市場分類群組 = ClassTypeInfoRequested,
        市場分類查詢頻道 = ChannelByString_Query_GetClassTypeInfo,
        EvtPltChannel_ExchangeInfo = ExchangeInfoSelected,
        EvtPltChannel_ClassTypList = ClassTypeInfoSelected,
    }
}
