/*
 * Enums naming chart-wide appearance settings and the kinds of value they hold. The explicit int
 * values let keys and types be stored as integers.
 */
using System.Windows;

namespace ValleTix.Components
{
    public enum GlobalSettingKey:int
    {
        ChartUpColor = 0,
        ChartDnColor = 1,
        ChartParColor = 2,
        ChartBackground = 3,
        ChartBorderColor = 4,
        ChartFontColor = 5,
        TitleColor = 6,
        FontSize = 7,
        GridLineColor = 8,
        KbarType = 9,
        KbarMinMax = 10,
        KbarLastPrice = 11,
        DrawLineColor = 12,
        CrossLineColor = 13,
    }

    /// <summary>
    /// Numbering starts at 1, so the enum default, 0, matches no named member.
    /// </summary>
    public enum GlobalSettingType:int
    {
        IntegerProperty = 1,
        DoubleProperty = 2,
        BooleanProperty = 3,
        BrushProperty = 4
    }    
}
