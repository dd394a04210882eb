/*
 * Runs a scenario simulation and keeps the per-product external-effects arrays index-aligned with
 * the rows of the options grid. The async void entry point wraps the Task overload in a progress
 * view model, turns any failure into a message for the user and refreshes bound state afterwards.
 * The Task overload builds the scenario, gets utilities and optional segmentation and weighting
 * providers, sends telemetry, runs the analysis off the UI thread and builds the report. The row
 * commands change Options and call AddOption or DeleteOption at the same index, so each settings
 * array still lines up with its product row.
 */
using System;
using System.Collections.Generic;
using Infragistics.Windows.Controls;
using Infragistics.Windows.DataPresenter;
using Infragistics.Windows.DataPresenter.Events;
using Prism.Commands;
using Prism.Mvvm;
using System.Threading.Tasks;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Weighting;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Shared.Progress.Abstractions;
using System.Windows;
using System.Linq;
using System.Windows.Media;
using System.Threading;
using Infragistics.Documents.Excel;
using System.IO;
using BRASATEC;
using System.Collections;
using System.Globalization;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Entry point that does not return a Task, so nothing is propagated to the caller and
        /// every failure is handled here. Cancellation returns quietly and leaves earlier results
        /// in place; any other exception clears them and may show a dialog.
        /// </summary>
        private async void SimulateScenarioAsync(SimulationRunInfo simulationRunInfo)
        {
            IsSimulating = true;
            try
            {
                // The progress view model supplies both the progress sink and the cancellation
                // token, and DisposeAsync is called on it when the run ends, throws or is
                // cancelled.
                await using (ProgressVM = new ProgressViewModel())
                {
                    await SimulateScenarioAsync(simulationRunInfo, ProgressVM.Progress, ProgressVM.CancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                SimulationResult = null;
                ResultsWorkbook = null;
                ResultGraphs = null;

                // Without a UserInteraction no dialog appears, and the failure shows only as
                // cleared results.
                if (simulationRunInfo.UserInteraction != null)
                {
                    var message = ex.Message;
                    // Example: label "Base" and message "Bad price" become "In scenario 'Base':
                    // Bad price"; a message that already contains the label is left as it is.
                    if (!message.Contains(Label)) message = "In scenario '" + Label + "': " + message;
                    // Only this exact sentence is extended to name the Design Constraints window;
                    // other messages pass through unchanged.
                    message = message.Replace("Please check the scenario and any alternative-specific rules.", "Please check the scenario and any alternative-specific rules from the Design Constraints window.");
                    simulationRunInfo.UserInteraction.Present(message, "Simulation Error", UserInteractionOption.Ok, UserInteractionIcon.Stop, simulationRunInfo.ParentWindow);
                }
            }
            finally
            {
                // Runs after success, error and cancellation alike, so the flags, the bound
                // properties and the close command always refresh.
                IsSimulating = false;
                RaisePropertyChanged(nameof(ShowErrorsAndWarnings));
                RaisePropertyChanged(nameof(HasResults));
                CloseResultsCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Awaitable overload for callers with their own progress and token; exceptions and
        /// cancellation reach the caller. The utility provider is declared outside the try block so
        /// that the finally block can dispose it.
        /// </summary>
        internal async Task SimulateScenarioAsync(SimulationRunInfo simulationRunInfo, IProgress<ProgressUpdate> progress, CancellationToken cancellationToken)
        {
            IConjointUtilityProvider utilityProvider = null;
            try
            {
                var scenario = ToScenario(AttributeInfo, false);

                // If this throws, utilityProvider stays null and the finally block skips disposal.
                utilityProvider = await Exercise.UtilityManager.GetRunAsync(simulationRunInfo.SelectedUtilityRun, cancellationToken);

                ISegmentationProvider segmentProvider = null;
                if (SegmentationViewModel.SegmentOptions.Any())
                {
                    // IsChecked is a nullable bool, so both checked and indeterminate variables
                    // count as selected here.
                    if (SegmentationViewModel.SegmentOptions.Any(v => v.IsChecked != false))
                    {
                        // Maps each selected variable name to the names of its fully checked
                        // subcategories. A partly checked variable contributes only those
                        // subcategories, and a duplicate name makes ToDictionary throw.
                        var analysisVariables = SegmentationViewModel.SegmentOptions.Where(o => o.IsChecked != false).ToDictionary(k => k.Name, v => v.SubCategories.Where(c => c.IsChecked == true).Select(c => c.Name).ToArray());
                        segmentProvider = SegmentationProvider.Create(_demographicProvider, analysisVariables, GlobalApplicationProperties.AppSettings.CurrentCulture, scenario.Settings.SegmentationAnalysisMethod);
                    }
                }

                IRespondentWeightingProvider weightingProvider = null;
                if (SegmentationViewModel.WeightOptions != null && SegmentationViewModel.WeightOptions.Any())
                {
                    // Single requires exactly one checked weight option; none or several throw.
                    // The label "None" means no weighting provider is created.
                    if (SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Label != "None")
                    {
                        weightingProvider = RespondentWeightingProvider.Create(_demographicProvider, SegmentationViewModel.WeightOptions.Single(v => v.IsChecked).Label, GlobalApplicationProperties.AppSettings.CurrentCulture);
                    }
                }

                // Telemetry is sent only when a sink is configured. Flags are written with the
                // invariant culture, giving "True" or "False".
                if (GlobalApplicationProperties.Telemetry != null)
                {
                    var analysisMethod = scenario.Settings.SearchSettings.SearchAlgorithm.ToDescription();
                    // If any option value of any product is a range, the reported method becomes
                    // "Simulation" instead of the search algorithm's description.
                    if (scenario.Options.Select(s => s.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, blankisna: true)).ToArray().Any(o => o.Any(v => v.IsRange)))
                    {
                        analysisMethod = "Simulation";
                    }

                    // UsingExponent compares exactly with 1.0, so an exponent of 1.5 gives "True"
                    // and 1.0 gives "False".
                    var telemetry = new Dictionary<string, string>
                    {
                        { "ProductCount", scenario.Options.Length.ToString() },
                        { "AnalysisMethod", analysisMethod},
                        { "HasSegmentation", (segmentProvider != null).ToString(CultureInfo.InvariantCulture) },
                        { "HasWeighting", (weightingProvider != null).ToString(CultureInfo.InvariantCulture) },
                        { "IndividualResults", scenario.Settings.SaveIndividualResults.ToString(CultureInfo.InvariantCulture) },
                        { "HasNettedShares", (scenario.Settings.NettedShareVariables?.Any() == true).ToString(CultureInfo.InvariantCulture) },
                        { "ReportObjectives", string.Join(",", scenario.Settings.ReportObjectives.Select(o => o.ToDescription())) },
                        { "UsingMultistore", scenario.Settings.ExternalEffectsSettings.UseMultistore.ToString(CultureInfo.InvariantCulture) },
                        { "UsingAwareness", scenario.Settings.ExternalEffectsSettings.UseProductAwareness.ToString(CultureInfo.InvariantCulture) },
                        { "UsingShareAjustments", scenario.Settings.ExternalEffectsSettings.UseShareAdjustment.ToString(CultureInfo.InvariantCulture) },
                        { "UsingExponent", (scenario.Settings.Exponent != 1.0).ToString(CultureInfo.InvariantCulture) },
                        { "UsingAutoSimulate", AutoSimulate.ToString(CultureInfo.InvariantCulture) }
                    };
                    GlobalApplicationProperties.Telemetry.TrackEvent("RunSimulationScenario", telemetry, null);
                }

                // Task.Run moves the analysis to the thread pool so the UI thread stays
                // responsive; the same token allows it to be cancelled.
                var result = await Task.Run(async () => await ScenarioAnalysis.RunAsync(scenario,
                                                                                                utilityProvider,
                                                                                                scenario.Settings.Exponent,
                                                                                                Exercise,
                                                                                                segmentProvider,
                                                                                                weightingProvider,
                                                                                                GlobalApplicationProperties.AppSettings.CurrentCulture,
                                                                                                GlobalApplicationProperties.SimulatorConfiguration,
                                                                                                progress,
                                                                                                cancellationToken));
                // A failed result becomes an exception, so the async void caller shows
                // ErrorMessage and clears any earlier results.
                if (!result.Success)
                {
                    throw new Exception(result.ErrorMessage);
                }
                // The result is stored before the report is built, so a failure in GenerateReport
                // still leaves SimulationResult set.
                SimulationResult = result;

                progress?.Report(new ProgressUpdate(1, "Generating simulation report, please wait...", null));
                GenerateReport(scenario, Exercise.AttributeInfo, utilityProvider.UtilityType);
            }
            finally
            {
                // Cleared even after failure or cancellation.
                DirtySinceSimulation = false;

                //This try-finally was added to ensure the utility provider is properly disposed without attempting to wrap the entire method.
                if (utilityProvider is IDisposable disposable)
                {
                    // Reached only when a provider was obtained and implements IDisposable; a null
                    // provider fails the pattern match.
                    disposable.Dispose();
                }
            }
        }

        /// <summary>
        /// Stored as a string in the project's AdditionalSettings, keyed by exercise and scenario
        /// label. Example: exercise "E1" and label "S1" give
        /// "E1.ScenarioViewModel.S1.AutoSimulate". A missing key reads as false, and a new label or
        /// exercise reads a different key.
        /// </summary>
        public bool AutoSimulate
        {
            get => _project.AdditionalSettings.GetValueAsType<bool>($"{_project.SelectedExerciseLabel}.ScenarioViewModel.{Label}.AutoSimulate", false);
            set
            {
                // Written with the invariant culture, and the change notification is raised even
                // when the value is unchanged.
                _project.AdditionalSettings[$"{_project.SelectedExerciseLabel}.ScenarioViewModel.{Label}.AutoSimulate"] = value.ToString(CultureInfo.InvariantCulture);
                RaisePropertyChanged(nameof(AutoSimulate));
            }
        }

        public EventCommand RecordAddedCommand { get; private set; }
        public void RecordAdded(EventToCommandArgs parameter)
        {

            // The grid has already inserted the record, so only the settings arrays need to be
            // shifted to match its index.
            var idx = (parameter.Arguments as RecordAddedEventArgs).Record.Index; //new record was inserted at this index
            AddOption(idx);
            IsDirty = true;
        }

        /// <summary>
        /// Inserts a neutral entry at idx into each per-product external-effects array, so existing
        /// entries stay with their rows after a row is inserted at idx. UtilityAdjustments and
        /// TargetShares are handled only inside the MultiplierAdjustments null check.
        /// </summary>
        private void AddOption(int idx)
        {
            if (Settings.ExternalEffectsSettings.MultiplierAdjustments != null)
            {
                var recordCount = Settings.ExternalEffectsSettings.MultiplierAdjustments.Length;

                // Each adjustment array is padded with neutral values up to idx and then gets a
                // neutral entry inserted at idx: multiplier 1, utility adjustment 0, target share
                // 0. The entries from idx on, None's last, move down one place with their rows.
                // Example: with length 3 and idx 5, values are appended at 3 and 4 and inserted
                // at 5; with idx 1, the entries at 1 and 2 move to 2 and 3.
                while (idx > recordCount)
                {
                    Settings.ExternalEffectsSettings.MultiplierAdjustments = AddToArray(Settings.ExternalEffectsSettings.MultiplierAdjustments, recordCount, 1);
                    recordCount++;
                }
                Settings.ExternalEffectsSettings.MultiplierAdjustments = AddToArray(Settings.ExternalEffectsSettings.MultiplierAdjustments, idx, 1);
                // Each array is padded against its own length, because the three arrays can differ
                // in length.
                recordCount = Settings.ExternalEffectsSettings.UtilityAdjustments.Length;
                while (idx > recordCount)
                {
                    Settings.ExternalEffectsSettings.UtilityAdjustments = AddToArray(Settings.ExternalEffectsSettings.UtilityAdjustments, recordCount, 0);
                    recordCount++;
                }
                Settings.ExternalEffectsSettings.UtilityAdjustments = AddToArray(Settings.ExternalEffectsSettings.UtilityAdjustments, idx, 0);
                recordCount = Settings.ExternalEffectsSettings.TargetShares.Length;
                while (idx > recordCount)
                {
                    Settings.ExternalEffectsSettings.TargetShares = AddToArray(Settings.ExternalEffectsSettings.TargetShares, recordCount, 0);
                    recordCount++;
                }
                Settings.ExternalEffectsSettings.TargetShares = AddToArray(Settings.ExternalEffectsSettings.TargetShares, idx, 0);
            }
            if (Settings.ExternalEffectsSettings.RespondentProductAwareness is not null)
            {
                // A new dictionary replaces the old one; the keys are kept and each respondent's
                // array is rebuilt.
                var newAwareness = new SerializableDictionary<string, bool[]>();
                foreach (var awareness in Settings.ExternalEffectsSettings.RespondentProductAwareness as Dictionary<string, bool[]>)
                {
                    var awarenessArray = awareness.Value.ToList();
                    // Awareness, like the adjustment arrays, gets a false inserted at idx so
                    // that later products shift down one place. It is then padded with false up to
                    // Options.Count. This assumes the new row is already in Options.
                    if (idx < awarenessArray.Count())
                    {
                        awarenessArray.Insert(idx, false);
                    }
                    // Example: with length 3, idx 1 and 5 options, the false inserted at 1 gives
                    // length 4, and one more false is appended.
                    while (awarenessArray.Count() < Options.Count())
                    {
                        awarenessArray.Add(false);
                    }
                    newAwareness.Add(awareness.Key, awarenessArray.ToArray());
                }
                Settings.ExternalEffectsSettings.RespondentProductAwareness = newAwareness;
            }

            if (Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability != null)
            {
                var newMarginalProductAvailability = Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability.ToList();
                // When idx is at or past the end, a single 0 is appended. Example: with length 2
                // and idx 4, the new entry lands at 2.
                if (idx < newMarginalProductAvailability.Count())
                {
                    newMarginalProductAvailability.Insert(idx, 0f);
                }
                else
                {
                    newMarginalProductAvailability.Add(0f);
                }
                Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability = newMarginalProductAvailability.ToArray();

                // Each store's availability row gets the same treatment with false.
                // StoreAvailability is indexed without a null check of its own.
                for (int i = 0; i < Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability.Length; i++)
                {
                    var newStoreAvailability = Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[i].ToList();
                    if (idx < newStoreAvailability.Count())
                    {
                        newStoreAvailability.Insert(idx, false);
                    }
                    else
                    {
                        newStoreAvailability.Add(false);
                    }
                    Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[i] = newStoreAvailability.ToArray();
                }
            }
        }

        /// <summary>
        /// Copies the array into a list, inserts the value and returns a new array, leaving the
        /// input untouched. idx must lie between 0 and arr.Length, which the padding loops in
        /// AddOption ensure. An out-of-range index or a null array raises an exception that is
        /// wrapped, with the original kept as the inner exception.
        /// </summary>
        private double[] AddToArray(double[] arr, int idx, double value)
        {
            try
            {
                List<double> list = arr.ToList();
                list.Insert(idx, value);
                return list.ToArray();
            }
            catch (Exception ex)
            {
                throw new Exception("Insert to List by Index failed.  See Inner Exception for Stack Trace and system message.", ex);
            }
        }

        public DelegateCommand InsertRowAboveCommand { get; private set; }
        /// <summary>
        /// Enabled when IndexOf finds a selected option.
        /// </summary>
        private bool CanInsertRowAbove()
        {
            var idx = Options.IndexOf(v => v.Selected);
            return idx >= 0 && idx < Options.Count;
        }
        private void InsertRowAbove()
        {
            // Inserts as many blank rows as there are selected rows, all at the topmost selected
            // index, forming one block above it.
            var idxs = Options.IndicesOf(x => x.Selected);
            if (idxs == null || !idxs.Any())
            {
                return;
            }
            var start = idxs.Min();
            var records = idxs.Count();
            for (var i = 0; i < records; i++)
            {
                // Each insert pushes the earlier blank down, so later copies come from a blank
                // row. Example: with rows 2 and 5 selected, blanks land at 2 and 3, and old rows 2
                // and 5 move to 4 and 7.
                var record = Options[start].EmptyCopy();
                // Cleared so the new rows do not count as selected for later commands.
                record.Selected = false;
                Options.Insert(start, record);
                // Called after Options.Insert, because the awareness padding in AddOption reads
                // Options.Count.
                AddOption(start);
            }
            IsDirty = true;
            SimulationPreCheck();
            RaisePropertyChanged(nameof(Options));
        }

        public DelegateCommand InsertRowBelowCommand { get; private set; }
        private bool CanInsertRowBelow()
        {
            var idx = Options.IndexOf(v => v.Selected);
            return idx >= 0 && idx < Options.Count;
        }
        private void InsertRowBelow()
        {
            var idxs = Options.IndicesOf(x => x.Selected);
            if (idxs == null || !idxs.Any())
            {
                return;
            }

            // Inserts below the bottommost selected row. Inserts happen after that row, so it
            // stays the copy source each time. Example: with rows 1 and 3 selected, blanks land at
            // 4 and 5.
            var start = idxs.Max();
            var records = idxs.Count();
            for (var i = 0; i < records; i++)
            {
                var record = Options[start].EmptyCopy();
                record.Selected = false;
                Options.Insert(start + 1, record);
                AddOption(start + 1);
            }
            IsDirty = true;
            SimulationPreCheck();
            RaisePropertyChanged(nameof(Options));
        }
        public DelegateCommand<object> DeleteRowCommand { get; private set; }
        private bool CanDeleteRow(object o)
        {
            return Options.Any(v => v.Selected);
        }

        /// <summary>
        /// Handles two callers. A grid delete event arrives as EventToCommandArgs: the grid removes
        /// the records itself and its own prompt is suppressed. Any other parameter is treated as a
        /// UI element used to find the owner window, and the rows are removed from Options here.
        /// </summary>
        private void DeleteRow(object parameter)
        {
            Window owner = null;
            if (parameter is EventToCommandArgs args)
            {
                owner = args.CommandParameter as Window;
                (args.Arguments as RecordsDeletingEventArgs).DisplayPromptMessage = false;
            }
            else
            {
                // Walks up the visual tree until it reaches a Window or runs out of parents; a
                // parameter that is not a DependencyObject leaves owner null.
                DependencyObject element = parameter as DependencyObject;
                while (!(element is Window) && (element != null))
                {
                    element = VisualTreeHelper.GetParent(element);
                }
                owner = element as Window;
            }

            // Example: with rows 1 and 3 selected, removing 3 first leaves row 1 at its place,
            // whereas removing 1 first would shift old row 3 to index 2.
            var indices = Options.IndicesOf(o => o.Selected).OrderByDescending(x => x); //need to go backwards for removal to work

            var message = "Are you sure you want to remove this row?";
            if (indices.Count() > 1)
            {
                message = "Are you sure you want to remove these rows?";
            }
            // Only the prompt text changes here; no index is reset in this method.
            if (indices.Contains(Settings.WtpSettings.WtpProductIndex))
            {
                message += "\n\nThis will reset the Willingness to Pay product to the product in the first row.";
            }
            if (MessageBox.Show(owner, message, SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                // Answering No cancels the grid's own deletion, so its records stay.
                if (parameter is EventToCommandArgs)
                {
                    ((parameter as EventToCommandArgs).Arguments as RecordsDeletingEventArgs).Cancel = true;
                }
                return;
            }

            UIServices.SetBusyState();
            // Set for the whole removal loop. The finally block restores it, marks the scenario
            // dirty and runs SimulationPreCheck once, even if DeleteOption throws.
            _suppressprecheck = true;
            try
            {
                foreach (var idx in indices)
                {
                    DeleteOption(idx);
                    if (!(parameter is EventToCommandArgs))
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
    }
}
