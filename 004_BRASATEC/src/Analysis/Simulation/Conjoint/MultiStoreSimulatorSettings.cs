/*
 * Holds the data for a multistore simulation, in either marginal or granular form. HasInfo checks
 * that the chosen form has enough data, and ExternalEffectsProcessor and the exponent calculator
 * use it to decide whether multistore is applied. UnavailableUtility is the sentinel written for
 * options a respondent is not aware of.
 */
using BRASATEC.Data;
using System;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class MultiStoreSimulatorSettings
    {
        /// <summary>
        /// Stored as a double holding int.MinValue.
        /// </summary>
        public const double UnavailableUtility = int.MinValue;
        /// <summary>
        /// Marginal data needs a non-empty MarginalProductAvailability. Granular data needs a
        /// non-empty StoreAvailability plus either a non-empty StoreHitProbability or non-empty
        /// respondent probabilities, whatever UseRespondentStoreHitProbabilities says. For example,
        /// a granular setup with store availability and only respondent probabilities counts as
        /// having info.
        /// </summary>
        public bool HasInfo
        {
            get
            {
                if( Type == DataType.Marginal )
                {
                    if( this.MarginalProductAvailability == null || this.MarginalProductAvailability.Length == 0 ) { return false; }
                }
                else
                {
                    if( this.StoreAvailability == null || this.StoreAvailability.Length == 0 ) { return false; }
                    if( ( this.StoreHitProbability == null || this.StoreHitProbability.Length == 0 ) && ( this.RespondentStoreHitProbabilities == null || this.RespondentStoreHitProbabilities.Count == 0 ) ) { return false; }
                }
                return true;
            }
        }

        public enum DataType
        {
            [System.ComponentModel.Description( "Granular store information" )]
            Granular,
            [System.ComponentModel.Description( "Average product availability" )]
            Marginal,
        }
        public DataType Type { get; set; }
        public int TripCount { get; set; }
        public float[] MarginalProductAvailability { get; set; }
        public String[] StoreLabels { get; set; }
        public bool[][] StoreAvailability { get; set; }
        public float[] StoreHitProbability { get; set; }
        public bool UseRespondentStoreHitProbabilities { get; set; }
        public SerializableDictionary<String, float[]> RespondentStoreHitProbabilities { get; set; }

        /// <summary>
        /// Starts as marginal with 500 trips and no data arrays, so HasInfo is false until data is
        /// assigned.
        /// </summary>
        public MultiStoreSimulatorSettings()
        {
            Type = DataType.Marginal;
            TripCount = 500;
            UseRespondentStoreHitProbabilities = false;
        }

        /// <summary>
        /// Null arrays and dictionaries stay null in the copy; all others are copied.
        /// </summary>
        public MultiStoreSimulatorSettings Clone()
        {
            var settings = new MultiStoreSimulatorSettings();
            settings.Type = this.Type;
            settings.TripCount = this.TripCount;
            if(this.MarginalProductAvailability != null) { settings.MarginalProductAvailability = CollectionExtensions.Copy( this.MarginalProductAvailability ); }
            if(this.StoreLabels != null) { settings.StoreLabels = CollectionExtensions.Copy( this.StoreLabels ); }
            if(this.StoreAvailability != null) { settings.StoreAvailability = CollectionExtensions.Copy( this.StoreAvailability ); }
            if(this.StoreHitProbability != null) { settings.StoreHitProbability = CollectionExtensions.Copy( this.StoreHitProbability ); }
            settings.UseRespondentStoreHitProbabilities = this.UseRespondentStoreHitProbabilities;
            if(this.RespondentStoreHitProbabilities != null) { settings.RespondentStoreHitProbabilities = CollectionExtensions.Copy( this.RespondentStoreHitProbabilities ); }
            return settings;
        }
    }
}
