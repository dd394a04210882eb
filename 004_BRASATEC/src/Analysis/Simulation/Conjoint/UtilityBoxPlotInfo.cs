/*
 * Builds box-plot summaries of rescaled respondent utilities, keyed by segment label, attribute
 * label and level label. CreateAsync reads each respondent once and stores two things: the
 * rescaled utilities in a utility-by-respondent matrix, and segment membership in a
 * segment-by-respondent byte matrix. It then walks the attribute model in order, consuming one
 * utility row per discrete level, one per continuous-style attribute and a last one for the none
 * parameter. Each row is filtered per segment by membership before BoxPlotInfo.Create summarises
 * it. Both matrices are scoped to the call, and no respondent weights are applied.
 */
using BRASATEC.Analysis.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data.Conjoint;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Box plot information for utility attributes.
    /// </summary>
    /// Plot[segment,attribute,level]
    public class UtilityBoxPlotInfo
    {
        /// <summary>
        /// Private constructor; the class is used only through the static CreateAsync.
        /// </summary>
        UtilityBoxPlotInfo()
        {
        }

        /// <summary>
        /// Create box plot information for each segment, attribute and level.
        /// </summary>
        /// <param name="rescalemethod">The rescaling method.</param>
        /// <param name="parentattinfo">The parent attribute model.  If not set, the utility table's attribute model will be used instead.</param>
        /// <param name="segments">The segmentation provider.  If not set then all respondents will be placed into one single segment.</param>
        public static async Task<MultikeyDictionary<string, BoxPlotInfo>> CreateAsync(IConjointUtilityProvider utilities, CancellationToken cancellationToken, UtilityConversionType rescalemethod, IAttributeInfo parentattinfo = null, ISegmentationProvider segments = null)
        {
            // With the default segmentation every respondent falls into one segment, so the result
            // holds one plot per attribute level.
            if(segments == null)
            {
                // Single segment, catches all
                segments = new SingleSegmentProvider();
            }

            // Create an attribute model from the utility attribute model.
            IAttributeModel inferred_model = null;
            if (parentattinfo == null)
            {
                // No parent attribute info, use utility attribute model.
                inferred_model = utilities.Model;
            }
            else
            {
                // Merge the two models into a new one.
                inferred_model = parentattinfo.MergeModels(utilities.Model);
            }
            var model = inferred_model;

            bool none = utilities.ContainsNoneParameter;
            string[] segmentlabels = segments.SegmentLabels.ToArray();
            // The ids are materialised so that column j of both matrices maps to ids[j], and
            // utilities are fetched in that order.
            string[] ids = (await utilities.GetRespondentIdsAsync(cancellationToken).ConfigureAwait(false)).ToArray();

            // The 3 is the key arity: each plot is stored under segment, attribute and level
            // labels.
            MultikeyDictionary<string, BoxPlotInfo> plots = new MultikeyDictionary<string, BoxPlotInfo>(3);

            // Rows are utility parameters and columns are respondents, so GetRow(u) later yields
            // one parameter's values across all respondents.
            using (var ymtrx = MemoryMappedMatrix<double>.Create(utilities.UtilityCount, utilities.RespondentCount))
            using (var mtrxinclude = MemoryMappedMatrix<byte>.Create(segments.SegmentLabels.Count(), utilities.RespondentCount))
            {

                for (int j = 0; j < utilities.RespondentCount; j++)
                {
                    UtilityRecord ur = await utilities.GetUtilitiesAsync(ids[j], cancellationToken).ConfigureAwait(false);
                    // Rescaling takes the model and the none flag, and the rescaled array is
                    // copied index-for-index into the utility rows below.
                    double[] rescaled = UtilityConvert.Rescale(rescalemethod, model, none, ur.Utilities);                    

                    for (int k = 0; k < utilities.UtilityCount; k++)
                    {
                        ymtrx[k, j] = rescaled[k];
                    }

                    // Respondent Segments
                    bool[] respsegments = segments.GetRespSegments(ur.ID);
                    for (int k = 0; k < respsegments.Length; k++)
                    {
                        // Membership is stored as 1 or 0 per segment; nothing stops a respondent
                        // from being marked in more than one segment.
                        mtrxinclude[k, j] = (byte)(respsegments[k] ? 1 : 0);
                    }
                }

                // u is the running utility row, and the attribute walk must consume rows in the
                // same order as the utility vector. Example: a 3-level categorical attribute, then
                // a linear one, then none, use rows 0-2, row 3 and row 4.
                int u = 0;

                // Main Effects
                for (int i = 0; i < model.AttributeCount; i++)
                {
                    string attribute = model.GetAttributeLabel(i);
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
                                string level = model.GetAttributeLevelLabel(i, l);
                                double[] rawdata = ymtrx.GetRow(u);

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    // The include mask is indexed by respondent column, so
                                    // Where((v, idx)) keeps only this segment's values; a segment
                                    // with no members passes an empty sequence.
                                    var includes = mtrxinclude.GetRow(s).Select(b => b == 1).ToArray();
                                    plots[new string[] { segmentlabels[s], attribute, level }] = BoxPlotInfo.Create(rawdata.Where((v, idx) => includes[idx] == true));
                                }

                                u++;
                            }
                            break;
                        case AttributeCodingMethod.Quadratic:
                        case AttributeCodingMethod.Linear:
                        case AttributeCodingMethod.Log:
                        case AttributeCodingMethod.MustHave:
                        case AttributeCodingMethod.Continuous:
                            {
                                // Continuous
                                // Create a single continuous range
                                double[] rawdata = ymtrx.GetRow(u);

                                for (int s = 0; s < segmentlabels.Length; s++)
                                {
                                    var includes = mtrxinclude.GetRow(s).Select(b => b == 1).ToArray();
                                    // Continuous-style attributes have a single utility row, so
                                    // their plot is keyed with an empty level label.
                                    plots[new string[] { segmentlabels[s], attribute, string.Empty }] = BoxPlotInfo.Create(rawdata.Where((v, idx) => includes[idx] == true));
                                }

                                u++;
                            }
                            break;
                    }
                }

                if (none)
                {
                    double[] rawdata = ymtrx.GetRow(u);

                    for (int s = 0; s < segmentlabels.Length; s++)
                    {
                        var includes = mtrxinclude.GetRow(s).Select(b => b == 1).ToArray();
                        // The none parameter takes the row after all attributes and is keyed with
                        // empty attribute and level labels.
                        plots[new string[] { segmentlabels[s], string.Empty, string.Empty }] = BoxPlotInfo.Create(rawdata.Where((v, idx) => includes[idx] == true));
                    }
                }

                return plots;
            }            
        }
        

    }
}
