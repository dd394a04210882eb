using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public static class SimulatorGridCellStyleExtensions
    {
        /// <summary>
        /// Maps an objective to the grid's integer display type; preference share widens to
        /// INTEGER4 only under total utility.
        /// </summary>
        public static ReportGridContentType ToCellStyle(
            this ObjectiveFunction func, SimulationMethod method)
        {
            if (func == ObjectiveFunction.Share)
            {
                return method == SimulationMethod.TotalUtility
                    ? ReportGridContentType.INTEGER4
                    : ReportGridContentType.INTEGER2;
            }

            if (func == ObjectiveFunction.Volume)
                return ReportGridContentType.INTEGER4;

            return ReportGridContentType.INTEGER1;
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
