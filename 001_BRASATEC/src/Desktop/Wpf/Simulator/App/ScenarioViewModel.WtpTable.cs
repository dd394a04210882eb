/*
 * Writes a willingness-to-pay (WTP) table for one segment into a report grid. The table has a
 * header row, then one block per attribute in ascending attribute-index order. Each block holds a
 * label row, a reference-level row and one row per WTP result. Confidence-interval columns are
 * added only when the scenario's WTP settings use bootstrap samples. Cell colours and trailing
 * footnotes show how many sampling draws were extrapolated or did not converge.
 */
using Prism.Mvvm;
using BRASATEC.Analysis.Mathematics;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Wpf.Core;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Shared.ReportGrid.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal partial class ScenarioViewModel : BindableBase
    {
        #region methods

        /// <summary>
        /// Writes the whole table from the grid's current position. attsWithInterpolation holds the
        /// attribute indices whose level values are formatted with the interpolation flag. segment
        /// must be a key in both SimulationResult.SegmentCounts and SimulationResult.SegmentESS,
        /// because the bootstrap branch looks it up in both.
        /// </summary>
        private void WriteWtpTable(IReportGrid report, IConjointScenario scenario, IAttributeTable attinfo,
            List<double> attsWithInterpolation,
            ILookup<int, WillingnessToPayResultInfoItem> resultsByAttributeIndex, string segment)
        {
            // The confidence level comes from the project's "ConfidenceInterval" setting and
            // defaults to 0.95 when that setting is absent. The same value labels the lower and
            // upper bound headers and is passed to the interval calculation.
            var ci = _project.AdditionalSettings.GetValueAsType("ConfidenceInterval", 0.95).ToConfidenceIntervalPercentage();
            bool useBootstrapSamples = scenario.Settings.WtpSettings.UseBootstrapSamples;
            if (_project.AdditionalSettings.ContainsKey("Precision"))
            {
                _project.AdditionalSettings.GetValueAsType<int>("Precision");
            }

            // Skips the first column so the "WTP" header sits above the numeric values, leaving
            // the level-label column without a header.
            report.NextColumn();

            report.Write("WTP",
                ReportGridContentType.Text, null,
                ReportGridAlignment.Left,
                ReportGridCellStyles.Border | ReportGridCellStyles.Header, null,
                ReportGridFontStyles.Bold, null, null);

            // The three extra headers must match the three cells written per row in the bootstrap
            // branch, or the columns would be misaligned.
            if (useBootstrapSamples)
            {
                report.Write("Std Error",
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Left,
                    ReportGridCellStyles.Border | ReportGridCellStyles.Header, null,
                    ReportGridFontStyles.Bold, null, null);
                report.Write(ci.GetLowerCILabel(),
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Left,
                    ReportGridCellStyles.Border | ReportGridCellStyles.Header, null,
                    ReportGridFontStyles.Bold, null, null);
                report.Write(ci.GetUpperCILabel(),
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Left,
                    ReportGridCellStyles.Border | ReportGridCellStyles.Header, null,
                    ReportGridFontStyles.Bold, null, null);
            }

            // Ends the header row.
            report.LineFeed();

            // Each lookup group holds every result for one attribute, and sorting by key fixes the
            // attribute order in the report.
            foreach (var levelValue in resultsByAttributeIndex.OrderBy(x => x.Key))
            {
                var attributeIndex = levelValue.Key;
                report.Write(attinfo[attributeIndex].Label,
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Left,
                    ReportGridCellStyles.Border, null,
                    ReportGridFontStyles.Bold, null, null);
                report.LineFeed();

                // The reference row takes its level from the first result in the group, so the
                // group must not be empty. It has no WTP value, only the text marker.
                report.Write(
                    FormatLevelValue(attinfo, attributeIndex,
                        levelValue.ElementAt(0).ReferenceValue, attsWithInterpolation.Contains(attributeIndex)),
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Right,
                    ReportGridCellStyles.Border, null,
                    ReportGridFontStyles.Regular, null, null);
                report.Write("N/A (Reference Level)",
                    ReportGridContentType.Text, null,
                    ReportGridAlignment.Right,
                    ReportGridCellStyles.Border, null,
                    ReportGridFontStyles.Regular, null, null);
                report.LineFeed();

                foreach (var wtp in levelValue)
                {
                    // Gives the fraction of draws that did not converge. For example, a WtpBasis
                    // of 950 against a WtpExpectedBasis of 1000 gives 1 - 0.95 = 0.05.
                    double convergencePct = 1 - (double)wtp.WtpBasis / wtp.WtpExpectedBasis;
                    // The row colour reflects the larger of the two problem fractions. With
                    // ExtrapolationPct 0.02 and convergencePct 0.05, the colour is chosen for
                    // 0.05.
                    var rowColor = ExtrapolationPctToColor(Math.Max(wtp.ExtrapolationPct, convergencePct));

                    report.Write(FormatLevelValue(attinfo, attributeIndex, wtp.LevelValue,
                            attsWithInterpolation.Contains(attributeIndex)),
                        ReportGridContentType.Text, null,
                        ReportGridAlignment.Right,
                        ReportGridCellStyles.Border, null,
                        ReportGridFontStyles.Regular, null, null);
                    // Every numeric cell in the row uses rowColor, so the extrapolation and
                    // convergence shading covers all the row's values.
                    report.Write(wtp.WtpAverage,
                        ReportGridContentType.Number, null,
                        ReportGridAlignment.Right,
                        ReportGridCellStyles.None, null,
                        ReportGridFontStyles.Regular, rowColor, null);
                    if (useBootstrapSamples)
                    {
                        // Standard error and bounds are written only when the segment has more
                        // than one member and the standard error differs from double.Epsilon.
                        // Otherwise three "N/A" cells keep the row aligned with the headers.
                        if (SimulationResult.SegmentCounts[segment] > 1 && wtp.WtpStandardError != double.Epsilon)
                        {
                            report.Write(wtp.WtpStandardError,
                                ReportGridContentType.Number, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                            // The bounds come from the mean, the standard error, the segment's
                            // effective sample size and the chosen confidence level.
                            var estimate = BRASATEC.Analysis.Mathematics.Statistics.ConfidenceIntervalFunctions.FromStandardError
                                (wtp.WtpAverage,
                                 wtp.WtpStandardError,
                                 SimulationResult.SegmentESS[segment],
                                 ci);
                            report.Write(estimate.LowerBound,
                                ReportGridContentType.Number, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                            report.Write(estimate.UpperBound,
                                ReportGridContentType.Number, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                        }
                        else
                        {
                            report.Write("N/A",
                                ReportGridContentType.Text, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                            report.Write("N/A",
                                ReportGridContentType.Text, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                            report.Write("N/A",
                                ReportGridContentType.Text, null,
                                ReportGridAlignment.Right,
                                ReportGridCellStyles.None, null,
                                ReportGridFontStyles.Regular, rowColor, null);
                        }
                    }

                    // Picks one footnote for the cell after the last value. One case covers both
                    // extrapolated and non-converged draws, one covers extrapolation only, and one
                    // covers non-convergence only. Non-convergence is detected by the basis counts
                    // differing rather than by convergencePct being positive.
                    if (wtp.ExtrapolationPct > 0 &&
                        wtp.WtpExpectedBasis != wtp.WtpBasis)
                    {
                        // Fractions become percentages with one decimal in the current culture.
                        // For example, 0.125 is shown as 12.5.
                        string extrapolatedPct = (wtp.ExtrapolationPct * 100.0).ToFriendlyString(1, GlobalApplicationProperties.AppSettings.CurrentCulture);
                        string convergedPct = (convergencePct * 100.0).ToFriendlyString(1, GlobalApplicationProperties.AppSettings.CurrentCulture);
                        report.Write($"*{extrapolatedPct}% of the sampling draws resulted in extrapolated values, " +
                            $"and {convergedPct}% did not converge",
                            ReportGridContentType.Text, null,
                            ReportGridAlignment.Left,
                            ReportGridCellStyles.None, null,
                            ReportGridFontStyles.Regular, rowColor, null);
                    }

                    else if (wtp.ExtrapolationPct > 0)
                    {
                        string extrapolatedPct = (wtp.ExtrapolationPct * 100.0).ToFriendlyString(1, GlobalApplicationProperties.AppSettings.CurrentCulture);
                        report.Write($"*{extrapolatedPct}% of the sampling draws resulted in extrapolated values",
                            ReportGridContentType.Text, null,
                            ReportGridAlignment.Left,
                            ReportGridCellStyles.None, null,
                            ReportGridFontStyles.Regular, rowColor, null);
                    }

                    else if (wtp.WtpExpectedBasis != wtp.WtpBasis)
                    {
                        string convergedPct = (convergencePct * 100.0).ToFriendlyString(1, GlobalApplicationProperties.AppSettings.CurrentCulture);
                        report.Write($"*{convergedPct}% of the sampling draws did not converge",
                            ReportGridContentType.Text, null,
                            ReportGridAlignment.Left,
                            ReportGridCellStyles.None, null,
                            ReportGridFontStyles.Regular, rowColor, null);
                    }

                    // Ends this result's row, whether or not a footnote was written.
                    report
                        .LineFeed();
                }

                // Leaves a blank line between attribute blocks.
                report
                    .LineFeed();
            }
            // Adds a final blank line after the last attribute block.
            report
                    .LineFeed();
        }
        #endregion
    }
}
