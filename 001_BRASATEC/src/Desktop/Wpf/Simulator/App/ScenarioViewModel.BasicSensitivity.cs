/*
 * Builds the sensitivity-analysis report in a report grid, with one tab for each attribute that
 * any sensitivity run changed. It first turns every run's option/variable/value triples into
 * SensitivityRunItem rows, then groups those rows by attribute and writes each tab in order:
 * warnings, an optional summary section per segment and objective, segment sizes, and a details
 * table for each run and objective. All results, labels, segment counts and warnings are read from
 * the SimulationResult member. The scenario supplies netted-share definitions and base option
 * values. The summary shares one header row of levels when every varied product and net covers the
 * same sorted value list; otherwise each product and net gets its own header row.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App
{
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
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    internal partial class ScenarioViewModel : Prism.Mvvm.BindableBase
    {
        /// <summary>
        /// Writes all sensitivity tabs into report. attinfo supplies attribute labels and level
        /// formatting by attribute index. objectives sets the objective tables written in both
        /// sections. utilityType decides whether segment sizes appear. Nothing is returned; every
        /// output goes through report, in the order the calls are made, so reordering
        /// Write/LineFeed calls changes the grid layout.
        /// </summary>
        private void BasicSensitivity(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, ObjectiveFunction[] objectives, UtilityType utilityType)
        {
            // Counted over all segment labels before the empty Other@INTERNAL segment is dropped
            // below, so this can be true even when segmentsToReport ends up with a single entry.
            // It selects between the single-segment and multi-segment layouts for segment sizes
            // and details.
            bool moreThanOneSegmentSelected = SimulationResult.SegmentLabels.Count() > 1;

            string[] segmentsToReport = SimulationResult.SegmentLabels.ToArray();

            // The internal Other segment is dropped only when it holds zero respondents; a
            // non-empty Other segment stays and is reported like any other segment.
            if (segmentsToReport.Contains("Other@INTERNAL"))
            {
                if (SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
                {
                    segmentsToReport = segmentsToReport.Where(l => (l != "Other@INTERNAL")).ToArray();
                }
            }

            // Weighted rows (weighted total and effective sample size) appear when a weighting
            // variable is named and is not "None" (case-insensitive), or when the result itself
            // reports respondent weights. An empty or null name alone does not turn weighting off
            // if UsingRespondentWeights is set.
            bool usingWeights = (!string.IsNullOrEmpty(scenario.Settings.WeightingVariable) && string.Compare(scenario.Settings.WeightingVariable, "None", true) != 0) || SimulationResult.UsingRespondentWeights;

            // Fill/font colour for detail rows whose levels were set by the run and whose option
            // is not prohibited; prohibited rows use red instead.
            Color altLevelColor = Color.FromArgb(255, 79, 129, 189);

            // Net labels are copied into a fresh list, so a null NettedShareLabels becomes an
            // empty list and every net loop below simply does nothing.
            List<string> nets = new List<string>();

            if(SimulationResult.NettedShareLabels != null)
            {
                nets.AddRange(SimulationResult.NettedShareLabels);
            }

            // Only the attribute index (Item2) of each interpolated option/attribute pair is kept,
            // so an attribute counts as interpolated for the summary headers if any option
            // interpolates it. The details section instead checks the exact option and attribute
            // pair.
            List<double> interpolatedAttributes = SimulationResult
                .OptionVariablesWithInterpolatedValues
                .Select(x => x.Item2)
                .Distinct()
                .ToList();

            // Flattens every run into one item per option/variable/value triple. For example,
            // three runs that each set option 0's attribute 2 to 1, 2 and 3 yield three items with
            // Attribute 2 and Values 1, 2, 3, each carrying its own RunID.
            List<SensitivityRunItem> run_items = new List<SensitivityRunItem>();
            for (int i = 0; i < SimulationResult.SensitivityResultCount; i++)
            {
                // Run info is fetched by position 0..SensitivityResultCount-1; its ID, not the
                // position, is what later indexes Results.
                SimulationResult.SensitivityRunInfo run_info = SimulationResult.GetSensitivityRunInfo(i);
                foreach (OptionVariableValueTuple t in run_info.OptionVariableValues)
                {
                    // IsProhibited is false when the run has no prohibited list (null), and true
                    // only when that list contains this option's index.
                    SensitivityRunItem item = new SensitivityRunItem
                    {
                        RunID = run_info.ID,
                        Product = t.Option,
                        Attribute = t.Variable,
                        Value = t.Value,
                        IsProhibited = run_info.ProhibitedConcepts?.Contains(t.Option) ?? false,
                    };
                    run_items.Add(item);
                }
            }
            // One tab per attribute, in ascending attribute index. Attributes that no run changed
            // produce no tab at all.
            foreach (IGrouping<int, SensitivityRunItem> grp in run_items.GroupBy(x => x.Attribute).OrderBy(g => g.Key))
            {
                // att is the attribute index used for attinfo, for level formatting and to pick
                // the runs shown in the details section.
                int att = grp.Key;
                // Products are the option indices varied on this attribute, distinct and
                // ascending; they index into the option label arrays below.
                int[] prods = grp.Select(x => x.Product).Distinct().OrderBy(p => p).ToArray();

                // values is the sorted union of all levels tried for this attribute across every
                // product. It becomes the shared header row when orderedValues holds.
                double[] values = grp.Select(x => x.Value).Distinct().OrderBy(v => v).ToArray();

                // Maps a net label to the option indices of its members that were varied on this
                // attribute. Only these nets get summary rows; the details section lists every
                // net.
                Dictionary<string, int[]> dicNetsToReport = new Dictionary<string, int[]>();
                // For each net and product, restrict to only the one-list-based items (levels or nets) that are in this report. (Not all levels need to be in the report.)
                foreach (string net in nets)
                {
                    // A net's member option labels come from the scenario settings and are turned
                    // into indices by searching OptionLabels. A net is kept only if at least one
                    // member is among prods, and its entry is then limited to those varied
                    // members.
                    string[] prodlabels = scenario.Settings.NettedShareVariables[net];
                    int[] reportnets = SimulationResult.OptionLabels.IndicesOf(l => prodlabels.Contains(l)).ToArray();
                    if (reportnets.Any(x => prods.Contains(x)))
                    {
                        dicNetsToReport[net] = reportnets.Where(x => prods.Contains(x)).ToArray();
                    }
                }

                // Stays true only while every product and every net, with its values sorted,
                // compares true with the shared values list through CompareTo. When it is false,
                // the summary drops the shared header and gives each product and net its own
                // header row.
                bool orderedValues = true;

                // The checks are repeated once per objective. With an empty objectives array no
                // comparison runs at all, and the flag stays true.
                foreach (var dps in objectives)
                {
                    foreach (var prod in prods)
                    {
                        // Each product's own levels for this attribute, sorted ascending, are
                        // checked against the combined levels of all products.
                        orderedValues &= grp.Where(x => x.Product == prod).OrderBy(x => x.Value).Select(x => x.Value).CompareTo(values);
                    }

                    foreach (var net in dicNetsToReport.Keys)
                    {
                        // For a net, member items are grouped by value and one item is kept per
                        // value, so two members varied to the same level count once before the
                        // sorted list is checked.
                        orderedValues &= grp.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).Select(x => x.Value).CompareTo(values);
                    }
                }


                // The attribute label names the tab and is also the text used to match
                // attribute-specific warnings below.
                string att_label = attinfo[att].Label;
                report.AddTab(att_label);
                {
                    // Duplicate warnings are written once. A warning that contains "Warning for
                    // attribute" appears only on the tab whose label occurs in its text (a
                    // substring test), with the attribute prefix shortened to "Warning: ". Any
                    // other warning is repeated on every tab.
                    if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
                    {
                        bool add = false;
                        foreach (string wrn in SimulationResult.Warnings.Distinct())
                        {
                            if (wrn.Contains("Warning for attribute"))
                            {
                                if (wrn.Contains(att_label))
                                {
                                    report.Write(wrn.Replace($"Warning for attribute '{att_label}': ", "Warning: "), foreColor: Colors.DarkRed.ToDrawingColor());
                                    report.LineFeed(1);
                                    add = true;
                                }
                            }
                            else
                            {
                                report.Write(wrn, foreColor: Colors.DarkRed.ToDrawingColor());
                                report.LineFeed(1);
                                add = true;
                            }
                        }
                        // An extra blank line separates the warning block from the title, but only
                        // when at least one warning was actually written on this tab.
                        if (add)
                        {
                            report.LineFeed(1);
                        }
                    }

                    report.Write("Simulation Results", fontSize: 24, fontStyles: ReportGridFontStyles.Bold);
                    report.LineFeed(2);

                    // The summary section is written when values line up across products, or for
                    // any sensitivity method other than Parallel. Under Parallel with uneven
                    // values, only the details section follows.
                    if (orderedValues || scenario.Settings.SearchSettings.SensitivityMethod != SensitivityMethod.Parallel)
                    {
                        // With a single reported segment the heading is just "Summary" followed by
                        // two line feeds; with several, each segment's heading carries its
                        // fixed-up label and only one line feed.
                        foreach (var segment in segmentsToReport)
                        {
                            if (segmentsToReport.Count() == 1)
                            {
                                report.Write("Summary", fontSize: 18, foreColor: null, fontStyles: ReportGridFontStyles.Bold);
                                report.LineFeed(2);
                            }
                            else
                            {
                                report.Write($"Results Summary ({segment.FixSegmentLabel(segmentsToReport)})", fontSize: 18, foreColor: null, fontStyles: ReportGridFontStyles.Bold);
                                report.LineFeed(1);
                            }

                            foreach (var dps in objectives)
                            {
                                // Title of the objective, formatted for the scenario's simulation
                                // method; it heads each objective's summary block.
                                var objname = dps.ToReportTitle(scenario.Settings.SimulationMethod, true);

                                // A fresh copy of the option labels is taken for each objective,
                                // so filtering "None" out for one objective does not carry over to
                                // the next. prod values index into this array.
                                string[] astrOptionLabels = SimulationResult.OptionLabels.ToArray();

                                // The None option keeps its row label only for Share and
                                // Volume. For every other objective the label "None"
                                // is removed from the list before rows are looked up.
                                switch (dps)
                                {
                                    case ObjectiveFunction.Share:
                                    case ObjectiveFunction.Volume:
                                        break;
                                    default:
                                        astrOptionLabels = astrOptionLabels.Where(t => t != "None").ToArray();
                                        break;
                                }

                                // Number format for the value cells, derived from the objective
                                // and simulation method, so shares, volumes and other objectives
                                // can be displayed differently.
                                var valcellstyle = SimulatorGridCellStyleExtensions.ToCellStyle(dps, scenario.Settings.SimulationMethod);

                                report.Write(objname, ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Bold);
                                report.LineFeed(1);

                                // Shared-header layout: one "Label" row lists every level in
                                // values, then one row per product and one per net. These rows
                                // line up with the header because orderedValues proved that each
                                // of them covers exactly the same sorted levels.
                                if (orderedValues)
                                {
                                    report.Write("Label", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);

                                    foreach (var dVal in values)
                                    {
                                        // Levels of an interpolated attribute are formatted
                                        // through FormatLevelValue with the interpolation flag
                                        // set, so in-between values print differently from table
                                        // levels.
                                        report.Write(FormatLevelValue(attinfo, att, dVal, interpolatedAttributes.Contains(att)), ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    }
                                    report.LineFeed(1);

                                    foreach (var prod in prods)
                                    {
                                        // The product's items sorted by level; the i-th cell
                                        // written below therefore sits under the i-th header
                                        // level.
                                        var grpprod = grp.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();
                                        report.Write(astrOptionLabels[prod], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Regular);

                                        for (int i = 0; i < grpprod.Count; i++)
                                        {
                                            // Results is indexed by segment, run ID and row label,
                                            // then by objective, giving a value/error pair. Only
                                            // the value is shown in the summary; standard errors
                                            // appear in the details section.
                                            double value = SimulationResult.Results[segment, grpprod[i].RunID, astrOptionLabels[prod]][dps].Value;

                                            report.Write(value, valcellstyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Regular);
                                        }

                                        report.LineFeed(1);
                                    }

                                    foreach (var net in dicNetsToReport.Keys)
                                    {
                                        // One item per distinct level among the net's varied
                                        // members, taking the first item found for each level. Its
                                        // RunID selects which run's net result fills that column,
                                        // so if two members reach the same level in different runs
                                        // only the first run is shown.
                                        var run_items2 = grp.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();
                                        report.Write(net, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Italic);

                                        for (int i = 0; i < run_items2.Count; i++)
                                        {
                                            // Net results are looked up by the net label itself
                                            // rather than by an option label.
                                            double value = SimulationResult.Results[segment, run_items2[i].RunID, net][dps].Value;

                                            report.Write(value, valcellstyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                        }

                                        report.LineFeed(1);
                                    }

                                    // Two blank lines close each objective's block before the next
                                    // objective or segment.
                                    report.LineFeed(2);
                                }
                                else
                                {
                                    // Per-row layout used when levels differ: every product gets
                                    // its own "Label" header of just the levels it was varied on,
                                    // followed by its value row.
                                    foreach (var prod in prods)
                                    {
                                        var grpprod = grp.Where(x => x.Product == prod).OrderBy(x => x.Value).ToList();

                                        report.Write("Label", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);

                                        foreach (var dVal in grpprod.Select(x => x.Value))
                                        {
                                            report.Write(FormatLevelValue(attinfo, att, dVal, interpolatedAttributes.Contains(att)), ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                        }

                                        report.LineFeed(1);

                                        report.Write(astrOptionLabels[prod], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Regular);

                                        // Each cell pairs with the header written just above from
                                        // the same sorted grpprod list, so header and values share
                                        // one order and one length.
                                        for (int i = 0; i < grpprod.Count; i++)
                                        {
                                            double value = SimulationResult.Results[segment, grpprod[i].RunID, astrOptionLabels[prod]][dps].Value;

                                            report.Write(value, valcellstyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Regular);
                                        }

                                        report.LineFeed(2);
                                    }

                                    // Nets get their own header row of the distinct levels of
                                    // their varied members, in the same order as the value cells
                                    // below.
                                    foreach (var net in dicNetsToReport.Keys)
                                    {
                                        var run_items2 = grp.Where(x => dicNetsToReport[net].Contains(x.Product)).GroupBy(x => x.Value).Select(x => x.First()).OrderBy(x => x.Value).ToList();

                                        report.Write("Label", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);

                                        // Net headers are not run through FormatLevelValue. Every
                                        // header uses a fixed-point format whose decimal count is
                                        // the largest GetPrecision among the net's levels; for
                                        // instance, with a count of 2 a level of 1.5 prints as
                                        // "1.50".
                                        var netValues = run_items2.Select(x => x.Value);
                                        int precision = netValues.Select(v => v.GetPrecision()).Max();

                                        {
                                            // A UniqueLabelManager is created for this header row
                                            // only. Each formatted level, with a trailing space,
                                            // passes through Uniqueify and is trimmed before it is
                                            // written.
                                            BRASATEC.Application.UniqueLabelManager headerLabels = new BRASATEC.Application.UniqueLabelManager(null, false, false);
                                            foreach (var dVal in run_items2.Select(x => x.Value))
                                            {
                                                string header = headerLabels.Uniqueify($"{dVal.ToString(string.Format("F{0}", precision))} ", true).Trim();

                                                report.Write(header, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                            }
                                        }
                                        report.LineFeed(1);

                                        report.Write(net, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Italic);

                                        for (int i = 0; i < run_items2.Count; i++)
                                        {
                                            // Cell i reads the net result of the run behind the
                                            // i-th distinct level, matching the header above.
                                            double value = SimulationResult.Results[segment, run_items2[i].RunID, net][dps].Value;

                                            report.Write(value, valcellstyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                        }

                                        report.LineFeed(2);
                                    }
                                }
                            }
                        }
                    }


                    ////////// DETAILS REPORT

                    report.Write("Details", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Default, fontSize: 18, ReportGridFontStyles.Bold);
                    // The details section is written for every tab, whether or not the summary
                    // section appeared.
                    report.LineFeed(2);

                    // Segment sizes are reported only for individual utilities.
                    if (utilityType == UtilityType.Individual)
                    {
                        // Single-segment layout: counts come from the Total@INTERNAL entries,
                        // whatever label segmentsToReport holds. Weighted total and effective
                        // sample size follow only when weighting is in use.
                        if (!moreThanOneSegmentSelected)
                        {
                            report.Write("Respondent Count", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                            report.Write(SimulationResult.SegmentCounts["Total@INTERNAL"], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                            if (usingWeights)
                            {
                                report.LineFeed(1);
                                report.Write("Weighted Respondent Total", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                report.Write(SimulationResult.SegmentWeights["Total@INTERNAL"], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                report.LineFeed(1);
                                report.Write("Effective Sample Size", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                report.Write(SimulationResult.SegmentESS["Total@INTERNAL"], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                            }
                            report.LineFeed(2);
                        }
                        else
                        {
                            // Multi-segment layout: a header row of fixed-up segment labels offset
                            // by one column, then one row each for counts and, when weighted, for
                            // weighted totals and effective sample sizes, with cells in the same
                            // segment order as the header.
                            report.Write("Segment Sizes", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Default, fontSize: null, ReportGridFontStyles.Bold);
                            report.LineFeed(1);
                            report.NextColumn(1);
                            foreach (string segment in segmentsToReport)
                            {
                                report.Write(segment.FixSegmentLabel(segmentsToReport), ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                            }
                            report.LineFeed(1);
                            report.Write("Respondent Count", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                            foreach (string segment in segmentsToReport)
                            {
                                report.Write(SimulationResult.SegmentCounts[segment], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                            }
                            if (usingWeights)
                            {
                                report.LineFeed(1);
                                report.Write("Weighted Respondent Total", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                foreach (string segment in segmentsToReport)
                                {
                                    report.Write(SimulationResult.SegmentWeights[segment], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                }
                                report.LineFeed(1);
                                report.Write("Effective Sample Size", ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                foreach (string segment in segmentsToReport)
                                {
                                    report.Write(SimulationResult.SegmentESS[segment], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                }
                            }
                            // Three line feeds leave a wider gap after the segment-size table than
                            // the two used in the single-segment case.
                            report.LineFeed(3);
                        }
                    }

                    // Every run is scanned, and only runs that set some option's level on this
                    // attribute get detail tables here. A run that changed several attributes
                    // therefore appears on each of those attributes' tabs.
                    for (int l = 0; l < SimulationResult.SensitivityResultCount; l++)
                    {
                        var run_info = SimulationResult.GetSensitivityRunInfo(l);
                        if (run_info.OptionVariableValues.Any(x => x.Variable == att))
                        {
                            foreach (ObjectiveFunction dps in objectives)
                            {
                                var objname = dps.ToReportTitle(scenario.Settings.SimulationMethod, true);

                                // Unlike the summary, "None" is not filtered out here. Row k of
                                // every table below is option index k, which matches the Option
                                // indices stored in the run tuples.
                                string[] astrOptionLabels = SimulationResult.OptionLabels.ToArray();

                                var valueCellStyle = SimulatorGridCellStyleExtensions.ToCellStyle(dps, scenario.Settings.SimulationMethod);

                                // levelValues[k][a] holds the text or number shown for option k
                                // and attribute a. flag[k][a] marks the cells this run overrode.
                                // Both matrices are sized option count × attribute count and
                                // rebuilt for every objective.
                                object[][] levelValues = CollectionExtensions.AllocateMatrix<object>(astrOptionLabels.Length, attinfo.Count);
                                bool[][] flag = CollectionExtensions.AllocateMatrix<bool>(astrOptionLabels.Length, attinfo.Count);

                                for (int k = 0; k < astrOptionLabels.Length; k++)
                                {
                                    // The None row shows "*" under every attribute, and a row
                                    // whose label names a net shows "..."; neither has levels of
                                    // its own.
                                    if (astrOptionLabels[k] == SimulationResult.NoneLabel)
                                    {
                                        for (int a = 0; a < attinfo.Count; a++)
                                        {
                                            levelValues[k][a] = "*";
                                        }
                                    }
                                    else if (scenario.Settings.NettedShareVariables.ContainsKey(astrOptionLabels[k]))
                                    {
                                        for (int a = 0; a < attinfo.Count; a++)
                                        {
                                            levelValues[k][a] = "...";
                                        }
                                    }
                                    else
                                    {
                                        // The scenario option is found by exact label match
                                        // (case-sensitive) and the first match is used. First()
                                        // throws if no scenario option carries the label.
                                        var opt = scenario.Options.Where(o => string.Compare(o.Label, astrOptionLabels[k]) == 0).First();
                                        // The option's values are converted with the exercise and
                                        // the app's current culture, one per attribute, so index a
                                        // matches attribute a in attinfo.
                                        var myvals = opt.ToOptionValues(Exercise, GlobalApplicationProperties.AppSettings.CurrentCulture, blankisna: false).ToList();
                                        for (int a = 0; a < attinfo.Count; a++)
                                        {
                                            // A range value shows its Default through
                                            // FormatLevelValue, flagged as interpolated only when
                                            // this exact option and attribute pair is in the
                                            // interpolated list. Text that parses as a number
                                            // under the current culture is stored as a double;
                                            // other text is kept as a string.
                                            if (myvals[a].IsRange)
                                            {
                                                levelValues[k][a] = FormatLevelValue(attinfo, a, (double)myvals[a].Default, SimulationResult.OptionVariablesWithInterpolatedValues.Any(x => x.Item1 == k && x.Item2 == a));
                                            }
                                            else if (opt[a].IsNumber(GlobalApplicationProperties.AppSettings.CurrentCulture))
                                            {
                                                levelValues[k][a] = double.Parse(opt[a], GlobalApplicationProperties.AppSettings.CurrentCulture);
                                            }
                                            else
                                            {
                                                levelValues[k][a] = opt[a];
                                            }
                                        }
                                    }
                                }

                                // The run's own levels replace the base values for the options and
                                // attributes it set, and flag records those cells so they can be
                                // bolded and coloured below.
                                foreach (OptionVariableValueTuple tuple in run_info.OptionVariableValues)
                                {
                                    levelValues[tuple.Option][tuple.Variable] = FormatLevelValue(attinfo, tuple.Variable, tuple.Value, SimulationResult.OptionVariablesWithInterpolatedValues.Any(x => x.Item1 == tuple.Option && x.Item2 == tuple.Variable));
                                    flag[tuple.Option][tuple.Variable] = true;
                                }

                                // The note about red rows appears only for runs whose prohibited
                                // list is non-null and non-empty.
                                if (run_info.ProhibitedConcepts?.Any() ?? false)
                                {
                                    report.Write("* Prohibited combinations are highlighted in red", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Default, foreColor: Colors.Red.ToDrawingColor());
                                    report.LineFeed(1);
                                }

                                // Single-segment table: Label, objective, standard error, then one
                                // column per attribute. Values are read from the Total@INTERNAL
                                // segment.
                                if (moreThanOneSegmentSelected == false)
                                {
                                    report.Write("Label", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    report.Write(objname, ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    report.Write("Standard Error", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    for (int a = 0; a < attinfo.Count; a++)
                                    {
                                        report.Write(attinfo[a].Label, ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    }
                                    report.LineFeed(1);
                                    for (int k = 0; k < astrOptionLabels.Length; k++)
                                    {
                                        // A row is red when this run prohibits the option,
                                        // otherwise it takes altLevelColor when any of its
                                        // attributes was overridden. Prohibited wins when both
                                        // apply, and rows with neither keep the default colour.
                                        System.Drawing.Color? cell_color = null;
                                        if (run_info.ProhibitedConcepts?.Contains(k) ?? false)
                                        {
                                            cell_color = Colors.Red.ToDrawingColor();
                                        }
                                        else if (flag[k].Any(x => x))
                                        {
                                            cell_color = altLevelColor.ToDrawingColor();
                                        }

                                        report.Write(astrOptionLabels[k], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color);

                                        ValueErrorPair pair = SimulationResult.Results["Total@INTERNAL", run_info.ID, astrOptionLabels[k]][dps];

                                        report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color);
                                        // The error is shown only when the Total segment has more
                                        // than one respondent and the error is not exactly
                                        // double.Epsilon; in all other cases the cell reads "N/A".
                                        if ((SimulationResult.SegmentCounts["Total@INTERNAL"] > 1) && pair.Error != double.Epsilon)
                                        {
                                            report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color);
                                        }
                                        else
                                        {
                                            report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color);
                                        }

                                        for (int a = 0; a < attinfo.Count; a++)
                                        {
                                            // Inside a row, only overridden cells are bold and
                                            // coloured. Unchanged attribute cells stay regular and
                                            // uncoloured even when the row label is coloured.
                                            var fs = flag[k][a] ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;
                                            var fc = flag[k][a] ? cell_color : null;

                                            // String contents (text levels, "*", "...", formatted
                                            // levels) are written with default alignment and no
                                            // cell style. Numeric contents are right-aligned and
                                            // bold-styled.
                                            if (levelValues[k][a] is string)
                                            {
                                                report.Write(levelValues[k][a], ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.None, fontSize: null, fs, fc);
                                            }
                                            else
                                            {
                                                report.Write(levelValues[k][a], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, fs, fc);
                                            }
                                        }

                                        report.LineFeed(1);
                                    }

                                    // The None row is listed separately and only for Share
                                    // and Volume objectives.
                                    if (SimulationResult.HasNoneOption && dps.IsOneOf(ObjectiveFunction.Share, ObjectiveFunction.Volume))
                                    {
                                        report.Write(SimulationResult.NoneLabel, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                        ValueErrorPair pair = SimulationResult.Results["Total@INTERNAL", run_info.ID, SimulationResult.NoneLabel][dps];
                                        report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                        if ((SimulationResult.SegmentCounts["Total@INTERNAL"] > 1) && pair.Error != double.Epsilon)
                                        {
                                            report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                        }
                                        else
                                        {
                                            report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                        }
                                        report.LineFeed(1);
                                    }

                                    // All nets from the result are listed here, not only the ones
                                    // restricted to varied members in the summary.
                                    foreach (var net in nets)
                                    {
                                        report.Write(net, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Italic);
                                        ValueErrorPair pair = SimulationResult.Results["Total@INTERNAL", run_info.ID, net][dps];
                                        report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                        if ((SimulationResult.SegmentCounts["Total@INTERNAL"] > 1) && pair.Error != double.Epsilon)
                                        {
                                            report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                        }
                                        else
                                        {
                                            report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                        }
                                        report.LineFeed(1);
                                    }

                                    // Two line feeds separate this objective's table from the next
                                    // objective or run.
                                    report.LineFeed(2);
                                }
                                else
                                {
                                    // Multi-segment table: each segment takes two columns, value
                                    // and standard error. After a segment label is written and one
                                    // more column skipped, the cursor sits two columns past that
                                    // label, so merging from Column - 2 with width 2 spans exactly
                                    // that segment's pair.
                                    report.NextColumn(1);
                                    foreach (string segment in segmentsToReport)
                                    {
                                        report.Write(segment.FixSegmentLabel(segmentsToReport), ReportGridContentType.Default, null, ReportGridAlignment.Center, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Bold);
                                        report.NextColumn(1);
                                        report.MergeCells(report.Row, report.Column - 2, 1, 2);
                                    }
                                    report.LineFeed(1);

                                    // The header row repeats the objective title and "Standard
                                    // Error" for each segment in the same order as the merged
                                    // labels above, then adds one column per attribute.
                                    report.Write("Label", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    foreach (string segment in segmentsToReport)
                                    {
                                        report.Write(objname, ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                        report.Write("Standard Error", ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    }
                                    for (int a = 0; a < attinfo.Count; a++)
                                    {
                                        report.Write(attinfo[a].Label, ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.Bold | ReportGridCellStyles.Border, fontSize: null, ReportGridFontStyles.Bold);
                                    }
                                    report.LineFeed(1);
                                    for (int k = 0; k < astrOptionLabels.Length; k++)
                                    {
                                        // The colour is held as a WPF colour here and converted to
                                        // a drawing colour at each write, unlike the
                                        // single-segment branch, which converts it up front.
                                        Color? cell_color = null;
                                        if (run_info.ProhibitedConcepts?.Contains(k) ?? false)
                                        {
                                            cell_color = Colors.Red;
                                        }
                                        else if (flag[k].Any(x => x))
                                        {
                                            cell_color = altLevelColor;
                                        }

                                        report.Write(astrOptionLabels[k], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color.ToDrawingColor());

                                        foreach (string segment in segmentsToReport)
                                        {
                                            // Each segment's pair is looked up by that segment's
                                            // label for this run and option, and its error is
                                            // shown only when that segment has more than one
                                            // respondent.
                                            ValueErrorPair pair = SimulationResult.Results[segment, run_info.ID, astrOptionLabels[k]][dps];
                                            report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color.ToDrawingColor());
                                            if ((SimulationResult.SegmentCounts[segment] > 1) && pair.Error != double.Epsilon)
                                            {
                                                report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color.ToDrawingColor());
                                            }
                                            else
                                            {
                                                report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, flag[k].Any(x => x) ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular, cell_color.ToDrawingColor());
                                            }
                                        }

                                        // Attribute cells follow the same rules as in the
                                        // single-segment table: only overridden cells are bold and
                                        // coloured, and strings use default alignment.
                                        for (int a = 0; a < attinfo.Count; a++)
                                        {
                                            var fs = flag[k][a] ? ReportGridFontStyles.Bold : ReportGridFontStyles.Regular;
                                            var fc = flag[k][a] ? cell_color : null;

                                            if (levelValues[k][a] is string)
                                            {
                                                report.Write(levelValues[k][a], ReportGridContentType.Default, null, ReportGridAlignment.Default, ReportGridCellStyles.None, fontSize: null, fs, fc.ToDrawingColor());
                                            }
                                            else
                                            {
                                                report.Write(levelValues[k][a], ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, fs, fc.ToDrawingColor());
                                            }
                                        }
                                        report.LineFeed(1);
                                    }

                                    // The None row and the net rows repeat the value/error pair
                                    // for each segment in segmentsToReport, with the error check
                                    // made against that segment's own count.
                                    if (SimulationResult.HasNoneOption && dps.IsOneOf(ObjectiveFunction.Share, ObjectiveFunction.Volume))
                                    {
                                        report.Write(SimulationResult.NoneLabel, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Default);
                                        foreach (string segment in segmentsToReport)
                                        {
                                            ValueErrorPair pair = SimulationResult.Results[segment, run_info.ID, SimulationResult.NoneLabel][dps];
                                            report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                            if ((SimulationResult.SegmentCounts[segment] > 1) && pair.Error != double.Epsilon)
                                            {
                                                report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                            }
                                            else
                                            {
                                                report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Default);
                                            }
                                        }
                                        report.LineFeed(1);
                                    }

                                    foreach (var net in nets)
                                    {
                                        report.Write(net, ReportGridContentType.Default, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold, fontSize: null, ReportGridFontStyles.Italic);
                                        foreach (string segment in segmentsToReport)
                                        {
                                            ValueErrorPair pair = SimulationResult.Results[segment, run_info.ID, net][dps];
                                            report.Write(pair.Value, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                            if ((SimulationResult.SegmentCounts[segment] > 1) && pair.Error != double.Epsilon)
                                            {
                                                report.Write(pair.Error, valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                            }
                                            else
                                            {
                                                report.Write("N/A", valueCellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, fontSize: null, ReportGridFontStyles.Italic);
                                            }
                                        }
                                        report.LineFeed(1);
                                    }
                                    // Two line feeds end this run's table for the current
                                    // objective.
                                    report.LineFeed(2);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
