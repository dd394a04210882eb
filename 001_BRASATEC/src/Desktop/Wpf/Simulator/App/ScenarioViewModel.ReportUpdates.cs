/*
 * Keeps a scenario's option table and results workbook in step with project settings: it renames
 * attribute labels in the options, reformats the workbook for a new number precision or currency
 * locale, and deletes saved results from the project's results provider. The precision and
 * currency updates both return early when no workbook is loaded, and both prefer the project's
 * "CurrencyLocale" setting over the application culture. Label fixups set IsDirty and result
 * removal calls SetDirty, while the workbook updates leave the dirty state alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Infragistics.Documents.Excel;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.AltSpecRules;
using BRASATEC.Desktop.Wpf.BoxPlots;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        public DelegateCommand<SimulationRunInfo> SimulateScenarioCommand { get; private set; }

        internal void FixupAttributeLabels(Dictionary<string, string> attlabelfixuptable)
        {
            foreach (var oldkey in attlabelfixuptable.Keys)
            {
                Options.ChangeKey(oldkey, attlabelfixuptable[oldkey]);
            }

            // An empty options list gets a cloned template row for the reassignment below, and
            // that row is removed again afterwards, so the list ends as empty as it started.
            bool empty = !Options.Any();

            if (empty)
            {
                Options.Add(Options.ItemTemplate.Clone());
            }

            var temp = Options;

            // Assigning null and then the same instance back passes Options through its setter
            // twice before the explicit RaisePropertyChanged notifies bindings.
            Options = null;

            Options = temp;

            if (empty)
            {
                Options.RemoveAt(0);
            }

            RaisePropertyChanged("Options");

            IsDirty = true;
        }

        internal void UpdateReportPrecision(int precision)
        {
            if (ResultsWorkbook == null)
                return;

            var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;

            // The setting defaults to "en-US" when absent, while a stored empty string keeps the
            // application culture.
            var currencyLocale = _project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", "en-US");

            if (!String.IsNullOrEmpty(currencyLocale))
            {
                culture = new System.Globalization.CultureInfo(currencyLocale);
            }

            ReportGridWorkbook.UpdateWorkbookPrecision(ResultsWorkbook, precision, culture);
        }

        internal void UpdateReportCurrency(string oldlocalename)
        {
            if (ResultsWorkbook == null)
                return;

            // Precision defaults to 1 when the project has no "Precision" setting, matching the
            // value the workbook is reformatted with.
            var precision = _project.AdditionalSettings.GetValueAsType<int>("Precision",1);

            var oldlocale = new System.Globalization.CultureInfo(oldlocalename);

            var newlocale = GlobalApplicationProperties.AppSettings.CurrentCulture;

            var currencyLocale = _project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", "en-US");

            if (!String.IsNullOrEmpty(currencyLocale))
            {
                newlocale = new System.Globalization.CultureInfo(currencyLocale);
            }

            ReportGridWorkbook.UpdateWorkbookCurrency(ResultsWorkbook, precision, oldlocale, newlocale);
        }

        internal void RemoveSavedResults()
        {
            // The workbook (.xlsx) and the raw results (.bin) are both stored under the scenario
            // ID, and each is removed only if present, so repeated calls do nothing extra.
            if (_project.ResultsProvider.ContainsData(ID, ID + ".xlsx"))
                _project.ResultsProvider.RemoveData(ID, ID + ".xlsx");

            // while we're at it, remove the results file too
            if (_project.ResultsProvider.ContainsData(ID, ID + ".bin"))
                _project.ResultsProvider.RemoveData(ID, ID + ".bin");

            SetDirty(true, false, false);
        }

    }
}
