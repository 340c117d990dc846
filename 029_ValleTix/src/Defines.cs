namespace ValleTix.Components
{
    /// <summary>
    /// Bar types of a chart (MultiMainControl.m_type): day, week, month, minute, tick, volume.
    /// </summary>
    public enum TimePeriodType
    {
        DAY = 0,
        WEEK = 1,
        MONTH = 2,
        YEAR = 3,
        MINUTE = 4,
        TICK = 5,
        VOLUME = 6,
    }

    /// <summary>
    /// Chart types (the first field of an indicator line): 0 the price chart the background
    /// takes its scale from, 1 a line chart whose scale starts at zero.
    /// </summary>
    public enum TechChartType
    {
        Background = 0,
        Line = 1,
    }
}

namespace ValleTix.Components.Base
{
    /// <summary>
    /// Input kinds of a ParamControl; Label (1) is a caption without an input.
    /// </summary>
    public static class ParamControlType
    {
        public const int Label = 1;
        public const int Color = ParamControl.TYPE_COLOR;
        public const int ComboBox = ParamControl.TYPE_COMBOBOX;
        public const int Boolean = ParamControl.TYPE_BOOL;
        public const int Integer = ParamControl.TYPE_IUD;
        public const int Stroke = ParamControl.TYPE_SLIDER;
    }
}

namespace ValleTix.Controller
{
    /// <summary>
    /// The bar types as int constants.
    /// </summary>
    public static class Global
    {
        public const int K_DAY = (int)ValleTix.Components.TimePeriodType.DAY;
        public const int K_WEEK = (int)ValleTix.Components.TimePeriodType.WEEK;
        public const int K_MONTH = (int)ValleTix.Components.TimePeriodType.MONTH;
        public const int K_MIN = (int)ValleTix.Components.TimePeriodType.MINUTE;
        public const int K_TICK = (int)ValleTix.Components.TimePeriodType.TICK;
        public const int K_VOLUME = (int)ValleTix.Components.TimePeriodType.VOLUME;
    }

    public enum TC_TradePeriod
    {
        Min = (int)ValleTix.Components.TimePeriodType.MINUTE,
    }

    /// <summary>
    /// FirstOne (2) as both start and end of a bar request asks for the first bars of a new load.
    /// </summary>
    public enum TC_RecoverType
    {
        FirstOne = 2,
    }
}
