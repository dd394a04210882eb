/*
 * Turns each product's utility into its own purchase likelihood with the logistic function, so
 * each value lies between 0 and 1 and the values need not sum to 1. Initialize and FinalProcessing
 * do nothing, so the per-respondent values from AdjustShares are the result.
 */
using System;
using System.Collections.Generic;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class PurchaseLikelihoodMethod : ISimulationMethod
    {
        private ConjointScenarioSettings settings;

        public PurchaseLikelihoodMethod(IConjointExerciseInfo exercise, BRASATEC.Data.Conjoint.IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            this.settings = settings;
        }

        public SimulationMethod Type => SimulationMethod.PurchaseLikelihood;

        public IEnumerable<UtilityType> AllowedUtilityTypes => new[] { UtilityType.Zero, UtilityType.Coded };

        public bool AllowsExponent => false;

        public bool AllowsExtrapolation => true;

        public void Initialize(double[][] options, double[][] codedoptions, int recordcount, double exponent, bool individualresults)
        {
        }

        public void AdjustShares(string id, double weight, ref double[] shares)
        {
            for (int i = 0; i < shares.Length; i++)
            {
                // Logistic transform 1 / (1 + exp(-u)): u = 0 gives 0.5, u = 2 gives about 0.881,
                // and u = -2 gives about 0.119.
                double e = Math.Exp(-shares[i]);
                // A very large utility makes exp(-u) underflow to zero, and other extremes can
                // fail the validity check. Either case stops the whole scenario with an exception
                // instead of writing a share.
                if (e == 0 || !e.IsValid())
                {
                    throw new Exception("An error has occurred in computing the shares.  The absolute magnitude of the product utilities is outside the capability of this simulator.  This may have been caused by an extreme 'Exponent' setting, or by part worths or linear terms with unexpectedly large scaling.  The computation for this scenario will be halted.  Please contact Northwind Research for more information.");
                }

                shares[i] = 1d / (1d + e);
            }
        }

        public void FinalProcessing(ref SimulationShareInfo[] buckets, ref Dictionary<string, object> summaryinfo)
        {
        }
    }
}
