using System;
using System.Collections.Generic;
using System.Globalization;

namespace TWWatchList
{
    /// <summary>
    /// Orders the grid's display texts for DataGrid_Sorting: texts that read as numbers (with
    /// thousands separators, a trailing "%", or the ▲/▼ change marks taken as the sign) by value
    /// and before all others; the others (names, "-", empty) by text, ignoring case.
    /// </summary>
    public class SemiNumericComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            bool xNum = TryNumber(x, out decimal a);
            bool yNum = TryNumber(y, out decimal b);
            if (xNum && yNum) return a.CompareTo(b);
            if (xNum) return -1;
            if (yNum) return 1;
            return string.Compare(x ?? "", y ?? "", StringComparison.OrdinalIgnoreCase);
        }

        private static bool TryNumber(string s, out decimal value)
        {
            value = 0;
            if (string.IsNullOrWhiteSpace(s)) return false;
            string t = s.Trim().Replace(",", "").TrimEnd('%');
            bool negative = t.StartsWith("▼");
            t = t.TrimStart('▲', '▼').Trim();
            if (!decimal.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;
            if (negative) value = -value;
            return true;
        }
    }
}
