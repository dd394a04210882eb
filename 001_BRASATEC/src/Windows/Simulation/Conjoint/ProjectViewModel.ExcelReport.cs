/*
 * Merges the result worksheets of scenarios that already have simulation results into one new
 * workbook, adds an optional "Summary" sheet, and saves it where the user picks. ExcelReport first
 * collects the scenarios that have results and shows a settings dialog seeded from the remembered
 * _selectedScenarios choices. It writes the user's choices back to that field, then copies each
 * checked scenario's worksheets. If a summary is requested, a ReportGridWorkbook writes into the
 * same workbook, either as a base-case comparison table or as a section per scenario by result
 * type. Any exception along the way is shown to the user rather than thrown.
 */
using Infragistics.Documents.Excel;
using Microsoft.Win32;
using Prism.Events;
using Prism.Ioc;
using Prism.Logging;
using Prism.Mvvm;
using Prism.Regions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.CommandLine;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Abstractions.GraphData;
using BRASATEC.Data.Conjoint.Attributes.Core;
using BRASATEC.Data.Conjoint.Attributes.XmlSerialization;
using BRASATEC.Data.Demographics;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.BoxPlots;
using BRASATEC.Desktop.Wpf.Data.CSVUtilities;
using BRASATEC.Desktop.Wpf.Data.Demographics;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions.PropertyEditors;
using BRASATEC.Desktop.Wpf.Licensing;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Desktop.Wpf.Resources;
using BRASATEC.Extensions.Core;
using BRASATEC.Extensions.Core.Input;
using BRASATEC.Files.Archive;
using BRASATEC.Files.Readers.Csv;
using BRASATEC.Files.Readers.Conjoint.LegacyVal;
using BRASATEC.Files.Writers.Conjoint.LegacyHbu;
using BRASATEC.Licensing.LicenseManager;
using BRASATEC.Print;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.UniqueLabelManager;
using BRASATEC.Windows.Print;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Sensitivity;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Search;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.WTP;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Product;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Project;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Simulator;
using BRASATEC.Windows.Simulation.Conjoint.ViewModels.Scenario;
using BRASATEC.Windows.Simulation.Conjoint.SimulationBatch;
using BRASATEC.Windows.Simulation.Conjoint.Versioning;
using BRASATEC.Windows.Simulation.Conjoint.Views.Scenario;
using BRASATEC.Windows.Simulation.Conjoint.Views.Product;
using QUANORA.Core.Infrastructure.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Version = BRASATEC.Desktop.Wpf.Versioning.Version;
using Point = System.Drawing.Point;
using Colors = System.Windows.Media.Colors;
using static BRASATEC.Windows.Simulation.Conjoint.Xls.XlsxUtility;
using BRASATEC.Data.Conjoint.Attributes.Abstractions.DemographicSegments;
using BRASATEC.Analysis.Utilities.Validation.ConjointProjectValidation;
using BRASATEC.Files.Readers.Conjoint.Abstractions;
using BRASATEC.Files.Readers.Conjoint;
using BRASATEC.Files.Readers.Conjoint.Readers;
using BRASATEC.Files.Readers.Conjoint.HbProjects;
using BRASATEC.Desktop.Wpf.Data;
using IWshRuntimeLibrary;
using InfragisticsWPF.Controls.Graphs.XamDataChart;
using BRASATEC.Analysis.BoxPlots;
using System.Windows.Controls;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Extensions.Core.SpecializedDictionaries;
using Desktop.Wpf.Licensing;
using BRASATEC.Analysis.Histograms.Abstractions;
using BRASATEC.Desktop.Wpf.Histograms;
using System.Windows.Threading;
using ExcelAbstractions = Infragistics.Documents.Excel;
using ListOfIntersectingAttributesForAValidationFailure = BRASATEC.Data.Conjoint.Attributes.Abstractions.UserDefinedConstraints.SelectValuesConstraint.ListOfIntersectingAttributesForAValidationFailure;
using ListOfIntersectingAttributesForAValidationFailureViewModel = BRASATEC.Desktop.Wpf.Data.Conjoint.Attributes.ViewModels.ConstraintsAndPriors.UserDefinedConstraints.SelectValuesConstraint.ListOfIntersectingAttributesForAValidationFailureViewModel;
using BRASATEC.WPFWindows.ViewModels.Simulation.Conjoint.XlsxSimulationResults;
using BRASATEC.Windows.Simulation.Conjoint.Export;
using BRASATEC.Files.Writers.Conjoint.Eci;
using BRASATEC.Windows.Simulation.Conjoint.Mmnl;
using System.IO.Compression;
using System.Diagnostics.Eventing.Reader;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ProjectViewModel : BindableBase, IEditableTextLabelValidationInfoProvider
    {
        private void ExcelReport(ScenarioViewModel.SimulationRunInfo simulationRunInfo)
        {
            UIServices.SetBusyState();
            var UI = simulationRunInfo.UserInteraction;
            try
            {
                // Keyed by scenario label, so only scenarios with results can appear in the
                // report. ToDictionary throws on two scenarios sharing a label; the catch below
                // would then show that as an export error. Each entry carries the result, the
                // workbook of result sheets and a converted scenario, which the later copy and
                // summary steps read.
                var includedScenarios = Scenarios.Where(s => s.HasResults).ToDictionary(
                    k => k.Label,
                    v => new ExcelReportSettingsViewItem
                    {
                        IsDirty = v.DirtySinceSimulation,
                        Result = v.SimulationResult,
                        Scenario = v.ToScenario(AttributeInfo, false),
                        Workbook = v.ResultsWorkbook
                    });

                // With no scenario holding results, the dialog would offer nothing to report, so
                // the method warns and stops before anything is shown or created.
                if (!includedScenarios.Any())
                {
                    UI.Present("An Excel report requires simulation results for scenarios.  Before creating the report, please run the scenarios which will be included in the report.", "Excel Report", UserInteractionOption.Ok, UserInteractionIcon.Warning, simulationRunInfo.ParentWindow);
                    return;
                }

                // Seeds the remembered selection for every scenario, even those without results.
                // The default is checked. Labels the user has already set keep their earlier
                // value, so choices persist between reports.
                foreach (var s in Scenarios.Select(s => s.Label))
                {
                    if (!_selectedScenarios.ContainsKey(s))
                    {
                        _selectedScenarios[s] = true;
                    }
                }
                // The dialog gets both the remembered check states and the scenarios that actually
                // have results. It supplies the checked list, base case flag and IncludeSummary
                // option that drive the rest of the method.
                var viewmodel = new ExcelReportSettingsViewModel(_selectedScenarios, includedScenarios);

                WindowViewLoadService.ShowWindow(
                    viewmodel,
                    true,
                    simulationRunInfo.ParentWindow,
                    Project.AdditionalSettings,
                    new string[] { SelectedExerciseLabel, SelectedUtilityRun }
                );
                // A cancelled or failed dialog ends the export before any workbook or file is
                // made, and the remembered selections stay as they were.
                if (!viewmodel.Success)
                {
                    return;
                }
                // The dialog's answer replaces the remembered states only for labels already known
                // to _selectedScenarios. Since every scenario label was seeded above, each
                // scenario the dialog returns is normally stored.
                var selectedScenarios = viewmodel.SelectedScenarios.ToDictionary(k => k.Label, v => v.IsChecked);
                foreach (var k in selectedScenarios.Keys)
                {
                    if (_selectedScenarios.ContainsKey(k))
                    {
                        _selectedScenarios[k] = selectedScenarios[k];
                    }
                }

                // The culture is set from the application settings, which affects how the library
                // treats culture-dependent values in the workbook.
                var wb = new ExcelAbstractions.Workbook {Culture = GlobalApplicationProperties.AppSettings.CurrentCulture};
                // One label manager is shared across all copied sheets so that names from
                // different scenarios cannot collide inside the one workbook.
                var labelmanager = new UniqueLabelManager(false, false);

                foreach (var scenario in selectedScenarios.Keys)
                {
                    if (selectedScenarios[scenario])
                    {
                        foreach (var sheet in includedScenarios[scenario].Workbook.Worksheets)
                        {
                            // Sheet names combine scenario and sheet. For example, scenario "Base"
                            // with sheet "Shares" gives "Base | Shares". Uniqueify is asked for a
                            // version not yet added to the manager, and Add then records it so
                            // later sheets avoid it.
                            var newlabel = scenario + " | " + sheet.Name;
                            var unique = labelmanager.Uniqueify(newlabel);
                            // Keeps every sheet name at 30 characters or fewer, within Excel's
                            // sheet name limit. The loop drops one character from the end of the
                            // base label and asks for a unique name again, because a suffix added
                            // by Uniqueify can push the name back over the limit.
                            while (unique.Length > 30)
                            {
                                newlabel = newlabel.Substring(0, newlabel.Length - 1);
                                unique = labelmanager.Uniqueify(newlabel);
                            }
                            labelmanager.Add(unique);
                            var newWS = wb.Worksheets.Add(unique);
                            // Copies value and formatting cell by cell, for only the cells the
                            // source row enumerates, then copies each row's height. Indices are
                            // reused, so each cell lands at the same position as in the source
                            // sheet.
                            foreach (var row in sheet.Rows)
                            {
                                foreach (var cell in row.Cells)
                                {
                                    newWS.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Value = cell.Value;
                                    newWS.Rows[cell.RowIndex].Cells[cell.ColumnIndex].CellFormat.SetFormatting(cell.CellFormat);
                                }
                                newWS.Rows[row.Index].Height = row.Height;
                            }
                            // Column widths and merged regions are stored apart from cell
                            // contents, so they must be copied separately for the new sheet to
                            // look like the source.
                            foreach (var col in sheet.Columns)
                            {
                                newWS.Columns[col.Index].Width = col.Width;
                            }
                            foreach (var range in sheet.MergedCellsRegions)
                            {
                                newWS.MergedCellsRegions.Add(range.FirstRow, range.FirstColumn, range.LastRow, range.LastColumn);
                            }
                        }
                    }
                }
                // The summary is written through a ReportGridWorkbook that wraps the same
                // workbook. Its "Summary" tab is added after all copied sheets and is moved to the
                // front at the end.
                if (viewmodel.IncludeSummary)
                {
                    var vm = new ReportGridWorkbook(wb);
                    vm.AddTab("Summary");
                    vm.Write("Simulation Summary Report");
                    // A base case comparison is requested when any scenario in the dialog is
                    // flagged as base case.
                    var any = viewmodel.SelectedScenarios.Any(x => x.IsBaseCase);

                    // The count covers every scenario with results of type "Simulation", selected
                    // or not. With fewer than two, a comparison has nothing to compare, so the
                    // per-scenario summary below is written instead, headed by a dark red notice.
                    if (any && includedScenarios.Where(x => x.Value.Result.ResultType == "Simulation").Count() < 2)
                    {
                        any = false;
                        vm.LineFeed();
                        vm.Write("A base case comparison report could not be created, as at least two standard simulations are required.", color: Colors.DarkRed.ToDrawingColor());
                    }
                    vm.LineFeed(2);

                    if (any)
                    {
                        // Two-part key: scenario label first, product label second, mapping to
                        // that product's raw share in the "Total@INTERNAL" segment. The tables
                        // below walk these keys to lay out scenarios across and products down.
                        var results = new MultiKeyDictionary<string, double>(2);
                        var notMciModel = true;
                        // First takes the earliest scenario flagged as base case, so if several
                        // are flagged, only that one is used. Its shares are stored before any
                        // other scenario's.
                        var basecaselabel = viewmodel.SelectedScenarios.Where(x => x.IsBaseCase).Select(x => x.Label).First();

                        var bcresult = includedScenarios[basecaselabel].Result;
                        var bcscen = includedScenarios[basecaselabel].Scenario;

                        // Product labels and objective values are paired by position: label i gets
                        // share i. The loop runs over the objective array, so it relies on the
                        // labels being at least as many.
                        var productlabels = bcresult.MainReportLabels.AsArray();
                        var simobjs = bcresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.RawShare);
                        for (int i = 0; i < simobjs.Length; i++)
                        {
                            results[basecaselabel, productlabels[i]] = simobjs[i];
                        }
                        // Only the base case's simulation method decides the number style for both
                        // tables. MCI results use the default cell style, and every other method
                        // shows percentages.
                        notMciModel = bcscen.Settings.SimulationMethod != SimulationMethod.MCI;
                        // Adds the raw shares of every other selected "Simulation" scenario.
                        // Sensitivity, search and WTP results are left out of the comparison, as
                        // are unchecked scenarios.
                        foreach (var scen in includedScenarios.Where(x => x.Value.Result.ResultType == "Simulation" && x.Key != basecaselabel))
                        {
                            var key = scen.Key;
                            if (selectedScenarios.ContainsKey(key) && selectedScenarios[key])
                            {
                                var settings = scen.Value;
                                var result = settings.Result;
                                productlabels = result.MainReportLabels.AsArray();
                                simobjs = result.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.RawShare);
                                for (int i = 0; i < simobjs.Length; i++)
                                {
                                    results[key, productlabels[i]] = simobjs[i];
                                }
                            }
                        }

                        // Distinct scenario labels become the columns and distinct product labels
                        // the rows. A product found in only some scenarios still gets a row, with
                        // gaps where it is absent.
                        var rowlabels = results.Keys.Select(k => k[0]).Distinct().ToArray();
                        var productlabelsall = results.Keys.Select(k => k[1]).Distinct().ToArray();

                        ReportGridContentType SimulatorGridCellStyle = default(ReportGridContentType);
                        if (notMciModel)
                        {
                            SimulatorGridCellStyle = ReportGridContentType.Percentage;
                        }


                        // The header skips one column so "Base Case" sits above the scenario
                        // columns. The next row starts with "Label", followed by each scenario
                        // name in italics, with the base case in dark blue.
                        vm.NextColumn();
                        vm.Write("Base Case", headerAlignStyle: ReportGridCellStyles.BoldText);
                        vm.LineFeed();
                        vm.Write("Label", alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                        foreach (var l in rowlabels)
                        {
                            var color = l == basecaselabel ? Colors.DarkBlue : Colors.Black;
                            vm.Write(l, alignStyle: ReportGridCellStyles.Default | ReportGridCellStyles.HeaderAlignRight, fontStyle: ReportGridFontStyles.Italic, fontColor: color.ToDrawingColor());
                        }
                        vm.LineFeed();
                        // One row per product: its label, then one cell per scenario column.
                        // NextColumn leaves a blank cell where a scenario lacks that product,
                        // keeping later values under the right scenario.
                        foreach (var p in productlabelsall)
                        {
                            vm.Write(p);

                            foreach (var l in rowlabels)
                            {
                                var color = l == basecaselabel ? Colors.DarkBlue : Colors.Black;
                                if (results.ContainsKey(new[] { l, p }))
                                {
                                    vm.Write(results[l, p], SimulatorGridCellStyle, headerAlignStyle: ReportGridCellStyles.BoldText, fontColor: color.ToDrawingColor());
                                }
                                else
                                {
                                    vm.NextColumn();
                                }
                            }
                            vm.LineFeed();
                        }

                        vm.LineFeed(2);
                        // The second table has the same layout but shows each scenario's share
                        // minus the base case share for the same product.
                        vm.Write("Change vs. Base Case Report", headerAlignStyle: ReportGridCellStyles.BoldText);
                        vm.LineFeed(2);
                        vm.NextColumn();
                        vm.Write("Base Case", headerAlignStyle: ReportGridCellStyles.BoldText);
                        vm.LineFeed();
                        vm.Write("Label", alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                        foreach (var l in rowlabels)
                        {
                            var color = l == basecaselabel ? Colors.DarkBlue : Colors.Black;
                            vm.Write(l, alignStyle: ReportGridCellStyles.Default | ReportGridCellStyles.HeaderAlignRight, fontStyle: ReportGridFontStyles.Italic, fontColor: color.ToDrawingColor());
                        }
                        vm.LineFeed();
                        foreach (var p in productlabelsall)
                        {
                            vm.Write(p);

                            foreach (var l in rowlabels)
                            {
                                var color = l == basecaselabel ? Colors.DarkBlue : Colors.Black;
                                if (results.ContainsKey(new[] { l, p }))
                                {
                                    // A product missing from the base case is compared against
                                    // zero. For example, a share of 0.12 in an added product shows
                                    // a change of 0.12, while base 0.25 against 0.30 shows 0.05.
                                    var bclab = 0d;
                                    if (results.ContainsKey(new[] { basecaselabel, p }))
                                    {
                                        bclab = results[basecaselabel, p];
                                    }
                                    var val = results[l, p] - bclab;
                                    vm.Write(val, SimulatorGridCellStyle, headerAlignStyle: ReportGridCellStyles.BoldText, fontColor: color.ToDrawingColor());
                                }
                                else
                                {
                                    vm.NextColumn();
                                }
                            }
                            vm.LineFeed();
                        }

                        vm.LineFeed(2);
                    }
                    else
                    {
                        // Without a comparison, each checked scenario gets its own section, with
                        // content chosen by its ResultType: simulation, sensitivity, search or
                        // WTP.
                        foreach (var scen in selectedScenarios.Keys)
                        {
                            if (selectedScenarios[scen])
                            {
                                var result = includedScenarios[scen].Result;
                                var scenario = includedScenarios[scen].Scenario;
                                if (includedScenarios[scen].Result.ResultType == "Simulation")
                                {
                                    vm.Write("Summary for " + scen);
                                    vm.LineFeed();
                                    // Warnings are written in dark red above the table, one line
                                    // each, followed by a blank line.
                                    if (result.Warnings != null && result.Warnings.Any())
                                    {
                                        foreach (var warning in result.Warnings)
                                        {
                                            vm.Write(warning, color: Colors.DarkRed.ToDrawingColor());
                                            vm.LineFeed();
                                        }
                                        vm.LineFeed();
                                    }
                                    vm.Write("Label");
                                    vm.Write(scenario.Settings.SimulationMethod.ToReportTitle(), alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                    vm.LineFeed();
                                    {
                                        // Lists each product with its raw share in the
                                        // "Total@INTERNAL" segment. The cell style comes from the
                                        // objective and simulation method, so the format matches
                                        // what the scenario's own results use.
                                        var productlabels = result.MainReportLabels.ToArray();
                                        var simobjs = result.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.RawShare);
                                        for (int i = 0; i < productlabels.Count(); i++)
                                        {
                                            vm.Write(productlabels[i], headerAlignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                            vm.Write(simobjs[i], ObjectiveFunction.RawShare.ToCellStyle(scenario.Settings.SimulationMethod), headerAlignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                            vm.LineFeed();
                                        }
                                        vm.LineFeed(2);
                                    }
                                }
                                else if (includedScenarios[scen].Result.ResultType == "Sensitivity")
                                {
                                    vm.Write("Summary for " + scen);
                                    vm.LineFeed();
                                    // Exhaustive sensitivity runs get only a notice. Every other
                                    // sensitivity method is summarised per varied attribute below.
                                    if (scenario.Settings.SearchSettings.SensitivityMethod == SensitivityMethod.Exhaustive)
                                    {
                                        vm.Write("No summary is available for exhaustive sensitivity results");
                                        vm.LineFeed();
                                    }
                                    else
                                    {
                                        // Flattens the sensitivity results into one item per run
                                        // and varied option. Each item records the run ID, product
                                        // index, attribute index and tested value, and whether
                                        // that product was prohibited in the run. The grouping and
                                        // table rows below are built from this list.
                                        var runs = new List<ScenarioViewModel.SensitivityRunItem>();
                                        for (int i = 0; i < result.SensitivityResultCount; i++)
                                        {
                                            var runinfo = result.GetSensitivityRunInfo(i);
                                            foreach (var ov in runinfo.OptionVariableValues)
                                            {
                                                var item = new ScenarioViewModel.SensitivityRunItem
                                                {
                                                    RunID = runinfo.ID,
                                                    Product = ov.Option,
                                                    Attribute = ov.Variable,
                                                    Value = ov.Value,
                                                    IsProhibited = runinfo.ProhibitedConcepts != null && runinfo.ProhibitedConcepts.Contains(ov.Option)
                                                };
                                                runs.Add(item);
                                            }
                                        }
                                        // Product labels are indexed by the integer product values
                                        // held in the run items. Netted share labels name the
                                        // groups of products whose combined share is also
                                        // reported.
                                        var productlabels = result.OptionLabels.AsArray();
                                        var nettedsharelabels = result.NettedShareLabels.AsArray();

                                        if (result.Warnings != null && result.Warnings.Any())
                                        {
                                            foreach (var warning in result.Warnings)
                                            {
                                                vm.Write(warning, color: Colors.DarkRed.ToDrawingColor());
                                                vm.LineFeed();
                                            }
                                            vm.LineFeed();
                                        }
                                        // One block per varied attribute, ordered by attribute
                                        // index. prods and attvalues hold the sorted distinct
                                        // products and the sorted distinct values tested for it.
                                        foreach (var att in runs.GroupBy(x => x.Attribute).OrderBy(g => g.Key))
                                        {
                                            var attributeInt = att.Key;
                                            var prods = att.Select(x => x.Product).Distinct().OrderBy(p => p).ToArray();
                                            var attvalues = att.Select(x => x.Value).Distinct().OrderBy(v => v).ToArray();

                                            // A net is reported for this attribute only when at
                                            // least one of its products was varied here. Only
                                            // those varied member products are stored, and they
                                            // select the runs for the net's row.
                                            var dicNetsToReport = new Dictionary<string, int[]>();
                                            foreach (var net in nettedsharelabels)
                                            {
                                                var prodlabels = scenario.Settings.NettedShareVariables[net];
                                                var netprods = productlabels.IndicesOf(l => prodlabels.Contains(l)).ToArray();
                                                if (netprods.Any(x => prods.Contains(x)))
                                                {
                                                    dicNetsToReport[net] = netprods.Where(x => prods.Contains(x)).ToArray();
                                                }
                                            }
                                            // Each product's sorted values, and each net's sorted
                                            // values with one run per value, are compared with the
                                            // full value list. Only when every comparison passes
                                            // are all rows written under one shared header.
                                            // Otherwise each product and net gets its own header.
                                            var isnumeric = true;
                                            foreach (var prod in prods)
                                            {
                                                var sorted = att.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                                                isnumeric &= sorted.Select(x => x.Value).CompareTo(attvalues);
                                            }
                                            foreach (var net in dicNetsToReport.Keys)
                                            {
                                                var sorted = att.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();
                                                isnumeric &= sorted.Select(x => x.Value).CompareTo(attvalues);
                                            }
                                            // A full table is written for each reported objective.
                                            // The objective's title is appended to the heading
                                            // only when there are several, so the blocks can be
                                            // told apart.
                                            foreach (var objective in result.ReportObjectives)
                                            {
                                                var cellstyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);
                                                var attlabel = $"Results for {AttributeInfo[attributeInt].Label}";
                                                if (result.ReportObjectives.Count() > 1)
                                                {
                                                    attlabel += $" [{objective.ToReportTitle(scenario.Settings.SimulationMethod)}]";
                                                }
                                                vm.Write(attlabel);
                                                vm.LineFeed();
                                                if (isnumeric)
                                                {

                                                    vm.Write("Label", alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                                    // Every header value is printed with the same number
                                                    // of decimals: the largest GetPrecision among the
                                                    // tested values. A fresh label manager per header
                                                    // row keeps repeated text apart, and the trailing
                                                    // space added before Uniqueify is trimmed off
                                                    // afterwards.
                                                    var defaultprec = attvalues.Select(v => v.GetPrecision()).Max();
                                                    var att_ulm = new UniqueLabelManager(false, false);
                                                    foreach (var val in attvalues)
                                                    {
                                                        vm.Write(att_ulm.Uniqueify($"{val.ToString($"F{defaultprec}")} ", true).Trim(), headerAlignStyle: ReportGridCellStyles.BoldText);
                                                    }
                                                    vm.LineFeed();
                                                    //Total first
                                                    {
                                                        // Product rows come first and nets last. Values in
                                                        // each row are in ascending order to line up with
                                                        // the shared header.
                                                        foreach (var prod in prods)
                                                        {
                                                            var productlabel = productlabels[prod];
                                                            vm.Write(productlabel, headerAlignStyle: ReportGridCellStyles.BoldText);

                                                            foreach (var run in att.Where(x => x.Product == prod).OrderBy(x => x.Value))
                                                            {
                                                                // Results are looked up by segment, run ID and
                                                                // product label. The stored entry is a dictionary of
                                                                // objective values, and the Value of the current
                                                                // objective is written.
                                                                vm.Write(((Dictionary<ObjectiveFunction, ValueErrorPair>)result.Results["Total@INTERNAL", run.RunID, productlabels[prod]])[objective].Value, cellstyle, headerAlignStyle: ReportGridCellStyles.BoldText);
                                                            }
                                                            vm.LineFeed();
                                                        }
                                                        //Nets last
                                                        foreach (var net in dicNetsToReport.Keys)
                                                        {
                                                            vm.Write(net);
                                                            foreach (var run in att.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value))
                                                            {
                                                                vm.Write(((Dictionary<ObjectiveFunction, ValueErrorPair>)result.Results["Total@INTERNAL", run.RunID, net])[objective].Value, cellstyle, headerAlignStyle: ReportGridCellStyles.BoldText);
                                                            }
                                                            vm.LineFeed();
                                                        }
                                                    }
                                                    vm.LineFeed(2);

                                                }
                                                else
                                                {
                                                    // When the value lists differ, each product gets its
                                                    // own "Label" header built from only its own tested
                                                    // values, then one row of results. Decimals and
                                                    // label uniqueness are handled as in the shared
                                                    // header.
                                                    foreach (var prod in prods)
                                                    {
                                                        var sorted = att.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                                                        vm.Write("Label", alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                                        var defaultprec = sorted.Select(v => v.Value).Select(v => v.GetPrecision()).Max();
                                                        var att_ulm = new UniqueLabelManager(false, false);
                                                        foreach (var val in sorted.Select(x => x.Value))
                                                        {
                                                            vm.Write(att_ulm.Uniqueify($"{val.ToString($"F{defaultprec}")} ", true).Trim(), headerAlignStyle: ReportGridCellStyles.BoldText);
                                                        }
                                                        vm.LineFeed();
                                                        vm.Write(productlabels[prod]);

                                                        foreach (var val in sorted)
                                                        {
                                                            vm.Write(((Dictionary<ObjectiveFunction, ValueErrorPair>)result.Results["Total@INTERNAL", val.RunID, productlabels[prod]])[objective].Value, cellstyle, headerAlignStyle: ReportGridCellStyles.BoldText);
                                                        }
                                                        vm.LineFeed(2);
                                                    }
                                                    // Nets follow the same per-item layout, keeping the
                                                    // first run for each value among the net's varied
                                                    // products. The net's name is written in italics.
                                                    foreach (var net in dicNetsToReport.Keys)
                                                    {
                                                        var sorted = att.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();

                                                        vm.Write("Label", alignStyle: ReportGridCellStyles.BoldText | ReportGridCellStyles.HeaderAlignRight);
                                                        var defaultprec = sorted.Select(v => v.Value).Select(v => v.GetPrecision()).Max();
                                                        var att_ulm = new UniqueLabelManager(false, false);
                                                        foreach (var val in sorted.Select(x => x.Value))
                                                        {
                                                            vm.Write(att_ulm.Uniqueify($"{val.ToString($"F{defaultprec}")} ", true).Trim(), headerAlignStyle: ReportGridCellStyles.BoldText);
                                                        }
                                                        vm.LineFeed();
                                                        vm.Write(net, fontStyle: ReportGridFontStyles.Italic);
                                                        foreach (var val in sorted)
                                                        {
                                                            vm.Write(((Dictionary<ObjectiveFunction, ValueErrorPair>)result.Results["Total@INTERNAL", val.RunID, net])[objective].Value, cellstyle, headerAlignStyle: ReportGridCellStyles.BoldText);
                                                        }
                                                        vm.LineFeed(2);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (includedScenarios[scen].Result.ResultType == "Search")
                                {
                                    // Search and WTP results get only a notice pointing the reader
                                    // to the scenario's own results tab.
                                    vm.Write("Summary for " + scen);
                                    vm.LineFeed();
                                    vm.Write("No summary is available for product optimization searches. Please see the scenario's results tab.");
                                    vm.LineFeed();
                                }
                                else if (includedScenarios[scen].Result.ResultType == "WTP")
                                {
                                    vm.Write("Summary for " + scen);
                                    vm.LineFeed();
                                    vm.Write("No summary is available for willingness to pay estimations. Please see the scenario's results tab.");
                                    vm.LineFeed();
                                }
                            }
                        }
                    }
                    // FinishedWriting closes the writer's output. The Summary sheet, added last,
                    // is then moved to index 0 and made the selected sheet, so the file opens on
                    // it.
                    vm.FinishedWriting();
                    vm.CurrentSheet.MoveToIndex(0);
                    wb.WindowOptions.SelectedWorksheet = vm.CurrentSheet;
                }
                // The file name defaults to .xlsx. The filter order puts the 2007 format first and
                // the 97-2003 format second.
                var dialog = new SaveFileDialog
                {
                    Title = "Save Excel Report",
                    DefaultExt = ".xlsx",
                    Filter = "Excel 2007 Workbook (*.xlsx)|*.xlsx|Excel 97-2003 Workbook (*.xls)|*.xls",
                    FileName = "Simulation Report.xlsx"
                };

                if ((bool)dialog.ShowDialog())
                {
                    var filename = dialog.FileName;
                    // The format follows the chosen extension. "Report.xls" ends with "xls" and is
                    // saved in the 97-2003 format, while "Report.xlsx" ends with "xlsx" and gets
                    // the 2007 format.
                    if (filename.EndsWith("xls"))
                    {
                        wb.SetCurrentFormat(ExcelAbstractions.WorkbookFormat.Excel97To2003);
                    }
                    else
                    {
                        wb.SetCurrentFormat(ExcelAbstractions.WorkbookFormat.Excel2007);
                    }

                    wb.Save(filename);
                    // After a successful save the user may open the file. Process.Start with a
                    // file path opens it in whatever program the system associates with that
                    // extension.
                    if (UI.Present("The file saved successfully.  Would you like to open it?", "Export successful", UserInteractionOption.YesNo, UserInteractionIcon.Information) == UserInteractionResult.Yes)
                    {
                        Process.Start(filename);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures from building, copying, summarising or saving all end here. Only the
                // exception message is shown, and the method returns without a file being opened.
                UI.Present($"An error occurred during the export: {ex.Message}", "Export failed", UserInteractionOption.Ok, UserInteractionIcon.Error);
            }
        }
    }
}
