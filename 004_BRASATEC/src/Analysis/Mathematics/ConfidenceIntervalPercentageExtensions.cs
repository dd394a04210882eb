/*
 * Turns a confidence level into its whole-number percent and builds the bound column labels from
 * it; ConfidenceIntervalFunctions also uses ToPercent to get the quantile probability.
 */
using System;
using BRASATEC.Analysis.Mathematics.Abstractions;

namespace BRASATEC.Analysis.Mathematics
{
    /// <summary>
    /// Report column labels of the bounds of a confidence interval, for example "Lower 95% CI".
    /// </summary>
    public static class ConfidenceIntervalPercentageExtensions
    {
        public static string GetLowerCILabel(this ConfidenceIntervalPercentage percentage)
        {
            return $"Lower {percentage.ToPercent()}% CI";
        }

        public static string GetUpperCILabel(this ConfidenceIntervalPercentage percentage)
        {
            return $"Upper {percentage.ToPercent()}% CI";
        }

        /// <summary>
        /// The labels and the interval's critical value both rest on this mapping, so a new enum
        /// member needs a case here.
        /// </summary>
        internal static int ToPercent(this ConfidenceIntervalPercentage percentage)
        {
            switch (percentage)
            {
                case ConfidenceIntervalPercentage.Pct80:
                    return 80;
                case ConfidenceIntervalPercentage.Pct90:
                    return 90;
                case ConfidenceIntervalPercentage.Pct95:
                    return 95;
                case ConfidenceIntervalPercentage.Pct99:
                    return 99;
                default:
                    // A value cast from an integer outside the four members lands here, so labels
                    // and intervals throw instead of using a wrong percent.
                    throw new ArgumentException($"Invalid confidence interval {percentage}");
            }
        }
    }
}
