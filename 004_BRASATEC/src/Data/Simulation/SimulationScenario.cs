/*
 * Simulation scenario holding an ordered list of options and a settings object, laid out for
 * XmlSerializer: public Xml properties carry the data as Option and Settings elements, while
 * interface members are implemented explicitly and marked XmlIgnore, sharing the same list and
 * settings without being serialized.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using BRASATEC.Data;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Data.Simulation
{
    public class SimulationScenarioSettings : ISimulationScenarioSettings
    {
    }

    public class SimulationScenario : ISimulationScenario
    {
        /// <summary>
        /// Returned by the explicit IScenario members, so every instance reports the same type and
        /// menu text.
        /// </summary>
        public static readonly string ScenarioType = "Simulation";
        public static readonly string ScenarioTypeMenuText = "Add a new scenario...";

        #region IScenario Members
        
        // using explicit interface implementation to hide the interface properties for XmlSerializer.
        [XmlIgnore]
        string IScenario.ScenarioType { get { return ScenarioType; } }

        [XmlIgnore]
        string IScenario.ScenarioTypeMenuText { get { return ScenarioTypeMenuText; } }

        /// <summary>
        /// Kept in an auto-property hidden from XmlSerializer, so the label is not written to XML.
        /// </summary>
        [XmlIgnore]
        string IScenario.Label { get; set; }

        // options
        protected List<ScenarioOption> lstOptions = new List<ScenarioOption>();

        /// <summary>
        /// The getter returns a copy, so changing that array leaves the list alone; the setter
        /// replaces the contents, and null leaves the list empty.
        /// </summary>
        [XmlElement("Option")]
        public ScenarioOption[] XmlOptions { get { return lstOptions.ToArray(); } set { lstOptions.Clear(); if (value != null) { lstOptions.AddRange(value); } } }

        // settings
        protected SimulationScenarioSettings settings = new SimulationScenarioSettings();

        [XmlElement("Settings")]
        public SimulationScenarioSettings XmlSettings { get { return settings; } set { settings = value; } }

        [XmlIgnore]
        ISimulationScenarioSettings IScenario<ISimulationScenarioSettings>.Settings { get { return settings; } }
        
        #endregion

        #region ISimulationScenario Members

        [XmlIgnore]
        IEnumerable<ScenarioOption> ISimulationScenario.Options { get { return lstOptions; } set { lstOptions.Clear(); if (value != null) { lstOptions.AddRange(value); } } }

        ScenarioOption ISimulationScenario.this[int idx] { get { return lstOptions[idx]; } set { lstOptions[idx] = value; } }

        void ISimulationScenario.AddOption(ScenarioOption option) { lstOptions.Add(option); }

        void ISimulationScenario.RemoveAt(int idx) { lstOptions.RemoveAt(idx); }
        #endregion
    }
}
