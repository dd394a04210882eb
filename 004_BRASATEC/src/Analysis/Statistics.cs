using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis
{
    /// <summary>
    /// Summary statistics of weighted values.
    /// </summary>
    public static class Statistics
    {
        /// <summary>
        /// Kish's effective sample size of a set of weights: the squared sum of the weights
        /// divided by the sum of their squares. Equal weights give the count; unequal weights give
        /// less. No weights, or weights that are all zero, give 0.
        /// </summary>
        public static double EffectiveSampleSize(IEnumerable<double> weights)
        {
            double sum = 0;
            double sumsquares = 0;
            foreach (double w in weights)
            {
                sum += w;
                sumsquares += w * w;
            }

            return sumsquares == 0 ? 0 : sum * sum / sumsquares;
        }
    }
}
