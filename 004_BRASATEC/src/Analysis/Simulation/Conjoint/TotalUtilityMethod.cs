/*
 * Reports each product's total utility as its result: AdjustShares leaves the values untouched,
 * and there is no setup or final processing. Unlike the first-choice and purchase-likelihood
 * methods, it also accepts zero-minimum utilities.
 */
using System.Collections.Generic;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class TotalUtilityMethod : ISimulationMethod
    {
        private ConjointScenarioSettings settings;

        public TotalUtilityMethod(IConjointExerciseInfo exercise, BRASATEC.Data.Conjoint.IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            this.settings = settings;
        }

        public SimulationMethod Type => SimulationMethod.TotalUtility;

        public IEnumerable<UtilityType> AllowedUtilityTypes => new[] { UtilityType.ZeroMinimum, UtilityType.Zero, UtilityType.Coded };

        public bool AllowsExponent => false;

        public bool AllowsExtrapolation => true;

        public void Initialize(double[][] options, double[][] codedoptions, int recordcount, double exponent, bool individualresults)
        {
        }

        /// <summary>
        /// The incoming per-respondent values pass straight through, so the utilities the caller
        /// computed become the simulated shares.
        /// </summary>
        public void AdjustShares(string id, double weight, ref double[] shares)
        {
        }

        public void FinalProcessing(ref SimulationShareInfo[] buckets, ref Dictionary<string, object> summaryinfo)
        {
        }
    }
}
