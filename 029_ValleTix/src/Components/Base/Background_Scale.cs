/*
 * Rebuilds a column of value labels on every TC_DrawScale call, first removing the previous labels
 * so they never pile up. It then spaces count labels evenly from max at the top to min at the
 * bottom.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ValleTix.Components.Base
{
    /// <summary>
    /// Price scale of a chart row: a label at each of the background's grid lines.
    /// </summary>
    public class Background_Scale : BaseScale
    {
        public List<Label> infoList = new List<Label>();

        public override int TC_ScaleCount { get { return 6; } }

        public override void TC_SetComponent(int type, string param)
        {
            line_type = type;
        }

        public override void TC_DrawScale(double max, double min, int count)
        {
            base.TC_DrawScale(max, min, count);
            foreach (Label label in infoList)
                Children.Remove(label);
            infoList.Clear();
            // The old labels are gone before this check, so an early return leaves the scale
            // empty. A count below 2 leaves no gap to divide by (count - 1).
            if (count < 2 || max <= min || mainCtrl == null)
                return;
            for (int i = 0; i < count; i++)
            {
                Label label = new Label();
                label.Padding = new Thickness(2, 0, 0, 0);
                // With max 110, min 100 and count 6, the labels read 110, 108, 106, 104, 102 and
                // 100.
                label.Content = mainCtrl.TC_ValueFormat(max - (max - min) * i / (count - 1), line_type, TC_Decimal);
                mainCtrl.TC_SetGlobalBinding(label, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
                // Each label sits 8 units above its own grid line at m_height * i / (count - 1).
                SetTop(label, m_height * i / (count - 1) - 8);
                infoList.Add(label);
                Children.Add(label);
            }
        }
    }
}
