namespace BRASATEC.Analysis.Mathematics.Abstractions
{
    /// <summary>
    /// The confidence level of a two-sided confidence interval.
    /// </summary>
    public enum ConfidenceIntervalPercentage
    {
        Pct80,
        Pct90,
        Pct95,
        Pct99
    }
}
