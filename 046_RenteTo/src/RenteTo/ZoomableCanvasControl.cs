/*
 * A Canvas whose measure pass reports the bounding extent of its positioned children instead of
 * Canvas's default zero desired size, so a parent can size itself to the content. Each successful
 * measure also sends a trigger message through Func, and any exception is logged and yields a zero
 * size.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenteTo
{
    /// <summary>
    /// This class fixes the problem with the CanvasControl that ignores very large child element sizes
    /// </summary>
    public class ZoomableCanvasControl : Canvas
    {
        static ZoomableCanvasControl()
        {
            // Registers this type as its own default style key, so theme style lookup targets
            // ZoomableCanvasControl rather than Canvas.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ZoomableCanvasControl), new FrameworkPropertyMetadata(typeof(ZoomableCanvasControl)));
        }

        protected override Size MeasureOverride(Size constraint)
        {
            try
            {
                var height = 0.0;
                var width = 0.0;

                foreach (var child in this.Children)
                {
                    var element = child as FrameworkElement;
                    if (element == null) continue;

                    element.Measure(constraint);

                    var top = GetTop(element);
                    var left = GetLeft(element);
                    // Unset Top or Left read as NaN; treating them as 0 matches where Canvas
                    // places such children.
                    if (double.IsNaN(top)) top = 0;
                    if (double.IsNaN(left)) left = 0;
                    // Example: Top 100 with desired height 50 gives 150; only the largest bottom
                    // and right edges across children are kept.
                    height = Math.Max(height, top + element.DesiredSize.Height);
                    width = Math.Max(width, left + element.DesiredSize.Width);
                }
                // Runs on every measure pass, which layout may repeat many times.
                Func.SendMessage(this, Define.MessageType.Trigger, "", "OptionTrader_ChangePLChartOffset2");
                return new Size(width, height);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            return new Size(0, 0);

        }
    }
}
