// Stand-in for SciChart's core helpers (SciChart.Core.Extensions, SciChart.Core.Utility.Mouse):
// the value conversion, element bounds and the mouse arguments that the parts' chart code uses.
using System;
using System.Windows;
using System.Windows.Media;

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

    public static class FrameworkElementExtensions
    {
        /// <summary>The element's bounds in the other element's coordinates; null where they share no visual tree.</summary>
        public static Rect? GetBoundsRelativeTo(this FrameworkElement element, Visual relativeTo)
        {
            try
            {
                return element.TransformToVisual(relativeTo).TransformBounds(new Rect(element.RenderSize));
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }
    }
}

namespace SciChart.Core.Utility.Mouse
{
    public enum MouseModifier { None, Ctrl }

    /// <summary>What a chart modifier is told of a mouse action; the stand-in surface raises none.</summary>
    public class ModifierMouseArgs : EventArgs
    {
        public MouseModifier Modifier { get; set; }
    }
}
