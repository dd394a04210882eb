/*
 * Builds an in-memory conjoint project with a single exercise from one CSV utility file.
 * CreateAsync names the project, the exercise and the utility run after the file name. It opens
 * the file through UtilityRunManager, copies the None flag from the first run, fills default
 * settings and attaches demographics and a results provider. The class acts as both the project
 * and its only exercise, so GetExercise returns the same object. The nested UtilityRunManager
 * keeps the utility runs in a dictionary keyed by label.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Shared.Serialization.Binary;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Contains a project_simulator created from a CSV file.
    /// </summary>
    class CSVProjectCreator : IConjointProject, IConjointExerciseInfo
    {
        /// <summary>
        /// Creates a Project from a CSV file.  No actual project file is created.
        /// </summary>
        /// <param name="file">The path to the CSV.</param>
        /// <param name="locale">The locale to use when reading in the file.</param>
        /// <returns>A completed project</returns>
        public static async Task<CSVProjectCreator> CreateAsync(string file, CultureInfo locale, IAttributeModel model, bool hasnone, BRASATEC.Data.Demographics.Abstractions.IDemographicProvider demographics = null)
        {
            CSVProjectCreator project = new CSVProjectCreator();
            // For "C:\data\study.csv", the project label, exercise label and run label are all
            // "study".
            project.ProjectLabel = Path.GetFileNameWithoutExtension(file);
            project.ExerciseLabels = new string[1] { project.ProjectLabel };
            project.ExerciseLabel = project.ProjectLabel;
            project.SelectedExerciseLabel = project.ExerciseLabel;
            // The file is read right away in the manager's constructor, and any read error from
            // CSVIndividualUtilityProvider.Open reaches the caller of CreateAsync.
            project.UtilityManager = new UtilityRunManager(file, locale, model, hasnone);
            project.AttributeInfo = model;

            // If the file does not exist, the manager holds no runs and First throws
            // InvalidOperationException.
            string runLabelToLookUp = project.UtilityManager.RunLabels.First();
            //run object
            IConjointUtilityProvider utilitiesContainer = await project.UtilityManager.GetRunAsync(runLabelToLookUp, CancellationToken.None).ConfigureAwait(false);
            // The flag comes from the provider, which stores the hasnone argument passed to Open.
            project.NoneParameter = utilitiesContainer.ContainsNoneParameter;

            // The two casts select two separate dictionaries, because each interface implements
            // AdditionalSettings explicitly with its own instance.
            IDictionary<string, string> projectSettings = ((IConjointProject)project).AdditionalSettings;
            IDictionary<string, string> exerciseSettings = ((IConjointExerciseInfo)project).AdditionalSettings;

            #region Hack previously created variables to be default choices
            projectSettings["Precision"] = "1";
            // Using the invariant culture stores "True" in every locale, so the value reads back
            // the same way anywhere.
            exerciseSettings["ShareRFCSettings"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ShareSoPSettings"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ShareExponent"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ShareReportingObjectives"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ShowErrorForProhibitions"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ExcludeProhibitionsFromSearch"] = true.ToString(CultureInfo.InvariantCulture);
            exerciseSettings["ShowRFCAttributeCorrelatedErrorWarning"] = true.ToString(CultureInfo.InvariantCulture);
            #endregion
            // With no demographics supplied, a new empty basic provider is used so
            // DemographicProvider is never left null.
            project.DemographicProvider = demographics ?? BasicDemographicProvider.CreateNew();
            project.ResultsProvider = new HbuResultsProvider();           
            return project;
        }

        #region IConjointProject Members 
        public string ProjectLabel { get; set; }
        public IDemographicProvider DemographicProvider { get; private set; }
        public IList<string> ExerciseLabels { get; private set; }
        public Task<IConjointExerciseInfo> GetExercise(string exerciseLabel, CancellationToken cancellationToken)
        {
            // The exercise label is ignored because this object is the only exercise.
            return Task.FromResult((IConjointExerciseInfo)this);
        }

        public string SelectedExerciseLabel { get; set; }

        /// <summary>
        /// This dictionary is separate from the exercise-level one declared further down.
        /// </summary>
        IDictionary<string, string> IConjointProject.AdditionalSettings { get; } = new Dictionary<string, string>();

        public ISerializeBinaryInfo ResultsProvider { get; private set; }
        #endregion

        #region IConjointSimulationInfo Members
        public string ExerciseLabel { get; set; }
        public IAttributeTable AttributeInfo { get; set; }
        public bool NoneParameter { get; set; }

        /// <summary>
        /// The read-only variants are null, so GetConditionalPriceInfo in
        /// ConjointExerciseInfoExtensions can only ever find the editable ConditionalPriceInfo
        /// here.
        /// </summary>
        public ConditionalPriceInfo ReadOnlyConditionalPriceInfo => null;
        public ConditionalPriceInfo ConditionalPriceInfo => _conditionalprice;
        public IPricingInfo PricingInfo => _pricinginfo;
        public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo => null;
        public IHoldoutTaskInfo HoldoutTaskInfo => _holdouttasks;
        public IDesignConstraintInfo ReadOnlyDesignConstraintInfo => null;
        public IDesignConstraintInfo DesignConstraintInfo => _designconstraints;
        public IUtilityRunManager UtilityManager { get; set; }
        public IList<IConjointScenario> Scenarios { get; set; }

        IDictionary<string, string> IConjointExerciseInfo.AdditionalSettings { get; } = new Dictionary<string, string>();
        #endregion

        #region Constructor and Private Members
        /// <summary>
        /// Each project gets its own empty constraint, conditional price, pricing and holdout
        /// objects, and the public properties expose these instances.
        /// </summary>
        private readonly DesignConstraintInfo _designconstraints = BRASATEC.Analysis.Simulation.Conjoint.DesignConstraintInfo.Create();
        private readonly ConditionalPriceInfo _conditionalprice = new ConditionalPriceInfo();
        private readonly PricingInfo _pricinginfo = BRASATEC.Analysis.Simulation.PricingInfo.CreateNew();
        private readonly HoldoutTaskInfo _holdouttasks = new HoldoutTaskInfo();
        #endregion

        #region UtilityRunManager

        public class UtilityRunManager : IUtilityRunManager
        {
            private readonly Dictionary<string, IConjointUtilityProvider> _runs = new Dictionary<string, IConjointUtilityProvider>();

            /// <summary>
            /// A missing file leaves the run list empty instead of throwing.
            /// </summary>
            public UtilityRunManager(string file, CultureInfo locale, IAttributeModel model, bool hasnone)
            {
                if (File.Exists(file))
                {
                    CSVIndividualUtilityProvider utilprovider = CSVIndividualUtilityProvider.Open(file, locale, model, hasnone);
                    string runLabel = Path.GetFileNameWithoutExtension(file);
                    this._runs.Add(runLabel, utilprovider);
                }
            }

            #region IUtilityRunManager Implementation
            public int RunCount => _runs.Count;
            public IEnumerable<string> RunLabels => _runs.Keys;
            public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken cancellationToken)
            {
                // Dictionary.Add throws ArgumentException if the label is already in use.
                this._runs.Add(label, provider);
                return Task.CompletedTask;
            }
            public Task RemoveRunAsync(string label, CancellationToken cancellationToken)
            {
                // Removing a label that is not present does nothing.
                this._runs.Remove(label);
                return Task.CompletedTask;
            }
            public Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken)
            {
                // The message lists the known labels. For example, asking for "x" when only
                // "study" exists reports "Available runs: study.", and with no runs it reports
                // "(none)".
                if (!_runs.TryGetValue(label, out IConjointUtilityProvider value)) throw new KeyNotFoundException("There is no utility run labelled '" + label + "'. Available runs: " + (_runs.Count == 0 ? "(none)" : String.Join(", ", _runs.Keys)) + ".");
                return Task.FromResult(value);
            }
            /// <summary>
            /// The constructor does not set this, so it stays null until a caller assigns it.
            /// </summary>
            public string SelectedUtilityRun { get; set; }
            #endregion
        }
        #endregion
    }
}
