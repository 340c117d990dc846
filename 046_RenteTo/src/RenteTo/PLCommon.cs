using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using TCoreAPI;
using System.Windows.Threading;

using I4Framework;

namespace RenteTo
{
    /// <summary>
    /// This class holds the volatility and position state for one UserControl1. It builds the
    /// sampled price axis and provides the pricing and sensitivity formulas.
    /// </summary>
    public class PLCommon
    {
        public NormalDist normal = new NormalDist(0, 1);
        //ATM價平
        public decimal strike_price_avg = 0;
        //選取的部位數
        public int total_qty = 0;
        //波動度最大值
        public double hv_max = 0;
        //戶動度52週
        public double hv_w52 = 0;
        //戶動度26週
        public double hv_w26 = 0;

        //常態曲線系數
        public double m_sigma = 0;

        //Sigma
        public double sigma = 0;
        //昨日總部位
        public int total_qty_old = 0;
        //行使價
        public decimal stk_price = 0;
        //b
        public double b = 0;
        //第一次計算BEP所得d1
        private double m_d1;
        //第一次計算BEP所得d2
        private double m_d2;
        //小數位數
        public int digit_len = -1;

        public UserControl1 globalUserControl;
        public int multi = 1; //為了 計算 PDF 所定義的倍數

        public PLCommon(UserControl1 input)
        {
            this.globalUserControl = input;
        }

