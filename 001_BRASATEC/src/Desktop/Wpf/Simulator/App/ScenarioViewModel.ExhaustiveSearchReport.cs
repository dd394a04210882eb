/*
 * Builds the product search results report: for each segment it adds a tab with warnings, a ranked
 * summary table, respondent counts and one detailed block per search result. The data comes from
 * the view model's SimulationResult, the Exercise pricing tables and the scenario's settings and
 * options. Everything is written cell by cell to an IReportGrid, in the order the Write and
 * LineFeed calls are made, so the order of headers and values must match column for column. Cells
 * that come from a result's OptionVariableValues are drawn bold in one fixed colour. A settings
 * tab is added once, after all segment tabs.
 */
using Prism.Mvvm;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = System.Windows.Media.Color;
using FontStyles = BRASATEC.Shared.ReportGrid.Abstractions.ReportGridFontStyles;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{

    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Writes every segment's search tabs, then the settings tab. The domrank counter,
        /// domrankmap and the column lists decided at the top are shared by the summary and detail
        /// sections of each segment, so any change to column order has to be made in the headers,
        /// the value rows and the netted member rows together.
        /// </summary>
        private void GenerateExhaustiveSearchReport(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
        {
            // labels gives the row order of each detail table (options, netted shares and None),
            // and slabels gives the segments, one tab each.
            var labels = SimulationResult.MainReportLabels.ToArray();
            var slabels = SimulationResult.SegmentLabels.ToArray();
            // The Contains test runs first so SegmentCounts is only indexed when the key exists.
            // An internal Other segment with zero respondents is dropped, so it gets no tab.
            if(SimulationResult.SegmentLabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
            {
                slabels = SimulationResult.SegmentLabels.Where(l => l != "Other@INTERNAL").ToArray();
            }
            // && binds tighter than ||, so weights are printed when a weighting variable is named
            // and is not "None" in any letter case, or when respondent weights were used. For
            // example, WeightingVariable "none" with UsingRespondentWeights false gives false, and
            // an empty variable with UsingRespondentWeights true gives true.
            var printweights = !string.IsNullOrEmpty(scenario.Settings.WeightingVariable) && string.Compare(scenario.Settings.WeightingVariable,"None",ignoreCase:true) != 0 || SimulationResult.UsingRespondentWeights;
            var searchobjectives = SimulationResult.SearchObjectives;
            // reportobjectives lists the columns of the detail tables and is built from the search
            // objectives and the report objectives through the Join extension.
            // reportonlyobjectives holds the report objectives that were not searched on, and adds
            // extra columns only in the single-option summary.
            var reportobjectives = SimulationResult.SearchObjectives.Join(SimulationResult.ReportObjectives, true).ToArray();
            var reportonlyobjectives = SimulationResult.ReportObjectives.Except(searchobjectives).ToArray();
            // When the simulation method does not allow volume, volume is removed from both
            // column lists, so no Volume column appears even if it was requested.
            if(!scenario.Settings.SimulationMethod.AllowsVolume())
            {
                reportobjectives = reportobjectives.Except(new[]{ObjectiveFunction.Volume}).AsArray();
                reportonlyobjectives = reportonlyobjectives.Except(new[]{ObjectiveFunction.Volume}).AsArray();
            }
            // Collects the attribute indices that carry interpolated values as doubles. The later
            // uniqueVars.Contains(a) with an int a is then compared as a double, which is why the
            // price attribute is cast before it is added.
            var uniqueVars = SimulationResult.OptionVariablesWithInterpolatedValues.Select(x=>x.Item2).Distinct().ToList();
            // Incremental price tables add their price attribute to the interpolated set, so
            // that attribute is formatted as interpolated too.
            if(Exercise.PricingInfo.HasIncrementalPricingTables)
            {
                for(int i = 0; i < Exercise.PricingInfo.TableCount; i++)
                {
                    // Only incremental price tables add to the set. Other table types are skipped.
                    var pricinginfo = Exercise.PricingInfo.GetTable(i);
                    if(pricinginfo.Type == PricingTableType.IncrementalPrice)
                    {
                        uniqueVars.Add((double)pricinginfo.PriceAttribute);
                    }
                }  
            }
            // A fully opaque colour used both as the text colour of highlighted summary cells and
            // as the fill passed for highlighted detail rows.
            var interpolatedcolor = Color.FromArgb(0xFF, 0x4F, 0x81, 0xBD);            
            // Int32.MaxValue lets Take return every result when no limit is set.
            int maxresults = Int32.MaxValue;
            if(scenario.Settings.SearchSettings.LimitResults)
            {
                // Math.Max keeps the limit at one or more. A SetsToReport of 0 or less still
                // reports one result.
                maxresults = Math.Max(1,scenario.Settings.SearchSettings.SetsToReport);
            }
            // Each segment gets its own tab and fully repeats the summary and detail layout,
            // including the warnings.
            foreach(var segment in slabels)
            {
                // domrankmap starts null and is filled through the ref argument. The
                // multi-objective branches below index it by result.ID, so they depend on
                // GetSortedSearchResults having set it.
                Dictionary<string, int> domrankmap = null;
                // Results come back sorted, and Take keeps the first maxresults of them. The
                // running domrank numbering below follows this order.
                var results = SimulationResult.GetSortedSearchResults(segment, searchobjectives, GlobalApplicationProperties.SimulatorConfiguration, ref domrankmap).Take(maxresults).ToArray();
                // With a single segment the tab and title carry no segment name. With several
                // segments, FixSegmentLabel makes each name against the full label list.
                if(slabels.Count() == 1)
                {
                    report.AddTab("Search Results");
                    report.Write("Simulation Results", fontSize:24, fontStyles: FontStyles.Bold);
                }
                else
                {
                    report.AddTab($"Search Results ({segment.FixSegmentLabel(slabels)})");
                    report.Write($"Simulation Results ({segment.FixSegmentLabel(slabels)})", fontSize:24, fontStyles: FontStyles.Bold);
                }
                if(SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
                {
                    // Distinct removes repeated warnings, and each remaining warning goes on its
                    // own line.
                    foreach(var warning in SimulationResult.Warnings.Distinct())
                    {
                        report.LineFeed(1);
                        // A "[BLACK]" prefix is stripped and the rest is written in the default
                        // colour. Every other warning is written in dark red.
                        if(warning.StartsWith("[BLACK]"))
                        {
                            report.Write(warning.Substring("[BLACK]".Length));
                        }
                        else
                        {
                            report.Write(warning, foreColor: System.Windows.Media.Colors.DarkRed.ToDrawingColor());
                        }
                    }
                }
                // domrank numbers results from 1 when only one objective is searched. It counts up
                // through the summary and is reset before the details so both sections number
                // alike.
                int domrank = 1;
                // Only the first result is checked. If all of its varied values belong to one
                // option, the summary also shows report-only objectives and that option's
                // attribute levels. Otherwise it shows only the objective scores. results.First()
                // throws when the segment has no results.
                if (results.First().OptionVariableValues.Select(k => k.Option).Distinct().Count() == 1)
                {
                    report.LineFeed(2);
                    report.Write("Summary", fontSize: 18, fontStyles: FontStyles.Bold);
                    report.LineFeed(2);
                    // Several objectives give a domination rank plus the result's own Index. One
                    // objective gives a plain running result number.
                    if (searchobjectives.Count() > 1)
                    {
                        report.Write("Domination Rank", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                        report.Write("Result Index", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    else
                    {
                        report.Write("Result", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    foreach (var s in searchobjectives)
                    {
                        report.Write(s.ToReportTitle(scenario.Settings.SimulationMethod), cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    foreach (var ro in reportonlyobjectives)
                    {
                        report.Write(ro.ToReportTitle(scenario.Settings.SimulationMethod), cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    // One header per attribute, in attinfo order, matching the level cells written
                    // per result below.
                    for (int i = 0; i < attinfo.Count; i++)
                    {
                        report.Write(attinfo[i].Label, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    report.LineFeed(1);
                    // Single is valid here because the check above found exactly one distinct
                    // option among the first result's varied values.
                    int optionidx = results.First().OptionVariableValues.Select(k => k.Option).Distinct().Single();
                    // The option index is a position in OptionLabels, and the label at that
                    // position is used to find the scenario option and its results.
                    string optionlabel = SimulationResult.OptionLabels.ToArray()[optionidx];
                    // Matches labels with string.Compare (culture-sensitive, case-sensitive).
                    // First throws if no scenario option has that label.
                    var option = scenario.Options.Where(o => string.Compare(o.Label, optionlabel) == 0).First();
                    foreach(var result in results)
                    {
                        if(searchobjectives.Count() > 1)
                        {
                            // The rank comes from domrankmap and may repeat across results, while
                            // Index identifies the result itself.
                            report.Write(domrankmap[result.ID], alignment: ReportGridAlignment.Right);
                            report.Write(result.Index, alignment: ReportGridAlignment.Right);
                        }
                        else
                        {
                            // Post-increment writes 1, 2, 3… in sorted order.
                            report.Write(domrank++, alignment: ReportGridAlignment.Right);
                        }
                        // scores is read in parallel with searchobjectives, so scores[a] is
                        // formatted with the cell style of searchobjectives[a]. Both must have the
                        // same length and order.
                        var scores = result.ObjectiveScores[segment];
                        for (int a = 0; a < scores.Count(); a++)
                        {
                            report.Write(scores[a], searchobjectives[a].ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                        }
                        foreach(var ro in reportonlyobjectives)
                        {
                            // Report-only objectives are read from the varied option's own results
                            // for this segment, not from the scores list.
                            report.Write(result.OptionResults.Get(segment,optionlabel)[ro].Value, ro.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                        }
                        for (int a = 0; a < attinfo.Count; a++)
                        {
                            // An attribute the search varied for this option shows its found
                            // level, formatted and highlighted. Otherwise the option's fixed level
                            // option[a] is written without highlight.
                            if(result.OptionVariableValues.Any(x=>x.Option == optionidx && x.Variable == a))
                            {
                                // Single expects exactly one varied value per option and attribute
                                // pair. Any test above makes sure at least one exists.
                                var levelValue = result.OptionVariableValues.Where(x=>x.Option == optionidx && x.Variable == a).Single().Value;
                                // interpolated is true when the attribute index is in uniqueVars,
                                // so FormatLevelValue formats interpolated and incremental price
                                // attributes differently from plain levels.
                                report.Write(FormatLevelValue(attinfo,a,levelValue,interpolated: uniqueVars.Contains(a)), foreColor: interpolatedcolor.ToDrawingColor(), alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold, fontStyles: FontStyles.Bold);
                            }
                            else
                            {
                                report.Write(option[a], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                            }
                        }
                        report.LineFeed(1);
                    }
                    report.LineFeed(1);
                } else {
                    report.LineFeed(2);
                    report.Write("Summary", fontSize: 18, fontStyles: FontStyles.Bold);
                    report.LineFeed(2);
                    if (searchobjectives.Count() > 1)
                    {
                        report.Write("Domination Rank", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                        report.Write("Result Index", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    else
                    {
                        report.Write("Result", cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    foreach (var s in searchobjectives)
                    {
                        report.Write(s.ToReportTitle(scenario.Settings.SimulationMethod), cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    report.LineFeed(1);
                    foreach (var result in results)
                    {
                        if(searchobjectives.Count() > 1)
                        {
                            report.Write(domrankmap[result.ID], alignment: ReportGridAlignment.Right);
                            report.Write(result.Index, alignment: ReportGridAlignment.Right);
                        }
                        else
                        {
                            // The same post-increment numbering as the single-option summary.
                            report.Write(domrank++, alignment: ReportGridAlignment.Right);
                        }
                        var scores = result.ObjectiveScores[segment];
                        for (int a = 0; a < scores.Count(); a++)
                        {
                            report.Write(scores[a], searchobjectives[a].ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                        }
                        report.LineFeed(1);
                    }
                    report.LineFeed(1);
                }
                // The note is written only when a limit was set and fewer results were returned
                // than requested. Its wording depends on the algorithm, and other algorithms get
                // no note.
                if (Settings.SearchSettings.LimitResults && results.Count() < Settings.SearchSettings.SetsToReport)
                {
                    if (Settings.SearchSettings.SearchAlgorithm == Analysis.Simulation.Conjoint.SearchAlgorithm.Exhaustive)
                    {
                        report.Write("Note: the number of requested solutions exceeded the total possible combinations.  All feasible results are displayed.");
                        report.LineFeed(2);
                    }
                    else if (Settings.SearchSettings.SearchAlgorithm == Analysis.Simulation.Conjoint.SearchAlgorithm.Genetic)
                    {
                        report.Write("Note: the number of requested solutions exceeded the population size.  The results for the population in the final generation are displayed.");
                        report.LineFeed(2);
                    }
                }
                // Resets numbering so "Product Search Result #n" matches the summary's result
                // numbers.
                domrank = 1;
                report.Write("Details", fontSize: 18, fontStyles: FontStyles.Bold);
                // Respondent counts, weights and effective sample size are only shown for
                // individual utilities.
                if(utilityType == UtilityType.Individual)
                {                    
                    report.LineFeed(2);
                    report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                    // Segment counts, weights and ESS are all looked up by the same segment label
                    // that names the tab.
                    report.Write(SimulationResult.SegmentCounts[segment], alignment: ReportGridAlignment.Right);
                    if(printweights)
                    {
                        report.LineFeed(1);
                        report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                        report.Write(SimulationResult.SegmentWeights[segment], alignment: ReportGridAlignment.Right);
                        report.LineFeed(1);
                        report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                        report.Write(SimulationResult.SegmentESS[segment], alignment: ReportGridAlignment.Right);
                    }
                }
                // Each result gets its own block: a title, a table of every label row, optional
                // netted member rows and, with several objectives, a separate standard error
                // table.
                foreach(var result in results)
                {
                    report.LineFeed(2);
                    if(searchobjectives.Count() > 1)
                    {
                        // The title pairs the result's Index with its domination rank from
                        // domrankmap, the same values the summary shows.
                        report.Write($"Product Search Result #{result.Index} (Domination Rank {domrankmap[result.ID]})", fontStyles: FontStyles.Bold);
                    }
                    else
                    {
                        report.Write($"Product Search Result #{domrank++}", fontStyles: FontStyles.Bold);
                    }
                    report.LineFeed(1);
                    report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    foreach (var s in reportobjectives)
                    {
                        report.Write(s.ToReportTitle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    // With exactly one report objective its standard error sits in an extra column
                    // of the same table. With several objectives the errors go to the separate
                    // table written further down instead.
                    if(reportobjectives.Count() == 1)
                    {
                        report.Write("Standard Error", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    for (int i = 0; i < attinfo.Count; i++)
                    {
                        report.Write(attinfo[i].Label, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                    }
                    report.LineFeed(1);
                    // Rows follow MainReportLabels. Each label is either the None alternative, a
                    // netted share made of several options, or a single scenario option, and each
                    // kind is written differently.
                    foreach(var label in labels)
                    {
                        bool netted = SimulationResult.NettedShareLabels.Contains(label);
                        // The None row is shown only when share or volume is reported.
                        // Values missing for None are written as "N/A", not thrown.
                        if(label == SimulationResult.NoneLabel)
                        {
                            if (reportobjectives.ContainsAny(new[] { ObjectiveFunction.Volume, ObjectiveFunction.Share }))
                            {
                                report.Write(SimulationResult.NoneLabel, cellStyles: ReportGridCellStyles.Bold);
                                foreach(var s in reportobjectives)
                                {
                                    // GetOrDefault can return null, and the item may lack this
                                    // objective. Either case writes "N/A" so the row keeps its
                                    // column count.
                                    var item = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);
                                    if(item != null && item.ContainsKey(s))
                                    {
                                        report.Write(item[s].Value, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                                    }
                                    else
                                    {
                                        report.Write("N/A", alignment: ReportGridAlignment.Right);
                                    }
                                }
                                // The extra error column exists only for a single report
                                // objective, which keeps this row as wide as the header.
                                if (reportobjectives.Count() == 1)
                                {
                                    var s = reportobjectives.First();
                                    var item = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);
                                    if(item != null && item.ContainsKey(s))
                                    {
                                        report.Write(item[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                                    }
                                    else
                                    {
                                        report.Write("N/A", alignment: ReportGridAlignment.Right);
                                    }
                                }
                            }
                        }
                        else if(netted)
                        {
                            // A netted label maps to its member option labels, and the row is
                            // highlighted if the result varied any member option.
                            var includedoptionlabels = scenario.Settings.NettedShareVariables[label];
                            var includedoptionindices = scenario.Options.IndicesOf(x => includedoptionlabels.Contains(x.Label)).ToArray();
                            var interpolatedoption = result.OptionVariableValues.Any(k=>includedoptionindices.Contains(k.Option));
                            var optionColor = interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                            // fillColor is null when no member was varied, and it is passed on as
                            // the text colour of the row.
                            Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                            report.Write(label, alignment: ReportGridAlignment.Left, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                            foreach (var s in reportobjectives)
                            {
                                // Unlike the None row, Get is used here, so a netted label is
                                // expected to have results for every report objective.
                                report.Write(result.OptionResults.Get(segment,label)[s].Value, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                            }
                            if(reportobjectives.Count() == 1)
                            {
                                var s = reportobjectives.First();
                                report.Write(result.OptionResults.Get(segment,label)[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                            }
                            // A netted row aggregates several options, so it has no single
                            // attribute levels. Each attribute column gets "..." instead.
                            for (int i = 0; i < attinfo.Count; i++)
                            {
                                report.Write("...", alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                            }
                        }
                        else
                        {
                            // Finds the scenario option by exact label. Its index is compared with
                            // the Option field of the varied values to decide the highlighting and
                            // the level cells.
                            int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, label) == 0);
                            var option = scenario.Options[optionidx];
                            // A row is highlighted when the result varied any attribute of this
                            // option, even though only the varied attributes show the found
                            // levels.
                            var interpolatedoption = result.OptionVariableValues.Any(k=>k.Option == optionidx);
                            var optionColor = interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                            Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                            report.Write(label, alignment: ReportGridAlignment.Left, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                            foreach (var s in reportobjectives)
                            {
                                report.Write(result.OptionResults.Get(segment,label)[s].Value, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                            }
                            if(reportobjectives.Count() == 1) 
                            {
                                var s = reportobjectives.First();
                                report.Write(result.OptionResults.Get(segment,label)[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                            }
                            for (int a = 0; a < attinfo.Count; a++)
                            {
                                if(result.OptionVariableValues.Any(x=>x.Option == optionidx && x.Variable == a))
                                {
                                    var levelValue = result.OptionVariableValues.Where(x=>x.Option == optionidx && x.Variable == a).Single().Value;
                                    report.Write(FormatLevelValue(attinfo,a,levelValue,interpolated: uniqueVars.Contains(a)), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                }
                                else
                                {
                                    // Fixed levels are written without the highlight font and
                                    // colour, even inside a highlighted row.
                                    report.Write(option[a], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                                }
                            }
                        }
                        report.LineFeed(1);
                    }
                    // Member breakdowns of netted shares are skipped for Purchase Likelihood and Total Utility
                    // methods.
                    if(scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                    {
                        foreach(var optionlabel in SimulationResult.NettedShareLabels)
                        {
                            var includedoptionlabels = scenario.Settings.NettedShareVariables[optionlabel];
                            report.LineFeed(1);
                            report.Write($"Netted Share: {optionlabel}", cellStyles: ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                            // Header padding equals the main table's value columns. For example, 2
                            // report objectives and 3 attributes give 5 cells, and 1 objective and
                            // 3 attributes give 1 + 3 + 1 = 5, counting the inline Standard Error
                            // column.
                            var ncolumns = reportobjectives.Count() + attinfo.Count + (reportobjectives.Count() == 1 ? 1 : 0);
                            for(int i = 0; i < ncolumns; i++)
                            {
                                // The empty cells carry the same cell style as the header text
                                // across the table's width.
                                report.Write(string.Empty, cellStyles: ReportGridCellStyles.Sudden_End_Only);
                            }
                            report.LineFeed(1);
                            for(int labelidx = 0; labelidx < includedoptionlabels.Length; labelidx++)
                            {
                                // Each member label is found again in scenario.Options by exact
                                // label, and IndexOf gives the index that the varied values are
                                // matched against.
                                int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, includedoptionlabels[labelidx]) == 0);
                                var option = scenario.Options[optionidx];
                                var interpolatedoption = result.OptionVariableValues.Any(k=>k.Option == optionidx);
                                var optionColor = interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                                Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                                report.Write(includedoptionlabels[labelidx], alignment: ReportGridAlignment.Left, fontStyles: optionColor, cellStyles: ReportGridCellStyles.Bold);
                                foreach (var s in reportobjectives)
                                {
                                    // Member values use Get with the member's own label, so each
                                    // member option needs results in this segment.
                                    report.Write(result.OptionResults.Get(segment,includedoptionlabels[labelidx])[s].Value, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                }
                                if(reportobjectives.Count() == 1) 
                                {
                                    var s = reportobjectives.First();
                                    report.Write(result.OptionResults.Get(segment,includedoptionlabels[labelidx])[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                }
                                for (int a = 0; a < attinfo.Count; a++)
                                {
                                    if(result.OptionVariableValues.Any(x=>x.Option == optionidx && x.Variable == a))
                                    {
                                        var levelValue = result.OptionVariableValues.Where(x=>x.Option == optionidx && x.Variable == a).Single().Value;
                                        report.Write(FormatLevelValue(attinfo,a,levelValue,interpolated: uniqueVars.Contains(a)), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                    }
                                    else
                                    {
                                        report.Write(option[a], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                                    }
                                }
                                report.LineFeed(1);
                            }

                        }
                    }
                    // With several report objectives the standard errors get their own table, with
                    // the same rows and attribute columns but Error in place of Value.
                    if(reportobjectives.Count() > 1)
                    {
                        report.LineFeed(1);
                        report.Write("Standard Errors", fontStyles: FontStyles.Bold);
                        report.LineFeed(1);
                        report.Write("Label", alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                        foreach (var s in reportobjectives)
                        {
                            report.Write(s.ToReportTitle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                        }
                        for (int i = 0; i < attinfo.Count; i++)
                        {
                            report.Write(attinfo[i].Label, alignment: ReportGridAlignment.Left, cellStyles: ReportGridCellStyles.Bold | ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                        }
                        report.LineFeed(1);
                        foreach(var label in labels)
                        {
                            bool netted = SimulationResult.NettedShareLabels.Contains(label);
                            // In this table the None row has one error cell per objective and no
                            // extra Standard Error column, which matches its header.
                            if(label == SimulationResult.NoneLabel)
                            {
                                if (reportobjectives.ContainsAny(new[] { ObjectiveFunction.Volume, ObjectiveFunction.Share }))
                                {
                                    report.Write(SimulationResult.NoneLabel, cellStyles: ReportGridCellStyles.Bold);
                                    foreach(var s in reportobjectives)
                                    {
                                        var item = result.OptionResults.GetOrDefault(segment, SimulationResult.NoneLabel);
                                        if(item != null && item.ContainsKey(s))
                                        {
                                            report.Write(item[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right);
                                        }
                                        else
                                        {
                                            report.Write("N/A", alignment: ReportGridAlignment.Right);
                                        }
                                    }
                                }
                            }
                            else if(netted)
                            {
                                var includedoptionlabels = scenario.Settings.NettedShareVariables[label];
                                var includedoptionindices = scenario.Options.IndicesOf(x => includedoptionlabels.Contains(x.Label)).ToArray();
                                var interpolatedoption = result.OptionVariableValues.Any(k=>includedoptionindices.Contains(k.Option));
                                var optionColor =interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                                Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                                report.Write(label, alignment: ReportGridAlignment.Left, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                foreach (var s in reportobjectives)
                                {
                                    // Netted rows show each objective's Error and keep "..." in
                                    // the attribute columns, as in the value table.
                                    report.Write(result.OptionResults.Get(segment,label)[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                }
                                for (int i = 0; i < attinfo.Count; i++)
                                {
                                    report.Write("...", alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                }
                            }
                            else
                            {
                                int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, label) == 0);
                                var option = scenario.Options[optionidx];
                                var interpolatedoption = result.OptionVariableValues.Any(k=>k.Option == optionidx);
                                var optionColor = interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                                Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                                report.Write(label, alignment: ReportGridAlignment.Left, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                foreach (var s in reportobjectives)
                                {
                                    // Option rows write Error per objective. The attribute cells
                                    // repeat those of the value table so the two tables line up.
                                    report.Write(result.OptionResults.Get(segment,label)[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                }
                                for (int a = 0; a < attinfo.Count; a++)
                                {
                                    if(result.OptionVariableValues.Any(x=>x.Option == optionidx && x.Variable == a))
                                    {
                                        var levelValue = result.OptionVariableValues.Where(x=>x.Option == optionidx && x.Variable == a).Single().Value;
                                        report.Write(FormatLevelValue(attinfo,a,levelValue,interpolated: uniqueVars.Contains(a)), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                    }
                                    else
                                    {
                                        report.Write(option[a], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                                    }
                                }
                            }
                            report.LineFeed(1);
                        }
                        // The netted member breakdown is repeated for errors under the same
                        // simulation method rule as the value table.
                        if(scenario.Settings.NettedShareVariables.Count > 0 && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
                        {
                            foreach(var optionlabel in SimulationResult.NettedShareLabels)
                            {
                                var includedoptionlabels = scenario.Settings.NettedShareVariables[optionlabel];
                                report.LineFeed(1);
                                report.Write($"Netted Share: {optionlabel}", cellStyles: ReportGridCellStyles.Sudden_End_Only, fontStyles: FontStyles.Bold);
                                // No +1 here because this branch only runs with more than one
                                // report objective, so there is no inline error column. For
                                // example, 2 objectives and 3 attributes give 5 padding cells.
                                var ncolumns = reportobjectives.Count() + attinfo.Count;
                                for(int i = 0; i < ncolumns; i++)
                                {
                                    report.Write(string.Empty, cellStyles: ReportGridCellStyles.Sudden_End_Only);
                                }
                                report.LineFeed(1);
                                for(int labelidx = 0; labelidx < includedoptionlabels.Length; labelidx++)
                                {
                                    int optionidx = scenario.Options.IndexOf(x => string.Compare(x.Label, includedoptionlabels[labelidx]) == 0);
                                    var option = scenario.Options[optionidx];
                                    var interpolatedoption = result.OptionVariableValues.Any(k=>k.Option == optionidx);
                                    var optionColor = interpolatedoption ? FontStyles.Bold : FontStyles.Regular;
                                    Color? fillColor = interpolatedoption ? interpolatedcolor : default(Color?);
                                    report.Write(includedoptionlabels[labelidx], alignment: ReportGridAlignment.Left, fontStyles: optionColor, cellStyles: ReportGridCellStyles.Bold);
                                    foreach (var s in reportobjectives)
                                    {
                                        // Member rows write the Error of each report objective,
                                        // read from the member's own results.
                                        report.Write(result.OptionResults.Get(segment,includedoptionlabels[labelidx])[s].Error, s.ToCellStyle(scenario.Settings.SimulationMethod), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor());
                                    }
                                    for (int a = 0; a < attinfo.Count; a++)
                                    {
                                        if(result.OptionVariableValues.Any(x=>x.Option == optionidx && x.Variable == a))
                                        {
                                            var levelValue = result.OptionVariableValues.Where(x=>x.Option == optionidx && x.Variable == a).Single().Value;
                                            report.Write(FormatLevelValue(attinfo,a,levelValue,interpolated: uniqueVars.Contains(a)), alignment: ReportGridAlignment.Right, fontStyles: optionColor, foreColor: fillColor.ToDrawingColor(), cellStyles: ReportGridCellStyles.Bold);
                                        }
                                        else
                                        {
                                            report.Write(option[a], alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Bold);
                                        }
                                    }
                                    report.LineFeed(1);
                                }

                            }
                        }
                    }
                }
            }
            // Runs once after every segment tab has been written, so the settings tab comes last
            // in the report.
            SettingsTab(report, scenario, true, false);
        }
    }
}
