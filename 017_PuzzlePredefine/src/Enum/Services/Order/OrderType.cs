/*
 * Numbers the order types and leaves 16 to 19 and 26 unused. It also adds second names that share
 * values with the primary ones, such as Limit and Limited, which both equal LIMIT (2).
 */
using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    public enum OrderType
    {
        Undefined = 0,
        MARKET,
        LIMIT,
        STOP,
        STOPLIMIT,
        TSTOP,
        TSTPLMT,
        MIT,
        LIT,
        TLMT,
        HIT,
        JOIN,
        DTS,
        DTSL,
        
        BE,
        MID,
        /// <summary>
        /// BST is pinned at 20, so BSTL through MWP take 21 to 25; TMARKET is then pinned at 27.
        /// </summary>
        BST = 20,
        BSTL,
        LVL5MKT,
        LVL5MKTL,
        MTL,
        MWP,

        TMARKET = 27,
        TLIMIT,

        // Spellings the order service (026) and 003 use for the members above.
        None = Undefined,
        Default = Undefined,
        NoneOrder = Undefined,
        Unknow = Undefined,
        Market = MARKET,
        Limit = LIMIT,
        Limited = LIMIT,
        Stop = STOP,
        STOP_MARKET = STOP,
        StopLimit = STOPLIMIT,
        STOP_LIMIT = STOPLIMIT,
        TrailingStop = TSTOP,
        TrailingStopLimit = TSTPLMT,
        HitOffer = HIT,
        Join = JOIN

    }
}
