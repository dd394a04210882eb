/*
 * Collects the settings for generating an Excel simulator through a five-tab wizard: a utility
 * run, an optional scenario, a simulation method with an optional exponent, a product limit,
 * segmentation variables and a weighting variable. Create fills the selectable lists from the
 * project view model. Checking a SelectableItem calls back into this view model, so single-choice
 * lists can uncheck their siblings. Back and Next move between tab indexes and skip tabs whose
 * Visibility property is Collapsed. Finish asks for a save path and then closes the window, and
 * the selections are persisted under keys built from breadcrumbs.
 */
using Prism.Commands;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class CreateExcelSimulatorViewModel : Prism.Mvvm.BindableBase, IPersistUIStateInfo
    {
        /// <summary>
        /// Tab indexes compared against SelectedTabIndex. BackTab, NextTab, CanBackTab and
        /// CanNextTab depend on them running 0 to 4 in wizard order.
        /// </summary>
        private const int Introduction = 0;

        private const int Utilities = 1;

        private const int Scenario = 2;

        private const int Segmentation = 3;

        private const int Weighting = 4;

        private ProjectViewModel _projectvm;

        /// <summary>
        /// Used as the label of the first weighting item, so Create makes it the default weighting
        /// choice.
        /// </summary>
        public readonly string NoWeightingText = "No weighting";

        private int _selectedtabindex;

        /// <summary>
        /// A checkable row whose callback fires only when the item becomes checked. Unchecking
        /// never fires it, so handlers that clear sibling items do not trigger each other.
        /// </summary>
        [System.Obsolete("Refactor to SelectableItemViewModel")]
        public class SelectableItem : Prism.Mvvm.BindableBase
        {
            private bool _ischecked;

            /// <summary>
            /// Set only by the constructor. A null handler leaves the event empty, so the
            /// null-conditional Invoke does nothing for segmentation rows.
            /// </summary>
            private event EventHandler _ischeckedclicked;

            public bool IsChecked
            {
                get { return _ischecked; }
                set
                {
                    _ischecked = value;
                    if (_ischecked)
                    {
                        // The handler runs before PropertyChanged is raised, so siblings are
                        // already unchecked when the view is told about this item.
                        _ischeckedclicked?.Invoke(this, EventArgs.Empty);
                    }

                    RaisePropertyChanged(nameof(IsChecked));
                }
            }

            public string Label { get; private set; }

            public SelectableItem(string label, EventHandler ischeckedhandler)
            {
                Label = label;
                _ischeckedclicked += ischeckedhandler;
            }
        }

        public ObservableCollection<SelectableItem> UtilityRuns { get; set; } = new ObservableCollection<SelectableItem>();

        public ObservableCollection<SelectableItem> Scenarios { get; set; } = new ObservableCollection<SelectableItem>();

        private string _errortext = string.Empty;

        /// <summary>
        /// Private, so instances come only from Create. Each navigation command observes
        /// SelectedTabIndex, so its CanExecute is re-evaluated on every tab change. Success starts
        /// true and only CancelWindow sets it false.
        /// </summary>
        private CreateExcelSimulatorViewModel()
        {
            BackCommand = new DelegateCommand(BackTab, CanBackTab);
            NextCommand = new DelegateCommand(NextTab, CanNextTab);
            FinishCommand = new DelegateCommand<Window>(FinishTab, CanFinishTab);
            CancelCommand = new DelegateCommand<Window>(CancelWindow);

            BackCommand.ObservesProperty(() => SelectedTabIndex);
            NextCommand.ObservesProperty(() => SelectedTabIndex);
            FinishCommand.ObservesProperty(() => SelectedTabIndex);

            Success = true;
        }

        /// <summary>
        /// Requires at least one utility run label, because indexing UtilityRuns[0] throws
        /// ArgumentOutOfRangeException on an empty list.
        /// </summary>
        public static CreateExcelSimulatorViewModel Create(ProjectViewModel projectvm)
        {
            var vm = new CreateExcelSimulatorViewModel
            {
                _projectvm = projectvm
            };


            foreach (var utilityrun in projectvm.UtilityRunLabels)
            {
                vm.UtilityRuns.Add(new SelectableItem(utilityrun, vm.UtilityRunClicked));
            }

            // Checking the first run fires UtilityRunClicked, which unchecks the rest. With a
            // single run this choice stands, and the Utilities tab is skipped.
            vm.UtilityRuns[0].IsChecked = true;

            foreach (var scenario in projectvm.Scenarios)
            {
                vm.Scenarios.Add(new SelectableItem(scenario.Label, vm.ScenarioClicked));
            }

            // Without demographic variables both collections stay null. The visibility and
            // selection properties below treat null as empty, which hides the Segmentation and
            // Weighting tabs.
            if (vm._projectvm.DemographicsVM.HasVariables)
            {
                vm.SegmentationVariables = new ObservableCollection<SelectableItem>();
                vm.WeightingVariables = new ObservableCollection<SelectableItem>
                {
                    new SelectableItem(vm.NoWeightingText, vm.WeightRadioSelected)
                };
                // Continuous variables become weighting choices and categorical ones segmentation
                // choices. Variables of any other type are not offered at all.
                foreach (var varInfo in vm._projectvm.DemographicProvider.DemographicVariables)
                {
                    if (varInfo.VariableType == BRASATEC.Data.Abstractions.VariableType.Continuous)
                    {
                        vm.WeightingVariables.Add(new SelectableItem(varInfo.Label, vm.WeightRadioSelected));
                    }
                    else if (varInfo.VariableType == BRASATEC.Data.Abstractions.VariableType.Categorical)
                    {
                        vm.SegmentationVariables.Add(new SelectableItem(varInfo.Label, null));
                    }
                }

                // Selects the "No weighting" item through the setter, which checks it and clears
                // the others.
                vm.SelectedWeightingVariable = vm.WeightingVariables.First().Label;
            }
            return vm;
        }

        public bool Success { get; private set; }

        public int SelectedTabIndex
        {
            get { return _selectedtabindex; }
            set
            {
                _selectedtabindex = value;
                RaisePropertyChanged(nameof(SelectedTabIndex));
            }
        }

        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        /// <summary>
        /// Null until FinishTab gets a path from the save dialog.
        /// </summary>
        public string SimulatorFileName { get; private set; }

        /// <summary>
        /// Shown only with more than one run. A single run is already checked by Create, so there
        /// is nothing to choose.
        /// </summary>
        public Visibility UtilitiesVisible
        {
            get
            {
                if (UtilityRuns != null && UtilityRuns.Count() > 1)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// First throws InvalidOperationException when no run is checked. SaveStateInfo reads this
        /// property too.
        /// </summary>
        public string SelectedUtilityRun
        {
            get
            {
                return
                    UtilityRuns
                        .Where(x => x.IsChecked)
                        .First()
                        .Label;
            }
            private set
            {
                // Every item with a matching label is checked in turn. Each check fires
                // UtilityRunClicked, so with duplicate labels the last match wins. An unknown
                // label changes nothing.
                foreach (var x in UtilityRuns)
                {
                    if (x.Label == value)
                    {
                        x.IsChecked = true;
                    }
                }

                RaisePropertyChanged(nameof(SelectedUtilityRun));
            }
        }

        /// <summary>
        /// Gives the run list radio-button behaviour. Unchecking the others does not re-enter this
        /// method, because SelectableItem fires only on a check.
        /// </summary>
        private void UtilityRunClicked(object sender, EventArgs e)
        {
            foreach (var x in UtilityRuns)
            {
                if (x != sender)
                {
                    x.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Null stands for the blank scenario. Otherwise First throws if UseBlankScenario is false
        /// and no scenario is checked.
        /// </summary>
        public string SelectedScenario
        {
            get
            {
                if (UseBlankScenario)
                {
                    return null;
                }

                return
                    Scenarios
                        .Where(x => x.IsChecked)
                        .First()
                        .Label;
            }
            private set
            {
                foreach (var x in Scenarios)
                {
                    if (x.Label == value)
                    {
                        // Checking fires ScenarioClicked, which also clears UseBlankScenario.
                        x.IsChecked = true;
                    }
                }

                RaisePropertyChanged(nameof(SelectedScenario));
            }
        }

        /// <summary>
        /// Choosing a real scenario turns off the blank option first. Setting UseBlankScenario to
        /// false does not touch the scenario items, so the loop below is what clears the siblings.
        /// </summary>
        private void ScenarioClicked(object sender, EventArgs e)
        {
            UseBlankScenario = false;
            foreach (var x in Scenarios)
            {
                if (x != sender)
                {
                    x.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Starts true, so no scenario is selected until the user picks one.
        /// </summary>
        private bool _useblankscenario = true;

        public bool UseBlankScenario
        {
            get { return _useblankscenario; }
            set
            {
                _useblankscenario = value;
                if (_useblankscenario)
                {
                    // Unchecking does not fire ScenarioClicked, so this cannot set the flag back
                    // to false.
                    foreach (var scenario in Scenarios)
                    {
                        scenario.IsChecked = false;
                    }
                }

                RaisePropertyChanged(nameof(UseBlankScenario));
            }
        }

        public IEnumerable<string> SimulationMethods
        {
            // Yields the description of each enum value. State persistence round-trips the method
            // through ToDescription and FromDescription with the same strings.
            get { return Enum.GetValues(typeof(SimulationMethod)).Cast<SimulationMethod>().Select(x => x.ToDescription()); }
        }

        private SimulationMethod _simmethod;

        public SimulationMethod SelectedSimulationMethod
        {
            get { return _simmethod; }
            set
            {
                // Assigning the same value raises nothing. ExponentVisibility is derived from the
                // method, so it is notified together with it.
                if (_simmethod != value)
                {
                    _simmethod = value;
                    RaisePropertyChanged(nameof(SelectedSimulationMethod));
                    RaisePropertyChanged(nameof(ExponentVisibility));
                }
            }
        }

        public Visibility ExponentVisibility
        {
            get
            {
                // An exponent applies only to share of preference and randomized first choice.
                return SelectedSimulationMethod == SimulationMethod.ShareOfPreference || SelectedSimulationMethod == SimulationMethod.RandomizedFirstChoice
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        private bool _includeexponent = true;

        public bool IncludeExponent
        {
            get { return _includeexponent; }
            set
            {
                if (value != _includeexponent)
                {
                    _includeexponent = value;
                    RaisePropertyChanged(nameof(IncludeExponent));
                }
            }
        }

        /// <summary>
        /// Defaults to six products unless loaded state overrides it.
        /// </summary>
        private int _maxproducts = 6;

        public int MaxProducts
        {
            get
            {
                return _maxproducts;
            }
            set
            {
                if (_maxproducts != value)
                {
                    _maxproducts = value;
                    RaisePropertyChanged(nameof(MaxProducts));
                }
            }
        }

        public Visibility SegmentsVisible
        {
            get
            {
                // A null list gives null from the null-conditional Any, which fails the == true
                // test, so the tab is hidden.
                if (SegmentationVariables?.Any() == true)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<SelectableItem> SegmentationVariables { get; set; }

        public IEnumerable<string> SelectedSegmentationVariables
        {
            get
            {
                if (SegmentationVariables == null)
                {
                    return Array.Empty<string>();
                }

                // Returns a lazy query, so each enumeration reflects the current check states.
                return SegmentationVariables.Where(x => x.IsChecked).Select(x => x.Label);
            }
            private set
            {
                if (SegmentationVariables != null)
                {
                    // Only checks matching items and never unchecks any. Loaded labels are
                    // therefore added to whatever is already checked, which is nothing right after
                    // Create.
                    foreach (var x in SegmentationVariables)
                    {
                        if (value.Contains(x.Label))
                        {
                            x.IsChecked = true;
                        }
                    }
                }

                RaisePropertyChanged(nameof(SelectedSegmentationVariables));
            }
        }

        public Visibility WeightsVisible
        {
            get
            {
                // Greater than one because the first item is always "No weighting". The tab
                // appears only when at least one continuous variable exists.
                if (WeightingVariables != null && WeightingVariables.Count() > 1)
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        public ObservableCollection<SelectableItem> WeightingVariables { get; set; }

        public string SelectedWeightingVariable
        {
            get
            {
                // Single throws unless exactly one item is checked. Without demographic variables
                // the result is an empty string, which the setter later ignores when state is
                // loaded.
                return WeightingVariables == null
                    ? string.Empty
                    : WeightingVariables.Where(x => x.IsChecked).Select(x => x.Label).Single();
            }
            private set
            {
                // A blank value, or one that matches no label, leaves the current choice
                // unchanged rather than clearing every item.
                if (WeightingVariables != null && !string.IsNullOrWhiteSpace(value) && WeightingVariables.Any(x => x.Label == value))
                {
                    foreach (var x in WeightingVariables)
                    {
                        // Unlike the other setters, this one clears non-matching items directly.
                        x.IsChecked = value == x.Label;
                    }
                }

                RaisePropertyChanged(nameof(SelectedWeightingVariable));
            }
        }

        /// <summary>
        /// Re-entrancy guard. Setting the sender's IsChecked to true inside the loop fires
        /// WeightRadioSelected again, and this flag makes that nested call return at once.
        /// </summary>
        private bool _isselectingweight;

        private void WeightRadioSelected(object sender, EventArgs e)
        {
            if (!_isselectingweight)
            {
                _isselectingweight = true;

                if (WeightingVariables != null)
                {
                    if (sender is SelectableItem senditem)
                    {
                        foreach (var x in WeightingVariables)
                        {
                            // Checks the clicked item and unchecks all the others. Unchecking does
                            // not fire callbacks, so only the sender's own re-check re-enters.
                            x.IsChecked = senditem == x;
                        }
                    }
                }

                _isselectingweight = false;
            }
        }

        public DelegateCommand BackCommand { get; private set; }

        /// <summary>
        /// Mirrors NextTab, skipping hidden tabs. Example: on Weighting with no categorical
        /// variables, SegmentsVisible is Collapsed, so Back goes to Scenario.
        /// </summary>
        private void BackTab()
        {
            switch (SelectedTabIndex)
            {
                case Introduction:
                    break;
                case Utilities:
                    SelectedTabIndex = Introduction;
                    break;
                case Scenario:
                    if (UtilitiesVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Utilities;
                    }
                    else
                    {
                        SelectedTabIndex = Introduction;
                    }

                    break;
                case Segmentation:
                    SelectedTabIndex = Scenario;
                    break;
                case Weighting:
                    if (SegmentsVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Segmentation;
                    }
                    else
                    {
                        SelectedTabIndex = Scenario;
                    }

                    break;
            }
        }

        private bool CanBackTab()
        {
            // Back is disabled only on the Introduction tab.
            return SelectedTabIndex > Introduction;
        }

        public DelegateCommand NextCommand { get; private set; }

        /// <summary>
        /// Example: with one utility run, UtilitiesVisible is Collapsed, so Next from Introduction
        /// jumps to Scenario. From Scenario with neither segmentation nor weights the index stays
        /// put, and CanNextTab disables the button in that case.
        /// </summary>
        private void NextTab()
        {
            switch (SelectedTabIndex)
            {
                case Introduction:
                    if (UtilitiesVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Utilities;
                    }
                    else
                    {
                        SelectedTabIndex = Scenario;
                    }

                    break;
                case Utilities:
                    SelectedTabIndex = Scenario;
                    break;
                case Scenario:
                    if (SegmentsVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Segmentation;
                    }
                    else if (WeightsVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Weighting;
                    }

                    break;
                case Segmentation:
                    if (WeightsVisible == Visibility.Visible)
                    {
                        SelectedTabIndex = Weighting;
                    }

                    break;
            }
        }

        /// <summary>
        /// Returns false exactly where NextTab would not move, so Next is disabled on the last
        /// visible tab. Weighting is always the last tab.
        /// </summary>
        private bool CanNextTab()
        {
            switch (SelectedTabIndex)
            {
                case Scenario:
                    if (SegmentsVisible == Visibility.Collapsed && WeightsVisible == Visibility.Collapsed)
                    {
                        return false;
                    }

                    break;
                case Segmentation:
                    if (WeightsVisible == Visibility.Collapsed)
                    {
                        return false;
                    }

                    break;
                case Weighting:
                    return false;
            }

            return true;
        }

        public DelegateCommand<Window> FinishCommand { get; private set; }

        /// <summary>
        /// If the save dialog is cancelled, the method returns before closing, so the wizard stays
        /// open with SimulatorFileName unchanged.
        /// </summary>
        private void FinishTab(Window window)
        {
            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Simulator",
                DefaultExt = ".xlsx",
                Filter = "Excel 2007 and later Workbook (*.xlsx)|*.xlsx",
                FileName = "Simulator.xlsx"
            };

            var result = dlg.ShowDialog();
            if (result == true)
            {
                SimulatorFileName = dlg.FileName;
            }
            else
            {
                return;
            }

            Success = true;
            window.Close();
        }

        private bool CanFinishTab(Window a)
        {
            // Clearing and setting ErrorText here updates the visible error message as a side
            // effect whenever CanExecute is evaluated. With the observed property, that happens on
            // each tab change.
            ErrorText = string.Empty;

            if (!UtilityRuns.Any(x => x.IsChecked))
            {
                ErrorText = "At least one utility run must be selected.";
                return false;
            }

            return string.IsNullOrEmpty(ErrorText);

        }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        /// <summary>
        /// Success false marks the dialog as cancelled. SimulatorFileName is left as it was.
        /// </summary>
        private void CancelWindow(Window window)
        {
            Success = false;
            window.Close();
        }

        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            // Without breadcrumbs nothing is loaded. Example: breadcrumbs "A" and "B" give keys
            // such as "A.B.CreateExcelSimulatorViewModel.MaxProducts". A key that is absent leaves
            // that setting at its current value.
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                var prefix = string.Join(".", breadcrumbs) + "." + nameof(CreateExcelSimulatorViewModel);

                if (stateinfostore.ContainsKey(prefix + "." + nameof(SelectedUtilityRun)))
                {
                    // A stored run label that no longer exists matches no item and leaves the run
                    // chosen by Create.
                    SelectedUtilityRun = stateinfostore[prefix + "." + nameof(SelectedUtilityRun)];
                }

                if (stateinfostore.ContainsKey(prefix + "." + nameof(SelectedSimulationMethod)))
                {
                    SelectedSimulationMethod = stateinfostore[prefix + "." + nameof(SelectedSimulationMethod)].FromDescription<SimulationMethod>();
                }

                if (stateinfostore.ContainsKey(prefix + "." + nameof(IncludeExponent)))
                {
                    // Invariant culture matches the invariant-culture string written by
                    // SaveStateInfo.
                    IncludeExponent = Convert.ToBoolean(stateinfostore[prefix + "." + nameof(IncludeExponent)], CultureInfo.InvariantCulture);
                }

                if (stateinfostore.ContainsKey(prefix + "." + nameof(MaxProducts)))
                {
                    // Parsed with the current culture, matching the culture-dependent ToString in
                    // SaveStateInfo.
                    MaxProducts = Convert.ToInt32(stateinfostore[prefix + "." + nameof(MaxProducts)]);
                }

                if (stateinfostore.ContainsKey(prefix + "." + nameof(SelectedSegmentationVariables)))
                {
                    // Labels were joined with newlines when saved, so a label containing a newline
                    // splits into pieces that match nothing.
                    SelectedSegmentationVariables = stateinfostore[prefix + "." + nameof(SelectedSegmentationVariables)].Split('\n');
                }

                if (stateinfostore.ContainsKey(prefix + "." + nameof(SelectedWeightingVariable)))
                {
                    // A stored name that is no longer a weight variable leaves the current choice.
                    SelectedWeightingVariable = stateinfostore[prefix + "." + nameof(SelectedWeightingVariable)];
                }
            }
        }

        /// <summary>
        /// Writes the same keys LoadStateInfo reads. The scenario choice is not among them, so it
        /// starts as the blank scenario on each load. Reading SelectedUtilityRun throws if no run
        /// is checked.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateinfostore, params string[] breadcrumbs)
        {
            if (breadcrumbs != null && breadcrumbs.Any())
            {
                var prefix = string.Join(".", breadcrumbs) + "." + nameof(CreateExcelSimulatorViewModel);

                stateinfostore[prefix + "." + nameof(SelectedUtilityRun)] = SelectedUtilityRun;
                stateinfostore[prefix + "." + nameof(SelectedSimulationMethod)] = SelectedSimulationMethod.ToDescription();
                stateinfostore[prefix + "." + nameof(IncludeExponent)] = IncludeExponent.ToString(CultureInfo.InvariantCulture);
                stateinfostore[prefix + "." + nameof(MaxProducts)] = MaxProducts.ToString();
                // An empty selection saves an empty string. On load that splits into a single
                // empty label, which matches no variable.
                stateinfostore[prefix + "." + nameof(SelectedSegmentationVariables)] = string.Join("\n", SelectedSegmentationVariables);
                // Without demographic variables this stores an empty string, which the setter
                // skips because it is blank.
                stateinfostore[prefix + "." + nameof(SelectedWeightingVariable)] = SelectedWeightingVariable;
            }
        }
    }
}
