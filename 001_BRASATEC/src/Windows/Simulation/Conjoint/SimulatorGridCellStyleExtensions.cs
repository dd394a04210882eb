/*
 * Picks the grid cell format and the confidence interval clamps from the objective function and
 * simulation method.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    using BRASATEC.Shared.ReportGrid.Abstractions;

    public static class SimulatorGridCellStyleExtensions {
        /// <summary>
        /// Share shows as Normal with varying-solution Monte Carlo and as Percentage with any other
        /// method; Utility shows as Normal, and every other function as Currency.
        /// </summary>
        public static ReportGridContentType ToCellStyle(this ObjectiveFunction func, SimulationMethod method) {
            if (func == ObjectiveFunction.Share) {
                return (method == SimulationMethod.MonteCarlo_VaryingSolution ? ReportGridContentType.Normal : ReportGridContentType.Percentage);
            }
            else if (func == ObjectiveFunction.Utility) {
                return ReportGridContentType.Normal;
            }
            else {
                return ReportGridContentType.Currency;
            }
        }

        /// <summary>
        /// Share bounds are unlimited for varying-solution and 0 to 1 otherwise; every other
        /// function, Utility included, is held at 0 or above.
        /// </summary>
        public static (double lower, double upper) GetConfidenceIntervalBounds(this ObjectiveFunction func, SimulationMethod method) {
            if (func == ObjectiveFunction.Share) {
                return method == SimulationMethod.MonteCarlo_VaryingSolution ? (double.MinValue, double.MaxValue) : (0, 1);
            }
            else {
                return (0, double.MaxValue);
            }
        }
    }
}
