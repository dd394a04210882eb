namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// How the plotted values of a chart are scaled and labelled.
    /// </summary>
    public enum ChartValueType
    {
        /// <summary>
        /// The values as they are.
        /// </summary>
        Absolute,

        /// <summary>
        /// Counts, plotted as they are.
        /// </summary>
        Frequency,

        /// <summary>
        /// Values that already are percentages, plotted as they are.
        /// </summary>
        Percent,

        /// <summary>
        /// Each value as a fraction of the sum of the values.
        /// </summary>
        PercentageOfTotal,

        /// <summary>
        /// Each value as a fraction of the largest value.
        /// </summary>
        PercentageOfMaximum,

        /// <summary>
        /// Each value as a fraction of the value of the highest alternative, that is, the largest.
        /// </summary>
        PercentageOfHighestAlternative
    }
}
