/*
 * Backs the Excel report settings dialog: one row per scenario, each with an include checkbox and
 * a base-case choice that acts like a radio group, plus an include-summary option. The public
 * constructor builds the rows from the scenario map, taking each row's checked state from the
 * selection map and its base-case eligibility from its result type. Save is enabled only while at
 * least one row is included and no excluded row is the base case, and it writes the reason to
 * ErrorText; both commands set Success and close the window. LoadStateInfo and SaveStateInfo keep
 * the summary flag, the included labels and the base case under breadcrumb-prefixed keys.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class ExcelReportSettingsViewModel : BindableBase, IPersistUIStateInfo
    {
        /// <summary>
        /// One scenario row: its label, whether it is included, whether it may be and is the base
        /// case, and a dirty flag copied from the source item.
        /// </summary>
        public class SelectionItem : BindableBase
        {
            /// <summary>
            /// Callback from the owner, run when this row becomes base case; the owner uses it to
            /// clear the flag on every other row.
            /// </summary>
            private readonly Action<SelectionItem> _isBaseCaseAction;

            private bool _canBeBaseCase;
            /// <summary>
            /// New rows start included; the selection map or loaded state may later uncheck them.
            /// </summary>
            private bool _isChecked = true;
            private bool _isBaseCase;
            private bool _isdirty;

            public SelectionItem(string label, Action<SelectionItem> isBaseCaseAction)
            {
                this.Label = label;
                this._isBaseCaseAction = isBaseCaseAction;
            }

            public string Label { get; }

            public bool IsChecked
            {
                get => _isChecked;
                set => this.SetProperty(ref this._isChecked, value);
            }

            public bool CanBeBaseCase
            {
                get => _canBeBaseCase;
                set => this.SetProperty(ref this._canBeBaseCase, value);
            }

            /// <summary>
            /// Every change is stored, but only a change to true is announced, so choosing this
            /// item as base case clears the flag on the other items.
            /// </summary>
            public bool IsBaseCase
            {
                get => _isBaseCase;
                set
                {
                    if (this.SetProperty(ref this._isBaseCase, value) && value == true)
                    {
                        _isBaseCaseAction?.Invoke(this);
                    }
                }
            }

            public bool IsDirty
            {
                get => _isdirty;
                set => this.SetProperty(ref this._isdirty, value);
            }
        }

        /// <summary>
        /// Private so that instances are built through the public constructor, which adds the rows
        /// after the commands exist.
        /// </summary>
        private ExcelReportSettingsViewModel()
        {
            // Save is guarded by CloseWindowSaveCanExecute, while cancel has no guard.
            this.CloseWindowSaveCommand = new DelegateCommand<Window>(this.CloseWindowSaveExecute, this.CloseWindowSaveCanExecute);
            this.CloseWindowCancelCommand = new DelegateCommand<Window>(this.CloseWindowCancelExecute);
            return;
        }

        public ExcelReportSettingsViewModel(Dictionary<string, bool> selectedScenarios, Dictionary<string, ProjectViewModel.ExcelReportSettingsViewItem> scenarioToExcelReportSettingsViewItem) : this()
        {
            // Rows follow the key order of the settings map. Names missing from selectedScenarios
            // keep the default of checked.
            foreach (var scenario in scenarioToExcelReportSettingsViewItem.Keys)
            {
                // The callback walks SelectedScenarios as it stands when the flag is set, so it
                // also covers rows added after this one.
                var selectionItem = new SelectionItem(scenario, (SelectionItem sender) =>
                {
                    // radio button behaviour: unselect all but the sender
                    foreach (var item in this.SelectedScenarios)
                    {
                        if (!ReferenceEquals(item, sender))
                        {
                            item.IsBaseCase = false;
                        }
                    }
                });
                if (selectedScenarios.ContainsKey(scenario))
                {
                    selectionItem.IsChecked = selectedScenarios[scenario];
                }
                if (scenarioToExcelReportSettingsViewItem.ContainsKey(scenario))
                {
                    selectionItem.IsDirty = scenarioToExcelReportSettingsViewItem[scenario].IsDirty;
                    // Only a result type of exactly "Simulation" allows base case; any other type
                    // leaves CanBeBaseCase false.
                    selectionItem.CanBeBaseCase = scenarioToExcelReportSettingsViewItem[scenario].Result.ResultType == "Simulation";
                }
                this._selectedScenarios.Add(selectionItem);
            }
            return;
        }

        private bool _includeSummary = true;
        public bool IncludeSummary
        {
            get => _includeSummary;
            set => this.SetProperty(ref this._includeSummary, value);
        }

        private ObservableCollection<SelectionItem> _selectedScenarios = new ObservableCollection<SelectionItem>();
        public ObservableCollection<SelectionItem> SelectedScenarios
        {
            get => _selectedScenarios;
            private set => this.SetProperty(ref this._selectedScenarios, value);
        }

        private string _errorText = string.Empty;
        public string ErrorText
        {
            get => _errorText;
            private set => this.SetProperty(ref this._errorText, value);
        }

        public bool Success { get; private set; }

        public DelegateCommand<Window> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// Also sets ErrorText, so every CanExecute query refreshes the message. Example: both rows
        /// unchecked gives the first message; row A checked and row B unchecked but base case gives
        /// the second.
        /// </summary>
        private bool CloseWindowSaveCanExecute(Window a)
        {
            if (this.SelectedScenarios.All(x => !x.IsChecked))
            {
                ErrorText = "At least one scenario must be included in the report.";
                return false;
            }

            if (this.SelectedScenarios.Any(x => !x.IsChecked && x.IsBaseCase))
            {
                ErrorText = "A scenario must be included before it can be used as a base case.";
                return false;
            }

            ErrorText = string.Empty;

            // The first check has already ruled out "none checked", so this returns true.
            return this.SelectedScenarios.Any(x => x.IsChecked);
        }

        private void CloseWindowSaveExecute(Window window)
        {
            UIServices.SetBusyState();
            // Success records which command closed the dialog and is set even when no window is
            // passed.
            this.Success = true;
            window?.Close();
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancelExecute(Window window)
        {
            this.Success = false;
            window?.Close();
        }

        /// <summary>
        /// Persisted form of the selection: reading gives the labels of checked rows, and setting
        /// checks exactly the rows whose label is in the given list and unchecks the rest.
        /// </summary>
        private IEnumerable<string> SelectedScenarioLabels
        {
            get
            {
                return this._selectedScenarios?.Where(x => x.IsChecked)?.Select(x => x.Label) ?? Array.Empty<string>();
            }
            set
            {
                foreach (var item in this._selectedScenarios)
                {
                    item.IsChecked = value.Contains(item.Label);
                }
            }
        }

        /// <summary>
        /// Label of the first row flagged as base case, or null when no row is.
        /// </summary>
        private string BaseCase
        {
            get => this._selectedScenarios?.Where(x => x.IsBaseCase)?.Select(x => x.Label)?.FirstOrDefault();
            set
            {
                // A null or blank value leaves the current base-case flags unchanged.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    foreach (var item in this._selectedScenarios)
                    {
                        if (value == item.Label)
                        {
                            // do not break, use the last one only
                            item.IsBaseCase = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keys are the breadcrumbs joined with dots, then the class name and property name; for
        /// example, breadcrumbs "Project" and "Sim" give
        /// "Project.Sim.ExcelReportSettingsViewModel.IncludeSummary". Missing keys keep current
        /// values, and with no breadcrumbs nothing is loaded.
        /// </summary>
        void IPersistUIStateInfo.LoadStateInfo(IDictionary<string, string> stateInfoStore, params string[] breadCrumbs)
        {
            if (breadCrumbs != null && breadCrumbs.Any())
            {
                var lookupkeyslong = new[]
                    {
                        String.Join(".", breadCrumbs) + "." + nameof(ExcelReportSettingsViewModel)
                    };
                if (stateInfoStore.ContainsKey(lookupkeyslong[0] + "." + nameof(IncludeSummary)))
                {
                    // A stored value other than True or False, in any letter case, makes
                    // Convert.ToBoolean throw.
                    this.IncludeSummary = Convert.ToBoolean(stateInfoStore[lookupkeyslong[0] + "." + nameof(IncludeSummary)], System.Globalization.CultureInfo.InvariantCulture);
                }
                if (stateInfoStore.ContainsKey(lookupkeyslong[0] + "." + nameof(SelectedScenarioLabels)))
                {
                    // Labels were joined with newlines on save, so splitting on '\n' restores the
                    // list.
                    this.SelectedScenarioLabels = stateInfoStore[lookupkeyslong[0] + "." + nameof(SelectedScenarioLabels)].Split('\n');
                }
                if (stateInfoStore.ContainsKey(lookupkeyslong[0] + "." + nameof(BaseCase)))
                {
                    // Setting the base case clears the flag on the other rows through the row
                    // callback.
                    this.BaseCase = stateInfoStore[lookupkeyslong[0] + "." + nameof(BaseCase)];
                }
            }
        }

        /// <summary>
        /// Writes all three keys whenever breadcrumbs are given, using the same key layout that
        /// LoadStateInfo reads.
        /// </summary>
        void IPersistUIStateInfo.SaveStateInfo(IDictionary<string, string> stateInfoStore, params string[] breadCrumbs)
        {
            if (breadCrumbs != null && breadCrumbs.Any())
            {
                var saveKeysLong = new[]
                {
                    String.Join(".", breadCrumbs) + "." + nameof(ExcelReportSettingsViewModel)
                };
                stateInfoStore[saveKeysLong[0] + "." + nameof(IncludeSummary)] = this.IncludeSummary.ToString(System.Globalization.CultureInfo.InvariantCulture);
                stateInfoStore[saveKeysLong[0] + "." + nameof(SelectedScenarioLabels)] = String.Join("\n", this.SelectedScenarioLabels);
                // Having no base case is stored as an empty string, which the BaseCase setter
                // ignores on load.
                stateInfoStore[saveKeysLong[0] + "." + nameof(BaseCase)] = this.BaseCase ?? String.Empty;
            }
        }
    }
}
