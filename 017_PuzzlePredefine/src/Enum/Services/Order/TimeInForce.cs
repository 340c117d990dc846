using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// 委託條件
    /// 1:當日有效，2:立即成交否則取消，3:立即全部成交否則取消，4:取消前有效，5:指定日期前有效，6:開盤有效
    /// 所有商品都能用當日有效，歐亞商品支援IOC跟FOK，簡易單跟複式單支援GFD、GTC跟GTD
    /// </summary>
    public enum TimeInForce
    {
        /// <summary>
        /// None is 0, so default(TimeInForce) means no condition. ROD is 1, matching the numbering
        /// in the summary above.
        /// </summary>
        None = 0,
        ROD,
        IOC,
        FOK,
        GTC,
        GTD,
        OPG,
        GIS,
        TFXQ,

        // Conditions of the trading core that have no match above.
        WEEK,
        GTM,
        GFN,
        GFS,
        IOS,
        UNKNOW,

        // Spellings the order service (026) uses for the members above.
        Unknow = UNKNOW,
        Default = None,
        Day = ROD,
        GFD = ROD,
        FAK = IOC,
        FILLORKILL = FOK
    }
}
