/*
 * Backs the window that lists an exercise's conditional price tables: it loads them, lets the user
 * add, remove and include tables, checks them, and writes them back. Create loads read-only and
 * editable tables as ConditionalPricingTableViewModel rows in PricingTables. It also gives each
 * row a distinct name through one shared UniqueLabelManager. Adding a table opens a modal
 * NewConditionalPricingTableViewModel dialog and keeps the result only if that dialog was saved.
 * IsDirty ends true on save and false on cancel, and saving is allowed only when
 * CanCloseWindowSave passes. ToModel then rebuilds both ConditionalPriceInfo lists from the rows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    class ConditionalPricingViewModel : BindableBase
    {
        /// <summary>
        /// Shared by every row so that two tables pricing the same attribute still get distinct
        /// names; names are released when a table is removed.
        /// </summary>
        private readonly UniqueLabelManager           _uniquelabelmanager;
        private          bool                         _isreadonly;
        private          bool                         _isdirty;
        /// <summary>
        /// A plain auto-property, so code that changes it must raise "SelectedIndex" itself; -1
        /// means no row is selected.
        /// </summary>
        public           int                          SelectedIndex { get; set; } = -1;
        private          string                       _errortext    = string.Empty;

        /// <summary>
        /// Private so that instances come only from Create, which sets Exercise before any table is
        /// loaded.
        /// </summary>
        private ConditionalPricingViewModel()
        {
            AddConditionalPriceTableCommand = new DelegateCommand<ConditionalPricingWindow>(AddConditionalPriceTable);
            RemovePricingTableCommand       = new DelegateCommand<ConditionalPricingTableViewModel>(RemovePricingTable);
            
            //save and cancel are bound to buttons on the main conditional pricing window
            CloseWindowSaveCommand   = new DelegateCommand<ConditionalPricingWindow>(CloseWindowSave, CanCloseWindowSave);
            CloseWindowCancelCommand = new DelegateCommand<ConditionalPricingWindow>(CloseWindowCancel);
            
            //observe property for OnClickExecute
            CloseWindowSaveCommand.ObservesProperty(() => PricingTables);
            // Prism re-runs CanCloseWindowSave whenever these properties are raised, and that
            // check also rewrites ErrorText, so the error shown tracks the latest change.
            CloseWindowSaveCommand.ObservesProperty(() => IsDirty);
            
            _uniquelabelmanager = new UniqueLabelManager();
            PricingTables       = new ObservableCollection<ConditionalPricingTableViewModel>();
        }

        public static ConditionalPricingViewModel Create(IConjointExerciseInfo exercise, CultureInfo locale, bool isreadonly)
        {
            ConditionalPricingViewModel vm = new ConditionalPricingViewModel
            {
                Locale = locale,
                _isreadonly = isreadonly,
                Exercise = exercise
            };

            // Read-only tables are loaded before editable ones, so they come first in the list and
            // the editable tables follow in their original order.
            vm.AddTables(exercise.ReadOnlyConditionalPriceInfo, true);
            vm.AddTables(exercise.ConditionalPriceInfo, false);

            if (vm.PricingTables.Any())
            {
                vm.SelectedIndex = 0;
            }

            return (vm);
        }

        private void AddTables(ConditionalPriceInfo cpinfo, bool readonlytables)
        {
            if (cpinfo == null)
                return;
            for (int j = 0; j < cpinfo.Count(); j++)
            {
                var tbl = cpinfo[j];
                // Tables are reordered so that the price attribute is the last participating
                // attribute.
                if (tbl.ParticipatingAttributes.Last() != tbl.PriceAttribute)
                {
                    tbl = tbl.ReorderAttributes();
                }

                // The row name comes from the price attribute's label, passed through the shared
                // label manager so that a repeated label becomes a distinct name.
                var vm = new ConditionalPricingTableViewModel(this, tbl, readonlytables, _uniquelabelmanager.Uniqueify(Exercise.AttributeInfo[tbl.PriceAttribute].Label, true));
                vm.IsDirtyChanged += (sender, args) =>
                {
                    // Uses OR, so a row that turns clean again never clears the window's dirty
                    // flag once it is set.
                    IsDirty |= vm.IsDirty;
                };
                PricingTables.Add(vm);
            }
        }

        public IConjointExerciseInfo                        Exercise        { get; private set; }
        public CultureInfo                                            Locale          { get; private set; }
        public ObservableCollection<ConditionalPricingTableViewModel> PricingTables   { get; set; }

        public int TableCount
        {
            // Returns 0 when PricingTables is null.
            get { return PricingTables?.Count() ?? 0; }
        }

        public event EventHandler IsDirtyChanged;

        public bool IsDirty
        {
            get => _isdirty;
            // Raises the property change and the event on every assignment, even when the value is
            // unchanged; the save and cancel handlers rely on this as their final signal.
            internal set
            {
                _isdirty = value;
                RaisePropertyChanged("IsDirty");
                IsDirtyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public string ErrorText
        {
            get { return _errortext; }
            set
            {
                _errortext = value;
                RaisePropertyChanged("ErrorText");
            }
        }

        public DelegateCommand<ConditionalPricingWindow> AddConditionalPriceTableCommand { get; private set; }

        /// <summary>
        /// The add dialog is modal, so vm.IsDirty is read only after it closes. It becomes true on
        /// save and stays false on cancel or when the window is closed.
        /// </summary>
        private void AddConditionalPriceTable(ConditionalPricingWindow window)
        {
            NewConditionalPricingTableViewModel vm = NewConditionalPricingTableViewModel.Create(this, Exercise.AttributeInfo);
            WindowViewLoadService.ShowWindow(vm, true, window);
            // True only if the dialog was closed through its save command; cancelling or closing
            // it leaves the list untouched.
            if (vm.IsDirty)
            {
                var newvm = new ConditionalPricingTableViewModel(vm, _uniquelabelmanager.Uniqueify(Exercise.AttributeInfo[vm.PriceAttributeIdx].Label, true));
                newvm.IsDirtyChanged += (sender, args) =>
                {
                    // Unlike loaded tables, any change in a newly added table marks the window
                    // dirty outright.
                    IsDirty = true;
                };
                PricingTables.Add(newvm);
                // Selects the new table, which is always the last row.
                SelectedIndex = PricingTables.Count - 1; //ensure it is selected
                RaisePropertyChanged("SelectedIndex");
                IsDirty       = true;
            }
            RaisePropertyChanged("PricingTables");
            RaisePropertyChanged("TableCount");
        }

        public DelegateCommand<ConditionalPricingTableViewModel> RemovePricingTableCommand { get; private set; }

        private void RemovePricingTable(ConditionalPricingTableViewModel vm)
        {
            if (PricingTables.Contains(vm))
            {
                //give them a "3rd chance reprieve"
                MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this conditional price table?", SimulatorApp.MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    // Frees the name so that a later table with the same price attribute label can
                    // reuse it.
                    _uniquelabelmanager.Remove(vm.PricingTableName);
                    PricingTables.Remove(vm);
                    IsDirty = true;
                    RaisePropertyChanged("PricingTables");
                    RaisePropertyChanged("TableCount");
                }
            }
        }

        public DelegateCommand<ConditionalPricingWindow> CloseWindowSaveCommand { get; private set; }

        /// <summary>
        /// Reachable only when CanCloseWindowSave returned true; the true IsDirty is what tells the
        /// caller to keep the changes.
        /// </summary>
        private void CloseWindowSave(ConditionalPricingWindow window)
        {
            IsDirty = true;
            window.Close();
        }

        /// <summary>
        /// A query with side effects: it clears ErrorText and then fills it with the first failure
        /// found. Checks run in order: read-only mode, duplicate included price attributes, each
        /// included table's own errors, then circular dependencies.
        /// </summary>
        private bool CanCloseWindowSave(ConditionalPricingWindow a)
        {
            ErrorText = string.Empty;

            if (_isreadonly)
            {
                ErrorText = "Conditional price information is read only.  Changes cannot be saved.";
                return false;
            }

            // Only included tables count, so several tables may price the same attribute as long
            // as at most one of them is included.
            var dups =
                (from t in PricingTables
                    where t.IsIncluded == true
                    select t.PriceAttributeIdx).GroupBy(x => x).Where(g => g.Count() > 1);
            // For example, if attribute 3 has two included tables and attribute 5 has three, the
            // message names attribute 5; on a tie, the first group found wins.
            if (dups.Any())
            {
                // Select attribute that has the most tables for more details in the error message
                int attidx = 
                    (from t in PricingTables
                     where t.IsIncluded == true
                     select t.PriceAttributeIdx).GroupBy(x => x).OrderByDescending(g => g.Count()).First().Key;

                ErrorText = $"Attribute '{Exercise.AttributeInfo[attidx].Label}' has more than one table included.  Please include only one table for this attribute.";
                return false;
            }

            foreach (var vm in PricingTables)
            {
                if (vm.IsIncluded)
                {
                    // A null result means the table has no errors; the first non-null message
                    // stops the check.
                    string s = vm.CheckForErrors();
                    if (s != null)
                    {
                        ErrorText = s;
                        return false;
                    }
                }
            }

            return VerifyNoCircular();
        }

        /// <summary>
        /// Runs a depth-first walk from every included table and names the first table whose walk
        /// finds a cycle.
        /// </summary>
        private bool VerifyNoCircular()
        {
            for (var i = 0; i < PricingTables.Count; i++)
            {
                ConditionalPricingTableViewModel cpvm = PricingTables[i];
                if (cpvm.IsIncluded)
                {
                    // A fresh set per starting table, so attributes seen from one start do not
                    // affect another.
                    var usedatts = new HashSet<int>();
                    if (!VerifyNoCircularRecursive(cpvm.PriceAttributeIdx, cpvm, usedatts))
                    {
                        ErrorText = $"Circular on '{cpvm.PricingTableName}'.";
                        return (false);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Follows the chain from a table to the included tables that price each of its
        /// participating attributes. For example, table A prices attribute 2 using {0,2} and table
        /// B prices 0 using {2,0}: from A the set is {2}, then B adds 0, then B leads back to A and
        /// adding 2 fails, so the result is circular.
        /// </summary>
        private bool VerifyNoCircularRecursive(int idx, ConditionalPricingTableViewModel vm, HashSet<int> usedatts)
        {
            // HashSet.Add returns false if the item is already in the set.  If it is already in the set, there is a 
            // circular reference.
            if (! usedatts.Add(idx))
                return (false);

            // Each branch gets its own copy of the set, so only a repeat along one path counts;
            // two branches reaching the same table is allowed.
            foreach (var att in vm.ParticipatingAttributeIndices)
            {
                // Self does not participate
                if (att == idx)
                    continue;

                // Find the CPT that prices the attribute in the participating attribute list, and check that.
                if (PricingTables.Where(x => x.IsIncluded && x.PriceAttributeIdx == att).Any(x => !VerifyNoCircularRecursive(att, x, new HashSet<int>(usedatts))))
                    return (false);
            }
            // If there were no circular references found, the table passes.
            return (true);
        }

        public DelegateCommand<ConditionalPricingWindow> CloseWindowCancelCommand { get; private set; }

        private void CloseWindowCancel(ConditionalPricingWindow window)
        {
            // False tells the caller to discard the changes.
            IsDirty = false;
            window.Close();
        }

        /// <summary>
        /// Replaces the contents of both lists instead of merging: read-only rows go to the
        /// external list and the others go to the local list, each keeping row order.
        /// </summary>
        internal void ToModel(ConditionalPriceInfo externalcpinfo, ConditionalPriceInfo localcpinfo)
        {
            if (externalcpinfo != null)
            {
                // Tables are removed from the end until the list is empty.
                while (externalcpinfo.Any())
                {
                    externalcpinfo.RemoveTable(externalcpinfo.Count() - 1);
                }
            }

            while (localcpinfo.Any())
            {
                localcpinfo.RemoveTable(localcpinfo.Count()-1);
            }

            // Each counter equals the number of tables appended so far to its list, so it indexes
            // the table just added when setting Enabled.
            int nexternaltables = 0;
            int nlocaltables = 0;
            foreach (var vm in PricingTables)
            {
                int[][] priceList;
                string[] table;
                double[] basePricelist;
                vm.ToModel(out priceList, out table, out basePricelist);
                if (vm.IsReadOnly)
                {
                    externalcpinfo.Add(new ConditionalPriceTable(vm.PriceAttributeIdx, vm.ParticipatingAttributeIndices, priceList, table, basePricelist));
                    // Excluded tables are still written, just disabled, so switching a table off
                    // keeps its contents.
                    externalcpinfo[nexternaltables].Enabled = vm.IsIncluded;
                    nexternaltables++;
                }
                else
                {
                    localcpinfo.Add(new ConditionalPriceTable(vm.PriceAttributeIdx, vm.ParticipatingAttributeIndices, priceList, table, basePricelist));
                    localcpinfo[nlocaltables].Enabled = vm.IsIncluded;
                    nlocaltables++;
                }
            }
        }
    }
}
