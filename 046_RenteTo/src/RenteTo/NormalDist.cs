using System;

namespace RenteTo
{
    /// <summary>
    /// Normal distribution with the given mean and standard deviation, as PLCommon's option
    /// formulas use it (CDF of d1, d2 and the bivariate normal terms).
    /// </summary>
    public class NormalDist
    {
        private readonly double mean;
        private readonly double sd;

        public NormalDist(double mean, double sd)
        {
            this.mean = mean;
            this.sd = sd;
        }

        /// <summary>
        /// P(X &lt;= x), by West's double-precision form of Hart's algorithm (about 1e-14).
        /// </summary>
        public double CDF(double x)
        {
            double z = (x - mean) / sd;
            double a = Math.Abs(z);
            double c;
            if (a > 37)
            {
                c = 0;
            }
            else if (a < 7.07106781186547)
            {
                double e = Math.Exp(-a * a / 2);
                double n = ((((((0.0352624965998911 * a + 0.700383064443688) * a + 6.37396220353165) * a + 33.912866078383) * a + 112.079291497871) * a + 221.213596169931) * a + 220.206867912376);
                double d = (((((((0.0883883476483184 * a + 1.75566716318264) * a + 16.064177579207) * a + 86.7807322029461) * a + 296.564248779674) * a + 637.333633378831) * a + 793.826512519948) * a + 440.413735824752);
                c = e * n / d;
            }
            else
            {
                double f = a + 1 / (a + 2 / (a + 3 / (a + 4 / (a + 0.65))));
                c = Math.Exp(-a * a / 2) / f / 2.506628274631;
            }
            return z > 0 ? 1 - c : c;
        }
    }
}
