namespace BRASATEC.Analysis.Mathematics.Statistics
{
    /// <summary>
    /// The lower and upper bounds of a two-sided confidence interval.
    /// </summary>
    public class ConfidenceInterval
    {
        public ConfidenceInterval(double lowerBound, double upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public double LowerBound { get; }

        public double UpperBound { get; }
    }
}
