/*
 * Reorders the selected option row, exports or discards the results workbook, and builds that
 * workbook from the current simulation result. The move commands swap the selected option with its
 * neighbour, keep the selection and the WTP product index on the rows they belong to, then mark
 * the scenario dirty and rerun the pre-check. GenerateReport writes tabs according to
 * SimulationResult.ResultType, applies the numeric precision, and stores the workbook in
 * ResultsWorkbook. It then rebuilds the graphs and persists both the workbook and the serialized
 * result through the project's results provider. SaveExcelReport and CloseResults act on that
 * stored workbook, and CloseResults clears the result, workbook and graphs together.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Charts;
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using BRASATEC.Analysis.BoxPlots;
using BRASATEC.Analysis.Histograms;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core;
using BRASATEC.Diagnostics.Core;
using BRASATEC.Extensions.Core;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.BoxPlots;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.Progress.Abstractions;
using BRASATEC.Shared.UniqueLabelManager;

// ReSharper disable CheckNamespace

namespace BRASATEC.Windows.Simulation.Conjoint
{
    #region scenario view model
    internal partial class ScenarioViewModel : BindableBase
    {
        #region commands

        #region move rows

        /// <summary>
        /// Swaps the selected option with the one above it, putting a clone of the selected option
        /// into the upper slot and leaving the selection on that moved row.
        /// </summary>
        private void MoveRowUp(object parameter)
        {
            var i = Options.IndexOf(v => v.Selected);
            if (i != -1)
            {
                var current = Options[i];
                var newP = Options[i - 1];

                var clone = current.Clone();

                Options[i] = newP;
                Options[i].Selected = false;

                Options[i - 1] = clone;
                Options[i - 1].Selected = true;

                // Keeps the WTP product index on the same product after the swap: with the
                // selected row at 3, an index of 3 becomes 2, an index of 2 (the row pushed down)
                // becomes 3, and any other index stays.
                if (Settings.WtpSettings.WtpProductIndex == i)
                {
                    Settings.WtpSettings.WtpProductIndex--;
                }
                else if (Settings.WtpSettings.WtpProductIndex == i - 1)
                {
                    Settings.WtpSettings.WtpProductIndex++;
                }

                // Marks the scenario changed, rechecks it against the new order, and tells
                // bindings the option list changed.
                IsDirty = true;

                SimulationPreCheck();

                RaisePropertyChanged("Options");
            }
        }


        public BasicCommand MoveRowDownCommand { get; private set; }

        /// <summary>
        /// Enabled only when a row is selected and it is not the last one, e.g. with 5 options row
        /// 4 returns false, so MoveRowDown never reads past the end.
        /// </summary>
        private bool CanMoveRowDown(object parameter)
        {
            var row = Options.IndexOf(v => v.Selected);
            return row >= 0 && row < Options.Count - 1;
        }

        /// <summary>
        /// Mirror of MoveRowUp: the selected option moves one slot down as a clone and keeps its
        /// selection.
        /// </summary>
        private void MoveRowDown(object parameter)
        {
            var i = Options.IndexOf(v => v.Selected);
            if (i != -1)
            {
                var current = Options[i];
                var newP = Options[i + 1];

                var clone = current.Clone();

                Options[i] = newP;
                Options[i].Selected = false;

                Options[i + 1] = clone;
                Options[i + 1].Selected = true;

                // With the selected row at 2, a WTP index of 2 becomes 3, an index of 3 (the row
                // pulled up) becomes 2, and any other index stays.
                if (Settings.WtpSettings.WtpProductIndex == i)
                {
                    Settings.WtpSettings.WtpProductIndex++;
                }
                else if (Settings.WtpSettings.WtpProductIndex == i + 1)
                {
                    Settings.WtpSettings.WtpProductIndex--;
                }

                IsDirty = true;

                SimulationPreCheck();

                RaisePropertyChanged("Options");
            }
        }

        #endregion

        #region export report

        public BasicCommand SaveExcelReportCommand { get; private set; }

        private void SaveExcelReport(object parameter)
        {
            try
            {
                var sfd = new SaveFileDialog
                              {
                                  Title = "Export To Excel",
                                  DefaultExt = ".xlsx",
                                  Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls",
                                  FileName = "Simulation Report.xlsx"
                              };

                if (sfd.ShowDialog() == true)
                {
                    var filename = sfd.FileName;
                    // A name ending in ".xlsx" does not end in "xls", so only ".xls" files get the
                    // 97-2003 format and everything else is saved as Excel 2007.
                    if (filename.EndsWith("xls"))
                    {
                        SaveExcelReport(filename, WorkbookFormat.Excel97To2003);
                    }
                    else
                    {
                        SaveExcelReport(filename);
                    }

                    // Reached only if the save returned without throwing; any exception skips the
                    // prompt and shows the failure message below.
                    var response = MessageBox.Show("The file saved successfully.  Would you like to open it?",
                                                     "Export successful", MessageBoxButton.YesNo,
                                                     MessageBoxImage.Question);

                    if (response == MessageBoxResult.Yes)
                    {
                        Process.Start(filename);
                    }
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show("An error occurred during the export: " + ex.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// Sets the workbook's output format before writing, so the stored ResultsWorkbook must
        /// already be built by GenerateReport.
        /// </summary>
        internal void SaveExcelReport(string filename, WorkbookFormat format = WorkbookFormat.Excel2007)
        {
            ResultsWorkbook.SetCurrentFormat(format);
            ResultsWorkbook.Save(filename);
        }

        public BasicCommand CloseResultsCommand { get; private set; }

        private void CloseResults(object parameter)
        {
            // Answering No leaves results, workbook and graphs untouched.
            var confirm = MessageBox.Show("Are you sure you want to remove the results?  You will have to run the simulation again to view the results.", "Remove Results", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (confirm == MessageBoxResult.No)
            {
                return;
            }

            SimulationResult = null;
            ResultsWorkbook = null;
            ResultGraphs = null;

            // Also removes the persisted copies, so the results do not come back when the scenario
            // is reopened.
            RemoveSavedResults();

            // HasResults is raised by name so bindings re-read it after the result properties are
            // cleared.
            RaisePropertyChanged(nameof(HasResults));
        }

        #endregion

        #endregion
        /// <summary>
        /// Builds the results workbook for the current SimulationResult, then graphs, then saves
        /// both the workbook bytes and the serialized result; errors are traced and rethrown, and
        /// writing is always finished.
        /// </summary>
        private void GenerateReport(ConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            ReportGridWorkbook report = null;
            try
            {
                // Numbers are formatted with the project's "CurrencyLocale" setting, looked up
                // with "en-US" as the fallback; only an empty or null value keeps the application
                // culture.
                var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;
                var moneyCurrency = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
                if (!string.IsNullOrEmpty(moneyCurrency))
                {
                    culture = new CultureInfo(moneyCurrency);
                }

                report = new ReportGridWorkbook(culture, WorkbookFormat.Excel2007) { };
                report.BeginWriting(false, "");

                // A ResultType outside these cases writes no tabs, yet the empty workbook is still
                // stored and saved.
                switch (SimulationResult.ResultType)
                {
                    case "Simulation":
                    case "Solver":
                        GenerateSimulationReport(report, scenario, attinfo, utilityType);
                        break;
                    case "Sensitivity":
                        GenerateSensitivityReport(report, scenario, attinfo, utilityType);
                        break;
                    case "Search":
                        GenerateSearchReport(report, scenario, attinfo, utilityType);
                        break;
                    case "WTP":
                        GenerateWtpReport(report, scenario, attinfo);
                        break;
                }


                // Precision defaults to 1 when the project has no "Precision" setting.
                var precision = 1;
                if (_project.AdditionalSettings.ContainsKey("Precision"))
                {
                    precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");
                }
                ReportGridWorkbook.UpdateWorkbookPrecision(report.Workbook, precision, culture);
                ResultsWorkbook = report.Workbook;
                // Graphs are built after ResultsWorkbook is set, and both exist before anything is
                // persisted.
                GenerateGraphs(scenario, attinfo);

                // The workbook is saved to memory and copied into a byte array stored as ID +
                // ".xlsx"; with no results provider the bytes are produced but not stored.
                using (var memoryStream = new MemoryStream())
                {
                    ResultsWorkbook.Save(memoryStream);
                    var result = new byte[memoryStream.Length];
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.Read(result, 0, result.Length);
                    _project.ResultsProvider?.SaveResults(ID, ID + ".xlsx", result);
                }

                // The raw result is stored under the same ID with ".bin", next to the workbook.
                using (var memoryStream = new MemoryStream())
                {
                    SimulationResult.Serialize(memoryStream);
                    var result = new byte[memoryStream.Length];
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.Read(result, 0, result.Length);
                    _project.ResultsProvider?.SaveResults(ID, ID + ".bin", result);
                }
                // Flags the scenario as changed once the new results are stored.
                SetDirty(true, false, false);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                // Runs on success and failure; report stays null if the failure came before it was
                // built, such as an unknown locale name in the CultureInfo constructor.
                report?.FinishedWriting();
            }
        }

        /// <summary>
        /// Chooses the graph set for the result type; PollRate sensitivity, Shares search and WTP
        /// results clear ResultGraphs, and any other result type leaves it unchanged.
        /// </summary>
        private void GenerateGraphs(IConjointScenario scenario, IAttributeTable attinfo)
        {
            try
            {
                switch (SimulationResult.ResultType)
                {
                    case "Simulation":
                    case "Solver":
                        SimulationGraphsObjectives(scenario, attinfo);
                        break;

                    case "Sensitivity":
                        if (scenario.Settings.SearchSettings.SensitivityMethod == SensitivityMethod.PollRate)
                            ResultGraphs = null;
                        else
                            BasicSensitivityGraphs(scenario, attinfo);
                        break;

                    case "Search":
                        if (scenario.Settings.SearchSettings.SearchAlgorithm != SearchAlgorithm.Shares)
                            GenerateSearchGraphs(scenario, attinfo);
                        else
                            ResultGraphs = null;
                        break;
                    
                    
                    case "WTP":
                        ResultGraphs = null;
                        break;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Picks the summary layout: more than one segment label always takes the segmented
        /// multi-objective tab; otherwise one objective takes the single-objective tab and several
        /// take the multi-objective tab, while zero objectives with one segment write no summary.
        /// </summary>
        private void GenerateSimulationReport(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            var objectives = SimulationResult.ReportObjectives;
            if (SimulationResult.SegmentLabels.Count() > 1)
            {
                SegmentedSummaryMultiObjectiveTab(report, scenario, attinfo, objectives);
            }
            else if (objectives.Count() == 1)
            {               
                UnsegmentedSummaryTab(report, scenario, attinfo, utilityType, objectives.First());
            }
            else if (objectives.Count() > 1)
            {
                UnsegmentedSummaryMultiObjectiveTab(report, scenario, attinfo, utilityType, objectives);
            }
            // Individual results are written only when the scenario saved them; the settings tab
            // is always written last.
            if (scenario.Settings.SaveIndividualResults)
            {
                IndividualResultsTab(report, scenario, objectives);
            }
            SettingsTab(report, scenario, false, false);
        }
    }
    #endregion
}
