/*
 * Keeps a scenario's option rows and the per-option settings in step when a row is deleted or
 * moved, and turns a finished simulation result into an Excel report. Deleting trims each
 * per-option array and awareness map at the removed index; moving swaps two adjacent rows and
 * carries the selection flag. Both shift the WTP product index so it still names the same product.
 * Report generation chooses builders by SimulationResult.ResultType, stores the workbook in
 * ResultsWorkbook, builds graphs, and writes the workbook and the serialized result into the
 * project's results provider, where later save and close actions pick them up.
 */
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{

    internal partial class ScenarioViewModel : BindableBase
    {

        private void DeleteOption(int idx)
        {
            // An index of -1 is what IndexOf returns when nothing matches, so nothing is changed.
            if (idx == -1) return;

            // The per-option arrays below are trimmed whether or not their feature is switched on,
            // so an array kept for a disabled feature stays the same length as Options.
            if (Settings.ExternalEffectsSettings.MultiplierAdjustments != null)
                Settings.ExternalEffectsSettings.MultiplierAdjustments = Settings.ExternalEffectsSettings.MultiplierAdjustments.ExceptAt(idx).ToArray<double>();

            if (Settings.ExternalEffectsSettings.UtilityAdjustments != null)
                Settings.ExternalEffectsSettings.UtilityAdjustments = Settings.ExternalEffectsSettings.UtilityAdjustments.ExceptAt(idx).ToArray<double>();

            if (Settings.ExternalEffectsSettings.TargetShares != null)
                Settings.ExternalEffectsSettings.TargetShares = Settings.ExternalEffectsSettings.TargetShares.ExceptAt(idx).ToArray<double>();

            if (Settings.ExternalEffectsSettings.RespondentProductAwareness != null)
            {
                // A new dictionary replaces the old one, and each respondent's awareness array
                // loses its entry at idx.
                var dict = new SerializableDictionary<string, bool[]>();
                foreach (var key in Settings.ExternalEffectsSettings.RespondentProductAwareness.Keys)
                    dict[key] = Settings.ExternalEffectsSettings.RespondentProductAwareness[key].ExceptAt(idx).ToArray<bool>();

                Settings.ExternalEffectsSettings.RespondentProductAwareness = dict;
            }

            if (Settings.ExternalEffectsSettings.MultiStoreSettings != null)
            {
                if (Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability != null)
                    Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability = Settings.ExternalEffectsSettings.MultiStoreSettings.MarginalProductAvailability.ExceptAt(idx).ToArray<float>();

                // StoreAvailability holds one per-option array per store, so each store's array is
                // trimmed in place and the outer array keeps its length.
                if (Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability != null)
                    for (int i = 0; i < Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability.Length; ++i)
                        Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[i] = Settings.ExternalEffectsSettings.MultiStoreSettings.StoreAvailability[i].ExceptAt(idx).ToArray<bool>();
            }

            // The WTP index follows its product. With WtpProductIndex 3, deleting option 1 moves
            // it to 2, deleting option 3 itself resets it to 0, and deleting option 5 leaves it at
            // 3.
            if (idx < Settings.WtpSettings.WtpProductIndex)
                Settings.WtpSettings.WtpProductIndex--;
            else if (idx == Settings.WtpSettings.WtpProductIndex)
                Settings.WtpSettings.WtpProductIndex = 0;
        }

        #region MoveRowUpCommand

        public DelegateCommand MoveRowUpCommand { get; private set; }

        private bool CanMoveRowUp()
        {
            // IndexOf finds the first selected row. The command is enabled only when that row has
            // a row above it, so it is off when nothing is selected (-1) or the top row is
            // selected (0).
            return Options.IndexOf(v => v.Selected) > 0;
        }

        private void MoveRowUp()
        {
            // Options[i - 1] needs i >= 1, the condition CanMoveRowUp reports.
            var i = Options.IndexOf(v => v.Selected);
            if (i != -1)
            {
                var current = Options[i];
                var up = Options[i - 1];

                // The selected row goes back in as current.Clone(), and the Selected flag is set
                // on that copy.
                var tmp = current.Clone();

                Options[i] = up;
                Options[i].Selected = false;

                Options[i - 1] = tmp;
                Options[i - 1].Selected = true;

                // The WTP index moves with its product. With i = 4, a WTP index of 4 becomes 3 and
                // an index of 3 becomes 4; any other value is unchanged.
                if (Settings.WtpSettings.WtpProductIndex == i)
                    Settings.WtpSettings.WtpProductIndex--;
                else if (Settings.WtpSettings.WtpProductIndex == i - 1)
                    Settings.WtpSettings.WtpProductIndex++;

                // The move marks the scenario dirty, reruns the pre-check on the new order, and
                // raises "Options" so bindings re-read the list.
                IsDirty = true;
                SimulationPreCheck();
                RaisePropertyChanged("Options");
            }
        }
        #endregion

        #region MoveRowDownCommand

        public DelegateCommand MoveRowDownCommand { get; private set; }

        private bool CanMoveRowDown()
        {
            var i = Options.IndexOf(v => v.Selected);
            // A row below must exist. With three options, a selection at index 2 disables the
            // command.
            return i >= 0 && i < Options.Count - 1;
        }

        private void MoveRowDown()
        {
            var i = Options.IndexOf(v => v.Selected);
            if (i != -1)
            {
                var current = Options[i];
                var down = Options[i + 1];

                var tmp = current.Clone();

                Options[i] = down;
                Options[i].Selected = false;

                Options[i + 1] = tmp;
                Options[i + 1].Selected = true;

                // This mirrors MoveRowUp. With i = 2, a WTP index of 2 becomes 3 and an index of 3
                // becomes 2.
                if (Settings.WtpSettings.WtpProductIndex == i)
                    Settings.WtpSettings.WtpProductIndex++;
                else if (Settings.WtpSettings.WtpProductIndex == i + 1)
                    Settings.WtpSettings.WtpProductIndex--;

                IsDirty = true;
                SimulationPreCheck();
                RaisePropertyChanged("Options");
            }
        }
        #endregion

        public DelegateCommand SaveExcelReportCommand { get; private set; }
        /// <summary>
        /// Asks for a file name, saves ResultsWorkbook in a format chosen by the extension, then
        /// offers to open the file.
        /// </summary>
        private void SaveExcelReportExecute()
        {
            try
            {
                var dialog = new SaveFileDialog()
                {
                    Title = "Export To Excel",
                    DefaultExt = ".xlsx",
                    Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls",
                    FileName = "Simulation Report.xlsx"
                };
                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    var filename = dialog.FileName;

                    // Only names ending in "xls" get the 97-2003 format, because ".xlsx" ends in
                    // "x". The comparison is case-sensitive.
                    if (filename.EndsWith("xls"))
                        SaveExcelReport(filename, WorkbookFormat.Excel97To2003);
                    else
                        SaveExcelReport(filename);

                    if (MessageBox.Show("The file saved successfully.  Would you like to open it?", "Export successful", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        Process.Start(filename);
                }
            }
            catch (Exception ex)
            {
                // Failures from the dialog, the save or opening the file are shown to the user and
                // not rethrown.
                MessageBox.Show("An error occurred during the export: " + ex.Message, "Export failed", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        /// <summary>
        /// The format must be set on the workbook before Save, or the workbook is written in its
        /// current format. Excel 2007 (.xlsx) is the default.
        /// </summary>
        internal void SaveExcelReport(string filename, WorkbookFormat format = WorkbookFormat.Excel2007)
        {
            ResultsWorkbook.SetCurrentFormat(format);
            ResultsWorkbook.Save(filename);
        }

        public DelegateCommand CloseResultsCommand { get; private set; }
        private bool CanCloseResults() => HasResults;
        private void CloseResults()
        {
            // Answering No leaves the results in place.
            if (MessageBox.Show("Are you sure you want to remove the results?  You will have to run the simulation again to view the results.", "Remove Results", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;

            // Clears the in-memory result, workbook and graphs, removes the copies stored with the
            // project, and raises HasResults so CanCloseResults is re-read.
            SimulationResult = null;
            ResultsWorkbook = null;
            ResultGraphs = null;
            RemoveSavedResults();
            RaisePropertyChanged("HasResults");
        }

        private void GenerateReport(ConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            ReportGridWorkbook report = null;
            try
            {
                // The application's culture is used unless the project sets CurrencyLocale. A
                // missing setting yields "en-US", and an unknown code makes CultureInfo throw,
                // which is traced and rethrown below.
                var cultureInfo = GlobalApplicationProperties.AppSettings.CurrentCulture;
                string cultureCode = _project.AdditionalSettings.GetValueAsType<string>("CurrencyLocale", "en-US");
                if (!string.IsNullOrEmpty(cultureCode))
                    cultureInfo = new CultureInfo(cultureCode);

                report = new ReportGridWorkbook(cultureInfo);
                // BeginWriting is paired with FinishedWriting in the finally block, so writing is
                // ended even when a builder throws.
                report.BeginWriting(false);

                // A ResultType not listed here adds nothing to the report, but the workbook is
                // still formatted, stored and saved.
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

                // Precision defaults to 1 unless the project stores a "Precision" value.
                var precision = 1;
                if (_project.AdditionalSettings.ContainsKey("Precision"))
                    precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");

                ReportGridWorkbook.UpdateWorkbookPrecision(report.Workbook, precision, cultureInfo);

                // ResultsWorkbook is assigned before it is saved to the stream below, since that
                // save reads it.
                ResultsWorkbook = report.Workbook;

                GenerateGraphs(scenario, attinfo);

                // Save results data to the project
                using (var ms = new MemoryStream())
                {
                    ResultsWorkbook.Save(ms);

                    // The whole stream is copied into a byte array and stored under the scenario
                    // ID as ID.xlsx. With no ResultsProvider, nothing is stored.
                    byte[] rawData = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(rawData, 0, rawData.Length);

                    _project.ResultsProvider?.SetData(rawData, ID, ID + ".xlsx");
                }

                using (var ms = new MemoryStream())
                {
                    // The serialized result is stored beside the workbook as ID.bin under the same
                    // ID.
                    SimulationResult.Serialize(ms);

                    byte[] rawData = new byte[ms.Length];
                    ms.Seek(0, SeekOrigin.Begin);
                    ms.Read(rawData, 0, rawData.Length);

                    _project.ResultsProvider?.SetData(rawData, ID, ID + ".bin");
                }

                // The project is marked dirty only after every step above has succeeded.
                SetDirty(true);
            }
            catch (Exception ex)
            {
                // The message is traced and the exception rethrown, so the caller still sees the
                // failure.
                Trace.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                if (report != null)
                    report.FinishedWriting();
            }
        }

        private void GenerateGraphs(IConjointScenario scenario, IAttributeTable attinfo)
        {
            try
            {
                // Graph choice follows the same ResultType values as the report. Simulation and
                // Solver results get objective graphs.
                switch (SimulationResult.ResultType)
                {
                    case "Simulation":
                    case "Solver":
                        SimulationGraphsObjectives(scenario, attinfo);
                        break;

                    case "Sensitivity":
                        // Exhaustive sensitivity and grid search get no graphs, so
                        // ResultGraphs is set to null and no earlier graphs are kept.
                        if (scenario.Settings.SearchSettings.SensitivityMethod != SensitivityMethod.Exhaustive)
                            BasicSensitivityGraphs(scenario, attinfo);
                        else
                            ResultGraphs = null;
                        break;

                    case "Search":
                        // Grid search gets no graphs, and other search algorithms do.
                        if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.Grid)
                            ResultGraphs = null;
                        else
                            GenerateSearchGraphs(scenario, attinfo);
                        break;

                    case "WTP":
                        // WTP results never get graphs.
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

        private void GenerateSimulationReport(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            // More than one segment label gives the segmented summary, whatever the objective
            // count. With one segment, one objective gives the single-objective summary and
            // several give the multi-objective one. With no objectives and one segment, no summary
            // tab is written.
            var cardinalReportObjectives = SimulationResult.ReportObjectives;
            if (SimulationResult.SegmentLabels.Count() > 1)
            {
                //analyst has requested at least 1 specific segmentation
                SegmentedSummaryMultiObjectiveTab(report, scenario, attinfo, cardinalReportObjectives);
            }
            else if (cardinalReportObjectives.Count() == 1)
            {
                //if we've only got one finished score and the analyst didn't ask for segmented output, revert to the
                //original unsegmented report format
                UnsegmentedSummaryTab(report, scenario, attinfo, utilityType, cardinalReportObjectives.First());
            }
            else if (cardinalReportObjectives.Count() > 1)
            {
                //analyst has requested multiple reporting scores
                switch (cardinalReportObjectives[0])
                {
                    // The switch has only a default case, so every first objective leads to the
                    // multi-objective tab.
                    default:
                        UnsegmentedSummaryMultiObjectiveTab(report, scenario, attinfo, utilityType, cardinalReportObjectives);
                        break;
                }
            }

            // Per-respondent results are added only when the scenario asked to save them. The
            // settings tab that follows is always added.
            if (scenario.Settings.SaveIndividualResults == true)
                IndividualResultsTab(report, scenario, cardinalReportObjectives);

            //Settings tab
            SettingsTab(report, scenario, search: false);
        }
    }
}
