/*
 * Builds scatter-chart data from a scenario's search results and writes respondent-count rows into
 * a report grid. GenerateSearchGraphs reads the number locale and precision from project settings.
 * Then, for each segment and each unordered pair of search objectives, it groups the sorted,
 * truncated results by domination rank into one scatter series per rank, and stores the series
 * under an x-title, y-title and segment key. The finished collection goes to
 * ResultGraphsViewModel.CreateSearch, or ResultGraphs is set to null when nothing was built.
 * WriteRespondentCounts appends the count lines for one segment, adding weighted totals only when
 * respondent weighting is on.
 */
using Prism.Mvvm;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC;
using BRASATEC.Analysis.Simulation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	internal partial class ScenarioViewModel : BindableBase
	{
		private void GenerateSearchGraphs(IConjointScenario scenario, IAttributeTable a)
		{
			CultureInfo locale = GlobalApplicationProperties.AppSettings.CurrentCulture;
			string currencyLocale = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
			// A non-empty CurrencyLocale value replaces the application culture for chart number
			// formatting; an empty value keeps the application culture.
			if (!string.IsNullOrEmpty(currencyLocale))
			{
				locale = new CultureInfo(currencyLocale);
			}
			// Charts use one decimal place unless the project sets its own Precision.
			int precision = 1;
			if (_project.AdditionalSettings.ContainsKey("Precision"))
			{
				precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");
			}
			string[] segments = SimulationResult.SegmentLabels.ToArray();
			// The internal Other segment is dropped only when it has no respondents, so it gets no
			// charts; a non-empty Other segment is still charted.
			if (segments.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
			{
				segments = (from l in segments
					where l != "Other@INTERNAL"
					select l).ToArray();
			}
			ObjectiveFunction[] searchObjectives = SimulationResult.SearchObjectives;
			int maxResults = int.MaxValue;
			if (scenario.Settings.SearchSettings.LimitResults)
			{
				// Math.Max keeps at least one result even when SetsToReport is zero or negative.
				maxResults = Math.Max(1, scenario.Settings.SearchSettings.SetsToReport);
			}
			MultikeyDictionary<string, ObservableCollection<NumericChartSeries>> searchGraphDataCollection = new MultikeyDictionary<string, ObservableCollection<NumericChartSeries>>(3);
			foreach (string segment in segments)
			{
				Dictionary<string, int> dominationRanks = null;
				// The call fills dominationRanks with result ID to domination rank, which the rank
				// grouping below depends on.
				SearchResultList.SearchResultListItem[] all_results = SimulationResult.GetSortedSearchResults(segment, searchObjectives, GlobalApplicationProperties.SimulatorConfiguration, ref dominationRanks).Take(maxResults).ToArray();
				// A chart needs two objectives, so a segment with one or none yields nothing.
				if (searchObjectives.Count() <= 1)
				{
					continue;
				}
				// Each pair j < k gives one chart per segment; for example, three objectives give
				// the pairs (0,1), (0,2) and (1,2), which is three charts.
				for (int j = 0; j < searchObjectives.Count() - 1; j++)
				{
					string xAxisTitle = searchObjectives[j].ToReportTitle(scenario.Settings.SimulationMethod, true);
					for (int k = j + 1; k < searchObjectives.Count(); k++)
					{
						string yAxisTitle = searchObjectives[k].ToReportTitle(scenario.Settings.SimulationMethod, true);
						ObservableCollection<NumericChartSeries> seriesCollection = new ObservableCollection<NumericChartSeries>();
						// Ranks run in ascending order, so the series list runs from the lowest
						// rank number upward.
						foreach (int rank in dominationRanks.Values.Distinct().OrderBy((int r) => r))
						{
							List<string> ids = (from d in dominationRanks
								where d.Value == rank
								select d.Key).ToList();
							List<SearchResultList.SearchResultListItem> res = (from d in all_results
								where ids.Contains(d.ID)
								select d).ToList();
							// Take(maxResults) can cut every result of a rank, and such a rank
							// gets no series.
							if (!res.Any())
							{
								continue;
							}
							// The objectives that remain keep their original order, which matches
							// the score filter below that drops indexes j and k from
							// ObjectiveScores.
							ObjectiveFunction[] otherObjectives = searchObjectives.Except(new[] { searchObjectives[j] }).Except(new[] { searchObjectives[k] }).ToArray();
							ChartValueType[] other_ctypes = (from o in otherObjectives
								select o.ToValueType(scenario.Settings.SimulationMethod, true)).ToArray();
							string[] other_labels = (from o in otherObjectives
								select o.ToReportTitle(scenario.Settings.SimulationMethod, true)).ToArray();
							// ObjectiveScores[segment] is indexed by objective position, so index
							// j gives the x value, index k gives the y value, and the rest become
							// the extra tooltip values. Each point is labelled with its result
							// index.
							seriesCollection.Add(new NumericChartSeries
							{
								SeriesLabel = string.Format("Domination Rank {0}", rank),
								Type = ChartType.Scatter,
								XValueType = searchObjectives[j].ToValueType(scenario.Settings.SimulationMethod, true),
								YValueType = searchObjectives[k].ToValueType(scenario.Settings.SimulationMethod, true),
								OtherValueTypes = other_ctypes,
								Source = new NumericChartDataCollection(from agg in res
									select agg.ObjectiveScores[segment][j], from b in res
									select b.ObjectiveScores[segment][k], from c in res
									select c.ObjectiveScores[segment].Where((double d, int i) => i != j && i != k).ToArray(), searchObjectives[j].ToValueType(scenario.Settings.SimulationMethod, true), searchObjectives[k].ToValueType(scenario.Settings.SimulationMethod, true), other_ctypes, from l in res
									select string.Format("Result #{0}", l.Index)),
								Precision = precision,
								Locale = locale,
								XAxisLabel = xAxisTitle,
								YAxisLabel = yAxisTitle,
								OtherAxisLabels = other_labels
							});
						}
						// The key is the pair of axis titles plus the adjusted segment label. If a
						// later pair produces the same key, its series replace the earlier ones.
						searchGraphDataCollection[new string[3]
						{
							xAxisTitle,
							yAxisTitle,
							segment.FixSegmentLabel(segments)
						}] = seriesCollection;
					}
				}
			}
			// The collection stays empty when no segment had two objectives, and ResultGraphs is
			// then cleared.
			if (searchGraphDataCollection.Any())
			{
				ResultGraphs = ResultGraphsViewModel.CreateSearch(searchGraphDataCollection);
			}
			else
			{
				ResultGraphs = null;
			}
		}

		/// <summary>
		/// Each label and its value share a row. The segment must be a key in SegmentCounts, and
		/// also in SegmentWeights and SegmentESS when weighting is on.
		/// </summary>
		private void WriteRespondentCounts(IReportGrid report, bool isUsingRespWeighting, string segment)
		{
			report.Write("Respondent Count", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold);
			report.Write(SimulationResult.SegmentCounts[segment], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
			if (isUsingRespWeighting)
			{
				report.LineFeed(1);
				report.Write("Weighted Respondent Total", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold);
				report.Write(SimulationResult.SegmentWeights[segment], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
				report.LineFeed(1);
				report.Write("Effective Sample Size", ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.Bold);
				report.Write(SimulationResult.SegmentESS[segment], ReportGridContentType.String, null, ReportGridAlignment.Right, ReportGridCellStyles.None);
			}
			// Two line feeds leave a blank row before whatever the caller writes next.
			report.LineFeed(2);
		}
	}
}
