/*
 * Produces per-segment, per-respondent-weighted histograms of rescaled conjoint utilities.
 * CreateAsync does the one-time setup: it resolves the attribute model, records segment membership
 * in a segment-by-respondent byte matrix and collects a checked weight per respondent, all in the
 * order of the respondent id list. The public CreateAutomaticAsync, CreateFixedWidthAsync and
 * CreateFixedCountAsync only choose a bin rule and route to one of two builders. CreateBasicAsync
 * makes one histogram per utility row, while CreateAlignedAsync gives all levels of a discrete
 * attribute one shared bin range. Both re-read and rescale the utilities on each call, and the
 * instance owns the membership matrix until Dispose.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using BRASATEC.Analysis.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// The utility analysis histograms.
    /// </summary>
    public class UtilityHistogramInfo : IDisposable
    {
        // Used to determine if a none option should have its utility value plotted.
        private IAttributeModel model;
        /// <summary>
        /// True when the utility vector ends with a none parameter; it is passed to rescaling and
        /// makes both builders add a final histogram with Attribute and Level set to -1.
        /// </summary>
        private bool none;

        // The labels of the segments in the analysis.
        private string[] segmentlabels;

        // Original utilities
        private IConjointUtilityProvider utilities;

        // The respondent IDs of the utilities, in the order of the matrix columns.
        private string[] ids;

        // Single byte per respondent per segment.  Values are 0 (false) or 1 (true).
        // Indicates whether to include the respondent in the segment count.
        private MemoryMappedMatrix<byte> mtrxInclude;

        // Weights matching each respondent
        private double[] weights;

        /// <summary>
        /// A single histogram for an attribute in a segment.
        /// </summary>
        public class AttributeHistogram
        {
            /// <summary>
            /// The attribute index.
            /// </summary>
            public int Attribute { get; set; }

            /// <summary>
            /// The level index.  If homogenous, then this will be '-1'.
            /// </summary>
            public int Level { get; set; }

            /// <summary>
            /// The histogram.
            /// </summary>
            public Histogram Histogram { get; set; }
        }

        /// <summary>
        /// A set of the attribute histograms for a single segment.
        /// </summary>
        public class SegmentHistogramSet
        {
            /// <summary>
            /// The segment label.
            /// </summary>
            public string Segment { get; set; }

            /// <summary>
            /// The list of attribute histograms for the segment.
            /// </summary>
            public IEnumerable<AttributeHistogram> AttributeHistograms => lstAttributes;

            /// <summary>
            /// Histograms are appended in the order the builders walk the model, with the none
            /// histogram, when present, last.
            /// </summary>
            private List<AttributeHistogram> lstAttributes = new List<AttributeHistogram>();

            /// <summary>
            /// Add an attribute to the segment.
            /// </summary>
            /// <param name="set">The attribute histogram to add.</param>
            public void Add(AttributeHistogram set)
            {
                lstAttributes.Add(set);
            }
        }

        /// <summary>
        /// Instances come only from CreateAsync, which fills every field before returning.
        /// </summary>
        private UtilityHistogramInfo()
        {
        }

        /// <summary>
        /// Releases the membership matrix if Dispose was not called; Dispose nulls the field, so a
        /// second release is skipped.
        /// </summary>
        ~UtilityHistogramInfo()
        {
            Dispose();
        }

        /// <summary>
        /// Create a new count histogram based on the given table.
        /// </summary>
        /// <param name="utilities">The current set of utilities.</param>
        /// <param name="parentattinfo">The parent attribute model.  If not set, the utility table's attribute model will be used instead.</param>
        /// <param name="segments">The segmentation provider.  If not set then all respondents will be placed into one single segment.</param>
        /// <param name="weighting">The weighting provider, if not set then no weights will be used.</param>
        public static async Task<UtilityHistogramInfo> CreateAsync(IConjointUtilityProvider utilities, CancellationToken cancellationToken, IAttributeInfo parentattinfo = null, ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null)
        {
            // Without a segmentation provider every respondent lands in one segment, so each
            // result dictionary has a single entry.
            if(segments == null)
            {
                // Single segment, catches all
                segments = new SingleSegmentProvider();
            }

            // Substituting a default provider lets the weighting loop call GetWeight without a
            // null check.
            if(weighting == null)
            {
                // Disabled weighting, no weight values
                weighting = new DefaultRespondentWeightingProvider();
            }

            // Fields are filled on this new instance in order; mtrxInclude must exist before the
            // respondent loop writes to it.
            var info = new UtilityHistogramInfo();

            // Create an attribute model from the utility attribute model.
            if (parentattinfo == null)
            {
                // No parent attribute info, use utility attribute model.
                info.model = utilities.Model;
            }
            else
            {
                // Merge the two models into a new one.
                info.model = parentattinfo.MergeModels(utilities.Model);
            }

            // The none flag comes from the utilities, not from the merged model, and decides
            // whether the builders read a final none row.
            info.none = utilities.ContainsNoneParameter;
            info.segmentlabels = segments.SegmentLabels.ToArray();

            info.utilities = utilities;
            // The id array fixes the column order shared by mtrxInclude, weights and the utility
            // matrices built later.
            info.ids = (await utilities.GetRespondentIdsAsync(cancellationToken).ConfigureAwait(false)).ToArray();
            // Rows follow segmentlabels and columns follow ids, so mtrxInclude[s, i] says whether
            // respondent ids[i] is in segment s; the matrix lives until Dispose.
            info.mtrxInclude = MemoryMappedMatrix<byte>.Create(info.segmentlabels.Length, utilities.RespondentCount);
            info.weights = new double[utilities.RespondentCount];

            for(int i=0;i< utilities.RespondentCount;i++)
            {
                // The record is needed here only for its ID and weight; the utility values
                // themselves are re-read by the builders.
                UtilityRecord resp = await utilities.GetUtilitiesAsync(info.ids[i], cancellationToken).ConfigureAwait(false);
                
                // Respondent Segments
                bool[] respsegments = segments.GetRespSegments(resp.ID);
                // Membership bytes are written for as many segments as the provider reports for
                // this respondent.
                for(int j=0;j< respsegments.Length; j++)
                {
                    info.mtrxInclude[j, i] = (byte)(respsegments[j] ? 1 : 0);
                }

                // Weighting (with special case for utility runs)
                double weight = 1;
                // Any other provider receives the weight by ref starting at 1, so the respondent
                // keeps weight 1 unless the provider writes a value.
                if (weighting is UtilityRunRespondentWeighting)
                {
                    // Use resp weight, which will be same as elsewhere (i.e. 'GetWeight(' in 'RunAnalysis')
                    weight = resp.Weight;
                }
                else
                {
                    // Get the respondent weight.
                    weighting.GetWeight(resp.ID, ref weight);
                }
                // Zero passes this check; only a negative weight aborts creation, and the message
                // names the respondent and the value, e.g. a weight of -0.5.
                if(weight < 0)
                {
                    throw new Exception(String.Format("Respondent '{0}' has a weight less than zero ({1}).  Negative weights are not allowed.", resp.ID, weight));
                }
                // weights[i] pairs with column i, which lets the builders filter values and
                // weights with the same include mask.
                info.weights[i] = weight;

            }

            return info;
        }

        /// <summary>
        /// Create a new histogram set based on creation tolerance values.
        /// </summary>
        /// <param name="alignattributes">Set to true to align the axis of levels of an attribute across segments, or false to allow range to change.</param>
        /// <param name="rescalemethod">The rescaling method to use for utilties.</param>
        public Task<Dictionary<string, SegmentHistogramSet>> CreateAutomaticAsync(bool alignattributes, CancellationToken cancellationToken, UtilityConversionType rescalemethod = UtilityConversionType.None)
        {
            // Aligned mode shares one bin range across the levels of each discrete attribute;
            // otherwise each utility row gets its own range.
            if (alignattributes)
            {
                return CreateAlignedAsync(rescalemethod, Histogram.BinCreationMethod.Automatic, cancellationToken);
            }

            // Either path rebuilds the utility matrix, so each call costs one full pass over the
            // respondents' utilities.
            return CreateBasicAsync(rescalemethod, Histogram.BinCreationMethod.Automatic, cancellationToken);
        }

        /// <summary>
        /// Create a new histogram set based on a fixed-width.
        /// </summary>
        /// <param name="alignattributes">Set to true to align the axis of levels of an attribute across segments, or false to allow range to change.</param>
        /// <param name="rescalemethod">The rescaling method to use for utilties.</param>
        public Task<Dictionary<string, SegmentHistogramSet>> CreateFixedWidthAsync(bool alignattributes, double binwidth, CancellationToken cancellationToken, UtilityConversionType rescalemethod = UtilityConversionType.None)
        {
            // binwidth is forwarded with bincount left null, and the builders read binwidth.Value
            // only under the fixed-width rule.
            if (alignattributes)
            {
                return CreateAlignedAsync(rescalemethod, Histogram.BinCreationMethod.FixedWidth, cancellationToken, binwidth);
            }

            return CreateBasicAsync(rescalemethod, Histogram.BinCreationMethod.FixedWidth, cancellationToken, binwidth);
        }

        /// <summary>
        /// Create a new histogram set based on a fixed-count.
        /// </summary>
        /// <param name="alignattributes">Set to true to align the axis of levels of an attribute across segments, or false to allow range to change.</param>
        /// <param name="rescalemethod">The rescaling method to use for utilties.</param>
        public Task<Dictionary<string, SegmentHistogramSet>> CreateFixedCountAsync(bool alignattributes, int bincount, CancellationToken cancellationToken, UtilityConversionType rescalemethod = UtilityConversionType.None)
        {
            if (alignattributes)
            {
                // bincount goes in as the fifth argument with binwidth null, matching the
                // FixedCount branch that reads bincount.Value.
                return CreateAlignedAsync(rescalemethod, Histogram.BinCreationMethod.FixedCount, cancellationToken, null, bincount);
            }

            return CreateBasicAsync(rescalemethod, Histogram.BinCreationMethod.FixedCount, cancellationToken, null, bincount);
        }


        /// <summary>
        /// Create a new histogram based on the given table.
        /// </summary>
        /// <param name="rescalemethod">The rescaling method.</param>
        private async Task<Dictionary<string, SegmentHistogramSet>> CreateBasicAsync(UtilityConversionType rescalemethod, Histogram.BinCreationMethod binmethod, CancellationToken cancellationToken, double? binwidth = null, int? bincount = null)
        {
            // Every segment gets an entry up front, so a segment with no members still appears,
            // with histograms filled from empty data.
            Dictionary<string, SegmentHistogramSet> histograms = new Dictionary<string, SegmentHistogramSet>();
            foreach (string str in segmentlabels)
            {
                histograms[str] = new SegmentHistogramSet() { Segment = str };
            }

            // The utility-by-respondent matrix is rebuilt on every call so that any rescale method
            // can be used; it is disposed when the method returns.
            using (var ymtrx = MemoryMappedMatrix<Double>.Create(utilities.UtilityCount, utilities.RespondentCount))
            {

                for (int j = 0; j < utilities.RespondentCount; j++)
                {
                    UtilityRecord ur = await utilities.GetUtilitiesAsync(ids[j], cancellationToken).ConfigureAwait(false);
                    // Column j is filled from ids[j], keeping it aligned with mtrxInclude and
                    // weights.
                    double[] rescaled = UtilityConvert.Rescale(rescalemethod, model, none, ur.Utilities);

                    for (int k = 0; k < utilities.UtilityCount; k++)
                    {
                        ymtrx[k, j] = rescaled[k];
                    }
                }

                // u walks utility rows in model order: one per level of a discrete attribute, one
                // per continuous-style attribute, then the none row. Example: a categorical
                // attribute with 4 levels, a linear attribute and a none parameter read rows 0-3,
                // row 4 and row 5.
                int u = 0;

                // Main Effects
                for (int i = 0; i < model.AttributeCount; i++)
                {
                    AttributeCodingMethod codingmethod = model.GetAttributeCodingMethod(i);

                    switch (codingmethod)
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                        case AttributeCodingMethod.Dummy:
                        case AttributeCodingMethod.Effects:
                            // Discrete levels
                            for (int l = 0; l < model.GetAttributeLevelCount(i); l++)
                            {
                                // GetRow(u) returns this utility parameter's value for every
                                // respondent, in column order.
                                double[] rawdata = ymtrx.GetRow(u);

                                // Bin edges come from all respondents' values for the row, not
                                // from one segment's, so every segment's histogram of this level
                                // shares the same bins.
                                Histogram.Bin[] bins = null;
                                switch(binmethod)
                                {
                                    case Histogram.BinCreationMethod.Automatic:
                                        // Automatic sizing gets the full respondent count plus the
                                        // row's minimum and maximum.
                                        bins = Histogram.ComputeBins(rawdata.Count(), rawdata.Min(), rawdata.Max());
                                        break;
                                    case Histogram.BinCreationMethod.FixedWidth:
                                        // binwidth.Value and bincount.Value are supplied by the
                                        // public wrapper that chose this rule.
                                        bins = Histogram.ComputeFixedWidthBins(rawdata.Min(), rawdata.Max(), binwidth.Value);
                                        break;
                                    case Histogram.BinCreationMethod.FixedCount:
                                        bins = Histogram.ComputeFixedCountBins(rawdata.Min(), rawdata.Max(), bincount.Value);
                                        break;
                                }

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    // Each histogram has one series, and each bin is labelled with
                                    // two decimals, so a bin from 0.5 to 1.25 reads "0.50 to
                                    // 1.25".
                                    Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), 1);
                                    var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                                    // Values and weights are filtered with the same index mask, so
                                    // each kept value stays paired with its own respondent's
                                    // weight.
                                    attribute.AddValuesToSeries(0, rawdata.Where((v,idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                                    // Level holds the level index here, so consumers can map each
                                    // histogram back to attribute i and level l.
                                    histograms[segmentlabels[s]].Add(new AttributeHistogram()
                                    {
                                        Attribute = i,
                                        Level = l,
                                        Histogram = attribute
                                    });
                                }

                                // Moves past this level's row; without it every later attribute
                                // would read the wrong utility.
                                u++;
                            }
                            break;
                        case AttributeCodingMethod.Quadratic:
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                        // Quadratic, linear, log, must-have and continuous attributes each use one
                        // utility row, so they get a single histogram with Level = -1 instead of one
                        // per level.
                        case AttributeCodingMethod.Continuous:
                            {
                                // Continuous
                                // Create a single continuous range
                                double[] rawdata = ymtrx.GetRow(u);

                                Histogram.Bin[] bins = null;
                                // The same three bin rules as for discrete levels, applied to the
                                // single row of this attribute.
                                switch (binmethod)
                                {
                                    case Histogram.BinCreationMethod.Automatic:
                                        bins = Histogram.ComputeBins(rawdata.Count(), rawdata.Min(), rawdata.Max());
                                        break;
                                    case Histogram.BinCreationMethod.FixedWidth:
                                        bins = Histogram.ComputeFixedWidthBins(rawdata.Min(), rawdata.Max(), binwidth.Value);
                                        break;
                                    case Histogram.BinCreationMethod.FixedCount:
                                        bins = Histogram.ComputeFixedCountBins(rawdata.Min(), rawdata.Max(), bincount.Value);
                                        break;
                                }

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), 1);
                                    var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                                    attribute.AddValuesToSeries(0, rawdata.Where((v, idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                                    histograms[segmentlabels[s]].Add(new AttributeHistogram()
                                    {
                                        Attribute = i,
                                        Level = -1,
                                        Histogram = attribute
                                    });
                                }

                                // A continuous-style attribute owns exactly one row, so u moves by
                                // one.
                                u++;
                            }
                            break;
                    }
                }

                // The none row is the last row consumed, and its histograms carry Attribute -1 and
                // Level -1 to set them apart from every attribute histogram.
                if(none)
                {
                    double[] rawdata = ymtrx.GetRow(u);

                    Histogram.Bin[] bins = null;
                    switch (binmethod)
                    {
                        case Histogram.BinCreationMethod.Automatic:
                            bins = Histogram.ComputeBins(rawdata.Count(), rawdata.Min(), rawdata.Max());
                            break;
                        case Histogram.BinCreationMethod.FixedWidth:
                            bins = Histogram.ComputeFixedWidthBins(rawdata.Min(), rawdata.Max(), binwidth.Value);
                            break;
                        case Histogram.BinCreationMethod.FixedCount:
                            bins = Histogram.ComputeFixedCountBins(rawdata.Min(), rawdata.Max(), bincount.Value);
                            break;
                    }

                    for (int s = 0; s < segmentlabels.Length; s++)
                    {
                        Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), 1);
                        var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                        attribute.AddValuesToSeries(0, rawdata.Where((v, idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                        histograms[segmentlabels[s]].Add(new AttributeHistogram()
                        {
                            Attribute = -1,
                            Level = -1,
                            Histogram = attribute
                        });
                    }
                }

                // Each segment's set lists histograms in model order, with the none histogram,
                // when present, at the end.
                return histograms;
            }
        }


        /// <summary>
        /// Create a new histogram based on the given table, using per-attribute levels.
        /// </summary>
        /// <param name="rescalemethod">The rescaling method.</param>
        private async Task<Dictionary<string, SegmentHistogramSet>> CreateAlignedAsync(UtilityConversionType rescalemethod, Histogram.BinCreationMethod binmethod, CancellationToken cancellationToken, double? binwidth = null, int? bincount = null)
        {
            // Setup and matrix filling match CreateBasicAsync; only discrete attributes are
            // handled differently.
            Dictionary<string, SegmentHistogramSet> histograms = new Dictionary<string, SegmentHistogramSet>();
            foreach (string str in segmentlabels)
            {
                histograms[str] = new SegmentHistogramSet() { Segment = str };
            }

            using (var ymtrx = MemoryMappedMatrix<Double>.Create(utilities.UtilityCount, utilities.RespondentCount))
            {

                for (int j = 0; j < utilities.RespondentCount; j++)
                {
                    UtilityRecord ur = await utilities.GetUtilitiesAsync(ids[j], cancellationToken).ConfigureAwait(false);
                    // Rescaling is applied per respondent before any range is taken, so the shared
                    // ranges below are in rescaled units.
                    double[] rescaled = UtilityConvert.Rescale(rescalemethod, model, none, ur.Utilities);

                    for (int k = 0; k < utilities.UtilityCount; k++)
                    {
                        ymtrx[k, j] = rescaled[k];
                    }
                }

                int u = 0;

                // Main Effects
                for (int i = 0; i < model.AttributeCount; i++)
                {
                    AttributeCodingMethod codingmethod = model.GetAttributeCodingMethod(i);

                    switch (codingmethod)
                    {
                        case AttributeCodingMethod.Categorical:
                        case AttributeCodingMethod.Piecewise:
                        case AttributeCodingMethod.Dummy:
                        case AttributeCodingMethod.Effects:
                            // Discrete levels
                            {
                                // Compute the overall min-max.
                                int levelcount = model.GetAttributeLevelCount(i);
                                // All of an attribute's level rows are read first, because the
                                // shared range needs every level's minimum and maximum before bins
                                // can be made.
                                double[][] rawdatas = new double[levelcount][];
                                // The seeds are int.MaxValue and int.MinValue converted to double,
                                // so the first level's Min and Max replace them. Example: levels
                                // spanning -1.2 to 0.4 and -0.3 to 2.1 give a shared range of -1.2
                                // to 2.1.
                                double minimum = int.MaxValue;
                                double maximum = int.MinValue;

                                for (int l = 0; l < levelcount; l++)
                                {
                                    rawdatas[l] = ymtrx.GetRow(u);
                                    minimum = Math.Min(minimum, rawdatas[l].Min());
                                    maximum = Math.Max(maximum, rawdatas[l].Max());
                                    // u advances inside this loop, so afterwards it already points
                                    // at the next attribute's row and this case needs no further
                                    // increment.
                                    u++;
                                }

                                Histogram.Bin[] bins = null;
                                switch (binmethod)
                                {
                                    case Histogram.BinCreationMethod.Automatic:
                                        // Automatic sizing uses the first level's value count,
                                        // which equals the respondent count because every row has
                                        // one column per respondent.
                                        bins = Histogram.ComputeBins(rawdatas[0].Count(), minimum, maximum);
                                        break;
                                    case Histogram.BinCreationMethod.FixedWidth:
                                        bins = Histogram.ComputeFixedWidthBins(minimum,maximum, binwidth.Value);
                                        break;
                                    case Histogram.BinCreationMethod.FixedCount:
                                        bins = Histogram.ComputeFixedCountBins(minimum, maximum, bincount.Value);
                                        break;
                                }

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    // Each segment gets one histogram with levelcount series,
                                    // series l holding level l, so the levels are compared on
                                    // identical bins.
                                    Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), levelcount);
                                    var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                                    for (int l=0;l< levelcount; l++)
                                    {
                                        // Each level is filtered with the same segment mask and
                                        // paired with the same filtered weights.
                                        attribute.AddValuesToSeries(l, rawdatas[l].Where((v, idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                                    }
                                    // Attribute is i and Level is -1, so aligned output has one
                                    // histogram per attribute per segment rather than one per
                                    // level.
                                    histograms[segmentlabels[s]].Add(new AttributeHistogram()
                                    {
                                        Attribute = i,
                                        Level = -1,
                                        Histogram = attribute
                                    });
                                }
                            }
                            break;
                        case AttributeCodingMethod.Quadratic:
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                        case AttributeCodingMethod.Continuous:
                            {
                                // Create a single continuous range
                                double[] rawdata = ymtrx.GetRow(u);

                                // A continuous-style attribute has only one row, so alignment
                                // changes nothing and it is binned on its own range, as in
                                // CreateBasicAsync.
                                Histogram.Bin[] bins = null;
                                switch (binmethod)
                                {
                                    case Histogram.BinCreationMethod.Automatic:
                                        bins = Histogram.ComputeBins(rawdata.Count(), rawdata.Min(), rawdata.Max());
                                        break;
                                    case Histogram.BinCreationMethod.FixedWidth:
                                        bins = Histogram.ComputeFixedWidthBins(rawdata.Min(), rawdata.Max(), binwidth.Value);
                                        break;
                                    case Histogram.BinCreationMethod.FixedCount:
                                        bins = Histogram.ComputeFixedCountBins(rawdata.Min(), rawdata.Max(), bincount.Value);
                                        break;
                                }

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), 1);
                                    var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                                    attribute.AddValuesToSeries(0, rawdata.Where((v, idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                                    histograms[segmentlabels[s]].Add(new AttributeHistogram()
                                    {
                                        Attribute = i,
                                        Level = -1,
                                        Histogram = attribute
                                    });
                                }

                                u++;
                            }
                            break;
                    }
                }

                // The none row is binned on its own range here as well.
                if (none)
                {
                    double[] rawdata = ymtrx.GetRow(u);

                    Histogram.Bin[] bins = null;
                    switch (binmethod)
                    {
                        case Histogram.BinCreationMethod.Automatic:
                            bins = Histogram.ComputeBins(rawdata.Count(), rawdata.Min(), rawdata.Max());
                            break;
                        case Histogram.BinCreationMethod.FixedWidth:
                            bins = Histogram.ComputeFixedWidthBins(rawdata.Min(), rawdata.Max(), binwidth.Value);
                            break;
                        case Histogram.BinCreationMethod.FixedCount:
                            bins = Histogram.ComputeFixedCountBins(rawdata.Min(), rawdata.Max(), bincount.Value);
                            break;
                    }

                    for (int s = 0; s < segmentlabels.Length; s++)
                    {
                        Histogram attribute = Histogram.Create(bins, bins.Select(b => string.Format("{0:F2} to {1:F2}", b.Min, b.Max)), 1);
                        var includes = mtrxInclude.GetRow(s).Select(b => b == 1).ToArray();
                        attribute.AddValuesToSeries(0, rawdata.Where((v, idx) => includes[idx] == true), weights.Where((v, idx) => includes[idx] == true));
                        histograms[segmentlabels[s]].Add(new AttributeHistogram()
                        {
                            Attribute = -1,
                            Level = -1,
                            Histogram = attribute
                        });
                    }
                }

                // The result has the same shape as CreateBasicAsync's, except that a discrete
                // attribute produces one multi-series histogram instead of one per level.
                return histograms;
            }
        }

        /// <summary>
        /// Releases only the membership matrix, since the utility matrices are scoped to each build
        /// call. Once it has run, the build methods cannot be used because mtrxInclude is null.
        /// </summary>
        public void Dispose()
        {
            if (mtrxInclude != null)
            {
                mtrxInclude.Dispose();
                mtrxInclude = null;
            }
        }
    }
}
