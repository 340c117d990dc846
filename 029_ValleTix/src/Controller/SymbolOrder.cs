/*
 * Value struct carrying one K-data request. Its fields match TC_GetKData's parameters, plus a
 * start and end time, a force flag and a second symbol.
 */
namespace ValleTix.Controller
{
    public struct SymbolOrder
    {
        public string symbol;
        public string start_time;
        public string end_time;
        public string start_date_k;
        public int views;
        public int type;
        public int shift;
        public int minute_interval;
        public int day_count_minK;
        public bool bForce;
        public string symbol2;
    }
}
