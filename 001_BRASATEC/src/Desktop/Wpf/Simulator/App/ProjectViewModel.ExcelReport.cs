/*
 * Gathers every scenario that has results, lets the user pick scenarios and options in a settings
 * window, and copies each chosen scenario's result worksheets into one new Infragistics workbook.
 * It can add a "Summary" sheet and then saves the workbook to a path the user chooses. The
 * `_selectedScenarios` field is shared state kept on the view model between calls: it is seeded
 * with every scenario label and overwritten by the choices made in the settings window. The
 * summary runs in one of two modes. One is a base-case comparison table across standard
 * simulations. The other is a per-scenario summary chosen by each result's ResultType. Any
 * exception thrown after the busy state is set is caught and shown to the user as a message
 * instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

using Infragistics;
using Infragistics.Documents.Excel;
using Prism.Mvvm;

using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Desktop.Wpf.Simulator.App;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC;
using BRASATEC.Application;

namespace BRASATEC.Desktop.Wpf.Simulator.App {
    internal partial class ProjectViewModel {
        /// <summary>
        /// Runs the whole export. It returns early with nothing built when no scenario has results
        /// or the settings window does not report Success, and it ends silently when the user
        /// cancels the save dialog.
        /// </summary>
        private void ExcelReport(ScenarioViewModel.SimulationRunInfo simulationRunInfo) {
            // The busy state is set before any work so the UI signals activity while worksheets
            // are copied and the summary is written.
            UIServices.SetBusyState();
            // This one user-interaction object is used for every message, including the save
            // prompt and the error report in the catch block.
            var userInteraction = simulationRunInfo.UserInteraction;

            try {
                // Keyed by scenario Label, so two scenarios with results and the same label make
                // ToDictionary throw; the catch block reports that as an export failure. Each
                // entry snapshots the result, a scenario built from AttributeInfo, the results
                // workbook and the dirty-since-simulation flag for the settings window.
                var simulationWorkbooks = Scenarios.Where(s => s.HasResults).ToDictionary(k => k.Label, v => new ExcelReportSettingsViewItem { Result = v.SimulationResult, Scenario = v.ToScenario(AttributeInfo, false), Workbook = v.ResultsWorkbook, IsDirty = v.DirtySinceSimulation });
                // With no results there is nothing to copy or summarize, so the user is told to
                // run scenarios first and the method ends before the settings window opens.
                if (!simulationWorkbooks.Any()) {
                    userInteraction.Present(
                        "An Excel report requires simulation results for scenarios.  Before creating the report, please run the scenarios which will be included in the report.",
                        "Excel Report",
                        UserInteractionOption.Ok,
                        UserInteractionIcon.Exclam,
                        simulationRunInfo.ParentWindow);
                    return;
                }

                // Seeds selection state for every scenario, with or without results, defaulting
                // new labels to checked. Labels already present keep the choice from an earlier
                // export, so the user's previous selection is remembered.
                foreach (var scenarioname in Scenarios.Select(s => s.Label)) {
                    if (!_selectedScenarios.ContainsKey(scenarioname)) {
                        _selectedScenarios[scenarioname] = true;
                    }
                }

                // The settings view model receives both the remembered selection and the result
                // snapshots. It is the source of the final checked list, the base-case choice and
                // the summary flag read below.
                var settingsVM = new ExcelReportSettingsViewModel(_selectedScenarios, simulationWorkbooks);
                // The project's additional settings, the selected exercise label and the selected
                // utility run are passed along with the parent window to the window service.
                WindowViewLoadService.ShowWindow(settingsVM, true, simulationRunInfo.ParentWindow, Project.AdditionalSettings, SelectedExerciseLabel, SelectedUtilityRun);
                // Anything other than Success leaves the selection state and output untouched.
                if (!settingsVM.Success) {
                    return;
                }
                // Maps each label to its checked state. This local dictionary, not
                // `_selectedScenarios`, drives which sheets and summaries are written from here
                // on.
                var selectedScenarios = settingsVM.SelectedScenarios.ToDictionary(k => k.Label, v => v.IsChecked);

                // now update the view adaptor _selectedScenarios with the newly selected ones from export wizard
                foreach (var scenarioName in selectedScenarios.Keys) {
                    // Only labels already tracked are updated, so the window cannot add new keys
                    // to the remembered selection.
                    if (_selectedScenarios.ContainsKey(scenarioName)) {
                        _selectedScenarios[scenarioName] = selectedScenarios[scenarioName];
                    }
                }
                
                // The target workbook takes the application's current culture, which governs how
                // its cells are formatted.
                var wb = new Workbook() {
                    Culture = GlobalApplicationProperties.AppSettings.CurrentCulture
                };
                // One label manager spans all scenarios, so sheet names stay distinct across the
                // whole workbook even when two scenarios have sheets of the same name.
                var labelMgr = new UniqueLabelManager();
                // Worksheets are appended in the order of the selection dictionary's keys,
                // skipping unchecked scenarios.
                foreach (var scenarioName in selectedScenarios.Keys) {
                    if (selectedScenarios[scenarioName]) {
                        // Indexing by label assumes every checked scenario has a results workbook.
                        // A checked label without results would throw here and be reported by the
                        // catch block.
                        foreach (var ws in simulationWorkbooks[scenarioName].Workbook.Worksheets) {
                            // The combined name is "scenario | sheet". For example, "Base" and
                            // "Shares" give "Base | Shares".
                            var wsName = scenarioName + " | " + ws.Name;
                            // Passing false asks Uniqueify for a candidate without registering it.
                            // The name is only added after it has been trimmed to length.
                            var newName = labelMgr.Uniqueify(wsName, false);
                            // Excel limits sheet names to 31 characters. The base name loses one
                            // trailing character per pass, and Uniqueify's output is measured
                            // again each time, so whatever it returns must fit. A 35-character
                            // combined name that Uniqueify leaves unchanged is cut to 30
                            // characters after five passes.
                            while (newName.Length > 30) {
                                wsName = wsName.Substring(0, wsName.Length - 1);
                                newName = labelMgr.Uniqueify(wsName, false);
                            }
                            // Registering the final name makes later sheets with the same prefix
                            // get a different name from Uniqueify.
                            labelMgr.Add(newName, true);
                            // A new sheet is created rather than moved, so the scenario's own
                            // results workbook is not changed by the export.
                            var newWS = wb.Worksheets.Add(newName);
                            // Each cell's value and formatting are copied to the same row and
                            // column index. Row heights follow the cells of each row, so the
                            // layout matches the source sheet.
                            foreach (var r in ws.Rows) {
                                foreach (var c in r.Cells) {
                                    newWS.Rows[c.RowIndex].Cells[c.ColumnIndex].Value = c.Value;
                                    newWS.Rows[c.RowIndex].Cells[c.ColumnIndex].CellFormat.SetFormatting(c.CellFormat);
                                }
                                // Heights are copied per row inside the row loop, after that row's
                                // cells.
                                newWS.Rows[r.Index].Height = r.Height;
                            }
                            // Column widths are copied separately because they are set per column,
                            // not per cell.
                            foreach (var c in ws.Columns) {
                                newWS.Columns[c.Index].Width = c.Width;
                            }
                            // Merged regions are recreated from their corners, with column indices
                            // cast to short for this Add overload.
                            foreach (var merged in ws.MergedCellsRegions) {
                                newWS.MergedCellsRegions.Add(merged.FirstRow, (short)merged.FirstColumn, merged.LastRow, (short)merged.LastColumn);
                            }
                        }
                    }
                }
                // The summary sheet is optional. Without it the workbook holds only the copied
                // result sheets.
                if (settingsVM.IncludeSummary) {
                    // ReportGridWorkbook writes into the same workbook, `wb`. Write fills the
                    // current cell and moves to the next column, NextColumn skips a cell, and
                    // LineFeed starts a new row (LineFeed(n) advances n rows).
                    var reportGridWorkbook = new ReportGridWorkbook(wb);
                    // All summary content goes on one tab named "Summary". It is moved to the
                    // front once writing finishes.
                    reportGridWorkbook.AddTab("Summary");
                    reportGridWorkbook.Write("Simulation Summary Report", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);

                    // Base-case mode is requested when any entry in the settings window is marked
                    // as base case.
                    var hasBaseCase = settingsVM.SelectedScenarios.Any(x => x.IsBaseCase);
                    if (hasBaseCase) {
                        // The comparison needs at least two standard simulations. This count runs
                        // over every scenario with results, checked or not, and returns to the
                        // per-scenario summary with a dark red note when fewer than two are found.
                        if (simulationWorkbooks.Where(x => x.Value.Result.ResultType == "Simulation").Count() < 2) {
                            hasBaseCase = false;
                            reportGridWorkbook.LineFeed();
                            reportGridWorkbook.Write("A base case comparison report could not be created, as at least two standard simulations are required.", ReportGridContentType.Normal, foreColor: System.Windows.Media.Colors.DarkRed.ToDrawingColor());
                        }
                    }
                    // This gap follows the title, and the downgrade note when one was written.
                    reportGridWorkbook.LineFeed(2);

                    // Base-case mode builds two tables with the same grid. One holds absolute
                    // shares per scenario; the other holds each scenario's change from the base
                    // case.
                    if (hasBaseCase) {
                        // Keys are two-part arrays, [scenario label, report label], each mapping
                        // to one summary value.
                        var summaryByScenario = new MultikeyDictionary<string, double>(2);
                        // Overwritten below from the base case's simulation method before any
                        // value is written.
                        var writeAsPercent = true;

                        // we already checked for this above
                        var basecaselabel = settingsVM.SelectedScenarios.Where(x => x.IsBaseCase).Select(x => x.Label).First();

                        // The base case's values are collected whether or not it is checked in the
                        // export selection. The label comes from the first entry marked
                        // IsBaseCase, which exists because hasBaseCase stayed true.
                        var baseCaseSimulationResult = simulationWorkbooks[basecaselabel].Result;
                        var baseCaseScenario = simulationWorkbooks[basecaselabel].Scenario;
                        // Labels and values are paired by position, so MainReportLabels and the
                        // objective array must line up index for index.
                        var labels = baseCaseSimulationResult.MainReportLabels.AsArray();
                        // The share objective is read for the "Total@INTERNAL" segment. The
                        // per-scenario summary and the sensitivity lookups use the same segment
                        // key.
                        var summaryValues = baseCaseSimulationResult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share);
                        // Stores one entry per label under the base case's key.
                        for (int i = 0; i < summaryValues.Length; i++) {
                            summaryByScenario[new string[] { basecaselabel, labels[i] }] = summaryValues[i];
                        }
                        // One format is chosen for every column: TotalUtility results are written
                        // as plain numbers, and all other methods as percentages.
                        writeAsPercent = baseCaseScenario.Settings.SimulationMethod != SimulationMethod.TotalUtility;

                        // Adds every other standard simulation that is still checked; search,
                        // sensitivity and WTP results are left out of the comparison.
                        foreach (var scenario in simulationWorkbooks.Where(x => x.Value.Result.ResultType == "Simulation" && x.Key != basecaselabel)) {
                            var scenarioname = scenario.Key;
                            // ContainsKey protects against results whose labels did not come back
                            // from the settings window; such scenarios are skipped, not assumed
                            // checked.
                            if (selectedScenarios.ContainsKey(scenarioname) && selectedScenarios[scenarioname]) {
                                var exelreportvm = scenario.Value;
                                var simulationResult = exelreportvm.Result;
                                var currentScenario = exelreportvm.Scenario;
                                labels = simulationResult.MainReportLabels.AsArray();
                                // The same segment and objective as the base case are used, so the
                                // columns can be compared.
                                summaryValues = simulationResult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share);
                                for (int i = 0; i < summaryValues.Length; i++) {
                                    summaryByScenario[new string[] { scenarioname, labels[i] }] = summaryValues[i];
                                }
                            }
                        }

                        // Column headers come from the distinct scenario parts of the keys. Row
                        // labels are the union of labels across all scenarios, so a label found in
                        // only one scenario still gets a row.
                        var scenarios = summaryByScenario.Keys.Select(k => k[0]).Distinct().ToArray();
                        // Rows follow the distinct label parts in key order.
                        var labelKeys = summaryByScenario.Keys.Select(k => k[1]).Distinct().ToArray();
                        var summaryContentType = ReportGridContentType.Normal;
                        // The Percent content type is used only when the base case's method is not
                        // TotalUtility.
                        if (writeAsPercent) {
                            summaryContentType = ReportGridContentType.Percent;
                        }

                        // Skips the label column so "Base Case" sits above the first scenario
                        // column, one row above the scenario headers.
                        reportGridWorkbook.NextColumn();
                        // This header has no NoOutline style, unlike the "Label" and scenario
                        // headers in the next row.
                        reportGridWorkbook.Write("Base Case", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Bold);
                        reportGridWorkbook.LineFeed();
                        reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);

                        // One header cell per scenario, written in the same order the value rows
                        // use below, so columns stay aligned.
                        foreach (var scenario in scenarios) {
                            // The base-case column is shown in dark blue and all others in black,
                            // here and in both tables' values.
                            var color = scenario == basecaselabel ? System.Windows.Media.Colors.DarkBlue : System.Windows.Media.Colors.Black;
                            reportGridWorkbook.Write(scenario, ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold, foreColor: color.ToDrawingColor());
                        }
                        reportGridWorkbook.LineFeed();

                        // One row per report label, with one cell per scenario column.
                        foreach (var label in labelKeys) {
                            reportGridWorkbook.Write(label, ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                            foreach (var scenario in scenarios) {
                                var color = scenario == basecaselabel ? System.Windows.Media.Colors.DarkBlue : System.Windows.Media.Colors.Black;
                                // A scenario without this label leaves its cell empty through
                                // NextColumn, so later values stay under the right header.
                                if (summaryByScenario.ContainsKey(new string[] { scenario, label })) {
                                    reportGridWorkbook.Write(summaryByScenario[new string[] { scenario, label }], summaryContentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal, foreColor: color.ToDrawingColor());
                                } else {
                                    // Skipping, rather than writing a zero, keeps a missing value
                                    // distinct from a real zero.
                                    reportGridWorkbook.NextColumn();
                                }
                            }
                            reportGridWorkbook.LineFeed();
                        }
                        // Two blank rows separate the absolute table from the change table.
                        reportGridWorkbook.LineFeed(2);
                        // The change table repeats the same header layout as the first table.
                        reportGridWorkbook.Write("Change vs. Base Case Report", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Bold);

                        reportGridWorkbook.LineFeed(2);
                        reportGridWorkbook.NextColumn();
                        reportGridWorkbook.Write("Base Case", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Bold);
                        reportGridWorkbook.LineFeed();
                        // Same "Label" header style as the first table.
                        reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);

                        foreach (var scenario in scenarios) {
                            var color = scenario == basecaselabel ? System.Windows.Media.Colors.DarkBlue : System.Windows.Media.Colors.Black;
                            reportGridWorkbook.Write(scenario, ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold, foreColor: color.ToDrawingColor());
                        }
                        reportGridWorkbook.LineFeed();

                        // Rows of differences, one per label, in the same row and column order as
                        // the first table.
                        foreach (var label in labelKeys) {
                            reportGridWorkbook.Write(label, ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                            foreach (var scenario in scenarios) {
                                var color = scenario == basecaselabel ? System.Windows.Media.Colors.DarkBlue : System.Windows.Media.Colors.Black;
                                // A cell is written only when the scenario has this label;
                                // otherwise it is skipped as in the first table.
                                if (summaryByScenario.ContainsKey(new string[] { scenario, label })) {
                                    // When the base case lacks the label, the base value stays 0,
                                    // so the cell shows the scenario's own value. The base-case
                                    // column itself is always 0.
                                    double val = 0;
                                    if (summaryByScenario.ContainsKey(new string[] { basecaselabel, label })) {
                                        val = summaryByScenario[new string[] { basecaselabel, label }];
                                    }
                                    // The difference is scenario minus base. For example, a base
                                    // share of 0.25 and a scenario share of 0.30 give 0.05,
                                    // written in the same content type as the absolute table.
                                    val = summaryByScenario[new string[] { scenario, label }] - val;
                                    reportGridWorkbook.Write(val, summaryContentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal, foreColor: color.ToDrawingColor());
                                } else {
                                    reportGridWorkbook.NextColumn();
                                }
                            }
                            reportGridWorkbook.LineFeed();
                        }
                        // Trailing gap after the change table before FinishedWriting.
                        reportGridWorkbook.LineFeed(2);
                    } else {
                        // Per-scenario mode writes one block per checked scenario in selection
                        // order, chosen by ResultType. A type other than the four handled here
                        // produces no block.
                        foreach (var scenario in selectedScenarios.Keys) {
                            if (selectedScenarios[scenario]) {
                                var simulationResult = simulationWorkbooks[scenario].Result;
                                ConjointScenario currentScenario = simulationWorkbooks[scenario].Scenario;

                                // Standard simulation: warnings come first, then a two-column
                                // table of label and share.
                                if (simulationWorkbooks[scenario].Result.ResultType == "Simulation") {
                                    reportGridWorkbook.Write("Summary for " + scenario, ReportGridContentType.Normal);
                                    reportGridWorkbook.LineFeed();
                                    // Each warning is written in dark red on its own row, with one
                                    // blank row after the list.
                                    if (simulationResult.Warnings != null && simulationResult.Warnings.Any()) {
                                        foreach (var warning in simulationResult.Warnings) {
                                            reportGridWorkbook.Write(warning, ReportGridContentType.Normal, foreColor: System.Windows.Media.Colors.DarkRed.ToDrawingColor());
                                            reportGridWorkbook.LineFeed();
                                        }
                                        reportGridWorkbook.LineFeed();
                                    }
                                    // The header row is "Label" followed by the title of the
                                    // scenario's simulation method.
                                    reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);

                                    reportGridWorkbook.Write(SimulationMethodExtensions.ToReportTitle(currentScenario.Settings.SimulationMethod, true), ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                    reportGridWorkbook.LineFeed();

                                    // Labels are paired by position with the share array read
                                    // next, for the total segment.
                                    var labels = simulationResult.MainReportLabels.ToArray();
                                    var summaryValues = simulationResult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share);
                                    // Each label gets one row holding its share. The cell style
                                    // comes from the share objective and the scenario's simulation
                                    // method, so this table can differ from the base-case tables'
                                    // plain or percent choice.
                                    for (int i = 0; i < labels.Count(); i++) {
                                        reportGridWorkbook.Write(labels[i], ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                        reportGridWorkbook.Write(summaryValues[i], SimulatorGridCellStyleExtensions.ToCellStyle(ObjectiveFunction.Share, currentScenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                        reportGridWorkbook.LineFeed();
                                    }
                                    reportGridWorkbook.LineFeed(2);
                                } else if (simulationWorkbooks[scenario].Result.ResultType == "Sensitivity") {
                                    // Sensitivity results: exhaustive runs get only a note, and
                                    // other methods get one table set per varied attribute.
                                    reportGridWorkbook.Write("Summary for " + scenario, ReportGridContentType.Normal);
                                    reportGridWorkbook.LineFeed();
                                    if (currentScenario.Settings.SearchSettings.SensitivityMethod == SensitivityMethod.Exhaustive) {
                                        reportGridWorkbook.Write("No summary is available for exhaustive sensitivity results", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical);
                                        reportGridWorkbook.LineFeed();
                                    } else {
                                        // Flattens each sensitivity run into one item per option,
                                        // variable and value. The item records the run ID that
                                        // keys later result lookups and whether that option was
                                        // prohibited in the run.
                                        var items = new List<ScenarioViewModel.SensitivityRunItem>();
                                        // Runs are read by index from 0 to SensitivityResultCount
                                        // - 1.
                                        for (int i = 0; i < simulationResult.SensitivityResultCount; i++) {
                                            var runInfo = simulationResult.GetSensitivityRunInfo(i);
                                            foreach (var tuple in runInfo.OptionVariableValues) {
                                                var item = new ScenarioViewModel.SensitivityRunItem {
                                                    RunID = runInfo.ID,
                                                    Product = tuple.Option,
                                                    Attribute = tuple.Variable,
                                                    Value = tuple.Value,
                                                    IsProhibited = runInfo.ProhibitedConcepts != null && runInfo.ProhibitedConcepts.Contains(tuple.Option)
                                                };
                                                items.Add(item);
                                            }
                                        }

                                        // Product numbers in the items are used as indices into
                                        // this array to get the row labels and result keys.
                                        var optionLabels = simulationResult.OptionLabels.AsArray();

                                        // Netted-share labels name groups of options whose
                                        // combined result is reported as its own row.
                                        var nettedShareLabels = simulationResult.NettedShareLabels.AsArray();
                                        if (simulationResult.Warnings != null && simulationResult.Warnings.Any()) {
                                            foreach (var warning in simulationResult.Warnings) {
                                                reportGridWorkbook.Write(warning, ReportGridContentType.Normal, foreColor: System.Windows.Media.Colors.DarkRed.ToDrawingColor());
                                                reportGridWorkbook.LineFeed();
                                            }
                                            reportGridWorkbook.LineFeed();
                                        }
                                        // One block per varied attribute, in ascending attribute
                                        // order.
                                        foreach (var attributeGroup in items.GroupBy(x => x.Attribute).OrderBy(g => g.Key)) {
                                            int attribute = attributeGroup.Key;
                                            // prods holds the distinct products that vary this
                                            // attribute, sorted. values holds the union of all
                                            // levels tested for it; for example, one product at 1
                                            // and 2 and another at 2 and 3 give values 1, 2, 3.
                                            int[] prods = items.Where(x => x.Attribute == attribute).Select(x => x.Product).Distinct().OrderBy(p => p).ToArray();

                                            var values = attributeGroup.Select(x => x.Value).Distinct().OrderBy(v => v).ToArray();

                                            // Maps each netted-share label to the indices of its
                                            // options that also vary this attribute. Nets with no
                                            // such option are left out for this attribute.
                                            var dicNetsToReport = new Dictionary<string, int[]>();
                                            foreach (var net in nettedShareLabels) {
                                                // Looks up the option labels that belong to this net
                                                // in the scenario's NettedShareVariables.
                                                var prodlabels = currentScenario.Settings.NettedShareVariables[net];
                                                // Converts the net's member labels to option indices
                                                // by position in optionLabels.
                                                var indices = optionLabels.IndicesOf(l => prodlabels.Contains(l)).ToArray();
                                                if (indices.Any(x => prods.Contains(x))) {
                                                    dicNetsToReport[net] = indices.Where(x => prods.Contains(x)).ToArray();
                                                }
                                            }

                                            // Starts true and is ANDed with one CompareTo result
                                            // for each product and each net. When it stays true,
                                            // one table with a shared header row of levels is
                                            // written; otherwise each product and net gets its own
                                            // header.
                                            var comparisonSetContainsAllLevels = true;
                                            foreach (var prod in prods) {
                                                var values1 = attributeGroup.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                                                // Each product's levels, sorted by value, are
                                                // compared with the attribute's full level list.
                                                comparisonSetContainsAllLevels &= values1.Select(x => x.Value).CompareTo(values);
                                            }
                                            foreach (var net in dicNetsToReport.Keys) {
                                                // For a net, items are grouped by value and the
                                                // first of each group is kept, giving one run per
                                                // level. The net's result for that level is read
                                                // from that run.
                                                var values2 = attributeGroup.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();
                                                comparisonSetContainsAllLevels &= values2.Select(x => x.Value).CompareTo(values);
                                            }


                                            // Each report objective repeats the whole table set
                                            // with its own content type.
                                            foreach (var objective in simulationResult.ReportObjectives) {

                                                var contentType = SimulatorGridCellStyleExtensions.ToCellStyle(objective, currentScenario.Settings.SimulationMethod);
                                                // The title names the attribute by its AttributeInfo
                                                // label. The objective title is added only when more
                                                // than one objective is reported, to tell the
                                                // repeated tables apart.
                                                var title = $"Results for {AttributeInfo[attribute].Label}";
                                                if (simulationResult.ReportObjectives.Count() > 1) {
                                                    title += $" [{objective.ToReportTitle(currentScenario.Settings.SimulationMethod, true)}]";
                                                }
                                                reportGridWorkbook.Write(title, ReportGridContentType.Normal);
                                                reportGridWorkbook.LineFeed();
                                                // Shared-header layout: one header row of levels,
                                                // then one row per product and one per net, with
                                                // each row's cells in ascending value order.
                                                if (comparisonSetContainsAllLevels) {
                                                    reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                    // Every level is formatted with the largest
                                                    // precision found, so all headers show the same
                                                    // number of decimals.
                                                    int precision = values.Select(v => v.GetPrecision()).Max();
                                                    // A fresh label manager per header row keeps header
                                                    // texts distinct within that row. The trailing space
                                                    // added before Uniqueify is removed again by Trim.
                                                    var headerLabels = new UniqueLabelManager();
                                                    foreach (var v in values) {
                                                        var label = headerLabels.Uniqueify(v.ToString(string.Format("F{0}", precision)) + " ", true).Trim();
                                                        reportGridWorkbook.Write(label, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                    }
                                                    reportGridWorkbook.LineFeed();

                                                    // The product row label doubles as the third key
                                                    // part of the result lookup.
                                                    foreach (var prod in prods) {
                                                        var prodlabel = optionLabels[prod];
                                                        reportGridWorkbook.Write(prodlabel, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        // Cells are written in ascending value order to line
                                                        // up with the sorted header. This relies on one item
                                                        // per level for each product in this layout.
                                                        foreach (var item in attributeGroup.Where(x => x.Product == prod).OrderBy(x => x.Value)) {
                                                            // The result is read by segment, run ID and option
                                                            // label, then indexed by objective.
                                                            reportGridWorkbook.Write(simulationResult.Results[new string[] { "Total@INTERNAL", item.RunID, prodlabel }][objective].Value, contentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        }
                                                        reportGridWorkbook.LineFeed();
                                                    }
                                                    // Net rows follow the product rows, keyed by the net
                                                    // label instead of an option label.
                                                    foreach (var net in dicNetsToReport.Keys) {
                                                        reportGridWorkbook.Write(net, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        // Keeps one run per level, as in the earlier check,
                                                        // so each level fills exactly one cell.
                                                        foreach (var item in attributeGroup.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value)) {
                                                            reportGridWorkbook.Write(simulationResult.Results[new string[] { "Total@INTERNAL", item.RunID, net }][objective].Value, contentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        }
                                                        reportGridWorkbook.LineFeed();
                                                    }
                                                    // Two blank rows end this objective's table.
                                                    reportGridWorkbook.LineFeed(2);
                                                } else {
                                                    // Separate layout: each product gets its own header
                                                    // of the levels it was tested at, plus a single
                                                    // value row, so products with different level sets
                                                    // still line up under their own headers.
                                                    foreach (var prod in prods) {
                                                        var values1 = attributeGroup.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                                                        reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                        // Precision is taken only over this product's
                                                        // levels, so decimal places can differ between the
                                                        // small tables.
                                                        int precision = values1.Select(v => v.Value).Select(v => v.GetPrecision()).Max();
                                                        var headerLabels = new UniqueLabelManager();
                                                        foreach (var v in values1.Select(v => v.Value)) {
                                                            var label = headerLabels.Uniqueify(v.ToString(string.Format("F{0}", precision)) + " ", true).Trim();
                                                            reportGridWorkbook.Write(label, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                        }
                                                        reportGridWorkbook.LineFeed();

                                                        // The product's label starts its value row, and
                                                        // cells follow in the same value order as its
                                                        // header.
                                                        reportGridWorkbook.Write(optionLabels[prod], ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        foreach (var item in values1) {
                                                            reportGridWorkbook.Write(simulationResult.Results[new string[] { "Total@INTERNAL", item.RunID, optionLabels[prod] }][objective].Value, contentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        }
                                                        reportGridWorkbook.LineFeed(2);
                                                    }
                                                    // Each net also gets its own header and value row,
                                                    // built from one run per level.
                                                    foreach (var net in dicNetsToReport.Keys) {
                                                        var values2 = attributeGroup.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();
                                                        reportGridWorkbook.Write("Label", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                        // Precision is taken over this net's levels only.
                                                        int precision = values2.Select(v => v.Value).Select(v => v.GetPrecision()).Max();
                                                        var headerLabels = new UniqueLabelManager();
                                                        foreach (var v in values2.Select(v => v.Value)) {
                                                            var label = headerLabels.Uniqueify(v.ToString(string.Format("F{0}", precision)) + " ", true).Trim();
                                                            reportGridWorkbook.Write(label, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical | ReportGridCellStyles.NoOutline, fontStyles: ReportGridFontStyles.Bold);
                                                        }
                                                        reportGridWorkbook.LineFeed();

                                                        // Net row labels are italic in this layout, while
                                                        // product labels stay normal.
                                                        reportGridWorkbook.Write(net, ReportGridContentType.Normal, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Italic);
                                                        foreach (var item in values2) {
                                                            reportGridWorkbook.Write(simulationResult.Results[new string[] { "Total@INTERNAL", item.RunID, net }][objective].Value, contentType, alignment: ReportGridAlignment.Center, styles: ReportGridCellStyles.Logical, fontStyles: ReportGridFontStyles.Normal);
                                                        }
                                                        reportGridWorkbook.LineFeed(2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                } else if (simulationWorkbooks[scenario].Result.ResultType == "Search") {
                                    // Search results get only a pointer to the scenario's own
                                    // results tab; no figures are summarized.
                                    reportGridWorkbook.Write("Summary for " + scenario, ReportGridContentType.Normal);
                                    reportGridWorkbook.LineFeed();
                                    reportGridWorkbook.Write("No summary is available for product optimization searches. Please see the scenario's results tab.", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical);
                                    reportGridWorkbook.LineFeed();
                                } else if (simulationWorkbooks[scenario].Result.ResultType == "WTP") {
                                    reportGridWorkbook.Write("Summary for " + scenario, ReportGridContentType.Normal);
                                    reportGridWorkbook.LineFeed();
                                    reportGridWorkbook.Write("No summary is available for willingness to pay estimations. Please see the scenario's results tab.", ReportGridContentType.Normal, alignment: 0, styles: ReportGridCellStyles.Logical);
                                    reportGridWorkbook.LineFeed();
                                }
                            }
                        }
                    }
                    // Writing must be finished before the sheet is moved and selected.
                    reportGridWorkbook.FinishedWriting();
                    // Moves the Summary tab to the first position.
                    reportGridWorkbook.CurrentSheet.MoveToIndex(0);
                    // Makes the Summary sheet the selected worksheet in the saved workbook.
                    wb.WindowOptions.SelectedWorksheet = reportGridWorkbook.CurrentSheet;
                }

                // The default name and extension are .xlsx; the filter also offers the older .xls
                // format.
                var dlg = new Microsoft.Win32.SaveFileDialog {
                    Title = "Save Excel Report",
                    DefaultExt = ".xlsx",
                    Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls",
                    FileName = "Simulation Report.xlsx"
                };

                // ShowDialog returns a nullable bool, so only an explicit true saves. If the user
                // cancels, the built workbook is dropped.
                var dialogResult = dlg.ShowDialog();

                if (dialogResult == true) {
                    var fileName = dlg.FileName;
                    // The format follows the chosen file name: a name ending in "xls" gets the
                    // 97–2003 format, while ".xlsx" ends in "x" and falls to the 2007 format.
                    if (fileName.EndsWith("xls")) {
                        wb.SetCurrentFormat(WorkbookFormat.Excel97To2003);
                    } else {
                        wb.SetCurrentFormat(WorkbookFormat.Excel2007);
                    }

                    // Save errors, such as a locked or read-only file, go to the catch block and
                    // are shown as an export failure.
                    wb.Save(fileName);
                    // The prompt passes null as the parent window, unlike the first message, which
                    // used the run's parent window.
                    if (userInteraction.Present("The file saved successfully.  Would you like to open it?", "Export successful", UserInteractionOption.YesNo, UserInteractionIcon.Exclam, null) == UserInteractionResult.Yes) {
                        // Opening the saved file is the user's choice; when they answer No,
                        // nothing more happens.
                        System.Diagnostics.Process.Start(fileName);
                    }
                }
            } catch (Exception ex) {
                // Every failure in building, copying or saving reports only the exception message.
                // Nothing is retried, and any partly built workbook is discarded.
                userInteraction.Present(
                    "An error occurred during the export: " + ex.Message,
                    "Export failed",
                    UserInteractionOption.Ok,
                    UserInteractionIcon.Error,
                    null);
            }
        }
    }
}
