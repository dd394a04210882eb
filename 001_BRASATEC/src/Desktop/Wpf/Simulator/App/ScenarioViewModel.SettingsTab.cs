/*
 * Builds the "Simulation Settings" tab of a report grid as rows of a bold label next to a plain
 * value. The rows cover run timing, the utility set, the simulation method, summary info, external
 * effects, and the optional search and WTP settings. SettingsTab reads SimulationResult and
 * Exercise from other parts of the partial class, so a finished simulation result must be in place
 * before it is called. FormatLevelValue turns a numeric attribute value into its level label when
 * the value sits exactly on a level. The nested classes are plain property holders with no logic.
 */
using Prism.Mvvm;
using Spire.Presentation;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Application;
using BRASATEC.Desktop.Wpf.AltSpecRules;
using BRASATEC.Desktop.Wpf.Core;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Desktop.Wpf.NotificationBanners;
using BRASATEC.Desktop.Wpf.Progress;
using BRASATEC.Extensions.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  internal partial class ScenarioViewModel : BindableBase
  {
    /// <summary>
    /// Plain holder for one run entry: a run ID, product and attribute numbers, a value and a
    /// prohibited flag, all settable with no checks.
    /// </summary>
    public class SensitivityRunItem
    {
      public string RunID { get; set; }

      public int Product { get; set; }

      public int Attribute { get; set; }

      public double Value { get; set; }

      public bool IsProhibited { get; set; }
    }

    #region Helpers

    // PRIVATE
    private void SettingsTab(
      Shared.ReportGrid.Abstractions.IReportGrid report,
      IConjointScenario scenario,
      bool search,
      bool wtp = false)
    {
      // Opens a new tab, and every later Write and LineFeed in this method lands on it. The search
      // and wtp flags come from the caller, and wtp defaults to false, so those sections appear
      // only when asked for; the other sections depend only on the scenario settings.
      report.AddTab(
        "Simulation Settings");

      // A TimeSpan from the result's finish minus start time, used both to pick the timing layout
      // and for the elapsed text.
      var elapsedTime = SimulationResult.FinishTime - SimulationResult.StartTime;
      // The dates below are formatted with this culture's short date pattern, a space, and its
      // short time pattern, so the text follows the app's culture setting rather than the machine
      // default.
      var culture = GlobalApplicationProperties.AppSettings.CurrentCulture;

      // A run under five seconds gets one "Simulation Time" row holding the finish time, e.g. 3.2
      // s gives a single row. Exactly 5.0 s or longer fails the test and goes to the else branch,
      // which writes separate start and finish rows.
      if (elapsedTime.TotalSeconds < 5)
      {
        // Labels use NormalLabel style in bold; the matching value Write right after it uses
        // NormalValue with no font style. That pattern repeats for every row in this method.
        report.Write(
         "Simulation Time",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        report.Write(
          SimulationResult.FinishTime.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern),
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        // LineFeed(1) closes the row so the next label starts in a new row; without it the next
        // pair would run on in the same row.
        report.LineFeed(1);
      }
      else
      {
        // Longer runs report start and finish on two rows so the duration can be shown alongside
        // the finish time.
        report.Write(
         "Simulation Start Time",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        report.Write(
          SimulationResult.StartTime.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern),
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);

        report.Write(
         "Simulation Finish Time",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        // The finish row also carries the elapsed time as text from ToFriendlyTimeString, in
        // parentheses after the formatted finish date and time.
        report.Write(
          SimulationResult.FinishTime.ToString(culture.DateTimeFormat.ShortDatePattern + " " + culture.DateTimeFormat.ShortTimePattern) + " (" + elapsedTime.ToFriendlyTimeString() + ")",
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);
      }
      // The utility set row is written for every report, whatever the flags or settings.
      report.Write(
        "Utility Set",
        Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
        null,
        Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
        Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
        null,
        Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
        null,
        null);

      // The value is the utility run selected on Exercise.UtilityManager when this tab is written.
      report.Write(
        Exercise.UtilityManager.SelectedUtilityRun,
        Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
        null,
        Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
        Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
        null,
        Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
        null,
        null);

      report.LineFeed(1);

      report.Write(
         "Simulation Method",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

      // ToDescription turns the enum value into its display text instead of the member name.
      report.Write(
        scenario.Settings.SimulationMethod.ToDescription(),
        Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
        null,
        Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
        Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
        null,
        Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
        null,
        null);

      report.LineFeed(1);

      //write summary info
      foreach (var pair in SimulationResult.SummaryInfo)
      {
        // One row per SummaryInfo entry, in that collection's enumeration order, with the key as
        // label and the value as text. An empty collection adds no rows.
        report.Write(
         pair.Key,
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        report.Write(
          pair.Value,
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);
      }

      //external effects
      if (scenario.Settings.ExternalEffectsSettings.UseMultistore)
      {
        // Everything in this block, including trip count, store count and respondent store info,
        // appears only when multistore is switched on. The availability method row comes first.
        report.Write(
        "Product Availability Method",
        Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
        null,
        Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
        Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
        null,
        Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
        null,
        null);

        report.Write(
          scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.Type.ToDescription(),
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);

        // When the method is Randomized First Choice and more than three trips are configured, the
        // report shows 3 and a note instead of the configured count. The configured setting itself
        // is left unchanged here. For example, a TripCount of 5 under RFC is shown as "3
        // (Automatically reduced by RFC for performance)".
        if (scenario.Settings.SimulationMethod == SimulationMethod.RandomizedFirstChoice &&
            scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.TripCount > 3)
        {
          report.Write(
           "Trip Count",
           Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
           null,
           Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
           Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
           null,
           Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
           null,
           null);

          report.Write(
           "3 (Automatically reduced by RFC for performance)",
           Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
           null,
           Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
           Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
           null,
           Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
           null,
           null);

          report.LineFeed(1);
        }
        else
        {
          report.Write(
          "Trip Count",
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
          null,
          null);

          // The configured TripCount is written as is when the method is not RFC or the count is 3
          // or less, e.g. a count of 3 under RFC shows "3".
          report.Write(
           scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.TripCount,
           Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
           null,
           Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
           Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
           null,
           Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
           null,
           null);

          report.LineFeed(1);
        }
        // The store count and respondent store info rows apply only to the
        // granular availability type.
        if (scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.Type == MultiStoreSimulatorSettings.DataType.Granular)
        {
          report.Write(
           "Store Count",
           Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
           null,
           Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
           Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
           null,
           Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
           null,
           null);

          // The store count is the number of entries in StoreLabels, counted at report time.
          report.Write(
            scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.StoreLabels.Count(),
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
            null,
            null);

          report.LineFeed(1);

          // Because this check sits inside the granular branch, the respondent row needs both the
          // granular type and UseRespondentStoreHitProbabilities.
          if (scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.UseRespondentStoreHitProbabilities)
          {
            report.Write(
            "Respondents with store info",
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
            null,
            null);

            // Reports how many entries RespondentStoreHitProbabilities holds, not a sum of
            // probabilities.
            report.Write(
              scenario.Settings.ExternalEffectsSettings.MultiStoreSettings.RespondentStoreHitProbabilities.Count(),
              Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
              null,
              Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
              Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
              null,
              Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
              null,
              null);

            report.LineFeed(1);
          }
        }
      }

      // Each external effect is checked on its own flag, so any mix of the multistore, awareness
      // and share adjustment rows can appear, in that fixed order.
      if (scenario.Settings.ExternalEffectsSettings.UseProductAwareness)
      {
        report.Write(
        "Product Awareness Summary",
        Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
        null,
        Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
        Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
        null,
        Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
        null,
        null);

        // The value is built from the entry count, e.g. 250 entries give "Using data for 250
        // respondents".
        report.Write(
          string.Format("Using data for {0} respondents", scenario.Settings.ExternalEffectsSettings.RespondentProductAwareness.Count()),
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);
      }
      // Share adjustment adds one row with the method's display text when its flag is on.
      if (scenario.Settings.ExternalEffectsSettings.UseShareAdjustment)
      {
        report.Write(
         "Share Adjustment Method",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        report.Write(
          scenario.Settings.ExternalEffectsSettings.ShareAdjustmentMethod.ToDescription(),
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
          null,
          null);

        report.LineFeed(1);
      }

      // The search block is written only when the caller passes search as true; the scenario's
      // search settings are not read otherwise.
      if (search)
      {
        report.Write(
         "Search Algorithm",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);

        // Unlike the other enums here, the algorithm is written with ToString, so the row shows
        // the enum member name.
        report.Write(
         scenario.Settings.SearchSettings.SearchAlgorithm.ToString(),
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
         null,
         null);

        report.LineFeed(1);

        // The label is plural only for two or more objectives; zero or one objective gives the
        // singular label. With zero objectives the value cell below is an empty string.
        if (scenario.Settings.SearchSettings.Objectives.Count() > 1)
        {
          report.Write(
          "Search Objectives",
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
          null,
          null);
        }
        else
        {
          report.Write(
         "Search Objective",
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
         null,
         null);
        }
        // Objective descriptions are joined with a comma and no space, e.g. two objectives "A" and
        // "B" give "A,B".
        report.Write(
         string.Join(",", scenario.Settings.SearchSettings.Objectives.Select(o => o.ToDescription())),
         Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
         null,
         Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
         Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
         null,
         Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
         null,
         null);

        report.LineFeed(1);

        // The replication count is shown only for the grid search.
        if (scenario.Settings.SearchSettings.SearchAlgorithm == SearchAlgorithm.Grid)
        {
          report.Write(
          "Replication Count",
           Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
           null,
           Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
           Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
           null,
           Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
           null,
           null);

          report.Write(
             scenario.Settings.SearchSettings.GridReplications,
             Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
             null,
             Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
             Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
             null,
             Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
             null,
             null);

          report.LineFeed(1);
        }

        // Only limits with a minimum or a maximum filled in are reported. A limit with no bound is
        // dropped here, and the checks inside the loop add only the bounds that are set.
        var objectiveLimits = scenario.Settings.SearchSettings.ObjectiveLimits.Where(l => !string.IsNullOrWhiteSpace(l.Minimum) || !string.IsNullOrWhiteSpace(l.Maximum)).ToArray();
        // When no limit survives the filter, neither the label nor any limit row is written.
        if (objectiveLimits.Any())
        {
          // Tracks whether the label column has been written yet, so the label appears once, on
          // the first limit's row.
          var first = true;
          foreach (var limit in objectiveLimits)
          {
            // Each limit's text is built up in steps. For example, an objective described as "X"
            // with PerUnit set, Minimum "10" and no Maximum gives "X (Per-unit), minimum=10".
            var limitText = limit.Objective.ToDescription();
            if (limit.PerUnit)
            {
              limitText += " (Per-unit)";
            }

            if (!string.IsNullOrWhiteSpace(limit.Minimum))
            {
              limitText += $", minimum={limit.Minimum}";
            }

            if (!string.IsNullOrWhiteSpace(limit.Maximum))
            {
              limitText += $", maximum={limit.Maximum}";
            }

            if (first)
            {
              // The label is plural when more than one limit remains after filtering.
              if (objectiveLimits.Count() > 1)
              {
                report.Write(
                  "Objective Limits",
                  Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
                  null,
                  Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
                  Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
                  null,
                  Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
                  null,
                  null);
              }
              else
              {
                report.Write(
                "Objective Limit",
                Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
                null,
                Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
                Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
                null,
                Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
                null,
                null);
              }
            }
            else
            {
              // Later limits skip the label cell instead of writing a label, so their text sits
              // under the first limit's value. Two limits give "Objective Limits | text1" on one
              // row and " | text2" on the next.
              report.NextColumn(1);
            }

            report.Write(
             limitText,
             Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
             null,
             Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
             Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
             null,
             Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
             null,
             null);

            // Every limit ends its own row, so n surviving limits take n rows.
            report.LineFeed(1);
          }
        }
      }

      // The WTP block is written only when the caller passes wtp as true. Under it, either the
      // bootstrap rows or the competitive sets row appears, never both.
      if (wtp)
      {
        // With bootstrap samples on, two rows follow: the sample count and the competitive sets
        // per sample. With it off, one row shows the number of competitive sets.
        if (scenario.Settings.WtpSettings.UseBootstrapSamples)
        {
          report.Write(
          "Number of bootstrap samples",
          Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
          null,
          Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
          Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
          null,
          Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
          null,
          null);

          // The value is written as configured in the settings.
          report.Write(
            scenario.Settings.WtpSettings.BootstrapSampleCount,
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
            null,
            null);

          report.LineFeed(1);

          report.Write(
            "Samples of competitors per bootstrap sample (requested)",
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
            null,
            null);

          // Written as configured; the label marks it as the requested number.
          report.Write(
            scenario.Settings.WtpSettings.BootstrapCompetitiveSetsPerSample,
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
            null,
            null);

          report.LineFeed(1);
        }
        else
        {
          report.Write(
            "Number of competitive sets (requested)",
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalLabel,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.Bold,
            null,
            null);

          // The configured count, again labeled as requested.
          report.Write(
            scenario.Settings.WtpSettings.NumberOfCompetitiveSets,
            Shared.ReportGrid.Abstractions.ReportGridContentType.Text,
            null,
            Shared.ReportGrid.Abstractions.ReportGridAlignment.Left,
            Shared.ReportGrid.Abstractions.ReportGridCellStyles.NormalValue,
            null,
            Shared.ReportGrid.Abstractions.ReportGridFontStyles.None,
            null,
            null);

          report.LineFeed(1);
        }
      }
    }

    /// <summary>
    /// Returns either a level label string or the raw double, boxed as object, so the caller gets
    /// text for exact levels and a number otherwise. attinfo is indexed by att, and the level list
    /// is indexed by a 1-based code.
    /// </summary>
    private object FormatLevelValue(
      IAttributeTable attinfo,
      int att,
      double value,
      bool interpolated)
    {
      // A value exactly equal to double.Epsilon is returned as "N/A" before any level lookup is
      // tried.
      if (value == double.Epsilon)
      {
        return "N/A";
      }

      // LevelValues.ToLevelCode maps the value against the attribute's level values from
      // GetLevelValues(false). The code it returns may be fractional and is checked against its
      // rounding below.
      var unroundedCode = LevelValues.ToLevelCode(
          value,
          attinfo[att].GetLevelValues(false));
      // Convert.ToInt32 rounds to the nearest integer, with halves going to the even neighbor, so
      // 2.5 becomes 2 and 3.5 becomes 4.
      int roundedCode = Convert.ToInt32(unroundedCode);
      // A label is returned only when the code is already whole and the value is not interpolated.
      // For example, code 2.0 returns the label at index 1, the second level, while 2.4 returns
      // the raw value. A true interpolated flag always returns the raw value, even on a whole
      // code.
      if (roundedCode == unroundedCode && !interpolated)
      {
        // exact level
        return attinfo[att][roundedCode - 1].Label;
      }
      // The fallback is the original value, not the level code.
      return value;
    }

    #endregion Helpers

    /// <summary>
    /// Holder for a parent window, a selected utility run name and a user interaction object; its
    /// properties are set and read elsewhere, with no checks here.
    /// </summary>
    public class SimulationRunInfo
    {
      public Window ParentWindow { get; set; }

      public string SelectedUtilityRun { get; set; }

      public IUserInteraction UserInteraction { get; set; }
    }
  }
}
