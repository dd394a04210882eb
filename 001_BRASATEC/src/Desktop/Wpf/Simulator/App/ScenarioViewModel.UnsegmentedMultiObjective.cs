/*
 * Builds a two-tab report for an unsegmented conjoint simulation that scores several objective
 * functions side by side. The summary tab writes any warnings, the sample size rows, a value table
 * and a standard error table with one column per objective, and then the product specifications;
 * for solver results the solved cell is highlighted. The details tab repeats, for each objective,
 * a five-column table of value, standard error and confidence bounds, and adds netted-share tables
 * when they are configured. Every figure is read from the shared SimulationResult under the
 * "Total@INTERNAL" segment key. Cells are placed purely by the order of Write, NextColumn and
 * LineFeed calls, so the number of writes in each row has to match its header row.
 */
using System;
using System.Linq;
using System.Windows.Media;

using BRASATEC.Analysis.Mathematics;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;

using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Desktop.Wpf.Extensions;


using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using Prism.Mvvm;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Writes into the report passed in and returns nothing. The objectives array sets both the
        /// column count of the summary tables and the number of per-objective blocks on the details
        /// tab, so an empty array leaves those tables with only label columns and produces no
        /// detail blocks.
        /// </summary>
        private void UnsegmentedSummaryMultiObjectiveTab(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType, ObjectiveFunction[] objectives)
        {
            // The row order of every metric table comes from this array, and the details tab
            // indexes res[i] by the same positions, so this order must match the order in which
            // GetSimulationResultsBySegment returns results.
            var mainLabels = SimulationResult.MainReportLabels.AsArray();

            // The confidence level is read from the project settings, defaults to 0.95 when unset,
            // and is converted to percentage form; this one value drives both the column labels
            // and every interval computed below.
            var ci = _project.AdditionalSettings.GetValueAsType<double>("ConfidenceInterval", 0.95).ToConfidenceIntervalPercentage();

            var intervalLowerLabel = ci.GetLowerCILabel();
            var intervalUpperLabel = ci.GetUpperCILabel();

            report.AddTab("Results Summary");

            // Warnings may be null or empty, and then nothing is written. Duplicates are collapsed
            // with Distinct, so a message repeated three times prints once, in dark red on its own
            // row, followed by one blank row.
            if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
            {
                foreach (var wrn in SimulationResult.Warnings.Distinct())
                {
                    report.Write(wrn, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.None, foreColor: Colors.DarkRed.ToDrawingColor());
                    report.LineFeed();
                }
                report.LineFeed();
            }

            report.Write("Simulation Results", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.None, fontSize: 24, fontStyles: ReportGridFontStyles.Bold);

            // Sample size rows appear only for individual utilities. The weighted total and effective
            // sample size are added only when respondent weights are in use.
            if (utilityType == UtilityType.Individual)
            {
                report.LineFeed();
                report.Write("Respondent Count", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                // The counts, weights and effective sample size are all read under the
                // "Total@INTERNAL" key, which this method treats as the unsegmented total
                // throughout.
                report.Write(SimulationResult.SegmentCounts["Total@INTERNAL"], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                if (SimulationResult.UsingRespondentWeights)
                {
                    report.LineFeed();
                    report.Write("Weighted Respondent Total", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                    report.Write(SimulationResult.SegmentWeights["Total@INTERNAL"], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                    report.LineFeed();
                    report.Write("Effective Sample Size", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                    report.Write(SimulationResult.SegmentESS["Total@INTERNAL"], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                }
            }


            report.LineFeed(2); // give us some more spacing between sections
            // Skipping the first column leaves the label column empty, so the "Metric" heading
            // sits over the objective columns; the merge width is objectives.Count(), so the
            // heading spans exactly those columns.
            report.NextColumn();
            report.Write("Metric", ReportGridContentType.FormattedText, null, ReportGridAlignment.Center, ReportGridCellStyles.None, fontStyles: ReportGridFontStyles.Bold);
            report.MergeCells(report.Row, 1, 1, objectives.Count());
            report.LineFeed();
            report.Write("Label", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);

            foreach (var obj in objectives)
                report.Write(obj.ToReportTitle(scenario.Settings.SimulationMethod, true), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();

            for (var i = 0; i < mainLabels.Length; i++)
            {
                report.Write(mainLabels[i], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);

                // An objective without a result for this label gets "N/A" rather than no cell,
                // which keeps each row at one label plus one cell per objective; with three
                // objectives, every row has four cells.
                foreach (var obj in objectives)
                    if (SimulationResult.ContainsResult(obj, "Total@INTERNAL", mainLabels[i]))
                        report.Write(SimulationResult.Results["Total@INTERNAL", mainLabels[i]][obj].Value, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                    else
                        report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                report.LineFeed();
            }

            report.LineFeed(2); // give us some more spacing between sections
            report.NextColumn();
            // Same layout as the metric table above, but each cell reads the Error of the result
            // instead of its Value.
            report.Write("Standard Errors", ReportGridContentType.FormattedText, null, ReportGridAlignment.Center, ReportGridCellStyles.None, fontStyles: ReportGridFontStyles.Bold);
            report.MergeCells(report.Row, 1, 1, objectives.Count());
            report.LineFeed();
            report.Write("Label", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);

            foreach (var obj in objectives)
                report.Write(obj.ToReportTitle(scenario.Settings.SimulationMethod, true), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();

            for (var i = 0; i < mainLabels.Length; i++)
            {
                report.Write(mainLabels[i], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);

                // The same ContainsResult check as in the value table keeps the error columns
                // aligned with the objective headers.
                foreach (var obj in objectives)
                    if (SimulationResult.ContainsResult(obj, "Total@INTERNAL", mainLabels[i]))
                        report.Write(SimulationResult.Results["Total@INTERNAL", mainLabels[i]][obj].Error, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                    else
                        report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                report.LineFeed();
            }

            report.LineFeed(2); // give us some more spacing between sections

            report.Write("Product Specifications", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, fontStyles: ReportGridFontStyles.Bold);

            report.LineFeed();
            report.Write("Label", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
            // There is one header column per attribute in attinfo order, and the option rows below
            // index option[attIndex] with the same positions, so the header and the cells line up.
            for (var attIndex = 0; attIndex < attinfo.Count; attIndex++)
                report.Write(attinfo[attIndex].Label, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed();

            // Only the result types "Simulation" and "Solver" write option rows; for any other
            // value the specification table keeps only its header row.
            if (SimulationResult.ResultType == "Simulation")
            {
                foreach (var option in scenario.Options)
                {
                    report.Write(option.Label, ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                    for (var attIndex = 0; attIndex < attinfo.Count; attIndex++)
                        report.Write(option[attIndex], ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.None);
                    report.LineFeed();
                }
            }
            else if (SimulationResult.ResultType == "Solver")
            {
                // Item2 of each pair is compared to attribute indices below, so this builds the
                // set of attributes whose solved value was interpolated; FormatLevelValue receives
                // a flag saying whether the solver attribute is in that set.
                var interpolatedValues = SimulationResult.OptionVariablesWithInterpolatedValues.Select(x => x.Item2).Distinct().ToList();
                // A fixed, fully opaque color used only to mark the single solver-chosen cell.
                var c = Color.FromArgb(255, 79, 129, 189);

                for (var prdIndex = 0; prdIndex < scenario.Options.Count(); prdIndex++)
                {
                    var option = scenario.Options[prdIndex];
                    report.Write(option.Label, ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                    for (var attIndex = 0; attIndex < attinfo.Count; attIndex++)
                        if (prdIndex == SimulationResult.SolverProduct && attIndex == SimulationResult.SolverAttribute)
                            report.Write(FormatLevelValue(attinfo, attIndex, SimulationResult.SolverValue, interpolatedValues.Contains(attIndex)), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.None, fontStyles: ReportGridFontStyles.Bold, foreColor: c.ToDrawingColor());
                        else
                            report.Write(option[attIndex], ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.None);
                    report.LineFeed();
                }
            }

            // The second tab holds one block per objective, written in the order of the objectives
            // array.
            report.AddTab("Details by Metric");

            {
                foreach (var obj in objectives)
                {
                    // The cell style is taken once per objective and reused for the value, the
                    // error and both bounds, so all four cells are formatted the same way.
                    var objType = obj.ToCellStyle(scenario.Settings.SimulationMethod);
                    var res = SimulationResult.GetSimulationResultsBySegment("Total@INTERNAL", obj);
                    // The objective's own bounds are passed to the interval function as limits for
                    // the computed lower and upper values.
                    var (lowerBound, upperBound) = obj.GetConfidenceIntervalBounds(scenario.Settings.SimulationMethod);

                    report.Write(obj.ToReportTitle(scenario.Settings.SimulationMethod, true), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    // Four empty bordered cells follow the title, so the underline runs across all
                    // five columns of the table below: label, value, error, lower bound and upper
                    // bound.
                    for (var c = 0; c < 4; c++)
                        report.Write(string.Empty, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Normal);
                    report.LineFeed(2);

                    report.Write("Label", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(obj.ToReportTitle(scenario.Settings.SimulationMethod, true), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    report.Write("Std Error", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(intervalLowerLabel, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(intervalUpperLabel, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed();

                    for (var i = 0; i < mainLabels.Length; i++)
                    {
                        // Revenue, cost and profit objectives skip the row whose label equals
                        // SimulationResult.NoneLabel; every other objective writes all main
                        // labels. The index i still advances, so res[i] stays aligned with
                        // mainLabels[i] even when a row is skipped.
                        if (!obj.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit) || mainLabels[i] != SimulationResult.NoneLabel)
                        {
                            report.Write(mainLabels[i], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                            report.Write(res[i].Value, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                            // Error and interval cells are filled only when there is more than one
                            // respondent and the error is not exactly double.Epsilon; otherwise
                            // three "N/A" cells keep the row five cells wide. For example, a
                            // single-respondent run shows the value followed by "N/A" three times.
                            if ((SimulationResult.SegmentCounts["Total@INTERNAL"] > 1) && (res[i].Error != double.Epsilon))
                            {
                                report.Write(res[i].Error, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                                // The interval is computed from the value, its standard error, the
                                // total effective sample size, the confidence level read above,
                                // the Z critical-value table and the objective's bounds.
                                var ci2 = Analysis.Mathematics.Statistics.ConfidenceIntervalFunctions.FromStandardError(res[i].Value, res[i].Error, SimulationResult.SegmentESS["Total@INTERNAL"], ci, Analysis.Mathematics.CriticalValueTable.Z, lowerBound, upperBound);
                                report.Write(ci2.LowerBound, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                report.Write(ci2.UpperBound, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                            }
                            else
                            {
                                report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                            }
                            report.LineFeed();
                        }
                    }
                    // Two blank rows separate the main table from the netted-share tables of the
                    // same objective, or from the next objective's block.
                    report.LineFeed(2);

                    // Netted shares are reported only when at least one netted variable set is
                    // configured and the method is neither PurchaseLikelihood nor TotalUtility.
                    if (scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                    {
                        foreach (var label in SimulationResult.NettedShareLabels)
                        {
                            // Each netted label is looked up in the settings, so every label in
                            // NettedShareVariables has to exist there as a key; r is then indexed
                            // in parallel with nettedVariables, so a set of three variables gives
                            // rows r[0] to r[2].
                            var nettedVariables = scenario.Settings.NettedShareVariables[label];
                            var r = SimulationResult.GetSimulationResultsBySegment("Total@INTERNAL", obj, nettedVariables);

                            report.Write("Netted Share: " + label, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            // As in the main table, four blank bordered cells extend the heading's
                            // underline across the five columns.
                            for (var c = 0; c < 4; c++)
                                report.Write(string.Empty, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Normal);
                            report.LineFeed();

                            report.Write("Label", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(obj.ToReportTitle(scenario.Settings.SimulationMethod, true), ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            report.Write("Std Error", ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(intervalLowerLabel, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(intervalUpperLabel, ReportGridContentType.FormattedText, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, fontStyles: ReportGridFontStyles.Bold);
                            report.LineFeed();

                            for (var i = 0; i < nettedVariables.Length; i++)
                            {
                                report.Write(nettedVariables[i], ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded);
                                report.Write(r[i].Value, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                // The same rule as in the main table: no interval for a single
                                // respondent or for an error equal to double.Epsilon, and three
                                // "N/A" cells take its place.
                                if ((SimulationResult.SegmentCounts["Total@INTERNAL"] > 1) && (r[i].Error != double.Epsilon))
                                {
                                    report.Write(r[i].Error, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);

                                    // The netted interval uses the total effective sample size and
                                    // the objective's bounds, the same inputs as the unnetted
                                    // rows.
                                    var ci2 = Analysis.Mathematics.Statistics.ConfidenceIntervalFunctions.FromStandardError(r[i].Value, r[i].Error, SimulationResult.SegmentESS["Total@INTERNAL"], ci, Analysis.Mathematics.CriticalValueTable.Z, lowerBound, upperBound);
                                    report.Write(ci2.LowerBound, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                    report.Write(ci2.UpperBound, objType, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                }
                                else
                                {
                                    report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                    report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                    report.Write("N/A", ReportGridContentType.FormattedText, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
                                }
                                report.LineFeed();
                            }
                            // One blank row between netted-share tables, and one more after the
                            // last of them before the next objective's block.
                            report.LineFeed();
                        }
                        report.LineFeed();
                    }
                }
            }
        }
    }
}
