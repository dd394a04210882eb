using System;
using System.Windows.Forms;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data.Simulation;

namespace BRASATEC.Forms.Simulator {
    /// <summary>
    /// Outer form for accessing the simulator view
    /// </summary>
    public partial class SimulatorForm : Form {
        #region Events
        /// <summary>
        /// Add a new scenario to the scenario manager
        /// </summary>
        public event CreateScenarioHandler AddScenario {
            // The form stores no handlers of its own; every add or remove goes straight to the
            // hosted view, so handlers stay attached to viewSimulator.
            add { viewSimulator.AddScenario += value; }
            remove { viewSimulator.AddScenario -= value; }
        }


        /// <summary>
        /// Duplicate an existing scenario
        /// </summary>
        public event ChangeScenarioHandler DuplicateScenario {
            add { viewSimulator.DuplicateScenario += value; }
            remove { viewSimulator.DuplicateScenario -= value; }
        }


        /// <summary>
        /// Edit an existing scenario
        /// </summary>
        public event ChangeScenarioHandler EditScenario {
            add { viewSimulator.EditScenario += value; }
            remove { viewSimulator.EditScenario -= value; }
        }


        /// <summary>
        /// Remove a scenario
        /// </summary>
        public event RemoveScenarioHandler RemoveScenario {
            add { viewSimulator.RemoveScenario += value; }
            remove { viewSimulator.RemoveScenario -= value; }
        }


        /// <summary>
        /// Signal to generate the simulation output for a particular scenario
        /// </summary>
        public event SimulationEventHandler SimulateScenario {
            add { viewSimulator.SimulateScenario += value; }
            remove { viewSimulator.SimulateScenario -= value; }
        }


        /// <summary>
        /// Signal that the results should be saved
        /// </summary>
        /// <remarks>
        /// Add handler to ensure the results are saved. This need not be to
        /// a folder, it may also be a database.
        /// </remarks>
        public event EventHandler SaveResultsClicked {
            // The sender these handlers receive is whatever the hosted view passes, so it need not
            // be this form.
            add { viewSimulator.SaveResultsClicked += value; }
            remove { viewSimulator.SaveResultsClicked -= value; }
        }
        #endregion


        #region Constructors
        /// <summary>
        /// Create and initialise the simulator form for the outside world
        /// </summary>
        public SimulatorForm() {
            // viewSimulator is only created here; the event accessors and methods below all
            // dereference it.
            InitializeComponent();
        }
        #endregion


        #region Public methods
        /// <summary>
        /// Initialise the simulator view with a list of scenarios and their descriptions
        /// </summary>
        /// <param name="scenariomgr">Scenario manager</param>
        /// <param name="locale">Locale (decimal point etc) for proper display and parsing</param>
        public void Initialize(IScenarioManager scenariomgr, System.Globalization.CultureInfo locale) {
            // Everything is delegated; this form keeps no copy of the manager or the locale.
            viewSimulator.Initialize(scenariomgr, locale);
        }


        /// <summary>
        /// Save the results into the given folder
        /// </summary>
        /// <param name="strFolder">Destination folder</param>
        public void SaveResults(string strFolder) {
            // strFolder is passed on unchanged; any checks on it are left to the hosted view.
            viewSimulator.SaveResults(strFolder);
        }
        #endregion
    }
}
