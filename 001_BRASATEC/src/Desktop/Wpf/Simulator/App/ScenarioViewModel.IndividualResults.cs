/*
 * Builds the Individual Results sheet of a scenario report and the result charts for a simulation
 * scenario. IndividualResultsTab writes an optional merged row of objective titles, then a full
 * header row, then one row per respondent with segment membership flags and the objective values
 * per option. The column order of the headers and the data rows must stay the same.
 * SimulationGraphsObjectives reads SimulationResult by segment and objective, builds chart series
 * with a locale and precision taken from the project settings, and hands them to
 * ResultGraphsViewModel.CreateSimulation, whose result replaces ResultGraphs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Core;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Desktop.Wpf.ReportGrid.Infragistics;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation;
using BRASATEC.Shared.FeatureFlags;
using BRASATEC.Shared.ReportGrid.Abstractions;
using BRASATEC;
using Factory = Infragistics.Documents.Excel.Factory;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  internal partial class ScenarioViewModel : Prism.Mvvm.BindableBase
  {
    /// <summary>
    /// Adds and fills the Individual Results tab. Each objective passed in becomes a block of
    /// columns: one per option label, one per netted share label, plus the None label under Share
    /// when the result has a None option.
    /// </summary>
    private void IndividualResultsTab(IReportGrid report, IConjointScenario scenario, ObjectiveFunction[] objectives)
    {
      report.AddTab("Individual Results");
      report.Write("Individual Results", ReportGridContentType.Title1, null, 0, ReportGridCellStyles.None);
      report.LineFeed(2);

      // Maps every segment label to whether it gets a membership column. ToDictionary throws if
      // SegmentLabels holds the same label twice.
      var segmentation = SimulationResult.SegmentLabels
        .ToDictionary(k => k, v => true);
      // The Total segment never gets a column. The indexer also adds the key if it was not among
      // the labels.
      segmentation["Total@INTERNAL"] = false;
      // An Other segment with no respondents is hidden as well.
      if (segmentation.ContainsKey("Other@INTERNAL")
        && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
      {
        segmentation["Other@INTERNAL"] = false;
      }

      // Takes a snapshot of the flags in dictionary order. It serves as a mask that is combined
      // position by position with each respondent's segment flags and decides which 1/0 columns
      // are written.
      var copySegments = segmentation.Values.ToArray();

      #region Setup Headers

      // Volume is dropped from both the header rows and the data columns, because every later
      // loop reads the reduced array.
      if (objectives.Contains(ObjectiveFunction.Volume))
      {
        // don't want this in the headings
        objectives = objectives.Except(new[] { ObjectiveFunction.Volume }).ToArray();
      }

      // The condensed row of objective titles is written only when at least two objective blocks
      // remain after Volume is removed.
      if (objectives.Count() > 1)
      {
        #region Condensed Header Row
        // colSpanLength is the width of one objective block: options, plus None, plus netted share
        // variables. For example, 4 options, a None option and 1 netted share give 6.
        var colSpanLength = SimulationResult.OptionLabels.Count();
        colSpanLength += SimulationResult.HasNoneOption ? 1 : 0; // none option
        colSpanLength += scenario.Settings.NettedShareVariables.Count();

        // Skips the ID column, then one column for each visible segment, so each title sits over
        // its own block.
        report.NextColumn();
        if (segmentation.Count() > 1)
        {
          foreach (var seg in segmentation)
          {
            if (seg.Value)
            {
              report.NextColumn();
            }
          }
        }
        foreach (var obj in objectives)
        {
          var title = obj.ToReportTitle(scenario.Settings.SimulationMethod, true);
          // The None column is written only under Share, so the other blocks are one column
          // narrower. With a width of 6, this merges 5 cells.
          if ((obj != ObjectiveFunction.Share) && SimulationResult.HasNoneOption)
          {
            // none of these should show up on the single line
            report.Write(title, ReportGridContentType.Title1, null, ReportGridAlignment.Center, ReportGridCellStyles.Total);
            // The merge at Column - 1 shows that Write leaves the cursor after the written cell.
            // Writing one cell plus NextColumn(colSpanLength - 2) moves colSpanLength - 1 columns,
            // to the first cell of the next block.
            report.MergeCells(report.Row, report.Column - 1, 1, colSpanLength - 1);
            report.NextColumn(colSpanLength - 2);
          }
          else
          {
            report.Write(title, ReportGridContentType.Title1, null, ReportGridAlignment.Center, ReportGridCellStyles.Total);
            // Share, or any objective when there is no None option, spans the full width. One
            // written cell plus NextColumn(colSpanLength - 1) moves exactly colSpanLength columns.
            report.MergeCells(report.Row, report.Column - 1, 1, colSpanLength);
            report.NextColumn(colSpanLength - 1);
          }
        }
        report.LineFeed(1);
        #endregion
      }

      // Full Header Row
      report.Write("ID", ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total | ReportGridCellStyles.ThickBottomBorder);
      // Segment columns appear only when the segmentation map has more than one entry. The count
      // includes entries switched off above, such as Total.
      if (segmentation.Count() > 1)
      {
        foreach (var seg in segmentation)
        {
          if (seg.Value)
          {
            report.Write(seg.Key.FixSegmentLabel(segmentation.Keys), ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total | ReportGridCellStyles.ThickBottomBorder);
          }
        }
      }
      // The header order here (options, netted shares, then None for Share only) must match
      // the label list built for each respondent below.
      foreach (var obj in objectives)
      {
        // write all the labels
        foreach (var label in SimulationResult.OptionLabels)
        {
          report.Write(label, ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total | ReportGridCellStyles.ThickBottomBorder);
        }
        foreach (var nettedLabel in SimulationResult.NettedShareLabels)
        {
          report.Write("[Netted Share] " + nettedLabel, ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total | ReportGridCellStyles.ThickBottomBorder);
        }
        if (SimulationResult.HasNoneOption
          && obj == ObjectiveFunction.Share)
        {
          report.Write(SimulationResult.NoneLabel, ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total | ReportGridCellStyles.ThickBottomBorder);
        }
      }

      #endregion
      report.LineFeed(1);

      #region Sort and Write Data

      // Writes one row per individual result: the ID label, the membership flags, then the values
      // of each objective block.
      for (int i = 0; i < SimulationResult.IndividualResultCount; i++)
      {
        string label = string.Empty;
        bool[] segments = null;
        Dictionary<string, ObjectivesResultItem> dict = null;
        // Fills label, segments and dict through the ref arguments. The pricing info is passed as
        // null when it does not implement IPricingEvaluator, because of the as cast.
        SimulationResult.GetIndividualResult(i, Exercise, Exercise.PricingInfo as IPricingEvaluator,
                          GlobalApplicationProperties.AppSettings.CurrentCulture,
                          ref label, ref segments, ref dict);
        // Zip stops at the shorter array, so the result has no more entries than the mask.
        // Segments hidden by the mask become false.
        segments = segments.Zip(copySegments, (a, b) => a && b).ToArray();
        report.Write(label, ReportGridContentType.Title1, null, 0, ReportGridCellStyles.Total, null, ReportGridFontStyles.None);
        if (segmentation.Count() > 1)
        {
          for (int j = 0; j < copySegments.Count(); j++)
          {
            if (copySegments[j])
            {
              // Writes 1 or 0 for each visible segment, in the same order as the segment headers.
              report.Write(segments[j] ? 1 : 0, ReportGridContentType.Title1, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.None);
            }
          }
        }
        foreach (ObjectiveFunction objective in objectives)
        {
          // Rebuilds the label order used by the header row for this objective, so each value
          // lands under its header.
          var labels = SimulationResult.OptionLabels.ToList();
          labels.AddRange(SimulationResult.NettedShareLabels);
          if (SimulationResult.HasNoneOption
            && objective == ObjectiveFunction.Share)
          {
            labels.Add(SimulationResult.NoneLabel);
          }
          var cellStyle = objective.ToCellStyle(scenario.Settings.SimulationMethod);
          // Picks the dict entries in the order of labels, then indexes each entry by the
          // objective to get the value that is written.
          var values = dict.GetValuesAsOrderedArray(labels).Select(x => x[objective].Value);
          foreach (var value in values)
          {
            report.Write(value, cellStyle, null, ReportGridAlignment.Right, ReportGridCellStyles.None, null, ReportGridFontStyles.None);
          }
        }
        report.LineFeed(1);
      }
      #endregion
    }
    /// <summary>
    /// Builds the chart series for each reported objective and each segment, then replaces
    /// ResultGraphs with the view model that CreateSimulation returns.
    /// </summary>
    private void SimulationGraphsObjectives(IConjointScenario scenario, IAttributeTable attributeTable)
    {
      // These are the values exported
      var reportObjectives = SimulationResult.ReportObjectives;

      var locale = GlobalApplicationProperties.AppSettings.CurrentCulture;
      // A non-empty CurrencyLocale setting replaces the application culture for the chart number
      // formatting. new CultureInfo throws for a culture name the platform does not recognise.
      var currencyLocale = _project.AdditionalSettings.GetValueAsType("CurrencyLocale", "en-US");
      if (!string.IsNullOrEmpty(currencyLocale))
      {
        locale = new CultureInfo(currencyLocale);
      }
      // Precision is 1 unless the project stores a Precision setting.
      var precision = 1;
      if (_project.AdditionalSettings.ContainsKey("Precision"))
      {
        precision = _project.AdditionalSettings.GetValueAsType<int>("Precision");
      }

      IEnumerable<string> segments = SimulationResult.SegmentLabels;
      MultikeyDictionary<string, CategoricalChartDataCollection> barChartDataCollection = null;
      // Purchase likelihood and total utility get no categorical bar data, and barChartDataCollection stays null. The
      // empty Other segment is removed only in this branch, so for those methods it still reaches
      // the series below.
      if (scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood
        && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
      {
        // Keyed by objective title and segment label.
        barChartDataCollection = new MultikeyDictionary<string, CategoricalChartDataCollection>(2);
        if (segments.Contains("Other@INTERNAL")
          && SimulationResult.SegmentCounts["Other@INTERNAL"] == 0)
        {
          segments = segments.Where(l => l != "Other@INTERNAL").ToArray();
        }
        foreach (var obj in reportObjectives)
        {
          // Only Share gets categorical bar data. It is read with a null label list, unlike the
          // filtered list used for the series below.
          if (obj == ObjectiveFunction.Share)
          {
            var objective = obj.ToReportTitle(scenario.Settings.SimulationMethod, true);
            foreach (var label in segments)
            {
              double[] values = SimulationResult.GetSimulationObjectivesBySegment(label, obj, null);
              // With a single segment the second key is null, the same rule used for SeriesLabel
              // below.
              barChartDataCollection[objective, ((segments.Count() > 1) ? label.FixSegmentLabel(segments) : null)]
                = new CategoricalChartDataCollection(obj.ToValueType(scenario.Settings.SimulationMethod), SimulationResult.MainReportLabels, values);
            }
          }
        }
      }

      var graphs = new Dictionary<string, ObservableCollection<CategoricalChartSeries>>();
      var barchart = new Dictionary<string, ObservableCollection<CategoricalChartSeries>>();
      foreach (var obj in reportObjectives)
      {
        var objective = obj.ToReportTitle(scenario.Settings.SimulationMethod, true);
        // ToList makes a copy, so removing None leaves SimulationResult.MainReportLabels
        // unchanged.
        var reportLabels = SimulationResult.MainReportLabels.ToList();
        // None stays in the chart only for Share and Volume.
        if (!obj.IsOneOf(ObjectiveFunction.Share, ObjectiveFunction.Volume))
        {
          // We don't want NONE showing up in the chart
          reportLabels.RemoveAll(x => x == SimulationResult.NoneLabel);
        }
        var series = new ObservableCollection<CategoricalChartSeries>();
        var barSeries = new ObservableCollection<CategoricalChartSeries>();
        foreach (var key in segments)
        {
          // The values follow reportLabels, so each data collection pairs labels and values by
          // position.
          var values = SimulationResult.GetSimulationObjectivesBySegment(key, obj, reportLabels);
          // Both series carry the same labels, values, value type, precision and locale. They
          // differ only in chart type.
          series.Add(new CategoricalChartSeries() { SeriesLabel = (segments.Count() > 1) ? key.FixSegmentLabel(segments) : null, Type = ChartType.Bar, ValueType = obj.ToValueType(scenario.Settings.SimulationMethod), Precision = precision, Locale = locale, Source = new CategoricalChartDataCollection(obj.ToValueType(scenario.Settings.SimulationMethod), reportLabels, values) });
          barSeries.Add(new CategoricalChartSeries() { SeriesLabel = (segments.Count() > 1) ? key.FixSegmentLabel(segments) : null, Type = ChartType.Column, ValueType = obj.ToValueType(scenario.Settings.SimulationMethod), Precision = precision, Locale = locale, Source = new CategoricalChartDataCollection(obj.ToValueType(scenario.Settings.SimulationMethod), reportLabels, values) });
        }
        // graphs holds the Column series and barchart the Bar series. Each goes to CreateSimulation
        // as the charts of its type.
        graphs[objective] = barSeries;
        barchart[objective] = series;
      }

      // ResultGraphs is replaced in a single assignment, after every series has been built.
      ResultGraphs = ResultGraphsViewModel.CreateSimulation(barChartDataCollection, barchart, graphs);
    }
  }
}
