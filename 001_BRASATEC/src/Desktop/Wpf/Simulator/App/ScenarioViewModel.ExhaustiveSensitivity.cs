/*
 * Writes the exhaustive sensitivity results of a finished simulation into one tab of a report
 * grid, reading everything from SimulationResult and the scenario. A header comes first: any
 * warnings, the title and, for individual utilities, respondent counts, weighted totals and
 * effective sample sizes per segment. Then one table is written for every pair of sensitivity run
 * and objective. Each table lists every option row with its objective value, its standard error
 * and the attribute levels used in that run. Cells whose levels the run changed are drawn in bold
 * and colored, rows the run marks as prohibited are red, and netted share rows follow each table
 * in italics.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

using Prism.Mvvm;

using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Web.VersionChecker.DesktopClient.Core;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// The layout follows from the order of the Write, NextColumn and LineFeed calls, so moving
        /// any of them shifts later cells. The number of tables is SensitivityResultCount times
        /// objectives.Length; for example, 3 runs and 2 objectives give 6 tables. utilityType only
        /// decides whether the segment size block is written.
        /// </summary>
        private void ExhaustiveSensitivity(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, ObjectiveFunction[] objectives, UtilityType utilityType)
        {
            // Segment columns are used when the result has more than one segment label. This is
            // decided from the unfiltered labels, before Other@INTERNAL may be dropped below, so
            // the dropped label still counts here.
            bool showsegments = SimulationResult.SegmentLabels.Count() > 1;
            var segmentlabels = SimulationResult.SegmentLabels.ToArray();
            // The internal Other segment is hidden when it has no respondents, so no empty column
            // is printed. The && short-circuits, so SegmentCounts is only read for that key when
            // the label is present.
            if (segmentlabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
                segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();

            // Weight rows are shown when a weighting variable is set to anything but "None",
            // compared case-insensitively, or when the result itself reports respondent weights.
            // For example, a WeightingVariable of "none" with UsingRespondentWeights false gives
            // false.
            var using_weights = (!String.IsNullOrEmpty(scenario.Settings.WeightingVariable) && String.Compare(scenario.Settings.WeightingVariable, "None", true) != 0) || SimulationResult.UsingRespondentWeights;

            // Opaque color given to rows whose levels the run changed but which are not
            // prohibited. Prohibited rows take red instead.
            Color prohibitedCombinationsColor = Color.FromArgb(255, 79, 129, 189);
            List<string> summaryreportlabels = new List<string>();
            // When NettedShareLabels is null the list stays empty, and no italic summary rows are
            // written after any table.
            if (SimulationResult.NettedShareLabels != null)
            {
                summaryreportlabels.AddRange(SimulationResult.NettedShareLabels);
            }
            // The tab is added before anything is written, so the warnings and the title come
            // first in it.
            report.AddTab("Exhaustive Results");
            if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
            {
                // Distinct writes a repeated warning only once, each on its own row in dark red.
                foreach (string line in SimulationResult.Warnings.Distinct())
                {
                    report.Write(line, foreColor: Colors.DarkRed.ToDrawingColor());
                    report.LineFeed(1);
                }
                // The extra blank row separates the warning block from the title.
                report.LineFeed(1);
            }
            report.Write("Simulation Results", fontStyles: ReportGridFontStyles.Bold, fontSize: 24);
            // Respondent counts, weights and sample sizes are shown only for individual utilities.
            if (utilityType == UtilityType.Individual)
            {
                report.LineFeed(2);
                if (!showsegments)
                {
                    // With one segment, the counts are read under the Total@INTERNAL key and
                    // written as a label cell with its value beside it.
                    report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                    report.Write(SimulationResult.SegmentCounts["Total@INTERNAL"], alignment: ReportGridAlignment.Right);
                    if (using_weights)
                    {
                        report.LineFeed(1);
                        report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                        report.Write(SimulationResult.SegmentWeights["Total@INTERNAL"], alignment: ReportGridAlignment.Right);
                        report.LineFeed(1);
                        report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                        report.Write(SimulationResult.SegmentESS["Total@INTERNAL"], alignment: ReportGridAlignment.Right);
                    }
                    report.LineFeed(2);
                }
                else
                {
                    report.Write("Segment Sizes", fontStyles: ReportGridFontStyles.Bold);
                    // NextColumn skips the row-label column, so each segment name sits above that
                    // segment's numbers in the rows below.
                    report.LineFeed(1);  report.NextColumn(1);
                    foreach (string label in segmentlabels)
                    {
                        report.Write(label.FixSegmentLabel(segmentlabels), cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                    }
                    report.LineFeed(1);
                    report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                    foreach (string label in segmentlabels)
                    {
                        // One value per segment is written, in segmentlabels order, to match the
                        // header row. SegmentCounts, SegmentWeights and SegmentESS must each hold
                        // a key for every label in segmentlabels.
                        report.Write(SimulationResult.SegmentCounts[label], alignment: ReportGridAlignment.Right);
                    }
                    if (using_weights)
                    {
                        report.LineFeed(1);
                        report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                        foreach (string label in segmentlabels)
                        {
                            report.Write(SimulationResult.SegmentWeights[label], alignment: ReportGridAlignment.Right);
                        }
                        report.LineFeed(1);
                        report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                        foreach (string label in segmentlabels)
                        {
                            report.Write(SimulationResult.SegmentESS[label], alignment: ReportGridAlignment.Right);
                        }
                    }
                    // Three blank rows separate the segment size block from the first results
                    // table.
                    report.LineFeed(3);
                }
            }
            for (int i = 0; i < SimulationResult.SensitivityResultCount; i++)
            {
                // The run info supplies the run's ID, used as a key into Results, plus the level
                // overrides and the prohibited rows for this run.
                SimulationResult.SensitivityRunInfo sensitivityinfo = SimulationResult.GetSensitivityRunInfo(i);
                foreach (ObjectiveFunction objective in objectives)
                {
                    string funcname = objective.ToReportTitle(scenario.Settings.SimulationMethod, pluralshares: true);
                    // The labels are copied fresh for each objective, so the "None" filter of one
                    // objective does not carry over into the next.
                    string[] mainreportlabels = SimulationResult.MainReportLabels.ToArray();
                    switch (objective)
                    {
                    case ObjectiveFunction.Share:
                    case ObjectiveFunction.Volume:
                        break;
                    default:
                        // Objectives other than Share and Volume drop the "None" row, so
                        // row indices here can differ from those of the unfiltered label list.
                        mainreportlabels = mainreportlabels.Where(t => t != "None").ToArray();
                        break;
                    }
                    // This style, chosen from the objective and the simulation method, formats
                    // every value and error cell of this table.
                    ReportGridContentType cellstyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);
                    // matrix holds the level shown for each row and attribute. valuechanged starts
                    // all false and records which cells this run overrode.
                    object[][] matrix = CollectionExtensions.AllocateMatrix<object>(mainreportlabels.Length, attinfo.Count);
                    bool[][] valuechanged = CollectionExtensions.AllocateMatrix<bool>(mainreportlabels.Length, attinfo.Count);
                    for (int o = 0; o < mainreportlabels.Length; o++)
                    {
                        // The None row has no attribute levels, so its attribute cells are empty
                        // strings.
                        if (mainreportlabels[o] == SimulationResult.NoneLabel)
                        {
                            for (int a = 0; a < attinfo.Count; a++)
                                matrix[o][a] = "";
                        }
                        else if (scenario.Settings.NettedShareVariables.ContainsKey(mainreportlabels[o]))
                        {
                            // A netted share label among the main rows gets "..." in every
                            // attribute column instead of levels.
                            for (int a = 0; a < attinfo.Count; a++)
                                matrix[o][a] = "...";
                        }
                        else
                        {
                            // The scenario option is found by an exact culture-sensitive,
                            // case-sensitive label match. First throws InvalidOperationException
                            // when nothing matches, so every remaining main label must name a
                            // scenario option.
                            ScenarioOption option = scenario.Options.Where(delegate(ScenarioOption opt) { return String.Compare(opt.Label, mainreportlabels[o]) == 0; }).First();
                            // The option values are indexed by attribute position below, so there
                            // must be at least attinfo.Count of them.
                            IList<ScenarioOptionValue> option_values = option.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture).ToList();
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                // A range attribute shows its default value, formatted by
                                // FormatLevelValue. The flag tells whether SimulationResult lists
                                // this (row, attribute) pair as interpolated.
                                if (option_values[a].IsRange)
                                {
                                    // Fixed text that parses as a number in the current culture is
                                    // stored as a double so it is right-aligned later. For
                                    // example, "12,5" in a comma-decimal culture becomes 12.5. Any
                                    // other text stays a string.
                                    matrix[o][a] = FormatLevelValue(attinfo, a, option_values[a].Default.Value, SimulationResult.OptionVariablesWithInterpolatedValues.Any((x) => x.Item1 == o && x.Item2 == a));
                                }
                                else if (option[a].IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                                    matrix[o][a] = Double.Parse(option[a], GlobalApplicationProperties.AppSettings.CurrentCulture);
                                else
                                    matrix[o][a] = option[a];
                            }
                        }
                    }
                    // The run's own levels overwrite the base levels at (Option, Variable) and
                    // mark that cell changed. An Option or Variable outside the matrix bounds
                    // throws IndexOutOfRangeException.
                    foreach (OptionVariableValueTuple tuple in sensitivityinfo.OptionVariableValues)
                    {
                        matrix[tuple.Option][tuple.Variable] = FormatLevelValue(attinfo, tuple.Variable, tuple.Value, SimulationResult.OptionVariablesWithInterpolatedValues.Any((x) => x.Item1 == tuple.Option && x.Item2 == tuple.Variable));
                        valuechanged[tuple.Option][tuple.Variable] = true;
                    }
                    // The red note is written above a table only when that run has prohibited
                    // rows, so it can appear once per objective.
                    if (sensitivityinfo.ProhibitedConcepts != null && sensitivityinfo.ProhibitedConcepts.Any())
                    {
                        report.Write("* Prohibited combinations are highlighted in red", foreColor: Colors.Red.ToDrawingColor());
                        report.LineFeed(1);
                    }
                    if (!showsegments)
                    {
                        // Without segments the columns are Label, the objective title, Standard
                        // Error, and then one column per attribute.
                        report.Write("Label", cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);  report.Write(funcname, cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        report.Write("Standard Error", cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        for (int a = 0; a < attinfo.Count; a++)
                            report.Write(attinfo[a].Label, cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        report.LineFeed(1);
                        for (int o = 0; o < mainreportlabels.Length; o++)
                        {
                            Color? labelcolor = null;
                            // ProhibitedConcepts holds row indices. Red takes precedence over the
                            // changed-row color, and a row with neither keeps the null default
                            // color.
                            if (sensitivityinfo.ProhibitedConcepts != null && sensitivityinfo.ProhibitedConcepts.Contains(o))
                                labelcolor = Colors.Red;
                            else  if (valuechanged[o].Any(x => x))
                                labelcolor = prohibitedCombinationsColor;
                            // The label, value and error cells are bold whenever any attribute of
                            // the row changed.
                            report.Write(mainreportlabels[o], fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                            // Results is indexed by segment, run ID and row label, then by
                            // objective.
                            ValueErrorPair valueerrorpair = SimulationResult.Results["Total@INTERNAL", sensitivityinfo.ID, mainreportlabels[o]][objective];
                            report.Write(valueerrorpair.Value, cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                            // The error is shown only when more than one respondent is counted and
                            // the error is not Double.Epsilon. Otherwise the cell reads "N/A"; for
                            // example, a total count of 1 gives "N/A" whatever the error is.
                            if (SimulationResult.SegmentCounts["Total@INTERNAL"] > 1 && valueerrorpair.Error != Double.Epsilon)
                                report.Write(valueerrorpair.Error, cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                            else
                                report.Write("N/A", cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                // Attribute cells are highlighted one by one: in a changed row
                                // only the overridden attributes are bold and colored, and the
                                // rest stay plain.
                                var fontstyle = valuechanged[o][a] ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal;
                                var vartextcolor = valuechanged[o][a] ? labelcolor : null;
                                // Text cells (blanks, "...", level names) keep the default
                                // alignment and style. Numeric cells are right-aligned with
                                // foreground text only.
                                if (matrix[o][a] is string)
                                    report.Write(matrix[o][a], fontStyles: fontstyle, foreColor: vartextcolor.ToDrawingColor());
                                else
                                    report.Write(matrix[o][a], fontStyles: fontstyle, foreColor: vartextcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                            }
                            report.LineFeed(1);
                        }
                        // Netted summary rows are italic and carry only a value and an error. They
                        // have no attribute columns and no highlighting.
                        foreach (string nettedvariable in summaryreportlabels)
                        {
                            report.Write(nettedvariable, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly, fontStyles: ReportGridFontStyles.Italics);
                            ValueErrorPair valueerrorpair = SimulationResult.Results["Total@INTERNAL", sensitivityinfo.ID, nettedvariable][objective];
                            report.Write(valueerrorpair.Value, cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                            if (SimulationResult.SegmentCounts["Total@INTERNAL"] > 1 && valueerrorpair.Error != Double.Epsilon)
                                report.Write(valueerrorpair.Error, cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                            else
                                report.Write("N/A", cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                            report.LineFeed(1);
                        }
                        // Two blank rows separate one table from the next.
                        report.LineFeed(2);
                    }
                    else
                    {
                        // The first header row skips the Label column, then writes each segment
                        // name followed by an empty cell. Each name therefore sits above its own
                        // value and error pair.
                        report.NextColumn(1);
                        foreach (string label in segmentlabels)
                        {
                            report.Write(label.FixSegmentLabel(segmentlabels), cellStyles: ReportGridCellStyles.ForegroundTextOnly, fontStyles: ReportGridFontStyles.Bold, alignment: ReportGridAlignment.Center);
                            report.NextColumn(1);
                        }
                        report.LineFeed(1);
                        report.Write("Label", cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        // The second header row has Label, then a value and error pair for each
                        // segment in the same order. The attribute columns come after all the
                        // segment pairs.
                        foreach (string label in segmentlabels)
                        {
                            report.Write(funcname, cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                            report.Write("Standard Error", cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        }
                        for (int a = 0; a < attinfo.Count; a++)
                            report.Write(attinfo[a].Label, cellStyles: ReportGridCellStyles.FillBorderHeaders, fontStyles: ReportGridFontStyles.Bold);
                        report.LineFeed(1);
                        for (int o = 0; o < mainreportlabels.Length; o++)
                        {
                            Color? labelcolor = null;
                            if (sensitivityinfo.ProhibitedConcepts != null && sensitivityinfo.ProhibitedConcepts.Contains(o))
                                labelcolor = Colors.Red;
                            else if (valuechanged[o].Any(x => x))
                                labelcolor = prohibitedCombinationsColor;
                            report.Write(mainreportlabels[o], fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                            foreach (string label in segmentlabels)
                            {
                                // Each segment's value comes from its own Results entry. The N/A
                                // rule uses that segment's count rather than the total.
                                ValueErrorPair valueerrorpair = SimulationResult.Results[label, sensitivityinfo.ID, mainreportlabels[o]][objective];
                                report.Write(valueerrorpair.Value, cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                                if (SimulationResult.SegmentCounts[label] > 1 && valueerrorpair.Error != Double.Epsilon)
                                    report.Write(valueerrorpair.Error, cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                                else
                                    report.Write("N/A", cellstyle, fontStyles: valuechanged[o].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal, foreColor: labelcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right);
                            }
                            // The attribute cells follow the same per-cell highlighting as the
                            // single-segment layout.
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                var fontstyle = valuechanged[o][a] ? ReportGridFontStyles.Bold : ReportGridFontStyles.Normal;
                                var vartextcolor = valuechanged[o][a] ? labelcolor : null;
                                if (matrix[o][a] is string)
                                    report.Write(matrix[o][a], fontStyles: fontstyle, foreColor: vartextcolor.ToDrawingColor());
                                else
                                    report.Write(matrix[o][a], fontStyles: fontstyle, foreColor: vartextcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly);
                            }
                            report.LineFeed(1);
                        }
                        // Netted summary rows repeat the value and error pair for every segment,
                        // with no attribute cells.
                        foreach (string nettedvariable in summaryreportlabels)
                        {
                            report.Write(nettedvariable, alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.ForegroundTextOnly, fontStyles: ReportGridFontStyles.Italics);
                            foreach (string label in segmentlabels)
                            {
                                ValueErrorPair valueerrorpair = SimulationResult.Results[label, sensitivityinfo.ID, nettedvariable][objective];
                                report.Write(valueerrorpair.Value, cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                                if (SimulationResult.SegmentCounts[label] > 1 && valueerrorpair.Error != Double.Epsilon)
                                    report.Write(valueerrorpair.Error, cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                                else
                                    report.Write("N/A", cellstyle, alignment: ReportGridAlignment.Right, fontStyles: ReportGridFontStyles.Italics);
                            }
                            report.LineFeed(1);
                        }
                        report.LineFeed(2);
                    }
                }
            }
        }
    }
}
