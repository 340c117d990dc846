/*
 * Formats Y-axis values for the given symbol through Util.ConvertToDisplay. Only values whose text
 * has no '.' get a label; all others, null and any parse failure stay blank. Axis and cursor
 * labels follow the same rule.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;
using System.Linq;
using TCoreAPI;

namespace TWTickTrend
{
    public class TrendAxisLabelProvider : NumericLabelProvider
    {
        private string _symbol;

        /// <summary>
        /// The symbol is fixed at construction, so labels for a different symbol need a new
        /// provider.
        /// </summary>
        public TrendAxisLabelProvider(string symbol)
        {
            _symbol = symbol;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue != null)
                {
                    // E.g. 10050 is formatted, while 10050.5 gives an empty label. The text uses
                    // the current culture, so with a comma decimal separator the fraction has no
                    // '.'; long.Parse then fails, and the catch logs it and returns blank.
                    if (dataValue.ToString().Contains('.'))
                    {
                        return "";
                    }
                    else
                    {
                        return Util.ConvertToDisplay(_symbol, long.Parse(dataValue.ToString()));                       
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }

        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            try
            {
                if (dataValue != null)
                {
                    if (dataValue.ToString().Contains('.'))
                    {
                        return "";
                    }
                    else
                    {
                        return Util.ConvertToDisplay(_symbol, long.Parse(dataValue.ToString()));
                    }
                }

                return "";
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "";
            }

        }
    }
}
