/*
 * Holds the outcome of one conjoint run: scenario labels and option values, per-segment shares
 * with their standard errors, and pricing objectives derived from those shares. A result is made
 * by Create or Fail, and InitializeScenarioProperties must run before any filling method. It is
 * then filled in one format: SetSimulationResults, repeated AddSensitivityResult calls,
 * InitializeSearchResults followed by AddSearchResult calls, or SetWillingnessToPayResults.
 * Simulation and sensitivity values sit in the Results provider, keyed by segment, optional run ID
 * and row label. Search values live in a SearchResultList that replaces the provider. Serialize
 * and Deserialize round-trip everything through a protocol buffer, and Dispose releases the
 * memory-mapped lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data;
using System.Runtime.Serialization;
using ProtoBuf;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Disposable because it may own up to three memory-mapped lists (individual, sensitivity and
    /// search runs); the finalizer also calls Dispose so they are released when a caller forgets.
    /// </summary>
    public class SimulationResult : IDisposable
    {
        //Initialized fields
        private double[][] originaloptions;

        /// <summary>
        /// Objectives reported for every row; pricing objectives are computed only for the members
        /// of this array, and Volume has been removed when the simulation method does not allow it.
        /// </summary>
        private ObjectiveFunction[] reportobjectives;
        /// <summary>
        /// Objectives that search runs are scored and ranked on; AddSearchResult combines them with
        /// the report objectives so both sets get pricing values.
        /// </summary>
        private ObjectiveFunction[] searchobjectives;
        /// <summary>
        /// Maps each netted share label to the 0-based indices of the options it sums; used to
        /// total individual shares and to add up pricing values of member options.
        /// </summary>
        private INettedShareInfo nettedshareinfo;
        /// <summary>
        /// Decides two things below: whether real shares feed the pricing evaluator (AllowsPricing)
        /// and whether Volume survives in the report objectives (AllowsVolume).
        /// </summary>
        private SimulationMethod simmethod;

        /// <summary>
        /// Per-respondent shares handed over by SetSimulationResults; stays null for other formats,
        /// so IndividualResultCount reports 0.
        /// </summary>
        private MemoryMappedList<IndividualShareInfo> lstIndividualResults = null;
        /// <summary>
        /// Maps the respondent index a caller passes to GetIndividualResult onto the position of
        /// that respondent in lstIndividualResults.
        /// </summary>
        private Dictionary<int, int> dicIndividualIndices;

        /// <summary>
        /// One entry per AddSensitivityResult call, in call order; created on the first call, so it
        /// is null when no sensitivity run was added.
        /// </summary>
        private MemoryMappedList<SensitivityRunInfo> lstSensitivityRuns = null;

        /// <summary>
        /// Built by InitializeSearchResults; AddSearchResult adds to it without a null check, so
        /// initialization has to come first.
        /// </summary>
        private SearchResultList lstSearchRuns = null;

        //Non-Null, default to zero fields
        private ConcurrentBag<string> warnings = new ConcurrentBag<string>();
        /// <summary>
        /// Replaced as a whole through the SummaryInfo setter, which keeps the current contents
        /// when given null or an empty dictionary.
        /// </summary>
        private Dictionary<string, object> summaryinfo = new Dictionary<string, object>();

        //Settable fields: set this.

        #region Settable fields
        public string NoneLabel { get; set; } = "None";
        /// <summary>
        /// Multiplies every Cost, Revenue, Profit and Volume value; each pricing pass overwrites it
        /// with the evaluator's market size, so the default of 1 only remains when no pricing was
        /// done.
        /// </summary>
        public double MarketSize { get; set; } = 1;
        #endregion

        //Format-specific fields - only SetSimulationResults() OR AddSensitivityResult() OR AddSearchResult() may be called on a given result instance

        #region Format-specific fields
        private List<Tuple<double, double>> withinterpolatedvalues = new List<Tuple<double, double>>();

        /// <summary>
        /// -1 means no limit; InitializeScenarioProperties sets SetsToReport when the search
        /// settings limit results, and InitializeSearchResults passes it to
        /// SearchResultList.Create.
        /// </summary>
        private int searchresultlimit = -1;

        /// <summary>
        /// Segment statistics keyed by segment label; each filling call writes every segment it
        /// receives, so after several sensitivity or search runs these hold the values of the
        /// latest run.
        /// </summary>
        public ConcurrentDictionary<string, int> SegmentCounts { get; private set; } = new ConcurrentDictionary<string, int>();
        public ConcurrentDictionary<string, double> SegmentWeights { get; private set; } = new ConcurrentDictionary<string, double>();
        public ConcurrentDictionary<string, double> SegmentESS { get; private set; } = new ConcurrentDictionary<string, double>();

        /// <summary>
        /// Maps a sensitivity run's ID to its position in lstSensitivityRuns; the position is
        /// recorded before the run is added, so it equals the index of that run.
        /// </summary>
        private Dictionary<string, int> dicSensitivityIDLookup = new Dictionary<string, int>();

        /// <summary>
        /// Serializes additions to lstSearchRuns because AddSearchResult may be called from several
        /// threads at once.
        /// </summary>
        private object lockobj = new object();

        //Sometimes we don't know how many results we're getting, but if we do, we'll tell the result object
        private int expectedsearchresultcount = -1;

        /// <summary>
        /// Domination ranks cached per segment label by GetSearchDominationRanks, so a segment is
        /// ranked once and later calls reuse the stored dictionary.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> dominationranksbysegment = new Dictionary<string, Dictionary<string, int>>();

        #endregion

        #region Lifetime management

        /// <summary>
        /// Starts as the default provider for simulation and sensitivity values;
        /// InitializeSearchResults swaps in a provider that reads through the search list, so
        /// entries added earlier are no longer reachable.
        /// </summary>
        public IObjectiveResultProvider Results { get; private set; } = new DefaultObjectResultProvider();

        /// <summary>
        /// Private so that every instance comes from Create, Fail or Deserialize; a new result
        /// counts as successful until Fail says otherwise.
        /// </summary>
        private SimulationResult() => Success = true;
        /// <summary>
        /// Calls Dispose so the memory-mapped lists are released even when the owner never disposes
        /// the result.
        /// </summary>
        ~SimulationResult() => Dispose();

        /// <summary>
        /// ResultType selects the format; SetSimulationResults requires the exact string
        /// "Simulation". StartTime is stamped here and FinishTime later by Finish.
        /// </summary>
        public static SimulationResult Create(string resulttype) => new SimulationResult { ResultType = resulttype, StartTime = DateTime.Now };
        /// <summary>
        /// A failed result carries only the error; labels, objectives and lists stay unset, so
        /// calls that read them are not meaningful on it.
        /// </summary>
        public static SimulationResult Fail(string error) => new SimulationResult { Success = false, ErrorMessage = error };

        public string ResultType { get; set; }
        public bool Success { get; private set; }
        public string ErrorMessage { get; private set; }
        /// <summary>
        /// Backed by a ConcurrentBag, so warnings from parallel calls may come back in any order.
        /// </summary>
        public IEnumerable<string> Warnings => warnings;

        public IDictionary<string, object> SummaryInfo
        {
            get { return summaryinfo; }
            // Copies the incoming dictionary, so later changes to the caller's dictionary do not
            // reach this result.
            set
            {
                // Null or empty input is ignored, which keeps summary data already present when an
                // output brings none.
                if (value != null && value.Count > 0)
                    summaryinfo = new Dictionary<string, object>(value);
            }
        }

        public DateTime StartTime { get; private set; }
        public DateTime FinishTime { get; private set; }
        /// <summary>
        /// Meaningful only after Finish; before it FinishTime is DateTime's default, so the
        /// difference is negative.
        /// </summary>
        public TimeSpan ElapsedTime => FinishTime - StartTime;

        /// <summary>
        /// The sequence itself must not be null; null or empty strings inside it are skipped.
        /// </summary>
        public void AddWarnings(IEnumerable<string> warnings)
        {
            // Filtering here lets callers pass raw output warnings without cleaning them first.
            foreach (string warning in warnings.Where(w => !String.IsNullOrEmpty(w)))
            {
                this.warnings.Add(warning);
            }
        }

        /// <summary>
        /// The cast picks the IEnumerable overload; without it the call would bind to this params
        /// overload again.
        /// </summary>
        public void AddWarnings(params string[] warnings)
        {
            AddWarnings((IEnumerable<string>)warnings);
        }

        public void Finish()
        {
            FinishTime = DateTime.Now;
        }

        #endregion

        #region Common result information

        /// <summary>
        /// Copied from the utility provider so readers of the result need not hold the provider.
        /// </summary>
        public UtilityType UtilityType { get; private set; }

        /// <summary>
        /// Scenario order; position i here matches Shares[i], StandardErrors[i] and
        /// originaloptions[i] throughout this class.
        /// </summary>
        public IEnumerable<string> OptionLabels { get; private set; }

        public IEnumerable<string> NettedShareLabels { get; private set; }

        /// <summary>
        /// Report labels are the option labels and the netted share labels with the none label last
        /// </summary>
        public IEnumerable<string> MainReportLabels { get; private set; }

        /// <summary>
        /// True only when the utility model has a None parameter and the scenario includes the None
        /// option; the None share is then the last element of each share array.
        /// </summary>
        public bool HasNoneOption { get; private set; }

        /// <summary>
        /// The rows of the main report before the None row: the options reported on their own and
        /// the netted shares.
        /// </summary>
        public int MainReportOptionCount => MainReportLabels.Count() - (HasNoneOption ? 1 : 0);

        /// <summary>
        /// The scenario's report objectives, without Volume when the simulation method does not
        /// allow it.
        /// </summary>
        public ObjectiveFunction[] ReportObjectives => reportobjectives;

        public ObjectiveFunction[] SearchObjectives => searchobjectives;

        /// <summary>
        /// List of tuples where item1 is an option index (0 based) and item2 is an option variable index (0 based)
        /// The option variable is a level with an interpolated value according to the attribute model
        /// </summary>
        public IEnumerable<Tuple<double, double>> OptionVariablesWithInterpolatedValues => withinterpolatedvalues;

        /// <summary>
        /// Must run before any filling method: it fixes the labels, the option values used for
        /// pricing and the objectives. The provider has to implement
        /// IUtilityAttributeModelProvider, since the cast result is used without a null check.
        /// </summary>
        internal void InitializeScenarioProperties(IUtilityDataProvider utilprovider, IConjointExerciseInfo exercise, IConjointScenario scenario, INettedShareInfo nettedshareinfo, CultureInfo locale)
        {
            UtilityType = utilprovider.UtilityType;

            // Materialized to an array because it is enumerated many times and indexed by option
            // position.
            OptionLabels = scenario.Options.Select(o => o.Label).ToArray();
            this.nettedshareinfo = nettedshareinfo;
            // An empty array rather than null when there are no nets, so the label loops below
            // simply do nothing.
            NettedShareLabels = nettedshareinfo == null ? new string[0] : nettedshareinfo.Keys.ToArray();

            simmethod = scenario.Settings.SimulationMethod;
            if (scenario.Settings.SearchSettings.LimitResults)
            {
                // A limit is stored only when the settings ask for one; otherwise the -1 default
                // means unlimited.
                searchresultlimit = scenario.Settings.SearchSettings.SetsToReport;
            }

            var attr = utilprovider as IUtilityAttributeModelProvider;
            // A none parameter alone is not enough; the scenario must also ask for the None
            // option.
            HasNoneOption = attr.ContainsNoneParameter && scenario.IncludeNoneOption;

            // Starts as the option labels followed by None; accepted nets are appended and their
            // member options removed below.
            var ml = OptionLabels.ToList();
            if (HasNoneOption)
            {
                ml.Add(NoneLabel);
            }

            // Options are folded into netted rows only for methods other than PurchaseLikelihood
            // and TotalUtility; for those two methods the main report keeps every option and no
            // net label.
            if (NettedShareLabels != null && scenario.Settings.SimulationMethod != SimulationMethod.PurchaseLikelihood && scenario.Settings.SimulationMethod != SimulationMethod.TotalUtility)
            {
                var removalindices = new List<int>();
                foreach (var label in NettedShareLabels)
                {
                    // The option labels that make up this net; a net with fewer than two options
                    // is not shown as a row.
                    var opts = scenario.Settings.NettedShareVariables[label];
                    if (opts == null || opts.Length < 2)
                        continue;
                    // Positions of the net's options among the option labels; the net is accepted
                    // only when at least one is found and no position repeats, and then its label
                    // is appended and its options queued for removal.
                    var uniqueindices = OptionLabels.IndicesOf(x => opts.Contains(x));
                    if (uniqueindices != null && uniqueindices.Count() != 0 && uniqueindices.Count() == uniqueindices.Distinct().Count())
                    {
                        ml.Add(label);
                        removalindices.AddRange(uniqueindices);
                    }
                }

                // Removing from the highest index down keeps the lower indices valid. Example: ml
                // [A, B, C, None, N1] with removals {0, 2} removes C then A, leaving [B, None,
                // N1].
                foreach (var rem in removalindices.OrderByDescending(x => x))
                {
                    ml.RemoveAt(rem);
                }

                // After removal None sits right after the remaining options, at OptionLabels count
                // minus the removed count, and is moved to the end. Example: options A, B, C and
                // net N1 of A and C give [B, None, N1]; index 3 - 2 = 1 is None, so the list
                // becomes [B, N1, None].
                if (HasNoneOption && NettedShareLabels.Count() > 0)
                {
                    var insert = OptionLabels.Count() - removalindices.Count();
                    var noneitem = ml[insert];
                    ml.RemoveAt(insert);
                    ml.Add(noneitem);
                }
            }

            // Final row order of the main report: remaining options, accepted nets, then None when
            // present.
            MainReportLabels = ml.ToArray();

            // Each option converted to one value per option variable, using the exercise and
            // locale to read the levels.
            var optvalues = scenario.Options.Select(s => s.ToOptionValues(exercise, locale, false).ToArray()).ToArray();
            // One numeric row per option; these are the values the pricing evaluator receives for
            // that option.
            originaloptions = new double[optvalues.Length][];
            for (int i = 0; i < scenario.Options.Count; ++i)
            {
                originaloptions[i] = new double[optvalues[i].Length];
                for (int j = 0; j < optvalues[i].Length; ++j)
                {
                    // A range variable contributes its Default value when it has one; otherwise
                    // the slot keeps 0.
                    if (optvalues[i][j].IsRange)
                    {
                        if (optvalues[i][j].Default != null)
                        {
                            originaloptions[i][j] = optvalues[i][j].Default.Value;
                        }

                        // A range containing any value that is not one of attribute j's level
                        // values is recorded as an (option index, variable index) pair in the
                        // interpolated list.
                        if ((optvalues[i][j].Values.Except(exercise.AttributeInfo.GetAttributeLevelValues(j, false))).Count() > 0)
                        {
                            withinterpolatedvalues.Add(new Tuple<double, double>(i, j));
                        }
                    }
                    else
                    {
                        // A fixed variable contributes its single value.
                        originaloptions[i][j] = optvalues[i][j].Value.Value;
                    }
                }
            }

            // Report objectives come straight from the settings; the Volume filter below then
            // applies.
            this.reportobjectives = scenario.Settings.ReportObjectives;
            this.searchobjectives = scenario.Settings.SearchSettings.Objectives;
            if (!simmethod.AllowsVolume())
            {
                // Volume is dropped when the method does not allow it, so no Volume value is
                // computed or reported for any row.
                this.reportobjectives = this.reportobjectives.Except(new ObjectiveFunction[] { ObjectiveFunction.Volume }).AsArray();
            }
        }

        #endregion

        #region Simulation result properties

        public IEnumerable<string> SegmentLabels { get; private set; }
        public bool UsingRespondentWeights { get; private set; }

        #region Individual results

        /// <summary>
        /// Zero unless SetSimulationResults supplied individual results.
        /// </summary>
        public int IndividualResultCount => lstIndividualResults == null ? 0 : lstIndividualResults.Count;

        /// <summary>
        /// Rebuilds one respondent's Share values and, when pricing applies, the same pricing
        /// objectives as the aggregate report, with no standard errors. It needs
        /// SetSimulationResults first, because the index dictionary is set there; an index not in
        /// the dictionary throws.
        /// </summary>
        public void GetIndividualResult(int idx, IConjointExerciseInfo exercise, IPricingEvaluator pricingeval, CultureInfo locale, 
            ref string id, ref bool[] segmentmembership, ref Dictionary<string, ObjectivesResultItem> results)
        {
            if (!dicIndividualIndices.ContainsKey(idx))
            {
                throw new Exception("The respondent index does not exist.");
            }

            // The caller's index is translated through the dictionary before reading the list.
            var ir = lstIndividualResults[dicIndividualIndices[idx]];
            id = ir.ID;
            segmentmembership = ir.SegmentMembership;
            // Shares in option order with the None share last when HasNoneOption is true.
            var shares = ir.Shares;

            results = new Dictionary<string, ObjectivesResultItem>();

            var optlabels = OptionLabels.ToArray();
            for (int i = 0; i < optlabels.Count(); ++i)
            {
                // Individual values carry double.Epsilon as their error, the value the aggregate
                // code treats as having no error.
                var result = new ObjectivesResultItem
                {
                    { ObjectiveFunction.Share, shares[i], double.Epsilon }
                };
                results[optlabels[i]] = result;
            }

            if (HasNoneOption)
            {
                // The None share is the final element of the respondent's shares.
                var result = new ObjectivesResultItem
                {
                    { ObjectiveFunction.Share, shares.Last(), double.Epsilon }
                };
                results[NoneLabel] = result;
            }

            foreach (var label in NettedShareLabels)
            {
                // Net share is the sum of the member options' shares. Example: shares [0.2, 0.3,
                // 0.1, 0.4] with net indices {0, 2} give 0.3.
                var optionindices = nettedshareinfo[label];
                var value = shares.Where((x, i) => optionindices.Contains(i)).Sum();
                var result = new ObjectivesResultItem
                {
                    { ObjectiveFunction.Share, value, double.Epsilon }
                };
                results[label] = result;
            }

            // Pricing objectives are added only when an evaluator is supplied and at least one of
            // Cost, Revenue, Profit or Volume is reported; the market size obtained here also
            // overwrites the MarketSize property.
            if (pricingeval != null && reportobjectives.ContainsAny(new ObjectiveFunction[] { ObjectiveFunction.Cost, ObjectiveFunction.Revenue, ObjectiveFunction.Profit, ObjectiveFunction.Volume }))
            {
                MarketSize = pricingeval.EvaluateMarketSize(locale);
                for (int i = 0; i < originaloptions.Count(); ++i)
                {
                    double[] currentoptions = originaloptions[i];
                    string option = optlabels[i];

                    var shareresult = results[option][ObjectiveFunction.Share];
                    // When the method does not allow pricing, a share of 1 is used, so each
                    // objective becomes the per-unit amount scaled by market size.
                    if (!simmethod.AllowsPricing())
                    {
                        shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                    }

                    double cost = 0;
                    double revenue = 0;
                    // The evaluator returns cost and revenue for this option's variable values at
                    // the given share.
                    pricingeval.EvaluateSingle(currentoptions, shareresult.Value, exercise, false, locale, ref cost, ref revenue);

                    foreach (var objective in reportobjectives)
                    {
                        switch (objective)
                        {
                            case ObjectiveFunction.Cost:
                                // Example: MarketSize 1000, share 0.25, cost 5, revenue 8 give
                                // Cost 1250, Revenue 2000, Profit 750 and Volume 250.
                                results[option].Add(objective, MarketSize * cost * shareresult.Value, double.Epsilon);
                                break;
                            case ObjectiveFunction.Revenue:
                                results[option].Add(objective, MarketSize * revenue * shareresult.Value, double.Epsilon);
                                break;
                            case ObjectiveFunction.Profit:
                                results[option].Add(objective, MarketSize * (revenue - cost) * shareresult.Value, double.Epsilon);
                                break;
                            case ObjectiveFunction.Volume:
                                results[option].Add(objective, MarketSize * shareresult.Value, double.Epsilon);
                                break;
                        }
                    }
                }

                // A netted row's pricing values are the sums of its member options' values; Share
                // is skipped because the net already holds its summed share.
                foreach (var label in NettedShareLabels)
                {
                    var optionindices = nettedshareinfo[label];
                    foreach (var objective in reportobjectives)
                    {
                        if (objective == ObjectiveFunction.Share)
                            continue;
                        double value = 0;
                        foreach (var option in optionindices.Select(x => optlabels[x]))
                        {
                            value += results[option][objective].Value;
                        }
                        results[label].Add(objective, value, double.Epsilon);
                    }
                }

                // None has no cost or revenue, so only Volume is added, as None's share times
                // market size.
                if (HasNoneOption && reportobjectives.Contains(ObjectiveFunction.Volume))
                {
                    var shareresult = results[NoneLabel][ObjectiveFunction.Share];
                    results[NoneLabel].Add(ObjectiveFunction.Volume, shareresult.Value * MarketSize, shareresult.Error * MarketSize);
                }
            }
        }

        #endregion

        #region Simulation run

        /// <summary>
        /// Throws when the simulator failed or when the result was not created as a "Simulation"
        /// result. It then stores individual results, summary data, warnings and per-segment share
        /// rows, followed by pricing rows when requested.
        /// </summary>
        internal void SetSimulationResults(SimulatorOutput output, IConjointExerciseInfo exercise, CultureInfo locale, IPricingEvaluator pricingeval = null)
        {
            if (!output.Success)
                throw new Exception(output.ErrorMessage);
            if (ResultType != "Simulation")
                throw new Exception("This should not be called for sensitivity or searches");

            // Takes over the simulator's list; this result's Dispose releases it afterwards.
            lstIndividualResults = output.IndividualResults;
            dicIndividualIndices = output.IndividualIndices;

            // Goes through the setter, so an empty summary from the output leaves the current one.
            SummaryInfo = output.SummaryInfo;
            AddWarnings(output.Warnings);

            var optlabels = OptionLabels.ToArray();

            // The segments of this output become the result's segments; the pricing pass below
            // walks the same labels.
            SegmentLabels = output.SharesBySegment.Keys;
            foreach (var segment in SegmentLabels)
            {
                var sharesbysegment = output.SharesBySegment[segment];
                SegmentCounts[segment] = sharesbysegment.Count;
                SegmentWeights[segment] = sharesbysegment.SumWeights;
                SegmentESS[segment] = sharesbysegment.EffectiveSampleSize;
                // Or-ed across segments, so one weighted segment marks the whole result as
                // weighted.
                UsingRespondentWeights |= sharesbysegment.UsingRespondentWeights;

                // Shares and standard errors are indexed in option order, matching the label
                // array.
                for (int i = 0; i < optlabels.Count(); ++i)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares[i], sharesbysegment.StandardErrors[i] }
                    };
                    // Stored under the two-part key segment and option label.
                    Results[segment, optlabels[i]] = result;
                }

                if (HasNoneOption)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares.Last(), sharesbysegment.StandardErrors.Last() }
                    };
                    Results[segment, NoneLabel] = result;
                }

                // Netted labels come from the segment output, which also supplies the net's value
                // and standard error through GetNetShareResult.
                foreach (var label in sharesbysegment.NettedShareLabels)
                {
                    double val = 0;
                    double se = 0;
                    sharesbysegment.GetNetShareResult(label, ref val, ref se);
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, val, se }
                    };
                    Results[segment, label] = result;
                }
            }

            if (pricingeval != null && reportobjectives.ContainsAny(new ObjectiveFunction[] { ObjectiveFunction.Cost, ObjectiveFunction.Revenue, ObjectiveFunction.Profit, ObjectiveFunction.Volume }))
            {
                // The evaluator's market size replaces MarketSize before any value is scaled.
                MarketSize = pricingeval.EvaluateMarketSize(locale);

                foreach (var segment in SegmentLabels)
                {
                    for (int i = 0; i < originaloptions.Count(); ++i)
                    {
                        double[] currentoptions = originaloptions[i];
                        string option = optlabels[i];

                        var shareresult = Results[segment, option][ObjectiveFunction.Share];
                        // An option whose share is exactly double.Epsilon gets no pricing entries
                        // in this segment.
                        if (shareresult.Value == double.Epsilon)
                            continue;
                        
                        // Without pricing support the share and its error are both replaced by 1,
                        // so values and errors are market size times the per-unit amount.
                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        double cost = 0;
                        double revenue = 0;
                        pricingeval.EvaluateSingle(currentoptions, shareresult.Value, exercise, false, locale, ref cost, ref revenue);

                        foreach (var objective in reportobjectives)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Cost:
                                    // The error scales like the value; a share error of
                                    // double.Epsilon stays double.Epsilon. Example: MarketSize
                                    // 1000, cost 5, share error 0.02 give a Cost error of 100.
                                    Results[segment, option].Add(objective, MarketSize * cost * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * cost * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Revenue:
                                    Results[segment, option].Add(objective, MarketSize * revenue * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * revenue * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Profit:
                                    Results[segment, option].Add(objective, MarketSize * (revenue - cost) * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * (revenue - cost) * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Volume:
                                    Results[segment, option].Add(objective, MarketSize * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * shareresult.Error : double.Epsilon);
                                    break;
                            }
                        }
                    }

                    // Net values are summed from the member options, which therefore must have
                    // been priced first in this segment.
                    foreach (var label in NettedShareLabels)
                    {
                        var optionindices = nettedshareinfo[label];
                        var shareresult = Results[segment, label][ObjectiveFunction.Share];
                        if (shareresult.Value == double.Epsilon)
                            continue;

                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        foreach (var objective in reportobjectives)
                        {
                            if (objective == ObjectiveFunction.Share)
                                continue;
                            double value = 0;
                            // Each option value divided by its share is market size times the
                            // per-unit amount; their sum times the net's share error gives the net
                            // error. Example: per-unit revenues 8 and 6, MarketSize 1000, net
                            // error 0.01 give 14000 × 0.01 = 140. Options with zero share add
                            // nothing.
                            double valueratiosum = 0;
                            foreach (var option in optionindices.Select(x => optlabels[x]))
                            {
                                double optionval = Results[segment, option][objective].Value;
                                value += optionval;
                                double optionshare = Results[segment, option][ObjectiveFunction.Share].Value;
                                if (optionshare != 0)
                                    valueratiosum += (optionval / optionshare);
                            }
                            Results[segment, label].Add(objective, value, shareresult.Error != double.Epsilon ? valueratiosum * shareresult.Error : double.Epsilon);
                        }
                    }

                    // None gets Volume only, scaled from its share and share error.
                    if (HasNoneOption && reportobjectives.Contains(ObjectiveFunction.Volume))
                    {
                        var shareresult = Results[segment, NoneLabel][ObjectiveFunction.Share];
                        Results[segment, NoneLabel].Add(ObjectiveFunction.Volume, shareresult.Value * MarketSize, shareresult.Error != double.Epsilon ? shareresult.Error * MarketSize : double.Epsilon);
                    }
                }
            }
        }

        /// <summary>
        /// Returns ValueError pairs for all the values in the report, includes the none option as the last value if applicable.
        /// Because the error value may be compound, if calling with non-shares objective, an optionlabels parameter may be passed.
        /// Only specify the optionlabels to pull out a specific range from the option labels, example: if you want the values for the first option only, pass in string[]{ OptionLabels.First() }
        /// </summary>
        /// <param name="segment"></param>
        /// <param name="function"></param>
        /// <param name="optionlabels"></param>
        /// <returns></returns>
        public ValueErrorPair[] GetSimulationResultsBySegment(string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            // Without explicit labels the full main report order is used: options, nets, then
            // None.
            if (optionlabels == null)
            {
                optionlabels = MainReportLabels;
            }
            // Cost, Revenue and Profit exist for no None row, so None is removed from the labels
            // for them; Volume and Share keep it.
            if (function.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit))
            {
                optionlabels = optionlabels.Except(new string[] { NoneLabel });
            }
            // Values come back in label order, so position k matches the k-th label used.
            return optionlabels.Select(option => Results[segment, option][function]).ToArray();
        }

        public double[] GetSimulationObjectivesBySegment(string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            // Same lookup as GetSimulationResultsBySegment, keeping only the values and dropping
            // the errors.
            return GetSimulationResultsBySegment(segment, function, optionlabels).Select(x => x.Value).ToArray();
        }

        #endregion

        #region Solver and willingness-to-pay results

        /// <summary>
        /// For a "Solver" result: the product and the attribute (0 based) whose value was solved
        /// for, and the value found.
        /// </summary>
        public int SolverProduct { get; internal set; }
        /// <summary>
        /// Set from outside the class for a solver result; stays 0 for other formats.
        /// </summary>
        public int SolverAttribute { get; internal set; }
        public double SolverValue { get; internal set; }

        /// <summary>
        /// For a "WTP" result: one item per segment, attribute and level.
        /// </summary>
        public IEnumerable<WillingnessToPayResultInfoItem> WillingnessToPayInfo { get; internal set; } = new WillingnessToPayResultInfoItem[0];

        /// <summary>
        /// Fills a "WTP" result: the segment sizes from a simulation of the whole sample, and the
        /// willingness-to-pay items.
        /// </summary>
        internal void SetWillingnessToPayResults(SimulatorOutput output, IEnumerable<WillingnessToPayResultInfoItem> items)
        {
            // Only warnings and segment statistics are taken from the output; no share rows are
            // written to Results for this format.
            AddWarnings(output.Warnings);
            SegmentLabels = output.SharesBySegment.Keys;
            foreach (var segment in SegmentLabels)
            {
                var sharesbysegment = output.SharesBySegment[segment];
                SegmentCounts[segment] = sharesbysegment.Count;
                SegmentWeights[segment] = sharesbysegment.SumWeights;
                SegmentESS[segment] = sharesbysegment.EffectiveSampleSize;
                UsingRespondentWeights |= sharesbysegment.UsingRespondentWeights;
            }
            // Copied to an array so the stored items do not depend on a lazily evaluated sequence.
            WillingnessToPayInfo = items.ToArray();
        }

        #endregion

        #region Sensitivity runs

        /// <summary>
        /// Zero until the first sensitivity run is added.
        /// </summary>
        public int SensitivityResultCount => lstSensitivityRuns == null ? 0 : lstSensitivityRuns.Count;

        /// <summary>
        /// Adds one sensitivity run: the option variable overrides and prohibited concepts of the
        /// run, its share rows and, when requested, its pricing rows, all keyed by segment, the
        /// run's new ID and row label. Throws when the simulator failed.
        /// </summary>
        internal void AddSensitivityResult(SimulatorOutput output, IConjointExerciseInfo exercise, IEnumerable<OptionVariableValueTuple> tuples, IEnumerable<int> prohibitedconcepts, CultureInfo locale, IPricingEvaluator pricingeval = null)
        {
            if (!output.Success)
                throw new Exception(output.ErrorMessage);
            
            // A new run info draws a fresh GUID as its ID, which separates this run's rows in
            // Results.
            var runinfo = new SensitivityRunInfo
            {
                OptionVariableValues = tuples.AsArray(),
                ProhibitedConcepts = prohibitedconcepts.AsArray()
            };

            // Created lazily on the first run; Dispose releases it.
            if (lstSensitivityRuns == null)
                lstSensitivityRuns = new MemoryMappedList<SensitivityRunInfo>();

            // Recording the count before Add makes the stored value equal to the run's index in
            // the list.
            dicSensitivityIDLookup[runinfo.ID] = lstSensitivityRuns.Count;
            lstSensitivityRuns.Add(runinfo);
            AddWarnings(output.Warnings);

            var optlabels = OptionLabels.ToArray();

            // Each run rewrites the segment labels and segment statistics, so they reflect the
            // latest run.
            SegmentLabels = output.SharesBySegment.Keys;
            foreach (var segment in output.SharesBySegment.Keys)
            {
                var sharesbysegment = output.SharesBySegment[segment];
                SegmentCounts[segment] = sharesbysegment.Count;
                SegmentWeights[segment] = sharesbysegment.SumWeights;
                SegmentESS[segment] = sharesbysegment.EffectiveSampleSize;
                UsingRespondentWeights |= sharesbysegment.UsingRespondentWeights;

                for (int i = 0; i < optlabels.Count(); ++i)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares[i], sharesbysegment.StandardErrors[i] }
                    };
                    // Three-part key: segment, run ID, option label.
                    Results[segment, runinfo.ID, optlabels[i]] = result;
                }

                if (HasNoneOption)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares.Last(), sharesbysegment.StandardErrors.Last() }
                    };
                    Results[segment, runinfo.ID, NoneLabel] = result;
                }

                foreach (var label in sharesbysegment.NettedShareLabels)
                {
                    double val = 0;
                    double se = 0;
                    sharesbysegment.GetNetShareResult(label, ref val, ref se);
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, val, se }
                    };
                    Results[segment, runinfo.ID, label] = result;
                }
            }

            if (pricingeval != null && reportobjectives.ContainsAny(new ObjectiveFunction[] { ObjectiveFunction.Cost, ObjectiveFunction.Revenue, ObjectiveFunction.Profit, ObjectiveFunction.Volume }))
            {
                MarketSize = pricingeval.EvaluateMarketSize(locale);

                foreach (var segment in SegmentLabels)
                {
                    for (int i = 0; i < originaloptions.Count(); ++i)
                    {
                        // Copied so this run's overrides do not change originaloptions for later
                        // runs. Example: a tuple with Option 1, Variable 2 and Value 4.5 sets
                        // currentoptions[2] to 4.5 for option 1 only.
                        double[] currentoptions = originaloptions[i].Copy();
                        foreach (var tup in tuples)
                        {
                            if (tup.Option == i)
                            {
                                currentoptions[tup.Variable] = tup.Value;
                            }
                        }
                        string option = optlabels[i];

                        // The same Epsilon skip, pricing fallback and error scaling as
                        // SetSimulationResults apply, read and written under this run's key.
                        var shareresult = Results[segment, runinfo.ID, option][ObjectiveFunction.Share];
                        if (shareresult.Value == double.Epsilon)
                            continue;

                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        double cost = 0;
                        double revenue = 0;
                        pricingeval.EvaluateSingle(currentoptions, shareresult.Value, exercise, false, locale, ref cost, ref revenue);

                        foreach (var objective in reportobjectives)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Cost:
                                    Results[segment, runinfo.ID, option].Add(objective, MarketSize * cost * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * cost * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Revenue:
                                    Results[segment, runinfo.ID, option].Add(objective, MarketSize * revenue * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * revenue * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Profit:
                                    Results[segment, runinfo.ID, option].Add(objective, MarketSize * (revenue - cost) * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * (revenue - cost) * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Volume:
                                    Results[segment, runinfo.ID, option].Add(objective, MarketSize * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * shareresult.Error : double.Epsilon);
                                    break;
                            }
                        }
                    }

                    // Net pricing values sum the member options of this run; the error uses the
                    // same value-per-share sum times the net's share error.
                    foreach (var label in NettedShareLabels)
                    {
                        var optionindices = nettedshareinfo[label];
                        var shareresult = Results[segment, runinfo.ID, label][ObjectiveFunction.Share];
                        if (shareresult.Value == double.Epsilon)
                            continue;

                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        foreach (var objective in reportobjectives)
                        {
                            if (objective == ObjectiveFunction.Share)
                                continue;
                            double value = 0;
                            double valueratiosum = 0;
                            foreach (var option in optionindices.Select(x => optlabels[x]))
                            {
                                double optionval = Results[segment, runinfo.ID, option][objective].Value;
                                value += optionval;
                                double optionshare = Results[segment, runinfo.ID, option][ObjectiveFunction.Share].Value;
                                if (optionshare != 0)
                                    valueratiosum += (optionval / optionshare);
                            }
                            Results[segment, runinfo.ID, label].Add(objective, value, shareresult.Error != double.Epsilon ? valueratiosum * shareresult.Error : double.Epsilon);
                        }
                    }

                    // None gets Volume only for this run.
                    if (HasNoneOption && reportobjectives.Contains(ObjectiveFunction.Volume))
                    {
                        var shareresult = Results[segment, runinfo.ID, NoneLabel][ObjectiveFunction.Share];
                        Results[segment, runinfo.ID, NoneLabel].Add(ObjectiveFunction.Volume, shareresult.Value * MarketSize, shareresult.Error != double.Epsilon ? shareresult.Error * MarketSize : double.Epsilon);
                    }
                }
            }
        }

        /// <summary>
        /// Index is the run's position in call order.
        /// </summary>
        public SensitivityRunInfo GetSensitivityRunInfo(int idx)
        {
            return lstSensitivityRuns[idx];
        }

        /// <summary>
        /// Returns ValueError pairs for all the values in the report, includes the none option as the last value if applicable.
        /// Because the error value may be compound, if calling with non-shares objective, an optionlabels parameter may be passed.
        /// Only specify the optionlabels to pull out a specific range from the option labels, example: if you want the values for the first option only, pass in string[]{ OptionLabels.First() }
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="segment"></param>
        /// <param name="function"></param>
        /// <param name="optionlabels"></param>
        /// <returns></returns>
        public ValueErrorPair[] GetSensitivityResultsBySegment(int idx, string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            if (optionlabels == null)
            {
                optionlabels = MainReportLabels;
            }
            if (function.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit))
            {
                optionlabels = optionlabels.Except(new string[] { NoneLabel });
            }
            // The run position is turned into the run ID that keys its rows in Results.
            var runinfo = lstSensitivityRuns[idx];
            return optionlabels.Select(option => Results[segment, runinfo.ID, option][function]).ToArray();
        }

        public double[] GetSensitivityObjectivesBySegment(int idx, string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            // Values only, in the same label order as GetSensitivityResultsBySegment.
            return GetSensitivityResultsBySegment(idx, segment, function, optionlabels).Select(x => x.Value).ToArray();
        }

        #endregion

        #region Search runs

        /// <summary>
        /// Zero until InitializeSearchResults has created the list.
        /// </summary>
        public int SearchResultCount => lstSearchRuns == null ? 0 : lstSearchRuns.Count;

        /// <summary>
        /// Must run before any AddSearchResult. It builds the search list with the search
        /// objectives, expected count, result limit and segment labels, and makes Results read
        /// through that list.
        /// </summary>
        internal void InitializeSearchResults(int expectedcount, IEnumerable<string> segmentlabels)
        {
            // -1 when the caller does not know how many search results to expect.
            this.expectedsearchresultcount = expectedcount;

            lstSearchRuns = SearchResultList.Create(searchobjectives, expectedsearchresultcount, searchresultlimit, segmentlabels);

            // From here on every Results lookup, including the search getters, goes through the
            // search list.
            Results = new SearchResultListResultProvider(lstSearchRuns);
        }

        /// <summary>
        /// Builds one search item from a finished simulation, its variable overrides and its
        /// objective scores, adds pricing rows when needed, and appends the item under the lock.
        /// The given index is 0-based and the item stores it 1-based.
        /// </summary>
        internal void AddSearchResult(int idx, SimulatorOutput output, IConjointExerciseInfo exercise, IEnumerable<OptionVariableValueTuple> tuples, IDictionary<string, double[]> objectivescores, CultureInfo locale, IPricingEvaluator pricingeval = null)
        {
            if (!output.Success)
                throw new Exception(output.ErrorMessage);

            var searchresult = new SearchResultList.SearchResultListItem
            {
                Index = idx + 1,
                OptionVariableValues = tuples.AsArray()
            };
            AddWarnings(output.Warnings);

            // Scores are later read per segment label, with index 0 used for single-objective
            // sorting.
            foreach (var key in objectivescores.Keys)
                searchresult.ObjectiveScores[key] = objectivescores[key];

            var optlabels = OptionLabels.ToArray();
            // Rows are gathered in a local dictionary and only attached to the item at the end, so
            // the shared list only receives a complete item.
            MultikeyDictionary<string, ObjectivesResultItem> segmentresults = new MultikeyDictionary<string, ObjectivesResultItem>();

            SegmentLabels = output.SharesBySegment.Keys;
            foreach (var segment in output.SharesBySegment.Keys)
            {
                var sharesbysegment = output.SharesBySegment[segment];
                SegmentCounts[segment] = sharesbysegment.Count;
                SegmentWeights[segment] = sharesbysegment.SumWeights;
                SegmentESS[segment] = sharesbysegment.EffectiveSampleSize;
                UsingRespondentWeights |= sharesbysegment.UsingRespondentWeights;

                for (int i = 0; i < optlabels.Count(); ++i)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares[i], sharesbysegment.StandardErrors[i] }
                    };

                    // Two-part key segment and option label inside this item; the run is
                    // identified by the item itself.
                    segmentresults[segment, optlabels[i]] = result;
                }

                if (HasNoneOption)
                {
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, sharesbysegment.Shares.Last(), sharesbysegment.StandardErrors.Last() }
                    };
                    segmentresults[segment, NoneLabel] = result;
                }

                foreach (var label in sharesbysegment.NettedShareLabels)
                {
                    double val = 0;
                    double se = 0;
                    sharesbysegment.GetNetShareResult(label, ref val, ref se);
                    var result = new ObjectivesResultItem
                    {
                        { ObjectiveFunction.Share, val, se }
                    };
                    segmentresults[segment, label] = result;
                }
            }

            bool calcsreportobjectives = reportobjectives.ContainsAny(new ObjectiveFunction[] { ObjectiveFunction.Cost, ObjectiveFunction.Revenue, ObjectiveFunction.Profit, ObjectiveFunction.Volume });
            // Volume is left out of this check, so Volume in the search objectives alone does not
            // start a pricing pass.
            bool calcssearchobjectives = searchobjectives.ContainsAny(new ObjectiveFunction[] { ObjectiveFunction.Cost, ObjectiveFunction.Revenue, ObjectiveFunction.Profit });
            if (pricingeval != null && (calcsreportobjectives || calcssearchobjectives))
            {
                // Report and search objectives are combined, so every objective either list needs
                // is computed for each option.
                var objectives = reportobjectives.Join(searchobjectives, true).ToArray();
                MarketSize = pricingeval.EvaluateMarketSize(locale);

                foreach (var segment in SegmentLabels)
                {
                    for (int i = 0; i < originaloptions.Count(); ++i)
                    {
                        // A copy of the option values with this candidate's overrides applied, as
                        // in AddSensitivityResult.
                        double[] currentoptions = originaloptions[i].Copy();
                        foreach (var tup in tuples)
                        {
                            if (tup.Option == i)
                            {
                                currentoptions[tup.Variable] = tup.Value;
                            }
                        }
                        string option = optlabels[i];

                        // Same Epsilon skip and pricing fallback as the other formats, applied to
                        // the item's local rows.
                        var shareresult = segmentresults[segment, option][ObjectiveFunction.Share];
                        if (shareresult.Value == double.Epsilon)
                            continue;

                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        double cost = 0;
                        double revenue = 0;
                        pricingeval.EvaluateSingle(currentoptions, shareresult.Value, exercise, false, locale, ref cost, ref revenue);

                        foreach (var objective in objectives)
                        {
                            switch (objective)
                            {
                                case ObjectiveFunction.Cost:
                                    segmentresults[segment, option].Add(objective, MarketSize * cost * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * cost * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Revenue:
                                    segmentresults[segment, option].Add(objective, MarketSize * revenue * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * revenue * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Profit:
                                    segmentresults[segment, option].Add(objective, MarketSize * (revenue - cost) * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * (revenue - cost) * shareresult.Error : double.Epsilon);
                                    break;
                                case ObjectiveFunction.Volume:
                                    segmentresults[segment, option].Add(objective, MarketSize * shareresult.Value, shareresult.Error != double.Epsilon ? MarketSize * shareresult.Error : double.Epsilon);
                                    break;
                            }
                        }
                    }

                    // Netted rows sum their member options over the combined objectives, with the
                    // value-per-share error rule.
                    foreach (var label in NettedShareLabels)
                    {
                        var optionindices = nettedshareinfo[label];
                        var shareresult = segmentresults[segment, label][ObjectiveFunction.Share];
                        if (shareresult.Value == double.Epsilon)
                            continue;

                        if (!simmethod.AllowsPricing())
                        {
                            shareresult = new ValueErrorPair { Value = 1, Error = 1 };
                        }

                        foreach (var objective in objectives)
                        {
                            if (objective == ObjectiveFunction.Share)
                                continue;
                            double value = 0;
                            double valueratiosum = 0;
                            foreach (var option in optionindices.Select(x => optlabels[x]))
                            {
                                double optionval = segmentresults[segment, option][objective].Value;
                                value += optionval;
                                double optionshare = segmentresults[segment, option][ObjectiveFunction.Share].Value;
                                if (optionshare != 0)
                                    valueratiosum += (optionval / optionshare);
                            }
                            segmentresults[segment, label].Add(objective, value, shareresult.Error != double.Epsilon ? valueratiosum * shareresult.Error : double.Epsilon);
                        }
                    }

                    if (HasNoneOption)
                    {
                        // None gets Volume when either objective list asks for it.
                        if (reportobjectives.Contains(ObjectiveFunction.Volume)
                            || searchobjectives.Contains(ObjectiveFunction.Volume))
                        {
                            var shareresult = segmentresults[segment, NoneLabel][ObjectiveFunction.Share];
                            segmentresults[segment, NoneLabel].Add(ObjectiveFunction.Volume, shareresult.Value * MarketSize, shareresult.Error != double.Epsilon ? shareresult.Error * MarketSize : double.Epsilon);
                        }
                    }
                }
            }

            // Copies each segment's rows into the item before it becomes visible in the list.
            foreach (var segment in segmentresults.Keys)
            {
                searchresult.OptionResults[segment] = segmentresults[segment];
            }

            lock (lockobj)//search results aren't necessarily serial
            {
                // Only the add is locked; the rows were built without touching shared state apart
                // from the segment dictionaries, which are concurrent.
                lstSearchRuns.Add(searchresult);
            }
        }

        /// <summary>
        /// Index is a position in the search list, not the 1-based Index stored on the item.
        /// </summary>
        public SearchResultList.SearchResultListItem GetSearchRunInfo(int idx)
        {
            return lstSearchRuns[idx];
        }

        /// <summary>
        /// Returns ValueError pairs for all the values in the report, includes the none option as the last value if applicable.
        /// Because the error value may be compound, if calling with non-shares objective, an optionlabels parameter may be passed.
        /// Only specify the optionlabels to pull out a specific range from the option labels, example: if you want the values for the first option only, pass in string[]{ OptionLabels.First() }
        /// </summary>
        /// <param name="idx"></param>
        /// <param name="segment"></param>
        /// <param name="function"></param>
        /// <param name="optionlabels"></param>
        /// <returns></returns>
        public ValueErrorPair[] GetSearchResultsBySegment(int idx, string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            if (optionlabels == null)
            {
                optionlabels = MainReportLabels;
            }
            if (function.IsOneOf(ObjectiveFunction.Revenue, ObjectiveFunction.Cost, ObjectiveFunction.Profit))
            {
                optionlabels = optionlabels.Except(new string[] { NoneLabel });
            }

            // Resolves the list position to the item's ID, which the search provider uses as the
            // middle key.
            var runinfo = lstSearchRuns[idx];
            return optionlabels.Select(option => Results[segment, runinfo.ID, option][function]).ToArray();
        }

        public double[] GetSearchObjectivesBySegment(int idx, string segment, ObjectiveFunction function = ObjectiveFunction.Share, IEnumerable<string> optionlabels = null)
        {
            return GetSearchResultsBySegment(idx, segment, function, optionlabels).Select(x => x.Value).ToArray();
        }

        /// <summary>
        /// Returns null when there are no search runs. Otherwise ranks the runs of a segment once
        /// and caches the ranks; under 5000 runs the Pareto-style calculation with the given
        /// parallelism is used, otherwise the BBOS-style one.
        /// </summary>
        internal Dictionary<string, int> GetSearchDominationRanks(string segment, ObjectiveFunction[] objectives, int maxdegreeofparallelism)
        {
            if (lstSearchRuns == null || lstSearchRuns.Count() == 0)
            {
                return null;
            }

            if (!dominationranksbysegment.ContainsKey(segment))
            {
                // Each run contributes its ID and its scores for this segment, so every run must
                // have scores for the segment.
                var runinfos = lstSearchRuns.Select(r => new SimpleObjectiveScoresInfo { ID = r.ID, ObjectiveScores = r.ObjectiveScores[segment] });
                if (runinfos.Count() < 5000)
                {
                    dominationranksbysegment[segment] = DominationRankCalculator.CalculateParetoStyle(runinfos, objectives, maxdegreeofparallelism);
                }
                else
                {
                    dominationranksbysegment[segment] = DominationRankCalculator.CalculateBBOSStyle(runinfos, objectives);
                }
            }

            return dominationranksbysegment[segment];
        }

        /// <summary>
        /// Convenience overload: no configuration, so no parallelism bound, and the domination
        /// ranks are discarded.
        /// </summary>
        public IEnumerable<SearchResultList.SearchResultListItem> GetSortedSearchResults(string segment, ObjectiveFunction[] objectives)
        {
            Dictionary<string, int> ranks = null;
            return GetSortedSearchResults(segment, objectives, null, ref ranks);
        }

        /// <summary>
        /// The configuration's MaxDegreeOfParallelism bounds the domination ranking of several
        /// objectives (no bound without a configuration).
        /// </summary>
        public IEnumerable<SearchResultList.SearchResultListItem> GetSortedSearchResults(string segment, ObjectiveFunction[] objectives, ISimulatorConfiguration configuration, ref Dictionary<string, int> dominationranks)
        {
            // A snapshot, so the returned ordering is not affected by items added afterwards.
            List<SearchResultList.SearchResultListItem> orig = lstSearchRuns.ToList();

            // One objective sorts on its score alone: Cost ascending, every other objective
            // descending; the ranks argument is left unchanged in this case.
            if (objectives.Count() == 1)
            {
                if (objectives[0] == ObjectiveFunction.Cost)
                {
                    return orig.OrderBy(x => x.ObjectiveScores[segment][0]);
                }
                else
                {
                    return orig.OrderByDescending(x => x.ObjectiveScores[segment][0]);
                }
            }
            else
            {
                // -1 stands for no bound when no configuration is given.
                var ranks = GetSearchDominationRanks(segment, objectives, configuration?.MaxDegreeOfParallelism ?? -1);
                dominationranks = ranks;
                var comp = new ObjectivesComparer(objectives);
                // Runs are ordered by domination rank, lowest first, and ties are broken by the
                // objectives comparer over the scores in descending order; each run's ID must have
                // a rank.
                return orig.Select((x, i) => new { Object = x, Rank = ranks[x.ID], Score = x.ToObjectiveScoresInfo(segment, objectives) })
                    .OrderBy(x => x.Rank)
                    .ThenByDescending(x => x.Score.ObjectiveScores, comp)
                    .Select(x => x.Object);
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// The key parts follow the provider's keys, such as segment and label, or segment, run ID
        /// and label; false when the key is absent or lacks that objective.
        /// </summary>
        public bool ContainsResult(ObjectiveFunction function, params string[] key)
        {
            if (!Results.ContainsKey(key))
            {
                return false;
            }

            return Results[key].ContainsKey(function);
        }

        #region Storage

        /// <summary>
        /// Writes the whole result, with its individual, sensitivity and search runs, to the
        /// stream as a protocol buffer that Deserialize reads back. The cached domination ranks
        /// are left out; they are worked out again when asked for.
        /// </summary>
        public void Serialize(Stream stream)
        {
            // Collection properties are copied into plain arrays, lists and dictionaries that the
            // protocol buffer can write; memory-mapped lists are read out in full.
            var stored = new StoredResult
            {
                ResultType = ResultType,
                Success = Success,
                ErrorMessage = ErrorMessage,
                Warnings = warnings.ToArray(),
                // Each value keeps its type; a double is written in round-trip form.
                SummaryInfo = summaryinfo.Select(p => new StoredSummaryItem
                {
                    Key = p.Key,
                    Type = Convert.GetTypeCode(p.Value),
                    Value = p.Value is double d ? d.ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(p.Value, CultureInfo.InvariantCulture)
                }).ToList(),
                StartTime = StartTime,
                FinishTime = FinishTime,
                NoneLabel = NoneLabel,
                MarketSize = MarketSize,
                UtilityType = UtilityType,
                OptionLabels = OptionLabels?.ToArray(),
                NettedShareLabels = NettedShareLabels?.ToArray(),
                MainReportLabels = MainReportLabels?.ToArray(),
                HasNoneOption = HasNoneOption,
                InterpolatedValues = withinterpolatedvalues.Select(t => new StoredRow { Values = new[] { t.Item1, t.Item2 } }).ToList(),
                OriginalOptions = originaloptions?.Select(o => new StoredRow { Values = o }).ToList(),
                ReportObjectives = reportobjectives,
                SearchObjectives = searchobjectives,
                NettedShareInfo = nettedshareinfo == null ? null : new Dictionary<string, int[]>(nettedshareinfo),
                SimulationMethod = simmethod,
                SearchResultLimit = searchresultlimit,
                ExpectedSearchResultCount = expectedsearchresultcount,
                SegmentLabels = SegmentLabels?.ToArray(),
                UsingRespondentWeights = UsingRespondentWeights,
                SegmentCounts = new Dictionary<string, int>(SegmentCounts),
                SegmentWeights = new Dictionary<string, double>(SegmentWeights),
                SegmentESS = new Dictionary<string, double>(SegmentESS),
                IndividualResults = lstIndividualResults?.ToList(),
                IndividualIndices = dicIndividualIndices,
                SensitivityRuns = lstSensitivityRuns?.ToList(),
                SensitivityIDLookup = dicSensitivityIDLookup,
                HasSearchRuns = lstSearchRuns != null,
                SearchRuns = lstSearchRuns?.ToList(),
                WillingnessToPayInfo = WillingnessToPayInfo.ToList(),
                SolverProduct = SolverProduct,
                SolverAttribute = SolverAttribute,
                SolverValue = SolverValue
            };
            // Search results are read through the search list, so only the other kinds store the
            // result provider's entries.
            if (Results is DefaultObjectResultProvider provider)
            {
                // The default provider's entries are stored as key-part arrays with their result
                // items.
                stored.Results = provider.Select(p => new StoredResultItem { Key = p.Key, Value = p.Value }).ToList();
            }

            // Written with protobuf-net; Deserialize reads the same StoredResult shape.
            Serializer.Serialize(stream, stored);
        }

        /// <summary>
        /// Reads a result that Serialize wrote. A protocol buffer stores an empty list as no list,
        /// so empty label lists come back empty rather than null.
        /// </summary>
        public static SimulationResult Deserialize(Stream stream)
        {
            // Reads the StoredResult shape that Serialize writes.
            var stored = Serializer.Deserialize<StoredResult>(stream);

            // Private fields and setters can be set here because this static method is inside the
            // class; missing arrays become empty ones so later enumeration does not meet null.
            var result = new SimulationResult
            {
                ResultType = stored.ResultType,
                Success = stored.Success,
                ErrorMessage = stored.ErrorMessage,
                StartTime = stored.StartTime,
                FinishTime = stored.FinishTime,
                NoneLabel = stored.NoneLabel,
                MarketSize = stored.MarketSize,
                UtilityType = stored.UtilityType,
                OptionLabels = stored.OptionLabels ?? new string[0],
                NettedShareLabels = stored.NettedShareLabels ?? new string[0],
                MainReportLabels = stored.MainReportLabels ?? new string[0],
                HasNoneOption = stored.HasNoneOption,
                originaloptions = stored.OriginalOptions?.Select(r => r.Values ?? new double[0]).ToArray(),
                reportobjectives = stored.ReportObjectives ?? new ObjectiveFunction[0],
                searchobjectives = stored.SearchObjectives ?? new ObjectiveFunction[0],
                simmethod = stored.SimulationMethod,
                searchresultlimit = stored.SearchResultLimit,
                expectedsearchresultcount = stored.ExpectedSearchResultCount,
                SegmentLabels = stored.SegmentLabels ?? new string[0],
                UsingRespondentWeights = stored.UsingRespondentWeights,
                dicIndividualIndices = stored.IndividualIndices,
                dicSensitivityIDLookup = stored.SensitivityIDLookup ?? new Dictionary<string, int>(),
                WillingnessToPayInfo = (IEnumerable<WillingnessToPayResultInfoItem>)stored.WillingnessToPayInfo ?? new WillingnessToPayResultInfoItem[0],
                SolverProduct = stored.SolverProduct,
                SolverAttribute = stored.SolverAttribute,
                SolverValue = stored.SolverValue
            };

            // Goes through AddWarnings, so empty strings are dropped here too.
            result.AddWarnings(stored.Warnings ?? new string[0]);
            foreach (var item in stored.SummaryInfo ?? new List<StoredSummaryItem>())
            {
                // The stored type code brings each value back to its original type, parsed in the
                // invariant culture. Example: a double written "0.1" is read back as the double
                // 0.1.
                result.summaryinfo[item.Key] = Convert.ChangeType(item.Value ?? string.Empty, item.Type, CultureInfo.InvariantCulture);
            }
            foreach (var row in stored.InterpolatedValues ?? new List<StoredRow>())
            {
                // Each stored row holds exactly two numbers, the option index and the option
                // variable index.
                result.withinterpolatedvalues.Add(new Tuple<double, double>(row.Values[0], row.Values[1]));
            }
            if (stored.NettedShareInfo != null)
            {
                // Net definitions are rebuilt into a NetShareDictionary, with a missing index
                // array read as an empty one.
                var nettedshareinfo = new NettedShareInfoConverter.NetShareDictionary();
                foreach (var entry in stored.NettedShareInfo)
                {
                    nettedshareinfo[entry.Key] = entry.Value ?? new int[0];
                }
                result.nettedshareinfo = nettedshareinfo;
            }
            foreach (var entry in stored.SegmentCounts ?? new Dictionary<string, int>())
                result.SegmentCounts[entry.Key] = entry.Value;
            foreach (var entry in stored.SegmentWeights ?? new Dictionary<string, double>())
                result.SegmentWeights[entry.Key] = entry.Value;
            foreach (var entry in stored.SegmentESS ?? new Dictionary<string, double>())
                result.SegmentESS[entry.Key] = entry.Value;

            // Stored lists are copied into new memory-mapped lists, which this result then owns
            // and disposes.
            if (stored.IndividualResults != null)
            {
                result.lstIndividualResults = new MemoryMappedList<IndividualShareInfo>();
                result.lstIndividualResults.AddRange(stored.IndividualResults);
            }
            if (stored.SensitivityRuns != null)
            {
                result.lstSensitivityRuns = new MemoryMappedList<SensitivityRunInfo>();
                result.lstSensitivityRuns.AddRange(stored.SensitivityRuns);
            }

            // The flag tells a result that had a search list apart from one that had none, because
            // an empty list is not stored as a list.
            if (stored.HasSearchRuns)
            {
                // The list is built as the search built it, so it keeps the same limit and
                // storage; re-adding the sorted items keeps their order.
                result.InitializeSearchResults(result.expectedsearchresultcount, result.SegmentLabels);
                foreach (var item in stored.SearchRuns ?? new List<SearchResultList.SearchResultListItem>())
                {
                    result.lstSearchRuns.Add(item);
                }
            }
            else
            {
                // Non-search results get their provider entries back in the default provider.
                foreach (var item in stored.Results ?? new List<StoredResultItem>())
                {
                    result.Results[item.Key ?? new string[0]] = item.Value ?? new ObjectivesResultItem();
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Releases whichever memory-mapped lists exist; the finalizer calls it as well.
        /// </summary>
        public void Dispose()
        {
            if (lstIndividualResults != null)
                lstIndividualResults.Dispose();
            if (lstSensitivityRuns != null)
                lstSensitivityRuns.Dispose();
            if (lstSearchRuns != null)
                lstSearchRuns.Dispose();
        }

        /// <summary>
        /// Carries both protobuf members and an ISerializable form, so it can be written by either
        /// serializer.
        /// </summary>
        [Serializable()]
        [ProtoContract]
        public class SensitivityRunInfo : ISerializable
        {
            [ProtoMember(1)]
            public string ID { get; private set; }
            [ProtoMember(2)]
            public OptionVariableValueTuple[] OptionVariableValues { get; set; }
            [ProtoMember(3)]
            public int[] ProhibitedConcepts { get; set; }

            /// <summary>
            /// Each new run gets a fresh GUID string as its ID.
            /// </summary>
            public SensitivityRunInfo()
            {
                this.ID = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Chains to the parameterless constructor, which draws a GUID that the stored ID then
            /// replaces; the overrides are read from an XML string.
            /// </summary>
            public SensitivityRunInfo(SerializationInfo info, StreamingContext context)
                : this()
            {
                this.ID = info.GetString("ID");
                this.OptionVariableValues = XmlSerializer<OptionVariableValueTuple[]>.ReadFromString(info.GetString("OptionVariableValues"), "");
                this.ProhibitedConcepts = (int[])info.GetValue("ProhibitedConcepts", typeof(int[]));
            }

            /// <summary>
            /// Mirrors the reading constructor: ID and prohibited concepts as values, overrides as
            /// an XML string.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("ID", this.ID);
                info.AddValue("OptionVariableValues", XmlSerializer<OptionVariableValueTuple[]>.WriteToString(this.OptionVariableValues, ""));
                info.AddValue("ProhibitedConcepts", this.ProhibitedConcepts);
            }
        }

        /// <summary>
        /// The stored form of a result, written by Serialize. Protobuf field numbers identify
        /// members in stored results; changing them breaks reading stored data.
        /// </summary>
        [ProtoContract]
        private class StoredResult
        {
            [ProtoMember(1)] public string ResultType { get; set; }
            [ProtoMember(2)] public bool Success { get; set; }
            [ProtoMember(3)] public string ErrorMessage { get; set; }
            /// <summary>
            /// Warnings are stored as a plain array; order from the concurrent bag is not kept.
            /// </summary>
            [ProtoMember(4)] public string[] Warnings { get; set; }
            [ProtoMember(5)] public List<StoredSummaryItem> SummaryInfo { get; set; }
            [ProtoMember(6)] public DateTime StartTime { get; set; }
            [ProtoMember(7)] public DateTime FinishTime { get; set; }
            [ProtoMember(8)] public string NoneLabel { get; set; }
            [ProtoMember(9)] public double MarketSize { get; set; }
            [ProtoMember(10)] public UtilityType UtilityType { get; set; }
            [ProtoMember(11)] public string[] OptionLabels { get; set; }
            [ProtoMember(12)] public string[] NettedShareLabels { get; set; }
            [ProtoMember(13)] public string[] MainReportLabels { get; set; }
            [ProtoMember(14)] public bool HasNoneOption { get; set; }
            /// <summary>
            /// Pairs of option index and option variable index.
            /// </summary>
            [ProtoMember(15)] public List<StoredRow> InterpolatedValues { get; set; }
            [ProtoMember(16)] public List<StoredRow> OriginalOptions { get; set; }
            [ProtoMember(17)] public ObjectiveFunction[] ReportObjectives { get; set; }
            [ProtoMember(18)] public ObjectiveFunction[] SearchObjectives { get; set; }
            /// <summary>
            /// Net label to option indices, copied out of the live net information.
            /// </summary>
            [ProtoMember(19)] public Dictionary<string, int[]> NettedShareInfo { get; set; }
            [ProtoMember(20)] public SimulationMethod SimulationMethod { get; set; }
            [ProtoMember(21)] public int SearchResultLimit { get; set; }
            [ProtoMember(22)] public int ExpectedSearchResultCount { get; set; }
            [ProtoMember(23)] public string[] SegmentLabels { get; set; }
            [ProtoMember(24)] public bool UsingRespondentWeights { get; set; }
            [ProtoMember(25)] public Dictionary<string, int> SegmentCounts { get; set; }
            [ProtoMember(26)] public Dictionary<string, double> SegmentWeights { get; set; }
            [ProtoMember(27)] public Dictionary<string, double> SegmentESS { get; set; }
            /// <summary>
            /// Filled only when the provider is the default one; search results travel in
            /// SearchRuns instead.
            /// </summary>
            [ProtoMember(28)] public List<StoredResultItem> Results { get; set; }
            [ProtoMember(29)] public List<IndividualShareInfo> IndividualResults { get; set; }
            [ProtoMember(30)] public Dictionary<int, int> IndividualIndices { get; set; }
            [ProtoMember(31)] public List<SensitivityRunInfo> SensitivityRuns { get; set; }
            [ProtoMember(32)] public Dictionary<string, int> SensitivityIDLookup { get; set; }
            /// <summary>
            /// Needed because an empty search list is written as no list at all.
            /// </summary>
            [ProtoMember(33)] public bool HasSearchRuns { get; set; }
            [ProtoMember(34)] public List<SearchResultList.SearchResultListItem> SearchRuns { get; set; }
            [ProtoMember(35)] public List<WillingnessToPayResultInfoItem> WillingnessToPayInfo { get; set; }
            [ProtoMember(36)] public int SolverProduct { get; set; }
            [ProtoMember(37)] public int SolverAttribute { get; set; }
            [ProtoMember(38)] public double SolverValue { get; set; }
        }

        /// <summary>
        /// A summary entry with the type of its value, the value written in the invariant culture.
        /// </summary>
        [ProtoContract]
        private class StoredSummaryItem
        {
            /// <summary>
            /// The summary key as used in SummaryInfo.
            /// </summary>
            [ProtoMember(1)] public string Key { get; set; }
            /// <summary>
            /// The value's type code, used to convert the text back on reading.
            /// </summary>
            [ProtoMember(2)] public TypeCode Type { get; set; }
            /// <summary>
            /// The value as invariant-culture text; doubles use the round-trip format.
            /// </summary>
            [ProtoMember(3)] public string Value { get; set; }
        }

        /// <summary>
        /// One row of numbers; a protocol buffer holds no array of arrays.
        /// </summary>
        [ProtoContract]
        private class StoredRow
        {
            /// <summary>
            /// One option's variable values, or an (option, variable) pair for interpolated
            /// entries.
            /// </summary>
            [ProtoMember(1)] public double[] Values { get; set; }
        }

        [ProtoContract]
        private class StoredResultItem
        {
            /// <summary>
            /// The key parts of a provider entry, such as segment and label.
            /// </summary>
            [ProtoMember(1)] public string[] Key { get; set; }
            /// <summary>
            /// The objectives stored under that key.
            /// </summary>
            [ProtoMember(2)] public ObjectivesResultItem Value { get; set; }
        }
    }
}
