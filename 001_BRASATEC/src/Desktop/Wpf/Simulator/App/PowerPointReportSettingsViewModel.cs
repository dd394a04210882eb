/*
 * Builds and validates the settings for a PowerPoint report of conjoint simulation scenarios, and
 * saves and restores them as UI state. Create builds one SelectionItem per simulation result and
 * fills the segment and weight options from the project's demographic variables. Each
 * SelectionItem calls back into this view model when its check or base-case flag changes, so the
 * save command's CanExecute is re-checked. CanCloseWindowSave sets ErrorText while it validates,
 * and the caller reads Success after the window closes. LoadStateInfo and SaveStateInfo store each
 * setting under a key built from the breadcrumbs.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis;
using BRASATEC.Data.Abstractions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class PowerPointReportSettingsViewModel : BindableBase, IPersistUIStateInfo
    {
        /// <summary>
        /// The constructor is private so that instances come from Create, which adds the scenarios
        /// and demographic options. The commands are created before any SelectionItem exists
        /// because item callbacks call RaiseCanExecuteChanged on CloseWindowSaveCommand.
        /// </summary>
        private PowerPointReportSettingsViewModel()
        {
            //Setup Close Window Command
            this.CloseWindowSaveCommand = new DelegateCommand<Window>(this.CloseWindowSave, this.CanCloseWindowSave);
            this.CloseWindowCancelCommand = new DelegateCommand<Window>(this.CloseWindowCancel);

            // ObservesProperty re-checks CanExecute only when these properties raise
            // PropertyChanged; SelectedScenarios raises it only when the whole collection is
            // replaced, so changes to items reach the command through the SelectionItem callbacks
            // instead.
            this.CloseWindowSaveCommand.ObservesProperty(() => this.SelectedScenarios);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeAttributeSummary);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeLevelSummaries);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeUtilities);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeScenarioDescriptionShares);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeScenarioShares);
            this.CloseWindowSaveCommand.ObservesProperty(() => this.IncludeScenarioGraphs);

            //Set defaults
            this.IncludeAttributeSummary = true;
            this.IncludeLevelSummaries = true;
            this.IncludeUtilities = false;
            // ZeroCentered makes RescaleUtilities read true by default.
            this.ScalingMethod = UtilityConversionType.ZeroCentered;
            this.IncludeImportances = false;
            this.IncludeUtilityExplanations = true;
            this.IncludeScenarioDescriptionShares = false;
            this.IncludeScenarioShares = true;
            this.IncludeScenarioSharesNone = false;
            this.IncludeScenarioBaseCaseComparison = true;
            this.IncludeScenarioGraphs = true;
            this.Precision = 2;
        }

        /// <summary>
        /// Only results whose ResultType is "Simulation" become rows. A scenario is checked unless
        /// selectedscenarios holds an entry for its label, and then that entry decides. Every row
        /// can be the base case, and none is marked as base case here; BaseCase is set later when
        /// state is loaded.
        /// </summary>
        public static PowerPointReportSettingsViewModel Create(ProjectViewModel projectvm, Dictionary<string, bool> selectedscenarios, Dictionary<string, PowerPointReportItem> scenarioinfo)
        {
            var inst = new PowerPointReportSettingsViewModel() { PermissionsManager = projectvm.PermissionsManager };
            foreach (var x in scenarioinfo.Keys)
            {
                if (scenarioinfo[x].Result.ResultType != "Simulation") continue;
                // IsChecked starts true in the item, so setting true here changes nothing and
                // fires no callback; a false value from selectedscenarios does fire
                // SelectionCheckChanged.
                var selitem = new SelectionItem(inst.BaseCaseClicked, inst.SelectionCheckChanged) { Label = x, IsChecked = true };
                if (selectedscenarios.ContainsKey(x))
                {
                    selitem.IsChecked = selectedscenarios[x];
                }
                selitem.IsDirty = scenarioinfo[x].IsDirty;
                selitem.CanBeBaseCase = true;
                // Items go into the backing field directly, so no SelectedScenarios
                // PropertyChanged is raised; the collection's own change events still update
                // bindings.
                inst._selectedScenarios.Add(selitem);
            }

            // Segment and weight options are filled after the scenarios, and CanCloseWindowSave
            // does not read them.
            inst.LoadSegmentAndWeightInfo(projectvm.Project);

            return inst;
        }

        /// <summary>
        /// Fills the segment and weight options from the current Project's demographic variables.
        /// </summary>
        private void LoadSegmentAndWeightInfo(IConjointProject project)
        {
            // Both collections are replaced on each call. If the provider has no demographic
            // variables, both stay empty, and WeightOptions has no "None" entry either.
            this.SegmentOptions = new ObservableCollection<SegmentVariableViewModel>();
            this.WeightOptions = new ObservableCollection<CheckBoxOption>();
            // The hard cast throws InvalidCastException if the provider does not implement
            // IDemographicVariableInfo; a null provider stays null and is caught by the
            // null-conditional check below.
            var demographicVariableInformation = (IDemographicVariableInfo)project.DemographicProvider;
            if (demographicVariableInformation?.DemographicVariables?.Any() == true)
            {
                // "None" is added first and starts checked, so by default no weighting is
                // selected.
                this.WeightOptions.Add(new CheckBoxOption("None", true));
                foreach (var demovar in project.DemographicProvider.DemographicVariables)
                {
                    // Continuous variables become weight choices and categorical variables become
                    // segment groups; variables of any other type are skipped.
                    if (demovar.VariableType == VariableType.Continuous)
                    {
                        WeightOptions.Add(new CheckBoxOption(demovar.Label));
                    }
                    else if (demovar.VariableType == VariableType.Categorical)
                    {
                        // The group has no parent (null), and each category becomes a child that
                        // points back to it. For example, a categorical variable with three
                        // categories gives one group with three SubCategories.
                        var segmentvm = new SegmentVariableViewModel(null, demovar.Label, false);
                        foreach (var item in demovar.Categories.Select(v => new SegmentVariableViewModel(segmentvm, v.Label, false)))
                        {
                            segmentvm.SubCategories.Add(item);
                        }
                        this.SegmentOptions.Add(segmentvm);
                    }
                }
            }
        }

        public ISimulatorPermissions PermissionsManager { get; private set; }

        #region Scenarios

        private ObservableCollection<SelectionItem> _selectedScenarios = new ObservableCollection<SelectionItem>();
        public ObservableCollection<SelectionItem> SelectedScenarios
        {
            get { return _selectedScenarios; }
            set { _selectedScenarios = value; this.RaisePropertyChanged("SelectedScenarios"); }
        }

        #endregion

        #region Contents

        private bool _includeAttributeSummary;
        public bool IncludeAttributeSummary
        {
            get { return _includeAttributeSummary; }
            set { SetProperty(ref _includeAttributeSummary, value, "IncludeAttributeSummary"); }
        }
        private bool _includeLevelSummaries;
        public bool IncludeLevelSummaries
        {
            get { return _includeLevelSummaries; }
            set { SetProperty(ref _includeLevelSummaries, value, "IncludeLevelSummaries"); }
        }
        private bool _includeutilities;
        public bool IncludeUtilities
        {
            get { return _includeutilities; }
            set { _includeutilities = value; this.RaisePropertyChanged("IncludeUtilities"); }
        }
        public ObservableCollection<SegmentVariableViewModel> SegmentOptions { get; set; }
        public ObservableCollection<CheckBoxOption> WeightOptions { get; set; }
        /// <summary>
        /// Auto-property with no change notification; RescaleUtilities is its two-state view.
        /// </summary>
        public UtilityConversionType ScalingMethod { get; set; }
        /// <summary>
        /// Maps the two-state check box onto ScalingMethod: true selects zero-centered differences,
        /// false selects the raw utilities. Any other ScalingMethod value reads as
        /// false. ScalingMethod does not raise change notifications, so this binding is refreshed
        /// only through its own setter.
        /// </summary>
        public bool RescaleUtilities
        {
            get { return this.ScalingMethod == UtilityConversionType.ZeroCentered; }
            set
            {
                if (value)
                {
                    this.ScalingMethod = UtilityConversionType.ZeroCentered;
                }
                else
                {
                    this.ScalingMethod = UtilityConversionType.None;
                }

                this.RaisePropertyChanged("RescaleUtilities");
            }
        }
        private bool _includeimportances;
        public bool IncludeImportances
        {
            get { return _includeimportances; }
            set
            {
                _includeimportances = value;
                this.RaisePropertyChanged("IncludeImportances");
            }
        }
        /// <summary>
        /// Plain auto-properties such as this one raise no PropertyChanged, so bindings do not see
        /// changes made in code, for example values restored by LoadStateInfo.
        /// </summary>
        public bool IncludeUtilityExplanations { get; set; }
        private bool _includeScenarioDescriptionShares;
        public bool IncludeScenarioDescriptionShares
        {
            get { return _includeScenarioDescriptionShares; }
            set { SetProperty(ref _includeScenarioDescriptionShares, value, "IncludeScenarioDescriptionShares"); }
        }
        private bool _includeScenarioShares;
        public bool IncludeScenarioShares
        {
            get { return _includeScenarioShares; }
            set { SetProperty(ref _includeScenarioShares, value, "IncludeScenarioShares"); }
        }
        public bool IncludeScenarioSharesNone { get; set; }
        public bool IncludeScenarioBaseCaseComparison { get; set; }
        private bool _includeScenarioGraphs;
        public bool IncludeScenarioGraphs
        {
            get { return _includeScenarioGraphs; }
            set { SetProperty(ref _includeScenarioGraphs, value, "IncludeScenarioGraphs"); }
        }

        /// <summary>
        /// Number of decimal places, 2 by default; it is saved and restored as an integer string.
        /// </summary>
        public int Precision { get; set; }

        #endregion

        #region Close Window Methods

        /// <summary>
        /// Set just before the window closes: true when closed through save, false when cancelled.
        /// Callers read it after the window has closed to decide whether to use the settings.
        /// </summary>
        public bool Success { get; private set; }

        private String _errortext = string.Empty;
        public String ErrorText
        {
            get { return _errortext; }
            private set { _errortext = value; this.RaisePropertyChanged("ErrorText"); }
        }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }
        /// <summary>
        /// SetBusyState is called before the window closes.
        /// </summary>
        private void CloseWindowSave(Window window)
        {
            UIServices.SetBusyState();
            Success = true;
            window.Close();
        }

        /// <summary>
        /// Runs as the save command's CanExecute and also sets ErrorText, so the message shown
        /// always matches the first check that fails. ErrorText is cleared first so that a stale
        /// message disappears once the settings become valid.
        /// </summary>
        private Boolean CanCloseWindowSave(Window a)
        {
            this.ErrorText = String.Empty;
            // An empty scenario list also fails here, because All is true for an empty sequence.
            if (this.SelectedScenarios.All(x => !x.IsChecked))
            {
                this.ErrorText = "At least one scenario must be included in the report.";
                return false;
            }

            // Counts the kinds of slide selected. Description shares and scenario shares count
            // together as one kind. Utilities alone is enough, but importances, explanations, the
            // none share and the base-case comparison do not count. For example, if only
            // IncludeScenarioShares is true the count is 1 and the check passes.
            int settingsvalid = 0;
            if (this.IncludeAttributeSummary) settingsvalid++;
            if (this.IncludeLevelSummaries) settingsvalid++;
            if (this.IncludeUtilities) settingsvalid++;
            if (this.IncludeScenarioDescriptionShares || this.IncludeScenarioShares) settingsvalid++;
            if (this.IncludeScenarioGraphs) settingsvalid++;
            if (settingsvalid == 0)
            {
                this.ErrorText = "At least one type of slide must be included.";
                return false;
            }

            // An unchecked row that is still marked as base case blocks saving until it is checked
            // again or another base case is chosen.
            if (this.SelectedScenarios.Any(x => !x.IsChecked && x.IsBaseCase))
            {
                this.ErrorText = "A scenario must be included before it can be used as a base case.";
                return false;
            }

            return this.SelectedScenarios.Any(x => x.IsChecked);
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }
        private void CloseWindowCancel(Window window)
        {
            Success = false;
            window.Close();
        }

        #endregion

        /// <summary>
        /// Keeps at most one base case: every row except the sender is cleared. Clearing fires no
        /// further callbacks, because SelectionItem raises IsBaseCaseClicked only when its flag is
        /// set to true.
        /// </summary>
        private void BaseCaseClicked(object sender, EventArgs e)
        {
            foreach (var selitem in this.SelectedScenarios)
            {
                if (selitem != sender)
                {
                    selitem.IsBaseCase = false; 
                }
            }
            this.CloseWindowSaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called only when an item's IsChecked actually changes value.
        /// </summary>
        private void SelectionCheckChanged(object sender, EventArgs e)
        {
            this.CloseWindowSaveCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sets or gets the selected scenarios that should be included in the report.
        /// </summary>
        private IEnumerable<String> SelectedScenarioLabels
        {
            get
            {
                // The getter returns a deferred query, so the labels are read when the result is
                // enumerated, for example by String.Join in SaveStateInfo.
                if (_selectedScenarios == null) return Array.Empty<string>();
                return _selectedScenarios.Where(x => x.IsChecked).Select(x => x.Label);
            }
            set
            {
                // Each row is checked only if its label is in the value, so rows not listed become
                // unchecked, and listed labels with no matching row are ignored. For example, an
                // empty saved string split on '\n' gives one empty label, which unchecks every row
                // with a non-empty label.
                foreach (var item in _selectedScenarios)
                {
                    item.IsChecked = value.Contains(item.Label);
                }
            }
        }

        /// <summary>
        /// Sets or gets the base case scenario for the report.
        /// </summary>
        private String BaseCase
        {
            // Returns the first row marked as base case, or null when there is none; SaveStateInfo
            // stores null as an empty string.
            get { return _selectedScenarios?.Where(x => x.IsBaseCase).Select(x => x.Label).FirstOrDefault(); }
            set
            {
                // A blank value, such as the empty string saved when there was no base case,
                // leaves the current flags unchanged.
                if (String.IsNullOrWhiteSpace(value)) return;
                foreach (var item in _selectedScenarios)
                {
                    if (value == item.Label)
                    {
                        // Setting the flag to true raises IsBaseCaseClicked, and BaseCaseClicked
                        // then clears the flag on every other row, so no separate clearing step is
                        // needed.
                        item.IsBaseCase = true;
                    }
                }
            }
        }

        #region UI Persistence

        /// <summary>
        /// Default height of 250 pixels; the setter raises PropertyChanged only when the value
        /// differs.
        /// </summary>
        private GridLength _settingsheight = new GridLength(250, GridUnitType.Pixel);
        public GridLength SettingsHeight
        {
            get { return _settingsheight; }
            set { if (value != _settingsheight) { _settingsheight = value; this.RaisePropertyChanged("SettingsHeight"); } }
        }

        /// <summary>
        /// Does nothing when there are no breadcrumbs. Each setting is restored only if its key is
        /// present, so missing keys keep the defaults from the constructor.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                // For example, breadcrumbs "Project" and "Report" give keys such as
                // "Project.Report.PowerPointReportSettingsViewModel.Precision".
                String statekey = String.Join(".", breadcrumbs) + ".PowerPointReportSettingsViewModel";

                if (stateinfostore.ContainsKey(statekey + ".SelectedScenarioLabels"))
                    this.SelectedScenarioLabels = stateinfostore[statekey + ".SelectedScenarioLabels"].Split('\n');
                if (stateinfostore.ContainsKey(statekey + ".BaseCase"))
                    this.BaseCase = stateinfostore[statekey + ".BaseCase"];
                if (stateinfostore.ContainsKey(statekey + ".IncludeAttributeSummary"))
                    this.IncludeAttributeSummary = Convert.ToBoolean(stateinfostore[statekey + ".IncludeAttributeSummary"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeLevelSummaries"))
                    this.IncludeLevelSummaries = Convert.ToBoolean(stateinfostore[statekey + ".IncludeLevelSummaries"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeUtilities"))
                    this.IncludeUtilities = Convert.ToBoolean(stateinfostore[statekey + ".IncludeUtilities"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".ScalingMethod"))
                    this.ScalingMethod = stateinfostore[statekey + ".ScalingMethod"].FromDescription<UtilityConversionType>();
                if (stateinfostore.ContainsKey(statekey + ".IncludeImportances"))
                    this.IncludeImportances = Convert.ToBoolean(stateinfostore[statekey + ".IncludeImportances"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeUtilityExplanations"))
                    this.IncludeUtilityExplanations = Convert.ToBoolean(stateinfostore[statekey + ".IncludeUtilityExplanations"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeScenarioDescriptionShares"))
                    this.IncludeScenarioDescriptionShares = Convert.ToBoolean(stateinfostore[statekey + ".IncludeScenarioDescriptionShares"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeScenarioShares"))
                    this.IncludeScenarioShares = Convert.ToBoolean(stateinfostore[statekey + ".IncludeScenarioShares"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeScenarioSharesNone"))
                    this.IncludeScenarioSharesNone = Convert.ToBoolean(stateinfostore[statekey + ".IncludeScenarioSharesNone"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeScenarioBaseCaseComparison"))
                    this.IncludeScenarioBaseCaseComparison = Convert.ToBoolean(stateinfostore[statekey + ".IncludeScenarioBaseCaseComparison"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".IncludeScenarioGraphs"))
                    this.IncludeScenarioGraphs = Convert.ToBoolean(stateinfostore[statekey + ".IncludeScenarioGraphs"], CultureInfo.InvariantCulture);
                if (stateinfostore.ContainsKey(statekey + ".Precision"))
                    this.Precision = Convert.ToInt32(stateinfostore[statekey + ".Precision"]);

                if (stateinfostore.ContainsKey(statekey + ".SettingsHeight"))
                    this.SettingsHeight = new GridLength(Convert.ToInt32(stateinfostore[statekey + ".SettingsHeight"]), GridUnitType.Pixel);
            }
        }
        /// <summary>
        /// Writes every setting each time and overwrites older values under the same keys; with
        /// null or empty breadcrumbs nothing is written.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                String statekey = String.Join(".", breadcrumbs) + ".PowerPointReportSettingsViewModel";

                // Checked labels are joined with '\n' and split on '\n' when loaded.
                stateinfostore[statekey + ".SelectedScenarioLabels"] = String.Join("\n", this.SelectedScenarioLabels);
                stateinfostore[statekey + ".BaseCase"] = this.BaseCase ?? String.Empty;
                stateinfostore[statekey + ".IncludeAttributeSummary"] = this.IncludeAttributeSummary.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeLevelSummaries"] = this.IncludeLevelSummaries.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeUtilities"] = this.IncludeUtilities.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".ScalingMethod"] = this.ScalingMethod.ToDescription();
                stateinfostore[statekey + ".IncludeImportances"] = this.IncludeImportances.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeUtilityExplanations"] = this.IncludeUtilityExplanations.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeScenarioDescriptionShares"] = this.IncludeScenarioDescriptionShares.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeScenarioShares"] = this.IncludeScenarioShares.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeScenarioSharesNone"] = this.IncludeScenarioSharesNone.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeScenarioBaseCaseComparison"] = this.IncludeScenarioBaseCaseComparison.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".IncludeScenarioGraphs"] = this.IncludeScenarioGraphs.ToString(CultureInfo.InvariantCulture);
                stateinfostore[statekey + ".Precision"] = this.Precision.ToString();

                // The height is converted to an integer; Convert.ToInt32 rounds, so 250.6 is
                // stored as 251.
                stateinfostore[statekey + ".SettingsHeight"] = Convert.ToInt32(this.SettingsHeight.Value).ToString();
            }
        }

        #endregion

        #region internal classes

        /// <summary>
        /// One row in the scenario list. It reports check changes and base-case selection to the
        /// owning view model through the two handlers passed to its constructor.
        /// </summary>
        public class SelectionItem : BindableBase
        {
            private String _label = String.Empty;
            public String Label { get { return _label; } set { SetProperty(ref _label, value, "Label"); } }
            private bool _ischecked = true;
            public bool IsChecked
            {
                get { return _ischecked; }
                set
                {
                    // SetProperty returns true only when the value changes, so CheckChanged fires
                    // only on a real toggle; setting the same value again does nothing.
                    if (SetProperty(ref _ischecked, value, "IsChecked"))
                    {
                        this.CheckChanged(this, EventArgs.Empty);
                    }
                }
            }

            private event EventHandler IsBaseCaseClicked;

            private bool _canbebasecase;
            public bool CanBeBaseCase { get { return _canbebasecase; } set { SetProperty(ref _canbebasecase, value, "CanBeBaseCase"); } }
            private bool _isbasecase;
            public bool IsBaseCase
            {
                get { return _isbasecase; }
                set
                {
                    // The field is assigned and PropertyChanged is raised even when the value is
                    // unchanged. The base-case handler runs on every set to true, including a
                    // repeat set.
                    _isbasecase = value;
                    if (_isbasecase)
                    {
                        if (this.IsBaseCaseClicked != null) this.IsBaseCaseClicked(this, EventArgs.Empty);
                    }
                    this.RaisePropertyChanged("IsBaseCase");
                }
            }

            // Dirty Flag
            private bool _isdirty;
            /// <summary>
            /// Copied from the scenario's report item in Create; it has no effect on validation.
            /// </summary>
            public bool IsDirty { get { return _isdirty; } set { _isdirty = value; this.RaisePropertyChanged("IsDirty"); } }

            private event EventHandler CheckChanged;

            /// <summary>
            /// Both handlers are attached here, so the owning view model gets notified from the
            /// first change onward.
            /// </summary>
            public SelectionItem(EventHandler isbasecasehandler, EventHandler checkChanged)
            {
                this.IsBaseCaseClicked += isbasecasehandler;
                this.CheckChanged += checkChanged;
            }
        }

        #endregion

    }
}
