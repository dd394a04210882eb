/*
 * Turns a respondent's utilities into logit shares: utilities are scaled by the exponent, adjusted
 * by per-respondent external effects, exponentiated and normalized to sum to 1. Initialize must
 * run before AdjustShares. It builds the external effects and picks the handler, using the top-N
 * variant only when a product limit is set below the number of coded options. FinalProcessing
 * applies the aggregate external effects to each bucket.
 */
namespace BRASATEC.Analysis.Simulation.Conjoint
{
    using BRASATEC.Data.Conjoint;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class ShareOfPreferenceMethod : ISimulationMethod
    {
        /// <summary>
        /// When UseProductLimit is set, only the top ProductLimit products can get share; the
        /// default limit is 2, but the limit starts switched off.
        /// </summary>
        public class SoPSettings
        {
            public bool UseProductLimit { get; set; }
            public int ProductLimit { get; set; }

            public SoPSettings()
            {
                UseProductLimit = false;
                ProductLimit = 2;
            }
            public SoPSettings Clone()
            {
                return new SoPSettings()
                {
                    UseProductLimit = this.UseProductLimit,
                    ProductLimit = this.ProductLimit
                };
            }
        }
        /// <summary>
        /// Signature shared by both share handlers, so AdjustShares can forward to whichever one
        /// Initialize chose.
        /// </summary>
        private delegate void ShareAdjustmentHandler(string id, double weight, ref double[] shares);

        private double exponent = 1;

        private IAttributeModel model;
        private bool noneoption;
        private ConjointScenarioSettings settings;
        private IExternalEffects externaleffects;
        private ShareAdjustmentHandler AdjustmentHandler;

        public ShareOfPreferenceMethod(IConjointExerciseInfo exercise, IAttributeModel model, bool estimatenone, ConjointScenarioSettings settings)
        {
            this.model = model;
            this.noneoption = exercise.NoneParameter && estimatenone;
            this.settings = settings;
        }

        public SimulationMethod Type => SimulationMethod.ShareOfPreference;

        public IEnumerable<UtilityType> AllowedUtilityTypes
        {
            get
            {
                return new[]
                {
                    UtilityType.Raw,
                    UtilityType.Probability,
                    UtilityType.ShareOfPreference
                };
            }
        }

        public bool AllowsExponent => true;

        public bool AllowsExtrapolation => true;

        public void Initialize(double[][] options, double[][] codedoptions, int recordcount, double exponent, bool individualresults)
        {
            this.exponent = exponent;

            this.externaleffects = ExternalEffectsProcessor.Create(this.settings.ExternalEffectsSettings, options.Length, this.model, this.noneoption, this.Type);

            if (this.settings.SoPSettings.UseProductLimit && this.settings.SoPSettings.ProductLimit < codedoptions.Length)
            {
                this.AdjustmentHandler = this.AdjustSharesTopN;
            }
            else
            {
                this.AdjustmentHandler = this.AdjustSharesNormal;
            }
        }

        /// <summary>
        /// Plain logit: utilities 0 and ln 3 become 1 and 3 after Exp, then 0.25 and 0.75.
        /// </summary>
        private void AdjustSharesNormal(string id, double weight, ref double[] shares)
        {
            shares = shares.Multiply(exponent);

            this.externaleffects.ApplyIndividualAdjustment(id, ref shares);

            double sumShare = 0;
            for (int i = 0; i < shares.Length; i++)
            {
                shares[i] = Math.Exp(shares[i]);
                sumShare += shares[i];
            }
            for (int i = 0; i < shares.Length; i++)
            {
                shares[i] = shares[i] / sumShare;
            }

            // Very large utilities make Exp overflow to infinity, and the division then yields
            // NaN, which is reported as an error.
            if (shares.Any(s => Double.IsNaN(s)))
            {
                throw new Exception("An error has occurred in computing the shares.  The absolute magnitude of the product utilities is outside the capability of this simulator.  This may have been caused by an extreme 'Exponent' setting, or by part worths or linear terms with unexpectedly large scaling.  The computation for this scenario will be halted.  Please contact Northgate Analytics for more information.");
            }
        }

        /// <summary>
        /// Only the distinct utility values found among the first ProductLimit ranked products
        /// share the logit share. Products whose values match a kept value within 0.00001 split
        /// that value's share, and all other products get 0.
        /// </summary>
        private void AdjustSharesTopN(string id, double weight, ref double[] shares)
        {
            shares = shares.Multiply(exponent);

            this.externaleffects.ApplyIndividualAdjustment(id, ref shares);

            var pairs = shares.Select((shar, indx) => new { Share = shar, Index = indx }).OrderByDescending(x=>x.Share).ToList();
            var indexes = pairs.Select(p => p.Index).ToArray();
            var orderedshares = pairs.Select(p => p.Share).ToArray();

            var sharevalues = new List<double>();

            // Ties use up slots: with limit 2, utilities 3, 3 and 1 keep only the value 3, so the
            // two tied products get 0.5 each and the third gets 0. With 3, 3 and 3, all three get
            // 1/3, because matching is by value.
            for (int i = 0; i < settings.SoPSettings.ProductLimit; i++)
            {
                bool newentry = true;
                for (int j = 0; j < sharevalues.Count; j++)
                {
                    if (orderedshares[i].AlmostEquals(sharevalues[j], 0.00001))
                    {
                        newentry = false;
                    }
                }

                if (newentry)
                {
                    sharevalues.Add(orderedshares[i]);
                }
            }

            double[] s = sharevalues.ToArray();
            // With kept values 2 and 1, the value shares are e² / (e² + e) ≈ 0.731 and 0.269.
            var simshares = Extensions.Normalize(Extensions.Exp(s));

            for (int i = 0; i < orderedshares.Length; i++)
            {
                var index = Array.FindIndex(s, x => x.AlmostEquals(orderedshares[i], 0.00001));

                if (index > -1)
                {
                    shares[indexes[i]] = simshares[index] / orderedshares.Count(x => x.AlmostEquals(orderedshares[i], 0.00001));
                }
                else
                {
                    shares[indexes[i]] = 0;
                }
            }

            // Renormalizing brings the total back to 1 after the tie splits.
            shares = Extensions.Normalize(shares);

            if (shares.Any(share => Double.IsNaN(share)))
            {
                throw new Exception("An error has occurred in computing the shares.  The absolute magnitude of the product utilities is outside the capability of this simulator.  This may have been caused by an extreme 'Exponent' setting, or by part worths or linear terms with unexpectedly large scaling.  The computation for this scenario will be halted.  Please contact Northgate Analytics for more information.");
            }
        }

        /// <summary>
        /// Forwards to the handler chosen in Initialize; before Initialize runs, the handler is
        /// still null.
        /// </summary>
        public void AdjustShares(string id, double weight, ref double[] shares)
        {
            this.AdjustmentHandler(id, weight, ref shares);
        }

        public void FinalProcessing(ref SimulationShareInfo[] buckets, ref Dictionary<string, object> summaryinfo)
        {
            for (int i = 0; i < buckets.Length; i++)
            {
                externaleffects.ApplyAggregateAdjustment(ref buckets[i]);
            }
        }
    }
}
