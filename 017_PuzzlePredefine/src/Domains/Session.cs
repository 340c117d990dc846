using Puzzle.Predefine.Enum;
using System;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// 合约交易时段
    /// </summary>
    public class Session
    {
        /// <summary>
        /// Trading-session window, given as times of day.
        /// </summary>
        public SessionTypeEnum SessionType { get; private set; }

        /// <summary>
        /// 跨天
        /// </summary>
        public bool OverDay { get; private set; }

        public TimeSpan Begin { get; private set; }

        public TimeSpan End { get; private set; }

        public Session(SessionTypeEnum sessionType, bool overDay, TimeSpan begin, TimeSpan end)
        {
            this.SessionType = sessionType;
            this.OverDay = overDay;
            this.Begin = begin;
            this.End = end;
        }

        public bool InSession(DateTime dateTime)
        {
            return InSession(dateTime.TimeOfDay);
        }

        /// <summary>
        /// Both ends are inclusive, e.g. with Begin 09:00 and End 11:30, 11:30 counts as in
        /// session; an OverDay session runs from Begin past midnight to End of the next day.
        /// </summary>
        public bool InSession(TimeSpan minutes)
        {
            if (OverDay)
                return minutes >= Begin || minutes <= End;
            return minutes >= Begin && minutes <= End;
        }

        public bool IsInSessionLast(DateTime dateTime)
        {
            return IsInSessionLast(dateTime.TimeOfDay);
        }

        /// <summary>
        /// True only at exactly End, to the tick.
        /// </summary>
        public bool IsInSessionLast(TimeSpan minutes)
        {
            return InSession(minutes) && minutes == End;
        }
    }
}
