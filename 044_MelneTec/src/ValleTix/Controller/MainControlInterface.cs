/*
 * Declares what the main control exposes: requesting K data for a symbol, setting the view shift
 * and width, showing information for a bar index, formatting scaled values and loading symbol
 * details. MultiMainControl implements it.
 */
using MelneTec.ValleTix.Model;

namespace MelneTec.ValleTix.Controller
{
    public interface MainControlInterface
    {
        void TC_GetKData(string symbol, string start_date_k, int views, int type, int shift, int minute_interval, int day_count_minK, bool IscboMins = false);
        void TC_SetSlider(int shift, int views);
        void TC_ShowTimeInfo(int idx);
        void TC_ShowInfo(int idx);
        int TC_GetViewCount();
        string TC_ValueFormat(double dval, string symbol);
        string TC_ValueFormat(long lval);
        long TC_TradeFormat(string sprice, string symbol = "");
        void TC_GetSymbolInfo(string symbol);

    }
}
