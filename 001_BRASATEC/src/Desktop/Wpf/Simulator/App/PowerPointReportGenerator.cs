/*
 * Builds a 16:9 Spire.Presentation deck that reports on a conjoint exercise: attribute and level
 * lists, per-attribute utility charts, an importance chart, reminder slides, per-scenario option
 * tables and share charts, and base-case share comparisons. CreateAsync runs up to ten sections in
 * a fixed order, each switched on by a flag in the settings view model. It loads one utility run
 * for the utility and importance sections and reads the passed-in simulation results for the
 * scenario sections. Every slide comes from AddNewSlide, which shares the static _firstTime flag
 * with CreateAsync so the presentation's existing first slide is used before new ones are
 * appended. Private extension helpers draw a title box plus one body element (numbered list,
 * column chart or table), and MatrixWriter gathers sparse cell values for the comparison tables.
 */
using Spire.Presentation;
using Spire.Presentation.Charts;
using BRASATEC.Analysis.Segmentation;
using BRASATEC.Data.Conjoint;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Extensions.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BRASATEC.Data.Demographics.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data.Conjoint.Attributes.Core.Extensions;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Weighting;
using System.Drawing;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Analysis.Simulation;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// CreateAsync is the public method. The slide helpers are private extension methods on
    /// Presentation and ISlide, so only code inside this class can call them.
    /// </summary>
    static class PowerPointReportGenerator
    {
        /// <summary>
        /// Margin in slide units around the title box and the body area. Every body element sits at
        /// y = TitleHeight + 2 * SlidePadding = 120 and is SlidePadding * 3 shorter than the slide
        /// minus the title. On a 720 by 405 slide, for example, the body is 680 wide and 265 tall.
        /// </summary>
        private const int SlidePadding = 20;

        /// <summary>
        /// Static state shared by CreateAsync and AddNewSlide. While it is true, the next
        /// AddNewSlide returns slide 0 instead of appending a slide. CreateAsync sets it back to
        /// true before building each deck.
        /// </summary>
        static bool _firstTime = true;
        
        /// <summary>
        /// Height of the title box at the top of every slide. The body area's top and height are
        /// both derived from it.
        /// </summary>
        const int TitleHeight = 80;
        /// <summary>
        /// Font height for every text box made by AddTextArea. That includes slide titles and also
        /// the warning text on the base-case fallback slide.
        /// </summary>
        const float TitleFontHeight = 48f;
        /// <summary>
        /// Font height for each paragraph of a numbered list.
        /// </summary>
        const float TextFontHeight = 36f;

        /// <summary>
        /// Series fill colours used by both chart helpers. Series i takes entry i modulo the array
        /// length (15), so the sixteenth series starts the cycle again.
        /// </summary>
        static readonly string[] _graphColors = new string[]
        {
            "#6699cc",
            "#ff6633",
            "#999999",
            "#ffcc00",
            "#3366cc",
            "#669933",
            "#336699",
            "#993300",
            "#666666",
            "#996600",
            "#333366",
            "#336633",
            "#6699cc",
            "#ff9966",
            "#cccccc",
        };

        /// <summary>
        /// Returns the finished presentation with no file written. scenarioresults is keyed by
        /// scenario name: the key becomes the slide title in the scenario sections, and the
        /// base-case section looks results up by scenario label. The utility run named by
        /// utilityrun feeds sections 3 to 5.
        /// </summary>
        public static async Task<Spire.Presentation.Presentation> CreateAsync(IConjointExerciseInfo exercise, IDemographicProvider demographics, string utilityrun, Dictionary<string, PowerPointReportItem> scenarioresults, PowerPointReportSettingsViewModel settingsvm)
        {
            // Has to run before the first AddNewSlide call, so the slide the new presentation
            // already holds is filled first and no empty leading slide is left.
            _firstTime = true;

            Spire.Presentation.Presentation ppt = new Spire.Presentation.Presentation();
            // The size must be set before slidesize is read below, because every rectangle in the
            // method is computed from that one snapshot.
            ppt.SlideSize.Type = SlideSizeType.Screen16x9;

            var slidesize = ppt.SlideSize.Size;

            // Attribute labels in exercise order. They give the rows of the importance chart and
            // the first columns of the scenario description tables, so their index must match the
            // importance vectors and the option indexer used later.
            List<string> attributelabels = exercise.AttributeInfo.GetAttributeLabels().ToList();

            // The run is disposed when CreateAsync returns, after every section has run. It has to
            // stay open because sections 3 to 5 all read from it.
            using var util = await exercise.UtilityManager.GetRunAsync(utilityrun).ConfigureAwait(false);
            var utiltype = util.UtilityType;
            // attribs is the model that goes with the run. It supplies each attribute's coding
            // method and level count, which decide how flat utility vectors are cut into
            // per-attribute slices.
            var attribs = exercise.AttributeInfo.MergeModels(util.Model);
            // Used only when aggregate utilities are rescaled in section 3.
            var containsnonparam = util.ContainsNoneParameter;

            //1
            if (settingsvm.IncludeAttributeSummary)
            {
                // Section 1: one slide with an "Attributes" title and a numbered list of all
                // attribute labels below it.
                var slideattrs = ppt.AddNewSlide();
                slideattrs.AddTextArea("Attributes", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                slideattrs.AddNumberedList(attributelabels, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
            }

            //2
            if (settingsvm.IncludeLevelSummaries)
            {
                // Section 2: one slide per attribute, titled with its label. An attribute with no
                // level labels gets a slide that has only the title.
                for (int a = 0; a < exercise.AttributeInfo.Count; a++)
                {
                    var slidelevls = ppt.AddNewSlide();
                    slidelevls.AddTextArea(exercise.AttributeInfo[a].Label, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    var levellabels = exercise.AttributeInfo[a].GetLevelLabels();
                    if (levellabels.Any())
                    {
                        slidelevls.AddNumberedList(levellabels, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                    }
                }
            }

            // Maps a column label (a segment label, or "Total" for aggregate runs) to the
            // importance of each attribute multiplied by 100. Section 3 fills it so section 5 can
            // reuse it. Section 5 fills it itself only when it is still empty.
            var utilitiesmap = new Dictionary<string, double[]>();
            //3 and 4
            if (settingsvm.IncludeUtilities)
            {
                // Individual utilities can be split by segment and weighted. Aggregate utilities
                // give a single "Total" column. If the type is neither, no utility slides are made
                // and utilitiesmap stays empty.
                if (utiltype == UtilityType.Individual)
                {
                    //chart
                    ISegmentationProvider segmentprovider = null;
                    // A segmentation provider is built only when at least one segment option is
                    // checked. A null IsChecked counts as unchecked. With no provider, CreateAsync
                    // below gets null for segmentation.
                    if (settingsvm.SegmentOptions.Any())
                    {
                        if (settingsvm.SegmentOptions.Any(v => v.IsChecked.GetValueOrDefault()))
                        {
                            // Maps each checked option's Name to the Names of its checked
                            // subcategories. A checked option with no checked subcategories maps
                            // to an empty array. Duplicate option names would make ToDictionary
                            // throw.
                            var scriteria = settingsvm.SegmentOptions.Where(o => o.IsChecked.GetValueOrDefault()).ToDictionary(k => k.Name,
                                v => v.SubCategories.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => c.Name).ToArray());
                            SegmentationAnalysisMethod method = exercise.GetSegmentationAnalysisMethodFromScenarios();
                            segmentprovider = SegmentationProvider.Create(demographics, scriteria, GlobalApplicationProperties.AppSettings.CurrentCulture, method);
                        }
                    }
                    IRespondentWeightingProvider weightprovider = null;
                    // Weighting applies only when weight options exist. Single needs exactly one
                    // checked option and throws InvalidOperationException when none or several are
                    // checked. The checked label "None" means no weighting.
                    if(settingsvm.WeightOptions != null && settingsvm.WeightOptions.Any())
                    {
                        if(settingsvm.WeightOptions.Single(v => v.IsChecked).Label != "None")
                        {
                            weightprovider = RespondentWeightingProvider.Create(demographics, settingsvm.WeightOptions.Single(v => v.IsChecked).Label, GlobalApplicationProperties.AppSettings.CurrentCulture);
                        }
                    }

                    // Either provider may be null here, meaning no segmentation or no weighting.
                    var info = await AverageUtilityReportInfo.CreateAsync(util, default, exercise.AttributeInfo, segmentprovider, weightprovider).ConfigureAwait(false);
                    string[] segmentlabels = info.SegmentLabels.AsArray();
                    // The "Other@INTERNAL" segment is dropped when it has no respondents, so
                    // charts get no empty column. The && means the report lookup only happens when
                    // that label is present.
                    if (segmentlabels.Contains("Other@INTERNAL") && info.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }

                    // Segment label to per-attribute slices of the scaled average utilities. It is
                    // indexed as graphmap[segment][attribute][level].
                    var graphmap = new Dictionary<string, double[][]>();

                    foreach (var s in segmentlabels)
                    {
                         // Average utilities for the segment, scaled with the selected scaling
                         // method.
                         info.SegmentedUtilityReports[s].GetAverageUtilities(settingsvm.ScalingMethod, out double[] means, out double[] ses);
                        

                        // The means vector is flat, with one run of values per attribute in
                        // attribute order. Categorical and piecewise attributes take one value per
                        // level; must-have, linear and log attributes take one value.
                        // Example: categorical with 3 levels, then linear, then piecewise with 4
                        // levels gives slices 0–2, 3 and 4–7. pos must advance exactly like this,
                        // or every later attribute reads the wrong values.
                        double[][] graphsvals = new double[attribs.Count][];
                        var pos = 0;
                        var i = 0;
                        for (; i < attribs.Count; i++)
                        {
                            // A coding method outside the listed cases leaves graphsvals[i] null
                            // and does not move pos. The chart loop below also skips such
                            // attributes, so that slot is never read.
                            switch (attribs.AttributeCodingMethods[i])
                            {
                                case AttributeCodingMethod.Categorical:
                                case AttributeCodingMethod.Piecewise:
                                    graphsvals[i] = means.Skip(pos).Take(attribs[i].Count).ToArray();
                                    pos += attribs[i].Count;
                                    break;
                                case AttributeCodingMethod.MustHave:
                                case AttributeCodingMethod.Linear:
                                case AttributeCodingMethod.Log:
                                    graphsvals[i] = means.Skip(pos).Take(1).ToArray();
                                    pos++;
                                    break;
                                default:
                                    break;
                            }
                        }
                        // Storing every segment's slices before any chart is drawn lets each
                        // attribute chart take one column per segment in the loop below.
                        graphmap[s] = graphsvals;
                    }

                    foreach (var s in segmentlabels)
                    {
                        // Importances have one value per attribute. The * 100 turns 0.25 into 25
                        // on the importance chart.
                        info.SegmentedUtilityReports[s].GetAverageImportances(out double[] means, out double[] ses);
                        means = means.Select(x => x * 100).ToArray();
                        utilitiesmap[s] = means;
                    }

                    // One chart slide per attribute. The title comes from
                    // exercise.AttributeInfo[i] but the data comes from attribs[i], so both must
                    // list attributes in the same order.
                    for (int i = 0; i < attribs.Count; i++)
                    {
                        var slidechrt = ppt.AddNewSlide();
                        slidechrt.AddTextArea(exercise.AttributeInfo[i].Label, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding*2, TitleHeight));
                        switch (attribs.AttributeCodingMethods[i])
                        {
                            case AttributeCodingMethod.Categorical:
                            case AttributeCodingMethod.Piecewise:
                                var levellabels = attribs[i].GetLevelLabels();
                                // Rows are levels and columns are segments. With 3 levels and 2
                                // segments, mtx is 3 x 2 and mtx[2, 1] is the third level's mean
                                // in the second segment.
                                var mtx = new double[levellabels.Count(), segmentlabels.Count()];
                                for (int l = 0; l < levellabels.Count(); l++)
                                {
                                    for (int s = 0; s < segmentlabels.Count(); s++)
                                    {
                                        mtx[l, s] = graphmap[segmentlabels[s]][i][l];
                                    }
                                }
                                // Column labels pass through FixSegmentLabel with the full label
                                // list before display. AddUtilityChart throws unless the label
                                // counts match the matrix dimensions.
                                slidechrt.AddUtilityChart(segmentlabels.Select(s => s.FixSegmentLabel(segmentlabels)), levellabels, mtx, settingsvm.Precision, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                                break;
                            case AttributeCodingMethod.MustHave:
                            case AttributeCodingMethod.Linear:
                            case AttributeCodingMethod.Log:
                                // A one-value attribute is charted as a single category named
                                // after the attribute, with one bar per segment.
                                string[] labels = new string[] { attribs[i].Label };
                                var mtx2 = new double[labels.Count(), segmentlabels.Count()];
                                for (int l = 0; l < labels.Count(); l++)
                                {
                                    for (int s = 0; s < segmentlabels.Count(); s++)
                                    {
                                        mtx2[l, s] = graphmap[segmentlabels[s]][i][l];
                                    }
                                }
                                slidechrt.AddUtilityChart(segmentlabels.Select(s => s.FixSegmentLabel(segmentlabels)), labels, mtx2, settingsvm.Precision, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                                break;
                            default:
                                break;
                        }
                    }
                    
                }
                else if (utiltype == UtilityType.Aggregate)
                {
                    // Aggregate runs give one utility vector for the whole sample, fetched here
                    // with a null argument.
                    var underling = await util.GetUtilitiesAsync(null).ConfigureAwait(false);
                    // Aggregate utilities have no segments. Utilities are rescaled with the selected
                    // scaling method and shown under a single "Total" column.
                    var values = UtilityConvert.Rescale(settingsvm.ScalingMethod, attribs, containsnonparam, underling.Utilities);
                    // Importances come from the raw utilities, not from the rescaled values, so
                    // the scaling method does not affect them.
                    var importances = UtilityConvert.GetImportances(attribs, underling.Utilities);
                    // Keyed "Total" so the importance chart in section 5 shows one column with
                    // that name.
                    utilitiesmap["Total"] = importances.Select(x => x * 100).ToArray();

                    // The same flat-vector split as in the individual branch, using the same
                    // rules for advancing pos.
                    var values2 = new double[attribs.Count][];
                    var pos = 0;
                    var idx = 0;
                    for (; idx < attribs.Count; idx++)
                    {
                        switch (attribs.AttributeCodingMethods[idx])
                        {
                            case AttributeCodingMethod.Categorical:
                            case AttributeCodingMethod.Piecewise:
                                values2[idx] = values.Skip(pos).Take(attribs[idx].Count).ToArray();
                                pos += attribs[idx].Count;
                                break;
                            case AttributeCodingMethod.MustHave:
                            case AttributeCodingMethod.Linear:
                            case AttributeCodingMethod.Log:
                                values2[idx] = values.Skip(pos).Take(1).ToArray();
                                pos++;
                                break;
                            default:
                                break;
                        }
                    }

                    // Same slide layout as the individual branch, but every chart has exactly one
                    // column labelled "Total".
                    for (int i = 0; i < attribs.Count; i++)
                    {
                        var slidechrt = ppt.AddNewSlide();
                        slidechrt.AddTextArea(exercise.AttributeInfo[i].Label, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                        switch (attribs.AttributeCodingMethods[i])
                        {
                            case AttributeCodingMethod.Categorical:
                            case AttributeCodingMethod.Piecewise:
                                var levellabels = attribs[i].GetLevelLabels();
                                // Rows are levels and there is one column. mtx[l, 0] is level l's
                                // rescaled utility.
                                var mtx = new double[levellabels.Count(), 1];
                                for (int l = 0; l < levellabels.Count(); l++)
                                {
                                    mtx[l, 0] = values2[i][l];
                                }
                                slidechrt.AddUtilityChart(new string[] { "Total" }, levellabels, mtx, settingsvm.Precision, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                                break;
                            case AttributeCodingMethod.MustHave:
                            case AttributeCodingMethod.Linear:
                            case AttributeCodingMethod.Log:
                                string[] labels = new string[] { attribs[i].Label };
                                // A one-value attribute gives a 1 x 1 matrix holding its single
                                // rescaled value.
                                var mtx2 = new double[labels.Count(), 1];
                                for (int l = 0; l < labels.Count(); l++)
                                {
                                    mtx2[l, 0] = values2[i][l];
                                }
                                slidechrt.AddUtilityChart(new string[] { "Total" }, labels, mtx2, settingsvm.Precision, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                                break;
                            default:
                                break;
                        }
                    }
                }
            }

            //5
            if (settingsvm.IncludeImportances)
            {
                // Section 5: if section 3 already filled utilitiesmap, those importances are
                // reused. Otherwise they are computed here in the same way as section 3, with
                // segmentation, weighting and the empty-"Other" filter for individual runs, or a
                // single "Total" entry for aggregate runs.
                if (utilitiesmap.Count == 0)
                {
                    if (utiltype == UtilityType.Individual)
                    {
                        // Same rules as in section 3: segmentation only when a segment option is
                        // checked, and weighting only when exactly one weight option is checked
                        // and its label is not "None".
                        ISegmentationProvider segmentprovider = null;
                        if (settingsvm.SegmentOptions.Any())
                        {
                            if (settingsvm.SegmentOptions.Any(v => v.IsChecked.GetValueOrDefault()))
                            {
                                var scriteria = settingsvm.SegmentOptions.Where(o => o.IsChecked.GetValueOrDefault()).ToDictionary(k => k.Name,
                                    v => v.SubCategories.Where(c => c.IsChecked.GetValueOrDefault()).Select(c => c.Name).ToArray());
                                SegmentationAnalysisMethod method = exercise.GetSegmentationAnalysisMethodFromScenarios();
                                segmentprovider = SegmentationProvider.Create(demographics, scriteria, GlobalApplicationProperties.AppSettings.CurrentCulture, method);
                            }
                        }
                        IRespondentWeightingProvider weightprovider = null;
                        if (settingsvm.WeightOptions != null && settingsvm.WeightOptions.Any())
                        {
                            if (settingsvm.WeightOptions.Single(v => v.IsChecked).Label != "None")
                            {
                                weightprovider = RespondentWeightingProvider.Create(demographics, settingsvm.WeightOptions.Single(v => v.IsChecked).Label, GlobalApplicationProperties.AppSettings.CurrentCulture);
                            }
                        }

                        var info = await AverageUtilityReportInfo.CreateAsync(util, default, exercise.AttributeInfo, segmentprovider, weightprovider).ConfigureAwait(false);
                        string[] segmentlabels = info.SegmentLabels.AsArray();
                        if (segmentlabels.Contains("Other@INTERNAL") && info.SegmentedUtilityReports["Other@INTERNAL"].RespondentCount == 0)
                        {
                            segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                        }

                        // Only importances are needed here, so no utility slices or per-attribute
                        // charts are built.
                        foreach (var s in segmentlabels)
                        {
                            info.SegmentedUtilityReports[s].GetAverageImportances(out double[] means, out double[] ses);
                            means = means.Select(x => x * 100).ToArray();
                            utilitiesmap[s] = means;
                        }
                    }
                    else if (utiltype == UtilityType.Aggregate)
                    {
                        var underling = await util.GetUtilitiesAsync(null).ConfigureAwait(false);
                        var importances = UtilityConvert.GetImportances(attribs, underling.Utilities);
                        utilitiesmap["Total"] = importances.Select(x => x * 100).ToArray();
                    }
                }

                //chart
                var slidechrt = ppt.AddNewSlide();
                slidechrt.AddTextArea("Importances", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                var chartrect = new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3);
                // One chart column per utilitiesmap key, taken in the dictionary's enumeration
                // order.
                string[] segmentlabels2 = utilitiesmap.Keys.ToArray();
                var rowlabs1 = attributelabels;
                var collabs1 = segmentlabels2;
                // Rows are attributes and columns are segments. With 4 attributes and 3 segments,
                // mtx1 is 4 x 3 and mtx1[row, col] = utilitiesmap[segment col][attribute row].
                // Every importance vector needs at least as many entries as attributelabels.
                var mtx1 = new double[rowlabs1.Count(),collabs1.Count()];
                for (int col1 = 0; col1 < collabs1.Count(); col1++)
                {
                    var values1 = utilitiesmap[collabs1[col1]];
                    for (int row1 = 0; row1 < rowlabs1.Count(); row1++)
                    {
                        mtx1[row1, col1] = values1[row1];
                    }
                }
                // AddBarChart draws this as a clustered column chart with one series per segment
                // and one category per attribute.
                slidechrt.AddBarChart(collabs1.Select(c => c.FixSegmentLabel(segmentlabels2)), rowlabs1, mtx1, settingsvm.Precision, chartrect);
            }
                
            //6
            if (settingsvm.IncludeUtilityExplanations)
            {
                if (settingsvm.IncludeUtilities)
                {
                    var slideut = ppt.AddNewSlide();
                    slideut.AddTextArea("Utility Reminders", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    List<string> lines = new List<string>() { "Interval scaled (no ratio operations)", "Utilities are relative (negatives aren't inherently bad, positives aren't inherently good)", "You cannot compare across attributes" };
                    slideut.AddNumberedList(lines, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                }
                if (settingsvm.IncludeImportances)
                {
                    var slideimp = ppt.AddNewSlide();
                    slideimp.AddTextArea("Importances Reminders", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    List<string> lines = new List<string>() { "Importances are directly related to the levels included in the exercise" };
                    slideimp.AddNumberedList(lines, new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3));
                }
            }

            //7
            if (settingsvm.IncludeScenarioDescriptionShares)
            {
                // Section 7: one table slide per scenario. Columns are the attribute labels
                // followed by the segment labels, and rows are the option labels in the result.
                // Attribute cells show the option's text for that attribute, and segment cells
                // show share times 100.
                foreach (var name in scenarioresults.Keys)
                {
                    string[] segmentlabels = null;
                    string[] rowlabels = null;
                    ConjointScenario scenario = scenarioresults[name].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    SimulationResult result = scenarioresults[name].Result;

                    // Total shares are read once up front, giving one value per row label in
                    // MainReportLabels order.
                    double[] values = result.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share, null);
                    List<string> collabs = attributelabels.ToList();
                    segmentlabels = result.SegmentLabels.AsArray();
                    // As in section 3, "Other@INTERNAL" is dropped only when its count is zero.
                    // The count lookup runs only when that label is present.
                    if (segmentlabels.Contains("Other@INTERNAL") && result.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }
                    collabs.AddRange(segmentlabels);
                    rowlabels = result.MainReportLabels.ToArray();
                    var mtx3 = new object[rowlabels.Count(), collabs.Count()];
                    // Finds the total segment's column among collabs. Because the attribute labels
                    // come first, this index counts them too, and it is taken before "Label" is
                    // inserted, so it indexes the matrix and not the header list.
                    var matchindex = collabs.IndexOf(c => c == "Total@INTERNAL");

                    for (int row = 0; row < rowlabels.Count(); row++)
                    {
                        mtx3[row, matchindex] = values[row] * 100;
                    }

                    for (int col = 0; col < collabs.Count(); col++)
                    {
                        if (col != matchindex)
                        {
                            // Columns below attributelabels.Count are attribute columns. The
                            // option's indexer with col returns the text shown for that attribute.
                            // A row label that matches no scenario option gets an empty string.
                            if (col < attributelabels.Count())
                            {
                                for (int row = 0; row < rowlabels.Count(); row++)
                                {
                                    string result1 = string.Empty;
                                    if (scenario.Options.Select(o => o.Label).Contains(rowlabels[row]))
                                    {
                                        result1 = scenario.Options.First(o => o.Label == rowlabels[row])[col];
                                    }
                                    mtx3[row, col] = result1;
                                }
                            }
                            else
                            {
                                var segmentlabel = collabs[col];
                                // values is refetched for each segment column. The total column
                                // was filled earlier and is skipped through matchindex.
                                values = result.GetSimulationObjectivesBySegment(segmentlabel, ObjectiveFunction.Share, null);
                                for (int row = 0; row < rowlabels.Count(); row++)
                                {
                                    mtx3[row, col] = values[row] * 100;
                                }
                            }
                        }
                    }
                    
                    var slideshares = ppt.AddNewSlide();
                    slideshares.AddTextArea(name, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    var chartrect = new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3);
                    // Inserted after the matrix is filled, so the header list is one longer than
                    // the matrix width, which AddTable requires for its row-label column.
                    collabs.Insert(0, "Label");
                    slideshares.AddTable(collabs.Select(c => c.FixSegmentLabel(segmentlabels)), rowlabels, mtx3, settingsvm.Precision, chartrect);
                }
            }

            //8
            if (settingsvm.IncludeScenarioShares)
            {
                foreach (var name in scenarioresults.Keys)
                {
                    string[] segmentlabels = null;
                    string[] rowlabels = null;
                    List<string> columnlabels = new List<string>();
                    ConjointScenario scenario = scenarioresults[name].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    SimulationResult result = scenarioresults[name].Result;

                    IEnumerable<double> values = result.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share, null);
                    rowlabels = result.MainReportLabels.ToArray();
                    // One column per attribute and one row per option label. Cell text comes from
                    // the matching scenario option, or an empty string when no option has that
                    // label.
                    var mtx3 = new object[rowlabels.Count(), attributelabels.Count()];
                    for (int col = 0; col < attributelabels.Count(); col++)
                    {
                        for (int row = 0; row < rowlabels.Count(); row++)
                        {
                            string result1 = string.Empty;
                            if (scenario.Options.Select(o => o.Label).Contains(rowlabels[row]))
                            {
                                result1 = scenario.Options.First(o => o.Label == rowlabels[row])[col];
                            }
                            mtx3[row, col] = result1;
                        }
                    }

                    var collabs = attributelabels.ToList();
                    var slideout = ppt.AddNewSlide();
                    slideout.AddTextArea(name, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    var chartrect2 = new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3);

                    // "Label" heads the row-label column, so the headers are one more than the
                    // matrix columns.
                    var headers = new List<string>() { "Label" };
                    headers.AddRange(collabs);
                    slideout.AddTable(headers, rowlabels, mtx3, settingsvm.Precision, chartrect2);

                    // The share table columns are only the segment labels, with "Other@INTERNAL"
                    // dropped when its count is zero.
                    segmentlabels = result.SegmentLabels.AsArray();
                    if (segmentlabels.Contains("Other@INTERNAL") && result.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }
                    columnlabels = segmentlabels.ToList();
                    var mtx4 = new object[rowlabels.Count(), columnlabels.Count];
                    // Position of the total segment in the share table. That column is filled from
                    // the shares read at the start of the loop.
                    var matchindex = columnlabels.IndexOf(c => c == "Total@INTERNAL");

                    for (int row = 0; row < rowlabels.Count(); row++)
                    {
                        mtx4[row, matchindex] = values.ElementAt(row) * 100;
                    }

                    for (int col = 0; col < columnlabels.Count; col++)
                    {
                        if (col != matchindex)
                        {
                            var segmentlabel = columnlabels[col];
                            // Shares for every other segment. values is an IEnumerable here, so
                            // each row is read with ElementAt.
                            values = result.GetSimulationObjectivesBySegment(segmentlabel, ObjectiveFunction.Share, null);
                            for (int row = 0; row < rowlabels.Count(); row++)
                            {
                                mtx4[row, col] = values.ElementAt(row) * 100;
                            }
                        }
                    }

                    var slideout2 = ppt.AddNewSlide();
                    slideout2.AddTextArea(name, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    // Inserted after mtx4 is filled, so matchindex and col still index the matrix.
                    // FixSegmentLabel then gets the list that includes "Label".
                    columnlabels.Insert(0, "Label");
                    slideout2.AddTable(columnlabels.Select(c => c.FixSegmentLabel(columnlabels)), rowlabels, mtx4, settingsvm.Precision, chartrect2);
                }
            }

            //9
            if (settingsvm.IncludeScenarioBaseCaseComparison)
            {
                if (settingsvm.SelectedScenarios.Any(x => x.IsBaseCase))
                {
                    var chartrect4 = new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3);
                    if (scenarioresults.Where(x => x.Value.Result.ResultType == "Simulation").Count() >= 2)
                    {
                        // The label of the first selected scenario flagged as base case is used as
                        // a key into scenarioresults, so it must equal one of that dictionary's
                        // keys.
                        var baseCase = settingsvm.SelectedScenarios.Where(x => x.IsBaseCase).Select(x => x.Label).First();
                        // Two-part key (scenario label, option label) mapped to share times 100.
                        // An option missing from a scenario simply has no entry.
                        var values = new MultikeyDictionary<string, double>(2);

                        SimulationResult baseResult = scenarioresults[baseCase].Result;
                        ConjointScenario baseScenario = scenarioresults[baseCase].ScenarioVM.ToScenario(exercise.AttributeInfo, false);

                        // Base-case shares are stored first. The base result is used even if its
                        // own ResultType is not "Simulation".
                        string[] baseOptionLabels = baseResult.MainReportLabels.AsArray();
                        double[] baseShares = baseResult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share, null);
                        for (int row = 0; row < baseShares.Length; row++)
                        {
                            values[baseCase, baseOptionLabels[row]] = baseShares[row] * 100;
                        }

                        // Every other "Simulation" result adds its total shares under its own
                        // scenario key. Results of other types are left out.
                        foreach (var name in scenarioresults.Where(x => x.Value.Result.ResultType == "Simulation" && x.Key != baseCase))
                        {
                            var scenarioLabel = name.Key;
                            var reportItem = name.Value;
                            SimulationResult otherResult = reportItem.Result;
                            ConjointScenario scenario = reportItem.ScenarioVM.ToScenario(exercise.AttributeInfo, false);

                            string[] otherOptionLabels = otherResult.MainReportLabels.AsArray();
                            double[] otherShares = otherResult.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share, null);
                            for (int row = 0; row < otherShares.Length; row++)
                            {
                                values[scenarioLabel, otherOptionLabels[row]] = otherShares[row] * 100;
                            }
                        }

                        // Distinct keeps first-seen order, so column and row order follow the
                        // enumeration order of the dictionary's keys. optionlabels is the union of
                        // option labels over all compared scenarios.
                        var scenariolabels = values.Keys.Select(x => x[0]).Distinct().ToArray();
                        var optionlabels = values.Keys.Select(x => x[1]).Distinct().ToArray();

                        {
                            // First table: one row per option and one column per scenario, holding
                            // share times 100.
                            var writer1 = new MatrixWriter();
                            var scenariocolumns = new List<string>() { "Label" };

                            foreach (var scenario in scenariolabels)
                            {
                                scenariocolumns.Add(scenario);
                            }

                            foreach (var name in optionlabels)
                            {
                                foreach (var scenario in scenariolabels)
                                {
                                    // An option that a scenario lacks is written as null. This
                                    // moves MatrixWriter to the next column without storing
                                    // anything, so that cell shows empty in the table.
                                    if (values.ContainsKey(new[] { scenario, name }))
                                    {
                                        writer1.Write(values[scenario, name]);
                                    }
                                    else
                                    {
                                        writer1.Write(null);
                                    }
                                }
                                // Ends the option's row so the next option starts at column 0 of
                                // the next row.
                                writer1.LineFeed();
                            }

                            var slide5 = ppt.AddNewSlide();
                            slide5.AddTextArea("Share Comparison to Base Case", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                            // scenariocolumns is "Label" plus one entry per scenario. AddTable
                            // requires the matrix from GetMatrix to be exactly one column
                            // narrower.
                            slide5.AddTable(scenariocolumns, optionlabels, writer1.GetMatrix(), settingsvm.Precision, chartrect4);

                            // Second table: same shape, but each cell is the scenario's share
                            // minus the base-case share for that option.
                            var writer2 = new MatrixWriter();

                            var scenariocolumns2 = new List<string>() { "Label" };

                            foreach (var scenario in scenariolabels)
                            {
                                scenariocolumns2.Add(scenario);
                            }
                            foreach (var name in optionlabels)
                            {
                                foreach (var scenario in scenariolabels)
                                {
                                    if (values.ContainsKey(new[] { scenario, name }))
                                    {
                                        // If the base case has no share for an option, its share
                                        // counts as 0, so the change equals the scenario's own
                                        // share. These values are already multiplied by
                                        // 100.
                                        var base1 = 0d;
                                        if (values.ContainsKey(new[] { baseCase, name }))
                                        {
                                            base1 = values[baseCase, name];
                                        }
                                        // For example, base 30 and scenario 42 give 12. The
                                        // base-case column itself shows 0 for every option it
                                        // contains.
                                        var difference = values[scenario, name] - base1;
                                        writer2.Write(difference);
                                    }
                                    else
                                    {
                                        writer2.Write(null);
                                    }
                                }
                                writer2.LineFeed();
                            }

                            var slide6 = ppt.AddNewSlide();
                            slide6.AddTextArea("Change vs. Base Case", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                            slide6.AddTable(scenariocolumns2, optionlabels, writer2.GetMatrix(), settingsvm.Precision, chartrect4);
                        }

                    }
                    else
                    {
                        // Fallback slide: the warning is drawn in the body rectangle with the same
                        // font height as a title, and autofit grows the shape to fit the text.
                        var slidenogo = ppt.AddNewSlide();
                        slidenogo.AddTextArea("Share Comparison", new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                        slidenogo.AddTextArea("Warning: A base case comparison report could not be created, as at least two standard simulations are required.", chartrect4);
                    }
                }
            }

            //10
            if (settingsvm.IncludeScenarioGraphs)
            {
                foreach (var name in scenarioresults.Keys)
                {
                    string[] segmentlabels = null;
                    string[] rowlabels = null;
                    ConjointScenario scenario = scenarioresults[name].ScenarioVM.ToScenario(exercise.AttributeInfo, false);
                    SimulationResult result = scenarioresults[name].Result;

                    IEnumerable<double> values = result.GetSimulationObjectivesBySegment("Total@INTERNAL", ObjectiveFunction.Share, null);
                    segmentlabels = result.SegmentLabels.AsArray();
                    if (segmentlabels.Contains("Other@INTERNAL") && result.SegmentCounts["Other@INTERNAL"] == 0)
                    {
                        segmentlabels = segmentlabels.Where(l => l != "Other@INTERNAL").ToArray();
                    }

                    // Option labels are reversed, so the first reported option becomes the last
                    // category on the chart.
                    rowlabels = result.MainReportLabels.Reverse().ToArray();

                    var collabs1 = segmentlabels.ToList();
                    var mtx3 = new double[rowlabels.Count(), collabs1.Count()];
                    var matchindex = collabs1.IndexOf(c => c == "Total@INTERNAL");

                    for (int row = 0; row < rowlabels.Count(); row++)
                    {
                        // Writes to the mirrored row so values stay with their reversed labels.
                        // With options A, B, C the labels become C, B, A, and A's share (row 0)
                        // goes to matrix row 2, whose label is A.
                        mtx3[rowlabels.Count()-row-1, matchindex] = values.ElementAt(row) * 100;
                    }

                    for (int col = 0; col < collabs1.Count(); col++)
                    {
                        if (col != matchindex)
                        {
                            var segmentlabel = collabs1[col];
                            values = result.GetSimulationObjectivesBySegment(segmentlabel, ObjectiveFunction.Share, null);
                            for (int row = 0; row < rowlabels.Count(); row++)
                            {
                                // Other segments use the same mirrored row index. The total
                                // segment's column, filled above, is skipped.
                                mtx3[rowlabels.Count() - row - 1, col] = values.ElementAt(row) * 100;
                            }
                        }
                    }

                    //chart
                    var slidechrt = ppt.AddNewSlide();
                    slidechrt.AddTextArea(name, new RectangleF(SlidePadding, SlidePadding, slidesize.Width - SlidePadding * 2, TitleHeight));
                    var rect = new RectangleF(SlidePadding, TitleHeight + SlidePadding * 2, slidesize.Width - SlidePadding * 2, slidesize.Height - TitleHeight - SlidePadding * 3);
                    slidechrt.AddBarChart(collabs1.Select(c => c.FixSegmentLabel(segmentlabels)), rowlabels, mtx3, settingsvm.Precision, rect);
                }
            }

            // The deck is returned without being saved. The utility run is disposed as this method
            // returns.
            return ppt;
        }

        /// <summary>
        /// The first call after _firstTime is reset returns the slide already at index 0, and every
        /// later call appends a new slide. Without the reset in CreateAsync, a second deck would
        /// start by appending.
        /// </summary>
        private static ISlide AddNewSlide(this Presentation presentation)
        {
            if (_firstTime)
            {
                _firstTime = false;
                return presentation.Slides[0];
            }
            else
            {
                return presentation.Slides.Append();
            }
        }

        /// <summary>
        /// Adds a borderless, unfilled rectangle that holds one text run in black at
        /// TitleFontHeight. AutofitType.Shape resizes the shape to fit the text, so rect only sets
        /// the starting position and size.
        /// </summary>
        private static void AddTextArea(this ISlide slide, string text, RectangleF rect)
        {
            var ashape = slide.Shapes.AppendShape(ShapeType.Rectangle, rect);
            ashape.ShapeStyle.LineColor.Color = Color.Transparent;
            ashape.Fill.FillType = FillFormatType.None;
            ashape.AppendTextFrame(text);
            var tr = ashape.TextFrame.TextRange;
            tr.Fill.FillType = FillFormatType.Solid;
            tr.Fill.SolidColor.Color = Color.Black;
            tr.FontHeight = TitleFontHeight;
            ashape.TextFrame.AutofitType = TextAutofitType.Shape;
        }

        /// <summary>
        /// Draws items as numbered paragraphs in one borderless rectangle. An empty sequence leaves
        /// the shape with no text and no paragraph formatting.
        /// </summary>
        private static void AddNumberedList(this ISlide slide, IEnumerable<string> items, RectangleF rect)
        {
            var ashape = slide.Shapes.AppendShape(ShapeType.Rectangle, rect);
            ashape.ShapeStyle.LineColor.Color = Color.Transparent;
            ashape.Fill.FillType = FillFormatType.None;

            var itemlist = items.ToList();
            for (int i = 0; i < itemlist.Count(); i++)
            {
                if (i == 0)
                {
                    // Setting Text fills paragraph 0, so the first item needs no appended
                    // paragraph, and paragraph i then matches item i in the formatting below. Each
                    // item is prefixed with a space.
                    ashape.TextFrame.Text = " " + itemlist[i];
                    ashape.TextFrame.AutofitType = TextAutofitType.Shape;
                    ashape.TextFrame.AnchoringType = TextAnchorType.Top;
                }
                else
                {
                    // Later items are appended as new paragraphs, so the index i used just below
                    // points at the paragraph for this item.
                    var paragraph = new Spire.Presentation.TextParagraph() { Text = " " + itemlist[i] };
                    ashape.TextFrame.Paragraphs.Append(paragraph);
                }

                // Each paragraph gets left alignment, an "1." style arabic number and black text
                // at TextFontHeight.
                ashape.TextFrame.Paragraphs[i].Alignment = TextAlignmentType.Left;
                ashape.TextFrame.Paragraphs[i].BulletType = TextBulletType.Numbered;
                ashape.TextFrame.Paragraphs[i].BulletStyle = NumberedBulletStyle.BulletArabicPeriod;

                ashape.TextFrame.Paragraphs[i].FirstTextRange.Fill.FillType = FillFormatType.Solid;
                ashape.TextFrame.Paragraphs[i].FirstTextRange.Fill.SolidColor.Color = Color.Black;
                ashape.TextFrame.Paragraphs[i].FirstTextRange.FontHeight = TextFontHeight;
            }
        }

        /// <summary>
        /// Draws a clustered column chart: each column label becomes a series and each row label
        /// becomes a category. Throws when the label counts differ from the matrix dimensions.
        /// </summary>
        private static void AddBarChart(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, double[,] values, int precision, RectangleF rect)
        {
            if (columnlabels.Count() != values.ColumnCount() || rowlabels.Count() != values.RowCount() )
            {
                throw new Exception("The dimensions do not match the labels.");
            }

            var chart = slide.Shapes.AppendChart(ChartType.ColumnClustered, rect);


            var collabs = columnlabels.ToArray();
            for (int i = 0; i < collabs.Count(); i++)
            {
                // Row 0 of the chart data grid holds series names from column 1 on, leaving cell
                // [0, 0] empty.
                chart.ChartData[0, i + 1].Text = collabs[i];
            }

            var rowlabs = rowlabels.ToArray();
            for (int i = 0; i < rowlabs.Count(); i++)
            {
                // Column 0 holds category names from row 1 on.
                chart.ChartData[i + 1, 0].Text = rowlabs[i];
            }

            for (int r = 0; r < rowlabs.Count(); r++)
            {
                for (int c = 0; c < collabs.Count(); c++)
                {
                    // Values sit at [r + 1, c + 1], rounded to precision decimals. With 2
                    // categories and 3 series this fills cells [1..2, 1..3].
                    chart.ChartData[r + 1, c + 1].Value = Math.Round(values[r, c], precision);
                }
            }

            // The series names are the range of row 0, columns 1 to the column count. The category
            // names are column 0, rows 1 to the row count.
            chart.Series.SeriesLabel = chart.ChartData[0, 1, 0, columnlabels.Count()];
            chart.Categories.CategoryLabels = chart.ChartData[1, 0, rowlabels.Count(), 0];
            // A single series needs no legend because the slide title already names the data.
            if (columnlabels.Count() == 1)
            {
                chart.HasLegend = false;
            }

            for (int i = 0; i < collabs.Count(); i++)
            {
                // Series i takes its values from data column i + 1, rows 1 to the row count.
                chart.Series[i].Values = chart.ChartData[1, i + 1, rowlabels.Count(), i + 1];

                chart.Series[i].Fill.FillType = FillFormatType.Solid;
                chart.Series[i].Fill.SolidColor.Color = ColorTranslator.FromHtml(_graphColors[i % _graphColors.Count()]);

                // One data label per point, each showing its value outside the end of the bar.
                for (int r = 0; r < rowlabs.Count(); r++)
                {
                    ChartDataLabel datalabel = chart.Series[i].DataLabels.Add();
                    datalabel.LabelValueVisible = true;
                    datalabel.Position = ChartDataLabelPosition.OutsideEnd;
                }
            }

            //https://www.e-iceblue.com/tutorials/csharp/how-to-insert-column-chart-or-bar-chart-in-powerpoint-in-csharp.html#:~:text=Insert%20Column%20Chart%20in%20PowerPoint%201%20Add%20Presentation,a%20Column%20Chart%20to%20the%20Slide%20More%20items...%20
        }

        /// <summary>
        /// Same layout as AddBarChart, tuned for utilities that may be negative. Throws when the
        /// label counts differ from the matrix dimensions.
        /// </summary>
        private static void AddUtilityChart(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, double[,] values, int precision, RectangleF rect)
        {
            if (columnlabels.Count() != values.ColumnCount() || rowlabels.Count() != values.RowCount())
            {
                throw new Exception("The dimensions do not match the labels.");
            }

            var chart = slide.Shapes.AppendChart(ChartType.ColumnClustered, rect);


            var collabs = columnlabels.ToArray();
            for (int i = 0; i < collabs.Count(); i++)
            {
                chart.ChartData[0, i + 1].Text = collabs[i];
            }

            var rowlabs = rowlabels.ToArray();
            for (int i = 0; i < rowlabs.Count(); i++)
            {
                chart.ChartData[i + 1, 0].Text = rowlabs[i];
            }

            double min = 0;
            for (int r = 0; r < rowlabs.Count(); r++)
            {
                for (int c = 0; c < collabs.Count(); c++)
                {
                    chart.ChartData[r + 1, c + 1].Value = Math.Round(values[r, c], precision);
                    min = Math.Min(min, values[r, c]);
                }
            }

            chart.Series.SeriesLabel = chart.ChartData[0, 1, 0, columnlabels.Count()];
            chart.Categories.CategoryLabels = chart.ChartData[1, 0, rowlabels.Count(), 0];

            // Puts category labels at the bottom with low tick labels, so they stay below the plot
            // when bars go below zero.
            chart.PrimaryCategoryAxis.Position = AxisPositionType.Bottom;
            chart.PrimaryCategoryAxis.TickLabelPosition = TickLabelPositionType.Low;
            if (columnlabels.Count() == 1)
            {
                chart.HasLegend = false;
            }

            for (int i = 0; i < collabs.Count(); i++)
            {
                chart.Series[i].Values = chart.ChartData[1, i + 1, rowlabels.Count(), i + 1];

                chart.Series[i].Fill.FillType = FillFormatType.Solid;
                chart.Series[i].Fill.SolidColor.Color = ColorTranslator.FromHtml(_graphColors[i % _graphColors.Count()]);
                // Negative bars keep the series colour instead of being drawn inverted.
                chart.Series[i].InvertIfNegative = false;


                for (int r = 0; r < rowlabs.Count(); r++)
                {
                    // One data label per point, each showing its value outside the end of the bar.
                    ChartDataLabel datalabel = chart.Series[i].DataLabels.Add();
                    datalabel.LabelValueVisible = true;
                    datalabel.Position = ChartDataLabelPosition.OutsideEnd;
                }
            }

            //https://www.e-iceblue.com/tutorials/csharp/how-to-insert-column-chart-or-bar-chart-in-powerpoint-in-csharp.html#:~:text=Insert%20Column%20Chart%20in%20PowerPoint%201%20Add%20Presentation,a%20Column%20Chart%20to%20the%20Slide%20More%20items...%20
        }

        /// <summary>
        /// Draws a table whose first column holds the row labels. columnlabels must hold one more
        /// entry than values has columns, the first being the header of that row-label column, and
        /// rowlabels must match the row count. Otherwise it throws.
        /// </summary>
        private static void AddTable(this ISlide slide, IEnumerable<string> columnlabels, IEnumerable<string> rowlabels, object[,] values, int precision, RectangleF rect)
        {
            if (columnlabels.Count() != (values.ColumnCount() + 1) || rowlabels.Count() != values.RowCount())
            {
                throw new Exception("The dimensions do not match the labels.");
            }

            // All rows, header included, share the height equally. A 300-high area with 4 rows
            // gives 5 rows of 60.
            var rowheights = Enumerable.Repeat<double>(rect.Height / (rowlabels.Count() + 1d), rowlabels.Count() + 1).ToArray();
            var colwidths = new double[columnlabels.Count()];
            // The row-label column takes 20% of the width. Each other column shares the remaining
            // 80% but is capped at 20%. With width 1000 and 2 data columns, each is min(400, 200)
            // = 200.
            colwidths[0] = rect.Width * 0.2;
            for (int i = 1; i < colwidths.Count(); i++)
            {
                colwidths[i] = Math.Min(rect.Width * 0.8 / (columnlabels.Count() - 1), rect.Width * 0.20);
            }

            // Half the unused width is used to centre the table. In the example, 1000 - 600 = 400,
            // so the table starts 200 to the right of rect.X. With 4 or more data columns the
            // width is fully used and diff is 0.
            var diff = (Convert.ToSingle(rect.Width - colwidths.Sum())) / 2;

            var table = slide.Shapes.AppendTable(rect.X + diff, rect.Y, colwidths, rowheights);
            // Clears the preset style so cells carry only the text formatting set below.
            table.StylePreset = TableStylePreset.None;


            var collabs = columnlabels.ToArray();
            for (int i = 0; i < collabs.Count(); i++)
            {
                // The table indexer is [column, row], so this fills row 0 with the centred
                // headers.
                table[i, 0].TextFrame.Text = collabs[i];
                table[i, 0].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Center;
                table[i, 0].TextFrame.AnchoringType = TextAnchorType.Center;
                table[i, 0].TextFrame.AutofitType = TextAutofitType.Shape;
            }

            var rowlabs = rowlabels.ToArray();
            for (int i = 0; i < rowlabs.Count(); i++)
            {
                // Column 0, from row 1 down, holds the left-aligned row labels.
                table[0, i + 1].TextFrame.Text = rowlabs[i];
                table[0, i + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Left;
                table[0, i + 1].TextFrame.AnchoringType = TextAnchorType.Center;
                table[0, i + 1].TextFrame.AutofitType = TextAutofitType.Shape;
            }

            for (int r = 0; r < rowlabs.Count(); r++)
            {
                // Matrix cell [r, c] goes to table cell [c + 1, r + 1], past the header row and
                // the label column.
                for (int c = 0; c < collabs.Count()-1; c++)
                {
                    var value = values[r, c];
                    // Doubles are rounded to precision and right-aligned, with ToString using the
                    // current culture. Other values are centred as text, and null shows as an
                    // empty cell.
                    if (value is double)
                    {
                        table[c + 1, r + 1].TextFrame.Text = Math.Round((double)value, precision).ToString();
                        table[c + 1, r + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Right;
                    }
                    else
                    {
                        table[c + 1, r + 1].TextFrame.Text = value != null ? value.ToString() : string.Empty;
                        table[c + 1, r + 1].TextFrame.Paragraphs[0].Alignment = TextAlignmentType.Center;
                    }
                    table[c + 1, r + 1].TextFrame.AnchoringType = TextAnchorType.Center;
                    table[c + 1, r + 1].TextFrame.AutofitType = TextAutofitType.Shape;
                }
            }
        }

        /// <summary>
        /// Builds a sparse object matrix by writing cells left to right and moving down with
        /// LineFeed. Only non-null values are stored.
        /// </summary>
        public class MatrixWriter
        {
            /// <summary>
            /// Keys are [row, column]. Cells written as null have no entry.
            /// </summary>
            readonly MultikeyDictionary<int, object> _values = new MultikeyDictionary<int, object>(2);
            int _row;
            int _col;
            /// <summary>
            /// Stores obj at the current cell when it is not null, then always moves one column
            /// right. A null therefore leaves a gap.
            /// </summary>
            public void Write(object obj = null)
            {
                //THIS IS NOT THREAD SAFE AT ALL
                if(obj != null)
                {
                    _values[_row, _col] = obj;
                }
                _col++;
            }

            /// <summary>
            /// Moves down count rows and back to column 0. Nothing is stored, so rows left empty at
            /// the end add no size.
            /// </summary>
            public void LineFeed(int count = 1)
            {
                _row += count;
                _col = 0;
            }

            /// <summary>
            /// Sizes the matrix from the largest stored row and column indices, so trailing null
            /// cells or rows add nothing. Writing 1, null, 3, then LineFeed, then null, 5 stores
            /// (0,0), (0,2) and (1,1), giving a 2 x 3 matrix. An empty writer gives a 1 x 1 matrix
            /// holding null.
            /// </summary>
            public object[,] GetMatrix()
            {
                int maxrow = 0;
                int maxcol = 0;
                foreach (var k in _values.Keys)
                {
                    maxrow = Math.Max(maxrow, k[0]);
                    maxcol = Math.Max(maxcol, k[1]);
                }
                var r = new object[maxrow + 1, maxcol + 1];
                foreach (var k in _values.Keys)
                {
                    // k[0] is the row and k[1] is the column. Cells with no stored key stay null.
                    r[k[0], k[1]] = _values[k];
                }
                return r;
            }
        }
    }
}
