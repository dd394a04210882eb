using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Conjoint
{
    /// <summary>
    /// The five numbers of a box plot, with the count and mean of the values.
    /// </summary>
    public class BoxPlotInfo
    {
        public int Count { get; private set; }

        public double Minimum { get; private set; }

        public double LowerQuartile { get; private set; }

        public double Median { get; private set; }

        public double UpperQuartile { get; private set; }

        public double Maximum { get; private set; }

        public double Mean { get; private set; }

        private BoxPlotInfo()
        {
        }

        /// <summary>
        /// Quartiles interpolate linearly between the sorted values: the quantile p lies at
        /// position p * (count - 1). Example: 1, 2, 3, 4 give 1.75, 2.5, 3.25. No values give NaN
        /// everywhere.
        /// </summary>
        public static BoxPlotInfo Create(IEnumerable<double> values)
        {
            double[] sorted = values.OrderBy(v => v).ToArray();
            if (sorted.Length == 0)
            {
                return new BoxPlotInfo()
                {
                    Minimum = double.NaN,
                    LowerQuartile = double.NaN,
                    Median = double.NaN,
                    UpperQuartile = double.NaN,
                    Maximum = double.NaN,
                    Mean = double.NaN
                };
            }

            return new BoxPlotInfo()
            {
                Count = sorted.Length,
                Minimum = sorted[0],
                LowerQuartile = Quantile(sorted, 0.25),
                Median = Quantile(sorted, 0.5),
                UpperQuartile = Quantile(sorted, 0.75),
                Maximum = sorted[sorted.Length - 1],
                Mean = sorted.Average()
            };
        }

        private static double Quantile(double[] sorted, double p)
        {
            double position = p * (sorted.Length - 1);
            int lower = (int)Math.Floor(position);
            int upper = Math.Min(lower + 1, sorted.Length - 1);
            return sorted[lower] + (position - lower) * (sorted[upper] - sorted[lower]);
        }
    }
}
