// Stand-in for SciChart's core helpers (SciChart.Core.Extensions, SciChart.Core.Utility.Mouse):
// the value conversion and the mouse arguments that the parts' chart code uses.
using System;

namespace SciChart.Core.Extensions
{
    public static class ComparableExtensions
    {
        /// <summary>A DateTime as it is, a TimeSpan as that time after DateTime.MinValue, a number as ticks.</summary>
        public static DateTime ToDateTime(this IComparable value)
        {
            if (value is DateTime d) return d;
            if (value is TimeSpan t) return new DateTime(t.Ticks);
            return new DateTime(Convert.ToInt64(value));
        }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier { None, Shift, Ctrl, Alt }

    /// <summary>What a chart modifier is told of a mouse action; the stand-in surface raises none.</summary>
    public class ModifierMouseArgs : EventArgs
    {
        public MouseModifier Modifier { get; set; }
    }
}
