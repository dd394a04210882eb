/*
 * Builds the external-effects object that a simulation applies to a respondent's vector and to
 * aggregate share buckets. Create chooses an implementation from ExternalEffectsSettings.
 * Multistore variants apply when UseMultistore is set and the multistore settings have info.
 * Otherwise it returns a share adjustment, product awareness alone, or a no-op. Each
 * implementation has an aggregate hook, which only the multiplier variants use, and a
 * per-respondent hook that either edits the vector in place or replaces it through the ref
 * parameter. Multistore variants build one MultiStoreSimulator in their constructor and pass every
 * respondent's vector through it.
 */
using System;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint.MultiStoreOld;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    class ExternalEffectsProcessor
    {
        /// <summary>
        /// The checks run in priority order: multistore first, then share adjustment, then product
        /// awareness alone. When share adjustment is on, awareness is folded into the Multiplier or
        /// Utility object instead of being returned on its own. For example, with UseMultistore set
        /// but HasInfo false, share adjustment off and awareness on, the result is
        /// ProductAwareness. An unknown ShareAdjustmentMethod throws in either branch.
        /// </summary>
        public static IExternalEffects Create(ExternalEffectsSettings settings, int optioncount, IAttributeModel model, bool noneoption, SimulationMethod method)
        {
            if(settings.UseMultistore && settings.MultiStoreSettings.HasInfo)
            {
                if(settings.UseShareAdjustment)
                {
                    switch(settings.ShareAdjustmentMethod)
                    {
                        case ShareAdjustmentMethod.Multiplier:      return new MultiplierPlusMultistore( settings, optioncount, model, noneoption, method );
                        case ShareAdjustmentMethod.Utility:         return new UtilityPlusMultistore( settings, optioncount, model, noneoption, method );
                        default:                                    throw new Exception("Invalid external effects method");
                    }
                }

                return new Multistore( settings, optioncount, model, noneoption, method );
            }

            if(settings.UseShareAdjustment)
            {
                switch(settings.ShareAdjustmentMethod)
                {
                    case ShareAdjustmentMethod.Multiplier:    return new Multiplier( settings );
                    case ShareAdjustmentMethod.Utility:       return new Utility( settings );
                    default:                                  throw new Exception("Invalid external effects method");
                }
            }
            else if(settings.UseProductAwareness)
            {
                return new ProductAwareness( settings );
            }
            return new None( );
        }

        /// <summary>
        /// No-op used when no external effect is enabled; both hooks leave their input untouched.
        /// </summary>
        private class None : IExternalEffects
        {
            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                
            }

            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                
            }
        }

        class ProductAwareness : IExternalEffects
        {
            private ExternalEffectsSettings settings;
            public ProductAwareness(ExternalEffectsSettings settings)
            {
                this.settings = settings;
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                
            }

            /// <summary>
            /// Respondents with no entry in RespondentProductAwareness are left unchanged.
            /// </summary>
            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                if (settings.RespondentProductAwareness.ContainsKey(id))
                {
                    var awareness = new bool[shares.Length];
                    awareness.Initialize(true);
                    var respondent = settings.RespondentProductAwareness[id];
                    // The loop is bounded by both arrays, so a respondent's flag array of a
                    // different length than the vector does not throw.
                    for (int i = 0; i < awareness.Length && i < respondent.Length; i++)
                    {
                        awareness[i] &= respondent[i];
                    }

                    // Options flagged unaware get the UnavailableUtility sentinel. The array is
                    // replaced through ref instead of being edited in place.
                    shares = shares.Select((s, i) => awareness[i] ? s : MultiStoreSimulatorSettings.UnavailableUtility).ToArray();
                }
            }
        }

        class Multiplier : IExternalEffects
        {
            private ExternalEffectsSettings settings;
            private double[] adjustments;
            private ProductAwareness awareness;
     
            /// <summary>
            /// Negative multipliers are rejected at construction, and a null array becomes an empty
            /// one, so later calls need no null check.
            /// </summary>
            public Multiplier(ExternalEffectsSettings settings)
            {
                this.settings = settings;
                if(this.settings.MultiplierAdjustments != null)
                {
                    if( this.settings.MultiplierAdjustments.Any( x => x < 0 ) )
                    {
                        throw new Exception( "External Effects using a multiplier method cannot use a negative value for an adjustment." );
                    }
                    this.adjustments = this.settings.MultiplierAdjustments;
                }
                else
                {
                    this.adjustments = new double[0];
                }

                if(this.settings.UseProductAwareness)
                {
                    this.awareness = new ProductAwareness(this.settings);
                }
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                sharebucket.ApplyMultiplier(this.adjustments);
            }

            /// <summary>
            /// At the respondent level only product awareness applies; the multipliers act solely
            /// on the aggregate bucket.
            /// </summary>
            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                if(this.awareness!=null)
                {
                    this.awareness.ApplyIndividualAdjustment(id, ref shares);
                }
            }
        }

        private class Utility : IExternalEffects
        {
            private ExternalEffectsSettings settings;
            private double[] adjustments;
            private ProductAwareness awareness;
            /// <summary>
            /// A null UtilityAdjustments becomes an empty array, so the respondent loop simply does
            /// nothing.
            /// </summary>
            public Utility(ExternalEffectsSettings settings)
            {
                this.settings = settings;
                if (this.settings.UtilityAdjustments != null)
                {
                    this.adjustments = this.settings.UtilityAdjustments;
                }
                else
                {
                    this.adjustments = new double[0];
                }

                if(this.settings.UseProductAwareness)
                {
                    this.awareness = new ProductAwareness(this.settings);
                }
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                
            }

            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                
                // Adds each adjustment to the matching entry, ignoring extra entries on either
                // side. For example, [1.0, 2.0, 0.5] with [0.5, -1] becomes [1.5, 1.0, 0.5].
                for (int i = 0; i < shares.Length && i < this.adjustments.Length; i++)
                {
                    shares[i] += adjustments[i];
                }
                // Awareness runs after the additions, so an unavailable option ends at the
                // sentinel and is not shifted by its adjustment.
                if(this.awareness!=null)
                {
                    this.awareness.ApplyIndividualAdjustment(id, ref shares);
                }
            }
        }

        private class Multistore : IExternalEffects
        {
            private MultiStoreSimulatorSettings settings;
            private MultiStoreSimulator sim;

            public Multistore(ExternalEffectsSettings settings, int optioncount, IAttributeModel model, bool noneoption, SimulationMethod method)
            {
                this.settings = settings.MultiStoreSettings;
                // Respondent awareness is passed to the simulator only when UseProductAwareness is
                // set; otherwise it gets null.
                this.sim = MultiStoreSimulator.Create(this.settings, optioncount, model, noneoption, settings.UseProductAwareness?settings.RespondentProductAwareness:null, method);
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                
            }

            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                // The simulator's result replaces the respondent's vector outright.
                shares = this.sim.Simulate(id, shares);
            }
        }

        /// <summary>
        /// Combines multipliers on the aggregate bucket with the multistore simulator per
        /// respondent. Negative multipliers are rejected as in Multiplier, and awareness is handled
        /// by the simulator.
        /// </summary>
        private class MultiplierPlusMultistore : IExternalEffects
        {
            private ExternalEffectsSettings settings;
            private double[] adjustments;
            private MultiStoreSimulator sim;

            public MultiplierPlusMultistore(ExternalEffectsSettings settings, int optioncount, IAttributeModel model, bool noneoption, SimulationMethod method)
            {
                this.settings = settings;
                this.sim = MultiStoreSimulator.Create(this.settings.MultiStoreSettings, optioncount, model, noneoption, settings.UseProductAwareness ? settings.RespondentProductAwareness : null, method);
                if (this.settings.MultiplierAdjustments != null)
                {
                    if(this.settings.MultiplierAdjustments.Any(x=>x<0))
                    {
                        throw new Exception("External Effects using a multiplier method cannot use a negative value for an adjustment.");
                    }
                    this.adjustments = this.settings.MultiplierAdjustments;
                }
                else
                {
                    this.adjustments = new double[0];
                }
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                sharebucket.ApplyMultiplier(this.adjustments);
            }

            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {
                shares = this.sim.Simulate(id, shares);
            }
        }

        private class UtilityPlusMultistore : IExternalEffects
        {
            private ExternalEffectsSettings settings;
            private double[] adjustments;
            private MultiStoreSimulator sim;

            public UtilityPlusMultistore(ExternalEffectsSettings settings, int optioncount, IAttributeModel model, bool noneoption, SimulationMethod method)
            {
                this.settings = settings;
                this.sim = MultiStoreSimulator.Create(this.settings.MultiStoreSettings, optioncount, model, noneoption, settings.UseProductAwareness ? settings.RespondentProductAwareness : null, method);
                if (this.settings.UtilityAdjustments != null)
                {
                    this.adjustments = this.settings.UtilityAdjustments;
                }
                else
                {
                    this.adjustments = new double[0];
                }
            }

            public void ApplyAggregateAdjustment(ref SimulationShareInfo sharebucket)
            {
                
            }

            public void ApplyIndividualAdjustment(string id, ref double[] shares)
            {

                // Utility adjustments are added before the multistore simulation, so the simulator
                // sees the adjusted values.
                for (int i = 0; i < shares.Length && i < this.adjustments.Length; i++)
                {
                    shares[i] += adjustments[i];
                }
                shares = this.sim.Simulate(id, shares);
            }
        }
    }
}
