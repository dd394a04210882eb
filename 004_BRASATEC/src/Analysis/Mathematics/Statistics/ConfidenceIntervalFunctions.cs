using System;
using BRASATEC.Analysis.Mathematics.Abstractions;
using MathNet.Numerics.Distributions;

namespace BRASATEC.Analysis.Mathematics.Statistics
{
    /// <summary>
    /// Confidence intervals of an estimate from its standard error.
    /// </summary>
    public static class ConfidenceIntervalFunctions
    {
        /// <summary>
        /// The two-sided interval value ± critical value × standard error, held within the lower
        /// and upper limits of the measure (a share, for example, stays within 0 and 1). The
        /// critical value is the quantile of Student's t with sampleSize - 1 degrees of freedom
        /// (the sample size may be an effective sample size, so not a whole number), or of the
        /// standard normal, at 1 - (1 - confidence) / 2: for 95% and a large sample, 1.96.
        /// </summary>
        public static ConfidenceInterval FromStandardError(double value, double standardError, double sampleSize, ConfidenceIntervalPercentage percentage,
            CriticalValueTable table = CriticalValueTable.StudentsT, double lowerBound = double.MinValue, double upperBound = double.MaxValue)
        {
            double p = 1 - (1 - ToConfidence(percentage)) / 2;
            double critical = table == CriticalValueTable.Z
                ? Normal.InvCDF(0, 1, p)
                : StudentT.InvCDF(0, 1, sampleSize - 1, p);

            return new ConfidenceInterval(
                Math.Max(lowerBound, value - critical * standardError),
                Math.Min(upperBound, value + critical * standardError));
        }

        private static double ToConfidence(ConfidenceIntervalPercentage percentage)
        {
            switch (percentage)
            {
                case ConfidenceIntervalPercentage.Pct80:
                    return 0.80;
                case ConfidenceIntervalPercentage.Pct90:
                    return 0.90;
                case ConfidenceIntervalPercentage.Pct95:
                    return 0.95;
                case ConfidenceIntervalPercentage.Pct99:
                    return 0.99;
                default:
                    throw new ArgumentException($"Invalid confidence interval {percentage}");
            }
        }
    }
}
