/*
 * Names the kinds of chart a series is drawn as, through its Type.
 */
namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    public enum ChartType
    {
        Pie,
        Column,
        Bar,
        Line,
        Scatter
    }
}
