using System;

namespace ValleTix.Controller
{
    /// <summary>
    /// One K bar. Prices are long values scaled by 10^10, Date is yyyyMMdd and Time "HH:mm"; the
    /// utc fields hold the core's own date and HHmmss time of the bar.
    /// </summary>
    public class KData
    {
        public int Date;
        public string Time = "";
        public string symbol;
        public int openDate;
        public int utcDate;
        public int utcTime;
        public int iOpenTime;
        public int iCloseTime;
        public DateTime dateTime;
        public long Open, High, Low, Close, Volume, todayVolume, UnchVolume;
        public long TAOPEN, TAHIGH, TALOW, TACLOSE, TAVOL, TATRADINGDATE;
        public long BIV, SIV, ImpVol, VIX, VIX1, VIX2, Delta, Gamma, Vega, Theta, Rho, CallOI, PutOI, CallVol, PutVol;
        public double RateClose;

        public KData Clone()
        {
            return (KData)MemberwiseClone();
        }
    }
}
