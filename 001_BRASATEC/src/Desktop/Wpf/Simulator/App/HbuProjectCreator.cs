/*
 * Builds an in-memory conjoint project from a single utility file so the simulator can open that
 * file as a project. CreateAsync names the project and its only exercise after the file, registers
 * the file as the one utility run, then reads that run to fill the attributes and the none flag
 * and seeds fixed settings. The class serves as its own single exercise: GetExercise returns the
 * project itself for any label. Pricing, design constraint, conditional price and holdout data
 * start empty, and every read-only variant is null.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Demographic.Core;
using BRASATEC.Data.Demographics.Abstractions;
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
    internal class HbuProjectCreator : IConjointProject, IConjointExerciseInfo
    {
        /// <summary>
        /// Stores utility runs keyed by label; the constructor adds at most one run, and a missing
        /// file leaves the manager empty.
        /// </summary>
        public class UtilityRunManager : IUtilityRunManager
        {
            /// <summary>
            /// The default string comparer is case-sensitive, and Dictionary.Add throws on a
            /// duplicate label.
            /// </summary>
            private readonly Dictionary<string, IConjointUtilityProvider> _runs = new Dictionary<string, IConjointUtilityProvider>();

            public UtilityRunManager(string file)
            {
                if (File.Exists(file))
                {
                    var provider = new LegacyUtilityFileDataProvider(file);
                    // The label is the file name without its extension, for example "study" for
                    // "C:\data\study.hbu".
                    string name = Path.GetFileNameWithoutExtension(file);
                    _runs.Add(name, provider);
                }
            }

            public int RunCount => _runs.Count;

            public IEnumerable<string> RunLabels => _runs.Keys;

            /// <summary>
            /// Completes synchronously and ignores the token; adding a label that already exists
            /// throws ArgumentException.
            /// </summary>
            public Task AddRunAsync(string label, IConjointUtilityProvider provider, CancellationToken _)
            {
                _runs.Add(label, provider);

                return Task.CompletedTask;
            }

            public Task RemoveRunAsync(string label, CancellationToken _)
            {
                // Removing a label that is not present does nothing.
                _runs.Remove(label);

                return Task.CompletedTask;
            }

            public Task<IConjointUtilityProvider> GetRunAsync(string label, CancellationToken cancellationToken)
            {
                if (!_runs.TryGetValue(label, out IConjointUtilityProvider provider))
                {
                    // The message lists the known labels, for example "Available runs: a, b.", or
                    // "(none)" when the manager is empty.
                    throw new KeyNotFoundException($"There is no utility run labelled '{label}'. Available runs: {(_runs.Count == 0 ? "(none)" : string.Join(", ", _runs.Keys))}.");
                }

                return Task.FromResult(provider);
            }

            public string SelectedUtilityRun { get; set; }
        }

        /// <summary>
        /// The file must exist: otherwise the manager has no runs and First below throws
        /// InvalidOperationException.
        /// </summary>
        public static async Task<HbuProjectCreator> CreateAsync(string file, IAttributeTable attinfo = null, IDemographicProvider demographics = null)
        {
            var project = new HbuProjectCreator()
            {
                ProjectLabel = Path.GetFileNameWithoutExtension(file)
            };

            // The project exposes exactly one exercise, whose label is the project label.
            project.ExerciseLabels = new[] { project.ProjectLabel };
            project.ExerciseLabel = project.ProjectLabel;
            project.SelectedExerciseLabel = project.ExerciseLabel;

            project.UtilityManager = new UtilityRunManager(file);

            string firstLabel = project.UtilityManager.RunLabels.First();

            IConjointUtilityProvider provider = await project.UtilityManager
                .GetRunAsync(firstLabel, CancellationToken.None)
                .ConfigureAwait(false);

            // If an attribute info is not passed, use the one from the HBU file.
            if (attinfo != null)
            {
                project.AttributeInfo = attinfo;
            }
            else
            {
                // Without an attribute table from the caller, the attributes come from the model
                // in the utility file.
                project.AttributeInfo = provider.Model;
            }

            project.NoneParameter = provider.ContainsNoneParameter;

            ((IConjointProject)project).AdditionalSettings["Precision"] = "1";
            ((IConjointExerciseInfo)project).AdditionalSettings["ShareRFCSettings"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ShareSoPSettings"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ShareExponent"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ShareReportingObjectives"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ShowErrorForProhibitions"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ExcludeProhibitionsFromSearch"] = true.ToString(CultureInfo.InvariantCulture);
            ((IConjointExerciseInfo)project).AdditionalSettings["ShowRFCAttributeCorrelatedErrorWarning"] = true.ToString(CultureInfo.InvariantCulture);

            // Without a demographic provider from the caller, a new basic provider is created.
            project.DemographicProvider = demographics ?? BasicDemographicProvider.CreateNew();
            project.ResultsProvider = new HbuResultsProvider();

            return project;
        }

        public string ProjectLabel { get; set; }

        public IDemographicProvider DemographicProvider { get; private set; }

        public IList<string> ExerciseLabels { get; private set; }

        /// <summary>
        /// The label is ignored because the project itself is the only exercise.
        /// </summary>
        public Task<IConjointExerciseInfo> GetExercise(string _, CancellationToken cancellationToken)
        {
            return Task.FromResult<IConjointExerciseInfo>(this);
        }

        public string SelectedExerciseLabel { get; set; }

        /// <summary>
        /// IConjointProject and IConjointExerciseInfo each get their own settings dictionary, so a
        /// key written through one interface does not appear through the other.
        /// </summary>
        IDictionary<string, string> IConjointProject.AdditionalSettings { get; } = new Dictionary<string, string>();

        public ISerializeBinaryInfo ResultsProvider { get; private set; }

        public string ExerciseLabel { get; set; }

        public IAttributeTable AttributeInfo { get; set; }

        public bool NoneParameter { get; set; }

        /// <summary>
        /// Each read-only info getter returns null, while the editable counterpart returns a
        /// private instance created empty.
        /// </summary>
        public ConditionalPriceInfo ReadOnlyConditionalPriceInfo => null;

        public ConditionalPriceInfo ConditionalPriceInfo => _conditionalprice;

        private readonly DesignConstraintInfo _designconstraints = BRASATEC.Analysis.Simulation.Conjoint.DesignConstraintInfo.Create();

        public IPricingInfo PricingInfo => _pricinginfo;

        public IHoldoutTaskInfo ReadOnlyHoldoutTaskInfo => null;

        public IHoldoutTaskInfo HoldoutTaskInfo => _holdouttasks;

        public IDesignConstraintInfo ReadOnlyDesignConstraintInfo => null;

        public IDesignConstraintInfo DesignConstraintInfo => _designconstraints;

        private readonly ConditionalPriceInfo _conditionalprice = new ConditionalPriceInfo();

        private readonly PricingInfo _pricinginfo = BRASATEC.Analysis.Simulation.PricingInfo.CreateNew();

        private readonly HoldoutTaskInfo _holdouttasks = new HoldoutTaskInfo();

        public IUtilityRunManager UtilityManager { get; set; }
        /// <summary>
        /// CreateAsync never sets Scenarios, so it stays null until something assigns it.
        /// </summary>
        public IList<IConjointScenario> Scenarios { get; set; }

        IDictionary<string, string> IConjointExerciseInfo.AdditionalSettings { get; } = new Dictionary<string, string>();
    }
}
