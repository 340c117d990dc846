using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using TCoreAPI;

namespace BraroVan
{
    /// <summary>
    /// What the order boxes share: the confirm-window switch, the tick tables of the symbols they
    /// show, the price colour rule, the session order of the core's trading times and the quote
    /// login's last error.
    /// </summary>
    public static class Common
    {
        /// <summary>The last quote login's error code and message (0 and "" when logged in).</summary>
        public static int AD_ErrorCode;
        public static string AD_ErrorMessage = "";

        /// <summary>"Do not show the order confirmation" of every order box; the boxes' check boxes bind to it.</summary>
        public static ConfirmStatus CKStatus = new ConfirmStatus();

        /// <summary>Tick tables by symbol, cached by SetData for GetInterval.</summary>
        public static ConcurrentDictionary<string, List<Util.TickSize>> dict_SymbolToTicksizeList = new ConcurrentDictionary<string, List<Util.TickSize>>();

        /// <summary>Price colour codes of getColorType.</summary>
        public enum ValueColorEnum { None = 0, Up = 1, Down = 2, UpperLimit = 3, LowerLimit = 4 }

        public class ConfirmStatus : INotifyPropertyChanged
        {
            private bool _bDisableWindow;

            public bool bDisableWindow
            {
                get { return _bDisableWindow; }
                set
                {
                    if (_bDisableWindow == value) return;
                    _bDisableWindow = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("bDisableWindow"));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>The first visual child of type T under obj, depth first; null when there is none.</summary>
        public static T FindVisualChild<T>(DependencyObject obj) where T : class
        {
            if (obj == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                T found = child as T ?? FindVisualChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// The tick that one spin step in direction diff moves the price (trade form, 10 implied
        /// decimals) by: the tick of the price's tier, and going down from a tier's lower edge the
        /// finer tick of the tier below. Without a tick table for the symbol the interval stays.
        /// </summary>
        public static decimal GetInterval(string symbol, long price, int diff, decimal interval)
        {
            List<Util.TickSize> tiers;
            if (symbol == null || !dict_SymbolToTicksizeList.TryGetValue(symbol, out tiers) || tiers == null || tiers.Count == 0)
                return interval;
            decimal p = price == long.MinValue ? 0 : price / Util.PriceScale;
            decimal tick = TickAt(tiers, p);
            if (diff < 0)
                tick = Math.Min(tick, TickAt(tiers, p - tick));
            return tick;
        }

        private static decimal TickAt(List<Util.TickSize> tiers, decimal price)
        {
            foreach (Util.TickSize t in tiers)
                if (price < t.price) return t.value;
            return tiers[tiers.Count - 1].value;
        }

        /// <summary>
        /// Price colour: 0 none (no value, no reference, zero, or at the reference), 1 above and 2
        /// below the reference; with type 1 and both limits known, 3 at or over the upper limit
        /// and 4 at or under the lower limit.
        /// </summary>
        public static int getColorType(int type, long value, long reference, long upper, long lower)
        {
            if (value == long.MinValue || reference == long.MinValue || value == 0)
                return (int)ValueColorEnum.None;
            if (type == 1 && upper != 0 && lower != 0 && upper != long.MinValue && lower != long.MinValue)
            {
                if (value >= upper) return (int)ValueColorEnum.UpperLimit;
                if (value <= lower) return (int)ValueColorEnum.LowerLimit;
            }
            if (value == reference) return (int)ValueColorEnum.None;
            return (int)(value > reference ? ValueColorEnum.Up : ValueColorEnum.Down);
        }

        /// <summary>
        /// Index of the regular (day) session in a futures symbol's trading times: the core lists
        /// the regular session first and the after-hours session second.
        /// </summary>
        public static int getMorningIndex()
        {
            return 0;
        }

        /// <summary>Index of the after-hours session in a futures symbol's trading times.</summary>
        public static int getAfterIndex()
        {
            return 1;
        }
    }
}
