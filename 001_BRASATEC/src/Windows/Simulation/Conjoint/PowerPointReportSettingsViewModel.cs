/*
 * Holds the settings for a report dialog: which simulation scenarios go in, which one is the base
 * case, which slide groups to include, how utilities are scaled and how many decimals to show.
 * Create builds one SelectionItem per simulation result, applies earlier choices and loads weight
 * and segment options from the project's demographic variables. Every SelectionItem gets
 * BaseCaseClicked as its handler, so marking one scenario as base case clears the flag on the
 * rest. The save command is enabled only while CanCloseWindowSave passes, and that check also
 * updates ErrorText; Success tells the caller which button closed the window. The
 * IPersistUIStateInfo methods store and restore the same settings as strings under keys built from
 * the breadcrumbs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// The ViewModel for the dialog used to configure how a PowerPoint report should be generated.
    /// </summary>
    internal class PowerPointReportSettingsViewModel : ViewModelBase, IPersistUIStateInfo
    {
        #region Local Variables

        /// <summary>
        /// Backing field for IncludeUtilities, which raises change notifications; the plain
        /// auto-properties below raise none.
        /// </summary>
        private bool _includeutilities;
        private bool _includeimportances;
        /// <summary>
        /// Created here so SelectedScenarios is never null; Create adds its items directly to this
        /// field.
        /// </summary>
        private ObservableCollection<SelectionItem> _selectedScenarios = new ObservableCollection<SelectionItem>();
        private string _errortext = string.Empty;
        /// <summary>
        /// Default height of 250 pixels, replaced by LoadStateInfo when a saved height exists.
        /// </summary>
        private GridLength _settingsheight = new GridLength(250, GridUnitType.Pixel);
        #endregion


        #region Constructor

        /// <summary>
        /// Private, so instances come only from Create. The defaults set here are the starting
        /// values, which LoadStateInfo may overwrite afterwards.
        /// </summary>
        private PowerPointReportSettingsViewModel()
        {
            // The command stays disabled while CanCloseWindowSave returns false. Each evaluation
            // also rewrites ErrorText, so the message follows the current settings.
            CloseWindowSaveCommand = new BasicCommand(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);

            //Set defaults
            IncludeAttributeSummary = true;
            IncludeLevelSummaries = true;
            IncludeUtilities = false;
            // With this default, RescaleUtilities starts out true.
            ScalingMethod = UtilityScalingMethod.RescaleFromUtility;
            IncludeImportances = false;
            IncludeUtilityExplanations = true;
            IncludeScenarioDescriptionShares = false;
            IncludeScenarioShares = true;
            IncludeScenarioSharesNone = false;
            IncludeScenarioBaseCaseComparison = true;
            IncludeScenarioGraphs = true;
            // Two decimals in graphs unless a saved Precision is loaded.
            Precision = 2;
        }

        /// <summary>
        /// Create a PowerPointReportSettingsViewModel which initializes the settings options
        /// based upon the provided ProjectViewModel.
        /// </summary>
        /// <param name="projectvm">ProjectViewModel containing the scenarios and permissions</param>
        /// <param name="selectedscenarios">Selections to initialize the view with</param>
        /// <param name="scenarioinfo">Information about each available scenario</param>
        /// <returns>New PowerPointReportSettingsViewModel</returns>
        public static PowerPointReportSettingsViewModel Create( ProjectViewModel projectvm,
                                                                Dictionary<string, bool> selectedscenarios,
                                                                Dictionary<string, PowerPointReportItem> scenarioinfo)
        {
            // PermissionsManager has a private setter, and an object initializer inside the class
            // can still assign it.
            PowerPointReportSettingsViewModel vm = new PowerPointReportSettingsViewModel
            {
                PermissionsManager = projectvm.PermissionsManager
            };

            // Items are added in the key order of scenarioinfo, so that order becomes the order of
            // the list the dialog shows.
            foreach (string scenario in scenarioinfo.Keys)
            {
                // Only results whose ResultType is "Simulation" become rows. Other results are
                // left out entirely, so saved labels or base cases that name them match nothing on
                // load.
                if (scenarioinfo[scenario].Result.ResultType == "Simulation")
                {
                    // New rows start checked, so a scenario missing from selectedscenarios is
                    // included by default.
                    SelectionItem t = new SelectionItem(vm.BaseCaseClicked) { Label = scenario, IsChecked = true };

                    // A stored choice overrides the default. Example: with {"A": false}, scenario
                    // A starts unchecked, while a scenario B with no entry stays checked.
                    if (selectedscenarios.ContainsKey(scenario))
                    {
                        t.IsChecked = selectedscenarios[scenario];
                    }

                    // Each row copies the dirty flag from its scenario info.
                    t.IsDirty = scenarioinfo[scenario].IsDirty;
                    t.CanBeBaseCase = true;

                    vm._selectedScenarios.Add(t);
                }
            }

            // This replaces SegmentOptions and WeightOptions, so it runs once, after the scenarios
            // are built.
            vm.LoadSegmentAndWeightInfo(projectvm.Project);

            return vm;
        }

        /// <summary>
        /// Load the available segment and weight information from the project
        /// </summary>
        /// <param name="project">Conjoint project</param>
        void LoadSegmentAndWeightInfo(IConjointProject project)
        {
            // New empty collections are created first, so bindings get empty lists rather than
            // null when the project has no demographic variables.
            SegmentOptions = new ObservableCollection<SegmentsViewModel>();
            WeightOptions = new ObservableCollection<CheckBoxOption>();

            // The provider must implement the demographic info interface and hold at least one
            // variable. A null variable list counts as empty, and then neither list gets any
            // options.
            if (project.DemographicProvider is Data.Demographics.Abstractions.IDemographicVariableInfo dvInfo &&
                (dvInfo.DemographicVariables?.Any() ?? false))
            {
                // "None" comes first and starts checked. Each weight variable added after it
                // starts unchecked.
                WeightOptions.Add(new CheckBoxOption("None", true));

                foreach (var demoVariable in project.DemographicProvider.DemographicVariables)
                {
                    // Weight variables become weight options, and Category variables become
                    // segments. Variables of any other type are skipped.
                    if (demoVariable.VariableType == BRASATEC.Data.Abstractions.VariableType.Weight)
                    {
                        WeightOptions.Add(new CheckBoxOption(demoVariable.Label, false));
                    }
                    else if (demoVariable.VariableType == BRASATEC.Data.Abstractions.VariableType.Category)
                    {
                        // The top-level segment gets a null parent. Each category under it is
                        // built with segmentvm as its parent, giving a two-level tree.
                        SegmentsViewModel segmentvm = new SegmentsViewModel(null) { Name = demoVariable.Label, IsChecked = false };

                        foreach (var item in demoVariable.Categories.Select(v => new SegmentsViewModel(segmentvm) { Name = v.Label, IsChecked = false }))
                        {
                            segmentvm.SubCategories.Add(item);
                        }

                        SegmentOptions.Add(segmentvm);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Set only by Create, from the project view model.
        /// </summary>
        public ISimulatorPermissions PermissionsManager { get; private set; }

        /// <summary>
        /// Gets or sets the list of selected scenarios and their options.
        /// </summary>
        public ObservableCollection<SelectionItem> SelectedScenarios
        {
            get { return _selectedScenarios; }
            set
            {
                _selectedScenarios = value;
                RaisePropertyChanged(nameof(SelectedScenarios));
            }
        }

        /// <summary>
        /// Gets or sets whether the attribute summary should be included in the report.
        /// </summary>
        public bool IncludeAttributeSummary { get; set; }

        /// <summary>
        /// Gets or sets whether the attribute level summaries graphs should be included in the report.
        /// </summary>
        public bool IncludeLevelSummaries { get; set; }

        /// <summary>
        /// Gets or sets whether utilities should be included in the report.
        /// </summary>
        public bool IncludeUtilities
        {
            get { return _includeutilities; }
            set
            {
                _includeutilities = value;
                RaisePropertyChanged(nameof(IncludeUtilities));
            }
        }

        /// <summary>
        /// Gets or sets the set of available segmentations available for selection.
        /// </summary>
        public ObservableCollection<SegmentsViewModel> SegmentOptions { get; set; }

        /// <summary>
        /// Gets or sets the set of available weights the user can pick from.
        /// </summary>
        public ObservableCollection<CheckBoxOption> WeightOptions { get; set; }

        /// <summary>
        /// Gets or sets which kind of scaling method to apply to the utilities.
        /// </summary>
        public UtilityScalingMethod ScalingMethod { get; set; }

        /// <summary>
        /// Flag referencing the ScalingMethod
        /// </summary>
        public bool RescaleUtilities
        {
            // A boolean view of ScalingMethod: true only for RescaleFromUtility, so any other
            // method reads as false.
            get => ScalingMethod == UtilityScalingMethod.RescaleFromUtility;
            set
            {
                // Clearing the flag always selects None. Toggling it off and on therefore loses
                // any other scaling method that was loaded.
                ScalingMethod = value ? UtilityScalingMethod.RescaleFromUtility : UtilityScalingMethod.None;

                // Only RescaleUtilities raises a notification; ScalingMethod itself does not.
                RaisePropertyChanged(nameof(RescaleUtilities));
            }
        }

        /// <summary>
        /// Gets or sets whether importances should be included in the report.
        /// </summary>
        public bool IncludeImportances
        {
            get { return _includeimportances; }
            set
            {
                _includeimportances = value;
                RaisePropertyChanged(nameof(IncludeImportances));
            }
        }

        /// <summary>
        /// Gets or sets whether the utility explanation slides should be included in the report.
        /// </summary>
        public bool IncludeUtilityExplanations { get; set; }

        /// <summary>
        /// Gets or sets whether scenario description share slides should be included in the report.
        /// </summary>
        public bool IncludeScenarioDescriptionShares { get; set; }

        /// <summary>
        /// Gets or sets whether scenario share slides should be included in the report.
        /// </summary>
        public bool IncludeScenarioShares { get; set; }

        /// <summary>
        /// Gets or sets whether 'None of the above' shares should be included in the report.
        /// </summary>
        public bool IncludeScenarioSharesNone { get; set; }

        /// <summary>
        /// Gets or sets whether scenario base case comparison slides should be included in the report.
        /// </summary>
        public bool IncludeScenarioBaseCaseComparison { get; set; }

        /// <summary>
        /// Gets or sets whether scenario graph slides should be included in the report.
        /// </summary>
        public bool IncludeScenarioGraphs { get; set; }

        /// <summary>
        /// Gets or sets the number of decimals to show in graphs.
        /// </summary>
        public int Precision { get; set; }

        /// <summary>
        /// Whether or not the dialog was saved instead of cancelled.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Gets the current error text.
        /// </summary>
        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        #region Save and Cancel handlers

        public BasicCommand CloseWindowSaveCommand { get; private set; }
        private void CloseWindowSave(object parameter)
        {
            // Shows the busy state before the window closes. Success = true is what tells the
            // caller to go ahead with the report.
            UIServices.SetBusyState();
            Success = true;
            if (parameter is Window args)
            {
                args.Close();
            }
        }
        /// <summary>
        /// The checks run in order and the first one that fails sets ErrorText and returns false.
        /// </summary>
        private bool CanCloseWindowSave(object parameter)
        {
            // Do not allow users to create a report with no scenarios chosen
            if (SelectedScenarios.All(x => !x.IsChecked))
            {
                ErrorText = "At least one scenario must be included in the report.";
                return false;
            }

            // Counts the selected slide groups, with description shares and scenario shares
            // counted as one group. Importances, utility explanations, "None" shares and base case
            // comparison are not counted: with only IncludeImportances true, typecount stays 0 and
            // saving is blocked.
            int typecount = 0;
            if (IncludeAttributeSummary)
            {
                typecount++;
            }
            if (IncludeLevelSummaries)
            {
                typecount++;
            }
            if (IncludeUtilities)
            {
                typecount++;
            }
            if (IncludeScenarioDescriptionShares || IncludeScenarioShares)
            {
                typecount++;
            }
            if (IncludeScenarioGraphs)
            {
                typecount++;
            }

            if (typecount == 0)
            {
                ErrorText = "At least one type of slide must be included.";
                return false;
            }

            // A base case must also be checked. For example, an unchecked row marked as base case
            // blocks saving until it is checked or unmarked.
            if (SelectedScenarios.Any(x => x.IsChecked == false && x.IsBaseCase == true))
            {
                ErrorText = "A scenario must be included before it can be used as a base case.";
                return false;
            }

            // The first check already ensured a checked row, so by this point this returns true.
            return SelectedScenarios.Any(x => x.IsChecked == true);
        }
        public BasicCommand CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(object parameter)
        {
            // Cancel leaves Success false and does not set a busy state.
            Success = false;
            if (parameter is Window args)
            {
                args.Close();
            }
        }

        /// <summary>
        /// Clear the base case flag on every scenario other than the one that was clicked.
        /// </summary>
        private void BaseCaseClicked(object sender, EventArgs e)
        {
            // Runs whenever a row becomes base case. Setting other rows to false does not raise
            // their events, so the loop does not call itself again.
            foreach (SelectionItem scenario in SelectedScenarios)
            {
                // Reference comparison: only the row that raised the event keeps its flag.
                if (scenario != sender)
                {
                    scenario.IsBaseCase = false;
                }
            }
        }

        #endregion
        #region UI State Saving/Loading

        /// <summary>
        /// One row per scenario in the dialog, holding its inclusion, base case and dirty flags.
        /// </summary>
        public class SelectionItem : ViewModelBase
        {
            #region Parameters

            private string _label = string.Empty;
            /// <summary>
            /// Rows start included unless a caller sets IsChecked.
            /// </summary>
            private bool _ischecked = true;
            private bool _canbebasecase;
            private bool _isbasecase;
            private bool _isdirty;
            #endregion

            #region Constructor

            /// <summary>
            /// The event is private, so the handler passed here is the only subscriber a row can
            /// have.
            /// </summary>
            public SelectionItem(EventHandler isbasecasehandler)
            {
                IsBaseCaseClicked += isbasecasehandler;
            }

            #endregion

            #region Events

            /// <summary>
            /// Notify listener that the base case was clicked.
            /// </summary>
            private event EventHandler IsBaseCaseClicked;

            #endregion

            #region Public properties

            public string Label
            {
                get => _label;
                set
                {
                    _label = value;
                    RaisePropertyChanged(nameof(Label));
                }
            }

            public bool IsChecked
            {
                get => _ischecked;
                set
                {
                    _ischecked = value;
                    RaisePropertyChanged(nameof(IsChecked));
                }
            }

            public bool CanBeBaseCase
            {
                get => _canbebasecase;
                set
                {
                    _canbebasecase = value;
                    RaisePropertyChanged(nameof(CanBeBaseCase));
                }
            }

            public bool IsBaseCase
            {
                get => _isbasecase;
                set
                {
                    _isbasecase = value;
                    if (_isbasecase)
                    {
                        // Raised on every assignment of true, including when the flag is already
                        // true. Assigning false raises nothing. After any true assignment, the
                        // handler leaves at most one base case in the owning list.
                        IsBaseCaseClicked?.Invoke(this, EventArgs.Empty);
                    }
                    RaisePropertyChanged(nameof(IsBaseCase));
                }
            }

            public bool IsDirty
            {
                get => _isdirty;
                set
                {
                    _isdirty = value;
                    RaisePropertyChanged(nameof(IsDirty));
                }
            }

            #endregion
        }

        /// <summary>
        /// Convert the list of checked names into a list of the selected scenarios.
        /// </summary>
        private IEnumerable<string> SelectedScenarioLabels
        {
            get
            {
                // Deferred query, so it reflects the checked state at the moment it is enumerated.
                // A null collection gives an empty sequence.
                return _selectedScenarios == null ? Array.Empty<string>() : _selectedScenarios.Where(x => x.IsChecked).
                                                                                                 Select(x => x.Label);
            }

            set
            {
                // Rows are checked exactly when their label appears in value. This uses exact,
                // case-sensitive string equality, and labels with no matching row are ignored.
                foreach (SelectionItem scenario in _selectedScenarios)
                {
                    scenario.IsChecked = value.Contains(scenario.Label);
                }
            }
        }

        /// <summary>
        /// Convert the IsBaseCase from a flag indicating which boolean it is, to a string indicating the value.
        /// </summary>
        private string BaseCase
        {
            get
            {
                // Label of the first row marked as base case, or null when none is marked.
                return _selectedScenarios == null ? null : _selectedScenarios.Where(x => x.IsBaseCase).
                                                                               Select(x => x.Label).
                                                                               FirstOrDefault();
            }

            set
            {
                // Blank values are ignored, so the empty string saved when there was no base case
                // leaves the current flags unchanged.
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                // Setting a matching row to true fires its event, which clears the base case on
                // every other row.
                foreach (SelectionItem scenario in _selectedScenarios)
                {
                    if (value == scenario.Label)
                    {
                        scenario.IsBaseCase = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the UI height of the settings group.
        /// </summary>
        public GridLength SettingsHeight
        {
            get { return _settingsheight; }
            set
            {
                // Notifies only on an actual change, avoiding redundant layout updates from the
                // binding.
                if (value != _settingsheight)
                {
                    _settingsheight = value;
                    RaisePropertyChanged(nameof(SettingsHeight));
                }
            }
        }

        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            // Without breadcrumbs there is no key prefix, so nothing is loaded and the defaults
            // stay.
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                // Key prefix, e.g. breadcrumbs {"Sim", "Report"} give
                // "Sim.Report.PowerPointReportSettingsViewModel", and each setting appends its own
                // ".Name". Missing keys leave the current values as they are.
                string settingsname = string.Join(".", breadcrumbs) + ".PowerPointReportSettingsViewModel";

                if (stateinfostore.ContainsKey(settingsname + ".SelectedScenarioLabels"))
                {
                    // Labels are stored newline-separated, matching the join in SaveStateInfo.
                    SelectedScenarioLabels = stateinfostore[settingsname + ".SelectedScenarioLabels"].Split(new char[] { '\n' });
                }

                // Applied after the labels, so the base case is chosen from the rows built by
                // Create.
                if (stateinfostore.ContainsKey(settingsname + ".BaseCase"))
                {
                    BaseCase = stateinfostore[settingsname + ".BaseCase"];
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeAttributeSummary"))
                {
                    // Booleans are stored as invariant-culture "True"/"False" text, which
                    // Convert.ToBoolean reads back.
                    IncludeAttributeSummary = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeAttributeSummary"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeLevelSummaries"))
                {
                    IncludeLevelSummaries = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeLevelSummaries"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeUtilities"))
                {
                    IncludeUtilities = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeUtilities"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".ScalingMethod"))
                {
                    // The method is stored as its description text, the inverse of ToDescription
                    // in SaveStateInfo.
                    ScalingMethod = EnumerationExtensions.FromDescription<UtilityScalingMethod>(stateinfostore[settingsname + ".ScalingMethod"]);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeImportances"))
                {
                    IncludeImportances = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeImportances"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeUtilityExplanations"))
                {
                    IncludeUtilityExplanations = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeUtilityExplanations"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeScenarioDescriptionShares"))
                {
                    IncludeScenarioDescriptionShares = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeScenarioDescriptionShares"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeScenarioShares"))
                {
                    IncludeScenarioShares = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeScenarioShares"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeScenarioSharesNone"))
                {
                    IncludeScenarioSharesNone = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeScenarioSharesNone"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeScenarioBaseCaseComparison"))
                {
                    IncludeScenarioBaseCaseComparison = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeScenarioBaseCaseComparison"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".IncludeScenarioGraphs"))
                {
                    IncludeScenarioGraphs = Convert.ToBoolean(stateinfostore[settingsname + ".IncludeScenarioGraphs"], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(settingsname + ".Precision"))
                {
                    // Parsed with the current culture, mirroring the culture-free ToString used on
                    // save.
                    Precision = Convert.ToInt32(stateinfostore[settingsname + ".Precision"]);
                }

                if (stateinfostore.ContainsKey(settingsname + ".SettingsHeight"))
                {
                    // Stored as whole pixels and always restored as a Pixel length.
                    SettingsHeight = new GridLength(Convert.ToInt32(stateinfostore[settingsname + ".SettingsHeight"]), GridUnitType.Pixel);
                }
            }
        }

        /// <summary>
        /// Writes every key on each call, overwriting the values for this prefix.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                string settingsname = string.Join(".", breadcrumbs) + ".PowerPointReportSettingsViewModel";

                // Only checked labels are saved. On load, rows whose labels are absent become
                // unchecked.
                stateinfostore[settingsname + ".SelectedScenarioLabels"] = string.Join("\n", this.SelectedScenarioLabels);
                // A missing base case is saved as an empty string, which the BaseCase setter skips
                // on load.
                stateinfostore[settingsname + ".BaseCase"] = this.BaseCase ?? string.Empty;
                stateinfostore[settingsname + ".IncludeAttributeSummary"] = this.IncludeAttributeSummary.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeLevelSummaries"] = this.IncludeLevelSummaries.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeUtilities"] = this.IncludeUtilities.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".ScalingMethod"] = EnumerationExtensions.ToDescription(this.ScalingMethod);
                stateinfostore[settingsname + ".IncludeImportances"] = this.IncludeImportances.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeUtilityExplanations"] = this.IncludeUtilityExplanations.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeScenarioDescriptionShares"] = this.IncludeScenarioDescriptionShares.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeScenarioShares"] = this.IncludeScenarioShares.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeScenarioSharesNone"] = this.IncludeScenarioSharesNone.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeScenarioBaseCaseComparison"] = this.IncludeScenarioBaseCaseComparison.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".IncludeScenarioGraphs"] = this.IncludeScenarioGraphs.ToString(CultureInfo.InvariantCulture);
                stateinfostore[settingsname + ".Precision"] = this.Precision.ToString();
                // Convert.ToInt32 rounds the double to the nearest integer, e.g. a height of 250.6
                // is saved as 251.
                stateinfostore[settingsname + ".SettingsHeight"] = Convert.ToInt32(this.SettingsHeight.Value).ToString();
            }
        }

        #endregion
    }
}
