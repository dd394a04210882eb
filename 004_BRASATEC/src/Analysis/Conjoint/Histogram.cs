using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Conjoint
{
    /// <summary>
    /// Weighted counts of values in a row of bins, for one or more series that share the bins.
    /// </summary>
    public class Histogram
    {
        /// <summary>
        /// One bin. A value belongs to it when Min &lt;= value &lt; Max; the last bin also holds
        /// its Max.
        /// </summary>
        public class Bin
        {
            public double Min { get; set; }

            public double Max { get; set; }
        }

        /// <summary>
        /// How the bins are chosen: by the number of values (Sturges' rule), by a bin width, or by
        /// a bin count.
        /// </summary>
        public enum BinCreationMethod
        {
            Automatic,
            FixedWidth,
            FixedCount
        }

        private Bin[] bins;

        /// <summary>
        /// One label per bin.
        /// </summary>
        public IEnumerable<string> Labels { get; private set; }

        /// <summary>
        /// One label per series, "Series 1" for the first.
        /// </summary>
        public IEnumerable<string> SeriesLabels { get; private set; }

        /// <summary>
        /// The weighted count in each bin, by series label.
        /// </summary>
        public Dictionary<string, double[]> Values { get; private set; }

        private Histogram()
        {
        }

        /// <summary>
        /// Sturges' rule: ceil(log2(count)) + 1 bins of equal width over min to max. Example: 100
        /// values give 8 bins. When min equals max, or there is at most one value, one bin.
        /// </summary>
        public static Bin[] ComputeBins(int count, double min, double max)
        {
            if (count <= 1 || max <= min)
                return new[] { new Bin() { Min = min, Max = max } };

            int bincount = (int)Math.Ceiling(Math.Log(count, 2)) + 1;
            return ComputeFixedCountBins(min, max, bincount);
        }

        /// <summary>
        /// Bins of the given width starting at min, as many as it takes to reach max.
        /// </summary>
        public static Bin[] ComputeFixedWidthBins(double min, double max, double width)
        {
            if (width <= 0)
                throw new ArgumentOutOfRangeException(nameof(width), width, "The bin width must be greater than zero.");

            int bincount = Math.Max(1, (int)Math.Ceiling((max - min) / width));
            return Enumerable.Range(0, bincount)
                .Select(i => new Bin() { Min = min + i * width, Max = min + (i + 1) * width })
                .ToArray();
        }

        /// <summary>
        /// The given number of bins of equal width over min to max.
        /// </summary>
        public static Bin[] ComputeFixedCountBins(double min, double max, int count)
        {
            if (count < 1)
                throw new ArgumentOutOfRangeException(nameof(count), count, "There must be at least one bin.");

            double width = (max - min) / count;
            var result = Enumerable.Range(0, count)
                .Select(i => new Bin() { Min = min + i * width, Max = min + (i + 1) * width })
                .ToArray();
            result[count - 1].Max = max;
            return result;
        }

        /// <summary>
        /// An empty histogram over the bins, with one label per bin and the given number of
        /// series.
        /// </summary>
        public static Histogram Create(Bin[] bins, IEnumerable<string> labels, int seriescount)
        {
            var histogram = new Histogram();
            histogram.bins = bins;
            histogram.Labels = labels.ToArray();
            histogram.SeriesLabels = Enumerable.Range(1, seriescount).Select(i => $"Series {i}").ToArray();
            histogram.Values = histogram.SeriesLabels.ToDictionary(s => s, s => new double[bins.Length]);
            return histogram;
        }

        /// <summary>
        /// Adds each value's weight to the bin that holds it, in the zero-based series. The
        /// weights pair with the values in order; a value outside every bin is not counted.
        /// </summary>
        public void AddValuesToSeries(int series, IEnumerable<double> values, IEnumerable<double> weights)
        {
            double[] counts = Values[SeriesLabels.ElementAt(series)];
            foreach (var pair in values.Zip(weights, (v, w) => new { v, w }))
            {
                int bin = FindBin(pair.v);
                if (bin >= 0)
                    counts[bin] += pair.w;
            }
        }

        private int FindBin(double value)
        {
            for (int i = 0; i < bins.Length; i++)
            {
                if (value >= bins[i].Min && value < bins[i].Max)
                    return i;
            }

            int last = bins.Length - 1;
            if (last >= 0 && value >= bins[last].Min && value <= bins[last].Max)
                return last;

            return -1;
        }
    }
}
