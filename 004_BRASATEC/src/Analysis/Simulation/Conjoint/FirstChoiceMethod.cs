/*
 * Simulates first choice: for each respondent, the option with the highest value gets the whole
 * share, and ties are split evenly, after an external-effects adjustment. Initialize must run
 * before AdjustShares or FinalProcessing, because it builds the external-effects processor that
 * both of them use. FinalProcessing then applies that processor's aggregate adjustment to every
 * share bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class FirstChoiceMethod : ISimulationMethod
    {
        private BRASATEC.Data.Conjoint.IAttributeModel model;
        private bool noneoption;
        private ConjointScenarioSettings settings;
        private IExternalEffects externaleffects;

        public FirstChoiceMethod(IConjointExerciseInfo exercise, BRASATEC.Data.Conjoint.IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            this.model = model;
            // The none option counts only when the exercise has a none parameter and the caller
            // asked to estimate it.
            noneoption = exercise.NoneParameter & estimatenone;
            this.settings = settings;
        }

        public SimulationMethod Type => SimulationMethod.FirstChoice;

        public IEnumerable<UtilityType> AllowedUtilityTypes => new[] { UtilityType.Zero, UtilityType.Coded };

        public bool AllowsExponent => false;

        public bool AllowsExtrapolation => true;

        public void Initialize(double[][] options, double[][] codedoptions, int recordcount, double exponent, bool individualresults)
        {
            externaleffects = ExternalEffectsProcessor.Create(settings.ExternalEffectsSettings, options.Length, model, noneoption, Type);
        }

        public void AdjustShares(string id, double weight, ref double[] shares)
        {
            externaleffects.ApplyIndividualAdjustment(id, ref shares);

            // With multistore on, the individually adjusted shares are kept as they are, and the
            // winner-take-all step is skipped.
            if (settings.ExternalEffectsSettings.UseMultistore)
            {
                return;
            }

            // Ties split the share evenly: {2, 5, 5} gives maxvalue 5 and maxcount 2, so the
            // result is {0, 0.5, 0.5}. Equality is exact, so nearly equal values do not tie.
            double maxvalue = shares.Max();
            int maxcount = shares.Count(s => s == maxvalue);
            for (int i = 0; i < shares.Length; i++)
            {
                shares[i] = shares[i] == maxvalue ? 1d / maxcount : 0;
            }
        }

        public void FinalProcessing(ref SimulationShareInfo[] buckets, ref Dictionary<string, object> summaryinfo)
        {
            for (int b = 0; b < buckets.Length; b++)
            {
                externaleffects.ApplyAggregateAdjustment(ref buckets[b]);
            }
        }
    }
}
