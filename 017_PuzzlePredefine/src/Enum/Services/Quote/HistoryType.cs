/*
 * Numbers the history data kinds 0 to 8; Sec and SecGreeks are second names for values 0 and 1.
 */
using System;

namespace Puzzle.Predefine.Enum.Services.Quote
{
    public enum HistoryType
    {
        OneSec = 0,
        OneSecGreeks,
        MatchList,
        MinK,
        DayK,
        VolK,
        Snapshot,
        SnapshotGreeks,
        SnapshotSymbolList,

        // Names the quote service (027) uses.
        Sec = OneSec,
        SecGreeks = OneSecGreeks
    }
}
