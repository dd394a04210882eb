/*
 * Creates, duplicates, deletes, renames and simulates the project's scenarios, and edits the
 * exercise's attribute and conditional pricing information. A scenario can come from a CSV file of
 * product definitions or from the willingness-to-pay dialog. Each new or cloned scenario gets a
 * label from a UniqueLabelManager seeded with the existing labels. It also gets handlers that feed
 * its dirty state into IsDirty and its simulating state into AnyScenarioRunning. When the
 * exercise's sharing flags allow, it takes copies of the first scenario's settings. Scenarios is
 * the shared state: after each change the code sets IsDirty, raises "Scenarios" and re-queries
 * CanExecute on the duplicate and delete commands. Attribute and pricing edits are written back to
 * the Exercise only when the dialog reports IsDirty, and then every scenario is marked dirty as
 * well.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Extensions.Core;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        #region Public Properties

        public DelegateCommand<Window> NewWtpScenarioCommand { get; private set; }
        public DelegateCommand<Window> ShowConditionalPricingInfoCommand { get; private set; }
        public DelegateCommand<Window> ShowPricingInfoCommand { get; private set; }

        #endregion Public Properties

        #region commands

        /// <summary>
        /// Builds one new scenario from a CSV file in which each row is a product: column 0 holds
        /// the option label and the following columns hold attribute levels in AttributeInfo order.
        /// Errors from reading or validating the file are shown as an error message, and in that
        /// case no scenario is added.
        /// </summary>
        private void ImportScenario(Window window)
        {
            UIServices.SetBusyState();

            try
            {
                // The template holds a Selected flag, the internal label key and one empty entry
                // per attribute label. Each imported row is an EmptyCopy of it, so every option
                // carries the same keys.
                var optionsCollection = new DynamicDictionaryCollection();
                var dict = new BindableDynamicDictionary();
                dict["Selected"] = false;
                dict["LABEL@INTERNAL"] = string.Empty;
                for (int i = 0; i < AttributeInfo.Count; ++i)
                {
                    dict[AttributeInfo[i].Label] = string.Empty;
                }
                optionsCollection.ItemTemplate = dict;

                var openFileDialog = new OpenFileDialog
                {
                    Title = "Select Starting Product Definitions File",
                    DefaultExt = ".csv",
                    Filter = "Comma-separated values (*.csv)|*.csv"
                };

                // ShowDialog returns bool?, so comparing it with true treats both false and null
                // as a cancel, and nothing is imported.
                if (true == openFileDialog.ShowDialog(window))
                {
                    using (var csv = new CsvFileReader(openFileDialog.FileName, false, ApplicationSettings.Locale))
                    {
                        // The first record is read before asking about a header so that its width
                        // can be checked; null means not even one record could be parsed.
                        string[] header = csv.ReadRecord();
                        if (header == null)
                        {
                            throw new Exception("Failed to read the file '" + openFileDialog.FileName + "'.  This may be because it was not a comma-separated-value file, but had some other character separating the fields.");
                        }
                        // Only the first record's width is validated. For example, with 3
                        // attributes the file must have 4 columns: the label plus one per
                        // attribute.
                        if (header.Length != AttributeInfo.Count + 1)
                        {
                            throw new Exception(string.Format(
                                "The CSV file '{0}' was expected to have {1} columns, but the file contains {2} columns.  The number of columns should be the number attributes plus one for the label field.",
                                openFileDialog.FileName, AttributeInfo.Count + 1, header.Length));
                        }
                        // A Yes answer discards the first record as a header by reading the next
                        // one; any other answer, or a null _userInteraction, imports the first
                        // record as data.
                        if (_userInteraction?.Present("Does the file contain a header row?",
                                SimulatorApp.MessageBoxTitle,
                                UserInteractionOption.YesNo, UserInteractionIcon.Question) ==
                            UserInteractionResult.Yes)
                        {
                            header = csv.ReadRecord();
                        }

                        // The variable named header serves as the current record here; the loop
                        // ends when ReadRecord returns null at the end of the file.
                        while (header != null)
                        {
                            // Rows whose fields are all empty or whitespace are skipped, so blank
                            // lines add no option.
                            if (header.Any(s => !string.IsNullOrWhiteSpace(s)))
                            {
                                var option = dict.EmptyCopy();
                                option["LABEL@INTERNAL"] = header[0];
                                for (int i = 0; i < AttributeInfo.Count; ++i)
                                {
                                    option[AttributeInfo[i].Label] = header[i + 1];
                                }
                                optionsCollection.Add(option);
                            }
                            header = csv.ReadRecord();
                        }
                    }

                    // Seeding with every existing label lets Uniqueify return a label that does
                    // not clash with any scenario already present.
                    UniqueLabelManager uniq = new UniqueLabelManager();
                    if (Scenarios.Count > 0)
                    {
                        uniq.AddRange(Scenarios.Select(s => s.Label), true);
                    }
                    var scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);

                    // The handler ORs the scenario's flag into the project's, so a scenario
                    // becoming clean never clears the project's dirty state.
                    scenario.IsDirtyChanged += (sender, e) => { this.IsDirty |= scenario.IsDirty; };
                    // AnyScenarioRunning is computed over all scenarios, so it is re-raised
                    // whenever any single scenario starts or stops simulating.
                    scenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
                    scenario.Label = uniq.Uniqueify("My Scenario");
                    // The configured default method is converted from its description to the
                    // SimulationMethod value.
                    scenario.Settings.SimulationMethod = DefaultSimulationMethod.FromDescription<SimulationMethod>();

                    foreach (var opt in optionsCollection)
                    {
                        scenario.Options.Add(opt);
                    }

                    // Each settings group is taken from the first scenario only when its flag in
                    // Exercise.AdditionalSettings is true; a missing flag defaults to true. RFC
                    // and SoP settings are assigned as Clone() results and reporting objectives as
                    // a Copy(), while Exponent is assigned directly.
                    if (Scenarios.Count > 0)
                    {
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                        {
                            scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareSoPSettings", true))
                        {
                            scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareExponent", true))
                        {
                            scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareReportingObjectives", true))
                        {
                            scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                        }
                    }

                    Scenarios.Add(scenario);

                    // Only the first scenario ever added is selected automatically; later
                    // additions leave the current selection alone.
                    if (Scenarios.Count == 1)
                    {
                        SelectedScenario = scenario;
                    }

                    IsDirty = true;
                    RaisePropertyChanged("Scenarios");
                    // Both commands are re-queried so that bound controls update now that
                    // Scenarios has changed.
                    DuplicateScenarioCommand.RaiseCanExecuteChanged();
                    DeleteScenarioCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, SimulatorApp.MessageBoxTitle,
                    UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        /// <summary>
        /// Opens the willingness-to-pay dialog and builds a scenario only if it reports Success,
        /// using the options it creates for the current Exercise. Labelling, event wiring, settings
        /// sharing, first-scenario selection and command refresh follow the same steps as
        /// ImportScenario, and any exception is shown as an error message.
        /// </summary>
        private void NewWtpScenario(Window window)
        {
            try
            {
                var createWtpScenarioViewModel = new CreateWtpScenarioViewModel(AttributeInfo, ApplicationSettings.Locale);

                WindowViewLoadService.ShowWindow(createWtpScenarioViewModel, true, window);
                if (createWtpScenarioViewModel.Success)
                {
                    var optionsCollection = createWtpScenarioViewModel.CreateOptions(Exercise);

                    UniqueLabelManager uniq = new UniqueLabelManager();
                    if (Scenarios.Count > 0)
                    {
                        uniq.AddRange(Scenarios.Select(s => s.Label), true);
                    }
                    var scenario = ScenarioViewModel.CreateNew(Project, Exercise, DemographicProvider, PermissionsManager);
                    scenario.IsDirtyChanged += (sender, e) => { this.IsDirty |= scenario.IsDirty; };
                    scenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
                    scenario.Label = uniq.Uniqueify("My WTP Scenario");
                    // WTP scenarios always use Share of Preference and a willingness-to-pay search, unlike imported scenarios,
                    // which use the configured default method.
                    scenario.Settings.SimulationMethod = SimulationMethod.ShareOfPreference;

                    foreach (var opt in optionsCollection)
                    {
                        scenario.Options.Add(opt);
                    }
                    // The scenario is switched to the willingness-to-pay search after its options
                    // are in place.
                    scenario.SelectedSearchAlgorithm = SearchAlgorithm.WillingnessToPay;
                    if (Scenarios.Any())
                    {
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                        {
                            scenario.Settings.RFCSettings = Scenarios[0].Settings.RFCSettings.Clone();
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareSoPSettings", true))
                        {
                            scenario.Settings.SoPSettings = Scenarios[0].Settings.SoPSettings.Clone();
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareExponent", true))
                        {
                            scenario.Settings.Exponent = Scenarios[0].Settings.Exponent;
                        }
                        if (Exercise.AdditionalSettings.GetValueAsType("ShareReportingObjectives", true))
                        {
                            scenario.Settings.ReportObjectives = Scenarios[0].Settings.ReportObjectives.Copy();
                        }
                    }

                    Scenarios.Add(scenario);
                    if (Scenarios.Count == 1)
                    {
                        SelectedScenario = scenario;
                    }
                    IsDirty = true;
                    RaisePropertyChanged("Scenarios");
                    DuplicateScenarioCommand.RaiseCanExecuteChanged();
                    DeleteScenarioCommand.RaiseCanExecuteChanged();
                }
            }
            catch (Exception ex)
            {
                _userInteraction?.Present(ex.Message, SimulatorApp.MessageBoxTitle,
                    UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        public DelegateCommand DuplicateScenarioCommand { get; private set; }

        /// <summary>
        /// Duplication needs a loaded exercise, at least one scenario and a selected scenario to
        /// clone.
        /// </summary>
        private bool CanDuplicateScenario()
        {
            return Exercise != null && HasScenarios && SelectedScenario != null;
        }

        /// <summary>
        /// Clones the selected scenario and wires the clone's dirty and simulating events the same
        /// way as a newly created scenario. The clone gets a unique label derived from the
        /// original's and becomes the selection at once. The method reads SelectedScenario without
        /// a null check and relies on CanDuplicateScenario for that condition.
        /// </summary>
        private void DuplicateScenario()
        {
            UIServices.SetBusyState();
            var newScenario = SelectedScenario.Clone();
            newScenario.IsDirtyChanged += (sender, e) => { this.IsDirty |= newScenario.IsDirty; };

            newScenario.IsSimulatingChanged += (sender, args) => { RaisePropertyChanged("AnyScenarioRunning"); };
            UniqueLabelManager uniq = new UniqueLabelManager();
            if (Scenarios.Count > 0)
            {
                uniq.AddRange(Scenarios.Select(s => s.Label), true);
            }
            // The original's own label is among the seeded labels, so Uniqueify has to return
            // something other than that label.
            newScenario.Label = uniq.Uniqueify(SelectedScenario.Label);
            Scenarios.Add(newScenario);
            SelectedScenario = newScenario;
            IsDirty = true;

            RaisePropertyChanged("Scenarios");
            DeleteScenarioCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand<object> DeleteScenarioCommand { get; private set; }

        /// <summary>
        /// When the parameter is the dock manager's tab info, the pane whose ScenarioViewModel ID
        /// matches the tab is activated first. CloseActiveDocument therefore acts on that
        /// scenario's pane rather than on whatever tab was active. Any other parameter skips the
        /// closing but still marks the project dirty and refreshes bindings.
        /// </summary>
        private void DeleteScenario(object parameter)
        {
            if (parameter is XamDockManagerSelectedTabInfo tabInfo)
            {
                // when you delete a scenario, select a scenario first or you get an error
                foreach (var pane in tabInfo.DockManager.GetPanes(Infragistics.Windows.DockManager.PaneNavigationOrder.VisibleIndex))
                {
                    // Panes are searched in visible-index order, and the first one whose scenario
                    // ID matches ends the search.
                    if (pane.DataContext is ScenarioViewModel selectedScenario && selectedScenario.ID ==
                        tabInfo.ID)
                    {
                        pane.Activate();
                        break;
                    }
                }
                Infragistics.Windows.DockManager.DockManagerCommands.CloseActiveDocument.Execute(null, tabInfo.DockManager);
            }

            IsDirty = true;
            // Once no scenarios are left, the selection is cleared.
            if (!Scenarios.Any())
            {
                SelectedScenario = null;
            }
            RaisePropertyChanged("Scenarios");
            DuplicateScenarioCommand.RaiseCanExecuteChanged();
            DeleteScenarioCommand.RaiseCanExecuteChanged();
        }

        public DelegateCommand RenameScenarioCommand { get; private set; }

        private bool CanRenameScenario()
        {
            // Renaming is refused while the selected scenario is simulating.
            return Exercise != null && SelectedScenario != null && !SelectedScenario.IsSimulating;
        }

        private void RenameScenario()
        {
            // Only switches the scenario's label into edit mode; no label is changed here.
            SelectedScenario.IsEditingLabel = true;
        }

        #endregion commands

        #region Scenarios Combo Box

        public ScenarioViewModel SelectedScenario
        {
            get { return _selectedscenario; }
            set
            {
                // The extra work runs only when SetProperty reports a real change. HasScenarios is
                // re-raised, and the newly selected scenario's SimulationJustFinished flag is
                // cleared.
                if (SetProperty(ref _selectedscenario, value))
                {
                    RaisePropertyChanged("HasScenarios");
                    if (_selectedscenario != null)
                    {
                        _selectedscenario.SimulationJustFinished = false;
                    }
                }
            }
        }

        public bool HasScenarios
        {
            // False when Scenarios is null or empty.
            get { return Scenarios != null && Scenarios.Any(); }
        }

        public DelegateCommand<object> SimulateAllCommand { get; private set; }

        /// <summary>
        /// The parameter must be a SimulationRunInfo; anything else, including null, throws. Its
        /// UserInteraction is used as an ErrorAggregatorUserInteraction: it is cleared first, every
        /// scenario whose SimulateScenarioCommand can execute is run with the same info, and the
        /// collected errors are reported together after the loop, owned by ParentWindow.
        /// </summary>
        private void SimulateAll(object parameter)
        {
            if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
            {
                throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");
            }
            var simInfo = (ScenarioViewModel.SimulationRunInfo)parameter;
            var err = simInfo.UserInteraction as ErrorAggregatorUserInteraction;
            err.ClearErrors();
            foreach (var scenario in Scenarios)
            {
                if (scenario.SimulateScenarioCommand.CanExecute(simInfo))
                {
                    scenario.SimulateScenarioCommand.Execute(simInfo);
                }
            }
            if (err.Errors.Any())
            {
                err.ReportErrors(simInfo.ParentWindow, SimulatorApp.MessageBoxTitle);
            }
        }

        public DelegateCommand<object> SimulateSomeCommand { get; private set; }

        /// <summary>
        /// Works like SimulateAll, but first shows a selection dialog seeded with the previous
        /// choice held in _selectedScenarios. Only when the dialog sets PerformSimulation is the
        /// new choice stored for next time. Then only scenarios whose label maps to true are run,
        /// and errors are reported together.
        /// </summary>
        private void SimulateSome(object parameter)
        {
            if (parameter == null || !(parameter is ScenarioViewModel.SimulationRunInfo))
            {
                throw new Exception("There was an error in simulation.  Information needed for simulation was not provided.");
            }
            var simInfo = (ScenarioViewModel.SimulationRunInfo)parameter;
            var err = simInfo.UserInteraction as ErrorAggregatorUserInteraction;
            err.ClearErrors();
            SelectScenariosViewModel selectScenariosVm = SelectScenariosViewModel.Create(this, _selectedScenarios);
            WindowViewLoadService.ShowWindow(selectScenariosVm, true, simInfo.ParentWindow);
            if (selectScenariosVm.PerformSimulation)
            {
                _selectedScenarios = selectScenariosVm.SelectedScenarios;
                foreach (var scenario in Scenarios)
                {
                    // The selection is keyed by scenario label, not by scenario object.
                    if (_selectedScenarios[scenario.Label])
                    {
                        if (scenario.SimulateScenarioCommand.CanExecute(simInfo))
                        {
                            scenario.SimulateScenarioCommand.Execute(simInfo);
                        }
                    }
                }
                if (err.Errors.Any())
                {
                    err.ReportErrors(simInfo.ParentWindow, SimulatorApp.MessageBoxTitle);
                }
            }
        }

        public bool AnyScenarioRunning
        {
            // True while at least one scenario is simulating; each scenario's IsSimulatingChanged
            // handler raises this property.
            get
            {
                if (!Scenarios.Any())
                {
                    return false;
                }
                return Scenarios.Any(v => v.IsSimulating);
            }
        }

        #endregion Scenarios Combo Box

        #region Utilities Combo Box

        public ObservableCollection<string> UtilityRunLabels
        {
            get
            {
                // Each read builds a new collection from the utility manager's run labels; the
                // result is null when there is no exercise or no utility manager.
                return Exercise == null || Exercise.UtilityManager == null
                    ? null
                    : new ObservableCollection<string>(Exercise.UtilityManager.RunLabels);
            }
        }

        /// <summary>
        /// The chosen utility run is stored per exercise in _selectedUtilityRuns, keyed by
        /// SelectedExerciseLabel. The getter returns null when there is no exercise, no exercise
        /// label or no stored entry for that label.
        /// </summary>
        public string SelectedUtilityRun
        {
            get
            {
                if (Exercise == null) return null;

                if (!string.IsNullOrEmpty(SelectedExerciseLabel) && _selectedUtilityRuns != null)
                {
                    if (_selectedUtilityRuns.ContainsKey(SelectedExerciseLabel))
                        return _selectedUtilityRuns[SelectedExerciseLabel];
                }

                return null;
            }
            set
            {
                // here we check that exercise != null because the view can be accessed without it
                if (value != null && Exercise != null &&
                    (!_selectedUtilityRuns.ContainsKey(SelectedExerciseLabel) || value != _selectedUtilityRuns[SelectedExerciseLabel]))
                {
                    IsDirty = true;
                    _selectedUtilityRuns[SelectedExerciseLabel] = value;
                    // GetAwaiter().GetResult() blocks the calling thread until the exercise has
                    // been retrieved.
                    _project.GetExercise(SelectedExerciseLabel, CancellationToken.None).GetAwaiter().GetResult().UtilityManager.SelectedUtilityRun = value;
                }

                // Raised even when nothing was stored, so bound controls re-read the getter either
                // way.
                RaisePropertyChanged("SelectedUtilityRun");
            }
        }

        #endregion Utilities Combo Box

        #region data grid properties

        public IAttributeTable AttributeInfo
        {
            get
            {
                // Null when no exercise is loaded.
                if (Exercise == null)
                    return null;
                return Exercise.AttributeInfo;
            }
        }

        public DelegateCommand<Window> ShowAttributeInfoCommand { get; private set; }
        /// <summary>
        /// Opens the attribute editor with permission-based restrictions. When the editor reports
        /// changes, label renames and the former price attributes are recorded before the edits are
        /// written back. That record is then used to relabel scenario options and to offer turning
        /// off correlated error for newly flagged price attributes. Exceptions are shown with the
        /// title "Error".
        /// </summary>
        private void ShowAttributeInfo(Window window)
        {
            try
            {
                // Everything is allowed by default. With a permissions manager, restrictions apply
                // only in client mode, and any manager that is not a SimulatorPermissionsManager
                // counts as client mode. In that case, AttributeInfo permission with Item1 true
                // and Item2 false disables data entry, import and export. Without a manager, data
                // from an external application allows export only.
                bool showDataEntryScreen = true;
                bool allowImport = true;
                bool allowExport = true;
                if (PermissionsManager != null)
                {
                    bool clientMode = true;
                    var smpm = PermissionsManager as SimulatorPermissionsManager;
                    if (smpm != null)
                    {
                        clientMode = smpm.IsClientMode;
                    }
                    if (clientMode)
                    {
                        var attributePermissions = PermissionsManager[SimulatorPermission.AttributeInfo];
                        if (attributePermissions.Item1 && !attributePermissions.Item2)
                        {
                            showDataEntryScreen = false;
                            allowImport = false;
                            allowExport = false;
                        }
                    }
                }
                else if (ProjectDataSource == ProjectDataSource.ExternalApplication)
                {
                    showDataEntryScreen = false;
                    allowImport = false;
                    allowExport = true;
                }

                var at = AttributeInfoViewModel.Create(Exercise.AttributeInfo, showDataEntryScreen, allowImport, allowExport);

                WindowViewLoadService.ShowWindow(at, true, window, Project.AdditionalSettings, SelectedExerciseLabel, SelectedUtilityRun);
                if (at.IsDirty)
                {
                    // Renames are found by comparing labels index by index, which assumes
                    // at.Attributes matches the exercise's attribute order. For example, if
                    // attribute 2 was "Brand" and is now "Make", the map gets "Brand" -> "Make".
                    var map = new Dictionary<string, string>();
                    for (int i = 0; i < Exercise.AttributeInfo.Count; ++i)
                    {
                        string oldLabel = Exercise.AttributeInfo[i].Label;
                        if (oldLabel != at.Attributes[i].AttributeLabel)
                        {
                            map.Add(oldLabel, at.Attributes[i].AttributeLabel);
                        }
                    }
                    // Price attribute indexes are captured before the write-back so that,
                    // afterwards, only attributes that became price attributes can be told apart.
                    var oldPriceAttrs = new List<int>();
                    for (int i = 0; i < Exercise.AttributeInfo.Count; i++)
                    {
                        if (Exercise.AttributeInfo[i].IsPrice)
                        {
                            oldPriceAttrs.Add(i);
                        }
                    }

                    // Writes the edits into the exercise's attribute table; every comparison below
                    // sees the new values.
                    at.FromViewModel(Exercise.AttributeInfo);

                    if (map.Any())
                    {
                        foreach (var scenario in Scenarios)
                        {
                            // Scenario options are keyed by attribute label, as the import code
                            // builds them, so they must be renamed along with the attributes.
                            scenario.FixupAttributeLabels(map);
                        }
                    }

                    //attributes that were made into price attributes
                    var newPriceAttrs = new List<int>();
                    // For example, if attributes 0 and 3 were price before and 1 and 3 are price
                    // now, newPriceAttrs is [1].
                    for (int i = 0; i < Exercise.AttributeInfo.Count; i++)
                    {
                        if (Exercise.AttributeInfo[i].IsPrice && !oldPriceAttrs.Contains(i))
                        {
                            newPriceAttrs.Add(i);
                        }
                    }

                    if (newPriceAttrs.Any())
                    {
                        if (Scenarios.Any())
                        {
                            bool phaantomCorrelatedError = false;
                            foreach (var scenario in Scenarios)
                            {
                                var rfcSettings = scenario.Settings.RFCSettings;
                                phaantomCorrelatedError |= rfcSettings.AttributesUsingCorrelatedError == null ||
                                                           rfcSettings.AttributesUsingCorrelatedError.Intersect(newPriceAttrs).Any();
                                if (Exercise.AdditionalSettings.GetValueAsType("ShareRFCSettings", true))
                                {
                                    // if share RFC settings, then the scenario is the same for all scenarios
                                    break;
                                }
                            }
                            {
                                // The question lists the new price attributes' labels, one per
                                // line.
                                string list = string.Join("\n", newPriceAttrs.Select(a => Exercise.AttributeInfo[a].Label));
                                var question = "The following attributes have been selected as price attributes:\n\n" + list +
                                    "\n\nIt is recommended that when simulating using Randomized First Choice, price attributes should not use correlated error.  Would you like to turn off correlated error for these attributes?";

                                if (_userInteraction?.Present(question, "Price Attributes",
                                        UserInteractionOption.YesNo, UserInteractionIcon.Question) ==
                                    UserInteractionResult.Yes)
                                {
                                    foreach (var scenario in Scenarios)
                                    {
                                        // A null correlated-error list is replaced with every
                                        // attribute index except the old and new price attributes.
                                        // For example, with 5 attributes, old price {4} and new
                                        // price {1}, the result is [0, 2, 3]. An existing list
                                        // only loses the new price indexes.
                                        if (scenario.Settings.RFCSettings.AttributesUsingCorrelatedError == null)
                                        {
                                            scenario.Settings.RFCSettings.AttributesUsingCorrelatedError =
                                                Enumerable.Range(0, Exercise.AttributeInfo.Count).Except(oldPriceAttrs)
                                                .Except(newPriceAttrs).ToArray();
                                        }
                                        else
                                        {
                                            scenario.Settings.RFCSettings.AttributesUsingCorrelatedError =
                                                scenario.Settings.RFCSettings.AttributesUsingCorrelatedError.Except(newPriceAttrs).ToArray();
                                        }
                                        scenario.IsDirty |= at.IsDirty;
                                    }
                                }
                            }
                        }
                    }

                    // at.IsDirty is true inside this block, so the project and every scenario end
                    // up dirty.
                    IsDirty |= at.IsDirty;
                    foreach (var scenario in Scenarios)
                    {
                        scenario.IsDirty |= at.IsDirty;
                    }
                    RaisePropertyChanged("Scenarios");
                }
            }
            catch (Exception err)
            {
                _userInteraction?.Present(err.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }
        /// <summary>
        /// Opens the conditional pricing editor. It is read-only in client mode when
        /// ConditionalPrice permission has Item1 true and Item2 false, and editable otherwise,
        /// including when there is no permissions manager. When the editor reports changes, ToModel
        /// receives both the exercise's ReadOnlyConditionalPriceInfo and ConditionalPriceInfo, and
        /// the project and all scenarios are marked dirty. Exceptions are shown with the title
        /// "Error".
        /// </summary>
        private void ShowConditionalPricingInfo(Window window)
        {
            try
            {
                bool readOnlydisplay = false;
                if (PermissionsManager != null)
                {
                    bool clientMode = true;
                    var smpm = PermissionsManager as SimulatorPermissionsManager;
                    if (smpm != null)
                    {
                        clientMode = smpm.IsClientMode;
                    }
                    if (clientMode)
                    {
                        var conditionalPricePermissions = PermissionsManager[SimulatorPermission.ConditionalPrice];
                        readOnlydisplay = conditionalPricePermissions.Item1 && !conditionalPricePermissions.Item2;
                    }
                }

                // The editor uses the application's current culture, whereas the CSV import reads
                // with ApplicationSettings.Locale.
                var cpvm = ConditionalPricingViewModel.Create(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, readOnlydisplay);
                WindowViewLoadService.ShowWindow(cpvm, true, window);

                if (cpvm.IsDirty)
                {
                    cpvm.ToModel(Exercise.ReadOnlyConditionalPriceInfo, Exercise.ConditionalPriceInfo);
                    IsDirty |= cpvm.IsDirty;
                    foreach (var scenario in Scenarios)
                    {
                        scenario.IsDirty |= cpvm.IsDirty;
                    }
                    RaisePropertyChanged("Scenarios");
                }
            }
            catch (Exception err)
            {
                _userInteraction?.Present(err.Message, "Error", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }

        #endregion data grid properties
    }
}