        #region 計算S
        public void CalcS()
        {
            try
            {

                Random randObj = new Random();

                globalUserControl.mCommon.list_N.Clear();
                double _target_VIX = this.globalUserControl.mCommon.target_vix > hv_max ? this.globalUserControl.mCommon.target_vix :
                    hv_max;

                int _select_left_day = Math.Min(globalUserControl.mCommon.select_left_day, globalUserControl.mCommon.left_day_max);
                // At least 2 days are always used, so the time passed to zt and S is never zero.
                _select_left_day = Math.Max(_select_left_day, 2);  //最小會有至少額外兩天的設值，(假如希望設定為1天到期，至少用2天來反推)

                // This override only happens when the days are exactly 1. Because of the Max
                // above, that can happen only if other code sets the days.
                if (globalUserControl.mCommon.orderDatas.Count != 0 &&
                    globalUserControl.mCommon.orderDatas[0].Symbol.IndexOf("TC.S.") >= 0 &&
                     _select_left_day == 1)
                {
                    _select_left_day = 30;
                }

                double _time = globalUserControl.mCommon.CalcTime(_select_left_day);
                double _r = globalUserControl.mCommon.market_rate;
                double _b = 0;
                int count = 0;
                double _target_BEP = 0;  //把所有價平的操作價加總
                foreach (OrderData item in globalUserControl.mCommon.orderDatas)
                {
                    if (item.IsAnalysis && item.IsDetail && item.CallPut != "")
                    {
                        _target_BEP = _target_BEP + Convert.ToDouble(item.GetStrikePrice());
                        count++;
                    }
                }

                double _srtriket_totalPrice = 0;

                foreach (decimal item in globalUserControl.mCommon.list_bep_price)
                {
                    _srtriket_totalPrice = _srtriket_totalPrice + Convert.ToDouble(item);
                }

                double _minBEP = 0;
                if (globalUserControl.mCommon.list_bep_price.Count > 0)
                {
                    _minBEP = Convert.ToDouble(globalUserControl.mCommon.list_bep_price[0]);
                }
                else
                {
                    Func.SystemLogger(Define.LogStatus.Status, null, "[CalcS] no bep price");
                }
                foreach (decimal item in globalUserControl.mCommon.list_bep_price)
                {
                    // This keeps the break-even price farthest from _b. Because _b is 0 here, that
                    // is the break-even price with the largest absolute value.
                    if (Math.Abs(Convert.ToDouble(item) - _b) > Math.Abs(_minBEP - _b))
                    {
                        _minBEP = Convert.ToDouble(item);
                    }
                }


                //上接例 L01_T4 書_P128
                double _d1 = (-0.5) * (1 + Math.Sqrt(5)) * zt(Convert.ToDouble(_minBEP), 0, _time, _r, (_target_VIX / 100), _b);
                double _d2 = (0.5) * (1 + Math.Sqrt(5)) * zt(Convert.ToDouble(_minBEP), 0, _time, _r, (_target_VIX / 100), _b); //d2
                double z1 = zt(Convert.ToDouble(_minBEP), 0, _time, _r, (_target_VIX / 100), _b);

                // zt divides by zero or takes a log of zero when its inputs are degenerate, so an
                // infinite or NaN sample bound falls back to the widest range of -4 to 4.
                if (double.IsInfinity(_d1)) _d1 = -4;
                if (double.IsInfinity(_d2)) _d2 = 4;
                if (double.IsNaN(_d1)) _d1 = -4;
                if (double.IsNaN(_d2)) _d2 = 4;

                // The two bounds come from the same z value with opposite signs, so a negative z
                // leaves them reversed. Swapping them keeps _d1 as the lower bound, which
                // Random.Next requires.
                if (_d1 > _d2)
                {
                    double temp1 = _d1;
                    _d1 = _d2;
                    _d2 = temp1;
                }

                // A range narrower than -0.5 to 0.5 is widened, so the samples never crowd into a
                // tiny band around zero.
                if (_d2 < 0.5)
                {
                    _d1 = -0.5;
                    _d2 = 0.5;
                }
                // The range is capped at -4 to 4. For example, a z of 3 gives bounds of about
                // ±4.85, and those are reset to ±4.
                if (_d2 > 4)
                {
                    _d1 = -4;
                    _d2 = 4;
                }


                // The cached samples are kept only while the bounds are unchanged. New bounds
                // clear list_N so that it is redrawn below.
                if (!m_d1.Equals(_d1) || !m_d2.Equals(_d2))
                {
                    m_d1 = _d1;
                    m_d2 = _d2;

                    globalUserControl.mCommon.list_N.Clear();

                }

                if (globalUserControl.mCommon.list_N.Count == 0)
                {
                    for (int i = 0; i < globalUserControl.mCommon.S_count; i++)
                    {
                        // Each bound is scaled by 1000 and truncated, so the samples have a 0.001
                        // step. Random.Next excludes its upper bound. For example, -0.5 to 0.5
                        // gives values from -0.500 to 0.499. Duplicate draws are skipped, so
                        // list_N can end up with fewer than S_count entries.
                        double result = randObj.Next((int)(_d1 * 1000), (int)(_d2 * 1000)) / 1000.0;
                        if (!globalUserControl.mCommon.list_N.Contains((decimal)result))
                        {
                            globalUserControl.mCommon.list_N.Add((decimal)result);
                        }
                    }
                    globalUserControl.mCommon.list_N.Sort();
                }

                // Max and Min throw when list_N is empty, for example when S_count is 0. The outer
                // catch then logs the exception and ends the method.
                decimal max_n = globalUserControl.mCommon.list_N.Max();
                decimal min_n = globalUserControl.mCommon.list_N.Min();
                if (max_n > 1)
                {
                    Func.SystemLogger(Define.LogStatus.Status, null, "max_n = " + max_n);
                }

                globalUserControl.mCommon.list_S.Clear();

                sigma = m_sigma / 100;

                total_qty_old = total_qty;
                stk_price = strike_price_avg;

                decimal max_strike = strike_price_avg;

                //根據每一個N的值相對該到期日19:00的價格co：
                for (int i = 0; i < globalUserControl.mCommon.list_N.Count; i++)
                {
                    decimal n = globalUserControl.mCommon.list_N[i];

                    // This branch runs when no volatility is available. The volatility is then
                    // taken from the widest of the high-low, close-low and high-close ranges. Once
                    // _target_VIX is replaced it is no longer 0, so the branch runs at most once
                    // per call.
                    if (long.MinValue.Equals(_target_VIX * 10000000000) || _target_VIX.Equals(0))
                    {
                        decimal hi = 0;
                        decimal lo = 0;
                        decimal YC = 0;

                        decimal.TryParse(globalUserControl.mCommon.target.HighPrice, out hi);
                        decimal.TryParse(globalUserControl.mCommon.target.LowPrice, out lo);
                        decimal.TryParse(globalUserControl.mCommon.target.YClosedPrice, out YC);

                        double high_value = (double)(hi - lo);
                        double lot_value = Math.Abs((double)(YC - lo));
                        double high_lot_value = Math.Abs((double)(hi - YC));

                        //取最大值
                        _target_VIX = high_value < lot_value ? lot_value : high_value;
                        _target_VIX = _target_VIX < high_lot_value ? high_lot_value : _target_VIX;

                        double YCValue = 0;
                        double.TryParse(globalUserControl.mCommon.target.YClosedPrice, out YCValue);
                        // The range becomes an annualised percentage. For example, a range of 200
                        // on a close of 10000 gives 200/10000 * sqrt(252) * 100, about 31.7. If
                        // the close is missing or 0, the raw range is kept.
                        if (!YCValue.Equals(0)) _target_VIX = _target_VIX / Convert.ToDouble(globalUserControl.mCommon.target.YClosedPrice) * Math.Sqrt(252) * 100;
                    }

                    // The volatility passed to S is widened by the same (1 + sqrt(5)) factor used
                    // for the sample bounds. NaN or infinite prices are dropped, and so are
                    // duplicates.
                    double _S3 = S(Convert.ToDouble(n), 0, _time, _r, (_target_VIX / 100) * (1 + Math.Sqrt(5)), (double)globalUserControl.mCommon.target_price);

                    if (!double.IsNaN(_S3) && !double.IsInfinity(_S3))
                    {
                        n = (decimal)_S3;
                        if (!globalUserControl.mCommon.list_S.Contains(n))
                        {
                            globalUserControl.mCommon.list_S.Add(n);
                        }
                    }
                }

                // All the later steps need at least one sampled price, so the method stops here
                // without touching list_PDF or sending the chart message.
                if (globalUserControl.mCommon.list_S.Count == 0) return;

                foreach (decimal item in globalUserControl.mCommon.list_price)
                {
                    // Only quoted prices strictly inside the sampled range are added. This adds
                    // detail without stretching the chart axis.
                    if (item < globalUserControl.mCommon.list_S.Max() && item > globalUserControl.mCommon.list_S.Min())
                    {
                        if (!globalUserControl.mCommon.list_S.Contains(item))
                        {
                            globalUserControl.mCommon.list_S.Add(item);
                        }
                    }
                }

                for (int i = 0; i < globalUserControl.mCommon.list_S.Count; i++)
                {
                    decimal item = globalUserControl.mCommon.list_S[i];
                    // Break-even prices are left unrounded so they can still be matched exactly
                    // after rounding. A negative tick length means no rounding at all.
                    if (!globalUserControl.mCommon.list_bep_price.Contains(item))
                    {
                        if (globalUserControl.mCommon.tick_size_len_underlying >= 0)
                        {
                            item = Math.Round(item, globalUserControl.mCommon.tick_size_len_underlying);
                        }

                        globalUserControl.mCommon.list_S[i] = item;
                    }
                }

                globalUserControl.mCommon.list_PDF.Clear();

                // The element at index Count/2 is used as the centre for scaling, even though
                // list_S is not sorted at this point.
                decimal center_S = globalUserControl.mCommon.list_S[globalUserControl.mCommon.list_S.Count() / 2]; //中間值
                List<decimal> multi_now_S = new List<decimal>();  //為了畫出的PDF坐標軸更多

                foreach (var item in globalUserControl.mCommon.list_S)
                {
                    // Each price is moved away from the centre by the factor multi. With multi = 1
                    // the prices stay the same. With multi = 2, a price 50 above the centre ends
                    // up 100 above it.
                    multi_now_S.Add(((item - center_S) * multi) + center_S);
                }

                foreach (var item in globalUserControl.mCommon.list_bep_price)
                {
                    // As with quoted prices, break-even prices are added only when they fall
                    // strictly inside the scaled range.
                    if (item < multi_now_S.Max() && item > multi_now_S.Min())
                    {
                        if (!multi_now_S.Contains(item))
                        {
                            multi_now_S.Add(item);
                        }
                    }
                }

                multi_now_S.Sort();

                globalUserControl.mCommon.list_S.Clear();

                for (int i = 0; i < multi_now_S.Count(); i++)
                {
                    decimal item1 = multi_now_S[i];

                    // Scaling can push prices to zero or below. Those prices are dropped, and
                    // list_S and list_PDF are filled together so that their indexes stay aligned.
                    if (item1 > 0)
                    {
                        double PDF = CalcPDF(Convert.ToDouble(item1));
                        globalUserControl.mCommon.list_S.Add(item1);
                        globalUserControl.mCommon.list_PDF.Add(PDF);
                    }
                }

                if (globalUserControl.mCommon.list_S.Count < 2) return;
                // Both lists are reversed together, so an ascending price axis keeps each PDF
                // value paired with its price.
                if (globalUserControl.mCommon.list_S[0] > globalUserControl.mCommon.list_S[1])
                {
                    globalUserControl.mCommon.list_S.Reverse();
                    globalUserControl.mCommon.list_PDF.Reverse();
                }

                decimal min_S = globalUserControl.mCommon.list_S.Max();
                decimal max_S = globalUserControl.mCommon.list_S.Min();
                // The chart is requested only after list_S and list_PDF have been rebuilt with at
                // least two points.
                Func.SendMessage(null, Define.MessageType.Control, "", "OptionTrader_CreatePDFChart");
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Warn, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 依Z值計算到期時的股價
        /// </summary>
        /// <param name="z">Z值</param>
        /// <param name="t">今天</param>
        /// <param name="T">剩餘時間</param>
        /// <param name="r">利率</param>
        /// <param name="sigma">波動率</param>
        /// <param name="S0">期初股價</param>
        /// <returns></returns>
        public static double S(double z, 
            double t, double T, double r, 
            double sigma, double S0)
        {
            try
            {
                // This is the lognormal price at z. For example, with S0 = 100, z = 1, sigma =
                // 0.2, r = 0, and a time of 1, the price is 100 * exp(0.2 + 0.02), about 124.6.
                return S0 * Math.Exp((z * Math.Sqrt(Math.Pow(sigma, 2) * (T - t)))
                    - (r - 0.5 * Math.Pow(sigma, 2)) * (T - t));
            }
            catch (Exception e)
            {

                Func.SystemLogger(Define.LogStatus.Warn, null, e.Message + Environment.NewLine + e.StackTrace);
            }
            return 0;
        }

        /// <summary>
        /// 用算出來的SN去計算PDF
        /// (the lognormal density at expiry of the underlying price s, from the target price, the
        /// volatility sigma set by CalcS and the days left)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public double CalcPDF(double s)
        {

            double _return = 0;
            double _time = ExpiryTime(-1);
            double S0 = (double)globalUserControl.mCommon.target_price;
            if (s > 0 && S0 > 0 && sigma > 0 && _time > 0)
            {
                double z = (Math.Log(s / S0) - (b - sigma * sigma / 2) * _time) / (sigma * Math.Sqrt(_time));
                _return = NDF(z) / (s * sigma * Math.Sqrt(_time));
            }
            return _return;
        }

        /// <summary>
        /// Years to expiry for left_day days, or for the selected days (at least 2, at most
        /// left_day_max) when left_day is negative, as CalcS counts them.
        /// </summary>
        private double ExpiryTime(int left_day)
        {
            int days = left_day >= 0 ? left_day : Math.Max(Math.Min(globalUserControl.mCommon.select_left_day, globalUserControl.mCommon.left_day_max), 2);
            return globalUserControl.mCommon.CalcTime(days);
        }
        #endregion

        /// <summary>
        /// 歐式選擇權價格
        /// </summary>
        /// <param name="TypeFlag">call or put</param>
        /// <param name="S">(Decimal) security price</param>
        /// <param name="X">(Decimal) strike price</param>
        /// <param name="Time">(Decimal) time to expiration in years</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry</param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <param name="d1">(Decimal) d1</param>
        /// <returns>選擇權價格</returns>
        public double GBSOption(string TypeFlag, double S,
                               double X, double Time, double r, double b, double sigma, double d1)
        {

            double _return = 0;

            try
            {
                // d2 is derived from the d1 that is passed in, so d1 must be computed with the
                // same sigma and Time.
                double d2 = d1 - sigma * Math.Sqrt(Time);

                if (TypeFlag == "c")
                {
                    _return = S * Math.Exp((b - r) * Time) * normal.CDF(d1) - X * Math.Exp(-r * Time) * normal.CDF(d2);
                }
                else if (TypeFlag == "p")
                {
                    _return = X * Math.Exp(-r * Time) * normal.CDF(-d2) - S * Math.Exp((b - r) * Time) * normal.CDF(-d1);
                }
            }
            catch (Exception) { }


            return _return;
        }

        /// <summary>
        /// 到期時選擇權價值
        /// </summary>
        /// <param name="TypeFlag">call or put</param>
        /// <param name="S">security price</param>
        /// <param name="X">strike price</param>
        /// <returns>到期價值</returns>
        public static decimal GBSOptionDue(string TypeFlag, decimal S, decimal X)
        {

            decimal _return = 0;

            try
            {
                // Any type flag other than "c" or "p" gives 0.
                if (TypeFlag == "c")
                {
                    _return = Math.Max(S - X, 0m);
                }
                if (TypeFlag == "p")
                {
                    _return = Math.Max(X - S, 0m);
                }
            }
            catch (Exception) { }


            return _return;
        }

        #region BSAmericanApproxOption
        //計算美式選擇權近似值

        /// <summary>
        /// 核心函式，對美式選擇權近似值進行完整計算
        /// </summary>
        /// <param name="TypeFlag">call or put</param>
        /// <param name="S">(Decimal) security price (stock price, index level, forward/futures price, etc.)</param>
        /// <param name="X">(Decimal) strike price</param>
        /// <param name="Time">(Decimal) time to expiration in years</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry for specific type of option
        /// b=r: Black and Scholes’ stock option model (1973)
        /// b=r–q: Merton’s stock option model with continuous dividend yield q
        /// b=0: Black’s futures option model (1976)
        /// b=r-rf: Garman’s and Kohlhagen’s currency option model (1983)
        /// b=0 and r=0: Asay’s margined futures option model (1982)
        /// b=r–rf–y: Forward Option Model
        /// b=2r-y: Stock Option Model
        /// </param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <returns>選擇權近似值</returns>
        public double BSAmericanApproxOption2002(string TypeFlag, double S,
          double X, double Time, double r, double b, double sigma)
        {

            double _return = 0;

            try
            {
                if (TypeFlag == "c")
                {
                    _return = BSAmericanCallApprox2002(S, X, Time, r, b, sigma);
                }
                else if (TypeFlag == "p")
                {
                    // A put is priced through the put-call transformation: swap S and X, use r - b
                    // as the rate and -b as the carry.
                    _return = BSAmericanCallApprox2002(X, S, Time, (r - b), -b, sigma);
                }
            }
            catch (Exception) { }


            return _return;
        }

        /// <summary>
        /// 美式買選擇權近似值
        /// </summary>
        /// <param name="S">(Decimal) security price (stock price, index level, forward/futures price, etc.)</param>
        /// <param name="X">(Decimal) strike price</param>
        /// <param name="Time">(Decimal) time to expiration in years</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry for specific type of option
        /// b=r: Black and Scholes’ stock option model (1973)
        /// b=r–q: Merton’s stock option model with continuous dividend yield q
        /// b=0: Black’s futures option model (1976)
        /// b=r-rf: Garman’s and Kohlhagen’s currency option model (1983)
        /// b=0 and r=0: Asay’s margined futures option model (1982)
        /// b=r–rf–y: Forward Option Model
        /// b=2r-y: Stock Option Model
        /// </param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <returns></returns>
        public double BSAmericanCallApprox2002(double S, double X, double Time, double r, double b, double sigma)
        {
            double _return = 0;

            try
            {
                // t1 is the golden-ratio split of the time to expiry, about 0.618 * Time, and it
                // is where the first exercise boundary is checked.
                double t1 = (0.5 * (Math.Sqrt(5) - 1) * Time);

                // When b >= r, early exercise of a call has no value, so the European price is
                // returned.
                if (b >= r)
                {
                    double d1 = D1(S, X, Time, r, b, sigma);
                    _return = GBSOption("c", S, X, Time, r, b, sigma, d1);
                }
                else
                {
                    double beta = (0.5 - b / Math.Pow(sigma, 2))
                                  + Math.Sqrt(Math.Pow(b / Math.Pow(sigma, 2) - 0.5, 2) + 2 * r / Math.Pow(sigma, 2));
                    // A NaN beta, for example from a zero sigma, is set to 0 so that the later
                    // steps still produce numbers.
                    if (double.IsNaN(beta))
                    {
                        beta = 0;
                    }

                    double BInfinity = beta / (beta - 1) * X;
                    // The boundary's lower limit is never below the strike X.
                    double B0 = Math.Max(X, r / (r - b) * X);

                    double h1 = (-(b * t1 + 2 * sigma * Math.Sqrt(t1)))
                                * Math.Pow(X, 2) / ((BInfinity - B0) * B0);

                    double h2 = (-(b * Time + 2 * sigma * Math.Sqrt(Time)))
                                * Math.Pow(X, 2) / ((BInfinity - B0) * B0);

                    double I1 = B0 + (BInfinity - B0) * (1 - Math.Exp(h1));

                    double I2 = B0 + (BInfinity - B0) * (1 - Math.Exp(h2));

                    double alpha1 = (I1 - X) * Math.Pow(I1, -beta);

                    double alpha2 = (I2 - X) * Math.Pow(I2, -beta);

                    // A NaN boundary becomes 0, so every S >= 0 falls into the exercise branch.
                    if (double.IsNaN(I2))
                    {
                        I2 = 0;
                    }

                    // At or above the exercise boundary I2 the call is exercised at once, so it is
                    // worth its intrinsic value.
                    if (S >= I2)
                    {
                        _return = S - X;
                    }
                    else
                    {
                        _return = alpha2 * Math.Pow(S, beta)
                                  - alpha2 * bsPhi(S, t1, beta, I2, I2, r, b, sigma)
                                  + bsPhi(S, t1, 1, I2, I2, r, b, sigma)
                                  - bsPhi(S, t1, 1, I1, I2, r, b, sigma)
                                  - X * bsPhi(S, t1, 0, I2, I2, r, b, sigma)
                                  + X * bsPhi(S, t1, 0, I1, I2, r, b, sigma)
                                  + alpha1 * bsPhi(S, t1, beta, I1, I2, r, b, sigma)
                                  - alpha1 * bsksi(S, Time, beta, I1, I2, I1, t1, r, b, sigma)
                                  + bsksi(S, Time, 1, I1, I2, I1, t1, r, b, sigma)
                                  - bsksi(S, Time, 1, X, I2, I1, t1, r, b, sigma)
                                  - X * bsksi(S, Time, 0, I1, I2, I1, t1, r, b, sigma)
                                  + X * bsksi(S, Time, 0, X, I2, I1, t1, r, b, sigma);

                    }
                }
            }
            catch (Exception) { }


            return _return;
        }

        /// <summary>
        /// 計算bsksi x
        /// </summary>
        /// <param name="S">(Decimal) security price (stock price, index level, forward/futures price, etc.)</param>
        /// <param name="T2">(Decimal) time to expiration in years</param>
        /// <param name="gamma">(Decimal) alpha</param>
        /// <param name="H">(Decimal) call price</param>
        /// <param name="I2">(Decimal) call price</param>
        /// <param name="I1">(Decimal) call price</param>
        /// <param name="t1">(Decimal) (0.5 * (Sqrt(5) - 1) * Time), time for exercise boundry</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry for specific type of option
        /// b=r: Black and Scholes’ stock option model (1973)
        /// b=r–q: Merton’s stock option model with continuous dividend yield q
        /// b=0: Black’s futures option model (1976)
        /// b=r-rf: Garman’s and Kohlhagen’s currency option model (1983)
        /// b=0 and r=0: Asay’s margined futures option model (1982)
        /// b=r–rf–y: Forward Option Model
        /// b=2r-y: Stock Option Model
        /// </param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <returns>計算bsksi x</returns>
        public double bsksi(double S, double T2, double gamma, double H,
                            double I2, double I1, double t1, double r, double b, double sigma)
        {

            double _return = 0;

            try
            {
                double d3 = (Math.Log(S / I1) + (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * t1)
                           / (sigma * Math.Sqrt(t1));

                double d4 = (Math.Log(Math.Pow(I2, 2) / (S * I1)) +
                           (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * t1)
                           / (sigma * Math.Sqrt(t1));

                double d1 = (Math.Log(S / I1) - (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * t1)
                           / (sigma * Math.Sqrt(t1));

                double d2 = (Math.Log(Math.Pow(I2, 2) / (S * I1)) -
                           (b + (gamma - 0.5) * (Math.Pow(sigma, 2))) * t1) / (sigma * Math.Sqrt(t1));

                double h3 = (Math.Log(S / H) + (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * T2)
                           / (sigma * Math.Sqrt(T2));

                double h4 = (Math.Log(Math.Pow(I2, 2) / (S * H)) +
                            (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * T2) / (sigma * Math.Sqrt(T2));

                double h1 = (Math.Log(Math.Pow(I1, 2) / (S * H)) +
                           (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * T2) / (sigma * Math.Sqrt(T2));

                double h2 = (Math.Log(S * Math.Pow(I1, 2) / (H * Math.Pow(I2, 2))) +
                           (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * T2) / (sigma * Math.Sqrt(T2));

                double k = Math.Sqrt(t1 / T2);

                double beta = -r + (gamma * b) + 0.5 * gamma * (gamma - 1) * Math.Pow(sigma, 2);

                double l = ((2 * b) / Math.Pow(sigma, 2)) + (2 * gamma - 1);

                _return = Math.Exp(beta * T2) * Math.Pow(S, gamma) * (pnorm2d(-d3, -h3, k)
                            - (Math.Pow((I2 / S), l)) * pnorm2d(-d4, -h4, k)
                            - (Math.Pow((I1 / S), l) * pnorm2d(-d1, -h1, -k))
                            + (Math.Pow((I1 / I2), l) * pnorm2d(-d2, -h2, -k)));

            }
            catch (Exception) { }


            return _return;
        }
        #endregion

        #region pnorm2d
        /// <summary>
        /// Function for computing bivariate normals.
        /// </summary>
        /// <param name="X">Difference between  actual stock price and i price</param>
        /// <param name="y">Difference between  actual stock price and second price</param>
        /// <param name="rho">correlation coefficient between a and b</param>
        /// <returns>desired  probability</returns>
        public double pnorm2d(double X, double y, double rho)
        {
            double _return = 0;
            try
            {
                int _j;
                int _tmp1;

                double[,] weig = new double[10, 3];
                double[,] xxg = new double[10, 3];

                double _rho1, _a, _b, y0, y1, AA, BB, D, aa, bb, il, z, z2, asr, sn;

                int _is, i2;

                xxg[0, 0] = 0.17132449237917D;
                weig[0, 0] = -0.932469514203152D;

                xxg[1, 0] = 0.360761573048138D;
                weig[1, 0] = -0.661209386466265D;

                xxg[2, 0] = 0.46791393457269D;
                weig[2, 0] = -0.238619186083197D;


                ////!  Gauss Legendre Points and Weights, N =  6
                xxg[0, 1] = 0.0471753363865118d;
                weig[0, 1] = -0.981560634246719D;

                xxg[1, 1] = 0.106939325995318D;
                weig[1, 1] = -0.904117256370475D;

                xxg[2, 1] = 0.160078328543346D;
                weig[2, 1] = -0.769902674194305D;

                xxg[3, 1] = 0.203167426723066D;
                weig[3, 1] = -0.587317954286617D;

                xxg[4, 1] = 0.233492536538355D;
                weig[4, 1] = -0.36783149899818D;

                xxg[5, 1] = 0.249147045813403D;
                weig[5, 1] = -0.125233408511469D;

                ////!  Gauss Legendre Points and Weights, N = 12

                xxg[0, 2] = 0.0176140071391521D;
                weig[0, 2] = -0.993128599185095D;

                xxg[1, 2] = 0.0406014298003869D;
                weig[1, 2] = -0.963971927277914D;

                xxg[2, 2] = 0.0626720483341091D;
                weig[2, 2] = -0.912234428251326D;

                xxg[3, 2] = 0.0832767415767048D;
                weig[3, 2] = -0.839116971822219D;

                xxg[4, 2] = 0.10193011981724D;
                weig[4, 2] = -0.746331906460151D;

                xxg[5, 2] = 0.118194531961518D;
                weig[5, 2] = -0.636053680726515D;

                xxg[6, 2] = 0.131688638449177D;
                weig[6, 2] = -0.510867001950827D;

                xxg[7, 2] = 0.142096109318382D;
                weig[7, 2] = -0.37370608871542D;

                xxg[8, 2] = 0.149172986472604D;
                weig[8, 2] = -0.227785851141645D;

                xxg[9, 2] = 0.152753387130726D;
                weig[9, 2] = -0.0765265211334973D;

                // Larger absolute correlations use the quadrature table with more points: 3, 6, or
                // 10 pairs. _tmp1 is the last index used in the chosen column.
                if (Math.Abs(rho) < 0.3)
                {
                    _is = 0;
                    _tmp1 = 2;
                }
                else
                {
                    if (Math.Abs(rho) < 0.75)
                    {
                        _is = 1;
                        _tmp1 = 5;
                    }
                    else
                    {
                        _is = 2;
                        _tmp1 = 9;
                    }
                }
                AA = -X;
                y0 = -y;


                _rho1 = AA * y0;
                double _bvn = 0;

                // Below 0.925 the probability is integrated directly over arcsin(rho). Above it, a
                // series around the perfectly correlated case is used.
                if (Math.Abs(rho) < 0.925)
                {
                    // With rho equal to 0 the integral is zero, so the result is just the product
                    // of the two marginal probabilities.
                    if (Math.Abs(rho) > 0)
                    {
                        z = (AA * AA + y0 * y0) / 2D;

                        asr = ArcSin(rho);

                        for (_j = 0; _j <= _tmp1; _j++)
                        {
                            // Each point is used twice, at +w and -w, covering both halves of the
                            // symmetric rule.
                            for (i2 = -1; i2 <= 1; i2 += 2)
                            {
                                sn = Math.Sin(asr * ((i2 * weig[_j, _is]) + 1) / 2d);
                                _bvn += xxg[_j, _is] * Math.Exp(((sn * _rho1) - z) / (1 - sn * sn));
                            }
                        }
                        _bvn = _bvn * asr / 12.566370614359172D;

                    }
                    _bvn += normal.CDF(-AA) * normal.CDF(-y0);
                }
                else
                {
                    // For negative rho, the second bound is mirrored so that the same series can
                    // be used with a positive correlation.
                    if (rho < 0)
                    {
                        y0 = -y0;
                        _rho1 = -_rho1;
                    }
                    // When |rho| is exactly 1 the series is skipped, and only the limiting
                    // marginal terms below are used.
                    if (Math.Abs(rho) < 1)
                    {
                        _a = (1 - rho) * (1 + rho);

                        _b = Math.Sqrt(_a);

                        BB = Math.Pow(AA - y0, 2);

                        aa = (4 - _rho1) / 8D;
                        bb = (12 - _rho1) / 16D;

                        y1 = -((BB / _a) + _rho1) / 2.0D;
                        // Exponents below -100 are skipped, because their contribution rounds to
                        // zero.
                        if (y1 > -100D)
                        {
                            _bvn = _b * Math.Exp(y1) * (1.0D - aa * (BB - _a) * (1.0D - bb * BB / 5.0D) / 3.0D
                                    + aa * bb * _a * _a / 5.0D);
                        }
                        if (-_rho1 < 100D)
                        {
                            D = Math.Sqrt(BB);
                            _bvn = _bvn - (Math.Exp(-_rho1 / 2.0D) * Math.Sqrt(6.283185307179586D)
                                    * normal.CDF(-D / _b) * D * (1.0D - aa * BB
                                    * (1.0D - bb * BB / 5.0D) / 3.0D));
                        }
                        _b /= 2.0D;

                        for (_j = 0; _j <= _tmp1; _j++)
                        {
                            for (i2 = -1; i2 <= 1; i2 += 2)
                            {
                                z2 = Math.Pow(_b * (((i2 * weig[_j, _is]) + 1.0D)), 2);
                                il = Math.Sqrt(1.0D - z2);
                                y1 = -((BB / z2) + _rho1) / 2.0D;
                                if (y1 > -100D)
                                {
                                    _bvn = _bvn + (_b * xxg[_j, _is] * Math.Exp(y1) * (Math.Exp(-_rho1 * (1.0D - il) / (2.0D *
                                            (1.0D + il))) / il - (1.0D + aa * z2 * (1.0D + bb * z2))));
                                }
                            }
                        }

                        _bvn = (-_bvn) / 6.283185307179586D;
                    }
                    if (rho > 0)
                    {
                        _bvn = _bvn + normal.CDF(-Math.Max(AA, y0));
                    }
                    else
                    {
                        _bvn = -_bvn;
                        if (y0 > AA)
                        {
                            _bvn = _bvn + normal.CDF(y0) - normal.CDF(AA);
                        }
                    }
                }
                _return = _bvn;
            }
            catch (Exception) { }
            return _return;
        }
        #endregion


        #region ArcSin
        public static double ArcSin(double X)
        {
            double _return = 0;

            try
            {
                // Exactly ±1 is handled on its own because 1 - X^2 would be zero in the division.
                // Beyond ±1 the square root gives NaN.
                if (Math.Abs(X).Equals(1))
                {
                    _return = System.Math.Sign(X) * Math.PI / 2;
                }
                else
                {
                    _return = Math.Atan(X / Math.Sqrt(1 - Math.Pow(X, 2)));
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return _return;
        }
        #endregion

        /// <summary>
        /// 計算bsPhi x
        /// </summary>
        /// <param name="S">(Decimal) security price (stock price, index level, forward/futures price, etc.)</param>
        /// <param name="Time">(Decimal) time to expiration in years</param>
        /// <param name="gamma">(Decimal) gamma</param>
        /// <param name="H">(Decimal) first term or strike price</param>
        /// <param name="I">(Decimal) second term or call price</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry for specific type of option
        /// b=r: Black and Scholes’ stock option model (1973)
        /// b=r–q: Merton’s stock option model with continuous dividend yield q
        /// b=0: Black’s futures option model (1976)
        /// b=r-rf: Garman’s and Kohlhagen’s currency option model (1983)
        /// b=0 and r=0: Asay’s margined futures option model (1982)
        /// b=r–rf–y: Forward Option Model
        /// b=2r-y: Stock Option Model
        /// </param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <returns>計算bsPhi x</returns>
        public double bsPhi(double S, double Time, double gamma, double H, double I, double r, double b, double sigma)
        {

            double _return = 0;

            try
            {
                double kappa = (-r + (gamma * b) + 0.5 * gamma * (gamma - 1) * Math.Pow(sigma, 2)) * Time;

                double d1 = -(Math.Log(S / H) + (b + (gamma - 0.5) * Math.Pow(sigma, 2)) * Time)
                           / (sigma * Math.Sqrt(Time));

                // An infinite d1, for example when S is 0 or Time is 0, is set to 0 so that the
                // CDF stays finite.
                if (Double.IsInfinity(d1))
                {
                    d1 = 0;
                }

                double lamda = (2 * b) / Math.Pow(sigma, 2) + (2 * gamma - 1);
                // A NaN lambda, for example from a zero sigma, is set to 0, which makes the power
                // term 1.
                if (Double.IsNaN(lamda))
                {
                    lamda = 0;
                }

                _return = Math.Exp(kappa) * Math.Pow(S, gamma) *
                         (normal.CDF(d1) - Math.Pow((I / S), lamda) *
                         normal.CDF(d1 - 2 * Math.Log(I / S) / (sigma * Math.Sqrt(Time))));


            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }


            return _return;
        }

        /// <summary>
        /// BSAmerican Delta
        /// </summary>
        /// <param name="TypeFlag">call or put</param>
        /// <param name="S">(Decimal) security price (stock price, index level, forward/futures price, etc.)</param>
        /// <param name="X">(Decimal) strike price</param>
        /// <param name="Time">(Decimal) time to expiration in years</param>
        /// <param name="r">(Decimal) risk-free interest rate</param>
        /// <param name="b">(Decimal) cost-of-carry for specific type of option
        /// b=r: Black and Scholes’ stock option model (1973)
        /// b=r–q: Merton’s stock option model with continuous dividend yield q
        /// b=0: Black’s futures option model (1976)
        /// b=r-rf: Garman’s and Kohlhagen’s currency option model (1983)
        /// b=0 and r=0: Asay’s margined futures option model (1982)
        /// b=r–rf–y: Forward Option Model
        /// b=2r-y: Stock Option Model
        /// </param>
        /// <param name="sigma">(Decimal) annual implied volatility</param>
        /// <param name="d1">(Decimal) e</param>
        /// <returns>BSAmerican Delta</returns>
        public double GBSDelta(string TypeFlag, double S,
                               double X, double Time, double r, double b, double sigma, double d1)
        {

            double _return = 0;

            try
            {
                if (TypeFlag == "c")
                {
                    _return = (Math.Exp((b - r) * Time) * normal.CDF(d1));
                }
                else if (TypeFlag == "p")
                {
                    _return = (Math.Exp((b - r) * Time) * (normal.CDF(d1) - 1));
                }
            }
            catch (Exception) { }


            return _return;
        }

        /// <summary>
        /// 計算Z
        /// </summary>
        /// <param name="S0"></param>
        /// <param name="t"></param>
        /// <param name="T"></param>
        /// <param name="r"></param>
        /// <param name="sigma"></param>
        /// <param name="X"></param>
        /// <returns></returns>
        public static double zt(double S0,
            double t, double T, double r, double sigma, double X)
        {
            // The strike X is the denominator of the log ratio. An X of 0 makes the result
            // infinite, and CalcS catches that case.
            return (Math.Log(S0 / X) + (r - 0.5 * Math.Pow(sigma, 2)) * (T - t)) / (sigma * Math.Sqrt(T - t));

        }

        //計算函數d1的值，也就是Z值
        //d1 = [ ln (S/X) + (b + sigma^2 / 2) * T ] / (sigma * sqrt(T))
        public static double D1(double S, double X, double Time, double r, double b, double sigma)
        {
            return (Math.Log(S / X) + ((b + (sigma * sigma) / 2) * Time))
                  / (sigma * Math.Sqrt(Time));
        }

        /// <summary>
        /// d2 of the target price against the price BP, with m_sigma in percent: N(d2) is the
        /// probability that the underlying ends above BP.
        /// </summary>
        public double D2(decimal BP, double m_sigma, int left_day = -1)
        {

            double _return = 0;
            double _time = ExpiryTime(left_day);
            double _sigma = m_sigma / 100;
            double S0 = (double)globalUserControl.mCommon.target_price;
            if (BP > 0 && S0 > 0 && _sigma > 0 && _time > 0)
            {
                _return = D1(S0, (double)BP, _time, globalUserControl.mCommon.market_rate, b, _sigma) - _sigma * Math.Sqrt(_time);
            }
            return _return;
        }

        #region NDF

        public static double NDF(double x)
        {
            double _return = 0;

            try
            {
                double a = 1 / Math.Sqrt(2 * Math.PI);

                var y = Math.Exp(-Math.Pow(x, 2) / 2) * a;

                _return = y;
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Warn, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return _return;
        }
        #endregion

        //Gamma：Option Price對股價的二次導函數
        //Gamma > 0，表Long Option
        //Gamma < 0，表Short Option
        public static double GBSGamma(string TypeFlag,
                                 double S, double X, double Time, double r, double b, double sigma, double d1)
        {
            double _return = 0;

            try
            {
                // Gamma is the same for calls and puts, so TypeFlag is not used.
                _return = (Math.Exp((b - r) * Time) * NDF(d1))
                        / (S * sigma * Math.Sqrt(Time));
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return _return;
        }

        #region GBSTheta
        public double GBSTheta(string TypeFlag, double S,
                               double X, double Time, double r, double b, double sigma, double d1)
        {

            double _return = 0;

            try
            {
                double d2 = d1 - sigma * Math.Sqrt(Time);


                // When d1 or d2 is NaN, 0 is returned instead of a NaN theta.
                if (!double.IsNaN(d1) && !Double.IsNaN(d2))
                {
                    double E4 = 0;

                    E4 = -(S * Math.Exp((b - r) * Time) * NDF(d1) * sigma) / (2 * Math.Sqrt(Time));

                    if (TypeFlag == "c")
                    {
                        _return = (E4 - ((b - r) * S * Math.Exp((b - r) * Time) * normal.CDF(d1)) - r * X * Math.Exp(-(r * Time)) * normal.CDF(d2));
                    }
                    else if (TypeFlag == "p")
                    {
                        _return = (E4 + ((b - r) * S * Math.Exp((b - r) * Time) * normal.CDF(-d1)) + r * X * Math.Exp(-(r * Time)) * normal.CDF(-d2));
                    }
                }


            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }


            return _return;
        }
        #endregion

        #region GBSVega
        /// <summary>
        /// Vega有時取除以100會比較具有比較的意義，但多數教科書沒特別標明，使用時請多留意；
        /// Vega = S * e^[(b-r)*T] * NDF(d1) * sqrt(T)
        /// </summary>
        /// <param name="TypeFlag"></param>
        /// <param name="S"></param>
        /// <param name="X"></param>
        /// <param name="Time"></param>
        /// <param name="r"></param>
        /// <param name="b"></param>
        /// <param name="sigma"></param>
        /// <param name="d1"></param>
        /// <returns></returns>
        public static double GBSVega(string TypeFlag,
                                 double S, double X, double Time, double r, double b, double sigma, double d1)
        {
            double _return = 0;

            try
            {
                // Vega is the same for calls and puts. It is per unit of sigma, not per percentage
                // point.
                _return = S * Math.Exp((b - r) * Time) * NDF(d1) * Math.Sqrt(Time);
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return _return;
        }
        #endregion
        #region GBSRho
        /// <summary>
        /// Rho：Option Price 對interest rate的一次導函數
        ///RhoCall = T * X*e^(-r*T) * N(d2)
        ///RhoPut  = -T * X*e^(-r*T) * N(-d2)
        /// </summary>
        /// <param name="TypeFlag"></param>
        /// <param name="S"></param>
        /// <param name="X"></param>
        /// <param name="Time"></param>
        /// <param name="r"></param>
        /// <param name="b"></param>
        /// <param name="sigma"></param>
        /// <param name="d1"></param>
        /// <returns></returns>

        public double GBSRho(string TypeFlag, double S,
                               double X, double Time, double r, double b, double sigma, double d1)
        {
            double _return = 0;

            try
            {
                double d2 = d1 - sigma * Math.Sqrt(Time);
                double C1_val = GBSOption(TypeFlag, S, X, Time, r, b, sigma, d1);
                ////b在期貨的情況與holding cost的需求有關
                if (TypeFlag == "c")
                {
                    // For a futures option with b = 0, rho is -T times the option value. For
                    // example, with T = 0.5 and an option value of 10, rho is -5.
                    if (!b.Equals(0))
                    {
                        _return = Time * X * Math.Exp(-r * Time) * normal.CDF(d2);
                    }
                    else
                    {
                        _return = -Time * C1_val;
                    }
                }
                else if (TypeFlag == "p")
                {
                    if (!b.Equals(0))
                    {
                        _return = (-Time * X * Math.Exp(-r * Time) * normal.CDF(-d2));
                    }
                    else
                    {
                        _return = -Time * C1_val;
                    }
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Status, null, e.Message + Environment.NewLine + e.StackTrace);
            }

            return _return;
        }
        #endregion

        #region 機率相關

        /// <summary>
        /// 輸入bep，求出機率
        /// </summary>
        /// <param name="list_bep"></param>
        /// <returns></returns>
        public List<double> CalcProb(int left_day = -1, List<decimal> list_bep = null)
        {
            List<double> returnData = new List<double>();

            try
            {
                //計算機率
                List<double> _realList = new List<double>();
                // With no list given, the shared break-even prices are used.
                if (list_bep == null)
                {
                    foreach (decimal item in globalUserControl.mCommon.list_bep_price)
                    {
                        double _CDF = normal.CDF(D2(item, hv_w26, left_day));
                        _realList.Add(_CDF);
                        double k = D2(item, hv_w26, left_day);
                    }
                }
                else
                {
                    foreach (decimal item in list_bep)
                    {
                        double _CDF = normal.CDF(globalUserControl.mPLCommon.D2(item, globalUserControl.mPLCommon.hv_w26, left_day));
                        _realList.Add(_CDF);
                    }
                }


                // With the break-even prices ascending, the first band is the probability below the
                // first one. Each later band is the difference between two neighbouring CDF values.
                // For example, with CDF values 0.8 and 0.3 the bands are 0.2, 0.5, and 0.3.
                for (int i = 0; i < _realList.Count; i++)
                {
                    double _realListData = _realList[i];

                    if (i == 0)
                    {
                        returnData.Add(1 - _realListData);
                    }
                    else
                    {
                        returnData.Add(_realList[i - 1] - _realListData);
                    }
                }

                // A final band holds the tail above the last break-even price, so N break-even
                // prices give N+1 bands. An empty list gives an empty result.
                if (_realList.Count > 0)
                {
                    returnData.Add(_realList[_realList.Count - 1]);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.Warn, null, e.Message + Environment.NewLine + e.StackTrace);
            }



            return returnData;
        }
        #endregion
    }
}
