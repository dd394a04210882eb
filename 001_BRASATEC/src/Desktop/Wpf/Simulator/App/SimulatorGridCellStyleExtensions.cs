using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public static class SimulatorGridCellStyleExtensions
    {
        /// <summary>
        /// Maps an objective to the grid's display type: shares are percentages except under
        /// total utility, where they are plain numbers as volumes are; money objectives are
        /// currency.
        /// </summary>
        public static ReportGridContentType ToCellStyle(
            this ObjectiveFunction func, SimulationMethod method)
        {
            if (func == ObjectiveFunction.Share)
            {
                return method == SimulationMethod.TotalUtility
                    ? ReportGridContentType.Normal
                    : ReportGridContentType.Percent;
            }

            if (func == ObjectiveFunction.Volume)
                return ReportGridContentType.Normal;

            return ReportGridContentType.Currency;
        }

        /// <summary>
        /// Preference shares are proportions bounded to 0..1 except under total utility,
        /// where no bound applies; every other objective is only floored at zero.
        /// </summary>
        public static (double Lower, double Upper) GetConfidenceIntervalBounds(
            this ObjectiveFunction func, SimulationMethod method)
        {
            if (func == ObjectiveFunction.Share)
            {
                return method == SimulationMethod.TotalUtility
                    ? (double.MinValue, double.MaxValue)
                    : (0, 1);
            }

            return (0, double.MaxValue);
        }
    }
}
