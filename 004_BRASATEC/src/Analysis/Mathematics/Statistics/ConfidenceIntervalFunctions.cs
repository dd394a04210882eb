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
            double p = 1 - (1 - percentage.ToPercent() / 100.0) / 2;
            double critical = table == CriticalValueTable.Z
                ? Normal.InvCDF(0, 1, p)
                : StudentT.InvCDF(0, 1, sampleSize - 1, p);

            return new ConfidenceInterval(
                Math.Max(lowerBound, value - critical * standardError),
                Math.Min(upperBound, value + critical * standardError));
        }
    }
}
