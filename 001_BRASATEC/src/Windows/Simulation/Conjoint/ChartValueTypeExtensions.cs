/*
 * Maps an objective function and a simulation method to the kind of value a chart should show.
 */
namespace BRASATEC.Windows.Simulation.Conjoint {
    using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
    
    public static class ChartValueTypeExtensions {
        /// <summary>
        /// Share is split by method: Monte Carlo same-solution gives UnnormalizedPercentage and
        /// varying-solution gives Utility. Any other method falls to the default, where the flag
        /// picks UnnormalizedPercentage when true and Percentage otherwise.
        /// </summary>
        public static ChartValueType ToValueType(this ObjectiveFunction func, SimulationMethod method, bool arevaluesindependent = false) {
            switch (func) {
                case ObjectiveFunction.Share when method == SimulationMethod.MonteCarlo_SameSolution:
                    return ChartValueType.UnnormalizedPercentage;
                case ObjectiveFunction.Share when method == SimulationMethod.MonteCarlo_VaryingSolution:
                    return ChartValueType.Utility;
                case ObjectiveFunction.Utility:
                    return ChartValueType.Utility;
                case ObjectiveFunction.Revenue:
                case ObjectiveFunction.Profit:
                case ObjectiveFunction.Preference:
                    return ChartValueType.Currency;
                default:
                    return arevaluesindependent ? ChartValueType.UnnormalizedPercentage : ChartValueType.Percentage;
            }
        }
    }
}
