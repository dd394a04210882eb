/*
 * Backs a dialog where the user ticks which of a project's scenarios to simulate. Create builds
 * one SelectionItem per scenario, enables only those whose simulate command can run, and restores
 * earlier choices from a dictionary keyed by label. After that, each change to an item's Checked
 * runs a callback that recomputes the tri-state select-all box and re-queries the OK command, and
 * that query also sets ErrorText. OK leaves PerformSimulation true, Cancel sets it false, and
 * SelectedScenarios returns the final choices by label.
 */
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Wpf.Application;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class SelectScenariosViewModel : BindableBase
    {
        /// <summary>
        /// One row of the dialog. Valid records whether the scenario's simulate command could
        /// execute when the dialog was built, and Checked starts true until Create sets it.
        /// </summary>
        public class SelectionItem : BindableBase
        {
            public string Label { get; set; }
            public bool Valid { get; set; }

            private bool _ischecked = true;

            public bool Checked
            {
                get
                {
                    return _ischecked;
                }
                set
                {
                    _ischecked = value;
                    // The callback runs before the change notification. It is null while Create
                    // fills in the item, so setting the initial values triggers no recomputation.
                    DirtyAction?.Invoke();
                    RaisePropertyChanged("Checked");
                }
            }

            internal Action DirtyAction { get; set; } = null;
        }

        public bool PerformSimulation { get; private set; }

        private bool? _selectallstate = null;
        private string _errorText;

        /// <summary>
        /// Rebuilt from the rows on each read; if two scenarios share a label, the later row's
        /// value wins.
        /// </summary>
        public Dictionary<string, bool> SelectedScenarios
        {
            get
            {
                Dictionary<string, bool> selected = new Dictionary<string, bool>();

                foreach (SelectionItem item in _selectedScenarios)
                {
                    selected[item.Label] = item.Checked;
                }

                return selected;
            }
        }

        public bool? SelectAllState
        {
            get
            {
                return _selectallstate;
            }
            set
            {
                // Null comes from the indeterminate state and leaves the rows untouched. Each row
                // change recomputes the state through its DirtyAction, but the requested value is
                // stored afterwards, so choosing true with one invalid row checks only the valid
                // rows and the state still reads true.
                if (value != null)
                {
                    if (value.Value == true)
                    {
                        foreach (SelectionItem item in SelectedScenariosCollection)
                        {
                            item.Checked = item.Valid;
                        }
                    }
                    else
                    {
                        foreach (SelectionItem item in SelectedScenariosCollection)
                        {
                            item.Checked = false;
                        }
                    }
                }

                _selectallstate = value;
                RaisePropertyChanged();
                RaisePropertyChanged("SelectedScenariosCollection");
            }
        }

        private ObservableCollection<SelectionItem> _selectedScenarios = new ObservableCollection<SelectionItem>();

        public ObservableCollection<SelectionItem> SelectedScenariosCollection
        {
            get
            {
                return _selectedScenarios;
            }

            set
            {
                _selectedScenarios = value;
                RaisePropertyChanged();
            }
        }

        public string ErrorText
        {
            get { return _errorText; }
            set { SetProperty(ref _errorText, value); }
        }

        private SelectScenariosViewModel()
        {
            CloseWindowOKCommand = new DelegateCommand<Window>(CloseWindowOK, CanCloseWindowOK);
            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);

            PerformSimulation = true;
        }

        /// <summary>
        /// The scenarios dictionary must be non-null. It may be empty, in which case every
        /// simulatable scenario starts checked.
        /// </summary>
        public static SelectScenariosViewModel Create(ProjectViewModel projectvm, Dictionary<string, bool> scenarios)
        {
            SelectScenariosViewModel vm = new SelectScenariosViewModel();

            for (int n = 0; n < projectvm.Scenarios.Count; n++)
            {
                ScenarioViewModel scenariovm = projectvm.Scenarios[n];
                SelectionItem item = new SelectionItem { Label = scenariovm.Label };

                if (scenariovm.SimulateScenarioCommand.CanExecute(null))
                {
                    item.Valid = true;

                    if (scenarios.ContainsKey(scenariovm.Label))
                    {
                        item.Checked = scenarios[scenariovm.Label];
                    }
                    else
                    {
                        item.Checked = true;
                    }
                }
                else
                {
                    item.Valid = false;
                    item.Checked = false;
                }

                // Attached only after Checked is set, so it fires on later changes alone. It keeps
                // the select-all box and the OK button's enabled state in step with the rows.
                item.DirtyAction = () =>
                {
                    vm.UpdateSelectAllState();
                    vm.CloseWindowOKCommand.RaiseCanExecuteChanged();
                };

                vm._selectedScenarios.Add(item);
            }

            // Computed once here because no callback fired while the rows were being filled.
            vm.UpdateSelectAllState();

            return vm;
        }

        private void UpdateSelectAllState()
        {
            // An empty collection counts as all checked and gives true. Example: with three rows
            // of which two are checked, neither All holds, so the state becomes null
            // (indeterminate).
            if (SelectedScenariosCollection.All(x => x.Checked))
            {
                _selectallstate = true;
            }
            else if (SelectedScenariosCollection.All(x => x.Checked == false))
            {
                _selectallstate = false;
            }
            else
            {
                _selectallstate = null;
            }

            RaisePropertyChanged("SelectAllState");
        }

        public DelegateCommand<Window> CloseWindowOKCommand { get; private set; }

        private void CloseWindowOK(Window window)
        {
            UIServices.SetBusyState();
            window.Close();
        }

        /// <summary>
        /// Each re-query through RaiseCanExecuteChanged clears ErrorText or sets the message, so OK
        /// stays disabled, with an explanation, while no row is checked.
        /// </summary>
        private bool CanCloseWindowOK(Window a)
        {
            ErrorText = string.Empty;

            if (!SelectedScenariosCollection.Any(x => x.Checked))
            {
                ErrorText = "You must select at least one scenario to simulate.";
                return false;
            }

            return true;
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(Window window)
        {
            // The constructor set PerformSimulation to true, so only this path turns it off.
            PerformSimulation = false;
            window.Close();
        }
    }
}
