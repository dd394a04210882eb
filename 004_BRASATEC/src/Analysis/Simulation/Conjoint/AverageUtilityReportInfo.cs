/*
 * Builds weighted utility summaries for each segment of a conjoint study, holding one
 * UtilityConvert per segment label. CreateAsync is the only way to get an instance. It fills in
 * default segmentation and weighting providers, picks the attribute model, then reads respondents
 * one at a time. Each respondent's utilities go into every segment that respondent belongs to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Data;
using BRASATEC.Data.Conjoint;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
	public class AverageUtilityReportInfo
	{
		//to mimic what the CBC report does for each segment
		private Dictionary<string,UtilityConvert> dicSegments = new Dictionary<string, UtilityConvert>();

		public IEnumerable<string> SegmentLabels => dicSegments.Keys;

		public IDictionary<string, UtilityConvert> SegmentedUtilityReports => dicSegments;

		private AverageUtilityReportInfo() { }
		
		/// <summary>
		/// When parentattinfo is given, its model is merged with the utility model, so every
		/// segment's converter is built on the combined model. Respondents are awaited one by one,
		/// and the token goes to both provider calls.
		/// </summary>
		public static async Task<AverageUtilityReportInfo> CreateAsync(IConjointUtilityProvider utilities, CancellationToken cancellationToken, IAttributeInfo parentattinfo = null,ISegmentationProvider segments = null, IRespondentWeightingProvider weighting = null)
		{
			if (segments == null)
			{
				segments = new SingleSegmentProvider();
			}
			if (weighting == null)
			{
				weighting = new DefaultRespondentWeightingProvider();
			}
			AverageUtilityReportInfo ret = new AverageUtilityReportInfo();
			IAttributeModel mergedmodel = null;
			if (parentattinfo == null)
			{
				mergedmodel = utilities.Model;
			}
			else
			{
				mergedmodel = parentattinfo.MergeModels(utilities.Model);
			}
			string[] allsegs = segments.SegmentLabels.ToArray();
			for (int i = 0; i < allsegs.Length; i++)
            {
				ret.dicSegments[allsegs[i]] = UtilityConvert.Create(mergedmodel, utilities.ContainsNoneParameter);
			}

			foreach (string id in await utilities.GetRespondentIdsAsync(cancellationToken).ConfigureAwait(false))
			{	
				UtilityRecord uis = await utilities.GetUtilitiesAsync(id, cancellationToken).ConfigureAwait(false);

				// Weight starts at 1. For UtilityRunRespondentWeighting the record's own Weight is
				// used; otherwise the provider may overwrite it through the ref argument. Zero
				// passes, and only negative weights throw.
				double weight = 1;
                if (weighting is UtilityRunRespondentWeighting)
                {
                    weight = uis.Weight;
                }
                else
                {
                    weighting.GetWeight(uis.ID, ref weight);
                }

				if (weight < 0)
				{
					throw new Exception($"Respondent '{uis.ID}' has a weight less than zero ({weight}).  Negative weights are not allowed.");
				}

				// The flags are read by the same index as allsegs, so the array must follow
				// SegmentLabels order and have at least that many entries.
				bool[] respsegs = segments.GetRespSegments(uis.ID);
				for (int s = 0; s < allsegs.Length; s++)
				{
					if (respsegs[s])
					{
						ret.dicSegments[allsegs[s]].AddRecord(uis.Utilities, weight);
					}
				}
			}

			return ret;
		}
	}
}
