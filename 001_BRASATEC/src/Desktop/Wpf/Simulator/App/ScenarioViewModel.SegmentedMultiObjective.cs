/*
 * Builds a two-tab segmented results report for one or more objectives, reading everything from
 * SimulationResult, the scenario's settings and the project's confidence setting. The first tab
 * lists warnings and segment sizes. It then gives a value table and a standard error table for
 * each objective, with segments as columns, and closes with product specifications whose layout
 * depends on whether the result came from a plain simulation or the solver. The second tab repeats
 * each segment on its own, with a five-column table per objective (value, standard error, lower
 * and upper confidence bounds), followed by any netted share tables. The layout rests only on the
 * order of Write and LineFeed calls, so the number of cells written per row must stay in step with
 * each header.
 */
using System;
using System.Linq;
using Prism.Mvvm;
using BRASATEC.Analysis.Mathematics;
using BRASATEC.Analysis.Mathematics.Abstractions;
using BRASATEC.Analysis.Mathematics.Statistics;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Analysis.Simulation;


namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        #region Reporting Methods 

        /// <summary>
        /// Writes both tabs into the given report in one pass. The segment list, the row labels and
        /// the confidence level are computed once at the top and shared by every table below, so
        /// all tables show the same columns in the same order.
        /// </summary>
        private void SegmentedSummaryMultiObjectiveTab(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, params ObjectiveFunction[] objectives)
        {

            // Row labels for every value table; each one is used with a segment as a key into
            // SimulationResult.Results.
            string[] gl = SimulationResult.MainReportLabels.AsArray();
            string[] segments = SimulationResult.SegmentLabels.ToArray();
            // The "Other@INTERNAL" segment is dropped only when its respondent count is zero. A
            // non-empty "Other@INTERNAL" segment stays as a normal column, and every remaining
            // segment must have an entry in SegmentCounts.
            if (segments.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
            {
                segments = segments.Where(l => l != "Other@INTERNAL").ToArray();
            }

            // The project setting is read as a double, with 0.95 as the fallback value. It is then
            // converted once and reused for the confidence interval headers and bounds on the
            // second tab.
            ConfidenceIntervalPercentage ci = ((double)_project.AdditionalSettings.GetValueAsType("ConfidenceInterval", 0.95)).ToConfidenceIntervalPercentage();

            //*****************************************************
            // Results Summary
            //*****************************************************

            report.AddTab("Results Summary");

            if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
            {
                // Distinct lets a warning that repeats in the list appear only once. Each warning
                // goes in dark red on its own row, and an extra blank row separates the warnings
                // from the title.
                foreach (string warning in SimulationResult.Warnings.Distinct())
                {
                    report.Write(warning, alignment: ReportGridAlignment.Left, foreColor: System.Windows.Media.Colors.DarkRed.ToDrawingColor());
                    report.LineFeed(1);
                }
                report.LineFeed(1);
            }
            report.Write("Simulation Results", alignment: ReportGridAlignment.Left, fontSize: 24, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed(2);

            report.Write("Segment Sizes", alignment: ReportGridAlignment.Left, fontStyles: ReportGridFontStyles.Bold);
            report.LineFeed(1);

            //Write segment labels
            report.NextColumn(1);

            foreach (string seg in segments)
            {
                report.Write(seg.FixSegmentLabel(segments), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
            }

            report.LineFeed(1);
            report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

            foreach (string seg in segments)
            {
                report.Write(SimulationResult.SegmentCounts[seg], alignment: ReportGridAlignment.Right);
            }

            // The weighted total and effective sample size rows appear only when respondent
            // weights are in use. In that case each segment needs entries in both SegmentWeights
            // and SegmentESS.
            if (SimulationResult.UsingRespondentWeights)
            {
                report.LineFeed(1);
                report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                foreach (string seg in segments)
                {
                    report.Write(SimulationResult.SegmentWeights[seg], alignment: ReportGridAlignment.Right);
                }

                report.LineFeed(1);

                report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                foreach (string seg in segments)
                {
                    report.Write(SimulationResult.SegmentESS[seg], alignment: ReportGridAlignment.Right);
                }

            }

            report.LineFeed(3);

            // Each objective gets two tables with identical rows and segment columns: the values
            // first, then their standard errors.
            foreach (ObjectiveFunction objective in objectives)
            {
                string title = objective.ToReportTitle(scenario.Settings.SimulationMethod, pluralshares: true);

                // The "Metric: " prefix is added only when more than one objective is passed, so a
                // single-objective report shows the bare title.
                if (objectives.Count() > 1)
                {
                    title = "Metric: " + title;
                }

                // True for Revenue, Cost and Profit. Those objectives leave out the NoneLabel row
                // in every table built from gl, on both tabs.
                bool useSegments = objective.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit);
                // One number format per objective, applied to values, errors and bounds alike, so
                // all of an objective's cells share the same display style.
                ReportGridContentType cellStyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);

                report.Write(title, alignment: ReportGridAlignment.Left, fontStyles: ReportGridFontStyles.Bold);

                report.LineFeed(1);

                report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);

                foreach (string seg in segments)
                {
                    report.Write(seg.FixSegmentLabel(segments), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                }

                report.LineFeed(1);

                for (int i = 0; i < gl.Length; i++)
                {
                    // For the Revenue, Cost and Profit objectives the NoneLabel row is
                    // skipped, so the value table and the standard error table below must apply
                    // the same rule to keep their rows matched.
                    if (gl[i] == SimulationResult.NoneLabel && useSegments) continue;
                    report.Write(gl[i], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                    foreach (string seg in segments)
                    {
                        // Each cell is Results[segment, row label][objective].Value, so every
                        // segment/label pair used here must exist in Results.
                        report.Write(SimulationResult.Results[seg, gl[i]][objective].Value, cellStyle,
                            alignment: ReportGridAlignment.Right);
                    }

                    report.LineFeed(1);
                }
                report.LineFeed(2);

                report.Write("Standard Errors", alignment: ReportGridAlignment.Left, fontStyles: ReportGridFontStyles.Bold);

                report.LineFeed(1);

                report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);

                foreach (string seg in segments)
                {
                    report.Write(seg.FixSegmentLabel(segments), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                }

                report.LineFeed(1);

                for (int i = 0; i < gl.Length; i++)
                {
                    if (gl[i] == SimulationResult.NoneLabel && useSegments) continue;
                    report.Write(gl[i], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                    foreach (string seg in segments)
                    {
                        // An error is shown only if the segment has more than one respondent and
                        // the stored error is not double.Epsilon. For example, a segment with a
                        // count of 1 shows "N/A" on every row, whatever error is stored.
                        if ((SimulationResult.SegmentCounts[seg] > 1) && SimulationResult.Results[seg, gl[i]][objective].Error != double.Epsilon)
                        {
                            report.Write(SimulationResult.Results[seg, gl[i]][objective].Error, cellStyle,
                                alignment: ReportGridAlignment.Right);
                        }
                        else
                        {
                            report.Write("N/A", alignment: ReportGridAlignment.Right);
                        }


                    }

                    report.LineFeed(1);
                }
                report.LineFeed(2);
            }

            //Product Specifications Section
            report.Write("Product Specifications", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder, fontStyles: ReportGridFontStyles.Bold);

            report.LineFeed(1);

            // 1: Write the header
            report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);

            // Attribute columns follow attinfo's order, and each option's level is read with tp[i]
            // by the same position. Options and attinfo must therefore share one attribute order.
            for (int j = 0; j < attinfo.Count; j++)
            {
                report.Write(attinfo[j].Label, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
            }

            report.LineFeed(1);

            // Only the ResultType values "Simulation" and "Solver" write option rows; any other
            // value leaves just the header row of this section.
            if (SimulationResult.ResultType == "Simulation")
            {
                // 2: Result Products
                foreach (ScenarioOption tp in scenario.Options)
                {
                    report.Write(tp.Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                    for (int i = 0; i < attinfo.Count; i++)
                    {
                        report.Write(tp[i], alignment: ReportGridAlignment.Left);
                    }

                    report.LineFeed(1);
                }
            }
            else if (SimulationResult.ResultType == "Solver")
            {
                // Collects the distinct attribute indexes (Item2) found in
                // OptionVariablesWithInterpolatedValues. Whether the solver's attribute is among
                // them is passed to FormatLevelValue as its last argument.
                var DiscreteAttributes = SimulationResult.OptionVariablesWithInterpolatedValues.Select(x => x.Item2).Distinct().ToList();
                // An opaque color used only to draw the solver-adjusted cell in the table below.
                var adjustedProductColor = System.Windows.Media.Color.FromArgb(255, 79, 129, 189);

                for (int j = 0; j < scenario.Options.Count(); j++) // per product
                {
                    var tp = scenario.Options[j];
                    report.Write(tp.Label, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                    for (int i = 0; i < attinfo.Count; i++) // per attribute
                    {
                        // Only the single cell at row SolverProduct and column SolverAttribute is
                        // replaced, showing SolverValue in bold and color. The row index is the
                        // position in scenario.Options, and every other cell shows the option's
                        // own level.
                        if (j == SimulationResult.SolverProduct && i == SimulationResult.SolverAttribute)
                        {
                            report.Write(FormatLevelValue(attinfo, i, SimulationResult.SolverValue, DiscreteAttributes.Contains(i)), alignment: ReportGridAlignment.Left, fontStyles: ReportGridFontStyles.Bold, foreColor: adjustedProductColor.ToDrawingColor());
                        }
                        else
                        {
                            report.Write(tp[i], alignment: ReportGridAlignment.Left);
                        }
                    }

                    report.LineFeed(1);
                }
            }

            //*****************************************************
            // Tab 2 -- Details by Segment
            //*****************************************************

            report.AddTab("Details by Segment");

            // The second tab has one block per segment, in the same filtered order as the first
            // tab's columns. Each block starts with that segment's size rows.
            foreach (string seg in segments)
            {
                report.Write(seg.FixSegmentLabel(segments), alignment: ReportGridAlignment.Left,
                    fontStyles: ReportGridFontStyles.Bold);

                report.LineFeed(1);
                report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);
                report.Write(SimulationResult.SegmentCounts[seg], alignment: ReportGridAlignment.Right);

                if (SimulationResult.UsingRespondentWeights)
                {
                    report.LineFeed(1);
                    report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);
                    report.Write(SimulationResult.SegmentWeights[seg], alignment: ReportGridAlignment.Right);

                    report.LineFeed(1);
                    report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);
                    report.Write(SimulationResult.SegmentESS[seg], alignment: ReportGridAlignment.Right);
                }

                report.LineFeed(2);

                // Within a segment, each objective gets one table with five columns per row:
                // label, value, standard error, lower bound and upper bound.
                foreach (ObjectiveFunction objective in objectives)
                {
                    string title = objective.ToReportTitle(scenario.Settings.SimulationMethod, pluralshares: true);
                    bool useSegments = objective.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit);
                    ReportGridContentType cellStyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);
                    // Bounds tied to the objective and simulation method, passed to
                    // FromStandardError together with the value, its error, the segment's
                    // effective sample size and the chosen confidence level.
                    var (ciLower, ciUpper) = objective.GetConfidenceIntervalBounds(scenario.Settings.SimulationMethod);

                    report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(title, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);

                    report.Write("Std Error", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(ci.GetLowerCILabel(), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                    report.Write(ci.GetUpperCILabel(), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed(1);

                    for (int i = 0; i < gl.Length; i++)
                    {
                        if (gl[i] == SimulationResult.NoneLabel && useSegments) continue;
                        // Fetched once per row and reused for the value, the error test and the
                        // interval, so all three columns describe the same result pair.
                        ValueErrorPair valueError = SimulationResult.Results[seg, gl[i]][objective];

                        report.Write(gl[i], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);
                        report.Write(valueError.Value, cellStyle, alignment: ReportGridAlignment.Right);
                        if ((SimulationResult.SegmentCounts[seg] > 1) && valueError.Error != double.Epsilon)
                        {
                            report.Write(valueError.Error, cellStyle, alignment: ReportGridAlignment.Right);
                            // SegmentESS[seg] is read here even when respondent weights are off,
                            // so every segment needs an effective sample size entry whenever an
                            // error is shown.
                            ConfidenceInterval valueCI = ConfidenceIntervalFunctions.FromStandardError(valueError.Value, valueError.Error, SimulationResult.SegmentESS[seg], ci, default(CriticalValueTable), ciLower, ciUpper);

                            report.Write(valueCI.LowerBound, cellStyle, alignment: ReportGridAlignment.Right);
                            report.Write(valueCI.UpperBound, cellStyle, alignment: ReportGridAlignment.Right);
                        }
                        else
                        {
                            // Three "N/A" cells take the place of the error, lower bound and upper
                            // bound, so the row still fills all five header columns.
                            report.Write("N/A", alignment: ReportGridAlignment.Right);
                            report.Write("N/A", alignment: ReportGridAlignment.Right);
                            report.Write("N/A", alignment: ReportGridAlignment.Right);
                        }

                        report.LineFeed(1);
                    }

                    report.LineFeed(2);

                    // Netted shares are written only when at least one is defined and the method
                    // is neither PurchaseLikelihood nor TotalUtility.
                    if (scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                    {
                        // write netted share labels
                        foreach (string nsName in SimulationResult.NettedShareLabels)
                        {
                            SimulationResult.GetSimulationResultsBySegment(
                                "Total@INTERNAL", objective,
                                scenario.Settings.NettedShareVariables[nsName]);

                            string nsLabel = "Netted Share: " + nsName;
                            report.Write(nsLabel, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                            // Four empty shaded cells carry the banner's background across the
                            // four columns that follow the label in the table below.
                            for (int i = 0; i < 4; i++)
                            {
                                report.Write(string.Empty, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.BackgroundColor);
                            }
                            report.LineFeed(1);

                            report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(title, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);

                            report.Write("Std Error", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(ci.GetLowerCILabel(), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                            report.Write(ci.GetUpperCILabel(), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.GrayBorder | ReportGridCellStyles.BackgroundColor, fontStyles: ReportGridFontStyles.Bold);
                            report.LineFeed(1);

                            // Netted share rows use the variable names stored for this netted
                            // share as row labels and keys into Results for the current segment.
                            // These rows are not filtered by the NoneLabel rule that applies to
                            // the gl rows.
                            for (int i = 0; i < scenario.Settings.NettedShareVariables[nsName].Length; i++)
                            {
                                // variable label
                                report.Write(scenario.Settings.NettedShareVariables[nsName][i], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.GrayBorder);

                                // value
                                ValueErrorPair valueError = SimulationResult.Results[seg, scenario.Settings.NettedShareVariables[nsName][i]][objective];
                                report.Write(valueError.Value, cellStyle, alignment: ReportGridAlignment.Right);

                                // error
                                if ((SimulationResult.SegmentCounts[seg] > 1) && valueError.Error != double.Epsilon)
                                {
                                    report.Write(valueError.Error, cellStyle, alignment: ReportGridAlignment.Right);
                                    ConfidenceInterval valueCI = ConfidenceIntervalFunctions.FromStandardError(valueError.Value, valueError.Error, SimulationResult.SegmentESS[seg], ci, default(CriticalValueTable), ciLower, ciUpper);

                                    report.Write(valueCI.LowerBound, cellStyle, alignment: ReportGridAlignment.Right);
                                    report.Write(valueCI.UpperBound, cellStyle, alignment: ReportGridAlignment.Right);
                                }
                                else
                                {
                                    report.Write("N/A", alignment: ReportGridAlignment.Right);
                                    report.Write("N/A", alignment: ReportGridAlignment.Right);
                                    report.Write("N/A", alignment: ReportGridAlignment.Right);
                                }

                                report.LineFeed(1);
                            }
                            // A blank row closes each netted share table, and the extra line feed
                            // after the loop separates the last one from the next objective's
                            // table.
                            report.LineFeed(1);
                        }
                        report.LineFeed(1);
                    }
                }
            }
        }
        #endregion
    }
}
