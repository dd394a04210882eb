/*
 * Backs a dialog where the user chooses which objective-function metrics are reported and in what
 * order. Create builds one row per objective: the passed-in objectives first, checked and in their
 * given order, then the other values from EnumerationExtensions.GetValues, unchecked. The move
 * commands swap the selected row with a neighbour, and row checkboxes and setters raise the dirty
 * flag. ToModel returns the checked objectives in the current row order. OK is enabled only when
 * the dialog is editable and at least one row is checked, while Cancel clears the dirty flag
 * before closing.
 */
using BRASATEC.Extensions.Core;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class ReportingMetricsViewModel : ViewModelBase
    {
        private bool _isreadonly;
        private bool _isdirty;

        /// <summary>
        /// Default text for when no volume is known; Create replaces it when a volume value is
        /// supplied.
        /// </summary>
        public string VolumeInfo { get; private set; } = "Market Size (total volume) is using a formula which cannot currently be evaluated.  This can be changed in the Revenue & Costs window.";

        private bool _sharesettings = true;
        private ObservableCollection<ObjFuncRowItem> _objectives = new ObservableCollection<ObjFuncRowItem>();
        private string _errortext = string.Empty;

         #region Constructor
        private ReportingMetricsViewModel()
        {
            MoveUpCommand = new BasicCommand(MoveUp, CanMoveUp);
            MoveDownCommand = new BasicCommand(MoveDown, CanMoveDown);
            CloseWindowOKCommand = new BasicCommand(CloseWindowOK, CanCloseWindowOK);
            CloseWindowCancelCommand = new BasicCommand(CloseWindowCancel);
        }
        #endregion

        #region Public static methods
        public static ReportingMetricsViewModel Create(IEnumerable<ObjectiveFunction> objectives, SimulationMethod method, bool sharesettings, double? volume, bool isreadonly)
        {            
            // The object initializer runs the ShareSettings and Objectives setters, which set
            // IsDirty, so the flag is reset at the end of Create.
            var vm = new ReportingMetricsViewModel { _isreadonly = isreadonly, ShareSettings = sharesettings, Objectives = new ObservableCollection<ObjFuncRowItem>() };
           
            // Duplicates in objectives would produce duplicate rows here, while the second loop's
            // Except removes every listed value once.
            foreach (var objective in objectives)
            {
                vm.Objectives.Add(ObjFuncRowItem.Create(objective, method, vm));
            }

            // Rows created with include false change the row's default and so mark the parent
            // dirty as they are added.
            foreach (var objective in EnumerationExtensions.GetValues<ObjectiveFunction>().Except(objectives))
            {
                vm.Objectives.Add(ObjFuncRowItem.Create(objective, method, vm, false));
            }

            // Assigned without notification, as the binding is read after construction.
            vm.SelectedIndex = 0;

            if(volume.HasValue) 
            {
                vm.VolumeInfo = $"Market Size (total volume) is currently set to {volume}.  This can be changed in the Revenue & Costs window.";
            }

            // Clears the dirtiness caused by construction, so only later user edits count as
            // changes.
            vm.IsDirty = false;
            return vm;
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Order follows the rows, so moves change the result; for example, rows [A checked, B
        /// unchecked, C checked] give [A, C].
        /// </summary>
        public ObjectiveFunction[] ToModel()
        {
            return Objectives.Where(x => x.Include).Select(x => x.Objective).ToArray();
        }
        #endregion

        #region Public Properties
        private event EventHandler _isdirtychanged;
        /// <summary>
        /// Adding a delegate that is already subscribed is ignored, so the same handler never runs
        /// twice per change.
        /// </summary>
        public event EventHandler IsDirtyChanged
        {
            add
            {
                if (_isdirtychanged == null || !_isdirtychanged.GetInvocationList().Contains(value))
                {
                    _isdirtychanged += value;
                }
            }
            remove
            {
                _isdirtychanged -= value;
            }
        }
        /// <summary>
        /// The setter raises IsDirtyChanged on every assignment, even when the value is unchanged,
        /// and raises no PropertyChanged.
        /// </summary>
        public bool IsDirty
        {
            get { return _isdirty; }
            private set
            {
                _isdirty = value;
                _isdirtychanged?.Invoke(this, EventArgs.Empty);
            }
        }
 
        public bool ShareSettings
        {
            get { return _sharesettings; }
            set
            {
                _sharesettings = value;
                RaisePropertyChanged("ShareSettings");
                IsDirty = true;
            }
        }
        public ObservableCollection<ObjFuncRowItem> Objectives
        {
            get { return _objectives; }
            set
            {
                _objectives = value;
                RaisePropertyChanged("Objectives");
                IsDirty = true;
            }
        }

        /// <summary>
        /// Plain auto-property with no notification, so the move methods raise SelectedIndex
        /// themselves.
        /// </summary>
        public int SelectedIndex { get; set; }

        public BasicCommand MoveUpCommand { get; private set; }
        private bool CanMoveUp(object parameter)
        {
            return SelectedIndex > 0;
        }

        /// <summary>
        /// Swaps via indexer assignments. For example, with idx 2 the rows at 1 and 2 trade places
        /// and the selection follows to 1.
        /// </summary>
        private void MoveUp(object parameter)
        {
            var idx = SelectedIndex;
            if(idx > 0)
            {
                var item = Objectives[idx];
                Objectives[idx] = Objectives[idx-1];
                Objectives[idx-1] = item;
                SelectedIndex = idx - 1;
                RaisePropertyChanged("SelectedIndex");
                RaisePropertyChanged("Objectives");
                IsDirty = true;
            }
        }

        public BasicCommand MoveDownCommand { get; private set; }
        private bool CanMoveDown(object parameter)
        {
            // With 5 rows this is true for indexes 0 to 3, keeping idx + 1 inside the list.
            return SelectedIndex < Objectives.Count() - 1;
        }
        private void MoveDown(object parameter)
        {
            var idx = SelectedIndex;
            if (idx < Objectives.Count() - 1)
            {
                var item = Objectives[idx];
                Objectives[idx] = Objectives[idx + 1];
                Objectives[idx + 1] = item;
                SelectedIndex = idx + 1;
                RaisePropertyChanged("SelectedIndex");
                RaisePropertyChanged("Objectives");
                IsDirty = true;

            }
        }

        public string ErrorText
        {
            get { return _errortext; }
            private set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        public BasicCommand CloseWindowOKCommand { get; private set; }
        /// <summary>
        /// Expects the window as the command parameter; anything else closes nothing. Unlike
        /// Cancel, IsDirty is left as it stands.
        /// </summary>
        private void CloseWindowOK(object parameter)
        {
            UIServices.SetBusyState();
            var window = parameter as Window;
            window?.Close();
        }
        /// <summary>
        /// Sets ErrorText as a side effect each time it is evaluated. The read-only check comes
        /// first, so its message wins over the empty-selection one.
        /// </summary>
        private bool CanCloseWindowOK(object parameter)
        {
            if (_isreadonly)
            {
                ErrorText = "This information is read only.  Changes cannot be saved.";                
                return false;
            }

            if (Objectives.Where(x => x.Include).Count() == 0)
            {
                ErrorText = "At least one metric must be included.";
                return false;
            }

            ErrorText = string.Empty;
            return true;
        }

        public BasicCommand CloseWindowCancelCommand { get; private set; }
        /// <summary>
        /// Clearing IsDirty means a cancelled dialog reads as unchanged even after edits.
        /// </summary>
        private void CloseWindowCancel(object parameter)
        {
            IsDirty = false;
            var window = parameter as Window;
            window?.Close();
        }
        #endregion

        /// <summary>
        /// One checkbox row in the list, linked back to the owning view model so that edits reach
        /// its dirty flag and bindings.
        /// </summary>
        internal class ObjFuncRowItem 
        {
            private ReportingMetricsViewModel _parentvm;
            private bool _include = true;

            public ObjectiveFunction Objective { get; private set; }

            public string Label { get; private set; }

            /// <summary>
            /// Dirtiness is set only on a real change, but the parent's notifications are raised on
            /// every assignment.
            /// </summary>
            public bool Include 
            { 
                get { return _include; } 
                set 
                {
                    if(value != _include)
                    {
                        _include = value;

                        if(_parentvm != null)
                        {
                            _parentvm.IsDirty = true;
                        }
                        
                    }
                    if (_parentvm != null)
                    {
                        // Raised on the parent, because the row has no change notification of its
                        // own.
                        _parentvm.RaisePropertyChanged("Include");
                        _parentvm.RaisePropertyChanged("Objectives");
                    }                
                }
            }           

            public static ObjFuncRowItem Create(ObjectiveFunction objective, SimulationMethod simmethod, ReportingMetricsViewModel parentvm, bool include = true)
            {
                // The initializer assigns _parentvm before Include, so a row created with include
                // false already marks the parent dirty.
                return new ObjFuncRowItem { _parentvm = parentvm, Objective = objective, Label = objective.ToReportTitle(simmethod, true), Include = include };
            }
        }
   }
}
