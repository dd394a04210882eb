/*
 * Builds scatter-chart data from a conjoint search run. For each segment it takes the sorted
 * search results, and for every pair of search objectives it makes one series per domination rank
 * that has results, with the two objectives on X and Y and the remaining objective scores carried
 * as extra values. Series collections are keyed by the X title, the Y title and the segment label
 * in a three-key dictionary that becomes ResultGraphs. Number display uses the project's
 * CurrencyLocale and Precision settings. A separate helper writes respondent counts, plus weighted
 * totals and effective sample size when weighting is on, into a report grid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint.Core.SearchResultList;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.SpecializedDictionaries;
using BRASATEC.Shared.ReportGrid.Abstractions;


namespace BRASATEC.Windows.Simulation.Conjoint;

internal partial class ScenarioViewModel : BindableBase
{
    /// <summary>
    /// The result is stored in ResultGraphs rather than returned, and the method reads
    /// SimulationResult, Exercise and _project, so it depends on those being populated first.
    /// </summary>
    private void GenerateSearchGraphs(IConjointScenario scenario, IAttributeTable a)
    {
        var appCulture = GlobalApplicationProperties.AppSettings.CurrentCulture;

        string currencyLocale;
        // A missing key yields "en-US", but a stored empty value leaves the culture from the
        // application settings in place.
        currencyLocale = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
        if (string.IsNullOrEmpty(currencyLocale) is false)
        {
            appCulture = new System.Globalization.CultureInfo(currencyLocale);
        }

        int precision = 1;
        // Precision stays at 1 unless the project explicitly defines the key.
        if (_project.AdditionalSettings.ContainsKey("Precision"))
        {
            precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");
        }

        var profiles = SimulationResult.MainReportLabels.ToArray();
        var segementCount = SimulationResult.SegmentLabels.Count();
        var segments = SimulationResult.SegmentLabels.ToArray();

        #region remove pseudo-segment if zero records land there
        // The indexer lookup runs only after Contains succeeds, so SegmentCounts is queried only
        // for a segment that is actually present.
        if (segments.Contains("Other@INTERNAL") &&
            SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
        {
            // remove the pseudo segment if there are no respondents placed there
            segments = segments.Where(l => l != "Other@INTERNAL").ToArray();
        }
        #endregion remove pseudo-segment if zero records land there

        bool useRespWts;
        if (string.IsNullOrEmpty(scenario.Settings.WeightingVariable) ||
            string.Compare(scenario.Settings.WeightingVariable, "None", true) == 0 )
        {
            useRespWts = SimulationResult.UsingRespondentWeights;
        }
        else
        {
            useRespWts = true;
        }

        var searchObjectiveFunctions = SimulationResult.SearchObjectives;
        var reportObjectiveFunctions = SimulationResult.SearchObjectives.Join(SimulationResult.ReportObjectives).ToArray();
        var otherObjectiveFunctions = SimulationResult.ReportObjectives.Except(searchObjectiveFunctions).ToArray();

        if (!scenario.Settings.SimulationMethod.AllowsVolume())
        {
            reportObjectiveFunctions = reportObjectiveFunctions
                .Except([ObjectiveFunction.ByVolume])
                .AsArray()
                ;

            otherObjectiveFunctions = otherObjectiveFunctions
                .Except([ObjectiveFunction.ByVolume])
                .AsArray()
                ;
        }

        // add incremental pricing levels
        var optionVariablesWithInterpolatedValues =
            SimulationResult.OptionVariablesWithInterpolatedValues
                .Select(x => x.Item2)
                .Distinct()
                .ToList();

        if (Exercise.PricingInfo.HasIncrementalPricingTables)
        {
            for (var i = 0; i < Exercise.PricingInfo.TableCount; i++)
            {
                var table = Exercise.PricingInfo.GetTable(i);
                if (table.Type == PricingTableType.Incremental)
                {
                    optionVariablesWithInterpolatedValues.Add(table.PriceAttribute);
                }
            }
        }
        Color resultsRankingColor = Color.FromArgb(255, 79, 129, 189);

        // determine how many results to give per group in the search
        int maxResults = int.MaxValue;
        // The limit is clamped to at least 1: SetsToReport of 0 or -5 still keeps one result per
        // segment, while with LimitResults off every sorted result is kept.
        if (scenario.Settings.SearchSettings.LimitResults)
        {
            maxResults = Math.Max(1, scenario.Settings.SearchSettings.SetsToReport);
        }

        // The three keys are, in order, the X-axis title, the Y-axis title and the adjusted
        // segment label (see the assignment below).
        var searchGraphDataCollection = new MultiKeyDictionary<string, ObservableCollection<NumericChartSeries>>(3);

        foreach (var segment in segments)
        {
            // The out dictionary maps a result ID to its rank value, and each distinct value
            // becomes one chart series. It may also list IDs dropped by Take, which is why results
            // are matched back by ID further down.
            Dictionary<string, int> filteredResultIDs = null;
            var results = SimulationResult
                .GetSortedSearchResults(segment, searchObjectiveFunctions, GlobalApplicationProperties.SimulatorConfiguration, out filteredResultIDs)
                .Take(maxResults)
                .ToArray();
            // A pairwise plot needs at least two objectives, so a segment with fewer adds no
            // graphs at all.
            if (searchObjectiveFunctions.Count() > 1)
            {
                // Each unordered pair is visited once with x before y. With three objectives this
                // gives (0,1), (0,2) and (1,2), so three charts per segment.
                for (int xIndex = 0; xIndex < searchObjectiveFunctions.Count() - 1; xIndex++)
                {
                    var lblX = searchObjectiveFunctions[xIndex].ToReportTitle(scenario.Settings.SimulationMethod);
                    for (int yIndex = xIndex + 1; yIndex < searchObjectiveFunctions.Count(); yIndex++)
                    {
                        var lblY = searchObjectiveFunctions[yIndex].ToReportTitle(scenario.Settings.SimulationMethod);
                        var seriesCollection = new ObservableCollection<NumericChartSeries>();
                        // Ranks are visited in ascending order, so series appear lowest rank
                        // first.
                        foreach (var rank in filteredResultIDs.Values.Distinct().OrderBy(r => r))
                        {
                            var rankids = filteredResultIDs.Where(d => d.Value == rank).Select(d => d.Key).ToList();
                            var rGroupResults = results.Where(d => rankids.Contains(d.ID)).ToList();
                            // A rank whose IDs were all cut off by maxResults produces no series
                            // instead of an empty one.
                            if (rGroupResults.Any())
                            {
                                // The extra objectives are every search objective except the X and
                                // Y ones, in their original order. The score selection below drops
                                // indices xIndex and yIndex in that same order, so extra values,
                                // value types and labels line up. This relies on
                                // ObjectiveScores[segment] being indexed by position in
                                // searchObjectiveFunctions.
                                var extraObjFunctions = searchObjectiveFunctions.Except(new[] { searchObjectiveFunctions[xIndex] }).Except(new[] { searchObjectiveFunctions[yIndex] }).ToArray();
                                var extraValueTypes = extraObjFunctions.Select(o => o.ToValueType(scenario.Settings.SimulationMethod)).ToArray();
                                var extraLabels = extraObjFunctions.Select(o => o.ToReportTitle(scenario.Settings.SimulationMethod)).ToArray();
                                seriesCollection.Add(new NumericChartSeries
                                {
                                    SeriesLabel = $"Domination Rank {rank}",
                                    Type = ChartType.Scatter,
                                    XValueType = searchObjectiveFunctions[xIndex].ToValueType(scenario.Settings.SimulationMethod),
                                    YValueType = searchObjectiveFunctions[yIndex].ToValueType(scenario.Settings.SimulationMethod),
                                    OtherValueTypes = extraValueTypes,
                                    Source = new NumericChartDataCollection(
                                        rGroupResults.Select(add => add.ObjectiveScores[segment][xIndex]),
                                        rGroupResults.Select(b => b.ObjectiveScores[segment][yIndex]),
                                        rGroupResults.Select(c => c.ObjectiveScores[segment].Where((or, i) => i != xIndex && i != yIndex).ToArray()),
                                        searchObjectiveFunctions[xIndex].ToValueType(scenario.Settings.SimulationMethod),
                                        searchObjectiveFunctions[yIndex].ToValueType(scenario.Settings.SimulationMethod),
                                        extraValueTypes,
                                        rGroupResults.Select(l => $"Result #{l.Index}")
                                    ),
                                    Precision = precision,
                                    Locale = appCulture,
                                    XAxisLabel = lblX,
                                    YAxisLabel = lblY,
                                    OtherAxisLabels = extraLabels
                                });
                            }
                        }
                        // The collection is stored even when no rank produced a series, so a key
                        // can map to an empty collection. The segment label is adjusted by
                        // FixSegmentLabel against the full segment list before it is used as a
                        // key.
                        searchGraphDataCollection[lblX, lblY, segment.FixSegmentLabel(segments)] = seriesCollection;
                    }
                }
            }
        }

        // Any counts dictionary entries, so a dictionary whose collections are all empty still
        // creates graphs.
        if (searchGraphDataCollection.Any())
        {
            ResultGraphs = ResultGraphsViewModel.CreateSearch(searchGraphDataCollection);
        }
        else
        {
            // Clearing the property ensures graphs from an earlier run are not shown when this run
            // yields no pairs.
            ResultGraphs = null;
        }
    }

    /// <summary>
    /// Writes label/value rows, with LineFeed separating them. The segment must be a key in
    /// SegmentCounts, and also in SegmentWeights and SegmentESS when weighting is on.
    /// </summary>
    private void WriteRespondentCounts(IReportGrid report, bool isUsingRespWeighting, string segment)
    {
        report.Write(@"Respondent Count", styles: ReportGridCellStyles.BoldText);
        report.Write(SimulationResult.SegmentCounts[segment]);
        if (isUsingRespWeighting)
        {
            report.LineFeed();
            report.Write("Weighted Respondent Total", styles: ReportGridCellStyles.BoldText);
            report.Write(SimulationResult.SegmentWeights[segment]);
            report.LineFeed();
            report.Write("Effective Sample Size", styles: ReportGridCellStyles.BoldText);
            report.Write(SimulationResult.SegmentESS[segment]);
        }
        // The double line feed leaves a blank row so the next block written to the grid starts
        // apart from these counts.
        report.LineFeed(2);
    }
}
