/*
 * Plain data holder for one quote tile, with no behaviour: raw volume and change values, display
 * strings that start as "-", a background brush and six band limits.
 */
using System.Windows.Media;

namespace TWStockHeatmap.Models
{
    public class QuoteData
    {
        public object dataObj;

        public int DigitSize;

        public string Symbol;
        public long LongTradeVolume;
        public long LongChange;
        public double douTradeVolume;
        public double douChange;
        public double douChangePercent;
        public Brush Change_Background;

        public string ToolTip = @"-";
        public string ShowSymbolName = @"-";
        public string ShowSymbolNumber = @"-";
        public string ShowTradeVolume = @"-";
        public string ShowChange = @"-";
        public string ShowChangePercent = @"-";
        public string ShowChangeUpOrDown = @"-";

        /// <summary>
        /// These limits equal what the view model's SetBand gives for a step of 1.
        /// </summary>
        public double Up1 = 1;
        public double Up2 = 2;
        public double Up3 = 3;
        public double Down1 = -1;
        public double Down2 = -2;
        public double Down3 = -3;
    }
}
