/*
 * Turns a grid-search simulation result into a report, one tab per segment, by writing cells and
 * line feeds into an IReportGrid in row order. For each segment it takes the top-ranked search
 * results and prints any warnings, an optional summary table and the respondent base. Each result
 * then gets a detail table of None, netted-share and option rows with objective values and
 * attribute levels, followed by netted-share breakdowns and, with several objectives, a matching
 * standard-error table. Objective lists, interpolated attribute indices and the highlight color
 * are computed once before the segment loop and shared by every tab. The settings tab is added
 * last, after all segment tabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.Serialization.Binary;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Cells are written left to right and LineFeed starts a new row, so the order of Write
        /// calls in each block defines the column layout. A header row and its data rows must write
        /// the same number of cells in the same order, or the columns shift. attinfo supplies
        /// attribute labels and level formatting, and its Count sets how many attribute columns
        /// every table has. utilityType only decides whether the respondent-base lines are printed.
        /// </summary>
        private void GenerateGridSearchReport(IReportGrid report, IConjointScenario scenario, BRASATEC.Data.Conjoint.IAttributeTable attinfo, UtilityType utilityType)
        {
            // Row labels of the detail tables, in output order. Each one is handled as the None
            // label, a netted-share label or an option label, and the branch taken for a row
            // depends on which.
            var mainlabels = SimulationResult.MainReportLabels.ToArray();
            var segmentcount = SimulationResult.SegmentLabels.Count();
            // Segments to report, each of which gets its own tab; segmentcount above is computed
            // from the same source.
            var labels = SimulationResult.SegmentLabels.ToArray();

            // The internal "Other" segment is dropped only when it holds no respondents, so no
            // empty tab is produced for it; with respondents it is reported like any other
            // segment. The && short-circuits, so SegmentCounts is only indexed with that key when
            // the label is present.
            if (labels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
                labels = labels.Where(l => l != "Other@INTERNAL").ToArray();

            // Weighting is on when a weighting variable other than "None" is named, compared
            // ignoring case, or when the result reports that respondent weights were used. For
            // example a variable of "none" with UsingRespondentWeights false leaves weighting off,
            // so the weighted total and effective sample size lines are skipped.
            bool respondentweighting = (!string.IsNullOrEmpty(scenario.Settings.WeightingVariable) && string.Compare(scenario.Settings.WeightingVariable, "None", StringComparison.CurrentCultureIgnoreCase) != 0) || SimulationResult.UsingRespondentWeights;

            // Objectives the search ranked on. A result's scores are read from ObjectiveScores by
            // position, so index i in a score array belongs to objfunctions[i].
            var objfunctions = SimulationResult.SearchObjectives;
            // Every objective that gets a column in the detail tables: the search objectives
            // joined with the report objectives.
            var allobjfunctions = SimulationResult.SearchObjectives.Join(SimulationResult.ReportObjectives, true).ToArray();
            // Report objectives that are not search objectives. In the single-option summary they
            // get extra columns after the search scores, read from that option's own results
            // rather than from the score array.
            var residualobjectives = SimulationResult.ReportObjectives.Except(objfunctions).ToArray();

            // remove the Volume from the Objective lists if it is not a supported simulation method.
            if (!scenario.Settings.SimulationMethod.AllowsVolume())
            {
                // Removing Volume from both lists keeps its columns out of the detail tables and
                // the summary's residual columns for methods that do not allow it. objfunctions is
                // left unchanged, so a Volume search objective still keeps its summary column.
                allobjfunctions = allobjfunctions.Except(new[] { ObjectiveFunction.Volume }).AsArray();
                residualobjectives = residualobjectives.Except(new[] { ObjectiveFunction.Volume }).AsArray();
            }

            // Indices of attribute variables whose values are interpolated; FormatLevelValue is
            // told per column whether the attribute is in this list. Item2 of each entry is the
            // variable index, and Distinct keeps one entry when several options interpolate the
            // same attribute.
            var interpolatedlevelvalues = SimulationResult.OptionVariablesWithInterpolatedValues.Select(x => x.Item2).Distinct().ToList();

            if (Exercise.PricingInfo.HasIncrementalPricingTables)
            {
                // Every pricing table is checked, but only incremental-price ones add to the list.
                // A duplicate entry is harmless because the list is only queried with Contains.
                for (int i = 0; i < Exercise.PricingInfo.TableCount; i++)
                {
                    var pricingtable = Exercise.PricingInfo.GetTable(i);

                    // The price attribute of an incremental price table is treated
                    // as interpolated. Its values are then formatted as continuous numbers instead
                    // of level labels.
                    if (pricingtable.Type == PricingTableType.IncrementalPrice)
                        interpolatedlevelvalues.Add(pricingtable.PriceAttribute);
                }
            }

            // Opaque highlight color (alpha 255) for the name, values and chosen levels of any
            // option the search varied. The WPF color is kept so rows can pick it or a null color
            // per row.
            var rgbvalue = System.Windows.Media.Color.FromArgb(255, 79, 129, 189);
            // Drawing-color copy used for the searched level cells of the summary table.
            var interpolatedhighlight = ColorExtensions.ToDrawingColor(rgbvalue);

            // Number of ranked search results reported per segment; each result taken gets its own
            // detail table. The Summary and Details headings below are written only when more than
            // five results are taken.
            var toptrialcount = 1;
            foreach (var segment in labels)
            {
                // get sorted scenario list
                System.Collections.Generic.Dictionary<string, int> idxmap=null;
                // idxmap is filled by the sort through the ref parameter and maps each result ID
                // to the value shown in the first summary column. It must come from the same call
                // as resultslist, or the lookups by ID below would fail. Take keeps the first
                // toptrialcount results of the sorted order.
                var resultslist = SimulationResult.GetSortedSearchResults(segment, objfunctions, GlobalApplicationProperties.SimulatorConfiguration, ref idxmap).Take(toptrialcount).ToArray();

                // With a single segment the tab and title carry no segment name. With several, the
                // segment label, passed through FixSegmentLabel together with all labels, is
                // appended so that tabs and titles differ.
                if (labels.Count() == 1)
                    report.AddTab("Search Results");
                else
                    report.AddTab($"Search Results ({segment.FixSegmentLabel(labels)})");

                if (labels.Count() == 1)
                    report.Write("Simulation Results", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, 24, ReportGridFontStyles.Bold);
                else
                    report.Write($"Simulation Results ({segment.FixSegmentLabel(labels)})", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, 24, ReportGridFontStyles.Bold);

                // The same warnings are repeated on every segment tab. Distinct writes each text
                // once, each on its own row.
                if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
                {
                    foreach (var warning in SimulationResult.Warnings.Distinct())
                    {
                        report.LineFeed();

                        // A "[BLACK]" prefix selects default-colored text, and Substring(7) strips
                        // exactly the seven characters of that prefix before writing. Every other
                        // warning is written in dark red.
                        if (warning.StartsWith("[BLACK]"))
                            report.Write(warning.Substring(7), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                        else
                            report.Write(warning, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular, ColorExtensions.ToDrawingColor(System.Windows.Media.Colors.DarkRed));
                    }
                }

                #region Trial Tables
                // write out Summary information (#options / Attributes)
                if (resultslist.Count() > 5)
                {
                    // Chooses the summary layout from the first result only. If all its variable
                    // values belong to one option, the summary can show that option's levels and
                    // residual objectives in one row; otherwise only ranks and scores are shown.
                    // For example values on options 2 and 2 give one distinct option, values on
                    // options 2 and 4 give two.
                    if (resultslist[0].OptionVariableValues.Select(k => k.Option).Distinct().Count() == 1)
                    {
                        // Two blank rows separate the summary from the warnings or title above.
                        report.LineFeed(2);
                        report.Write("Summary", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, 18, ReportGridFontStyles.Bold);

                        report.LineFeed(2);
                        // With several objectives, a domination rank and the result's own index
                        // are both shown; with one objective a single Result column is enough. The
                        // data rows test the same condition, so headers and values stay aligned.
                        if (objfunctions.Count() > 1)
                        {
                            report.Write("Domination Rank", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                            report.Write("Result Index", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                        }
                        else
                            report.Write("Result", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        // write out the headers for the score
                        foreach (var o in objfunctions)
                            report.Write(o.ToReportTitle(scenario.Settings.SimulationMethod, false), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        // write out the headers for the residual objectives
                        foreach (var r in residualobjectives)
                            report.Write(r.ToReportTitle(scenario.Settings.SimulationMethod, false), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        // write out the header attribute names
                        for (int i = 0; i < attinfo.Count; i++)
                            report.Write(attinfo[i].Label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        // Ends the header row before the data rows start.
                        report.LineFeed();
                        // Single succeeds here because the enclosing test found exactly one
                        // distinct option in the first result. The index is used both to find the
                        // label by position in OptionLabels and to match the variable values of
                        // every result.
                        int optionidx = resultslist[0].OptionVariableValues.Select(k => k.Option).Distinct().Single();
                        string optionlabel = SimulationResult.OptionLabels.ToArray()[optionidx];
                        // The scenario option is matched by label with a culture-sensitive,
                        // case-sensitive comparison, and First throws if no option has that label.
                        // Its levels fill the attribute columns the search did not vary.
                        var option = scenario.Options.Where(o => string.Compare(o.Label, optionlabel) == 0).First();

                        var availablevariables = resultslist[0].OptionVariableValues.Select(k => k.Variable).OrderBy(a => a).ToArray();

                        // for each search Result.
                        foreach (var result in resultslist)
                        {
                            // First column: the value idxmap holds for this result's ID after the
                            // sort. An ID missing from the map throws KeyNotFoundException.
                            report.Write(idxmap[result.ID], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // Written only in the multi-objective case, matching the extra Result
                            // Index header.
                            if (objfunctions.Count() > 1)
                                report.Write(result.Index, ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // This segment's scores, one per search objective. objfunctions[i]
                            // chooses the cell style for scores[i], so the array may not be longer
                            // than the objective list.
                            double[] scores = result.ObjectiveScores[segment];
                            for (int i = 0; i < scores.Count(); i++)
                                report.Write(scores[i], objfunctions[i].ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // see value for each residual objective
                            foreach (var r in residualobjectives)
                                report.Write(result.OptionResults.Get(segment, optionlabel)[r].Value, r.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // write out one column for each attribute of the optimal option
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                // Each attribute column shows either the level the search chose
                                // for this option or, when the search did not vary that attribute,
                                // the option's fixed scenario level. Chosen levels are bold and
                                // highlighted, and formatted as continuous numbers when the
                                // attribute is interpolated. Single expects at most one value per
                                // option and attribute.
                                if (result.OptionVariableValues.Any(x => x.Option == optionidx && x.Variable == a))
                                {
                                    var tablevalue = result.OptionVariableValues.Where(x => x.Option == optionidx && x.Variable == a).Select(x => x.Value).Single();

                                    report.Write(FormatLevelValue(attinfo, a, tablevalue, interpolatedlevelvalues.Contains(a)), ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Bold, interpolatedhighlight);
                                }
                                else
                                    report.Write(option[a], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                            }
                            // One row per search result.
                            report.LineFeed();
                        }

                        // Blank row after the summary table.
                        report.LineFeed();
                    }
                    else
                    {
                        // Multi-option layout: the results vary several options, so no single
                        // option's levels fit in one row. Only rank, index and search scores are
                        // listed, with no residual or attribute columns.
                        report.LineFeed(2);
                        report.Write("Summary", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, 18, ReportGridFontStyles.Bold);

                        report.LineFeed(2);

                        // write out the headers for the score
                        if (objfunctions.Count() > 1)
                        {
                            report.Write("Domination Rank", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                            report.Write("Result Index", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                        }
                        else
                            report.Write("Result", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        foreach (var o in objfunctions)
                            report.Write(o.ToReportTitle(scenario.Settings.SimulationMethod, false), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        // Ends the header row; the data rows below repeat the same rank, index and
                        // score columns.
                        report.LineFeed();
                        foreach (var result in resultslist)
                        {
                            report.Write(idxmap[result.ID], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // write out the scores
                            if (objfunctions.Count() > 1)
                                report.Write(result.Index, ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            // Scores are styled by the search objective at the same position, as
                            // in the single-option layout.
                            double[] scores = result.ObjectiveScores[segment];
                            for (int i = 0; i < scores.Count(); i++)
                                report.Write(scores[i], objfunctions[i].ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);

                            report.LineFeed();
                        }

                        report.LineFeed();
                    }
                }

                // write partworths of each result.
                if (resultslist.Count() > 5)
                {
                    // The Details heading appears under the same condition as the summary, before
                    // the respondent base and per-result tables.
                    report.Write("Details", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, 18, ReportGridFontStyles.Bold);
                }
                // Respondent counts apply only to individual utilities. Aggregate utilities
                // have no per-respondent base.
                if (utilityType == UtilityType.Individual)
                {
                    // Respondent base for this segment, printed only for individual utilities.
                    report.LineFeed(2);
                    report.Write("Respondent Count", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                    report.Write(SimulationResult.SegmentCounts[segment], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                    // Weighted total and effective sample size are added only when weighting was
                    // found to be on above.
                    if (respondentweighting)
                    {
                        report.LineFeed();
                        report.Write("Weighted Respondent Total", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                        report.Write(SimulationResult.SegmentWeights[segment], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                        report.LineFeed();
                        report.Write("Effective Sample Size", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                        report.Write(SimulationResult.SegmentESS[segment], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                    }
                }

                // Each reported result gets its own detail table: a header row, one row per main
                // label, then netted-share breakdowns and, with several objectives, a
                // standard-error table.
                foreach (var result in resultslist)
                {
                    // Two blank rows separate this table from the base lines or the previous
                    // result's tables.
                    report.LineFeed(2);
                    report.Write("Label", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                    // write out the headers for the score
                    foreach (var o in allobjfunctions)
                        report.Write(o.ToReportTitle(scenario.Settings.SimulationMethod, false), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                    // With exactly one objective, its standard error sits in an extra column right
                    // after the value. With several, errors go into the separate Standard Errors
                    // table further down instead.
                    if (allobjfunctions.Count() == 1)
                        report.Write("Standard Error", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                    // write out the headers for the attributes
                    for (int i = 0; i < attinfo.Count; i++)
                        report.Write(attinfo[i].Label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                    report.LineFeed();
                    // Rows follow the order of MainReportLabels, and each label picks its branch
                    // below.
                    foreach (var label in mainlabels)
                    {
                        // The None label is tested first, so a label only takes the netted branch
                        // when it is not the None label.
                        bool isnetted = SimulationResult.NettedShareLabels.Contains(label);

                        if (label == SimulationResult.NoneLabel)
                        {
                            // The None row is written only when Share or Volume is among the
                            // objectives. Otherwise nothing is written for it, and only the line
                            // feed after the branches runs, leaving an empty row. The None row has
                            // no attribute cells.
                            if (allobjfunctions.ContainsAny(new[] { ObjectiveFunction.Share, ObjectiveFunction.Volume }))
                            {
                                // write the option row (name + scores + levels)
                                report.Write(SimulationResult.NoneLabel, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);

                                foreach (var o in allobjfunctions)
                                {
                                    // GetOrDefault lets a missing None result appear as "N/A"
                                    // instead of throwing, and ContainsKey does the same per
                                    // objective. The lookup is repeated with the same arguments
                                    // for each objective.
                                    ObjectivesResultItem osd = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);

                                    if (osd != null && osd.ContainsKey(o))
                                        report.Write(osd[o].Value, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                    else
                                        report.Write("N/A", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                }

                                // write out the standard error for the option if there is only a single objective.
                                if (allobjfunctions.Count() == 1)
                                {
                                    // Same N/A fallback for the single standard-error column.
                                    var obj = allobjfunctions.First();
                                    ObjectivesResultItem osd = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);
                                    if (osd != null && osd.ContainsKey(obj))
                                        report.Write(osd[obj].Error, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                    else
                                        report.Write("N/A", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                }
                            }
                        }
                        else if (isnetted)
                        {
                            // NettedShareVariables maps a netted label to the option labels it
                            // groups. Their scenario indices are collected so the row can be
                            // marked when the search varied any of them.
                            string[] includedoptionlabels = scenario.Settings.NettedShareVariables[label];
                            var optionindices = scenario.Options.IndicesOf(x => includedoptionlabels.Contains(x.Label)).ToArray();

                            // determine if any of the included options are used in the option row.
                            var styles = result.OptionVariableValues.Any(k => optionindices.Contains(k.Option)) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;
                            // The highlight color stays null when none of the grouped options was
                            // varied, so bold and highlight always appear together on a netted
                            // row.
                            var highlight = result.OptionVariableValues.Any(k => optionindices.Contains(k.Option)) ? rgbvalue : default(System.Windows.Media.Color?);

                            // write the Netted Share label and statistics
                            report.Write(label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(highlight));
                            // Unlike the None row, netted values use Get with no fallback, so a
                            // netted label needs results for every objective in this segment.
                            foreach (var o in allobjfunctions)
                                report.Write(result.OptionResults.Get(segment, label)[o].Value, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(highlight));

                            // output the standard error if there is only a single objective
                            if (allobjfunctions.Count() == 1)
                            {
                                var obj = allobjfunctions.First();
                                report.Write(result.OptionResults.Get(segment, label)[obj].Error, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(highlight));
                            }

                            // A netted row groups several options and has no single set of levels,
                            // so "..." fills each attribute column to keep the row as wide as the
                            // header.
                            for (int a = 0; a < attinfo.Count; a++)
                                report.Write("...", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(highlight));
                        }
                        else                                // normal option row.
                        {
                            // Normal option row: the option is found by label with a
                            // culture-sensitive, case-sensitive comparison, and its index is used
                            // to match this result's variable values.
                            int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, label) == 0);
                            var option = scenario.Options[optionidx];

                            var availablevariables = resultslist[0].OptionVariableValues.Select(k => k.Variable).OrderBy(a => a).ToArray();
                            // The whole row is bold and highlighted when the search varied any
                            // attribute of this option.
                            var includedoption = result.OptionVariableValues.Any(k => k.Option == optionidx);
                            var styles = includedoption ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;

                            var option_color = includedoption ? rgbvalue : default(System.Windows.Media.Color?);

                            // Name cell first, then one value per objective in the header's order.
                            report.Write(label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));

                            // write out the remaining objective scores
                            foreach (var o in allobjfunctions)
                                report.Write(result.OptionResults.Get(segment, label)[o].Value, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));

                            // write out the standard error if there is only a single objective
                            if (allobjfunctions.Count() == 1)
                            {
                                var obj = allobjfunctions.First();
                                // Single-objective case only, to fill the Standard Error column
                                // the header added.
                                report.Write(result.OptionResults.Get(segment, label)[obj].Error, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));
                            }

                            // Same level rule as in the summary: chosen levels are formatted and
                            // styled with the row's highlight. Unvaried ones come from the option,
                            // in regular style with no color, so within a highlighted row only the
                            // searched cells stand out.
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                var valuecheck = result.OptionVariableValues.Where(x => x.Option == optionidx && x.Variable == a);
                                if (valuecheck.Any())
                                {
                                    var tablevalue = valuecheck.Single().Value;

                                    report.Write(FormatLevelValue(attinfo, a, tablevalue, interpolatedlevelvalues.Contains(a)), ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                }
                                else
                                {
                                    report.Write(option[a], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                                }
                            }
                        }
                        // Ends the row for every label, including a None label that wrote nothing.
                        report.LineFeed();
                    }

                    // only need to output Netted Shares for share methods, not for purchase likelihood or total utility.
                    if (scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                    {
                        // output values for each netted share
                        foreach (var key in SimulationResult.NettedShareLabels)
                        {
                            // Each netted share lists its member options under a bordered heading
                            // row, showing which options the netted row above groups. Indexing
                            // NettedShareVariables with a label it lacks throws
                            // KeyNotFoundException.
                            string[] includedoptionlabels = scenario.Settings.NettedShareVariables[key];

                            // write separator
                            report.LineFeed();
                            report.Write("Netted Share: " + key, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                            // The heading row is padded with empty bordered cells so the border
                            // spans the table: one per objective plus one per attribute, and one
                            // more for the standard-error column. For example two objectives and
                            // five attributes give the label cell plus seven empty cells.
                            for (int i = 0; i < (allobjfunctions.Count() + attinfo.Count); i++)
                                report.Write(string.Empty, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Regular);

                            if (allobjfunctions.Count() == 1)       // include a column for the SEs.
                                report.Write(string.Empty, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Regular);

                            report.LineFeed();

                            // output rows for options included in Netted Share

                            for (int j = 0; j < includedoptionlabels.Length; j++)
                            {
                                // Each member option is located by label, as in the main rows.
                                int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, includedoptionlabels[j]) == 0);
                                var option = scenario.Options[optionidx];

                                var availablevariables = resultslist[0].OptionVariableValues.Select(k => k.Variable).OrderBy(a => a).ToArray();
                                var includedoption = result.OptionVariableValues.Any(k => k.Option == optionidx);
                                var styles = includedoption ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;

                                var option_color = includedoption ? rgbvalue : default(System.Windows.Media.Color?);

                                // The member's name cell gets bold but no highlight color. Its
                                // values, error and chosen levels use the highlight when the
                                // search varied that option.
                                report.Write(includedoptionlabels[j], ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles);

                                // write total
                                foreach (var o in allobjfunctions)
                                    report.Write(result.OptionResults.Get(segment, includedoptionlabels[j])[o].Value, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));

                                // output the standard error for the option if there is only a single objective.
                                if (allobjfunctions.Count() == 1)
                                {
                                    var obj = allobjfunctions.First();
                                    // Fills the standard-error column, as in the main rows.
                                    report.Write(result.OptionResults.Get(segment, includedoptionlabels[j])[obj].Error, obj.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                }

                                for (int a = 0; a < attinfo.Count; a++)
                                {
                                    var valuecheck = result.OptionVariableValues.Where(x => x.Option == optionidx && x.Variable == a);
                                    if (valuecheck.Any())
                                    {
                                        var tablevalue = valuecheck.Single().Value;

                                        report.Write(FormatLevelValue(attinfo, a, tablevalue, interpolatedlevelvalues.Contains(a)), ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                    }
                                    else
                                    {
                                        report.Write(option[a], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                                    }
                                }

                                report.LineFeed();
                            }
                        }
                    }

                    // write out a seperator and a header containing the standard errors
                    if (allobjfunctions.Count() > 1)
                    {
                        // With several objectives the errors get their own table, laid out like
                        // the value table: the same headers without a Standard Error column, the
                        // same row order, and Error written in place of Value.
                        report.LineFeed();
                        report.Write("Standard Errors", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold);
                        report.LineFeed();

                        // write the column headers for the standard error.
                        report.Write("Label", ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                        // One error column per objective, followed by the attribute columns.
                        foreach (var o in allobjfunctions)
                            report.Write(o.ToReportTitle(scenario.Settings.SimulationMethod, false), ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                        for (int a = 0; a < attinfo.Count; a++)
                            report.Write(attinfo[a].Label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded | ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);
                        report.LineFeed();

                        // Output rows for each option (or Neteed shares).
                        foreach (var label in mainlabels)
                        {
                            bool isnetted = SimulationResult.NettedShareLabels.Contains(label);

                            if (label == SimulationResult.NoneLabel)
                            {
                                // As in the value table, None appears only with Share or Volume
                                // objectives. Its row here holds only errors, with "N/A" where a
                                // result or objective is missing.
                                if (allobjfunctions.ContainsAny(new[] { ObjectiveFunction.Share, ObjectiveFunction.Volume }))
                                {
                                    // write the none row (name + scores + levels)
                                    report.Write(SimulationResult.NoneLabel, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                                    foreach (var o in allobjfunctions)
                                    {
                                        ObjectivesResultItem osd = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);

                                        if (osd != null && osd.ContainsKey(o))
                                            report.Write(osd[o].Error, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                        else
                                            report.Write("N/A", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.Regular);
                                    }
                                }
                            }
                            else if (isnetted)
                            {
                                // Netted error rows follow the same styling rule: bold and
                                // highlighted when the search varied any grouped option.
                                string[] includedoptionlabels = scenario.Settings.NettedShareVariables[label];
                                var optionindices = scenario.Options.IndicesOf(x => includedoptionlabels.Contains(x.Label)).ToArray();

                                var usednettedshare = result.OptionVariableValues.Any(k => optionindices.Contains(k.Option));

                                var styles = usednettedshare ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;
                                var optioncolor = usednettedshare ? rgbvalue : default(System.Windows.Media.Color?);

                                // write the Netted Share label and statistics
                                report.Write(label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(optioncolor));
                                // Netted errors use Get with no fallback, like the netted values.
                                foreach (var o in allobjfunctions)
                                    report.Write(result.OptionResults.Get(segment, label)[o].Error, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(optioncolor));

                                // write "..." for each attribute
                                for (int a = 0; a < attinfo.Count; a++)
                                    report.Write("...", ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(optioncolor));
                            }
                            else
                            {
                                // write a normal option.
                                int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, label) == 0);
                                // Normal option error rows repeat the option's levels, so the
                                // error table can be read on its own.
                                var option = scenario.Options[optionidx];

                                var availablevariables = resultslist[0].OptionVariableValues.Select(k => k.Variable).OrderBy(a => a).ToArray();
                                var includedoption = result.OptionVariableValues.Any(k => k.Option == optionidx);
                                var styles = includedoption ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;

                                var option_color = includedoption ? rgbvalue : default(System.Windows.Media.Color?);

                                report.Write(label, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                foreach (var o in allobjfunctions)
                                    report.Write(result.OptionResults.Get(segment, label)[o].Error, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));

                                for (int a = 0; a < attinfo.Count; a++)
                                {
                                    var valuecheck = result.OptionVariableValues.Where(x => x.Option == optionidx && x.Variable == a);
                                    if (valuecheck.Any())
                                    {
                                        var tablevalue = valuecheck.Single().Value;

                                        // Levels are formatted and styled exactly as in the value
                                        // table.
                                        report.Write(FormatLevelValue(attinfo, a, tablevalue, interpolatedlevelvalues.Contains(a)), ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                    }
                                    else
                                    {
                                        report.Write(option[a], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                                    }
                                }
                            }

                            report.LineFeed();
                        }

                        // generate rows for target Netted Shares
                        if (scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                        {
                            // output values for each netted share
                            foreach (var key in SimulationResult.NettedShareLabels)
                            {
                                // Breakdowns repeat here with errors, under the same method and
                                // non-empty conditions as in the value table.
                                string[] includedoptionlabels = scenario.Settings.NettedShareVariables[key];

                                // write separator
                                report.LineFeed();
                                report.Write("Netted Share: " + key, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Bold);

                                // No extra padding cell here, because the error table has no
                                // separate standard-error column.
                                for (int i = 0; i < (allobjfunctions.Count() + attinfo.Count); i++)
                                    report.Write(string.Empty, ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.BottomBorder, null, ReportGridFontStyles.Regular);

                                report.LineFeed();

                                // output rows for options included in Netted Share
                                for (int j = 0; j < includedoptionlabels.Length; j++)
                                {
                                    // Member options are matched by label. Their name cells stay
                                    // unhighlighted, while the error and level cells use the
                                    // highlight when the search varied the option.
                                    int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, includedoptionlabels[j]) == 0);
                                    var option = scenario.Options[optionidx];

                                    var availablevariables = resultslist[0].OptionVariableValues.Select(k => k.Variable).OrderBy(a => a).ToArray();
                                    var includedoption = result.OptionVariableValues.Any(k => k.Option == optionidx);
                                    var styles = includedoption ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;

                                    var option_color = includedoption ? rgbvalue : default(System.Windows.Media.Color?);

                                    report.Write(includedoptionlabels[j], ReportGridContentType.Main, null, ReportGridAlignment.Left, ReportGridCellStyles.Shaded, null, styles);
                                    foreach (var o in allobjfunctions)
                                        report.Write(result.OptionResults.Get(segment, includedoptionlabels[j])[o].Error, o.ToCellStyle(scenario.Settings.SimulationMethod), null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, styles, ColorExtensions.ToDrawingColor(option_color));

                                    // Same level rule as every other option row: searched levels
                                    // are formatted and highlighted, and fixed ones come from the
                                    // scenario option.
                                    for (int a = 0; a < attinfo.Count; a++)
                                    {
                                        var valuecheck = result.OptionVariableValues.Where(x => x.Option == optionidx && x.Variable == a);
                                        if (valuecheck.Any())
                                        {
                                            var tablevalue = valuecheck.Single().Value;

                                            report.Write(FormatLevelValue(attinfo, a, tablevalue, interpolatedlevelvalues.Contains(a)), ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, styles, ColorExtensions.ToDrawingColor(option_color));
                                        }
                                        else
                                        {
                                            report.Write(option[a], ReportGridContentType.Main, null, ReportGridAlignment.Right, ReportGridCellStyles.Shaded, null, ReportGridFontStyles.Regular);
                                        }
                                    }

                                    // Each member option takes one row in the breakdown.
                                    report.LineFeed();
                                }
                            }
                        }
                    }
                }
                #endregion
            }

            // output the settings.
            SettingsTab(report, scenario, true, false);
        }
    }
}
