using System;

namespace BRASATEC.Data
{
    /// <summary>
    /// Draws from a normal distribution.
    /// </summary>
    public interface INormalDistributionSampler
    {
        /// <summary>
        /// A draw from the standard normal distribution (mean 0, standard deviation 1).
        /// </summary>
        double DrawNormal();
    }

    /// <summary>
    /// Standard normal draws by the ziggurat method of Marsaglia and Tsang (2000), with 128
    /// layers. The layer index and the draw inside the layer come from separate uniform draws,
    /// so they are independent.
    /// </summary>
    public class ZigguratGaussianSampler : INormalDistributionSampler
    {
        private const int Layers = 128;

        /// <summary>
        /// The x of the base layer's right edge, and the area of each layer.
        /// </summary>
        private const double R = 3.442619855899;
        private const double V = 9.91256303526217e-3;

        private const double M1 = 2147483648.0;

        private static readonly uint[] kn = new uint[Layers];
        private static readonly double[] wn = new double[Layers];
        private static readonly double[] fn = new double[Layers];

        private readonly IRandomNumberGenerator rand;

        static ZigguratGaussianSampler()
        {
            double dn = R;
            double tn = dn;
            double q = V / Math.Exp(-0.5 * dn * dn);

            kn[0] = (uint)((dn / q) * M1);
            kn[1] = 0;
            wn[0] = q / M1;
            wn[Layers - 1] = dn / M1;
            fn[0] = 1.0;
            fn[Layers - 1] = Math.Exp(-0.5 * dn * dn);

            for (int i = Layers - 2; i >= 1; i--)
            {
                dn = Math.Sqrt(-2.0 * Math.Log(V / dn + Math.Exp(-0.5 * dn * dn)));
                kn[i + 1] = (uint)((dn / tn) * M1);
                tn = dn;
                fn[i] = Math.Exp(-0.5 * dn * dn);
                wn[i] = dn / M1;
            }
        }

        public ZigguratGaussianSampler(IRandomNumberGenerator rand)
        {
            this.rand = rand;
        }

        public double DrawNormal()
        {
            for (;;)
            {
                int iz = (int)(rand.NextUInt32() & (Layers - 1));
                int hz = unchecked((int)rand.NextUInt32());
                uint habs = (uint)Math.Abs((long)hz);

                // Inside the rectangle that lies wholly under the curve
                if (habs < kn[iz])
                    return hz * wn[iz];

                double x = hz * wn[iz];
                if (iz == 0)
                {
                    // The tail beyond R, by Marsaglia's exponential method
                    double xt, yt;
                    do
                    {
                        xt = -Math.Log(Uniform()) / R;
                        yt = -Math.Log(Uniform());
                    }
                    while (yt + yt < xt * xt);
                    return hz > 0 ? R + xt : -R - xt;
                }

                // The wedge between the rectangle and the curve
                if (fn[iz] + Uniform() * (fn[iz - 1] - fn[iz]) < Math.Exp(-0.5 * x * x))
                    return x;
            }
        }

        /// <summary>
        /// A uniform draw in the open interval (0, 1).
        /// </summary>
        private double Uniform()
        {
            return (rand.NextUInt32() + 0.5) / 4294967296.0;
        }
    }
}
