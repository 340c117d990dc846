using System;
using I4Framework;
using TCoreAPI;

namespace TWBatchOrderBox
{
    /// <summary>
    /// 連線訊息代碼 (OnCommandMsg of kind ADI_WorkMsg)
    /// </summary>
    public enum ADI_WorkMsgDef { WM_Disconnect = 0, WM_Connected = 1 }

    public static class Common
    {
        /// <summary>
        /// 升 jump 檔: the trade-form price (×10^10) moved up tick by tick; long.MinValue and a
        /// failed tick lookup leave it as it is.
        /// </summary>
        public static long GetUpPrice(object owner, string symbol, long price, int jump = 1)
        {
            return MovePrice(owner, symbol, price, jump, 1);
        }

        /// <summary>
        /// 降 jump 檔
        /// </summary>
        public static long GetDownPrice(object owner, string symbol, long price, int jump = 1)
        {
            return MovePrice(owner, symbol, price, jump, -1);
        }

        private static long MovePrice(object owner, string symbol, long price, int jump, int direction)
        {
            if (price == long.MinValue)
                return price;
            try
            {
                decimal nPrice = (decimal)price / 10000000000m;
                for (int i = 1; i <= jump; i++)
                {
                    // A negative price moves by the ticks of its absolute value, mirrored.
                    nPrice = nPrice >= 0 ? Util.GetPriceByTick(symbol, nPrice, direction) : -Util.GetPriceByTick(symbol, -nPrice, -direction);
                }
                return (long)(nPrice * 10000000000m);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, owner, ex.Message + Environment.NewLine + ex.StackTrace);
                return price;
            }
        }
    }
}
