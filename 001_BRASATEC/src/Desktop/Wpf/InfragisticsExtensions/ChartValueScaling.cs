using System.Linq;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// Scales values for a chart as their ChartValueType says.
    /// </summary>
    internal static class ChartValueScaling
    {
        /// <summary>
        /// The values scaled for <paramref name="valueType"/>. A zero total or maximum gives NaN
        /// or infinity, as the division does.
        /// </summary>
        public static double[] Scale(double[] values, ChartValueType valueType)
        {
            switch (valueType)
            {
                case ChartValueType.PercentageOfTotal:
                    double sum = values.Sum();
                    return values.Select(v => v / sum).ToArray();
                case ChartValueType.PercentageOfMaximum:
                case ChartValueType.PercentageOfHighestAlternative:
                    double max = values.Length == 0 ? 0 : values.Max();
                    return values.Select(v => v / max).ToArray();
                default:
                    return values.ToArray();
            }
        }
    }
}
