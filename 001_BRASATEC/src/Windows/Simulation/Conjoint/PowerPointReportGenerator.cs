using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis.Utilities.UtilityConversion.Core;
using BRASATEC.Data.Conjoint.Attributes.Abstractions;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Extensions.Core;
using BRASATEC.Shared.SpecializedDictionaries;
using Spire.Presentation;
using Spire.Presentation.Charts;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Holds the report entry point, the slide helpers as extension methods on Presentation and
    /// ISlide, and the nested MatrixWriter used by the base case tables.
    /// </summary>
    static class PowerPointReportGenerator
    {
        /// <summary>
        /// Margin applied on every side. Titles start at (20, 20). The content rectangle used
        /// throughout starts at y = 20 + 80 = 100 and has height H - 80 - 60, so its bottom sits at
        /// H - 40. That leaves twice the padding below it, while the width W - 40 leaves 20 on the
        /// left and on the right.
        /// </summary>
        const int SLIDEPADDING = 20;
        const int TITLEHEIGHT = 80;
        /// <summary>
        /// Title text height used by AddTextArea; the shrink-on-overflow autofit set there can
        /// render titles smaller than this.
        /// </summary>
        const float TITLEFONTHEIGHT = 48;
        /// <summary>
        /// Text height for each numbered item written by AddNumberedList.
        /// </summary>
        const float TEXTFONTHEIGHT = 36;

        /// <summary>
        /// Fill colors for chart series, chosen by series index in AddBarChart and AddUtilityChart.
        /// The index wraps modulo the 15 entries, so a sixteenth series gets the first entry again.
        /// </summary>
        static readonly string[] GRAPHCOLORS = new[] { "#6699cc", "#ff6633", "#999999", "#ffcc00", "#3366cc", "#669933", "#336699", "#993300", "#666666",
                                                        "#996600", "#333366", "#336633", "#6699cc", "#ff9966", "#cccccc" };
        /// <summary>
        /// Tells AddNewSlide whether the presentation's first slide has been handed out yet.
        /// Because it is static, every call to CreateAsync shares it. CreateAsync resets it to true
        /// before building, and AddNewSlide sets it to false on first use.
        /// </summary>
        static bool _firsttime = true;

        /// <summary>
        /// Builds and returns the whole deck without saving it. scenarioresults maps a scenario
        /// label to its view model and simulation result; that label becomes the slide title and
        /// the key used by the base case comparison. settingsvm supplies the section flags, segment
        /// and weight choices, the scaling method and the decimal precision passed to every chart
        /// and table. Scenario sections visit scenarioresults in the order its Keys enumerate.
        /// </summary>
        public static async Task<Presentation> CreateAsync(IConjointExerciseInfo exercise, IDemographicProvider demographics, string utilityrun,
            Dictionary<string, PowerPointReportItem> scenarioresults, PowerPointReportSettingsViewModel settingsvm)
        {
            // Must run before the first AddNewSlide call so that call returns Slides[0]. Otherwise
            // a false value left by an earlier call would make every slide an appended one.
            _firsttime = true;

            // Step 1: create the base presentation and get the slide size

            var p = new Presentation();
            // The aspect ratio is fixed before slidesize is read, so every rectangle computed from
            // slidesize.Width and slidesize.Height fits the 16:9 page.
            p.SlideSize.Type = SlideSizeType.Screen16x9;
            var slidesize = p.SlideSize.Size;

            // Materialised once and reused as the attribute summary list, the importance chart
            // rows and the leading columns of the scenario description tables.
            var attributelabels = exercise.AttributeInfo.GetAttributeLabels().ToList();
            // This provider is disposed in the finally blocks of the utility and importance
            // sections. The metadata read next supplies the utility type that chooses between the
            // HB and PointFinder branches.
            var utilityprovider = await exercise.UtilityManager.GetRunAsync(utilityrun).ConfigureAwait(false);

            var utilitymetadata = await utilityprovider.GetConjointMetaDataAsync().ConfigureAwait(false);
            var uitilitytype = utilitymetadata.UtilityType;
            // The coding methods of this merged model decide how many utility parameters each
            // attribute occupies when the flat utility vectors are split per attribute below.
            var attributemodel = exercise.AttributeInfo.MergeModels(utilitymetadata.Model);
            var utilitycontainsnone = utilitymetadata.ContainsNoneParameter;

            // Attribute summary slide
            if (settingsvm.IncludeAttributeSummary)
            {
                // The title rectangle spans the slide width minus both margins and is TITLEHEIGHT
                // tall.
                var slide = p.AddNewSlide();
                slide.AddTextArea("Attributes", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                // The numbered list fills the content rectangle below the title.
                slide.AddNumberedList(attributelabels, new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING));
            }

            // Level summary slides
            if (settingsvm.IncludeLevelSummaries)
            {
                // Adds one slide per attribute, titled with its label. An attribute with no level
                // labels gets a title-only slide, because the list is added only when labels
                // exist.
                for (var i = 0; i < exercise.AttributeInfo.Count; i++)
                {
                    var slide = p.AddNewSlide();
                    slide.AddTextArea(exercise.AttributeInfo[i].Label, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                    var labels = exercise.AttributeInfo[i].GetLevelLabels();
                    if (labels.Any())
                    {
                        slide.AddNumberedList(labels, new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING));
                    }
                }
            }

            // Keyed by segment label, or by "Total" for PointFinder runs. Each value holds
            // importances per attribute already multiplied by 100, so 0.25 becomes 25. The
            // importance chart takes its series from these keys and indexes each array by
            // attribute position.
            var averageutilities = new Dictionary<string, double[]>(); // stores the total or segmented averages importances for later use

            // Utility slides
            if (settingsvm.IncludeUtilities)
            {
                try
                {
                    // Only HB and PointFinder runs produce utility slides. Any other utility type
                    // adds no slides here and leaves averageutilities empty.
                    if (uitilitytype == UtilityType.HB) // hb data - compute segmented average utilities
                    {
                        // create segmentation provider
                        ISegmentationProvider segmentationprovider = null;

                        // A segmentation provider is built only when at least one segment category
                        // is checked; otherwise it stays null. IsChecked is nullable, and null
                        // counts as unchecked.
                        if (settingsvm.SegmentOptions.Any() && settingsvm.SegmentOptions.Any(v => v.IsChecked.GetValueOrDefault())) // must check if properties haven't been set
                        {
                            // Maps each checked category name to the names of its checked
                            // subcategories. ToDictionary throws if two checked categories share a
                            // name, and a checked category with no checked subcategories maps to
                            // an empty array.
                            var segmentcategoryandoptions = settingsvm.SegmentOptions.Where(o => o.IsChecked.GetValueOrDefault()).ToDictionary(k => k.Name, v => v.SubCategories.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => c.Name).ToArray());
                            var overrideuseaddonsegondefinedsegments = exercise.GetSegmentationAnalysisMethodFromScenarios();
                            segmentationprovider = SegmentationProvider.Create(demographics, segmentcategoryandoptions, GlobalApplicationProperties.AppSettings.CurrentCulture, overrideuseaddonsegondefinedsegments);
                        }

                        // create weight provider
                        IRespondentWeightingProvider weightprovider = null;

                        if (settingsvm.WeightOptions != null && settingsvm.WeightOptions.Any()) // must check if properties haven't been set
                        {
                            // Single requires exactly one checked weight option and throws when
                            // none or several are checked. Choosing the option named "None" leaves
                            // weightprovider null, so no weighting provider is passed on.
                            if (settingsvm.WeightOptions.Single(v => v.IsChecked).Name != "None")
                            {
                                weightprovider = RespondentWeightingProvider.Create(demographics, settingsvm.WeightOptions.Single(o => o.IsChecked).Name, GlobalApplicationProperties.AppSettings.CurrentCulture);
                            }
                        }

                        // create average utility report
                        var averageutilityreport = await AverageUtilityReportInfo.CreateAsync(utilityprovider, CancellationToken.None, exercise.AttributeInfo, segmentationprovider, weightprovider).ConfigureAwait(false);

                        // prep the segment labels
                        var segmentlabels = averageutilityreport.SegmentLabels.AsArray();
                        // The "Other@INTERNAL" segment is dropped from the labels only when it
                        // holds zero respondents, so no empty column is charted. When it has
                        // respondents it stays.
                        if (segmentlabels.Contains("Other@INTERNAL")
                            && (averageutilityreport.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0))
                        {
                            segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                        }

                        var utilities = new Dictionary<string, double[][]>();

                        foreach (var seg in segmentlabels)
                        {
                            // Averages are requested with the scaling method chosen in settings.
                            // The standard deviations are returned but not used.
                            averageutilityreport.SegmentedUtilityReports[seg].GetAverageUtilities(settingsvm.ScalingMethod, out var avg, out var stdevs);

                            var utilitysdpairs = new double[attributemodel.Count][];

                            // Splits the flat average vector into one slice per attribute, with u
                            // as the running offset. Effects-coded attributes take one value per
                            // level, while continuous, monotone and non-continuous ones take a
                            // single value. For example, a 3-level effects attribute, a continuous
                            // one and a 2-level effects one read positions 0–2, 3 and 4–5. A
                            // coding method not listed leaves its slot null and does not advance
                            // u.
                            for (int i = 0, u = 0; i < attributemodel.Count; i++)
                            {
                                switch (attributemodel.AttributeCodingMethods[i])
                                {
                                    case AttributeCodingMethod.Effects:
                                    case AttributeCodingMethod.ManualEffects:
                                        {
                                            // Skip and Take stop at the end of the array, so a
                                            // vector that is too short yields a shorter slice
                                            // rather than an exception here.
                                            utilitysdpairs[i] = avg.Skip(u).Take(attributemodel[i].Count).ToArray();
                                            u += attributemodel[i].Count;
                                        }
                                        break;
                                    case AttributeCodingMethod.Continuous:
                                    case AttributeCodingMethod.Monotone:
                                    case AttributeCodingMethod.NonContinuous:
                                        {
                                            utilitysdpairs[i] = avg.Skip(u).Take(1).ToArray();
                                            u += 1;
                                        }
                                        break;
                                }
                            }

                            utilities[seg] = utilitysdpairs;
                        }

                        foreach (var seg in segmentlabels)
                        {
                            // Importances for this segment, one per attribute, scaled to
                            // percentages; the second output is discarded.
                            averageutilityreport.SegmentedUtilityReports[seg].GetAverageImportances(out var importances, out var _);
                            importances = importances.Select(x => x * 100).ToArray();
                            averageutilities[seg] = importances;
                        }

                        // create utility bar charts
                        for (var a = 0; a < attributemodel.Count; a++)
                        {
                            var slide = p.AddNewSlide();
                            slide.AddTextArea(exercise.AttributeInfo[a].Label, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                            // Effects-coded attributes chart one row per level with one series per
                            // segment. The other coding methods chart a single row labelled with
                            // the attribute itself.
                            switch (attributemodel.AttributeCodingMethods[a])
                            {
                                case AttributeCodingMethod.Effects:
                                case AttributeCodingMethod.ManualEffects:
                                    {
                                        var rowlabels = attributemodel[a].GetLevelLabels();
                                        // values[r, c] takes level r of attribute a for segment c
                                        // from the slices built above. The number of level labels
                                        // must match the slice length, or the index runs past it.
                                        var values = new double[rowlabels.Count(), segmentlabels.Length]; // row is level, column is segment

                                        for (var r = 0; r < rowlabels.Count(); r++)
                                        {
                                            for (var c = 0; c < segmentlabels.Count(); c++)
                                            {
                                                values[r, c] = utilities[segmentlabels[c]][a][r];
                                            }
                                        }

                                        var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                                        // Series names pass through MiscExtensions.FixSegmentLabel
                                        // together with the full label set. Their order matches
                                        // the value columns because both follow segmentlabels.
                                        slide.AddUtilityChart(segmentlabels.Select(s => MiscExtensions.FixSegmentLabel(s, segmentlabels)), rowlabels, values, settingsvm.Precision, gp);
                                    }
                                    break;
                                case AttributeCodingMethod.Continuous:
                                case AttributeCodingMethod.Monotone:
                                case AttributeCodingMethod.NonContinuous:
                                    {
                                        // A single row carries the attribute's one parameter,
                                        // labelled with the attribute name.
                                        var rowlabels = new[] { attributemodel[a].Label };
                                        var values = new double[rowlabels.Count(), segmentlabels.Length]; // note: there will only ever be one row here

                                        for (var r = 0; r < rowlabels.Count(); r++)
                                        {
                                            for (var c = 0; c < segmentlabels.Count(); c++)
                                            {
                                                values[r, c] = utilities[segmentlabels[c]][a][r];
                                            }
                                        }

                                        var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                                        slide.AddUtilityChart(segmentlabels.Select(s => MiscExtensions.FixSegmentLabel(s, segmentlabels)), rowlabels, values, settingsvm.Precision, gp);
                                    }
                                    break;
                            }
                        }
                    }
                    else if (uitilitytype == UtilityType.PointFinder) // non-segmented average utilities
                    {
                        // A PointFinder run is charted as one "Total" column built from utilities
                        // fetched with a null argument.
                        var util = await utilityprovider.GetUtilitiesAsync(null).ConfigureAwait(false);

                        // The rescaled utilities feed the charts. The importances below are
                        // computed from the unrescaled util.Utilities, and utilitycontainsnone
                        // tells the rescaler whether the vector carries a none parameter.
                        var utilities = UtilityRescaler.Rescale(settingsvm.ScalingMethod, attributemodel, utilitycontainsnone, util.Utilities);

                        var importances = UtilityRescaler.GetImportances(attributemodel, util.Utilities);
                        averageutilities["Total"] = importances.Select(x => x * 100).ToArray();

                        // group the utilities for each attribute
                        var grouped = new double[attributemodel.Count][];

                        // Same offset split as in the HB branch, applied to the rescaled vector.
                        for (int i = 0, u = 0; i < attributemodel.Count; i++)
                        {
                            switch (attributemodel.AttributeCodingMethods[i])
                            {
                                case AttributeCodingMethod.Effects:
                                case AttributeCodingMethod.ManualEffects:
                                    {
                                        grouped[i] = utilities.Skip(u).Take(attributemodel[i].Count).ToArray();
                                        u += attributemodel[i].Count;
                                    }
                                    break;
                                case AttributeCodingMethod.Continuous:
                                case AttributeCodingMethod.Monotone:
                                case AttributeCodingMethod.NonContinuous:
                                    {
                                        grouped[i] = utilities.Skip(u).Take(1).ToArray();
                                        u += 1;
                                    }
                                    break;
                            }
                        }

                        // create utility bar charts
                        for (var a = 0; a < attributemodel.Count; a++)
                        {
                            var slide = p.AddNewSlide();
                            slide.AddTextArea(exercise.AttributeInfo[a].Label, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                            switch (attributemodel.AttributeCodingMethods[a])
                            {
                                case AttributeCodingMethod.Effects:
                                case AttributeCodingMethod.ManualEffects:
                                    {
                                        var rows = attributemodel[a].GetLevelLabels();
                                        // A one-column matrix, so AddUtilityChart hides the legend
                                        // for these charts.
                                        var values = new double[rows.Count(), 1];

                                        for (var r = 0; r < rows.Count(); r++)
                                        {
                                            values[r, 0] = grouped[a][r];
                                        }

                                        var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                                        // "Total" is used as the series name directly, without
                                        // FixSegmentLabel.
                                        slide.AddUtilityChart(new[] { "Total" }, rows, values, settingsvm.Precision, gp);
                                    }
                                    break;
                                case AttributeCodingMethod.Continuous:
                                case AttributeCodingMethod.Monotone:
                                case AttributeCodingMethod.NonContinuous:
                                    {
                                        var rows = new[] { attributemodel[a].Label };
                                        var values = new double[rows.Count(), 1];

                                        for (var r = 0; r < rows.Count(); r++)
                                        {
                                            values[r, 0] = grouped[a][r];
                                        }

                                        var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                                        slide.AddUtilityChart(new[] { "Total" }, rows, values, settingsvm.Precision, gp);
                                    }
                                    break;
                            }
                        }
                    }
                }
                finally
                {
                    (utilityprovider as IDisposable)?.Dispose();
                }
            }

            // Importance slide
            if (settingsvm.IncludeImportances)
            {
                // Importances are computed here only when the dictionary is still empty, for
                // example when utility slides were not requested or the run type matched neither
                // branch. Otherwise the values gathered during the utility section are charted
                // directly.
                if (averageutilities.Count == 0)
                {
                    try
                    {
                        // Provider setup and the "Other@INTERNAL" filtering repeat the utility
                        // section, but only importances are read from the report.
                        if (uitilitytype == UtilityType.HB) // hb data - compute segmented importances
                        {
                            // create segmentation provider
                            ISegmentationProvider segmentationprovider = null;

                            if (settingsvm.SegmentOptions.Any() && settingsvm.SegmentOptions.Any(v => v.IsChecked.GetValueOrDefault())) // must check if properties haven't been set
                            {
                                var segmentcategoryandoptions = settingsvm.SegmentOptions.Where(o => o.IsChecked.GetValueOrDefault()).ToDictionary(k => k.Name, v => v.SubCategories.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => c.Name).ToArray());
                                var overrideuseaddonsegondefinedsegments = exercise.GetSegmentationAnalysisMethodFromScenarios();
                                segmentationprovider = SegmentationProvider.Create(demographics, segmentcategoryandoptions, GlobalApplicationProperties.AppSettings.CurrentCulture, overrideuseaddonsegondefinedsegments);
                            }

                            // create weight provider
                            IRespondentWeightingProvider weightprovider = null;

                            if (settingsvm.WeightOptions != null && settingsvm.WeightOptions.Any()) // must check if properties haven't been set
                            {
                                if (settingsvm.WeightOptions.Single(v => v.IsChecked).Name != "None")
                                {
                                    weightprovider = RespondentWeightingProvider.Create(demographics, settingsvm.WeightOptions.Single(o => o.IsChecked).Name, GlobalApplicationProperties.AppSettings.CurrentCulture);
                                }
                            }

                            // create average utility report
                            var averageutilityreport = await AverageUtilityReportInfo.CreateAsync(utilityprovider, CancellationToken.None, exercise.AttributeInfo, segmentationprovider, weightprovider).ConfigureAwait(false);

                            var segmentlabels = averageutilityreport.SegmentLabels.AsArray();
                            if (segmentlabels.Contains("Other@INTERNAL")
                                && (averageutilityreport.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0))
                            {
                                segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                            }

                            foreach (var seg in segmentlabels)
                            {
                                averageutilityreport.SegmentedUtilityReports[seg].GetAverageImportances(out var importances, out var _);
                                importances = importances.Select(x => x * 100).ToArray();
                                averageutilities[seg] = importances;
                            }
                        }
                        else if (uitilitytype == UtilityType.PointFinder) // non-segmented average utilities
                        {
                            // Importances come from the unrescaled utilities, as in the utility
                            // section's PointFinder branch.
                            var util = await utilityprovider.GetUtilitiesAsync(null).ConfigureAwait(false);

                            var importances = UtilityRescaler.GetImportances(attributemodel, util.Utilities);
                            averageutilities["Total"] = importances.Select(x => x * 100).ToArray();
                        }
                    }
                    finally
                    {
                        (utilityprovider as IDisposable)?.Dispose();
                    }
                }

                var slide = p.AddNewSlide();
                slide.AddTextArea("Importances", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);
                // Each dictionary key becomes one series, and rows are the attribute labels.
                // importances[r] is read by attribute position, so every array needs at least one
                // entry per attribute label.
                var columnlabels = averageutilities.Keys.ToArray();
                var rowlabels = attributelabels;

                // values is filled column by column, one key at a time, to match the series order
                // of columnlabels.
                var values = new double[rowlabels.Count(), columnlabels.Length];
                for (var c = 0; c < columnlabels.Length; c++)
                {
                    var importances = averageutilities[columnlabels[c]];
                    for (var r = 0; r < rowlabels.Count(); r++)
                    {
                        values[r, c] = importances[r];
                    }
                }

                // Series names pass through FixSegmentLabel against the key list. A single key,
                // such as "Total", hides the legend.
                slide.AddBarChart(columnlabels.Select(c => MiscExtensions.FixSegmentLabel(c, columnlabels)), rowlabels, values, settingsvm.Precision, gp);
            }

            // Utility and importance reminder slides
            if (settingsvm.IncludeUtilityExplanations)
            {
                // Utility reminders appear only alongside utility slides, and importance reminders
                // only alongside the importance chart. With neither flag set, this section adds
                // nothing.
                if (settingsvm.IncludeUtilities)
                {
                    var slide1 = p.AddNewSlide();
                    slide1.AddTextArea("Utility Reminders", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                    var reminder = new List<string>
                    {
                        "Interval scaled (no ratio operations)",
                        "Utilities are relative (negatives aren't inherently bad, positives aren't inherently good)",
                        "You cannot compare across attributes"
                    };
                    slide1.AddNumberedList(reminder, new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING));
                }

                if (settingsvm.IncludeImportances)
                {
                    var slide2 = p.AddNewSlide();
                    slide2.AddTextArea("Importances Reminders", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                    var impreminderList = new List<string>
                    {
                        "Importances are directly related to the levels included in the exercise"
                    };
                    slide2.AddNumberedList(impreminderList, new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING));
                }
            }

            // Scenario shares slides
            if (settingsvm.IncludeScenarioDescriptionShares)
            {
                // Adds one table slide per scenario, titled with its key, combining level labels
                // and shares.
                foreach (var entry in scenarioresults.Keys)
                {
                    var scenariovm = scenarioresults[entry].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    var simulationresult = scenarioresults[entry].Result;
                    // Total shares are logit objectives for the "Total@INTERNAL" segment. Entry r
                    // belongs to alternative r of MainReportLabels and is multiplied by 100 for
                    // display.
                    var totalshares = simulationresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Logit, null);

                    // prep the column labels and fix segment labeling
                    var columnlabels = attributelabels.ToList();
                    // Segment labels here come from the simulation result, not from the segment
                    // options in settings.
                    var segmentlabels = simulationresult.SegmentLabels.AsArray();
                    if (segmentlabels.Contains("Other@INTERNAL") && simulationresult.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }

                    // Attribute labels come first and segment labels follow, so column c <
                    // attributelabels.Count is an attribute. For example, 3 attributes with
                    // segments Total, A and B give 6 columns, with Total at index 3.
                    columnlabels.AddRange(segmentlabels);
                    var rowlabels = simulationresult.MainReportLabels.ToArray();

                    // prep the data values

                    var values = new object[rowlabels.Count(), columnlabels.Count()];

                    // The total column is located by label among the segment columns and filled
                    // first from the shares already fetched.
                    var totalcolumnindex = columnlabels.IndexOf("Total@INTERNAL"); // this assumes the labels are generated properly to ensure a total column - should be ok

                    // One share per alternative row, scaled to percent.
                    for (var r = 0; r < rowlabels.Count(); r++)
                    {
                        values[r, totalcolumnindex] = 100 * totalshares[r];
                    }

                    for (var c = 0; c < columnlabels.Count; c++)
                    {
                        if (c != totalcolumnindex)
                        {
                            // Attribute columns show the level label of the scenario option whose
                            // Label equals the row label, read through the option's indexer at
                            // position c. Rows with no matching option get an empty string.
                            if (c < attributelabels.Count)
                            {
                                for (var r = 0; r < rowlabels.Count(); r++)
                                {
                                    var levellabel = string.Empty;

                                    // The option is matched by label text, so when two options
                                    // share a label, First picks the earlier one.
                                    if (scenariovm.Options.Select(o => o.Label).Contains(rowlabels[r]))
                                    {
                                        levellabel = scenariovm.Options.First(o => o.Label == rowlabels[r])[c];
                                    }

                                    values[r, c] = levellabel;
                                }
                            }
                            else
                            {
                                // Each segment column fetches its own shares. totalshares is
                                // overwritten here, which is why the total column had to be filled
                                // before this loop.
                                var segment = columnlabels[c];
                                totalshares = simulationresult.GetSimulationObjectivesBySegment(segment, ObjectiveFunction.Logit, null);

                                for (var r = 0; r < rowlabels.Count(); r++)
                                {
                                    values[r, c] = 100 * totalshares[r];
                                }
                            }
                        }
                    }

                    var slide = p.AddNewSlide();
                    slide.AddTextArea(entry, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                    var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                    // AddTable needs one more header than value columns, because the first header
                    // sits above the row label column. The insert comes after the IndexOf lookup
                    // above, so the computed column indices are unaffected.
                    columnlabels.Insert(0, "Label"); // insert the description column label as the utility table has a prefix table
                    slide.AddTable(columnlabels.Select(c => MiscExtensions.FixSegmentLabel(c, segmentlabels)), rowlabels, values, settingsvm.Precision, gp);
                }
            }

            // Adds two slides per scenario, both titled with its key and placed in the same
            // rectangle. The first is a description table of level labels per attribute, and the
            // second is a share table with one column per segment.
            if (settingsvm.IncludeScenarioShares)
            {
                foreach (var entry in scenarioresults.Keys)
                {
                    var scenariovm = scenarioresults[entry].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    var simulationresult = scenarioresults[entry].Result;
                    var totalshares = simulationresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Logit, null);

                    // prep the row labels and the scenario descriptions
                    var rowlabels = simulationresult.MainReportLabels.ToArray();

                    // Uses the same option lookup as the description-share table, but with
                    // attribute columns only.
                    var values = new object[rowlabels.Count(), attributelabels.Count];

                    for (var c = 0; c < attributelabels.Count; c++)
                    {
                        for (var r = 0; r < rowlabels.Count(); r++)
                        {
                            var levellabel = string.Empty;
                            if (scenariovm.Options.Select(o => o.Label).Contains(rowlabels[r]))
                            {
                                levellabel = scenariovm.Options.First(o => o.Label == rowlabels[r])[c];
                            }

                            values[r, c] = levellabel;
                        }
                    }

                    // insert the descriptions
                    var slide = p.AddNewSlide();
                    slide.AddTextArea(entry, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                    var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                    var columnlabels = new List<string> { "Label" };
                    columnlabels.AddRange(attributelabels);

                    // These headers are "Label" plus the raw attribute labels; unlike the share
                    // table's, they are not passed through FixSegmentLabel.
                    slide.AddTable(columnlabels, rowlabels, values, settingsvm.Precision, gp);

                    // prep the column labels and fix segment labeling

                    var columnlabels2 = simulationresult.SegmentLabels.AsArray();
                    // An empty "Other@INTERNAL" segment is removed, as in the other share
                    // sections.
                    if (columnlabels2.Contains("Other@INTERNAL") && simulationresult.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        columnlabels2 = columnlabels2.Where(l => l != "Other@INTERNAL").ToArray();
                    }

                    var sharecolumnlabels = columnlabels2.ToList();
                    var valuesNew = new object[rowlabels.Count(), sharecolumnlabels.Count];

                    // The total column is filled first because totalshares is reassigned for each
                    // segment below.
                    var totalcolumnindex = sharecolumnlabels.IndexOf("Total@INTERNAL"); // this assumes the labels are generated properly to ensure a total column - should be ok

                    for (var r = 0; r < rowlabels.Count(); r++)
                    {
                        valuesNew[r, totalcolumnindex] = 100 * totalshares[r];
                    }

                    for (var c = 0; c < sharecolumnlabels.Count; c++)
                    {
                        if (c != totalcolumnindex)
                        {
                            var segment = sharecolumnlabels[c];
                            // Shares for this segment, replacing the total shares already written.
                            totalshares = simulationresult.GetSimulationObjectivesBySegment(segment, ObjectiveFunction.Logit, null);

                            for (var r = 0; r < rowlabels.Count(); r++)
                            {
                                valuesNew[r, c] = 100 * totalshares[r];
                            }
                        }
                    }

                    var slide2 = p.AddNewSlide();
                    slide2.AddTextArea(entry, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                    sharecolumnlabels.Insert(0, "Label"); // insert the description column label as the utility table has a prefix table
                    // The label set handed to FixSegmentLabel here already contains the inserted
                    // "Label" entry.
                    slide2.AddTable(sharecolumnlabels.Select(c => MiscExtensions.FixSegmentLabel(c, sharecolumnlabels)), rowlabels, valuesNew, settingsvm.Precision, gp);
                }
            }

            // Base case comparison tobles
            if (settingsvm.IncludeScenarioBaseCaseComparison)
            {
                // The comparison runs only when some selected scenario is marked as the base case.
                // Otherwise this section adds nothing, not even a warning.
                if (settingsvm.SelectedScenarios.Any(x => x.IsBaseCase))
                {
                    var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                    // Counts results whose ResultType is "Simulation". With fewer than two, a
                    // single slide holding a title and a warning in the content rectangle replaces
                    // both tables, and the warning uses the same large title styling from
                    // AddTextArea.
                    if (scenarioresults.Where(x => x.Value.Result.ResultType == "Simulation").Count() < 2)
                    {
                        var titleslide = p.AddNewSlide();

                        titleslide.AddTextArea("Share Comparison", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                        titleslide.AddTextArea("Warning: A base case comparison report could not be created, as at least two standard simulations are required.", gp);
                    }
                    else
                    {
                        // Keyed by [scenario label, alternative label], holding total shares
                        // scaled to percentages, like the other tables.
                        var data = new MultiKeyDictionary<string, double>(2);
                        // The first selected base case is used. scenarioresults must contain its
                        // label, or the lookup throws KeyNotFoundException, and this result is
                        // read without checking its ResultType.
                        var basecaselabel = settingsvm.SelectedScenarios.Where(x => x.IsBaseCase).Select(x => x.Label).First();

                        var baseresult = scenarioresults[basecaselabel].Result;
                        var scenariovm = scenarioresults[basecaselabel].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                        var alternativelabels = baseresult.MainReportLabels.AsArray();
                        var shares = baseresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Logit, null);
                        // Shares are paired with alternative labels by index, so alternativelabels
                        // must be at least as long as shares.
                        for (var i = 0; i < shares.Length; i++)
                        {
                            data[basecaselabel, alternativelabels[i]] = shares[i] * 100;
                        }

                        // Every other simulation result adds its shares under its own key.
                        // Alternatives missing from the base case add new alternative labels and
                        // leave gaps that show as empty cells.
                        var otherscenarios = scenarioresults.Where(x => x.Value.Result.ResultType == "Simulation" && x.Key != basecaselabel);
                        foreach (var other in otherscenarios)
                        {
                            var label = other.Key;
                            var results = other.Value;
                            var simulationresult = results.Result;
                            var other2scenariovm = results.ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                            var altlabels = simulationresult.MainReportLabels.AsArray();
                            var otherresults = simulationresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Logit, null);
                            for (var i = 0; i < otherresults.Length; i++)
                            {
                                data[label, altlabels[i]] = otherresults[i] * 100;
                            }
                        }

                        // Distinct scenario labels from the first key part become the table's
                        // value columns, and distinct alternative labels from the second part
                        // become its rows.
                        var gridrows = data.Keys.Select(x => x[0]).Distinct().ToArray();
                        var gridlabels = data.Keys.Select(x => x[1]).Distinct().ToArray();

                        // first report
                        using (var matrixwriter = new MatrixWriter())
                        {
                            // Header list for AddTable: "Label" above the alternative column, then
                            // one entry per scenario. This gives the one extra header that
                            // AddTable requires.
                            var rowLabels2 = new List<string> { "Label" };

                            foreach (var c in gridrows)
                            {
                                rowLabels2.Add(c);
                            }

                            // Writes one writer row per alternative and one cell per scenario, in
                            // the same scenario order as the header.
                            foreach (var r in gridlabels)
                            {
                                foreach (var c in gridrows)
                                {
                                    if (data.ContainsKey(new[] { c, r }))
                                    {
                                        matrixwriter.Write(data[c, r]);
                                    }
                                    else
                                    {
                                        // A call without an argument moves to the next column
                                        // without storing anything, so the cell stays null and
                                        // AddTable shows it as empty text.
                                        matrixwriter.Write();
                                    }
                                }
                                matrixwriter.LineFeed();
                            }

                            var slide = p.AddNewSlide();
                            slide.AddTextArea("Share Comparison to Base Case", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                            // GetMatrix sizes the grid from the largest row and column indices
                            // that actually received a value.
                            slide.AddTable(rowLabels2, gridlabels, matrixwriter.GetMatrix(), settingsvm.Precision, gp);
                        }

                        // second report
                        using (var changewriter = new MatrixWriter())
                        {
                            var rowLabels3 = new List<string> { "Label" };

                            foreach (var c in gridrows)
                            {
                                rowLabels3.Add(c);
                            }

                            foreach (var r in gridlabels)
                            {
                                foreach (var c in gridrows)
                                {
                                    // The change is the scenario share minus the base case share
                                    // for the same alternative, for example 30 - 25 = 5.
                                    // The base value counts as 0 when the base case lacks that
                                    // alternative. The base case column is therefore always 0
                                    // where it has data.
                                    if (data.ContainsKey(new[] { c, r }))
                                    {
                                        var basevalue = 0d;

                                        if (data.ContainsKey(new[] { basecaselabel, r }))
                                        {
                                            basevalue = data[basecaselabel, r];
                                        }

                                        var value = data[c, r] - basevalue;

                                        changewriter.Write(value);
                                    }
                                    else
                                    {
                                        changewriter.Write();
                                    }
                                }
                                changewriter.LineFeed();
                            }

                            // The change table uses the same headers, row labels and rectangle as
                            // the share table above.
                            var slide2 = p.AddNewSlide();
                            slide2.AddTextArea("Change vs. Base Case", new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));
                            slide2.AddTable(rowLabels3, gridlabels, changewriter.GetMatrix(), settingsvm.Precision, gp);
                        }
                    }
                }
            }

            // Scenario graph slides
            if (settingsvm.IncludeScenarioGraphs)
            {
                // Adds one bar chart per scenario, with one series per segment and one bar group
                // per alternative.
                foreach (var entry in scenarioresults.Keys)
                {
                    var scenariovm = scenarioresults[entry].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    var simulationresult = scenarioresults[entry].Result;
                    var totalshares = simulationresult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Logit, null);

                    // prep the row labels: column labels is total and segment names; we'll add the individual segments after setting up the totals
                    var segmentlabels = simulationresult.SegmentLabels.AsArray();
                    if (segmentlabels.Contains("Other@INTERNAL") && simulationresult.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }

                    var columnlabels = segmentlabels.ToList();
                    // Alternatives are reversed for the category labels, and each share is written
                    // at row count - r - 1 to stay aligned. With alternatives X, Y and Z, the
                    // labels read Z, Y, X and X's share lands in row 2. Clustered bar charts draw
                    // the first category at the bottom, so X ends up at the top.
                    var rowlabels = simulationresult.MainReportLabels.AsArray().Reverse().ToArray();
                    var values = new double[rowlabels.Count(), columnlabels.Count];

                    // Filled before the segment loop, because totalshares is reassigned for each
                    // segment there.
                    var totalcolumnindex = columnlabels.IndexOf("Total@INTERNAL"); // total isn't in the segments so add manually

                    // add the total shares

                    for (var r = 0; r < rowlabels.Count(); r++)
                    {
                        values[rowlabels.Count() - r - 1, totalcolumnindex] = totalshares[r] * 100;
                    }

                    // add each segment share

                    for (var c = 0; c < columnlabels.Count(); c++)
                    {
                        if (c != totalcolumnindex)
                        {
                            var cli = columnlabels[c];
                            totalshares = simulationresult.GetSimulationObjectivesBySegment(cli, ObjectiveFunction.Logit, null);
                            for (var r = 0; r < rowlabels.Count(); r++)
                            {
                                values[rowlabels.Count() - r - 1, c] = totalshares[r] * 100; // reverses the bars - important!
                            }
                        }
                    }

                    // insert the shares
                    var slide = p.AddNewSlide();
                    slide.AddTextArea(entry, new RectangleF(SLIDEPADDING, SLIDEPADDING, slidesize.Width - 2 * SLIDEPADDING, TITLEHEIGHT));

                    var gp = new RectangleF(SLIDEPADDING, SLIDEPADDING + TITLEHEIGHT, slidesize.Width - 2 * SLIDEPADDING, slidesize.Height - TITLEHEIGHT - 3 * SLIDEPADDING);

                    // Values are shares in percent. If only one segment column remains, the legend
                    // is hidden.
                    slide.AddBarChart(columnlabels.Select(c => MiscExtensions.FixSegmentLabel(c, columnlabels)), rowlabels, values, settingsvm.Precision, gp);
                }
            }

            // The presentation is returned unsaved; the caller decides where to write it.
            return p;
        }

        /// <summary>
        /// Returns Slides[0] on the first call after CreateAsync resets _firsttime, and appends a
        /// new slide on every later call, so the deck has no unused leading slide.
        /// </summary>
        static ISlide AddNewSlide(this Presentation presentation)
        {
            if (_firsttime)
            {
                _firsttime = false;
                return presentation.Slides[0];
            }

            return presentation.Slides.Append();
        }

        /// <summary>
        /// Adds a rectangle with no border and no fill that holds the text in solid black at
        /// TITLEFONTHEIGHT. It is used for slide titles and for the base case warning text.
        /// </summary>
        static void AddTextArea(this ISlide slide, string text, RectangleF rect)
        {
            //Add autoshape
            var ashape = slide.Shapes.AppendShape(ShapeType.Rectangle, rect);
            //Hide line
            ashape.ShapeStyle.LineColor.Color = Color.Transparent;
            //Hide fill
            ashape.Fill.FillType = Spire.Presentation.Drawing.FillFormatType.None;
            //Add text to shape
            ashape.AppendTextFrame(text);
            //Set text color
            var tr = ashape.TextFrame.TextRange;
            tr.Fill.FillType = Spire.Presentation.Drawing.FillFormatType.Solid;
            tr.Fill.SolidColor.Color = Color.Black;
            tr.FontHeight = TITLEFONTHEIGHT;

            // The text will autofit in two ways, shrinking font and shrinking the text area. The later
            // just makes the text go outside the bounds and thus form some sort of pileup, making the text unreadable,
            // so only the font is shrunk.
            ashape.TextFrame.AutofitType = TextAutofitType.Normal;
        }

        /// <summary>
        /// Writes each item as one numbered paragraph, 1), 2) and so on, in a rectangle with no
        /// border and no fill. The first item is set as the frame's text and later items are
        /// appended, so paragraph i matches item i when the styling at the end of each pass runs.
        /// An empty sequence leaves an empty shape.
        /// </summary>
        static void AddNumberedList(this ISlide slide, IEnumerable<string> items, RectangleF rect)
        {
            //Add autoshape
            var ashape = slide.Shapes.AppendShape(ShapeType.Rectangle, rect);
            //Hide line
            ashape.ShapeStyle.LineColor.Color = Color.Transparent;
            //Hide fill
            ashape.Fill.FillType = Spire.Presentation.Drawing.FillFormatType.None;
            //Add text to shape

            var itemsarray = items.ToList();

            for (int i = 0; i < itemsarray.Count; i++)
            {
                // Autofit and top anchoring belong to the whole frame, so they are set once, with
                // the first item.
                if (i == 0)
                {
                    //Add text
                    ashape.TextFrame.Text = " " + itemsarray[i];

                    // The text will autofit in two ways, shrinking font and shrinking the text area. The later
                    // just makes the text go outside the bounds and thus form some sort of pileup, making the text unreadable,
                    // so only the font is shrunk.
                    ashape.TextFrame.AutofitType = TextAutofitType.Normal;

                    // Added for bullets
                    ashape.TextFrame.AnchoringType = TextAnchorType.Top;
                }
                else
                {
                    // Each appended paragraph carries a leading space, like the first item,
                    // separating the text from its number.
                    var paragraph = new TextParagraph
                    {
                        //Add text
                        Text = " " + itemsarray[i]
                    };
                    ashape.TextFrame.Paragraphs.Append(paragraph);
                }
                //Set text alignment
                ashape.TextFrame.Paragraphs[i].Alignment = TextAlignmentType.Left;
                //Set list level
                ashape.TextFrame.Paragraphs[i].BulletType = TextBulletType.Numbered;
                // Arabic numbers followed by a right parenthesis give markers such as 1) and 2).
                ashape.TextFrame.Paragraphs[i].BulletStyle = NumberedBulletStyle.BulletArabicParenRight;
                //Set bullet color 
                ashape.TextFrame.Paragraphs[i].FirstTextRange.Fill.FillType = Spire.Presentation.Drawing.FillFormatType.Solid;
                ashape.TextFrame.Paragraphs[i].FirstTextRange.Fill.SolidColor.Color = Color.Black;
                // Each paragraph is created from one string, so styling its first text range
                // covers its visible text.
                ashape.TextFrame.Paragraphs[i].FirstTextRange.FontHeight = TEXTFONTHEIGHT;
            }
        }

        /// <summary>
        /// Draws a clustered bar chart with one category per row label and one series per column
        /// label, reading values[r, c] as category r of series c. It is used for importances and
        /// scenario shares.
        /// </summary>
        static void AddBarChart(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, double[,] values, int precision, RectangleF rect)
        {
            // ColumnCount and RowCount give the array's dimensions. The labels must match them
            // exactly, or an exception is thrown before any shape is added.
            if (columnlabels.Count() != values.ColumnCount() || rowlabels.Count() != values.RowCount())
            {
                throw new Exception("The dimensions do not match the labels."); // we usually won't get here, but let's be sure
            }

            //Add chart
            var chart = slide.Shapes.AppendChart(ChartType.BarClustered, rect);

            // Add categories and series
            var cl = columnlabels.ToArray();
            // In the chart data grid, row 0 from column 1 holds series names, column 0 from row 1
            // holds category names, and cell [r+1, c+1] holds the value. A 2×3 values array
            // therefore fills a 3×4 grid.
            for (var c = 0; c < cl.Count(); c++)
            {
                chart.ChartData[0, c + 1].Text = cl[c];
            }

            var rl = rowlabels.ToArray();
            for (var r = 0; r < rl.Count(); r++)
            {
                chart.ChartData[r + 1, 0].Text = rl[r];
            }

            for (var r = 0; r < rl.Count(); r++)
            {
                for (var c = 0; c < cl.Count(); c++)
                {
                    // Math.Round defaults to rounding midpoints to even, and precision must lie
                    // between 0 and 15 or it throws.
                    chart.ChartData[r + 1, c + 1].Value = Math.Round(values[r, c], precision);
                }
            }

            // Ranges are given as first row, first column, last row, last column. Series names
            // span row 0 across columns 1..n, and category names span column 0 down rows 1..m.
            chart.Series.SeriesLabel = chart.ChartData[0, 1, 0, columnlabels.Count()];
            chart.Categories.CategoryLabels = chart.ChartData[1, 0, rowlabels.Count(), 0];

            // If just one column, don't display legend

            if (columnlabels.Count() == 1)
            {
                // With a single series the legend would repeat the only name, so it is turned off.
                chart.HasLegend = false;
            }

            // Set colors and add value labels to each series

            for (var s = 0; s < cl.Count(); s++)
            {
                // Series s takes its values from column s + 1, rows 1..m, of the grid filled
                // above.
                chart.Series[s].Values = chart.ChartData[1, s + 1, rowlabels.Count(), s + 1];
                chart.Series[s].Fill.FillType = Spire.Presentation.Drawing.FillFormatType.Solid;
                // The color comes from GRAPHCOLORS by series index, wrapping after the last entry.
                chart.Series[s].Fill.SolidColor.Color = ColorTranslator.FromHtml(GRAPHCOLORS[s % GRAPHCOLORS.Count()]);
                for (var r = 0; r < rl.Count(); r++)
                {
                    // Adds one data label per category point, each showing its value just beyond
                    // the end of the bar.
                    var p = chart.Series[s].DataLabels.Add();
                    p.LabelValueVisible = true;
                    p.Position = ChartDataLabelPosition.OutsideEnd;
                }
            }
        }

        /// <summary>
        /// Same grid layout, legend rule and coloring as AddBarChart, with extra axis and fill
        /// settings for utilities that can be negative.
        /// </summary>
        static void AddUtilityChart(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, double[,] values, int precision, RectangleF rect)
        {
            if (columnlabels.Count() != values.ColumnCount() || rowlabels.Count() != values.RowCount())
            {
                throw new Exception("The dimensions do not match the labels."); // we usually won't get here, but let's be sure
            }

            //Add chart
            var chart = slide.Shapes.AppendChart(ChartType.BarClustered, rect);

            // Add categories and series
            var cl = columnlabels.ToArray();
            for (var c = 0; c < cl.Count(); c++)
            {
                chart.ChartData[0, c + 1].Text = cl[c];
            }

            var rl = rowlabels.ToArray();
            for (var r = 0; r < rl.Count(); r++)
            {
                chart.ChartData[r + 1, 0].Text = rl[r];
            }

            for (var r = 0; r < rl.Count(); r++)
            {
                for (var c = 0; c < cl.Count(); c++)
                {
                    chart.ChartData[r + 1, c + 1].Value = Math.Round(values[r, c], precision);
                }
            }

            chart.Series.SeriesLabel = chart.ChartData[0, 1, 0, columnlabels.Count()];
            chart.Categories.CategoryLabels = chart.ChartData[1, 0, rowlabels.Count(), 0];

            // Set bar bottom to min value

            chart.PrimaryCategoryAxis.Position = AxisPositionType.Left;
            // Placing tick labels at the low end keeps the category names at the chart edge rather
            // than at the zero crossing, where negative bars would overlap them.
            chart.PrimaryCategoryAxis.TickLabelPosition = TickLabelPositionType.TickLabelPositionLow;

            // If just one column, don't display legend

            if (columnlabels.Count() == 1)
            {
                chart.HasLegend = false;
            }

            // Set colors and add value labels to each series

            for (var s = 0; s < cl.Count(); s++)
            {
                chart.Series[s].Values = chart.ChartData[1, s + 1, rowlabels.Count(), s + 1];
                chart.Series[s].Fill.FillType = Spire.Presentation.Drawing.FillFormatType.Solid;
                chart.Series[s].Fill.SolidColor.Color = ColorTranslator.FromHtml(GRAPHCOLORS[s % GRAPHCOLORS.Count()]);
                // Negative bars keep the series fill instead of being drawn with inverted colors.
                chart.Series[s].InvertIfNegative = false;
                for (var r = 0; r < rl.Count(); r++)
                {
                    var p = chart.Series[s].DataLabels.Add();
                    p.LabelValueVisible = true;
                    p.Position = ChartDataLabelPosition.OutsideEnd;
                }
            }
        }

        /// <summary>
        /// Draws a table whose first column holds the row labels and whose header row holds
        /// columnlabels. Values may mix doubles, which are rounded and right aligned, with other
        /// objects, which are centered text. columnlabels must have one entry more than values has
        /// columns, and callers satisfy this by prefixing "Label".
        /// </summary>
        static void AddTable(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, object[,] values, int precision, RectangleF rect)
        {
            if (columnlabels.Count() != values.ColumnCount() + 1 || rowlabels.Count() != values.RowCount())
            {
                throw new Exception("The dimensions do not match the labels."); // we usually won't get here, but let's be sure
            }

            // All rows get equal height, with one extra row for the header. For example, a content
            // height of 300 with 5 row labels gives six rows of 50.
            var rowheights = Enumerable.Repeat(rect.Height / (rowlabels.Count() + 1d), rowlabels.Count() + 1).ToArray();
            var columnwidths = new double[columnlabels.Count()];
            // The row label column takes 20% of the width.
            columnwidths[0] = rect.Width * 0.2;
            for (var i = 1; i < columnwidths.Count(); i++)
            {
                // The other columns share the remaining 80%, each capped at 20%. At width 1000, 3
                // headers give 200 + 200 + 200, because 400 is capped to 200, while 6 headers give
                // 200 plus five columns of 160.
                columnwidths[i] = Math.Min(rect.Width * 0.8 / (columnlabels.Count() - 1), rect.Width * 0.2);
            }

            // Centers a narrower table horizontally. The 3-header example totals 600 of 1000,
            // giving an offset of 200 from rect.X.
            var offset = Convert.ToSingle(rect.Width - columnwidths.Sum()) / 2;
            var table = slide.Shapes.AppendTable(rect.X + offset, rect.Y, columnwidths, rowheights);
            // The preset style supplies the header and band formatting.
            table.StylePreset = TableStylePreset.MediumStyle3Accent1;

            // The text will autofit in two ways, shrinking text and shrinking boxes. The later
            // just makes the text go outside the bounds and thus form some sort of pileup, making the text unreadable,
            // so only the text is shrunk.

            // set columns names at top
            var cls = columnlabels.ToArray();
            // The table indexer takes the column first and the row second, so [c, 0] is header
            // cell c.
            for (var c = 0; c < cls.Count(); c++)
            {
                table[c, 0].TextFrame.Text = cls[c];
                table[c, 0].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Center;
                table[c, 0].TextFrame.AnchoringType = TextAnchorType.Center;
                table[c, 0].TextFrame.AutofitType = TextAutofitType.Normal;
            }

            // set row heading names at left
            var rls = rowlabels.ToArray();
            for (var r = 0; r < rls.Count(); r++)
            {
                // Row labels go in column 0, one row below the header.
                table[0, r + 1].TextFrame.Text = rls[r];
                table[0, r + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Left;
                table[0, r + 1].TextFrame.AnchoringType = TextAnchorType.Center;
                table[0, r + 1].TextFrame.AutofitType = TextAutofitType.Normal;
            }

            // set value squares
            for (var r = 0; r < rls.Count(); r++)
            {
                // cls includes the "Label" header, so value columns run to one less than its count
                // and shift one cell right in the table.
                for (var c = 0; c < cls.Count() - 1; c++)
                {
                    var value = values[r, c];
                    // Only boxed double values are rounded and right aligned; any other type, such
                    // as a level label string, falls through to ToString.
                    if (value is double)
                    {
                        table[c + 1, r + 1].TextFrame.Text = Math.Round((double)value, precision).ToString();
                        table[c + 1, r + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Right;
                    }
                    else
                    {
                        // A null cell, such as a gap left by MatrixWriter, shows as empty text.
                        table[c + 1, r + 1].TextFrame.Text = value?.ToString() ?? string.Empty;
                        table[c + 1, r + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Center;
                    }
                    table[c + 1, r + 1].TextFrame.AnchoringType = TextAnchorType.Center;
                    table[c + 1, r + 1].TextFrame.AutofitType = TextAutofitType.Normal;
                }
            }
        }

        /// <summary>
        /// Collects cells written left to right and row by row, then turns them into a rectangular
        /// object grid for AddTable.
        /// </summary>
        class MatrixWriter : IDisposable
        {
            /// <summary>
            /// Holds only the non-null cells, keyed by [row, column].
            /// </summary>
            readonly MultiKeyDictionary<int, object> _values = new MultiKeyDictionary<int, object>(2);
            /// <summary>
            /// Current write position; Write advances the column and LineFeed advances the row.
            /// </summary>
            int _row;
            int _col;

            /// <summary>
            /// Stores obj at the current position when it is not null and always moves one column
            /// right, so calling it with no argument leaves a gap.
            /// </summary>
            public void Write(object obj = null)
            {
                if (obj != null)
                {
                    _values[_row, _col] = obj;
                }

                _col++;
            }

            /// <summary>
            /// Moves down count rows and back to column 0; a count above 1 skips whole rows.
            /// </summary>
            public void LineFeed(int count = 1)
            {
                _row += count;
                _col = 0;
            }

            /// <summary>
            /// Returns a grid one larger than the largest stored row and column index. For example,
            /// values at (0,0), (0,1) and (1,0) give a 2×2 grid with a null at (1,1).
            /// </summary>
            public object[,] GetMatrix()
            {
                var maxrow = 0;
                var maxcol = 0;

                // determine size
                foreach (var key in _values.Keys)
                {
                    maxrow = Math.Max(maxrow, key[0]);
                    maxcol = Math.Max(maxcol, key[1]);
                }

                // Cells that were never stored keep the default null.
                var m = new object[maxrow + 1, maxcol + 1];

                // copy
                foreach (var key in _values.Keys)
                {
                    m[key[0], key[1]] = _values[key];
                }

                return m;
            }

            /// <summary>
            /// Nothing is released here; the using blocks only scope each writer to one table.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
