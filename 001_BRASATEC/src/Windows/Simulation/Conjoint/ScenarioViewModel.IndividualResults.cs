/*
 * Builds two views of a conjoint simulation result: a per-individual report tab and the chart
 * collections for the result graphs. IndividualResultsTab writes a title, an optional row of
 * objective titles, a row of column labels and then one data row per individual, so the label rows
 * and the data rows must list columns in the same order. SimulationGraphsObjectives reads
 * per-segment objective values from the same SimulationResult and passes three chart dictionaries
 * to ResultGraphsViewModel.CreateSimulation. Both methods drop the "Other@INTERNAL" segment when
 * its count is zero.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Shared.SpecializedDictionaries;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal partial class ScenarioViewModel : BindableBase
    {
        /// <summary>
        /// Column order in every data row is ID, one flag per enabled segment, then for each
        /// objective its option labels, its netted share labels and, for willingness to pay only,
        /// the None label.
        /// </summary>
        private void IndividualResultsTab(IReportGrid report, IConjointScenario scenario, ObjectiveFunction[] objectives)
        {
            report.AddTab("Individual Results");

            report.Write("Individual Results", ReportGridContentType.TextType, null, ReportGridAlignment.Left, ReportGridCellStyles.None, null, ReportGridFontStyles.Bold, null, null);
            report.LineFeed(2);

            //get segments, if only one and its toal, then ignore segments
            var segmentDic = SimulationResult.SegmentLabels.ToDictionary(k => k, v => true);
            // handle the report segment toggles at once.
            segmentDic["Total@INTERNAL"] = false;
            // The key check guards the SegmentCounts lookup, and "Other@INTERNAL" is hidden only
            // when it has no members.
            if (segmentDic.ContainsKey("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
            {
                segmentDic["Other@INTERNAL"] = false;
            }
            // This mask is taken once and reused for every individual, so position k must keep
            // meaning the same segment in the label row and in each data row.
            var reportSegments = segmentDic.Values.ToArray();
            //# of columns per segment is 1 (plus None if it exists)
            if (objectives.Contains(ObjectiveFunction.BetaValue))
            {
                //remove beta values from the objectives list
                objectives = objectives.Except(new[] { ObjectiveFunction.BetaValue }).ToArray();
            }
            int columnCount;
            // The row of objective titles is written only when more than one objective remains;
            // with a single objective the label row comes straight after the title.
            if (objectives.Count() > 1)
            {
                // Example: 3 options, a None option and 2 netted share variables give 3 + 1 + 2 =
                // 6 columns.
                columnCount = SimulationResult.OptionLabels.Count();
                columnCount += SimulationResult.HasNoneOption ? 1 : 0;
                /* the count above is added per objective
                 *   + netted shares for each objective */
                columnCount += scenario.Settings.NettedShareVariables.Count();
                // Skips the ID column and each enabled segment column so that the first objective
                // title sits above its first option column.
                report.NextColumn(1);
                if (segmentDic.Count() > 1)
                {
                    foreach (var entry in segmentDic)
                    {
                        // we need extra column if more that percentage is shown
                        if (entry.Value)
                        {
                            report.NextColumn(1);
                        }
                    }
                }
                foreach (var objective in objectives)
                {
                    var headerText = objective.ToReportTitle(scenario.Settings.SimulationMethod);
                    // if this is not willingness to pay we can add the header text in row just above
                    if ((objective != ObjectiveFunction.WillingnessToPay) && SimulationResult.HasNoneOption)
                    {
                        report.Write(headerText, ReportGridContentType.TextType, null, ReportGridAlignment.Center, ReportGridCellStyles.Border, null, ReportGridFontStyles.Bold, null, null);
                        report.MergeCells(report.Row, report.Column - 1, 1, columnCount - 1);
                        report.NextColumn(columnCount - 2);
                    }
                    else
                    {
                        report.Write(headerText, ReportGridContentType.TextType, null, ReportGridAlignment.Center, ReportGridCellStyles.Border, null, ReportGridFontStyles.Bold, null, null);
                        report.MergeCells(report.Row, report.Column - 1, 1, columnCount);
                        report.NextColumn(columnCount - 1);
                    }
                }
                report.LineFeed(1);
            }

            // Column label row; its order must match the values written for each individual below.
            report.Write("ID", ReportGridContentType.TextType, null, ReportGridAlignment.Left, ReportGridCellStyles.Border | ReportGridCellStyles.Highlight, null, ReportGridFontStyles.Bold, null, null);

            if (segmentDic.Count() > 1)
            {
                foreach (var entry in segmentDic)
                {
                    if (entry.Value)
                    {
                        // Segment labels are written only for enabled segments and only when there
                        // is more than one segment, which matches the flag columns in the data
                        // rows.
                        report.Write(entry.Key.FixSegmentLabel(segmentDic.Keys),
                            ReportGridContentType.TextType, null, ReportGridAlignment.Left, ReportGridCellStyles.Border | ReportGridCellStyles.Highlight, null, ReportGridFontStyles.Bold, null, null);
                    }
                }
            }
            foreach (var objective in objectives)
            {
                foreach (var name in SimulationResult.OptionLabels)
                {
                    report.Write(name, ReportGridContentType.TextType, null, ReportGridAlignment.Left, ReportGridCellStyles.Border | ReportGridCellStyles.Highlight, null, ReportGridFontStyles.Bold, null, null);
                }
                foreach (var name in SimulationResult.NettedShareLabels)
                {
                    report.Write("[Netted Share] " + name, ReportGridContentType.TextType, null, ReportGridAlignment.Left, ReportGridCellStyles.Border | ReportGridCellStyles.Highlight, null, ReportGridFontStyles.Bold, null, null);
                }
                // Expand and place "None" label next to WTP
                if (SimulationResult.HasNoneOption && objective == ObjectiveFunction.WillingnessToPay)
                {
                    report.Write(SimulationResult.NoneLabel, ReportGridContentType.TextType,
                        null, ReportGridAlignment.Left, ReportGridCellStyles.Border | ReportGridCellStyles.Highlight, null, ReportGridFontStyles.Bold, null, null);
                }
            }

            report.LineFeed(1);

            // One report row per individual result, in index order.
            for (var i = 0; i < SimulationResult.IndividualResultCount; i++)
            {
                var id = string.Empty;
                bool[] segments = null;
                Dictionary<string, ObjectivesResultItem> objectiveValuesByOption = null;
                // The call fills the id, the individual's segment membership flags and the
                // objective values keyed by label through the ref arguments.
                SimulationResult.GetIndividualResult(i, Exercise, Exercise.PricingInfo,
                    GlobalApplicationProperties.AppSettings.CurrentCulture, ref id, ref segments, ref objectiveValuesByOption);
                segments = segments.And(reportSegments);

                // print the row id and segment info if needed
                report.Write(id, ReportGridContentType.TextType, null, ReportGridAlignment.Left,
                    ReportGridCellStyles.Border, null, ReportGridFontStyles.None, null, null);

                if (segmentDic.Count() > 1)
                {
                    // Only positions enabled in reportSegments produce a cell, so the count of
                    // flag cells equals the count of segment labels written in the label row.
                    for (int k = 0; k < reportSegments.Length; k++)
                    {
                        // filter out any Total@INTERNAL or Other@INTERNAL
                        if (reportSegments[k])
                        {
                            // A membership flag is written as 1 or 0.
                            report.Write(segments[k] ? 1 : 0,
                                ReportGridContentType.TextType, null, ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null, ReportGridFontStyles.None, null, null);
                        }
                    }
                }

                for (var j = 0; j < objectives.Length; j++)
                {
                    var objective = objectives[j];

                    // objectives are printed in a loop
                    var labels = SimulationResult.OptionLabels.ToList();
                    labels.AddRange(SimulationResult.NettedShareLabels);
                    if (SimulationResult.HasNoneOption && objective == ObjectiveFunction.WillingnessToPay)
                    {
                        labels.Add(SimulationResult.NoneLabel);
                    }
                    var chartValueType = objective.ToCellStyle(scenario.Settings.SimulationMethod);
                    var values =
                        objectiveValuesByOption.GetValuesAsOrderedArray(labels).Select(x => x[objective].Value);
                    foreach (var value in values)
                    {
                        report.Write(value, chartValueType, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.None, null, null);
                    }
                }
                // this is a new line after drawing all processed objectives
                report.LineFeed(1);
            }
        }
        /// <summary>
        /// Builds chart data for each objective: optional willingness-to-pay charts keyed by
        /// objective and segment, plus one column series and one bar series per segment. The result
        /// is stored in ResultGraphs.
        /// </summary>
        private void SimulationGraphsObjectives(IConjointScenario scenario, IAttributeTable attributeTable)
        {
            var objectives = SimulationResult.ReportObjectives;

            var locale = GlobalApplicationProperties.AppSettings.CurrentCulture;
            // The currency locale defaults to "en-US". An empty setting keeps the application
            // culture.
            var currencyCulture = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
            if (!string.IsNullOrEmpty(currencyCulture)) locale = new CultureInfo(currencyCulture);

            // Precision is 1 unless the project settings hold a "Precision" entry.
            var precision = 1;
            if (_project.AdditionalSettings.ContainsKey("Precision"))
                precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");

            IEnumerable<string> segmentLabels = SimulationResult.SegmentLabels;

            MultiKeyDictionary<string, CategoricalChartDataCollection> metaCharts = null;


            //create a chart per segment per objective
            if (scenario.Settings.SimulationMethod != SimulationMethod.MaximumUtility &&
                scenario.Settings.SimulationMethod != SimulationMethod.EstimatedPurchaseProbability)
            {
                // The dictionary takes two keys: the objective title and the segment label.
                metaCharts = new MultiKeyDictionary<string, CategoricalChartDataCollection>(2);
                if (segmentLabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
                {
                    segmentLabels = segmentLabels.Where(l => l != "Other@INTERNAL").ToArray();
                }
                foreach (var objective in objectives)
                {
                    // Only the willingness-to-pay objective produces entries in metaCharts.
                    if (objective == ObjectiveFunction.WillingnessToPay)
                    {
                        var objectiveLabel = objective.ToReportTitle(scenario.Settings.SimulationMethod);
                        foreach (var segment in segmentLabels)
                        {
                            var values2 = SimulationResult.GetSimulationObjectivesBySegment(segment, objective);

                            // With a single segment the segment key is null rather than a label.
                            metaCharts[objectiveLabel,
                                segmentLabels.Count() > 1 ? segment.FixSegmentLabel(segmentLabels) : null] =
                                new CategoricalChartDataCollection(SimulationResult.MainReportLabels, values2,
                                    objective.ToValueType(scenario.Settings.SimulationMethod));
                        }
                    }
                }
            }

            Dictionary<string, ObservableCollection<CategoricalChartSeries>> gridCharts = new Dictionary<string, ObservableCollection<CategoricalChartSeries>>();
            Dictionary<string, ObservableCollection<CategoricalChartSeries>> pieCharts = new Dictionary<string, ObservableCollection<CategoricalChartSeries>>();
            foreach (var objective in objectives)
            {
                var objectiveLabel = objective.ToReportTitle(scenario.Settings.SimulationMethod);

                var categories = SimulationResult.MainReportLabels.ToList();

                //remove None from Objective if not WTP or DCE Simulation
                if (!objective.IsOneOf(ObjectiveFunction.WillingnessToPay, ObjectiveFunction.BetaValue))
                {
                    categories.RemoveAll(x => x == SimulationResult.NoneLabel);
                }

                var columnSeries = new ObservableCollection<CategoricalChartSeries>();
                var barSeries = new ObservableCollection<CategoricalChartSeries>();

                // Each segment adds one series to each collection, and the same values feed both.
                foreach (var segment in segmentLabels)
                {
                    var values = SimulationResult.GetSimulationObjectivesBySegment(segment, objective, categories);

                    columnSeries.Add(new CategoricalChartSeries
                    {
                        SeriesLabel = segmentLabels.Count() > 1
                            ? segment.FixSegmentLabel(segmentLabels)
                            : null,
                        Type = ChartType.Column,
                        ValueType = objective.ToValueType(scenario.Settings.SimulationMethod),
                        Precision = precision,
                        Locale = locale,
                        Source = new CategoricalChartDataCollection(categories, values, objective.ToValueType(scenario.Settings.SimulationMethod))
                    });

                    barSeries.Add(new CategoricalChartSeries
                    {
                        SeriesLabel = segmentLabels.Count() > 1
                            ? segment.FixSegmentLabel(segmentLabels)
                            : null,
                        Type = ChartType.Bar,
                        ValueType = objective.ToValueType(scenario.Settings.SimulationMethod),
                        Precision = precision,
                        Locale = locale,
                        Source = new CategoricalChartDataCollection(categories, values, objective.ToValueType(scenario.Settings.SimulationMethod))
                    });
                }
                // Bar series are stored in gridCharts and column series in pieCharts, each keyed
                // by the objective title; an objective whose title repeats replaces the earlier
                // entry.
                gridCharts[objectiveLabel] = barSeries;
                pieCharts[objectiveLabel] = columnSeries;
            }

            ResultGraphs = ResultGraphsViewModel.CreateSimulation(metaCharts, gridCharts, pieCharts);
        }
    }
}
