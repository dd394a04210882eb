/*
 * Backs a dialog in which the user chooses which objective functions are reported and in what
 * order. The constructor lists the given objectives first, included and in the given order, and
 * then every other ObjectiveFunction value, not included. ToModel returns the included rows in
 * their current list order. Each row item keeps a reference to this view model, so toggling
 * Include marks it dirty and raises change notifications that make the OK command check again.
 * IsDirtyChanged fires on every IsDirty assignment, including resets to false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ReportingMetricsViewModel : BindableBase
    {
        /// <summary>
        /// The default message is shown when no volume is passed; the constructor replaces it when
        /// a volume value is present.
        /// </summary>
        public string VolumeInfo { get; } = $"Market Size (total volume) is using a formula which cannot currently be evaluated.  This can be changed in the Revenue & Costs window.";

        private bool _isreadonly;
        private bool _isdirty;
        private int _selectedindex;

        private bool _sharesettings = true;
        private ObservableCollection<ObjFuncRowItem> _objectives = new ObservableCollection<ObjFuncRowItem>();
        private string _errortext = string.Empty;

        /// <summary>
        /// The OK command observes Objectives. Row items and the move commands raise that name, so
        /// changes to inclusion or order make it check CanExecute again.
        /// </summary>
        private ReportingMetricsViewModel()
        {
            MoveUpCommand = new DelegateCommand(MoveUp, CanMoveUp);
            MoveUpCommand.ObservesProperty(() => SelectedIndex);

            MoveDownCommand = new DelegateCommand(MoveDown, CanMoveDown);
            MoveDownCommand.ObservesProperty(() => SelectedIndex);

            CloseWindowOKCommand = new DelegateCommand<Window>(CloseWindowOK, CanCloseWindowOK);
            CloseWindowOKCommand.ObservesProperty(() => Objectives);

            CloseWindowCancelCommand = new DelegateCommand<Window>(CloseWindowCancel);
        }

        public ReportingMetricsViewModel(IEnumerable<ObjectiveFunction> objectives, SimulationMethod method, bool sharesettings, double? volume, bool isreadonly) : this()
        {
            _isreadonly = isreadonly;

            ShareSettings = sharesettings;

            Objectives = new ObservableCollection<ObjFuncRowItem>();
            foreach (var o in objectives)
            {
                Objectives.Add(ObjFuncRowItem.Create(o, method, this, true));
            }

            // Except leaves only the enum values not already listed, each once, so every remaining
            // objective appears once after the included rows.
            var rest = Analysis.EnumerationExtensions.GetValues<ObjectiveFunction>().Except(objectives);
            foreach (var o in rest)
            {
                Objectives.Add(ObjFuncRowItem.Create(o, method, this, false));
            }
            // Starts with the first row selected, so only MoveDown can start out enabled.
            SelectedIndex = 0;

            if (volume.HasValue == true)
                VolumeInfo = $"Market Size (total volume) is currently set to {volume}. This can be changed in the Revenue & Costs window.";

            // The ShareSettings and Objectives setters, and any row created with Include false,
            // set IsDirty to true; this reset makes a fresh dialog report no changes.
            IsDirty = false;
        }

        public ObjectiveFunction[] ToModel()
        {
            // Keeps list order, so the order the user arranged is the order returned; for example,
            // included rows B then A give [B, A].
            return Objectives.Where(x => x.Include == true).Select(x => x.Objective).ToArray<ObjectiveFunction>();
        }

        private event EventHandler _isdirtychanged;
        public event EventHandler IsDirtyChanged
        {
            add
            {
                // A handler that is already subscribed is ignored, so subscribing twice does not
                // double the notifications.
                if (_isdirtychanged == null || _isdirtychanged.GetInvocationList().Contains(value) == false)
                    _isdirtychanged += value;
            }
            remove
            {
                _isdirtychanged -= value;
            }
        }

        public bool IsDirty
        {
            get => _isdirty;
            // Raises IsDirtyChanged on every assignment, even when the value is unchanged.
            private set
            {
                _isdirty = value;
                _isdirtychanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public bool ShareSettings
        {
            get => _sharesettings;
            set
            {
                // Marks the model dirty even when the same value is assigned again.
                _sharesettings = value;
                RaisePropertyChanged(nameof(ShareSettings));
                IsDirty = true;
            }
        }

        public ObservableCollection<ObjFuncRowItem> Objectives
        {
            get => _objectives;
            private set
            {
                _objectives = value;
                RaisePropertyChanged(nameof(Objectives));
                IsDirty = true;
            }
        }

        public int SelectedIndex
        {
            get => _selectedindex;
            // Can be -1 when the list has no selection, which is why CanMoveDown also tests for >=
            // 0.
            set => SetProperty(ref _selectedindex, value);
        }
        public DelegateCommand MoveUpCommand { get; }
        private bool CanMoveUp()
        {
            return SelectedIndex > 0;
        }
        private void MoveUp()
        {
            // For example, with index 2 selected, rows 1 and 2 swap and the selection moves to 1.
            // The swap goes through the collection indexer, which replaces items in place.
            var x = SelectedIndex;
            if (x > 0)
            {
                (Objectives[x - 1], Objectives[x]) = (Objectives[x], Objectives[x - 1]);

                SelectedIndex = x - 1;
                RaisePropertyChanged(nameof(SelectedIndex));
                // Raising Objectives makes the OK command check CanExecute again.
                RaisePropertyChanged(nameof(Objectives));
                IsDirty = true;
            }

        }

        public DelegateCommand MoveDownCommand { get; }
        private bool CanMoveDown()
        {
            // With 5 rows, index 4 is the last row and cannot move down.
            return SelectedIndex >= 0 && SelectedIndex < Objectives.Count - 1;
        }
        private void MoveDown()
        {
            var x = SelectedIndex;
            if (x >= 0 && x < Objectives.Count - 1)
            {
                (Objectives[x + 1], Objectives[x]) = (Objectives[x], Objectives[x + 1]);

                SelectedIndex = x + 1;
                RaisePropertyChanged(nameof(SelectedIndex));
                RaisePropertyChanged(nameof(Objectives));
                IsDirty = true;
            }
        }


        public string ErrorText
        {
            get => _errortext;
            private set
            {
                _errortext = value;
                RaisePropertyChanged(nameof(ErrorText));
            }
        }

        public DelegateCommand<Window> CloseWindowOKCommand { get; }

        private void CloseWindowOK(Window window)
        {
            UIServices.SetBusyState();
            window?.Close();
        }

        /// <summary>
        /// Sets ErrorText as a side effect whenever the command checks whether it can run.
        /// </summary>
        private bool CanCloseWindowOK(Window a)
        {
            if (_isreadonly)
            {
                ErrorText = "This information is read only.  Changes cannot be saved.";
                return false;
            }

            // Saving is blocked when no row is included, so ToModel never returns an empty array
            // after a successful OK.
            if (Objectives.Where(x => x.Include == true).Count() == 0)
            {
                ErrorText = "At least one metric must be included.";
                return false;
            }

            ErrorText = string.Empty;

            return true;
        }

        public DelegateCommand<Window> CloseWindowCancelCommand { get; }

        private void CloseWindowCancel(Window window)
        {
            // Setting IsDirty also raises IsDirtyChanged, so listeners see the reset.
            IsDirty = false;
            window?.Close();
        }


        /// <summary>
        /// One list row: an objective, its report title, and whether it is included.
        /// </summary>
        internal class ObjFuncRowItem
        {
            ReportingMetricsViewModel _parentvm;

            public ObjectiveFunction Objective { get; private set; }
            public string Label { get; private set; }

            public bool Include
            {
                get { return _include; }
                set
                {
                    // The parent is marked dirty only on a real change, but the notifications
                    // below are raised on every assignment.
                    if (value != _include)
                    {
                        _include = value;
                        if (_parentvm != null)
                            _parentvm.IsDirty = true;
                    }
                    // Both names are raised on the parent view model, not on the row; the
                    // Objectives notification makes OK check CanExecute again.
                    _parentvm?.RaisePropertyChanged(nameof(Include));
                    _parentvm?.RaisePropertyChanged(nameof(Objectives));
                }
            }
            /// <summary>
            /// Starts as true, so a row created with include true counts as no change.
            /// </summary>
            bool _include = true;

            public static ObjFuncRowItem Create(ObjectiveFunction objective, SimulationMethod simmethod, ReportingMetricsViewModel parentvm, bool include = true)
            {
                // The initializer sets _parentvm before Include, so creating a row with include
                // false already marks the parent dirty.
                var vm = new ObjFuncRowItem()
                {
                    _parentvm = parentvm,
                    Objective = objective,
                    Label = objective.ToReportTitle(simmethod, true),
                    Include = include
                };
                return vm;
            }
        }

    }
}
