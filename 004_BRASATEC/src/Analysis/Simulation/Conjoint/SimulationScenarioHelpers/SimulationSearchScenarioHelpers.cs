using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Analysis.Simulation.Conjoint.SimulationScenarioHelpers
{
    /// <summary>
    /// Helpers for checking the products of a scenario before a simulation or search.
    /// </summary>
    public static class SimulationSearchScenarioHelpers
    {
        /// <summary>
        /// Compares two product cells by what they specify: the same single value, or the same
        /// range values, written with the same kind of expression.
        /// </summary>
        public static IEqualityComparer<ScenarioOptionValue> ScenarioOptionValueEqualityComparer { get; } = new OptionValueComparer();

        private class OptionValueComparer : IEqualityComparer<ScenarioOptionValue>
        {
            public bool Equals(ScenarioOptionValue x, ScenarioOptionValue y)
            {
                return x.Value == y.Value && x.ExpressionType == y.ExpressionType
                    && (x.Values == null ? y.Values == null : y.Values != null && x.Values.SequenceEqual(y.Values));
            }

            public int GetHashCode(ScenarioOptionValue value)
            {
                return (value.Value ?? value.LowerBound ?? 0).GetHashCode();
            }
        }
    }
}
