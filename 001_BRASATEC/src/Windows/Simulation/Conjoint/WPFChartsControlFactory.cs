/*
 * Defines two enums naming the available chart shapes and how a chart's plotted values are
 * expressed.
 */
using BRASATEC.Analysis.Histograms;
using BRASATEC.Windows.Simulation.Conjoint;

namespace BRASATEC.Windows.Simulation.Conjoint {
    public enum ChartType {
        Pie,
        Column,
        Bar,
        Line,
        Scatter
    }

    public enum ChartValueType {
        Number,
        Percentage,
        UnnormalizedPercentage,
        Utility,
        Currency
    }

}
