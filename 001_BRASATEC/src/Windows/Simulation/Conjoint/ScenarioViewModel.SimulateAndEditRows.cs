/*
 * Runs a conjoint simulation for the scenario on screen and keeps the scenario's per-product
 * settings arrays lined up with its rows of options. SimulateScenarioAsync builds a scenario from
 * the current attribute info and fetches a utility run. It builds optional segmentation and
 * weighting providers from the checked options, records a telemetry event, runs the analysis on a
 * thread-pool thread, then stores the result and builds a report. The row commands change Options
 * and call AddOption or DeleteOption at the same index, so each adjustment, awareness and store
 * array keeps one entry per row. AutoSimulate is stored in the project's additional settings under
 * a key built from the exercise and scenario labels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.SpecializedDictionaries;
using Exception = System.Exception;

namespace BRASATEC.Windows.Simulation.Conjoint;

    /// <summary>
    /// UI display and logic for a defined simulation scenario.
    /// </summary>
    internal partial class ScenarioViewModel : BindableBase
    {
        #region internal methods   

        /// <summary>
        /// Simulate scenario using specified utility run.
        /// </summary>
        internal async Task SimulateScenarioAsync(SimulationRunInfo simulationRunInfo, IProgress<Shared.Progress.Abstractions.ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            // Declared outside the try so the finally block can dispose the provider even when a
            // later step throws; if GetRunAsync itself fails it stays null and the
            // null-conditional dispose does nothing.
            IConjointUtilityProvider utilityProvider = null;

            try
            {
                var scenario = ToScenario(
                    AttributeInfo,
                    saveMapping: false);

                utilityProvider = await Exercise.UtilityManager.GetRunAsync(simulationRunInfo.SelectedUtilityRun, cancellationToken);

                var providerMetaData = await utilityProvider.GetConjointMetaDataAsync(cancellationToken);

                ISegmentationProvider segmentProvider = null;

                // Segmentation is built only when at least one option has IsChecked other than
                // false, so an indeterminate (null) option counts as selected. Its subcategories
                // count only when explicitly true, e.g. "Region" indeterminate with North true and
                // South null maps to {"Region": ["North"]}. ToDictionary throws if two selected
                // options share a name.
                if (SegmentationViewModel.SegmentOptions.Any())
                {
                    if (SegmentationViewModel.SegmentOptions.Any(v => v.IsChecked != false))
                    {
                        var demographicVariableSelections = SegmentationViewModel.SegmentOptions
                            .Where(o => o.IsChecked != false)
                            .ToDictionary(
                                k => k.Name,
                                v => v.SubCategories
                                    .Where(c => c.IsChecked.GetValueOrDefault())
                                    .Select(c => c.Name)
                                    .ToArray());

                        segmentProvider = SegmentationProvider.Create(
                            _demographicProvider,
                            demographicVariableSelections,
                            GlobalApplicationProperties.AppSettings.CurrentCulture,
                            scenario.Settings.SegmentationAnalysisMethod);
                    }
                }

                IRespondentWeightingProvider weightingProvider = null;

                // Single throws unless exactly one weight option is checked; a checked option
                // named "None" means no weighting provider is created.
                if (SegmentationViewModel.WeightOptions is not null && SegmentationViewModel.WeightOptions.Any())
                {
                    if (SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Name is not "None")
                    {
                        weightingProvider = RespondentWeightingProvider.Create(
                            _demographicProvider,
                            SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Name,
                            GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                }

                // Telemetry is gathered only when a telemetry client is configured, so none of the
                // option conversion below runs otherwise.
                if (GlobalApplicationProperties.Telemetry is not null)
                {
                    var analysisMethod = scenario.Settings.SearchSettings.SearchAlgorithm.ToDescription();
                    
                    // Every product's options are converted to option values only to test for
                    // ranges; if any value of any product is a range, the reported method becomes
                    // "Simulation" instead of the search algorithm's description.
                    if (scenario.Options.Select(s => s.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, calculateMeanPriceSensitivityAtThisPoint: true)).ToArray().Any(o => o.Any(v => v.IsRange)))
                    {
                        analysisMethod = "Simulation";
                    }
                    
                    // Booleans are written with the invariant culture so they read "True"/"False"
                    // whatever the UI culture. A null NettedShareVariables list reports false, and
                    // UsingExponent is true for any exponent other than exactly 1.
                    var measurements = new Dictionary<string, string>
                    {
                        ["ProductCount"] = scenario.Options.Length.ToString(),
                        ["AnalysisMethod"] = analysisMethod,
                        ["HasSegmentation"] = (segmentProvider is not null).ToString(CultureInfo.InvariantCulture),
                        ["HasWeighting"] = (weightingProvider is not null).ToString(CultureInfo.InvariantCulture),
                        ["IndividualResults"] = scenario.Settings.SaveIndividualResults.ToString(CultureInfo.InvariantCulture),
                        ["HasNettedShares"] = (scenario.Settings.NettedShareVariables?.Any()).GetValueOrDefault().ToString(CultureInfo.InvariantCulture),
                        ["ReportObjectives"] = string.Join(",", scenario.Settings.ReportObjectives.Select(o => o.ToDescription())),
                        ["UsingMultistore"] = scenario.Settings.ExternalEffectsSettings.UseMultistore.ToString(CultureInfo.InvariantCulture),
                        ["UsingAwareness"] = scenario.Settings.ExternalEffectsSettings.UseProductAwareness.ToString(CultureInfo.InvariantCulture),
                        ["UsingShareAjustments"] = scenario.Settings.ExternalEffectsSettings.UseShareAdjustment.ToString(CultureInfo.InvariantCulture),
                        ["UsingExponent"] = (scenario.Settings.Exponent != 1d).ToString(CultureInfo.InvariantCulture),
                        ["UsingAutoSimulate"] = AutoSimulate.ToString(CultureInfo.InvariantCulture),
                    };
                    
                    GlobalApplicationProperties.Telemetry.TrackEvent("RunSimulationScenario", measurements);
                }

                var scenarioAnalysis = new ScenarioAnalysis();

                // The analysis runs on a thread-pool thread so the UI stays responsive; progress
                // and cancellation pass straight through, and cancellation or errors propagate out
                // of the await.
                var analysis = await Task.Run(async () =>               
                    await scenarioAnalysis.RunAsync(
                        scenario,
                        utilityProvider,
                        scenario.Settings.Exponent,
                        Exercise,
                        segmentProvider,
                        weightingProvider,
                        GlobalApplicationProperties.AppSettings.CurrentCulture,
                        GlobalApplicationProperties.SimulatorConfiguration,
                        progress,
                        cancellationToken));

                // A failed analysis becomes an exception carrying its error message, so
                // SimulationResult keeps its old value and no report is generated; the finally
                // block still runs.
                if(analysis.Success == false)
                {
                    throw new Exception(analysis.ErrorMessage);
                }

                SimulationResult = analysis;

                // One last progress update is sent before report generation, which runs after the
                // awaited analysis returns.
                progress?.Report(new Shared.Progress.Abstractions.ProgressUpdate(1, $"Generating simulation report, please wait..."));

                GenerateReport(scenario, Exercise.AttributeInfo, providerMetaData.UtilityType);
            }
            finally
            {
                // Cleared even when the run fails or is cancelled, so a failed attempt also resets
                // the flag.
                DirtySinceSimulation = false;

                (utilityProvider as IDisposable)?.Dispose();
            }
        }

        #endregion

        #region public

        /// <summary>
        /// The setter and getter must build the same key from the selected exercise label and this
        /// scenario's Label. Changing either label points to a different key, and the getter then
        /// returns its default of false.
        /// </summary>
        public bool AutoSimulate
        {
            set
            {
                var key = $"{_project.SelectedExerciseLabel}.ScenarioViewModel.{Label}.AutoSimulate";

                // Stored as an invariant-culture string so the getter can parse it back regardless
                // of the current culture.
                _project.AdditionalSettings[key] = value.ToString(CultureInfo.InvariantCulture);

                RaisePropertyChanged(nameof(AutoSimulate));
            }
            get => _project.AdditionalSettings.GetValueAsType(key: $"{_project.SelectedExerciseLabel}.ScenarioViewModel.{Label}.AutoSimulate", defaultValue: false);
        }

        #endregion

        #region record

        /// <summary>
        /// Command to process the event 'RecordAdded'.
        /// </summary>
        public EventCommand RecordAddedCommand { get; private set; }
        /// <summary>
        /// Method called when the command command is invoked.
        /// </summary>
        public void RecordAdded(EventToCommandArgs parameter)
        {
            // The new record's grid index is used so each settings array gets its new slot at the
            // same position as the row.
            var idx = (parameter.Arguments as RecordAddedEventArgs).Record.Index;

            AddOption(idx);

            IsDirty = true;
        }

        /// <summary>
        /// Opens a slot at idx in every per-product settings array, with neutral values: multiplier
        /// 1, utility adjustment 0 and target share 0. When MultiplierAdjustments is non-null,
        /// UtilityAdjustments and TargetShares must also be non-null and hold at least idx entries,
        /// or Insert throws.
        /// </summary>
        private void AddOption(int idx)
        {
            if (Settings.ExternalEffectsSettings.MultiplierAdjustments is not null)
            {
                var m1 = Settings.ExternalEffectsSettings.MultiplierAdjustments.ToList();

                m1.Insert(idx, 1d);

                Settings.ExternalEffectsSettings.MultiplierAdjustments = m1.ToArray();

                var u1 = Settings.ExternalEffectsSettings.UtilityAdjustments.ToList();

                u1.Insert(idx, 0d);

                Settings.ExternalEffectsSettings.UtilityAdjustments = u1.ToArray();

                var t1 = Settings.ExternalEffectsSettings.TargetShares.ToList();

                t1.Insert(idx, 0d);

                Settings.ExternalEffectsSettings.TargetShares = t1.ToArray();
            }

            if (Settings.ExternalEffectsSettings.RespondentProductAwareness is not null)
            {
                var newRespondentProductAwareness = new SerializableDictionary<string, bool[]>();

                foreach (var respondentAwareness in Settings.ExternalEffectsSettings.RespondentProductAwareness)
                {
                    // Awareness arrays get a false inserted only when idx falls inside them. They
                    // are then padded with false up to the current number of options. For example,
                    // a 3-entry array with idx 3 and 4 options gets no insert but one padding
                    // false, ending with 4 entries.
                    var newAwareness = respondentAwareness.Value.ToList();

                    if (idx < newAwareness.Count)
                    {
                        newAwareness.Insert(idx, false);
                    }

                    while (newAwareness.Count < Options.Count())
                    {
                        newAwareness.Add(false);
                    }

                    newRespondentProductAwareness.Add(respondentAwareness.Key, newAwareness.ToArray());
                }

                Settings.ExternalEffectsSettings.RespondentProductAwareness = newRespondentProductAwareness;
            }

            // MultiStoreSettings is dereferenced without a null check. An idx at or past the end
            // appends instead of inserting, so shorter arrays grow by one either way.
            if (Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability is not null)
            {
                var storeProductWeighting = Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability.ToList();

                if (idx < storeProductWeighting.Count)
                {
                    storeProductWeighting.Insert(idx, 0);
                }
                else
                {
                    storeProductWeighting.Add(0);
                }

                Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability = storeProductWeighting.ToArray();

                // Each store's availability row is rebuilt and written back into the same
                // StoreAvailability array slot, with the new product unavailable (false) in every
                // store.
                for (var idy = 0; idy < Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability.Length; idy++)
                {
                    var storeItems = Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[idy].ToList();

                    if (idx < storeItems.Count)
                    {
                        storeItems.Insert(idx, false);
                    }
                    else
                    {
                        storeItems.Add(false);
                    }

                    Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[idy] = storeItems.ToArray();
                }
            }
        }

        /// <summary>
        /// Command to insert rows above selected rows.
        /// </summary>
        public BasicCommand InsertRowAboveCommand { get; private set; }
        private bool CanInsertRowAbove(object parameter)
        {
            // IndexOf gives -1 when nothing is selected, which disables the command; any selected
            // row enables it.
            var idx = Options.IndexOf(v => v.Selected);

            return idx >= 0 && idx < Options.Count;
        }
        private void InsertRowAbove(object parameter)
        {
            var idxs = Options.IndicesOf(x => x.Selected);

            if (idxs is null || idxs.Any() == false)
            {
                return;
            }

            // New rows go above the first selected row, one per selected row. For example, with
            // rows 2 and 5 selected, idx is 2 and count is 2, so two copies are inserted at 2 and
            // the old row 2 moves to 4. After the first pass Options[idx] is the previous copy, so
            // later copies come from it.
            var idx = idxs.Min();

            var count = idxs.Count();

            for (var i = 0; i < count; i++)
            {
                var item = Options[idx].EmptyCopy();

                // New rows start unselected so they do not join the current selection or change
                // later index lookups.
                item.Selected = false;

                Options.Insert(idx, item);

                // Called after Options.Insert, so the awareness padding in AddOption already sees
                // the new row count.
                AddOption(idx);
            }

            IsDirty = true;

            SimulationPreCheck();

            RaisePropertyChanged(nameof(Options));
        }

        /// <summary>
        /// Command to insert rows below selected rows.
        /// </summary>
        public BasicCommand InsertRowBelowCommand { get; private set; }
        private bool CanInsertRowBelow(object parameter)
        {
            var idx = Options.IndexOf(v => v.Selected);

            return idx >= 0 && idx < Options.Count;
        }
        private void InsertRowBelow(object parameter)
        {
            var idxs = Options.IndicesOf(x => x.Selected);

            if (idxs is null || idxs.Any() == false)
            {
                return;
            }

            // New rows go just below the last selected row. Options[idx] stays that row because
            // every insert lands after it. For example, with rows 1 and 3 selected, two copies of
            // row 3 end up at 4 and 5.
            var idx = idxs.Max();

            var count = idxs.Count();

            for (var i = 0; i < count; i++)
            {
                var item = Options[idx].EmptyCopy();

                item.Selected = false;

                Options.Insert(idx + 1, item);

                AddOption(idx + 1);
            }

            IsDirty = true;

            SimulationPreCheck();

            RaisePropertyChanged(nameof(Options));
        }

        /// <summary>
        /// Command to delete a row.
        /// </summary>
        public BasicCommand DeleteRowCommand { get; private set; }
        private bool CanDeleteRow(object parameter)
        {
            return Options.Any(v => v.Selected);
        }
        /// <summary>
        /// Handles two callers. From the grid's RecordsDeleting event, the grid removes the records
        /// itself, so only the settings arrays change here and answering No cancels the event. From
        /// anything else, the parameter is a visual element, and this method removes the rows from
        /// Options.
        /// </summary>
        private void DeleteRow(object parameter)
        {
            Window window = null;

            if (parameter is EventToCommandArgs)
            {
                var args = parameter as EventToCommandArgs;

                window = args.CommandParameter as Window;

                (args.Arguments as RecordsDeletingEventArgs).DisplayPromptMessage = false;
            }
            else
            {
                DependencyObject visual = parameter as DependencyObject;

                // Walks up the visual tree to the owning Window so the message box is parented to
                // it; if no Window is found the owner is null.
                while (!(visual is Window) && visual != null)
                {
                    visual = VisualTreeHelper.GetParent(visual);
                }

                window = visual as Window;
            }

            // Descending order means removing a higher index never shifts a lower one still
            // waiting. For example, with rows 1 and 4 selected, row 4 is removed first and then
            // row 1.
            var idxs = Options.IndicesOf(o => o.Selected).OrderByDescending(x => x);

            var message = (idxs.Count() > 1) ? "Are you sure you want to remove these rows?" : "Are you sure you want to remove this row?";

            // Adds a warning when the Willingness to Pay product is among the rows to delete,
            // since DeleteOption resets that index to 0.
            if (idxs.Contains(Settings.WtpSettings.WtpProductIndex))
            {
                message += "\n\nThis will reset the Willingness to Pay product to the product in the first row.";
            }

            if (MessageBox.Show(window,
                    message,
                    SimulatorApp.MessageBoxTitle,
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == System.Windows.MessageBoxResult.No)
            {
                if (parameter is EventToCommandArgs)
                {
                    ((parameter as EventToCommandArgs).Arguments as RecordsDeletingEventArgs).Cancel = true;
                }

                return;
            }

            UIServices.SetBusyState();

            // Held true for the whole delete loop and cleared in the finally block, which then
            // runs one SimulationPreCheck for all deletions.
            _suppressprecheck = true;

            try
            {           
                foreach (var idx in idxs)
                {
                    DeleteOption(idx);
                    
                    if (parameter is not EventToCommandArgs)
                    {
                        Options.RemoveAt(idx);
                    }
                }
            }
            finally
            {
                _suppressprecheck = false;

                IsDirty = true;
                
                SimulationPreCheck();
            }
        }
        /// <summary>
        /// Removes slot idx from every per-product settings array, the reverse of AddOption. An idx
        /// of -1 does nothing. The three adjustment arrays must have an entry at idx, or RemoveAt
        /// throws. Awareness and store arrays are only trimmed when long enough.
        /// </summary>
        private void DeleteOption(int idx)
        {
            if (idx == -1)
            {
                return;
            }

            if (Settings.ExternalEffectsSettings.MultiplierAdjustments is not null)
            {
                var m1 = Settings.ExternalEffectsSettings.MultiplierAdjustments.ToList();

                m1.RemoveAt(idx);

                Settings.ExternalEffectsSettings.MultiplierAdjustments = m1.ToArray();

                var u1 = Settings.ExternalEffectsSettings.UtilityAdjustments.ToList();

                u1.RemoveAt(idx);

                Settings.ExternalEffectsSettings.UtilityAdjustments = u1.ToArray();

                var t1 = Settings.ExternalEffectsSettings.TargetShares.ToList();

                t1.RemoveAt(idx);

                Settings.ExternalEffectsSettings.TargetShares = t1.ToArray();
            }

            if (Settings.ExternalEffectsSettings.RespondentProductAwareness is not null)
            {
                var newRespondentProductAwareness = new SerializableDictionary<string, bool[]>();

                foreach (var respondentAwareness in Settings.ExternalEffectsSettings.RespondentProductAwareness)
                {
                    var newAwareness = respondentAwareness.Value.ToList();

                    if (idx < newAwareness.Count)
                    {
                        newAwareness.RemoveAt(idx);
                    }

                    newRespondentProductAwareness.Add(respondentAwareness.Key, newAwareness.ToArray());
                }

                Settings.ExternalEffectsSettings.RespondentProductAwareness = newRespondentProductAwareness;
            }

            if (Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability is not null)
            {
                var storeProductWeighting = Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability.ToList();

                if (idx < storeProductWeighting.Count)
                {
                    storeProductWeighting.RemoveAt(idx);
                }

                Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability = storeProductWeighting.ToArray();

                for (var idy = 0; idy < Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability.Length; idy++)
                {
                    var storeItems = Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[idy].ToList();

                    if (idx < storeItems.Count)
                    {
                        storeItems.RemoveAt(idx);
                    }

                    Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[idy] = storeItems.ToArray();
                }
            }

            // Keeps the WTP index on the same product. For example, with WtpProductIndex 3,
            // deleting row 1 moves it to 2, deleting row 3 resets it to 0, and deleting row 5
            // leaves it at 3.
            if (idx < Settings.WtpSettings.WtpProductIndex)
            {
                Settings.WtpSettings.WtpProductIndex--;
            }
            else
            {
                if (idx == Settings.WtpSettings.WtpProductIndex)
                {
                    Settings.WtpSettings.WtpProductIndex = 0;
                }
            }
        }

        /// <summary>
        /// Command to move a row up.
        /// </summary>
        public BasicCommand MoveRowUpCommand { get; private set; }
        /// <summary>
        /// Enabled only when the first selected row is below the top row; -1 (no selection) and 0
        /// (top row) both disable it.
        /// </summary>
        private bool CanMoveRowUp(object parameter)
        {
            return Options.IndexOf(v => v.Selected) > 0;
        }
        #endregion
    }
