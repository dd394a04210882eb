/*
 * Holds the result-graph, report-option and saved-result upkeep for a conjoint simulation
 * scenario, reading and writing its settings through the exercise's and project's
 * AdditionalSettings stores. The graph axis bounds are derived from per-scenario keys prefixed
 * with the scenario Label, and the graph options dialog writes those keys back before the bound
 * properties are re-announced. Report precision and currency updates reformat ResultsWorkbook in
 * place using a culture chosen from the project's CurrencyLocale setting. Label remapping and
 * result removal both mark the scenario dirty.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using Infragistics.Documents.Excel;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;

#endregion

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ScenarioViewModel : BindableBase
    {
        #region ResultGraphData

        public ResultGraphsViewModel ResultGraphs
        {
            get { return _resultgraphs; }
            set
            {
                // Raising a change with null before the real value makes bindings drop the old
                // instance, even when the same reference is assigned again.
                _resultgraphs = null;
                RaisePropertyChanged();
                _resultgraphs = value;
                RaisePropertyChanged();
                // AnyGraphsAvailable depends on ResultGraphs, so it is re-announced after every
                // assignment.
                RaisePropertyChanged(nameof(AnyGraphsAvailable));
            }
        }

        public double ResultGraphMinimumValue
        {
            get
            {
                // The scenario values are stored as <scenario label>.ResultGraphMinimumValue
                var fullkey = Label + ".ResultGraphMinimumValue.Auto";
                // The Auto flag defaults to true when the key is absent.
                var auto = Exercise.AdditionalSettings.GetValueAsType(fullkey, true);

                // The stored bound is read only when Auto is explicitly false; otherwise NaN is
                // returned. For example, with "S1.ResultGraphMinimumValue.Auto" set to false and
                // "S1.ResultGraphMinimumValue" set to 0.2, the getter returns 0.2.
                if (auto == false)
                {
                    return Exercise.AdditionalSettings.GetValueAsType(Label + ".ResultGraphMinimumValue", 0.0);
                }

                return double.NaN;
            }
        }

        public double ResultGraphMaximumValue
        {
            get
            {
                // The scenario values are stored as <scenario label>.ResultGraphMaximumValue
                var fullkey = Label + ".ResultGraphMaximumValue.Auto";
                var auto = Exercise.AdditionalSettings.GetValueAsType(fullkey, true);

                if (auto == false)
                {
                    // When Auto is false but no value is stored, the maximum falls back to 1.0, as
                    // the minimum falls back to 0.0.
                    return Exercise.AdditionalSettings.GetValueAsType(Label + ".ResultGraphMaximumValue", 1.0);
                }

                return double.NaN;
            }
        }

        public BasicCommand GraphOptionsCommand
        {
            get;
            private set;
        }

        private void GraphOptions(object parameter)
        {
            UIServices.SetBusyState();

            // This check sits outside the try block, so the ArgumentException reaches the caller
            // instead of the message box.
            if (parameter == null || !(parameter is WindowAndProjectObject))
            {
                throw new ArgumentException();
            }

            var wd = parameter as WindowAndProjectObject;

            try
            {
                var vm = GraphOptionsViewModel.Create(Exercise, this);

                // The dialog is shown with wd.Window as its owner, and the changes are read from
                // vm once ShowWindow returns.
                WindowViewLoadService.ShowWindow(vm, true, wd.Window);

                if (vm.IsDirty)
                {
                    // The two getters read AdditionalSettings directly, so they are re-raised only
                    // after ToModel has written the new values.
                    vm.ToModel(Exercise, this);
                    RaisePropertyChanged("ResultGraphMinimumValue");
                    RaisePropertyChanged("ResultGraphMaximumValue");
                    IsDirty = true;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Remaps the attribute lables in the report options. This is a 1 to 1 replacement and does not allow for creating a mix of
        /// the old and new attribute lables.
        /// </summary>
        /// <param name="attlabelfixuptable"></param>
        internal void FixupAttributeLabels(Dictionary<string, string> attlabelfixuptable)
        {
            // Each old key is renamed once to its mapped value, and keys not in the table are left
            // untouched.
            foreach (var oldkey in attlabelfixuptable.Keys)
            {
                Options.ChangeKey(oldkey, attlabelfixuptable[oldkey]);
            }

            // if the collection is empty then add a temporary row
            var adjusted = false;

            if (!Options.Any())
            {
                Options.Add(Options.ItemTemplate.Clone());

                adjusted = true;
            }

            // force the bindings to be fixed in the UI
            var tmpoptions = Options;
            Options = null;
            Options = tmpoptions;

            if (adjusted)
            {
                // The temporary row is removed after the reassignment, so an empty Options
                // collection is still empty afterwards.
                Options.RemoveAt(0);
            }

            RaisePropertyChanged("Options");

            IsDirty = true;
        }

        #endregion

        #region Methods

        internal void UpdateReportPrecision(int precision)
        {
            if (ResultsWorkbook == null)
            {
                return;
            }

            // The application culture is used only when CurrencyLocale is stored as null or empty;
            // a missing key yields "en-US".
            var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;

            var currencyname = _project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", "en-US");

            if (!string.IsNullOrEmpty(currencyname))
            {
                culture = new CultureInfo(currencyname);
            }

            // Nothing happens when no results workbook is loaded, because of the early return
            // above.
            ReportGridWorkbook.UpdateWorkbookPrecision(ResultsWorkbook, precision, culture);
        }

        internal void UpdateReportCurrency(string oldlocalename)
        {
            if (ResultsWorkbook == null)
            {
                return;
            }

            // The precision defaults to 1 decimal place when the project has none stored.
            var precision = _project.AdditionalSettings.GetValueAsType<int>("Precision", 1);

            var oldculture = new CultureInfo(oldlocalename);

            var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;

            var currencyname = _project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", "en-US");

            if (!string.IsNullOrEmpty(currencyname))
            {
                culture = new CultureInfo(currencyname);
            }

            // Both the old and the new culture are passed so the workbook can be moved from one
            // currency format to the other.
            ReportGridWorkbook.UpdateWorkbookCurrency(ResultsWorkbook, precision, oldculture, culture);
        }

        internal void RemoveSavedResults()
        {
            // The workbook (.xlsx) and binary (.bin) results are both stored under the scenario ID
            // and are removed independently.
            if (_project.ResultsProvider.DoResultsExist(ID, $"{ID}.xlsx"))
            {
                _project.ResultsProvider.RemoveResults(ID, $"{ID}.xlsx");
            }

            if (_project.ResultsProvider.DoResultsExist(ID, $"{ID}.bin"))
            {
                _project.ResultsProvider.RemoveResults(ID, $"{ID}.bin");
            }

            // The scenario is marked dirty even when neither result file existed.
            SetDirty(true);
        }

        #endregion

        #region Commands

        /// <summary>
        /// The setter is private, so only this class assigns the command that takes a
        /// SimulationRunInfo argument.
        /// </summary>
        public DelegateCommand<SimulationRunInfo> SimulateScenarioCommand { get; private set; }

        #endregion
    }
}
