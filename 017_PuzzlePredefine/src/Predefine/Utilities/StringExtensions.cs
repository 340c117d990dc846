using System.Globalization;

namespace Predefine.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// The number a text holds ("123.45"), or 0 for an empty text or one that is no plain
        /// number, such as a fraction quote ("98'16" or "1/4").
        /// </summary>
        public static decimal ToDecimal(this string text)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : 0m;
        }
    }
}
