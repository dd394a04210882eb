/*
 * Holds the switches and data for external effects, which ExternalEffectsProcessor.Create reads to
 * choose an implementation.
 */
using BRASATEC.Data;
using System;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class ExternalEffectsSettings
    {
        public bool UseShareAdjustment { get; set; }
        public ShareAdjustmentMethod ShareAdjustmentMethod {get;set;}
        public double[] MultiplierAdjustments { get; set; }
        public double[] UtilityAdjustments { get; set; }
        public double[] TargetShares { get; set; }
        public bool UseMultistore { get; set; }
        public MultiStoreSimulatorSettings MultiStoreSettings { get; set; }
        public bool UseProductAwareness {get; set;}
        public SerializableDictionary<String, Boolean[]> RespondentProductAwareness { get; set; }

        /// <summary>
        /// Every effect starts off and both adjustment arrays are null, which the processors treat
        /// as empty. The multistore settings and awareness dictionary start as non-null empty
        /// objects.
        /// </summary>
        public ExternalEffectsSettings()
        {
            UseShareAdjustment = false;
            ShareAdjustmentMethod = ShareAdjustmentMethod.Utility;
            MultiplierAdjustments = null;
            UtilityAdjustments = null;
            UseMultistore = false;
            MultiStoreSettings = new MultiStoreSimulatorSettings();
            UseProductAwareness = false;
            RespondentProductAwareness = new SerializableDictionary<string, bool[]>();
        }

        /// <summary>
        /// Arrays and dictionaries are copied only when non-null. If the source's
        /// MultiStoreSettings or RespondentProductAwareness is null, the copy keeps the fresh
        /// defaults from its constructor rather than null.
        /// </summary>
        public ExternalEffectsSettings Clone()
        {
            var ret = new ExternalEffectsSettings();
            ret.UseShareAdjustment = this.UseShareAdjustment;
            ret.ShareAdjustmentMethod = this.ShareAdjustmentMethod;
            if(this.MultiplierAdjustments != null) { ret.MultiplierAdjustments = CollectionExtensions.Copy( this.MultiplierAdjustments ); }
            if(this.UtilityAdjustments != null) { ret.UtilityAdjustments = CollectionExtensions.Copy( this.UtilityAdjustments ); }
            if(this.TargetShares != null) { ret.TargetShares = CollectionExtensions.Copy( this.TargetShares ); }
            ret.UseMultistore = this.UseMultistore;
            if(this.MultiStoreSettings != null) { ret.MultiStoreSettings = this.MultiStoreSettings.Clone( ); }
            ret.UseProductAwareness = this.UseProductAwareness;
            if(this.RespondentProductAwareness!=null) { ret.RespondentProductAwareness = CollectionExtensions.Copy( this.RespondentProductAwareness ); }
            return ret;
        }
    }
}
