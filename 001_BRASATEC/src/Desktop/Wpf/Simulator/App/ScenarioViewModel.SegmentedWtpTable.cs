/*
 * Writes a willingness-to-pay table, or its standard errors, into a report grid with one column
 * per segment. A header row comes first, then a label row. Each attribute then gets a bold name
 * row, a reference-level row and one row per level, with one cell per segment. Score cells are
 * coloured from each entry's extrapolation percentage through ExtrapolationPctToColor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Shared.ReportGrid.Abstractions;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AttributeTable = BRASATEC.Data.Conjoint.Attribute;
using System.Drawing;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint;
using Color = System.Drawing.Color;
using ColorValue = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace BRASATEC.Desktop.Wpf.Simulator.App {
	internal partial class ScenarioViewModel : BindableBase {

		#region Fields

		#endregion

		#region Properties

		#endregion

		#region Constructors

		#endregion

		#region Public Methods

		#endregion

		#region Private Methods


		#endregion

		private void WriteSegmentedWtpTable(IReportGrid report, IAttributeTable attinfo, List<double> attsWithInterpolation, string[] segmentLabels, string header) {
			// write attribute names
			report.NextColumn(1);
			// Skipping one column keeps the header above the segment columns rather than the Label
			// column, and Column - 1 in the merge points back at the header cell because Write
			// moves past it.
			report.Write(header);
			//Note: merge cells to make sure the top banner remains centered
			report.MergeCells(report.Row, report.Column - 1, 1, segmentLabels.Length);
			report.LineFeed();
			report.Write("Label", default, default, default, ReportGridCellStyles.Bold | ReportGridCellStyles.WrapText);
			foreach (var s in segmentLabels) {
				// FixSegmentLabel receives the whole label array, so each label shown may depend
				// on the others.
				var l = s.FixSegmentLabel(segmentLabels);
				report.Write(l, default, default, default, ReportGridCellStyles.Bold | ReportGridCellStyles.WrapText);
			}
			report.LineFeed();

			// write levels
			foreach (var b in SimulationResult.WillingnessToPayInfo.OrderBy(x => x.Attribute).ThenBy(x => x.LevelValue).ThenBy(x => x.Attribute).ToLookup(x => x.Attribute)) {
				// ToLookup keeps keys in order of first appearance, so after the sort the
				// attributes come out ascending, with ascending levels inside each.
				var a = b.Key;

				// Attribute label
				report.Write(attinfo[a].Label, default, default, default, ReportGridCellStyles.Bold);
				// The reference row takes its value from the group's first entry only and writes a
				// single N/A note instead of per-segment scores.
				report.LineFeed();

				// Reference level
				report.Write(
					FormatLevelValue(attinfo, a, b.ElementAt(0).ReferenceValue, attsWithInterpolation.Contains((double)a)),
					default, null, ReportGridAlignment.Center, ReportGridCellStyles.Bold, null, default, null, null);
				report.Write("N/A (Reference Level)", default, null, ReportGridAlignment.Center, ReportGridCellStyles.Bold, null, default, null, null);
				report.LineFeed();

				foreach (var item in b.ToLookup(x => x.LevelValue, x => x)) {

					report.Write(FormatLevelValue(attinfo, a, item.Key, attsWithInterpolation.Contains((double)a)), default, null, ReportGridAlignment.Center, ReportGridCellStyles.Bold, null, default, null, null);

					// scores
					var byStage = item.ToLookup(x => x.Segment, x => x);
					foreach (var s in segmentLabels) {
						// A segment gets an uncoloured N/A when its count is zero or it has no
						// entry at this level. If several entries share a segment, only the first
						// is shown.
						if (SimulationResult.SegmentCounts[s] > 0 && byStage.Contains(s)) {
							var attItem = byStage[s].ElementAt(0);
							// The header string picks the measure: exactly "Willingness To Pay"
							// prints averages, and any other header prints standard errors.
							if (header == "Willingness To Pay") {
								report.Write(attItem.WtpAverage, ReportGridContentType.Integer, null, ReportGridAlignment.Center, default, null, default, ExtrapolationPctToColor(attItem.ExtrapolationPct), null);
							}
							else {
								// A standard error equal to double.Epsilon prints as N/A but still
								// takes the extrapolation colour.
								if (attItem.WtpStandardError != double.Epsilon) {
									report.Write(attItem.WtpStandardError, ReportGridContentType.Integer, null, ReportGridAlignment.Center, default, null, default, ExtrapolationPctToColor(attItem.ExtrapolationPct), null);
								}
								else {
									report.Write("N/A", default, null, ReportGridAlignment.Center, default, null, default, ExtrapolationPctToColor(attItem.ExtrapolationPct), null);
								}
							}
						}
						else {
							report.Write("N/A", default, null, ReportGridAlignment.Center, default, null, default, null, null);
						}
					}
					report.LineFeed();
				}
				// Each attribute block ends with a blank row, and one more follows the whole
				// table.
				report.LineFeed();
			}
			report.LineFeed();
		}
	}
}
