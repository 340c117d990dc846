/*
 * Converts a bound group value into a resource. Null yields the literal string "null". Any other
 * value must be a ReadOnlyObservableCollection<object>, or the cast throws. It yields the
 * PositionReport.k41 resource whatever the collection holds.
 */
using System;
using System.Text;
using System.Windows.Data;
using System.Collections.ObjectModel;


using System.Windows;
namespace Puzzle.Predefine.Converters
{
    public class GroupPLConverter : IValueConverter
    {
        /// <summary>
        /// These fields are static, so all instances share the arguments of the latest Convert
        /// call.
        /// </summary>
        static object m_value;
        static Type m_targetType;
        static object m_parameter;
        static System.Globalization.CultureInfo m_culture;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            m_value = value;
            m_targetType = targetType;
            m_parameter = parameter;
            m_culture = culture;

            if (value == null)
            {
                return "null";
            }

            var entity = (ReadOnlyObservableCollection<object>)value;

            return Application.Current.FindResource("PositionReport.k41");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Replays the most recent Convert call with its saved arguments, and does nothing if that
        /// call's value was null or no call has happened yet.
        /// </summary>
        public void DoConvert()
        {
            if (m_value == null)
            {
                return;
            }

            this.Convert(m_value, m_targetType, m_parameter, m_culture);
        }
    }
}
