using GarviRex;

namespace TWDayTrend.EnumDefinitions
{
    /// <summary>The quote client's security types, as OnQuoteData hands them.</summary>
    public enum SecurityTypes
    {
        Stock = ESecurityType.emTStock,
        Future = ESecurityType.emTFuture,
        Option = ESecurityType.emTOption,
    }

    /// <summary>Colour types of the single-quantity text; 0 is the flat colour of getColorType.</summary>
    public enum SingleTextColorType
    {
        Normal = 0,
    }
}
