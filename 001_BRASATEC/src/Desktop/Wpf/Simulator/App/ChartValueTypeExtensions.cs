using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Extensions to convert Simulator App ObjectiveFunction and SimulationMethod to values described by ChartValueType.
    /// </summary>
    static class ChartValueTypeExtensions
    {
        /// <summary>
        /// Infragistics data charts have different need for different objective functions for each method.  Hopefully it will be more generic in the future.
        /// </summary>
        /// <param name="objectiveFunction"></param>
        /// <param name="simulationMethod"></param>
        /// <returns></returns>
        public static ChartValueType ToValueType(this ObjectiveFunction objectiveFunction, SimulationMethod simulationMethod, bool areValuesIndependent = false)
        {
            switch (objectiveFunction)
            {
                case ObjectiveFunction.Share:
                    switch (simulationMethod)
                    {
                        case SimulationMethod.PurchaseLikelihood:
                            // Purchase likelihoods plot as share of total, total utilities against the
                            // maximum.
                            return ChartValueType.PercentageOfTotal;
                        case SimulationMethod.TotalUtility:
                            return ChartValueType.PercentageOfMaximum;
                        default:
                            break;
                    }
                    // Other methods fall through to the shared default below.
                    break;
                case ObjectiveFunction.Volume:
                    return ChartValueType.PercentageOfMaximum;
                case ObjectiveFunction.Revenue:
                case ObjectiveFunction.Cost:
                case ObjectiveFunction.Profit:
                    return ChartValueType.PercentageOfHighestAlternative;
                default:
                    break;
            }

            // Anything unmatched is absolute, or percentage of total when the caller says values
            // are independent.
            return (areValuesIndependent ? ChartValueType.PercentageOfTotal : ChartValueType.Absolute);
        }
    }
}
