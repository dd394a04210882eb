/*
 * Builds a checklist of a project's scenarios for a simulation dialog and reports which ones the
 * user picked. Create copies each scenario's label into a SelectionItem, marks it valid only when
 * its simulate command can run, and restores its earlier check state from the caller's dictionary.
 * Each item's DirtyAction calls back into UpdateSelectAllState, so the three-state select-all box
 * follows single clicks, while setting SelectAllState pushes a value down to the items. After the
 * window closes, callers read PerformSimulation and SelectedScenarios; OK is enabled only while at
 * least one item is checked.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using BRASATEC.Desktop.Wpf.Application;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// A view model for a window that provides a list of scenarios and allows the user to select which one(s) to simulate.
    /// </summary>
    internal class SelectScenariosViewModel : ViewModelBase
    {
        /// <summary>
        /// Reachable only through Create. PerformSimulation starts true, and only CloseWindowCancel
        /// sets it to false.
        /// </summary>
        private SelectScenariosViewModel()
        {
            CloseWindowOKCommand = new BasicCommand(CloseWindowOK, CanCloseWindowOK);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
            PerformSimulation = true;
        }

        /// <summary>
        /// Creates an instance for the input project.
        /// </summary>
        /// <param name="projectvm">The project.</param>
        /// <param name="scenarios">Indicates which scenarios are currently checked or not. Keys are scenario labels, values
        /// indicate whether they are checked or not.</param>
        /// <returns>The view model instance.</returns>
        public static SelectScenariosViewModel Create(ProjectViewModel projectvm, Dictionary<string, bool> scenarios)
        {
            var vm = new SelectScenariosViewModel();
            for (int i = 0; i < projectvm.Scenarios.Count; i++)
            {
                var scenariovm = projectvm.Scenarios[i];
                var checkbox = new SelectionItem {Label = scenariovm.Label};
                // A scenario whose simulate command cannot run is still listed, but it is forced
                // unchecked whatever the dictionary says.
                if (scenariovm.SimulateScenarioCommand.CanExecute(null))
                {
                    checkbox.Valid = true;
                    // A valid scenario keeps the state the caller passed for its label; a label
                    // missing from the dictionary defaults to checked.
                    if (scenarios.ContainsKey(scenariovm.Label))
                    {
                        checkbox.Checked = scenarios[scenariovm.Label];                        
                    }
                    else
                    {
                        checkbox.Checked = true;
                    }
                }
                else
                {
                    checkbox.Valid = false;
                    checkbox.Checked = false;
                }

                // Hooked up only after Checked has been set, so the assignments above trigger no
                // recalculation; the single call after the loop sets the starting state.
                checkbox.DirtyAction = () =>
                {
                    vm.UpdateSelectAllState();
                };

                vm._selectedScenarios.Add(checkbox);
            }

            vm.UpdateSelectAllState();
            return vm;
        }

        /// <summary>
        /// Maps the item states onto the three-state box: all checked gives true, none checked
        /// gives false, a mix gives null. With an empty collection, All returns true for the first
        /// test, so the box starts as true.
        /// </summary>
        private void UpdateSelectAllState()
        {
            if (SelectedScenariosCollection.All(x => x.Checked == true))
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
            RaisePropertyChanged(nameof(SelectAllState));
        }

        /// <summary>
        /// Indicates whether the user clicked OK (and presumably has something selected), or Cancel (and presumably wants to exit).
        /// </summary>
        /// 
        public bool PerformSimulation
        {
            get;
            private set;
        }

        /// <summary>
        /// Rebuilt on every read as label-to-checked pairs, with invalid items included as false;
        /// if two scenarios share a label, the later one wins because the indexer overwrites.
        /// </summary>
        public Dictionary<string, bool> SelectedScenarios
        {
            get
            {
                var result = new Dictionary<string, bool>();
                foreach (var item in _selectedScenarios)
                {
                    result[item.Label] = item.Checked;
                }

                return result;
            }
        }

        private bool? _selectallstate;
        public bool? SelectAllState
        {
            get { return _selectallstate; }
            set
            {
                // Checking all sets each item to its Valid flag, so invalid scenarios stay
                // unchecked. Each item assignment fires DirtyAction and recalculates
                // _selectallstate, and the assignment below then replaces that with the requested
                // value. Example: three valid items and one invalid, set to true: the
                // recalculation yields null, and the stored state ends as true.
                if (value != null)
                {
                    if (value == true)
                    {
                        foreach (var scenariodat in SelectedScenariosCollection)
                        {
                            scenariodat.Checked = scenariodat.Valid;
                        }
                    }
                    else
                    {
                        foreach (var scenariodat in SelectedScenariosCollection)
                        {
                            scenariodat.Checked = false;
                        }
                    }
                }
                // If value == null, then upon change to ReadOnly via UpdateSelectAllState, we wouldn't want to do anything here.
                _selectallstate = value;
                RaisePropertyChanged(nameof(SelectAllState));
                RaisePropertyChanged(nameof(SelectedScenariosCollection));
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
                RaisePropertyChanged(nameof(SelectedScenariosCollection));
            }
        }

        /// <summary>
        /// Indicates an error to be displayed in the UI.
        /// </summary>
        public string ErrorText
        {
            get;
            private set;
        }


        public BasicCommand CloseWindowOKCommand
        {
            get;
            private set;
        }

        private void CloseWindowOK(object parameter)
        {
            // Expects the Window itself as the command parameter and throws for anything else;
            // PerformSimulation is not touched here.
            UIServices.SetBusyState();

            Window window = parameter as Window;
            if (window == null)
            {
                throw new System.Exception("Unable to close window.");
            }
            window.Close();
            return;            
        }
        private bool CanCloseWindowOK(object parameter)
        {
            // Because invalid items are forced unchecked, OK stays disabled for a project in which
            // no scenario can be simulated.
            return(SelectedScenariosCollection.Any(x=>x.Checked));
        }

        public BasicCommand CloseWindowCancelCommand
        {
            get;
            private set;
        }

        private void CloseWindowCancel(object parameter)
        {
            // Recorded before closing, so a caller that reads PerformSimulation after the window
            // closes sees false.
            PerformSimulation = false;


            Window window = parameter as Window;
            if (window == null)
            {
                throw new System.Exception("Unable to close window.");
            }
            window.Close();
            return;
        }
        /// <summary>
        /// One checklist row. Checked starts true until Create assigns it, and each assignment runs
        /// DirtyAction before raising the change notification.
        /// </summary>
        public class SelectionItem : ViewModelBase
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
                    DirtyAction?.Invoke();
                    RaisePropertyChanged(nameof(Checked));
                }
            }

            internal System.Action DirtyAction { get; set; }
        }
    }
}
