/*
 * Builds a profit-and-loss caption for a group of positions by summing the Common.m_dict_AccPL
 * entries whose keys belong to the group's broker and account. The last arguments passed to
 * Convert are kept in static fields shared by every instance, and DoConvert replays Convert with
 * them.
 */
using System;
using System.Windows.Data;
using System.Linq;

namespace Order.Converter
{
    class GroupPLConverter : IValueConverter
    {
        #region 成員
        private static object m_value = null;

        private static System.Type m_targetType = null;

        private static object m_parameter = null;

        private static System.Globalization.CultureInfo m_culture = null;
        #endregion

        #region 實作 IValueConverter 介面
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            m_value = value;
            m_targetType = targetType;
            m_parameter = parameter;
            m_culture = culture;

            // A null group returns the literal text "null" rather than a caption.
            if (value == null)
                return "null";
            var vector = (System.Collections.ObjectModel.ReadOnlyObservableCollection<object>)value;
            decimal dPL = 0;
            string grpPostKey = "";

            // Only the first position sets the group key, so broker "B1" with account "A1" gives
            // "B1-A1". An empty group leaves the key empty.
            foreach (PositionData p in vector)
            {
                grpPostKey = p.BrokerID + "-" + p.Account;
                break;
            }

            // An empty group key matches every key, so the caption then sums all accounts.
            foreach (var key in Common.m_dict_AccPL.Keys.ToList())
            {
                if (key == null)
                    continue;
                // Exact match, or a prefix match that ends at a "-" separator, so "B1-A12" does not match the group "B1-A1".
                if (grpPostKey.Length == 0 || key == grpPostKey || key.StartsWith(grpPostKey + "-"))
                {
                    dPL += Common.m_dict_AccPL[key];
                }
            }
            // The sum is formatted with "N" under the thread's current culture, not the culture
            // argument, so 1234.5 shows as "1,234.50" in en-US.
            return I4Framework.Func.GetResource("PositionReport.k41", "PL") + ": " + dPL.ToString("N");
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion

        public void DoConvert()
        {
            if (m_value == null)
                return;
            this.Convert(m_value, m_targetType, m_parameter, m_culture);
        }
    }
}
