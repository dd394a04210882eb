/*
 * Defines the settings, scenario and scenario-collection types for conjoint simulation.
 * ConjointScenarioSettings bundles the simulation method, exponent, weighting, segmentation,
 * reporting and nested settings objects, with defaults set in its constructor, and Clone gives a
 * copy its own nested objects. ConjointScenario keeps its options in a private list that is
 * exposed two ways: as a copied array for callers and XML, and as the live list through
 * IConjointScenario. ConjointScenarioManager stores scenarios in a list looked up by label. It
 * reports every add, remove and rename, and each XML load, to the inherited labelmgr, and marks
 * itself dirty after add, remove and replace.
 */
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using static BRASATEC.Analysis.Simulation.Conjoint.RandomizedFirstChoiceMethod;
using static BRASATEC.Analysis.Simulation.Conjoint.ShareOfPreferenceMethod;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class ConjointScenarioSettings : IScenarioSettings
    {
        public SimulationMethod SimulationMethod { get; set; }
        public bool SaveIndividualResults { get; set; }
        public RFCSettings RFCSettings { get; set; }
        public SoPSettings SoPSettings { get; set; }
        public ExternalEffectsSettings ExternalEffectsSettings { get; set; }
        public double Exponent { get; set; }
        public SearchEngineSettings SearchSettings { get; set; }
        public String WeightingVariable { get; set; }
        public SerializableDictionary<String, String[]> SegmentationVariables { get; set; }
        public SerializableDictionary<String, String[]> NettedShareVariables { get; set; }
        public ObjectiveFunction[] ReportObjectives { get; set; }
        public WillingnessToPaySettings WtpSettings { get; set; }
        public SegmentationAnalysisMethod SegmentationAnalysisMethod { get; set; }
        /// <summary>
        /// The constructor fills every reference property with a non-null object, which Clone
        /// relies on. Other defaults are randomized first choice, an exponent of 1.0, no weighting
        /// variable, Share as the only report objective and constant-sum segmentation analysis.
        /// </summary>
        public ConjointScenarioSettings()
        {
            SimulationMethod = SimulationMethod.RandomizedFirstChoice;
            RFCSettings = new RFCSettings();
            SoPSettings = new SoPSettings();
            ExternalEffectsSettings = new ExternalEffectsSettings();
            Exponent = 1.0d;
            SearchSettings = new SearchEngineSettings();
            WeightingVariable = String.Empty;
            SegmentationVariables = new SerializableDictionary<string, string[]>();
            NettedShareVariables = new SerializableDictionary<string, string[]>();
            ReportObjectives = new[] { ObjectiveFunction.Share };
            WtpSettings = new WillingnessToPaySettings();
            SegmentationAnalysisMethod = SegmentationAnalysisMethod.ConstantSum;
        }

        /// <summary>
        /// Clones or copies every reference member with no null checks, so it expects the nested
        /// objects the constructor creates to still be present. Enum, bool and double members are
        /// copied by value.
        /// </summary>
        public ConjointScenarioSettings Clone()
        {
            return new ConjointScenarioSettings()
            {
                SimulationMethod = this.SimulationMethod,
                SaveIndividualResults = this.SaveIndividualResults,
                RFCSettings = this.RFCSettings.Clone(),
                SoPSettings = this.SoPSettings.Clone(),
                ExternalEffectsSettings = this.ExternalEffectsSettings.Clone(),
                Exponent = this.Exponent,
                SearchSettings = this.SearchSettings.Clone(),
                WeightingVariable = this.WeightingVariable.Copy(),
                SegmentationVariables = this.SegmentationVariables.Copy(),
                NettedShareVariables = this.NettedShareVariables.Copy(),
                ReportObjectives = this.ReportObjectives.Copy(),
                WtpSettings = this.WtpSettings.Clone(),
                SegmentationAnalysisMethod = this.SegmentationAnalysisMethod,
            };
        }
    }
    
    public class ConjointScenario : IConjointScenario
    {
        public static readonly string ScenarioType = "Conjoint";
        public static readonly string ScenarioTypeMenuText = "Add a new scenario...";

        /// <summary>
        /// Backing list for the options. The public Options property returns a copy, while the
        /// interface property hands out this list itself, so edits made through
        /// IConjointScenario.Options change this scenario.
        /// </summary>
        private List<ScenarioOption> lstOptions = new List<ScenarioOption>( );

        /// <summary>
        /// A new scenario gets a fresh GUID string as ID, default settings and the none option
        /// switched on. Label stays null until it is set.
        /// </summary>
        public ConjointScenario()
        {
            this.ID = Guid.NewGuid( ).ToString( );
            this.Settings = new ConjointScenarioSettings();
            this.IncludeNoneOption = true;
        }

        /// <summary>
        /// Options and settings are cloned, so the copy shares neither with the source; without
        /// copyId the copy gets an ID of its own.
        /// </summary>
        public ConjointScenario(IConjointScenario scenario, bool copyId = true)
        {
            this.ID = copyId ? scenario.ID : Guid.NewGuid( ).ToString( );
            this.Label = scenario.Label;
            this.lstOptions.AddRange( scenario.Options.Select( o => o.Clone( ) ) );
            this.IncludeNoneOption = scenario.IncludeNoneOption;
            this.Settings = scenario.Settings.Clone( );
        }

        public ConjointScenario Clone()
        {
            // Copies by writing this scenario to an XML string and reading it back. Unlike the
            // copy constructor with copyId false, the result keeps the same ID, and it carries
            // only what serialization writes: the Options array, ID, IncludeNoneOption, Settings
            // and Label.
            return BRASATEC.Data.XmlSerializer<ConjointScenario>.ReadFromString(BRASATEC.Data.XmlSerializer<ConjointScenario>.WriteToString(this));
        }

        #region IScenario Members

        public ScenarioOption[] Options
        {
            get
            {
                // Each get returns a new array, so changing the array's slots does not change the
                // scenario.
                return this.lstOptions.ToArray( );
            }
            set
            {
                this.lstOptions.Clear( );
                // Assigning null leaves the scenario with no options instead of throwing.
                if( value != null ) { this.lstOptions.AddRange( value ); }
            }
        }

        /// <summary>
        /// The interface view hands out the live list; it is left out of XML serialization, which
        /// writes the array.
        /// </summary>
        [XmlIgnore]
        IList<ScenarioOption> IConjointScenario.Options
        {
            get { return this.lstOptions; }
            // Setting null clears the options through the public setter.
            set { this.Options = value?.ToArray( ); }
        }

        public string ID { get; set; }
        public bool IncludeNoneOption { get; set; }
        public ConjointScenarioSettings Settings { get; set; }
        [XmlIgnore]
        string IScenario.ScenarioType { get { return ScenarioType; } }
        [XmlIgnore]
        string IScenario.ScenarioTypeMenuText { get { return ScenarioTypeMenuText; } }

        #endregion
        #region IScenario<ConjointScenarioSettings> Members

        public string Label { get; set; }

        #endregion
    }

    public class ConjointScenarioManager : ScenarioManagerBase, BRASATEC.Application.ISupportErrorQueries
    {
        private List<ConjointScenario> lstScenarios = new List<ConjointScenario>();

        #region IScenarioManager Member

        /// <summary>
        /// Each scenario is written as a "Scenario" element. The setter replaces the whole list and
        /// registers the loaded labels with labelmgr, but it does not call SetDirty, so loading
        /// does not mark the manager changed.
        /// </summary>
        [XmlElement("Scenario")]
        public ConjointScenario[] XmlScenarios
        {
            get { return this.lstScenarios.ToArray(); }
            set
            {
                this.lstScenarios.Clear();
                if (value != null) { this.lstScenarios.AddRange(value); }
                this.labelmgr.AddRange(this.lstScenarios.Select(s => s.Label), true);
            }
        }

        public override IEnumerable<string> ScenarioTypeNames
        {
            get { return new[] { ConjointScenario.ScenarioType }; }
        }

        public override IEnumerable<string> ScenarioTypeMenuText
        {
            get { return new[] { ConjointScenario.ScenarioTypeMenuText }; }
        }

        public override bool ShowDuplicateMenu { get { return true; } }
        public override int ScenarioCount { get { return this.lstScenarios.Count; } }
        /// <summary>
        /// First throws InvalidOperationException when no scenario has the label. If several share
        /// it, the earliest one is returned.
        /// </summary>
        public override IScenario this [ string strLabel ]
        {
            get { return this.lstScenarios.Where( s => s.Label == strLabel ).First( ); }
        }

        public override IEnumerable<string> ScenarioLabels
        {
            get { return this.lstScenarios.Select( s => s.Label ); }
        }

        public override IEnumerable<string> ScenarioTypes
        {
            // Yields one "Conjoint" entry per scenario, so this sequence lines up by position with
            // ScenarioLabels.
            get { return this.lstScenarios.Select( s => ConjointScenario.ScenarioType ); }
        }

        /// <summary>
        /// Scenarios of the wrong type are rejected with ArgumentException before anything is added
        /// or registered.
        /// </summary>
        public override void AddScenario<T>(T scenario)
        {
            if(!(scenario is ConjointScenario))
            {
                throw new ArgumentException( "The scenario is the wrong type for the call" );
            }
            this.lstScenarios.Add( scenario as ConjointScenario );
            this.labelmgr.Add( scenario.Label, true );
            this.SetDirty( );
        }
      
        public override void RemoveScenario(string label)
        {
            this.labelmgr.Remove( label );
            // RemoveAll drops every scenario carrying the label, not just the first.
            this.lstScenarios.RemoveAll( s => s.Label == label );
            this.SetDirty( );
        }

        public override T GetScenario<T>(string label)
        {
            // Throws InvalidOperationException if the label is missing. The as-cast yields null
            // when the stored scenario is not a T.
            return this.lstScenarios.Where( s => s.Label == label ).First( ) as T;
        }

        public override void SetScenario<T>(string label, T scenario)
        {
            // Finds the position of the first scenario with the label. This runs before the type
            // check, so a missing label throws InvalidOperationException even when the new
            // scenario has the wrong type.
            var index = this.lstScenarios.Select((s, i) => new { Label = s.Label, Index = i }).Where(s => s.Label == label).Select(s => s.Index).First();

            if(!(scenario is ConjointScenario))
            {
                throw new ArgumentException( "The scenario is the wrong type for the call" );
            }
            // On a rename the old label is released and the new one registered, which keeps
            // labelmgr in step with the list. For example, replacing "A" with a scenario labelled
            // "B" removes "A" and adds "B".
            if(scenario.Label != this.lstScenarios[index].Label)
            {
                this.labelmgr.Remove( this.lstScenarios[index].Label );
                this.labelmgr.Add( scenario.Label, true );
            }
            this.lstScenarios[index] = scenario as ConjointScenario;
            this.SetDirty( );
        }

        public IEnumerable<BRASATEC.Application.ErrorQueryInfo> QueryErrors(object obj = null)
        {
            return new BRASATEC.Application.ErrorQueryList( );
        }

        #endregion
    }
}
