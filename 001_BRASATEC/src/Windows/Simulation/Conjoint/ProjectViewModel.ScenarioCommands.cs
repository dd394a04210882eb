/*
 * Implements the scenario commands and exercise dialogs of the project view model: duplicating,
 * closing, renaming and simulating scenarios, and editing attribute, pricing, conditional pricing
 * and prohibition data of the current Exercise. The dialog handlers share one sequence. They
 * derive edit or read-only flags from PermissionsManager, show a window through
 * WindowViewLoadService, and, if the dialog view model reports IsDirty, write its data back into
 * Exercise, mark the project and every scenario dirty, and raise a change for Scenarios.
 * Simulation runs call each scenario's SimulateScenarioCommand with one shared SimulationRunInfo,
 * whose error aggregator is cleared first and reported once at the end. The chosen utility run is
 * stored per exercise label in _selectedUtilityRuns and pushed to the exercise fetched from
 * _project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.DockManager;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Shared.UniqueLabelManager;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        #region Properties

        /// <summary>
        /// Requires SelectedScenario to be set, because Clone is called on it directly. The clone
        /// is wired with the same handlers other scenarios need: its dirtiness feeds the project
        /// flag, and its simulating state refreshes AnyScenarioRunning.
        /// </summary>
        private void DuplicateScenario(object parameter)
        {
            UIServices.SetBusyState();
            ScenarioViewModel scenario = this.SelectedScenario.Clone();
            // The OR means this handler can only raise the project's IsDirty, never clear it when
            // the clone becomes clean again.
            scenario.IsDirtyChanged += (sender, e) => { this.IsDirty = this.IsDirty || scenario.IsDirty; };
            scenario.IsSimulatingChanged += (sender, args) => { this.RaisePropertyChanged("AnyScenarioRunning"); };
            var labelManager = new UniqueLabelManager(false, false);

            if (this.Scenarios.Count > 0)
            {
                // Every existing label, including the source scenario's, is registered before
                // Uniqueify is asked for a label derived from the source's label.
                labelManager.AddRange(this.Scenarios.Select(s => s.Label), true);
            }

            scenario.Label = labelManager.Uniqueify(this.SelectedScenario.Label, true);
            // The clone is added and selected before IsDirty is set, so listeners see the new
            // scenario already current when the dirty change arrives.
            this.Scenarios.Add(scenario);
            this.SelectedScenario = scenario;
            this.IsDirty = true;
            RaisePropertyChanged("Scenarios");
            RaisePropertyChanged("SelectedScenario");
        }

        public BasicCommand DeleteScenarioCommand { get; private set; }

        /// <summary>
        /// Nothing here removes an item from Scenarios; the only closing step is the dock manager's
        /// close-active-document command. Afterwards the selection is cleared if the collection is
        /// empty. IsDirty is set and notifications are raised even when the parameter is not a
        /// DockManagerSelectedTabNameInfo.
        /// </summary>
        private void DeleteScenario(object parameter)
        {
            // If we have a selected document, activate it to get the focus on it.
            var selectedInfo = parameter as DockManagerSelectedTabNameInfo;
            if (selectedInfo != null)
            {
                // Panes are matched by exact, case-sensitive equality between the header text and
                // TabName, and only the first match is activated. If none matches,
                // CloseActiveDocument still runs and closes whichever pane is already active.
                var documentContentPaneList = selectedInfo.DockManager.GetPanes(PaneNavigationOrder.VisibleOrder).ToList();
                foreach (ContentPane cp in documentContentPaneList)
                {
                    if (((HeaderedContentControl)cp).Header.ToString() == selectedInfo.TabName)
                    {
                        cp.Activate();
                        break;
                    }
                }
                DockManagerCommands.CloseActiveDocument.Execute(null, selectedInfo.DockManager);
            }

            this.IsDirty = true;
            if (!this.Scenarios.Any())
            {
                this.SelectedScenario = null;
            }

            RaisePropertyChanged("Scenarios");
            this.RaisePropertyChanged("SelectedScenario");
            this.RaisePropertyChanged("HasScenarios");
        }

        public BasicCommand RenameScenarioCommand { get; private set; }

        private void RenameScenario(object parameter)
        {
            // Only switches the selected scenario into label-edit mode; SelectedScenario must not
            // be null.
            this.SelectedScenario.IsEditingLabel = true;
        }

        public ScenarioViewModel SelectedScenario
        {
            get { return _selectedscenario; }
            set
            {
                // Notifications and the reset below happen only on a real change; assigning the
                // current scenario again does nothing.
                if (value != _selectedscenario)
                {
                    _selectedscenario = value;
                    this.RaisePropertyChanged("SelectedScenario");
                    this.RaisePropertyChanged("HasScenarios");
                    if (_selectedscenario != null)
                    {
                        // Selecting a scenario clears its SimulationJustFinished flag.
                        _selectedscenario.SimulationJustFinished = false;
                    }
                }
            }
        }

        /// <summary>
        /// Null-safe, unlike AnyScenarioRunning, which assumes Scenarios is set.
        /// </summary>
        public bool HasScenarios => this.Scenarios != null && this.Scenarios.Any();

        public BasicCommand SimulateAllCommand { get; private set; }

        /// <summary>
        /// The parameter must be a SimulationRunInfo whose UserInteraction is an
        /// ErrorAggregatorUserInteraction. With any other type the as-cast yields null and the
        /// ClearErrors call throws.
        /// </summary>
        private void SimulateAll(object parameter)
        {
            if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
            {
                throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");
            }

            var info = (ScenarioViewModel.SimulationRunInfo)parameter;
            var userInteraction = info.UserInteraction as ErrorAggregatorUserInteraction;
            // Clearing first means the report at the end holds only errors from this batch.
            userInteraction.ClearErrors();

            foreach (var scenario in this.Scenarios)
            {
                // Scenarios whose command refuses the shared info are skipped silently. All others
                // run in collection order, and their errors gather in the shared aggregator.
                if (scenario.SimulateScenarioCommand.CanExecute(info))
                {
                    scenario.SimulateScenarioCommand.Execute(info);
                }
            }

            if (userInteraction.Errors.Any())
            {
                // Errors are shown once for the whole batch rather than once per scenario.
                userInteraction.ReportErrors(info.ParentWindow, SimulatorApp.MessageBoxTitle);
            }
        }

        public BasicCommand SimulateSomeCommand { get; private set; }

        /// <summary>
        /// Same preconditions as SimulateAll. The selection window is seeded with the previous
        /// choice held in _selectedScenarios, so the user's picks carry over between calls.
        /// </summary>
        private void SimulateSome(object parameter)
        {
            if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
            {
                throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");
            }

            var info = (ScenarioViewModel.SimulationRunInfo)parameter;
            var userInteraction = info.UserInteraction as ErrorAggregatorUserInteraction;
            userInteraction.ClearErrors();

            var selectScenarioManager = SelectScenariosViewModel.Create(this, _selectedScenarios);
            WindowViewLoadService.ShowWindow(selectScenarioManager, true, info.ParentWindow);

            // If the window closes without PerformSimulation, the earlier selection is kept and
            // nothing runs, though the aggregator has already been cleared.
            if (selectScenarioManager.PerformSimulation)
            {
                _selectedScenarios = selectScenarioManager.SelectedScenarios;
                foreach (var scenario in this.Scenarios)
                {
                    // The selection is looked up by scenario label. For example, a map of A true
                    // and B false runs only A, and then only if its command can execute.
                    if (_selectedScenarios[scenario.Label])
                    {
                        if (scenario.SimulateScenarioCommand.CanExecute(info))
                        {
                            scenario.SimulateScenarioCommand.Execute(info);
                        }
                    }
                }

                if (userInteraction.Errors.Any())
                {
                    userInteraction.ReportErrors(info.ParentWindow, SimulatorApp.MessageBoxTitle);
                }
            }
        }

        public bool AnyScenarioRunning
        {
            get
            {
                if (!this.Scenarios.Any())
                {
                    return false;
                }
                // DuplicateScenario raises a change for this property whenever a clone's
                // simulating state changes.
                return this.Scenarios.Any(v => v.IsSimulating);
            }
        }

        public ObservableCollection<string> UtilityRunLabels
        {
            get
            {
                if (this.Exercise == null || Exercise.UtilityManager == null)
                {
                    return null;
                }

                // Builds a new collection on every read. It is null when there is no exercise or
                // utility manager.
                return new ObservableCollection<string>(Exercise.UtilityManager.RunLabels);
            }
        }

        public string SelectedUtilityRun
        {
            get
            {
                if (this.Exercise == null) { return null; }

                // The chosen run is remembered per exercise label, so switching exercises shows
                // that exercise's own choice, or null if none was made.
                if (_selectedUtilityRuns.ContainsKey(this.SelectedExerciseLabel))
                {
                    return _selectedUtilityRuns[this.SelectedExerciseLabel];
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // Null values and the no-exercise case are ignored, yet the change notification
                // below is still raised.
                if (value != null && this.Exercise != null)
                {
                    // Stores the value only when this exercise has no entry yet or the entry
                    // differs, so re-assigning the same run does not mark the project dirty.
                    if (!_selectedUtilityRuns.ContainsKey(this.SelectedExerciseLabel) || value != _selectedUtilityRuns[this.SelectedExerciseLabel])
                    {
                        this.IsDirty = true;
                        _selectedUtilityRuns[this.SelectedExerciseLabel] = value;

                        // Blocks on the asynchronous fetch; GetAwaiter().GetResult() rethrows the
                        // task's own exception rather than an AggregateException. The run is then
                        // set on that exercise's utility manager as well as in the local map.
                        var exercise = this._project.GetExerciseAsync(this.SelectedExerciseLabel, CancellationToken.None).GetAwaiter().GetResult();
                        exercise.UtilityManager.SelectedUtilityRun = value;
                    }
                }

                // Raised on every set, including ignored or unchanged values.
                RaisePropertyChanged(nameof(this.SelectedUtilityRun));
            }
        }

        public IAttributeTable AttributeInfo
        {
            get
            {
                // Reads through to the current exercise; null when no exercise is loaded.
                if (this.Exercise == null) { return null; }

                return this.Exercise.AttributeInfo;
            }
        }

        public BasicCommand ShowAttributeInfoCommand { get; private set; }
        /// <summary>
        /// The edit flags start fully permissive. With a permissions manager, all editing is turned
        /// off only in client mode and only when the AttributeInfo permission is enabled and not
        /// overridden. A manager that is not a SimulatorPermissionsManager counts as client mode.
        /// Without a manager, externally sourced projects may edit only through the
        /// without-modifier path.
        /// </summary>
        private void ShowAttributeInfo(object parameter)
        {
            try
            {
                var canEdit = true;
                var canEditModifier = true;
                var canEditWithoutModifier = true;

                if (this.PermissionsManager != null)
                {
                    var isClientMode = true;
                    if (PermissionsManager is SimulatorPermissionsManager permissionsMgr)
                    {
                        isClientMode = permissionsMgr.IsClientMode;
                    }

                    if (isClientMode && PermissionsManager[SimulatorPermission.AttributeInfo].IsEnabled && !PermissionsManager[SimulatorPermission.AttributeInfo].OverridePermissions)
                    {
                        canEdit = false;
                        canEditModifier = false;
                        canEditWithoutModifier = false;
                    }
                }
                else if (this.ProjectDataSource == ProjectDataSource.ExternalApplication)
                {
                    canEdit = false;
                    canEditModifier = false;
                    canEditWithoutModifier = true;
                }

                var viewModel = AttributeInfoViewModel.Create(this.Exercise.AttributeInfo, canEdit, canEditModifier, canEditWithoutModifier);
                // The parameter is cast to Window inside the try, so a wrong type surfaces through
                // the error prompt below.
                WindowViewLoadService.ShowWindow(viewModel, true, (Window)parameter, Project.AdditionalSettings, this.SelectedExerciseLabel, this.SelectedUtilityRun);
                // Old labels and old price indices must be captured before FromViewModel writes
                // back, because afterwards AttributeInfo already holds the new values. The
                // comparison assumes viewModel.Attributes lines up index by index with
                // AttributeInfo.
                if (viewModel.IsDirty)
                {
                    // Update labels in scenarios if we changed any.
                    Dictionary<string, string> changes = new Dictionary<string, string>();
                    for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
                    {
                        string oldLabel = this.Exercise.AttributeInfo[i].Label;
                        if (oldLabel != viewModel.Attributes[i].AttributeLabel)
                        {
                            // For example, renaming attribute 2 from Brand to Maker records Brand
                            // mapped to Maker, which FixupAttributeLabels later applies to every
                            // scenario. Two attributes with the same old label would make Add
                            // throw, and the catch below reports it.
                            changes.Add(oldLabel, viewModel.Attributes[i].AttributeLabel);
                        }
                    }

                    List<int> oldPrice = new List<int>();
                    for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
                    {
                        if (this.Exercise.AttributeInfo[i].IsPrice)
                        {
                            oldPrice.Add(i);
                        }
                    }

                    viewModel.FromViewModel(this.Exercise.AttributeInfo);

                    if (changes.Any())
                    {
                        foreach (var scenario in this.Scenarios)
                        {
                            scenario.FixupAttributeLabels(changes);
                        }
                    }

                    // Handle the price attributes if we need to.  If we added price attributes, then we need to offer to change CE.
                    var priceAdded = new List<int>();
                    // Newly added price attributes are indices that are price now but not before.
                    // For example, old price indices {1} and new ones {1, 3} give {3}.
                    for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
                    {
                        if (this.Exercise.AttributeInfo[i].IsPrice && !oldPrice.Contains(i))
                        {
                            priceAdded.Add(i);
                        }
                    }

                    // Asks only when scenarios exist, since the change is applied to scenario RFC
                    // settings.
                    if (priceAdded.Any() && this.Scenarios.Any())
                    {
                        var attrNames = string.Join("\n", priceAdded.Select(a => this.Exercise.AttributeInfo[a].Label));
                        var message = $"The following attributes have been selected as price attributes:\n\n{attrNames}\n\nIt is recommended that when simulating using Randomized First Choice, price attributes should not use correlated error.  Would you like to turn off correlated error for these attributes?";
                        // Without _userInteraction the result is null, not Yes, so correlated
                        // error is left unchanged.
                        var result = _userInteraction?.Present(message, "Price Attributes", UserInteractionOption.YesNo,
                            UserInteractionIcon.Question);
                        if (result == UserInteractionResult.Yes)
                        {
                            // Turn off correlated error for attributes that are now price attributes.
                            foreach (var scenario in this.Scenarios)
                            {
                                // A null list is replaced by an explicit list of every index
                                // except the old and new price attributes. For example, five
                                // attributes with old {1} and added {3} give {0, 2, 4}.
                                if (scenario.Settings.RFCSettings.AttributesUsingCorrelatedError == null)
                                {
                                    var correlated = Enumerable.Range(0, this.Exercise.AttributeInfo.Count).Except(oldPrice).Except(priceAdded).ToArray();
                                    scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = correlated;
                                }
                                else
                                {
                                    // An existing list loses only the newly added price indices.
                                    // For example, {0, 1, 3, 4} becomes {0, 1, 4}.
                                    var correlated = scenario.Settings.RFCSettings.AttributesUsingCorrelatedError.Except(priceAdded).ToArray();
                                    scenario.Settings.RFCSettings.AttributesUsingCorrelatedError = correlated;
                                }

                                scenario.IsDirty |= viewModel.IsDirty;
                            }
                        }
                    }

                    // viewModel.IsDirty is true inside this branch, so the project and every
                    // scenario become dirty. The OR never clears an existing flag.
                    this.IsDirty |= viewModel.IsDirty;

                    foreach (var scenario in this.Scenarios)
                    {
                        scenario.IsDirty |= viewModel.IsDirty;
                    }

                    this.RaisePropertyChanged(nameof(this.Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.OK, UserInteractionIcon.Error);
            }
        }

        public DelegateCommand<Window> ShowConditionalPricingInfoCommand { get; private set; }

        public DelegateCommand<Window> ShowPricingInfoCommand { get; private set; }
        /// <summary>
        /// Read-only only in client mode when the ConditionalPrice permission is enabled and not
        /// overridden. Otherwise the dialog is editable, including when there is no permissions
        /// manager.
        /// </summary>
        private void ShowConditionalPricingInfo(Window window)
        {
            try
            {
                var isReadOnly = false;
                if (this.PermissionsManager != null)
                {
                    var isClientMode = true;
                    if (PermissionsManager is SimulatorPermissionsManager permissionsMgr)
                    {
                        isClientMode = permissionsMgr.IsClientMode;
                    }

                    if (isClientMode)
                    {
                        isReadOnly = PermissionsManager[SimulatorPermission.ConditionalPrice].IsEnabled && !PermissionsManager[SimulatorPermission.ConditionalPrice].OverridePermissions;
                    }
                }

                var viewModel = ConditionalPricingViewModel.Create(this.Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, isReadOnly);
                WindowViewLoadService.ShowWindow(viewModel, true, window);
                if (viewModel.IsDirty)
                {
                    // Both the read-only and the editable conditional price data of the exercise
                    // are passed to the write-back.
                    viewModel.ToModel(this.Exercise.ReadOnlyConditionalPriceInfo, this.Exercise.ConditionalPriceInfo);

                    this.IsDirty |= viewModel.IsDirty;

                    foreach (var scenario in this.Scenarios)
                    {
                        scenario.IsDirty |= viewModel.IsDirty;
                    }

                    this.RaisePropertyChanged(nameof(this.Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.OK, UserInteractionIcon.Error);
            }
        }
        /// <summary>
        /// Pricing needs at least one price attribute, so all attributes are scanned first.
        /// </summary>
        private void ShowPricingInfo(Window window)
        {
            try
            {
                var hasPrice = false;
                for (int i = 0; i < this.Exercise.AttributeInfo.Count; i++)
                {
                    hasPrice |= this.Exercise.AttributeInfo[i].IsPrice;
                }

                if (!hasPrice)
                {
                    var message = "Currently there are no attributes designated as price attributes, which are needed for configuring revenues.  Would you like to open the Attribute Information window to select price attributes?";
                    var result = _userInteraction?.Present(message, "Costs & Revenues", UserInteractionOption.YesNo,
                        UserInteractionIcon.Question);
                    // On Yes the attribute dialog opens and the pricing dialog is skipped for this
                    // call. On No, or with no _userInteraction, the pricing dialog still opens
                    // without price attributes.
                    if (result == UserInteractionResult.Yes)
                    {
                        this.ShowAttributeInfo(window);
                        return;
                    }
                }

                var isReadOnly = false;
                if (this.PermissionsManager != null)
                {
                    var isClientMode = true;
                    if (PermissionsManager is SimulatorPermissionsManager permissionsMgr)
                    {
                        isClientMode = permissionsMgr.IsClientMode;
                    }

                    if (isClientMode)
                    {
                        isReadOnly = PermissionsManager[SimulatorPermission.PricingInfo].IsEnabled && !PermissionsManager[SimulatorPermission.PricingInfo].OverridePermissions;
                    }
                }

                var viewModel = PricingInfoViewModel.Create(this.Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, isReadOnly);
                WindowViewLoadService.ShowWindow(viewModel, true, window, Project.AdditionalSettings, this.SelectedExerciseLabel);
                if (viewModel.IsDirty)
                {
                    // A fresh model is built from the dialog and copied into the exercise's
                    // existing PricingInfo object, which other holders of that object therefore
                    // also see.
                    PricingInfo.CopyInfo(viewModel.ToModel(), this.Exercise.PricingInfo);

                    this.IsDirty |= viewModel.IsDirty;

                    foreach (var scenario in this.Scenarios)
                    {
                        scenario.IsDirty |= viewModel.IsDirty;
                    }

                    this.RaisePropertyChanged(nameof(this.Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.OK, UserInteractionIcon.Error);
            }
        }

        public BasicCommand ShowProhibitionInfoCommand { get; private set; }
        /// <summary>
        /// Same permission rule and write-back sequence as the pricing dialogs, applied to the
        /// exercise's DesignConstraintInfo under the Prohibitions permission.
        /// </summary>
        private void ShowProhibitionInfo(object parameter)
        {
            try
            {
                var isReadOnly = false;
                if (this.PermissionsManager != null)
                {
                    var isClientMode = true;
                    if (PermissionsManager is SimulatorPermissionsManager permissionsMgr)
                    {
                        isClientMode = permissionsMgr.IsClientMode;
                    }

                    if (isClientMode)
                    {
                        isReadOnly = PermissionsManager[SimulatorPermission.Prohibitions].IsEnabled && !PermissionsManager[SimulatorPermission.Prohibitions].OverridePermissions;
                    }
                }

                var viewModel = DesignConstraintsViewModel.Create(this.Exercise, isReadOnly);
                WindowViewLoadService.ShowWindow(viewModel, true, (Window)parameter, Project.AdditionalSettings, this.SelectedExerciseLabel);
                if (viewModel.IsDirty)
                {
                    viewModel.ToModel(this.Exercise.DesignConstraintInfo);

                    this.IsDirty |= viewModel.IsDirty;

                    foreach (var scenario in this.Scenarios)
                    {
                        scenario.IsDirty |= viewModel.IsDirty;
                    }

                    this.RaisePropertyChanged(nameof(this.Scenarios));
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.OK, UserInteractionIcon.Error);
            }
        }

        public BasicCommand UtilityReportCommand { get; private set; }
        /// <summary>
        /// Report only: there is no write-back or dirty handling. The current utility run and the
        /// permissions manager are passed to the report.
        /// </summary>
        private void UtilityReport(object parameter)
        {
            try
            {
                var viewModel = UtilityReportViewModel.Create(this.Exercise, this.DemographicProvider, this.SelectedUtilityRun, this.PermissionsManager);
                WindowViewLoadService.ShowWindow(viewModel, true, (Window)parameter);
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, "Error", UserInteractionOption.OK, UserInteractionIcon.Error);
            }
        }

        public DelegateCommand<ScenarioViewModel.SimulationRunInfo> ExcelReportCommand { get; private set; }

        #endregion // Properties
    }
}
