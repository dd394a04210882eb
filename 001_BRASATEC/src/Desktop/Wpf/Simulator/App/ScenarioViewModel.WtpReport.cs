/*
 * Writes the simulator's willingness-to-pay and sensitivity results into a report grid, reading
 * the SimulationResult already held by the view model. The WTP path fills a summary tab with
 * warnings and then either one total table or segment sizes with segmented WTP tables and optional
 * standard errors. A segmented model also gets a per-segment details tab. Both report paths end by
 * writing the settings tab, and a helper maps extrapolation shares to highlight colors.
 */
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Extensions;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using System;
using System.Linq;
using System.Windows.Media;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	partial class ScenarioViewModel : BindableBase
	{
		/// <summary>
		/// Generates a Willingness to Pay (WTP) report.
		/// </summary>
		private void GenerateWtpReport(BRASATEC.Shared.ReportGrid.Abstractions.IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo)
		{
			// Bootstrap samples decide whether a second segmented table of standard errors follows
			// the WTP table.
			var generateBootstrap = scenario.Settings.WtpSettings.UseBootstrapSamples;
			report.AddTab("Results Summary");

			report.Write("WTP (Willingness to Pay) Results", fontStyles: ReportGridFontStyles.Bold, fontSize: 24);
			report.LineFeed(1);

			if (SimulationResult.Warnings != null && SimulationResult.Warnings.Any())
			{
				// Distinct drops duplicate warning texts so each is written once.
				foreach (var w in SimulationResult.Warnings.Distinct())
				{
					report.LineFeed(1);
					// A "[BLACK]" prefix marks a warning to be written in the default color;
					// Substring(7) removes exactly those seven prefix characters. Any other
					// warning is written in dark red.
					if (w.StartsWith("[BLACK]"))
					{
						report.Write(w.Substring(7));
					}
					else
					{
						report.Write(w, foreColor: ColorExtensions.ToDrawingColor(Colors.DarkRed));
					}
				}
				report.LineFeed(2);
			}

			// This checks the label count before the empty "Other@INTERNAL" label is removed. A
			// model with one real segment plus an empty Other column still takes the segmented
			// path.
			var segmentedModel =
				SimulationResult.SegmentLabels.Count() > 1;
			var segmentLabels =
				SimulationResult.SegmentLabels.ToArray();
			// Because of the &&, SegmentCounts is only indexed with "Other@INTERNAL" when that
			// label exists. The label is hidden only when it holds zero respondents.
			var hasOtherEmptyColumn = segmentLabels.Contains("Other@INTERNAL") && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0;
			if (hasOtherEmptyColumn)
				segmentLabels = segmentLabels.Where(l => l != "Other@INTERNAL").ToArray();
			// && binds tighter than ||. Weights are used when a weighting variable other than
			// "None" (any case) is set, or whenever the result reports respondent weights.
			var useWeightsForRespondents = !string.IsNullOrEmpty(scenario.Settings.WeightingVariable) &&
				string.Compare(scenario.Settings.WeightingVariable, "None", ignoreCase: true) != 0 ||
				SimulationResult.UsingRespondentWeights;
			// Item2 of each option-variable tuple is collected, with duplicates removed, to give
			// the price points passed to every table writer.
			var priceList =
				SimulationResult.OptionVariablesWithInterpolatedValues.Select(x => x.Item2).Distinct().ToList();

			if (!segmentedModel)
			{
				WriteRespondentCounts(report, useWeightsForRespondents, "Total@INTERNAL");

				// The second OrderBy makes LevelValue the primary key, and stable sorting keeps
				// attribute order among equal levels. ToLookup then groups by attribute, with each
				// group listed in level order.
				var modelInfoByLevel =
					SimulationResult.WillingnessToPayInfo.OrderBy(x => x.Attribute).OrderBy(x => x.LevelValue).
						ToLookup(x => x.Attribute, x => x);
				WriteWtpTable(report, scenario, attinfo, priceList, modelInfoByLevel, "Total@INTERNAL");
			}
			else // segemented, 
			{

				// Add note about extrapolated values if there are any. 
				if (SimulationResult.WillingnessToPayInfo.Any(x => x.ExtrapolationPct > 0)) {
					report.LineFeed(1);
					report.Write(
						"*Colored cells include extrapolated values. See Details by Segment for more information.",
						foreColor: ColorExtensions.ToDrawingColor(Colors.Red));
					report.LineFeed(1);
				}

				report.LineFeed(1);
				report.Write("Segment Sizes", fontStyles: ReportGridFontStyles.Bold);
				report.LineFeed(1);
				// Skipping one column leaves room for the row captions, so segment headers line up
				// above their values.
				report.NextColumn(1);

				foreach (var l in segmentLabels)
				{
					report.Write(l.FixSegmentLabel(segmentLabels), cellStyles: ReportGridCellStyles.AlignCenter | ReportGridCellStyles.Border,
						fontStyles: ReportGridFontStyles.Bold);
				}

				report.LineFeed(1);
				report.Write("Respondent Count", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Border);
				foreach (var l in segmentLabels)
				{
					report.Write(SimulationResult.SegmentCounts[l],
						alignment: ReportGridAlignment.Right);
				}

				if (useWeightsForRespondents)
				{

					report.LineFeed(1);
					report.Write("Weighted Respondent Total", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Border);
					foreach (var l in segmentLabels)
					{
						report.Write(SimulationResult.SegmentWeights[l],
							alignment: ReportGridAlignment.Right);
					}

					report.LineFeed(1);
					report.Write("Effective Sample Size", alignment: ReportGridAlignment.Right, cellStyles: ReportGridCellStyles.Border);
					foreach (var l in segmentLabels)
					{
						report.Write(SimulationResult.SegmentESS[l],
							alignment: ReportGridAlignment.Right);
					}
				}
				report.LineFeed(3);

				WriteSegmentedWtpTable(report, attinfo, priceList, segmentLabels, "Willingness To Pay");


				if (generateBootstrap)
				{
					WriteSegmentedWtpTable(report, attinfo, priceList, segmentLabels, "Standard Errors");
				}

				report.AddTab("Details by Segment");

				// Rows are grouped by segment once and then looked up for each label in the loop
				// below.
				var modelInfoBySegmentAndAttribute = SimulationResult.WillingnessToPayInfo.ToLookup(x => x.Segment,
						x => x);
				foreach (var l in segmentLabels)
				{
					report.Write(l.FixSegmentLabel(segmentLabels), cellStyles: ReportGridCellStyles.Border,
						fontStyles: ReportGridFontStyles.Bold);
					report.LineFeed(1);
					WriteRespondentCounts(report, useWeightsForRespondents, l);

					// Each segment always gets its header and respondent counts. A WTP table is
					// written only when the segment has respondents.
					if (SimulationResult.SegmentCounts[l] > 0)
					{
						var modelInfoByLevel = modelInfoBySegmentAndAttribute[l].OrderBy(x => x.Attribute).
							OrderBy(x => x.LevelValue).
							ToLookup(x => x.Attribute, x => x);
						WriteWtpTable(report, scenario, attinfo, priceList, modelInfoByLevel, l);
					}
				}
			}

			SettingsTab(report, scenario, search: false, wtp: true);
		}

		/// <summary>
		/// Converts an extrapolation percentage to a color for highlighting.
		/// </summary>
		private System.Drawing.Color? ExtrapolationPctToColor(double pct) {
			// Examples: 0 gives no color, 0.03 gives Goldenrod, 0.1 gives DarkOrange, and 0.2 or
			// more gives Red. Any negative value is below 0.05 and so gets Goldenrod.
			if (pct == 0)
			{
				return null;
			}
			else if (pct < 0.05)
			{
				return ColorExtensions.ToDrawingColor(Colors.Goldenrod);
			}
			else if (pct < 0.2)
			{
				return ColorExtensions.ToDrawingColor(Colors.DarkOrange);
			}
			else
			{
				return ColorExtensions.ToDrawingColor(Colors.Red);
			}
		}

		/// <summary>
		/// Generates a sensitivity report.
		/// </summary>
		private void GenerateSensitivityReport(BRASATEC.Shared.ReportGrid.Abstractions.IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo, UtilityType utilityType)
		{
			var reportObjectives = SimulationResult.ReportObjectives;

			// Exhaustive sensitivity has its own writer; every other method goes to the basic
			// writer.
			if (scenario.Settings.SearchSettings.SensitivityMethod == BRASATEC.Analysis.Simulation.Conjoint.SensitivityMethod.Exhaustive)
			{
				ExhaustiveSensitivity(report, scenario, attinfo, reportObjectives, utilityType);
			}
			else
			{
				BasicSensitivity(report, scenario, attinfo, reportObjectives, utilityType);
			}

			// As in the WTP report, the settings tab is added last, here with the wtp flag off.
			SettingsTab(report, scenario, search: false, wtp: false);
		}
	}
}
