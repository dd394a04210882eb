/*
 * Holds a flag for saving individual results, and double-array helpers that scale, exponentiate,
 * normalize to sum one, round, and find the largest element's index.
 */
using System;
using System.Linq;

namespace BRASATEC.Data.Simulation
{
    public class ConjointScenarioSettings : IConjointScenarioSettings
    {
        public bool SaveIndividualResults { get; set; }
    }

    static class Extensions
    {
        public static double[] Multiply(this double[] ad, double val)
        {
            return Array.ConvertAll(ad, d => d * val);
        }
        public static double[] Exp(this double[] ad)
        {
            return Array.ConvertAll(ad, d => Math.Exp(d));
        }
        public static double[] Normalize(this double[] ad)
        {
            double dSum = ad.Sum();
            // Divides each element by the total: {1, 3} gives {0.25, 0.75}.
            return Array.ConvertAll(ad, d => d / dSum);
        }
        public static int[] Round(this double[] ad)
        {
            // Halves round away from zero: 2.5 gives 3, -2.5 gives -3.
            return Array.ConvertAll(ad, d => Convert.ToInt32(Math.Round(d, MidpointRounding.AwayFromZero)));
        }
        public static int FirstChoice(this double[] ad)
        {
            // On ties, the index of the first maximum is returned.
            return new System.Collections.Generic.List<double>(ad).IndexOf(ad.Max());
        }
    }
}
